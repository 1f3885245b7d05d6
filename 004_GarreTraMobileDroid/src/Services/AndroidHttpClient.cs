/*
 * Gives callers a new HttpClient on each call, backed by the handler that converts Java
 * exceptions.
 */
using Norberex.RestClient.Interfaces;
using System.Net.Http;


namespace GarreTra.Mobile.Droid.Services
{
    public class AndroidHttpClient : IPlatformHttpClient
    {
        public HttpClient GetHttpClient()
        {
            return new HttpClient(new AndroidClientResponseHandler());
        }
    }
}
