using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GarreTra.Mobile.Models;
using Newtonsoft.Json;

namespace GarreTra.Mobile.Services
{
    public class ResponseHandler
    {
        public static async Task<BaseModel<T>> Handle<T>(HttpResponseMessage response, JsonSerializerSettings serializer)
        {
            var content = await GetResponseContent<T>(response, serializer);
            if (content != null)
                content.StatusCode = response.StatusCode.ToString();
            return content;
        }

        public static async Task<BaseModel<T>> GetResponseContent<T>(HttpResponseMessage response, JsonSerializerSettings serializer)
        {
            var streamResponse = await response.Content?.ReadAsStreamAsync();

            if (streamResponse == null || !streamResponse.CanRead)
                return null;

            BaseModel<T> contentResponse = await DeserializeJsonFromStream<BaseModel<T>>(streamResponse, serializer);
            return contentResponse;
        }

        private static T DeserializeJsonFromString<T>(string json, JsonSerializerSettings serializer)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default(T);

            if (serializer == null)
            {
                serializer = new JsonSerializerSettings
                {
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    NullValueHandling = NullValueHandling.Ignore
                };
            }
            return JsonConvert.DeserializeObject<T>(json, serializer);
        }

        private static async Task<T> DeserializeJsonFromStream<T>(Stream stream, JsonSerializerSettings serializer)
        {
            if (stream == null || !stream.CanRead)
                return default(T);

            using (var sr = new StreamReader(stream))
            using (var jtr = new JsonTextReader(sr))
            {
                var js = JsonSerializer.CreateDefault(serializer);
                var searchResult = await Task.Run(() => js.Deserialize<T>(jtr));
                return searchResult;
            }
        }
    }
}
