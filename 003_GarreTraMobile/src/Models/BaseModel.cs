/*
 * Generic response envelope that pairs a payload of type T with a text status code, a message and
 * a total count; an absent totalCount stays 0.
 */
using Newtonsoft.Json;
namespace GarreTra.Mobile.Models
{
    public class BaseModel<T>
    {
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("totalCount")]
        public long TotalCount { get; set; }
    }
}
