/*
 * Drives the user's own profile screen: each time the page is navigated to, it hides the settings
 * overlay and starts LoadData, which fetches the profile and then the user's videos one after the
 * other. Both requests go through HttpTaskHandler with an InternetException policy set to no
 * retry, and each copies its message into Response. SettingsPopUp and LogoutPopUp are flags the
 * view binds to for its overlays; commands raise them, and BackCommand clears both. The remaining
 * commands navigate to named pages, and logout signs the device out of push before it wipes local
 * settings and jumps to the login page.
 */
using Acr.UserDialogs;
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GarreTra.Mobile.ViewModels.Profile
{
    public class ProfilePageViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IUserDialogs _userDialogs;

        public ProfilePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IVideoService videoService, IMyProfileService myProfileService, IUserDialogs userDialogs,
            IPushService pushService)
        {

            _navigationService = navigationService;
            _userDialogs = userDialogs;
            SettingsPopUp = false;
            _pushService = pushService;
            LogoutPopUp = false;
            _pageDialogService = pageDialogService;
            LoadDataCommand = new AsyncCommand(LoadData);
            _videoService = videoService;
            _myProfileService = myProfileService;
            ShowVideoCommand = new AsyncCommand<VideoModel>(ShowVideo);
            SettingsPopUp = false;
        }

        /// <summary>
        /// A null selection does nothing; otherwise the tapped video is passed to VideoView under
        /// the key "Video", together with "mode" set to "user".
        /// </summary>
        private async Task ShowVideo(VideoModel arg)
        {
            if (arg != null)
            {
                var nav = new NavigationParameters { { "mode", "user" }, { "Video", arg } };
                await _navigationService.NavigateAsync("VideoView", nav);
            }
        }

        private IPageDialogService _pageDialogService;
        private IVideoService _videoService;
        private IMyProfileService _myProfileService;
        private string _profilePicture;
        public string ProfilePicture
        {
            get => _profilePicture;
            set => SetProperty(ref _profilePicture, value);
        }
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        private string _username;
        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }
        public IAsyncCommand<VideoModel> ShowVideoCommand { get; set; }
        public IAsyncCommand LoadDataCommand { get; }
        /// <summary>
        /// This runs on every arrival, including a return from UpdateInfo or AddVideo, so the
        /// profile and list are fetched again each time. Execute starts the async load without
        /// awaiting it, so this method returns before the data arrives.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            SettingsPopUp = false;
            LoadDataCommand.Execute(null);
        }
        private bool settingsPopUp;
        public bool SettingsPopUp
        {
            get => settingsPopUp;
            set => SetProperty(ref settingsPopUp, value);
        }

        private IPushService _pushService;
        private bool logoutPopUp;
        public bool LogoutPopUp
        {
            get => logoutPopUp;
            set => SetProperty(ref logoutPopUp, value);
        }

        private IEnumerable<VideoModel> _videos;

        public IEnumerable<VideoModel> MyVideos
        {
            get => _videos;
            set => SetProperty(ref _videos, value);
        }

        /// <summary>
        /// Each read of these expression-bodied properties builds a new DelegateCommand; the
        /// commands keep no state of their own, so whichever instance a binding holds behaves the
        /// same.
        /// </summary>
        public DelegateCommand AddVideoCommand => new DelegateCommand(async () =>
        {
            await _navigationService.NavigateAsync("AddVideo");
        });

        public DelegateCommand GoHomeCommand => new DelegateCommand(async () =>
        {
            await _navigationService.NavigateAsync("HomePage");
        });

        public DelegateCommand GoSettingsCommand => new DelegateCommand(() =>
        {
            SettingsPopUp = true;
        });
        public DelegateCommand CloseCommand => new DelegateCommand(() =>
        {
            SettingsPopUp = false;
        });

        public DelegateCommand ChangePasswordCommand => new DelegateCommand(async () =>
        {
            await _navigationService.NavigateAsync("UpdatePassword");
        });

        public DelegateCommand EditProfileCommand => new DelegateCommand(async () =>
        {
            await _navigationService.NavigateAsync("UpdateInfo");
        });
        public DelegateCommand ShowLogoutCommand => new DelegateCommand(() =>
        {
            LogoutPopUp = true;
        });
        /// <summary>
        /// The order matters: the stored endpoint is read before ClearAllData can remove local
        /// data. SecureStorage returns null for a missing key, and that null is sent as is. The
        /// result of PNLogOut is not checked, so local data is cleared and navigation happens
        /// whatever the push call returns. The absolute URI replaces the whole navigation stack, so
        /// Back cannot return to the profile.
        /// </summary>
        public DelegateCommand LogoutCommand => new DelegateCommand(async () =>
        {
            string endpointArn = await SecureStorage.GetAsync("EndPointArn");
            LogoutModel pushLogout = new LogoutModel();
            pushLogout.EndpointArn = endpointArn;
            _userDialogs.ShowLoading();
            var logout = await _pushService.PNLogOut(pushLogout);
            _userDialogs.HideLoading();
            Settings.ClearAllData();
            await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/LoginPage");
        });
        public DelegateCommand BackCommand => new DelegateCommand(() =>
        {
            LogoutPopUp = false;
            SettingsPopUp = false;
        });

        /// <summary>
        /// The profile is loaded first, and the video list is requested only after it completes; a
        /// failed profile load still lets the video request run.
        /// </summary>
        async Task LoadData()
        {
            await MyProfile();
            await ListMyVideos();
            return;
        }

        public async Task ListMyVideos()
        {
            // The list is emptied before the request, so it is blank while loading and stays blank
            // if the request fails, rather than showing the old videos.
            MyVideos = null;

            IsBusy = true;

            var (baseModel, message) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false)).Process<BaseModel<IEnumerable<VideoModel>>>(() => _videoService.ListMyVideos());

            Response = message;

            IsBusy = false;

            // When no model comes back at all, no alert is shown and only Response carries the
            // message; a model without Data shows its own Message.
            if (baseModel?.Data != null)
            {
                MyVideos = baseModel.Data;
            }
            else
            {
                if (baseModel != null)
                    await _pageDialogService.DisplayAlertAsync(AppResources.error, baseModel.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Unlike ListMyVideos, this keeps the current Name, Username and ProfilePicture when the
        /// request fails.
        /// </summary>
        public async Task MyProfile()
        {
            IsBusy = true;

            var (baseModel, message) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false)).Process(() => _myProfileService.MyProfile());

            Response = message;

            IsBusy = false;

            if (baseModel?.Data != null)
            {
                var p = baseModel.Data;
                Name = p.Name;
                Username = p.Username;
                ProfilePicture = p.ProfilePicture;
            }
            else
            {
                if (baseModel != null)
                    await _pageDialogService.DisplayAlertAsync(AppResources.error, baseModel.Message, AppResources.ok);
            }
        }
    }
}
