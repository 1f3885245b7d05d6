/*
 * Account calls for the app: login and sign-up are passed straight to the injected auth handler,
 * while the username check and the country list are built as GET URLs on a base address read once
 * at construction and sent through the request provider. The provider, not this class, adds
 * headers and turns each response into a BaseModel wrapper.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GarreTra.Mobile.Services.APIServices
{
    public class AccountService : IAccountService
    {
        private IAuthHandler _authHandler;
        private IRequestProvider _requestProvider;
        private readonly string _baseUrl;

        public AccountService(IAuthHandler authHandler, IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
            _authHandler = authHandler;
            // Read once here; the paths below are appended with no separator, so they rely on this
            // string ending in one.
            _baseUrl = BaseFactory.GetBaseURI();
        }

        /// <summary>
        /// Login the specified username and password.
        /// </summary>
        /// <returns>The login.</returns>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public Task<BaseModel<UserModel>> Login(string username, string password)
        {
            return _authHandler.Login(username, password);
        }

        /// <summary>
        /// Signs up.
        /// </summary>
        /// <returns>The up.</returns>
        /// <param name="signUpModel">Sign up model.</param>
        public Task<BaseModel<UserModel>> SignUp(SignUpModel signUpModel)
        {
            return _authHandler.SignUp(signUpModel);
        }

        public Task<BaseModel<bool>> UsernameAvailability(string username)
        {
            // EscapeDataString keeps characters such as spaces or & in the username from breaking
            // the query, e.g. "a b&c" becomes "a%20b%26c".
            string url = _baseUrl + "User/availability?username=" + System.Uri.EscapeDataString(username);
            return _requestProvider.GetAsync<bool>(url);
        }

        public Task<BaseModel<IEnumerable<CountryModel>>> ListCountries(int start = 0, int limit = 0)
        {
            var url = $"{_baseUrl}country/list/{start}/{limit}";
            return _requestProvider.GetAsync<IEnumerable<CountryModel>>(url);
        }
    }
}
