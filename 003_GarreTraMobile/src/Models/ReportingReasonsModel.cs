using Newtonsoft.Json;

namespace GarreTra.Mobile.Models
{
    /// <summary>
    /// Pairs a reason's id with the text shown when reporting.
    /// </summary>
    public class ReportingReasonsModel
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }
    }
}
