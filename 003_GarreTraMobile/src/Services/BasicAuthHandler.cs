/*
 * Builds request headers and performs the login and sign-up calls against the API base address
 * from BaseFactory, saving the returned access token in Settings. GetHeaders always adds the API
 * key header and, when authentication is required, adds a bearer token read from Settings at call
 * time. Login and SignUp send unauthenticated JSON posts through the injected rest client. They
 * pass each response to ResponseHandler with UTC, null-ignoring serializer settings, and store the
 * token only on a successful status with non-null data. Both throw InternetException before any
 * request when the device reports no internet access.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Norberex.RestClient.Interfaces;
using Newtonsoft.Json;
namespace GarreTra.Mobile.Services
{
    public class BasicAuthHandler : IAuthHandler
    {
        /// <summary>
        /// Holds the token most recently placed in an Authorization header; only GetHeaders sets
        /// it, not Login or SignUp.
        /// </summary>
        public string AuthSecret { get; private set; }
        private IRestClient _restClient;
        private string _baseUrl;

        private readonly JsonSerializerSettings _serializerSettings;
        public BasicAuthHandler(IRestClient restClient)
        {
            _restClient = restClient;
            // The base address is read once here, so a later change to the GARRETRA_API_URL
            // environment variable is not seen by this instance.
            _baseUrl = BaseFactory.GetBaseURI();
            _serializerSettings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        public async Task RefreshToken()
        {
        }
        public Dictionary<string, string> GetHeaders(bool authRequired)
        {
            var headers = new Dictionary<string, string> {
                { "HOMEVIDEO-API-KEY", BaseFactory.GetApiKey() }
            };
            if (authRequired)
            {
                // The token is read from Settings on each call, so a token saved by Login or
                // SignUp is used by the next authenticated request.
                AuthSecret = Settings.AccessToken;
                headers.Add("Authorization", $"Bearer {AuthSecret}");
            }
            return headers;
        }

        public async Task<BaseModel<UserModel>> Login(string username, string secret)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new InternetException();
            }
            var uri = _baseUrl + "user/login";
            var content = new { Username = username, Password = secret };
            var headers = GetHeaders(false);
            var response = await _restClient.SendAsync(HttpMethod.Post, uri, content, "application/json",
                headers, default, false, false, null);


            var result = await ResponseHandler.Handle<UserModel>(response, _serializerSettings);
            // A failed status or missing data leaves the stored token unchanged, and the result is
            // still returned so the caller can show its message.
            if (response.IsSuccessStatusCode && result?.Data is not null)
            {
                Settings.AccessToken = result.Data.AccessToken;
            }
            return result;
        }

        public async Task<BaseModel<UserModel>> SignUp(SignUpModel signUpModel)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new InternetException();
            }
            var uri = _baseUrl + "user/signup";
            var headers = GetHeaders(false);
            var response = await _restClient.SendAsync(HttpMethod.Post, uri, signUpModel, "application/json", headers, default, false, false,
                null);
            var result = await ResponseHandler.Handle<UserModel>(response, _serializerSettings);
            if (response.IsSuccessStatusCode && result?.Data is not null)
            {
                Settings.AccessToken = result.Data.AccessToken;
            }
            return result;
        }
    }
    [Serializable]
    internal class HTTPAuthenticationException : Exception
    {
        public HTTPAuthenticationException()
        {
        }

        public HTTPAuthenticationException(string message) : base(message)
        {
        }

        public HTTPAuthenticationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected HTTPAuthenticationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
