// Stand-in for the MARS platform's entity types (Obvifen.MMS.Entities): the search options that
// the platform hands in and the results it reads back. Only the members that the ValdaTro
// plug-in uses.
using System.Collections.ObjectModel;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Enums;
using Obvifen.MMS.Entities.Participant;

namespace Obvifen.MMS.Entities.Core
{
    public class ServiceStatus
    {
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public Collection<string> DetailedMessage { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Participant
{
    public class ParticipantIdentity
    {
        public string accountIdentifier { get; set; }
    }

    public class IndividualInformation
    {
        public ParticipantDemographics contactInformation { get; set; }
    }

    public class ParticipantDemographics
    {
        public ContactName contactName { get; set; }
        public string emailAddress { get; set; }
        public Collection<ContactNumber> contactNumbers { get; set; }
        public Collection<Address> addresses { get; set; }
    }

    public class ContactName
    {
        public string firstName { get; set; }
        public string middleName { get; set; }
        public string lastName { get; set; }
    }

    public class ContactNumber
    {
        public string phoneNumber { get; set; }
        public PhoneType phoneType { get; set; }
    }

    public class Address
    {
        public string addressLine1 { get; set; }
        public string addressLine2 { get; set; }
        public string city { get; set; }
        public string stateProvince { get; set; }
        public string postalCode { get; set; }
        public string countryCode { get; set; }
    }
}

namespace Obvifen.MMS.Entities.PointsBank
{
    public class Participant
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public ParticipantPointBalance pointBalance { get; set; }
        public IndividualInformation contactInformation { get; set; }
    }

    public class ParticipantPointBalance
    {
        public string pointBalance { get; set; }
        public string pointCurrency { get; set; }
    }

    public class TransactionInformation
    {
        public string transactionReferenceCode { get; set; }
    }

    public class OrderInformation
    {
        public string currentOrderId { get; set; }
        public string originalOrderId { get; set; }
        public decimal orderTotalAmount { get; set; }
    }

    public class PointsInformation
    {
        public string invoiceId { get; set; }
        public decimal? pointAmount { get; set; }
        public decimal? supplementalCashAmount { get; set; }
        public string originalTransactionReferenceCode { get; set; }
    }

    public class RedemptionDetails
    {
        public OrderInformation orderInformation { get; set; }
        public PointsInformation redemptionInformation { get; set; }
    }

    public class ReturnDetails
    {
        public OrderInformation returnOrderInformation { get; set; }
        public PointsInformation returnInformation { get; set; }
    }

    public class CancelDetails
    {
        public OrderInformation cancelOrderInformation { get; set; }
        public PointsInformation cancelInformation { get; set; }
    }

    public class RedeemPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public RedemptionDetails redemptionDetails { get; set; }
    }

    public class ReturnPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public ReturnDetails returnDetails { get; set; }
    }

    public class CancelPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public CancelDetails cancelDetails { get; set; }
    }

    public class ReversePointsSearchOptions { }
    public class IssuePointsSearchOptions { }
    public class TransactionSearchOptions { }
    public class HoldPointsSearchOptions { }
    public class ServiceStatusCheckSearchOptions { }

    public class SearchResult
    {
        public ServiceStatus status { get; set; }
    }

    public class AccountInfoSearchResult : SearchResult
    {
        public Participant participant { get; set; }
    }

    public class DemographicsSearchResult : SearchResult
    {
        public Participant participant { get; set; }
    }

    public class PointBalanceSearchResult : SearchResult
    {
        public Participant participant { get; set; }
    }

    public class RedeemPointsSearchResult : SearchResult
    {
        public TransactionInformation transactionInformation { get; set; }
    }

    public class ReturnPointsSearchResult : SearchResult
    {
        public TransactionInformation transactionInformation { get; set; }
    }

    public class CancelPointsSearchResult : SearchResult
    {
        public TransactionInformation transactionInformation { get; set; }
    }

    public class ReversePointsSearchResult : SearchResult { }
    public class IssuePointsSearchResult : SearchResult { }
    public class TransactionSearchResult : SearchResult { }
    public class HoldPointsSearchResult : SearchResult { }
    public class ServiceStausSearchResult : SearchResult { }
}
