using MarsFramework;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Enums;
using Obvifen.MMS.Entities.Participant;
using Xunit;
using static ValdaTro.Tests.Platform;

namespace ValdaTro.Tests
{
    public class LookUpTests
    {
        /// <summary>
        /// Compares every contact field with the expected data for account 100200300. Assert.Single
        /// fails unless there is exactly one phone number and one address, and the phone type has
        /// to arrive as the PhoneType.HOME enum value.
        /// </summary>
        static void AssertAdaDetails(ParticipantDemographics details)
        {
            Assert.Equal("Ada", details.contactName.firstName);
            Assert.Equal("K", details.contactName.middleName);
            Assert.Equal("Lindqvist", details.contactName.lastName);
            Assert.Equal("ada.lindqvist@example.com", details.emailAddress);
            ContactNumber phone = Assert.Single(details.contactNumbers);
            Assert.Equal("6125550142", phone.phoneNumber);
            Assert.Equal(PhoneType.HOME, phone.phoneType);
            Address address = Assert.Single(details.addresses);
            Assert.Equal("410 Harbor Street", address.addressLine1);
            Assert.Equal("Apt 3", address.addressLine2);
            Assert.Equal("Duluth", address.city);
            Assert.Equal("MN", address.stateProvince);
            Assert.Equal("55802", address.postalCode);
            Assert.Equal("US", address.countryCode);
        }

        [Fact]
        public void AccountInfoGivesBalanceAndDetails()
        {
            using (StartProvider())
            {
                IPointsBankImpl service = new ValdaTroPointBankService();
                var result = service.AccountInfo(Data(Account("100200300")));
                AssertStatus(ErrorFields.SUCCESS, result.status);
                Assert.Equal("100200300", result.participant.participantIdentity.accountIdentifier);
                // The balance comes back as the string "25000", not as a number.
                Assert.Equal("25000", result.participant.pointBalance.pointBalance);
                AssertAdaDetails(result.participant.contactInformation.contactInformation);
                // An account number with a query delimiter reaches the provider whole.
                AssertStatus(ErrorFields.INVALID_NUMBER, service.AccountInfo(Data(Account("100200300&1"))).status);
            }
        }

        [Fact]
        public void DemographicsGivesDetails()
        {
            using (StartProvider())
            {
                IPointsBankImpl service = new ValdaTroPointBankService();
                var result = service.Demographics(Data(Account("100200300")));
                AssertStatus(ErrorFields.SUCCESS, result.status);
                Assert.Equal("100200300", result.participant.participantIdentity.accountIdentifier);
                AssertAdaDetails(result.participant.contactInformation.contactInformation);
                // If the "&" split the query, AccountNumber would arrive as 100200300 and the
                // look-up would succeed, so this status would be SUCCESS.
                AssertStatus(ErrorFields.INVALID_NUMBER, service.Demographics(Data(Account("100200300&1"))).status);
            }
        }

        [Fact]
        public void PointBalanceGivesPointsAndDollarValue()
        {
            using (StartProvider())
            {
                IPointsBankImpl service = new ValdaTroPointBankService();
                var result = service.PointBalance(Data(Account("100200300")));
                AssertStatus(ErrorFields.SUCCESS, result.status);
                Assert.Equal("100200300", result.participant.participantIdentity.accountIdentifier);
                Assert.Equal("25000", result.participant.pointBalance.pointBalance);
                // The provider's LookUp sends pointDollarValue as the balance divided by 100:
                // 25000 / 100 = 250. The test expects this value as the string "250" in
                // pointCurrency.
                Assert.Equal("250", result.participant.pointBalance.pointCurrency);
                AssertStatus(ErrorFields.INVALID_NUMBER, service.PointBalance(Data(Account("100200300&1"))).status);
            }
        }
    }
}
