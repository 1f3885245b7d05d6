/*
 * Factory that builds a new HttpClient on every call rather than handing out one instance.
 */
using Norberex.RestClient.Interfaces;
using System.Net.Http;

namespace Norberex.RestClient.Services
{
    public class SharedHttpClient : IPlatformHttpClient
    {
        public HttpClient GetHttpClient()
        {
            return new HttpClient();
        }
    }
}
