using Newtonsoft.Json;
namespace GarreTra.Mobile.Models
{
    /// <summary>
    /// User record from camelCase JSON, including the access token. Dob is kept as a raw string.
    /// CountryId is a non-nullable long, so a JSON null for countryId makes Newtonsoft throw during
    /// deserialization instead of leaving the value empty.
    /// </summary>
    public class UserModel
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
        public string Dob { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("emailVerified")]
        public bool EmailVerified { get; set; }

        [JsonProperty("countryId")]
        public long CountryId { get; set; }

        [JsonProperty("profilePicture")]
        public string ProfilePicture { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
