using Newtonsoft.Json;
namespace GarreTra.Mobile.Models
{
    /// <summary>
    /// Describes a jury member from camelCase JSON: id, name, picture, description, social handle,
    /// and disabled and hidden flags. It has the same shape as CountryModel, except that the id is
    /// a long.
    /// </summary>
    public class JuryModel
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("socialHandle")]
        public string SocialHandle { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        [JsonProperty("hidden")]
        public bool Hidden { get; set; }
    }
}
