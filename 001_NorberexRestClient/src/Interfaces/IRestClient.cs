/*
 * Describes a client that sends one HTTP request per call, building headers and a serialized body
 * from plain arguments, and exposes the HttpClient it uses.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Norberex.RestClient.Interfaces
{
    public interface IRestClient
    {
        HttpClient Client { get; }
        Task<HttpResponseMessage> SendAsync(HttpMethod method, string uri, object content = null, string contentType = "application/json", Dictionary<string, string> headers = null
            , CancellationToken cancellationToken = default(CancellationToken), bool createClient = false, bool disposeOnFinish = false, JsonSerializerSettings serializerSettings = null);

    }
}
