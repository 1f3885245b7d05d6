using System.Threading.Tasks;
using GarreTra.Mobile.Models;

namespace GarreTra.Mobile.Services
{
    /// <summary>
    /// Sends API requests with the auth handler's headers and reads the response envelope.
    /// </summary>
    public interface IRequestProvider
    {
        Task<BaseModel<TResult>> GetAsync<TResult>(string uri, bool authRequired = true);
        Task<BaseModel<TResult>> PutAsync<TResult>(string uri, object content, string contentType = "application/json", bool authRequired = true);
        Task<BaseModel<TResult>> PostAsync<TResult>(string uri, object content, string contentType = "application/json", bool authRequired = true);
        Task<BaseModel<TResult>> DeleteAsync<TResult>(string uri, bool authRequired = true);
    }
}
