using Acr.UserDialogs;
using GarreTra.Mobile.Helpers;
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
using Norberex.RestClient.Services;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;

namespace GarreTra.Mobile
{
    /// <summary>
    /// Registers the services and pages, then opens the feed for a signed-in user, else the welcome page.
    /// </summary>
    public class App : PrismApplication
    {
        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override async void OnInitialized()
        {
            await NavigationService.NavigateAsync(AccountHelper.IsLoggedIn() ? "NavigationPage/HomePage" : "NavigationPage/PreLoginPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // One RestClient keeps one HttpClient (from the platform's IPlatformHttpClient) for every call.
            containerRegistry.RegisterSingleton<IRestClient, RestClient>();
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
            containerRegistry.RegisterInstance(UserDialogs.Instance);

            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<PreLoginPage>();
            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<ForgotPassword>();
            containerRegistry.RegisterForNavigation<SignupStep1>();
            containerRegistry.RegisterForNavigation<SignupStep2>();
            containerRegistry.RegisterForNavigation<SignupStep3>();
            containerRegistry.RegisterForNavigation<AllSetPage>();
            containerRegistry.RegisterForNavigation<HomePage>();
            containerRegistry.RegisterForNavigation<ChallengeTab, ChallengesTabViewModel>();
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
