/*
 * Receives account details, participant data and error fields from JSON; Account and Participant
 * stay null when their keys are absent.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class AccountInfoResponse
    {
        [JsonProperty("account")]
        public Account Account { get; set; }
        [JsonProperty("participant")]
        public Participant Participant { get; set; }
        /// <summary>
        /// Check this flag first; it reads false if the key is absent.
        /// </summary>
        [JsonProperty("error")]
        public bool Error { get; set; }
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
