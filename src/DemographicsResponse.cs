/*
 * Has the same shape and keys as AccountInfoResponse: account, participant and error fields read
 * from JSON, with nested objects null when absent.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class DemographicsResponse
    {
        [JsonProperty("account")]
        public Account Account { get; set; }
        [JsonProperty("participant")]
        public Participant Participant { get; set; }
        [JsonProperty("error")]
        public bool Error { get; set; }
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
