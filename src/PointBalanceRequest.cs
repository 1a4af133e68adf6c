/*
 * Carries the account number and client id sent as JSON to ask for a point balance.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class PointBalanceRequest
    {
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
    }
}
