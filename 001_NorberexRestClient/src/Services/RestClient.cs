/*
 * Sends HTTP requests through a client obtained from an IPlatformHttpClient factory and kept
 * between calls. Each SendAsync first makes sure a client exists and builds the request with the
 * HttpOperations helpers. It then sends the request and, if asked, disposes the client. Disposal
 * clears Client, so the next call fetches a new one.
 */
using Norberex.RestClient.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Norberex.RestClient.Services
{
    public class RestClient : IRestClient
    {
        public HttpClient Client { get; set; }

        readonly IPlatformHttpClient _platformClient;
        readonly JsonSerializerSettings _serializerSettings;
        public RestClient(IPlatformHttpClient platformClient)
        {
            _platformClient = platformClient;
            // These defaults write dates as UTC and leave out null properties; they apply whenever
            // the caller passes no settings of its own.
            _serializerSettings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        public HttpClient InitializeClient(bool createClient)
        {
            // A client is fetched when none is stored or when createClient forces one; otherwise
            // each call reuses the same instance.
            if (Client == null || createClient)
                Client = _platformClient.GetHttpClient();

            return Client;
        }

        public async Task<HttpResponseMessage> SendAsync(HttpMethod method, string uri, object content = null, string contentType = "application/json", Dictionary<string, string> headers = null, CancellationToken cancellationToken = default, bool createClient = false, bool disposeOnFinish = false, JsonSerializerSettings serializerSettings = null)
        {
            this.InitializeClient(createClient);

            if (serializerSettings == null)
                serializerSettings = _serializerSettings;

            using (var request = new HttpRequestMessage(method, uri).SetHeaders(headers).SetContent(content, contentType, serializerSettings))
            {
                // ResponseHeadersRead completes once the headers arrive, so the caller reads the
                // body later from the returned response; a client disposed on finish reads the
                // whole body first.
                HttpResponseMessage response;
                try
                {
                    response = await this.Client.SendAsync(request, disposeOnFinish ? HttpCompletionOption.ResponseContentRead : HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                }
                finally
                {
                    // Because this runs in finally, the client is released even when sending
                    // throws or is cancelled; with disposeOnFinish false the stored client is
                    // kept.
                    this.Client = this.Client.Dispose(disposeOnFinish);
                }
                return response;
            }
        }
    }
}
