// Stand-in for the MARS platform (MarsFramework): the host contract, the data it hands to a
// plug-in, and its status table. Only the members that the ValdaTro plug-in uses.
using System.Collections.Generic;
using Obvifen.MMS.Entities.Performance.Interfaces;
using Obvifen.MMS.Entities.PointsBank;

namespace MarsFramework
{
    /// <summary>
    /// Platform statuses, each "code|detail|message".
    /// </summary>
    public static class ErrorFields
    {
        public const string SUCCESS = "1000|Request processed successfully|Success";
        public const string PROCESS_FAILURE = "1001|{ExternalServiceCallName} call failed with error code {ErrorCode}: {ErrorDescription}|Process failure";
        public const string PARTICIPANT_ERROR = "1002|Account identifier is missing|Participant error";
        public const string DATA_VALIDATION_ERROR = "1003|Required data is missing or invalid|Data validation error";
        public const string SUBSYTEM_EXCEPTION = "1004|The points provider could not be reached or refused the call|Subsystem exception";
        public const string TIMEOUT = "1005|The points provider did not answer in time|Timeout";
        public const string INVALID_NUMBER = "1006|Account number not found|Invalid number";
        public const string PAYMENT_POINTS_ERROR = "1007|Not enough points|Payment points error";
        public const string FAILOVER_SUCCESS = "1008|Processed by failover|Failover success";
        public const string AUTHENTICATION_FAILURE = "1009|Client not authorised|Authentication failure";
        public const string PAYMENT_ERROR = "1010|Points payment refused|Payment error";
        public const string UNKNOWN_ERROR = "1011|Unknown provider error|Unknown error";
        public const string NOT_IMPLEMENTED = "1012|Operation not supported by this provider|Not implemented";
    }
}

namespace MarsFramework.Entities
{
    /// <summary>
    /// What the platform hands to every plug-in call.
    /// </summary>
    public class ImplementationDataObject
    {
        public object MethodData { get; set; }
        public ApplicationData appData { get; set; }
        public IEvent iEvent { get; set; }
    }

    /// <summary>
    /// The calling client's configured attributes, by code.
    /// </summary>
    public class ApplicationData
    {
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public string GetAttributeValueByCd(string code)
        {
            string value;
            return Attributes.TryGetValue(code, out value) ? value : null;
        }
    }
}

namespace MarsFramework.Interfaces
{
    using MarsFramework.Entities;

    public interface IImpl
    {
    }

    public interface IPointsBankImpl
    {
        AccountInfoSearchResult AccountInfo(ImplementationDataObject data);
        CancelPointsSearchResult CancelPoints(ImplementationDataObject data);
        DemographicsSearchResult Demographics(ImplementationDataObject data);
        PointBalanceSearchResult PointBalance(ImplementationDataObject data);
        RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data);
        ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data);
        ReversePointsSearchResult ReversePoints(ImplementationDataObject data);
        TransactionSearchResult TransactionHistory(ImplementationDataObject data);
        ServiceStausSearchResult ServiceStatusCheck(ImplementationDataObject data);
        HoldPointsSearchResult HoldPoints(ImplementationDataObject data);
        IssuePointsSearchResult IssuePoints(ImplementationDataObject data);
    }
}
