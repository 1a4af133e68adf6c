/*
 * Builds the JSON body for redeeming points on an order, with order total, points used, cash
 * amount, invoice and order number.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class RedeemPointsRequest
    {
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
        [JsonProperty("orderTotalAmount")]
        public int OrderTotalAmount { get; set; }
        [JsonProperty("pointRedemptionAmount")]
        public int PointRedemptionAmount { get; set; }
        /// <summary>
        /// The wire key is supplimentalCashAmount, not the supplementalCashAmount key that
        /// CancelPointsRequest uses.
        /// </summary>
        [JsonProperty("supplimentalCashAmount")]
        public object SupplementalCashAmount { get; set; }
        [JsonProperty("invoiceNumber")]
        public string InvoiceNumber { get; set; }
        [JsonProperty("orderNumber")]
        public long OrderNumber { get; set; }
    }
}
