/*
 * Extension helpers that RestClient chains to build a request and release its client. The header
 * and content helpers change the same HttpRequestMessage and return it, so they can be chained.
 * The dispose helper returns the reference to store, which is null once the client is disposed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;

namespace Norberex.RestClient.Services
{
    public static class HttpOperations
    {
        public static HttpRequestMessage SetHeaders(this HttpRequestMessage request, Dictionary<string, string> headers)
        {
            // A null dictionary leaves the request unchanged, so callers can pass no headers.
            if (headers == null)
                return request;

            foreach (var item in headers)
            {
                // Content headers such as Content-Type belong on the content, and adding them to
                // request headers throws.
                request.Headers.Add(item.Key, item.Value);
            }

            return request;
        }

        public static HttpRequestMessage SetContent(this HttpRequestMessage httpRequest, object content, string contentType, JsonSerializerSettings serializerSettings = null)
        {
            if (content == null) return httpRequest;

            // Matching is exact, so a type with parameters, such as "application/json;
            // charset=utf-8", gets no body, and neither does any other type.
            switch (contentType)
            {
                case "application/json":
                    var jsonString = JsonConvert.SerializeObject(content, serializerSettings);
                    httpRequest.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                    break;
                case "application/x-www-form-urlencoded":

                    // Form data must be a Dictionary<string, string>, and any other type gives no
                    // body. Pairs are URL-encoded and joined, so a=1 and b=2 become "a=1&b=2".
                    if (content is Dictionary<string, string> d)
                    {
                        var formContentString = string.Join("&", d.Select(data => string.Format("{0}={1}", WebUtility.UrlEncode(data.Key), WebUtility.UrlEncode(data.Value))));
                        httpRequest.Content = new StringContent(formContentString, Encoding.UTF8, "application/x-www-form-urlencoded");
                    }

                    break;
            }

            return httpRequest;
        }

        public static HttpClient Dispose(this HttpClient httpClient, bool disposeOnFinish)
        {
            // Returning null after disposal lets the caller store the result, so the next
            // InitializeClient sees no client and asks the factory for a new one.
            if (httpClient != null && disposeOnFinish)
            {
                httpClient.Dispose();
                httpClient = null;
            }

            return httpClient;
        }
    }
}
