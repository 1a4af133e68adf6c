/*
 * Carries the account number and client id sent as JSON to request account information.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class AccountInfoRequest
    {
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
    }
}
