/*
 * Builds the JSON body for cancelling points from an earlier transaction on an account.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class CancelPointsRequest
    {
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
        /// <summary>
        /// The JsonProperty string, orginalTransactionNumber, sets the wire key, not the property
        /// name.
        /// </summary>
        [JsonProperty("orginalTransactionNumber")]
        public string OriginalTransactionNumber { get; set; }
        [JsonProperty("pointCancelAmount")]
        public int PointCancelAmount { get; set; }
        /// <summary>
        /// Typed as object, so any assigned value is written as it is; left unset, default settings
        /// write null.
        /// </summary>
        [JsonProperty("supplementalCashAmount")]
        public object SupplementalCashAmount { get; set; }
        [JsonProperty("invoiceNumber")]
        public string InvoiceNumber { get; set; }
        [JsonProperty("orderNumber")]
        public long OrderNumber { get; set; }
    }

}
