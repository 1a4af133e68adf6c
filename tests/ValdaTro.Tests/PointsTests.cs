using MarsFramework;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.PointsBank;
using Xunit;
using static ValdaTro.Tests.Platform;

namespace ValdaTro.Tests
{
    public class PointsTests
    {
        /// <summary>
        /// The balance comes back as a string, so tests compare text such as "24500" rather than
        /// numbers.
        /// </summary>
        static string Balance(IPointsBankImpl service)
        {
            return service.PointBalance(Data(Account("100200300"))).participant.pointBalance.pointBalance;
        }

        /// <summary>
        /// Redeems 500 points for order 5001 and returns the transaction reference code, which must
        /// be non-empty because return and cancel point back to it.
        /// </summary>
        static string Redeem500(IPointsBankImpl service)
        {
            var result = service.RedeemPoints(Data(Redemption("100200300", "5001", "INV-5001", 500)));
            AssertStatus(ErrorFields.SUCCESS, result.status);
            Assert.False(string.IsNullOrEmpty(result.transactionInformation.transactionReferenceCode));
            return result.transactionInformation.transactionReferenceCode;
        }

        [Fact]
        public void RedeemPointsTakesPointsOffTheBalance()
        {
            using (StartProvider())
            {
                IPointsBankImpl service = new ValdaTroPointBankService();
                Redeem500(service);
                // The 25000 starting points less the 500 redeemed gives 24500.
                Assert.Equal("24500", Balance(service));
            }
        }

        [Fact]
        public void ReturnPointsGivesPointsBackAgainstTheRedemption()
        {
            using (StartProvider())
            {
                IPointsBankImpl service = new ValdaTroPointBankService();
                string redemption = Redeem500(service);
                var result = service.ReturnPoints(Data(new ReturnPointsSearchOptions
                {
                    participantIdentity = Account("100200300"),
                    returnDetails = new ReturnDetails
                    {
                        returnOrderInformation = new OrderInformation { originalOrderId = "5001", currentOrderId = "5002" },
                        returnInformation = new PointsInformation { invoiceId = "INV-5002", pointAmount = 200, originalTransactionReferenceCode = redemption }
                    }
                }));
                AssertStatus(ErrorFields.SUCCESS, result.status);
                // The return gets its own reference code instead of reusing the redemption's, and
                // 200 of the 500 points come back: 24500 + 200 = 24700.
                Assert.NotEqual(redemption, result.transactionInformation.transactionReferenceCode);
                Assert.Equal("24700", Balance(service));
            }
        }

        [Fact]
        public void CancelPointsGivesPointsBackAgainstTheRedemption()
        {
            using (StartProvider())
            {
                IPointsBankImpl service = new ValdaTroPointBankService();
                string redemption = Redeem500(service);
                var result = service.CancelPoints(Data(new CancelPointsSearchOptions
                {
                    participantIdentity = Account("100200300"),
                    cancelDetails = new CancelDetails
                    {
                        cancelOrderInformation = new OrderInformation { currentOrderId = "3000000003" },
                        cancelInformation = new PointsInformation { invoiceId = "INV-5003", pointAmount = 300, originalTransactionReferenceCode = redemption }
                    }
                }));
                AssertStatus(ErrorFields.SUCCESS, result.status);
                Assert.NotEqual(redemption, result.transactionInformation.transactionReferenceCode);
                // Cancelling 300 points against the same redemption gives 24500 + 300 = 24800,
                // with a new reference code as for a return.
                Assert.Equal("24800", Balance(service));
            }
        }
    }
}
