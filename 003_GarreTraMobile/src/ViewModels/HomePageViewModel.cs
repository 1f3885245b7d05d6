/*
 * Drives the home screen: a paged video feed, a header showing the signed-in user or a guest,
 * push-notification registration and an app version check. On a fresh navigation, OnNavigatedTo
 * starts the first page load, registers for push in the background and then checks the version.
 * LoadVideos fetches every page, whether for the first load, a pull-to-refresh or load-more, and
 * shares the start, limit and shouldLoadMore fields and a one-slot semaphore with RefreshPage.
 * Each backend call goes through HttpTaskHandler and assigns its error result to Response, which
 * the base class turns into the error view.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using DynamicData;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Plugin.PushNotification;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarreTra.Mobile.ViewModels
{
    public class HomePageViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IVideoService _videoService;
        private readonly IPushService _pushService;
        private readonly IAppService _appService;

        private string userProfileName;
        private string userProfilePicture;
        private bool showHeader;
        private bool isRefreshing;
        /// <summary>
        /// Stays null until the first successful page arrives; LoadVideos then creates it, and
        /// later pages are appended to that same instance.
        /// </summary>
        private ObservableCollection<VideoModel> homeVideos;
        private AppData appData;

        public IAsyncCommand LoadDataCommand { get; }
        public IAsyncCommand<VideoModel> ShowVideoCommand { get; set; }


        public HomePageViewModel(INavigationService navigationService, 
                                 IVideoService videoService, 
            IPushService pushService,
            IAppService appService,
                                 IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _videoService = videoService;
            _pushService = pushService;
            _appService = appService;
            // Exceptions escaping LoadData go to ListLoadingFailed rather than being thrown, and
            // that handler clears IsBusy so a failed load does not leave the busy state set.
            LoadDataCommand = new AsyncCommand(LoadData, onException: ListLoadingFailed);
            ShowVideoCommand = new AsyncCommand<VideoModel>(ShowVideo);
            ShowHeader = true;
        }

        /// <summary>
        /// Clears the busy flag and reports the exception to crash tracking, so the error is logged
        /// rather than shown to the user.
        /// </summary>
        private void ListLoadingFailed(Exception obj)
        {
            IsBusy = false;
            Microsoft.AppCenter.Crashes.Crashes.TrackError(obj);
        }

        public override async void RefreshPage()
        {
            base.RefreshPage();
            // A load still running ends first, so its page is not added to the refreshed list.
            await _semaphoreSlim.WaitAsync();
            _semaphoreSlim.Release();
            // Resetting the offset and re-enabling paging makes the reload begin again at offset 0
            // with pages of 20.
            start = 0;
            limit = 20;
            shouldLoadMore = true;
            // The collection is cleared rather than replaced, so the view stays bound to it and
            // LoadVideos appends the new first page through AddRange.
            HomeVideos?.Clear();
            // Set before the load so that IsLoading stays false and only the refresh indicator
            // shows while the page reloads.
            IsRefreshing = true;
            await LoadDataCommand.ExecuteAsync();
            IsRefreshing = false;
        }

        /// <summary>
        /// IsLoading is derived from IsBusy, so every change also raises IsLoading; without that,
        /// the bound indicator would keep a stale value.
        /// </summary>
        public override bool IsBusy
        {
            get => base.IsBusy;
            set
            {
                base.IsBusy = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsLoading
        {
            get
            {
                // Example: IsBusy true and IsRefreshing false gives true, as on a first load or
                // load-more; during a refresh both are true, so it gives false.
                return IsBusy && !IsRefreshing;
            }
        }

        /// <summary>
        /// Passes the whole loaded list, the chosen video and the current offset and page size to
        /// the video page. A null argument does nothing, and a failed navigation is only written to
        /// the console.
        /// </summary>
        private async Task ShowVideo(VideoModel arg)
        {
            if (arg != null)
            {
                NavigationParameters nav = new NavigationParameters
                {
                    {"mode","multiple"},
                    {"VideoList",HomeVideos},
                    {"Video",arg},
                    {"start",start},
                    {"limit",limit}
                };
                var result = await _navigationService.NavigateAsync("VideoView", nav);
                if (!result.Success)
                {
                    Console.WriteLine(result.Exception);
                }
            }
        }

        /// <summary>
        /// Loads the page at the current offset, which is 0 after construction or after a refresh.
        /// </summary>
        private async Task LoadData()
        {
            await LoadVideos(start, limit);
        }
        public string UserProfileName
        {
            get => userProfileName;
            set => SetProperty(ref userProfileName, value);
        }

        public string UserProfilePicture
        {
            get => userProfilePicture;
            set => SetProperty(ref userProfilePicture, value);
        }

        public bool ShowHeader
        {
            get => showHeader;
            set => SetProperty(ref showHeader, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                SetProperty(ref isRefreshing, value);
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // A stored access token marks a signed-in user; without one the header shows a guest
            // name and the stored picture is not applied.
            if (!string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                UserProfileName = Settings.UserProfileName;
                UserProfilePicture = Settings.UserProfilePicture;

            }
            else
            {
                UserProfileName = "Guest";
            }
            // Only a new navigation loads data, so returning to this page from another one keeps
            // the loaded list without fetching it again.
            if (parameters.GetNavigationMode() == Prism.Navigation.NavigationMode.New)
            {
                // Execute starts the load without awaiting it, so the version check below runs
                // while the page is still loading.
                LoadDataCommand.Execute(null);
                // Push registration runs in the background; its failures go to pnregisterfailed
                // instead of being thrown here.
                RegisterPN().SafeFireAndForget(pnregisterfailed);
                // The platform string selects which latest version the app service returns and
                // which store OpenStore opens.
                if (Device.RuntimePlatform == "iOS")
                    await CheckVersion("iOS").ConfigureAwait(false);
                else
                    await CheckVersion("Android").ConfigureAwait(false);
            }
        }

        private void pnregisterfailed(Exception obj)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(obj);
        }



        public ObservableCollection<VideoModel> HomeVideos
        {
            get => homeVideos;
            set => SetProperty(ref homeVideos, value);
        }

        public AppData AppData { get => appData; set => SetProperty(ref appData, value); }

        /// <summary>
        /// A new command is built on every read; a failed navigation is only written to the
        /// console.
        /// </summary>
        public DelegateCommand AddVideoCommand
        {
            get => new DelegateCommand(async () =>
            {
                var x = await _navigationService.NavigateAsync("AddVideo");
                if (!x.Success)
                    Console.WriteLine(x);
            });
        }

        /// <summary>
        /// Signed-in users open their profile; others get an absolute URI that replaces the
        /// navigation stack with the login page inside a navigation page.
        /// </summary>
        public DelegateCommand ToProfile
        {
            get => new DelegateCommand(async () =>
            {
                if (!string.IsNullOrWhiteSpace(Settings.AccessToken))
                    await _navigationService.NavigateAsync($"ProfilePage");
                else
                    await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/LoginPage");
            });
        }

        public DelegateCommand ToChallenges
        {
            get => new DelegateCommand(async () =>
            {

                    await _navigationService.NavigateAsync($"ChallengeTab");
            });
        }

        /// <summary>
        /// Offset of the last page that loaded successfully; LoadVideos updates it only after a
        /// page arrives.
        /// </summary>
        public int start = 0;
        public int limit = 20;
        /// <summary>
        /// Admits one LoadVideos body at a time; RefreshPage also waits on it before resetting the
        /// list.
        /// </summary>
        private SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cleared once the loaded count reaches the server's total. That stops further loads until
        /// a refresh sets it again.
        /// </summary>
        private bool shouldLoadMore = true;

        /// <summary>
        /// Each execution loads the page after the offset, which moves forward only once that page
        /// arrives. Example: start 0, limit 20 gives start 20, then 40. A new command is built on
        /// every property read.
        /// </summary>
        public AsyncCommand LoadMoreVideos
        {
            get => new AsyncCommand(async () =>
            {
                // Skipped while a load is running, so one page is not requested twice.
                if (shouldLoadMore && !IsBusy)
                {
                    await LoadVideos(start + limit, limit);
                }
            });
        }

        /// <summary>
        /// Sends the device's push token and the endpoint stored from an earlier run to the
        /// backend, then stores the endpoint it returns. If no token exists yet, registration is
        /// requested; the token is read straight after, and if it is still empty the backend call
        /// is skipped. Exceptions go to crash tracking.
        /// </summary>
        async Task RegisterPN()
        {
            try
            {
                var endpointarn = await SecureStorage.GetAsync("EndPointArn");

                if (string.IsNullOrWhiteSpace(CrossPushNotification.Current.Token))
                    CrossPushNotification.Current.RegisterForPushNotifications();

                var token = CrossPushNotification.Current.Token;
                if (!string.IsNullOrWhiteSpace(token))
                {
                    var (result, errorResponse) =
                         await new HttpTaskHandler()
                        .SetPolicy(policy: new
                            ExceptionPolicy(type: typeof(InternetException),
                            retryAction: RetryAction.No_Retry, showAlert: false, showAlertButton: true))
                        .Process(async () => Device.RuntimePlatform == "iOS" ? await _pushService.Register("IOS", token, endpointarn) : await _pushService.Register("Android", token, endpointarn));
                    Response = errorResponse;
                    // Only a successful response replaces the stored endpoint; on an error the
                    // earlier value is kept.
                    if (result?.Data != null)
                        await SecureStorage.SetAsync("EndPointArn", result.Data.EndpointArn);

                }

                // On iOS, registration is requested again at the end, whatever the outcome above.
                if (Device.RuntimePlatform == "iOS")
                    CrossPushNotification.Current.RegisterForPushNotifications();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Fetches the latest version for the platform and compares it with the installed build
        /// string. Any difference, not only a newer build, prompts an update. A mandatory update
        /// shows a one-button alert and then opens the store; an optional one offers update or
        /// later and opens the store only for update. If no data comes back, nothing is shown here.
        /// </summary>
        async Task CheckVersion(string platform)
        {

            var (baseModel, errorResponse) = await new HttpTaskHandler()
             .SetPolicy(policy: new
                            ExceptionPolicy(type: typeof(InternetException),
                            retryAction: RetryAction.No_Retry, showAlert: false, showAlertButton: true))
             .Process(async () => await _appService.GetLatestVersion(platform));
            Response = errorResponse;
            if (baseModel?.Data != null)
            {
                AppData = baseModel.Data;
                if (AppInfo.BuildString != AppData.VersionNumber)
                {
                    if (AppData.Mandatory)
                    {
                        await Task.Yield();
                        await _pageDialogService.DisplayAlertAsync(AppResources.updateavailable, AppResources.newversionupdate, AppResources.update);
                        OpenStore(platform);
                    }
                    else
                    {
                        await Task.Yield();
                        var res = await _pageDialogService.DisplayAlertAsync(AppResources.updateavailable, AppResources.newversionupdate, AppResources.update, AppResources.later);
                        if (res)
                        {
                            OpenStore(platform);
                        }
                    }
                }
            }
            else return;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. The store page opens only if the
        /// launcher reports that it can handle the URI, and platforms other than the two named do
        /// nothing.
        /// </summary>
        async void OpenStore(string platform)
        {
            if (platform == "Android")
            {
                string androidurl = $"https://play.google.com/store/apps/details?id=com.garretra.app";
                if (await Launcher.CanOpenAsync(new Uri(androidurl)))
                    await Launcher.OpenAsync(new Uri(androidurl));
            }
            else if (platform == "iOS")
            {
                string iosurl = $"https://itunes.apple.com/app/idYOUR_APP_STORE_ID";
                if (await Launcher.CanOpenAsync(new Uri(iosurl)))
                    await Launcher.OpenAsync(new Uri(iosurl));
            }
        }

        /// <summary>
        /// Fetches one page at the given offset and size and merges it into HomeVideos. The early
        /// return drops the call when paging has finished or another load is running, and the
        /// semaphore serialises the calls that get past it. Exceptions go to crash tracking, and
        /// the finally block always releases the semaphore and clears IsBusy, so a failed load does
        /// not block later ones.
        /// </summary>
        public async Task LoadVideos(int start, int limit)
        {

            if (!shouldLoadMore || IsBusy) return;
            await _semaphoreSlim.WaitAsync();
            try
            {
                IsBusy = true;

                var (baseModel, errorResponse) = await new HttpTaskHandler()
                    .SetPolicy(policy: new
                            ExceptionPolicy(type: typeof(InternetException),
                            retryAction: RetryAction.No_Retry, showAlert: false, showAlertButton: true))
                    .Process(async () => await _videoService.ListHomeVideos(start, limit));
                // A null error result clears the error view through the base setter; a non-null
                // one shows it.
                Response = errorResponse;

                if (baseModel?.Data != null)
                {
                    // The offset is committed only after success. Example: if the load at offset
                    // 20 fails, start stays 0, so the next load-more asks for 0 + 20 = 20 again.
                    this.start = start;
                    // The first page creates the collection; only pages appended afterwards are
                    // compared with the total.
                    if (HomeVideos == null)
                    {
                        HomeVideos = new ObservableCollection<VideoModel>(baseModel.Data);
                    }
                    else
                    {
                        HomeVideos.AddRange(baseModel.Data);
                        // Example: with a total of 45 and pages of 20, the second page brings the
                        // count to 40, which is below 45, so paging continues; the third page
                        // brings it to 45 and stops it.
                        if (HomeVideos.Count() < baseModel.TotalCount)
                        {
                            shouldLoadMore = true;
                        }
                        else
                        {
                            shouldLoadMore = false;
                        }
                    }
                }

                else
                {
                    // When the data is missing, a response that carries a message is shown in an
                    // alert; a null response shows nothing here and relies on Response instead.
                    if (baseModel != null)
                        await _pageDialogService.DisplayAlertAsync(AppResources.error, baseModel.Message, AppResources.ok);
                }

            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            finally
            {
                _semaphoreSlim.Release();
                IsBusy = false;
            }
        }


    }
}
