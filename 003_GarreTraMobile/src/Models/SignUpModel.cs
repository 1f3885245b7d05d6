using System;
using Newtonsoft.Json;

namespace GarreTra.Mobile.Models
{
    /// <summary>
    /// Request body for registration, serialized with camelCase keys. CountryId is a non-nullable
    /// long, so an unset value is sent as 0. Dob is written in Newtonsoft's default ISO 8601 date
    /// format.
    /// </summary>
    public class SignUpModel
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("dob")]
        public DateTime Dob { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("countryId")]
        public long CountryId { get; set; }

        [JsonProperty("profilePicture")]
        public string ProfilePicture { get; set; }
    }
}
