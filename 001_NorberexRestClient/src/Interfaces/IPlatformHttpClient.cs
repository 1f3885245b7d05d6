/*
 * Supplies the HttpClient instances that RestClient sends requests through.
 */
using System.Net.Http;

namespace Norberex.RestClient.Interfaces
{
    public interface IPlatformHttpClient
    {
        HttpClient GetHttpClient();
    }
}
