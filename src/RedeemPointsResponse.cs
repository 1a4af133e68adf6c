/*
 * Receives a transaction number and the error flag, code and message from JSON after a redemption.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class RedeemPointsResponse
    {
        [JsonProperty("transactionNumber")]
        public string TransactionNumber { get; set; }
        [JsonProperty("error")]
        public bool Error { get; set; }
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
