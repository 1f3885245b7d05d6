/*
 * Checks the RestClient library without a phone. One test runs a real HttpListener on a loopback
 * port that echoes the request back, so the method, content type, header and body can be compared
 * in one string. Other tests cover the SetContent and SetHeaders request extensions, and how
 * RestClient keeps, replaces and disposes the HttpClient it gets from an IPlatformHttpClient.
 */
using Newtonsoft.Json;
using Norberex.RestClient.Interfaces;
using Norberex.RestClient.Services;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace GarreTra.Tests
{
    public class RestClientTests
    {
        /// <summary>
        /// Counts GetHttpClient calls, so a test can tell when RestClient asked for a new
        /// HttpClient.
        /// </summary>
        class CountingClient : IPlatformHttpClient
        {
            public int Made;
            public HttpClient GetHttpClient() { Made++; return new HttpClient(); }
        }

        [Fact]
        public async Task SendAsync_posts_json_with_headers_and_returns_the_response()
        {
            // Binding to port 0 lets the system choose a free port; the probe is stopped so the
            // HttpListener can use that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Serves one request and writes back, separated by spaces, the method, content type,
            // API-Key header and body.
            var served = Task.Run(async () =>
            {
                var ctx = await listener.GetContextAsync();
                var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                var answer = System.Text.Encoding.UTF8.GetBytes($"{ctx.Request.HttpMethod} {ctx.Request.ContentType} {ctx.Request.Headers["API-Key"]} {body}");
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            });

            var client = new RestClient(new SharedHttpClient());
            using var response = await client.SendAsync(HttpMethod.Post, $"http://127.0.0.1:{port}/v1/user/login", new { username = "ann" },
                headers: new Dictionary<string, string> { ["API-Key"] = "k1" });
            // Awaiting the server task makes any exception it threw fail this test.
            await served;

            // The anonymous object was sent as compact UTF-8 JSON with the given header, e.g.
            // POST, "application/json; charset=utf-8", k1, then the body.
            Assert.Equal("POST application/json; charset=utf-8 k1 {\"username\":\"ann\"}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SetContent_builds_a_body_only_for_the_two_known_content_types()
        {
            // A string dictionary with the form type becomes name=value pairs joined by "&".
            var form = new HttpRequestMessage().SetContent(new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" }, "application/x-www-form-urlencoded");
            Assert.Equal("a=1&b=2", await form.Content.ReadAsStringAsync());
            var encoded = new HttpRequestMessage().SetContent(new Dictionary<string, string> { ["name"] = "Ann & Bo=é" }, "application/x-www-form-urlencoded");
            // Form encoding turns a space into "+", "&" into %26, "=" into %3D and é into its
            // UTF-8 bytes %C3%A9.
            Assert.Equal("name=Ann+%26+Bo%3D%C3%A9", await encoded.Content.ReadAsStringAsync());
            // A value that isn't a string dictionary gets no body with the form type, and so does
            // any other content type.
            Assert.Null(new HttpRequestMessage().SetContent(new { a = 1 }, "application/x-www-form-urlencoded").Content);
            Assert.Null(new HttpRequestMessage().SetContent(new { a = 1 }, "text/plain").Content);
            // The serializer settings are used, so the null property is left out of the JSON.
            var json = new HttpRequestMessage().SetContent(new { a = (string)null, b = 2 }, "application/json", new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            Assert.Equal("{\"b\":2}", await json.Content.ReadAsStringAsync());
        }

        [Fact]
        public void SetHeaders_with_null_leaves_the_request_unchanged()
        {
            var request = new HttpRequestMessage();
            // SetHeaders returns the same request, and null adds no headers.
            Assert.Same(request, request.SetHeaders(null));
            Assert.Empty(request.Headers);
        }

        [Fact]
        public void The_held_client_is_reused_replaced_and_released()
        {
            var platform = new CountingClient();
            var client = new RestClient(platform);
            // With false the held client is reused; true asks the platform for a new one, so two
            // were made.
            var first = client.InitializeClient(false);
            Assert.Same(first, client.InitializeClient(false));
            var second = client.InitializeClient(true);
            Assert.NotSame(first, second);
            Assert.Equal(2, platform.Made);

            // Dispose(true) returns null, which is stored back; the next InitializeClient(false)
            // then has to make a third client.
            client.Client = client.Client.Dispose(true);
            Assert.Null(client.Client);
            Assert.NotNull(client.InitializeClient(false));
            Assert.Equal(3, platform.Made);
            // Dispose(false) returns the same client.
            Assert.Same(client.Client, client.Client.Dispose(false));
        }
    }
}
