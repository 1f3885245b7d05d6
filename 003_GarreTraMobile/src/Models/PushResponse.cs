/*
 * PushResponse maps a push registration record, including its token and endpoint ARN. UserId is
 * typed object, so it holds whatever JSON value arrives, such as a number, a string or null.
 * LogoutModel has no attribute and serializes as "EndpointArn".
 */
using System;
using Newtonsoft.Json;
namespace GarreTra.Mobile.Models
{

    public class PushResponse
    {
        [JsonProperty("registrationID")]
        public long RegistrationId { get; set; }

        [JsonProperty("userID")]
        public object UserId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("endpointArn")]
        public string EndpointArn { get; set; }

        [JsonProperty("hidden")]
        public bool Hidden { get; set; }

        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }

        [JsonProperty("dateAdded")]
        public DateTime DateAdded { get; set; }

        [JsonProperty("dateModified")]
        public DateTime DateModified { get; set; }
    }
    public class LogoutModel
    {
        public string EndpointArn { get; set; }
    }
}
