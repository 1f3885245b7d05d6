/*
 * Starts the shared app on Prism. The constructor hands the platform initializer to the base
 * class, RegisterTypes fills the container with services and navigable pages, and OnInitialized
 * attaches the push handler and opens the first page. App links and opened push notifications both
 * navigate by an absolute URI, which in Prism replaces the whole page stack, so each target is
 * rebuilt on top of NavigationPage/HomePage. NotificationOpened is static and reaches the running
 * App through Application.Current, using that instance's NavigationService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services;
using GarreTra.Mobile.Services.APIServices;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using GarreTra.Mobile.Services.FileUpload;
using GarreTra.Mobile.ViewModels.Challenges;
using GarreTra.Mobile.Views;
using GarreTra.Mobile.Views.Challenges;
using GarreTra.Mobile.Views.Onboarding;
using GarreTra.Mobile.Views.Profile;
using GarreTra.Mobile.Views.VideoManagement;
using Norberex.RestClient.Interfaces;
using Newtonsoft.Json;
using Norberex.RestClient.Services;
using Plugin.PushNotification;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace GarreTra.Mobile
{
    /// <summary>
    /// Registers the services and pages, then opens the feed for a signed-in user, else the welcome page.
    /// </summary>
    public class App : PrismApplication
    {
        /// <summary>
        /// The initializer's RegisterTypes (AndroidInitializer on Android) adds the platform types,
        /// such as IPlatformHttpClient, to the same container that RegisterTypes below fills.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override async void OnInitialized()
        {
            // One listener, for the App the activity loaded last.
            CrossPushNotification.Current.OnNotificationOpened -= NotificationOpened;
            CrossPushNotification.Current.OnNotificationOpened += NotificationOpened;
            // Wrapping the first page in NavigationPage lets later pages be pushed on it;
            // AccountHelper.IsLoggedIn is read each time this runs.
            await NavigationService.NavigateAsync(AccountHelper.IsLoggedIn() ? "NavigationPage/HomePage" : "NavigationPage/PreLoginPage");
        }

        /// <summary>
        /// A shared video link opens the feed with that video on top; VideoView goes back to the feed when the link
        /// names no video.
        /// </summary>
        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
            // The full URI text goes on unchanged and reaches VideoView under the "link" key.
            await OpenVideoLink(uri.ToString());
        }

        /// <summary>
        /// App links and VIDEO notifications both come here; the stack becomes NavigationPage,
        /// HomePage, VideoView, so going back from the video shows the feed.
        /// </summary>
        Task<INavigationResult> OpenVideoLink(string link) =>
            NavigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/HomePage/VideoView", new NavigationParameters { { "mode", "deeplink" }, { "link", link } });

        /// <summary>
        /// An opened push notification: its "action" (PushNotificationActions) picks the page; its "parameters" (a
        /// JSON list of ActionParameterModel) carry the values, such as the video's "link".
        /// </summary>
        static async void NotificationOpened(object sender, PushNotificationResponseEventArgs e)
        {
            // The cast relies on Current being this App type; the handler is static, so it has no
            // instance of its own.
            var app = (App)Current;
            var action = e.Data.TryGetValue("action", out var value) ? value?.ToString() : null;
            // When "parameters" is missing or null the list is empty, so the link lookup below
            // yields null rather than failing.
            var parameters = e.Data.TryGetValue("parameters", out value) && value != null
                ? JsonConvert.DeserializeObject<List<ActionParameterModel>>(value.ToString())
                : new List<ActionParameterModel>();
            // An action that matches none of the constants below opens nothing.
            if (action == PushNotificationActions.VIDEO)
            {
                await app.OpenVideoLink(parameters.FirstOrDefault(p => p.ParameterName == "link")?.Value);
            }
            else if (action == PushNotificationActions.WINNERS)
            {
                // ChallengeTab's view model is ChallengesTabViewModel (see RegisterTypes), which
                // receives "mode" set to "winners" among the navigation parameters.
                await app.NavigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/HomePage/ChallengeTab", new NavigationParameters { { "mode", "winners" } });
            }
            else if (action == PushNotificationActions.PROFILE || action == PushNotificationActions.APPROVAL)
            {
                await app.NavigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/HomePage/ProfilePage");
            }
            else if (action == PushNotificationActions.HOME)
            {
                // Resets the stack to the feed alone.
                await app.NavigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/HomePage");
            }
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // One RestClient keeps one HttpClient (from the platform's IPlatformHttpClient) for every call.
            containerRegistry.RegisterSingleton<IRestClient, RestClient>();
            // Register creates a new instance on each resolve; only the RestClient above and the
            // dialogs object below are shared.
            containerRegistry.Register<IAuthHandler, BasicAuthHandler>();
            containerRegistry.Register<IRequestProvider, RequestProvider>();
            containerRegistry.Register<IAccountService, AccountService>();
            containerRegistry.Register<IAppService, AppService>();
            containerRegistry.Register<IChallengeService, ChallengeService>();
            containerRegistry.Register<IMyProfileService, MyProfileService>();
            containerRegistry.Register<IPushService, PushService>();
            containerRegistry.Register<IVideoService, VideoService>();
            containerRegistry.Register<IFileService, FileService>();
            containerRegistry.Register<IImagePicker, ImagePicker>();
            // RegisterInstance hands out this one existing object, keyed by the static type of
            // UserDialogs.Instance.
            containerRegistry.RegisterInstance(UserDialogs.Instance);

            // Each page is registered under its class name, which is the segment used in
            // navigation URIs such as "NavigationPage/HomePage/VideoView".
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<PreLoginPage>();
            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<ForgotPassword>();
            containerRegistry.RegisterForNavigation<SignupStep1>();
            containerRegistry.RegisterForNavigation<SignupStep2>();
            containerRegistry.RegisterForNavigation<SignupStep3>();
            containerRegistry.RegisterForNavigation<AllSetPage>();
            containerRegistry.RegisterForNavigation<HomePage>();
            // Only ChallengeTab names its view model here; the other pages rely on Prism's
            // convention-based view model lookup.
            containerRegistry.RegisterForNavigation<ChallengeTab, ChallengesTabViewModel>();
            containerRegistry.RegisterForNavigation<ProfilePage>();
            containerRegistry.RegisterForNavigation<UpdateInfo>();
            containerRegistry.RegisterForNavigation<UpdatePassword>();
            containerRegistry.RegisterForNavigation<AddVideo>();
            containerRegistry.RegisterForNavigation<InstructionDialog>();
            containerRegistry.RegisterForNavigation<VideoEdit>();
            containerRegistry.RegisterForNavigation<UploadVideo>();
            containerRegistry.RegisterForNavigation<SearchLocation>();
            containerRegistry.RegisterForNavigation<VideoView>();
            containerRegistry.RegisterForNavigation<ReportDialog>();
        }
    }
}
