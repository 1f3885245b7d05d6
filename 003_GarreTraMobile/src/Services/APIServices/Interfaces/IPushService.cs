/*
 * Declares the calls that register the device's push token with the API for a platform and sign
 * the device out of push.
 */
using System.Threading.Tasks;
using GarreTra.Mobile.Models;

namespace GarreTra.Mobile.Services.APIServices.Interfaces
{
    public interface IPushService
    {
        Task<BaseModel<PushResponse>> Register(string Platform, string Token, string EndPointArn = null);
        Task<BaseModel<bool>> PNLogOut(LogoutModel pushLogout);
    }
}
