/*
 * Carries the account number and client id sent as JSON to request demographics.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class DemographicsRequest
    {
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
    }
}
