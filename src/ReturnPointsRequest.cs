/*
 * Builds the JSON body for returning points against an original order and transaction, with point
 * amount, cash amount, invoice and order number.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class ReturnPointsRequest
    {
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
        /// <summary>
        /// Both original-number keys use the orginal spelling given in the attributes.
        /// </summary>
        [JsonProperty("orginalOrderNumber")]
        public string OriginalOrderNumber { get; set; }
        [JsonProperty("orginalTransactionNumber")]
        public string OriginalTransactionNumber { get; set; }
        [JsonProperty("pointReturnAmount")]
        public int PointReturnAmount { get; set; }
        [JsonProperty("supplimentalCashAmount")]
        public object SupplementalCashAmount { get; set; }
        [JsonProperty("invoiceNumber")]
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// A long that defaults to 0, so an unset order number is still sent as 0.
        /// </summary>
        [JsonProperty("orderNumber")]
        public long OrderNumber { get; set; }
    }
}
