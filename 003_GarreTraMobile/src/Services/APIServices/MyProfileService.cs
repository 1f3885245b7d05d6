/*
 * Reads and changes the signed-in user's profile through the User resource: GET fetches it, PUT
 * sends a whole ProfileModel back, and a POST to its password path changes the password. All three
 * go through the request provider with its default auth headers and JSON content type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Xamarin.Forms;

namespace GarreTra.Mobile.Services.APIServices
{
    public class MyProfileService : IMyProfileService
    {
        private IRequestProvider _requestProvider;
        private readonly string _baseUrl;

        public MyProfileService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
            _baseUrl = BaseFactory.GetBaseURI();
        }

        /// <summary>
        /// Myprofile this instance.
        /// </summary>
        /// <returns></returns>
        public async Task<BaseModel<ProfileModel>> MyProfile()
        {
            return await _requestProvider.GetAsync<ProfileModel>(_baseUrl + "User");
        }

        /// <summary>
        /// Updates the profile info.
        /// </summary>
        /// <returns>The profile info.</returns>
        /// <param name="profile">Profile.</param>
        public Task<BaseModel<ProfileModel>> UpdateProfileInfo(ProfileModel profile)
        {
            return _requestProvider.PutAsync<ProfileModel>(_baseUrl + "User", profile);
        }

        public async Task<BaseModel<bool>> ResetPassword(string oldpassword, string newpassword)
        {
            // Both passwords go into one dictionary with the keys oldPassword and newPassword, and
            // the outcome comes back as a BaseModel<bool>.
            var @params = new Dictionary<string, string>{
                    { "oldPassword", oldpassword }, { "newPassword", newpassword } };

            return await _requestProvider.PostAsync<bool>(_baseUrl + "User/password", @params);
        }
    }
}
