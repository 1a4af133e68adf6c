/*
 * Reads an error code and a message; the message key is capitalized, unlike errorCode.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class ErrorResponse
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty("Message")]
        public string Message { get; set; }
    }
}
