/*
 * Declares the call that asks the API for the latest app version for a given platform.
 */
using System.Threading.Tasks;
using GarreTra.Mobile.Models;

namespace GarreTra.Mobile.Services.APIServices.Interfaces
{
    public interface IAppService
    {
        Task<BaseModel<AppData>> GetLatestVersion(string platform);
    }
}
