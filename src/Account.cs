/*
 * Maps an account's number, point balance, point value and redeem flag to JSON; three response
 * classes nest it.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class Account
    {
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("pointBalance")]
        public double PointBalance { get; set; }
        [JsonProperty("pointDollarValue")]
        public double PointDollarValue { get; set; }
        /// <summary>
        /// False when the key is missing from the JSON.
        /// </summary>
        [JsonProperty("allowRedeem")]
        public bool AllowRedeem { get; set; }
    }
}
