/*
 * Registers the device's push token with the backend and unregisters it at logout, both as POSTs
 * through the request provider on a base address read at construction.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Xamarin.Forms;

namespace GarreTra.Mobile.Services.APIServices
{
    public class PushService : IPushService
    {
        private readonly IRequestProvider _requestProvider;
        private readonly string _baseUrl;

        public PushService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
            _baseUrl = BaseFactory.GetBaseURI();
        }
        public async Task<BaseModel<PushResponse>> Register(string Platform, string Token, string EndPointArn = null)
        {
            var pushBody = new Dictionary<string, string>{
                            {"Platform", Platform},
                            {"Token", Token }
                        };

            // The key is added only when a value is given, so calls without it send just Platform
            // and Token; the key is spelled EndpointArn, unlike the parameter.
            if (EndPointArn != null)
                pushBody.Add("EndpointArn", EndPointArn);

            return await _requestProvider.PostAsync<PushResponse>($"{_baseUrl}Notification/Register", pushBody);
        }

        public async Task<BaseModel<bool>> PNLogOut(LogoutModel pushLogout)
        {
            return await _requestProvider.PostAsync<bool>($"{_baseUrl}Notification/Logout", pushLogout);
        }
    }
}
