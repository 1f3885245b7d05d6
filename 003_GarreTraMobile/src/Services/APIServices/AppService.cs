/*
 * Asks the backend for the newest app version on one platform with a single authenticated GET,
 * built from a base address read at construction; the platform string is placed into the path as
 * given.
 */
using System.Threading.Tasks;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services.APIServices.Interfaces;

namespace GarreTra.Mobile.Services.APIServices
{
    public class AppService : IAppService
    {
        private readonly IRequestProvider _requestProvider;
        private readonly string BaseUrl;

        public AppService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
            BaseUrl = BaseFactory.GetBaseURI();
        }

        public async Task<BaseModel<AppData>> GetLatestVersion(string platform)
        {
            return await _requestProvider.GetAsync<AppData>($"{BaseUrl}Version/latest/{platform}");
        }
    }
}
