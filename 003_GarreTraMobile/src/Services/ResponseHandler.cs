/*
 * Turns an HTTP response body into BaseModel<T>: Handle reads the content stream, deserializes it
 * with Json.NET on a worker thread, and stamps the result with the name of the response's status
 * code. A missing or unreadable stream yields null instead of an exception.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GarreTra.Mobile.Models;
using Newtonsoft.Json;

namespace GarreTra.Mobile.Services
{
    public class ResponseHandler
    {
        public static async Task<BaseModel<T>> Handle<T>(HttpResponseMessage response, JsonSerializerSettings serializerSettings)
        {
            var content = await GetResponseContent<T>(response, serializerSettings);
            if (content != null)
                content.StatusCode = response.StatusCode.ToString();
            return content;
        }

        public static async Task<BaseModel<T>> GetResponseContent<T>(HttpResponseMessage response, JsonSerializerSettings serializerSettings)
        {
            var streamResponse = await response.Content?.ReadAsStreamAsync();

            if (streamResponse == null || !streamResponse.CanRead)
                return null;

            return await DeserializeJsonFromStream<BaseModel<T>>(streamResponse, serializerSettings);
        }

        private static T DeserializeJsonFromString<T>(string json, JsonSerializerSettings serializerSettings)
        {
            // Blank or whitespace input gives default(T), e.g. null for a class, instead of a
            // parse error.
            if (string.IsNullOrWhiteSpace(json))
                return default(T);

            if (serializerSettings == null)
            {
                serializerSettings = new JsonSerializerSettings
                {
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    NullValueHandling = NullValueHandling.Ignore
                };
            }
            return JsonConvert.DeserializeObject<T>(json, serializerSettings);
        }

        private static async Task<T> DeserializeJsonFromStream<T>(Stream stream, JsonSerializerSettings serializerSettings)
        {
            if (stream == null || !stream.CanRead)
                return default(T);

            using (var sr = new StreamReader(stream))
            using (var jtr = new JsonTextReader(sr))
            {
                var js = JsonSerializer.CreateDefault(serializerSettings);
                // Deserialization runs through Task.Run so the blocking stream read happens off
                // the calling thread; the readers are disposed only after it finishes because the
                // await sits inside the using blocks.
                return await Task.Run(() => js.Deserialize<T>(jtr));
            }
        }
    }
}
