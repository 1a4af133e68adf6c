/*
 * Maps a participant's name, email, three phone numbers and postal address from JSON;
 * AccountInfoResponse and DemographicsResponse nest it.
 */
using Newtonsoft.Json;

namespace ValdaTro.ProviderObjects
{
    public class Participant
    {
        /// <summary>
        /// These keys are PascalCase, unlike the camelCase keys in the other classes; serialization
        /// writes them exactly as given.
        /// </summary>
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }
        [JsonProperty("LastName")]
        public string LastName { get; set; }
        [JsonProperty("MiddleInitial")]
        public string MiddleInitial { get; set; }
        [JsonProperty("EmailAddress")]
        public string EmailAddress { get; set; }
        /// <summary>
        /// Phone numbers are nullable longs, so a missing or null value stays null instead of
        /// becoming 0.
        /// </summary>
        [JsonProperty("DayPhoneNumber")]
        public long? DayPhoneNumber { get; set; }
        [JsonProperty("NightPhoneNumber")]
        public long? NightPhoneNumber { get; set; }
        [JsonProperty("MobilePhoneNumber")]
        public long? MobilePhoneNumber { get; set; }
        [JsonProperty("AddressLine1")]
        public string AddressLine1 { get; set; }
        [JsonProperty("AddressLine2")]
        public string AddressLine2 { get; set; }
        [JsonProperty("City")]
        public string City { get; set; }
        [JsonProperty("StateProvince")]
        public string StateProvince { get; set; }
        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }
        [JsonProperty("PostalClientID")]
        public string PostalClientID { get; set; }
    }
}
