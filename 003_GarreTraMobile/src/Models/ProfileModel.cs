/*
 * Holds a user's profile as read from camelCase JSON. Dob is a DateTime here, and CountryId is a
 * nullable int, so a null or missing countryId stays null rather than becoming 0.
 */
using System;
using Newtonsoft.Json;
namespace GarreTra.Mobile.Models
{
    public class ProfileModel
    {

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("dob")]
        public DateTime Dob { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("emailVerified")]
        public bool EmailVerified { get; set; }

        [JsonProperty("countryId")]
        public int? CountryId { get; set; }

        [JsonProperty("profilePicture")]
        public string ProfilePicture { get; set; }
    }
}
