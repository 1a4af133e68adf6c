/*
 * Reads a balance reply: a top-level account number, the nested Account, and the error flag, code
 * and message.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class PointBalanceResponse
    {
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
        /// <summary>
        /// Null if the reply has no account key.
        /// </summary>
        [JsonProperty("account")]
        public Account Account { get; set; }
        [JsonProperty("error")]
        public bool Error { get; set; }
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
