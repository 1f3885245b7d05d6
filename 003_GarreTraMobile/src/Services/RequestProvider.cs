/*
 * Central HTTP path for the API services: each verb method asks the auth handler for headers, then
 * SendAsync checks connectivity, sends through the injected REST client and turns a success
 * response into a BaseModel by way of ResponseHandler. A 401 or 403 clears stored settings, shows
 * an expiry alert and resets navigation to the login page on the main thread, while the calling
 * task throws at once. Any other failure status returns null rather than throwing, so callers must
 * check for it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Norberex.RestClient.Interfaces;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarreTra.Mobile.Services
{
    /// <summary>
    /// Request provider.
    /// </summary>
    public class RequestProvider : IRequestProvider
    {
        #region --- Private members ---
        /// <summary>The _client.</summary>
        private IRestClient _restClient;
        /// <summary>The _auth handler.</summary>
        private IAuthHandler _authHandler;
        /// <summary>The _navigation service.</summary>
        private INavigationService _navigationService;
        /// <summary>The _dialog service.</summary>
        private IPageDialogService _pageDialogService;
        /// <summary>Gets or sets the _serializer settings.</summary>
        /// <value>The _serializer settings.</value>
        JsonSerializerSettings _serializerSettings { get; set; }
        #endregion
        #region --- Constructor ---
        public RequestProvider(IRestClient restClient, IAuthHandler authHandler,
            INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _restClient = restClient;
            _authHandler = authHandler;
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            // These defaults are used for every response unless a caller passes its own settings
            // to SendAsync: dates come back as UTC and null JSON values are skipped, leaving the
            // property's current value.
            _serializerSettings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore
            };
        }
        #endregion

        #region --- Public methods ---
        /// <summary>
        /// Gets the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="authRequired"></param>
        /// <typeparam name="TResult">The 1st type parameter.</typeparam>
        public async Task<BaseModel<TResult>> GetAsync<TResult>(string uri, bool authRequired = true)
        {
            // authRequired picks which header set the handler builds; GetAsync, PutAsync,
            // PostAsync and DeleteAsync all default it to true.
            var headers = _authHandler.GetHeaders(authRequired);
            // Named arguments skip the body and content type, which keep their defaults of null
            // and application/json.
            return await SendAsync<TResult>(HttpMethod.Get, uri, headers: headers);
        }

        /// <summary>
        /// Puts the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="content">Content.</param>
        /// <param name="contentType">Content type.</param>
        /// <param name="authRequired"></param>
        /// <typeparam name="TResult">The 1st type parameter.</typeparam>
        public async Task<BaseModel<TResult>> PutAsync<TResult>(string uri, object content, string contentType = "application/json", bool authRequired = true)
        {
            var headers = _authHandler.GetHeaders(authRequired);
            return await SendAsync<TResult>(HttpMethod.Put, uri, content, contentType, headers);
        }

        /// <summary>
        /// Posts the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="content">Content.</param>
        /// <param name="contentType">Content type.</param>
        /// <param name="authRequired"></param>
        /// <typeparam name="TResult">The 1st type parameter.</typeparam>
        public async Task<BaseModel<TResult>> PostAsync<TResult>(string uri, object content, string contentType = "application/json", bool authRequired = true)
        {
            var headers = _authHandler.GetHeaders(authRequired);
            return await SendAsync<TResult>(HttpMethod.Post, uri, content, contentType, headers);
        }
 
        /// <summary>
        /// Delets the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="authRequired"></param>
        /// <typeparam name="TResult">The 1st type parameter.</typeparam>
        public async Task<BaseModel<TResult>> DeleteAsync<TResult>(string uri, bool authRequired = true)
        {
            var headers = _authHandler.GetHeaders(authRequired);
            return await SendAsync<TResult>(HttpMethod.Delete, uri, headers: headers);
        }

        /// <summary>
        /// Sends the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="method">Method.</param>
        /// <param name="uri">URI.</param>
        /// <param name="content">Content.</param>
        /// <param name="headers">Headers.</param>
        /// <typeparam name="TResult">The 1st type parameter.</typeparam>
        public async Task<BaseModel<TResult>> SendAsync<TResult>(HttpMethod method, string uri,
            object content = null, string contentType = "application/json", Dictionary<string, string> headers = null,
            CancellationToken cancellationToken = default(CancellationToken), bool createClient = false, bool disposeOnFinish = false, JsonSerializerSettings serializerSettings = null)
        {
            // Checked before sending: anything short of full internet access throws
            // InternetException, so a constrained or local-only network also fails here.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new InternetException();

            // createClient and disposeOnFinish are passed through unchanged; how they act is up to
            // the REST client.
            var response = await _restClient.SendAsync(method, uri,
                content, contentType, headers, cancellationToken,
                createClient, disposeOnFinish);

            BaseModel<TResult> responseModel = null;

            // A caller's settings replace the shared defaults for this call only; the field itself
            // is not changed.
            if (serializerSettings == null)
                serializerSettings = _serializerSettings;

            if (response.IsSuccessStatusCode)
            {
                // Handle returns null when the body can't be read, so a success status can still
                // yield null.
                responseModel = await ResponseHandler.Handle<TResult>(response, serializerSettings);
            }
            else
            {
                if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The UI work is posted to the main thread and not awaited, so the exception
                    // below can reach the caller before the alert shows or navigation happens.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Stored data is cleared first, so the login page opens without the
                        // expired session's values.
                        Settings.ClearAllData();
                        await _pageDialogService.DisplayAlertAsync("Login Expired", "Your authentication with our server is expired, please login in again.", "Ok");
                        // The absolute URI replaces the navigation stack with a NavigationPage
                        // holding LoginPage, so Back can't return to the page whose request
                        // failed.
                        var result = await _navigationService.NavigateAsync($"GarreTra.Mobile:///{nameof(NavigationPage)}/{nameof(Views.Onboarding.LoginPage)}");
                        // A failed navigation is only written to the console.
                        if (!result.Success)
                            Console.WriteLine(result.Exception);
                    });
                    // Thrown on every 401 or 403, so each caller must handle
                    // HTTPAuthenticationException as well as InternetException.
                    throw new HTTPAuthenticationException();
                }
            }

            // Reached with null for any other failure status, e.g. 404 or 500.
            return responseModel;
        }
        #endregion
    }
}
