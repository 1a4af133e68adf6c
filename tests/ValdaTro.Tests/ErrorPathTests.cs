using MarsFramework;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.PointsBank;
using Xunit;
using static ValdaTro.Tests.Platform;

namespace ValdaTro.Tests
{
    public class ErrorPathTests
    {
        [Fact]
        public void MissingAccountGivesParticipantError()
        {
            IPointsBankImpl service = new ValdaTroPointBankService();
            // An empty, a blank and a null identifier all count as missing.
            AssertStatus(ErrorFields.PARTICIPANT_ERROR, service.AccountInfo(Data(Account(""))).status);
            AssertStatus(ErrorFields.PARTICIPANT_ERROR, service.Demographics(Data(Account(" "))).status);
            AssertStatus(ErrorFields.PARTICIPANT_ERROR, service.PointBalance(Data(Account(null))).status);
            AssertStatus(ErrorFields.PARTICIPANT_ERROR, service.ReturnPoints(Data(new ReturnPointsSearchOptions { participantIdentity = Account("") })).status);
            AssertStatus(ErrorFields.PARTICIPANT_ERROR, service.CancelPoints(Data(new CancelPointsSearchOptions { participantIdentity = Account("") })).status);
            // The account check wins over every other missing field.
            AssertStatus(ErrorFields.PARTICIPANT_ERROR, service.RedeemPoints(Data(Redemption("", "", "", null))).status);
        }

        [Fact]
        public void RedeemPointsRejectsMissingOrInvalidOrderData()
        {
            IPointsBankImpl service = new ValdaTroPointBankService();
            // The account is filled in here, so the failure has to come from the order data, and
            // no provider is running.
            AssertStatus(ErrorFields.DATA_VALIDATION_ERROR, service.RedeemPoints(Data(Redemption("100200300", " ", "INV-1", 500))).status);
            AssertStatus(ErrorFields.DATA_VALIDATION_ERROR, service.RedeemPoints(Data(Redemption("100200300", "5001", "", 500))).status);
            AssertStatus(ErrorFields.DATA_VALIDATION_ERROR, service.RedeemPoints(Data(Redemption("100200300", "5001", "INV-1", null))).status);
            ServiceStatus status = service.RedeemPoints(Data(Redemption("100200300", "A-5001", "INV-1", 500))).status;
            AssertStatus(ErrorFields.DATA_VALIDATION_ERROR, status);
            Assert.Contains("ErrorDescription: Invalid Input Type Received", status.DetailedMessage);
        }

        [Fact]
        public void MethodDataOfTheWrongTypeGivesProcessFailure()
        {
            IPointsBankImpl service = new ValdaTroPointBankService();
            // Program pairs HoldPointsSearchOptions with HoldPoints, not with any of the six
            // operations called here.
            var wrong = new HoldPointsSearchOptions();
            ServiceStatus[] statuses =
            {
                service.AccountInfo(Data(wrong)).status,
                service.Demographics(Data(wrong)).status,
                service.PointBalance(Data(wrong)).status,
                service.RedeemPoints(Data(wrong)).status,
                service.ReturnPoints(Data(wrong)).status,
                service.CancelPoints(Data(wrong)).status,
            };
            // Split('|')[0] on "1001|...|Process failure" gives "1001", the code that each detail
            // has to carry.
            string code = ErrorFields.PROCESS_FAILURE.Split('|')[0];
            foreach (ServiceStatus status in statuses)
            {
                AssertStatus(ErrorFields.PROCESS_FAILURE, status);
                string detail = Assert.Single(status.DetailedMessage);
                Assert.Contains("ValdaTro", detail);
                Assert.Contains(code, detail);
                Assert.Contains("ProcessingError", detail);
                // No "{" means every placeholder of the PROCESS_FAILURE detail template, such as
                // {ErrorCode}, has been filled in.
                Assert.DoesNotContain("{", detail);
            }
        }

        [Fact]
        public void ProviderErrorCodesAreMappedWithTheProviderMessage()
        {
            using (StartProvider())
            {
                IPointsBankImpl service = new ValdaTroPointBankService();
                // For an unknown account, the provider's Check answers error "1" with this text.
                // The test expects that error to become INVALID_NUMBER.
                ServiceStatus status = service.AccountInfo(Data(Account("999"))).status;
                AssertStatus(ErrorFields.INVALID_NUMBER, status);
                Assert.Equal("Account 999 was not found", Assert.Single(status.DetailedMessage));

                // 50000 is more than the 25000 the account holds. The provider's Redeem answers
                // error "2" before it takes any points.
                status = service.RedeemPoints(Data(Redemption("100200300", "5001", "INV-1", 50000))).status;
                AssertStatus(ErrorFields.PAYMENT_POINTS_ERROR, status);
                Assert.Equal("Account 100200300 has 25000 points, 50000 were asked for", Assert.Single(status.DetailedMessage));

                // The provider's Check finds that OTHER02 is not the account's client and answers
                // error "6". The test expects AUTHENTICATION_FAILURE.
                status = service.PointBalance(Data(Account("100200300"), "OTHER02")).status;
                AssertStatus(ErrorFields.AUTHENTICATION_FAILURE, status);
                Assert.Equal("Client OTHER02 may not use account 100200300", Assert.Single(status.DetailedMessage));

                // The account and client checks pass, and then Redeem answers error "8" because
                // this account does not allow redemption. The test expects PAYMENT_ERROR.
                status = service.RedeemPoints(Data(Redemption("100200301", "5001", "INV-1", 100))).status;
                AssertStatus(ErrorFields.PAYMENT_ERROR, status);
                Assert.Equal("Account 100200301 does not allow redemption", Assert.Single(status.DetailedMessage));
            }
        }

        [Fact]
        public void RefusedAppTokenGivesSubsystemExceptionWithTheProviderMessage()
        {
            // This provider expects another token, so Serve answers 401 with this message before
            // it routes the request at all.
            using (StartProvider("another-token"))
            {
                IPointsBankImpl service = new ValdaTroPointBankService();
                ServiceStatus status = service.Demographics(Data(Account("100200300"))).status;
                AssertStatus(ErrorFields.SUBSYTEM_EXCEPTION, status);
                Assert.Equal("Authorization has been denied for this request.", Assert.Single(status.DetailedMessage));
            }
        }

        [Fact]
        public void ProviderNotListeningGivesSubsystemException()
        {
            // No provider is started, so the service's call finds nothing listening.
            IPointsBankImpl service = new ValdaTroPointBankService();
            AssertStatus(ErrorFields.SUBSYTEM_EXCEPTION, service.PointBalance(Data(Account("100200300"))).status);
        }
    }
}
