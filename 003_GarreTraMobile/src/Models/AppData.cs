/*
 * Holds one app release record read from JSON with PascalCase keys: its numeric and text version,
 * platform, release date, and whether the release is marked mandatory.
 */
using System;
using Newtonsoft.Json;
namespace GarreTra.Mobile.Models
{
    

    public class AppData
    {
        [JsonProperty("VersionID")]
        public long VersionId { get; set; }

        [JsonProperty("VersionNumber")]
        public string VersionNumber { get; set; }

        [JsonProperty("Platform")]
        public string Platform { get; set; }

        [JsonProperty("ReleaseDate")]
        public DateTime ReleaseDate { get; set; }

        [JsonProperty("Mandatory")]
        public bool Mandatory { get; set; }
    }
}
