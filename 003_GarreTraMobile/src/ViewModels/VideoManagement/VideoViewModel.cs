/*
 * Backs a video player page. OnNavigatedTo reads a mode plus a video or a list from Prism
 * navigation parameters, and the page binds to the current Video and VideoList. Commands let the
 * user vote, share, save, report, delete and page in more videos. Paging state lives in the start
 * and limit fields: modes "single" and "user" set both to zero, which makes LoadMoreVideos and
 * LoadVideos return at once, while the default mode copies them from the caller. Server calls go
 * through HttpTaskHandler with a no-retry policy for InternetException, and each stores its
 * ExceptionResponse in the inherited Response property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarreTra.Mobile.ViewModels.VideoManagement
{
    public class VideoViewModel : ViewModelBase, IDisposable
    {
        #region -- Private Declarations --
        readonly INavigationService _navigationService;
        readonly IPageDialogService _pageDialogService;
        readonly IVideoService _videoService;
        readonly IUserDialogs _userDialogs;
        readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Shared by SaveVideoCommand, both WebClient event handlers and SaveVideoException; it
        /// holds the dialog of the most recently started save.
        /// </summary>
        IProgressDialog progress;
        #endregion

        #region -- Public Declarations --
        public double BoxViewWidth { get; set; }
        #endregion

        #region -- Public Properties --
        /// <summary>
        /// With a video, sharing is shown only outside user mode and when the video is not flagged
        /// by the user; with no video, only user mode decides. Example: IsUserMode false and
        /// IsUserFlagged true gives false. These values are computed on each read, and their change
        /// notifications are raised by the Video setter and by OnNavigatedTo.
        /// </summary>
        public bool ShouldShowShare => Video != null ? !IsUserMode && !Video.IsUserFlagged : !IsUserMode;
        /// <summary>
        /// False when there is no video, in user mode, for videos of Type "Ad", or when the video's
        /// UserId equals Settings.UserID, so a signed-in user is not offered a report on their own
        /// video.
        /// </summary>
        public bool ShouldShowReport => Video != null ? !IsUserMode && Video.Type != "Ad" && !(Video.UserId == Settings.UserID) : false;

        bool sharePopup;
        public bool SharePopup
        {
            get => sharePopup;
            set => SetProperty(ref sharePopup, value);
        }

        bool isPlaying;
        public bool IsPlaying
        {
            get => isPlaying;
            set => SetProperty(ref isPlaying, value);
        }

        /// <summary>
        /// Offset and page size passed to ListHomeVideos; both being zero marks a list that cannot
        /// be paged.
        /// </summary>
        int start = 0;
        int limit = 0;
        bool isUserMode = false;
        public bool IsUserMode
        {
            get => isUserMode;
            set => SetProperty(ref isUserMode, value);
        }

        /// <summary>
        /// Updated by LoadVideos after each page that returns data; once the combined list reaches
        /// TotalCount it becomes false, and LoadVideos then returns early on every later call.
        /// </summary>
        bool shouldLoadMore = true;

        /// <summary>
        /// Runs ReportImpressiontoAPI, which starts the impression call for the current video
        /// without awaiting it.
        /// </summary>
        public DelegateCommand ReportImpression { get; }

        IEnumerable<VideoModel> videoList;
        public IEnumerable<VideoModel> VideoList 
        { 
            get => videoList;
            set
            {
                SetProperty(ref videoList, value);
            }
        }

        VideoModel video;
        public VideoModel Video
        { 
            get => video;
            set
            {
                // SetProperty raises only Video, so the two flags derived from it are raised here
                // as well.
                SetProperty(ref video, value);
                RaisePropertyChanged(nameof(ShouldShowShare));
                RaisePropertyChanged(nameof(ShouldShowReport));
            }
        }

        TimeSpan videoDuration;
        public TimeSpan VideoDuration
        {
            get => videoDuration;
            set
            {
                SetProperty(ref videoDuration, value);
            }
        }

        TimeSpan videoPosition;
        public TimeSpan VideoPosition
        {
            get => videoPosition;
            set => SetProperty(ref videoPosition, value);
        }

        double videoProgress;
        public double VideoProgress
        {
            get => videoProgress;
            set => SetProperty(ref videoProgress, value);
        }

        string mode;
        string dest;

        /// <summary>
        /// Each of these commands is an expression-bodied property, so every read of the property
        /// builds a new command instance.
        /// </summary>
        public AsyncCommand GoHomeCommand => new AsyncCommand(async () => 
        {
            await _navigationService.GoBackAsync();
        });

        public AsyncCommand VideoAdCommand => new AsyncCommand(async () =>
        {
            if (Video != null)
            {
                // A click is reported for every video, ad or not, without awaiting; a failure of
                // that call is routed to VideoAdReportingFailed. Only ads then open their Url
                // through the launcher.
                _videoService.ClickVideo(Video.Id).SafeFireAndForget(VideoAdReportingFailed);
                if (Video.Type == "Ad")
                {
                    await Launcher.OpenAsync(new Uri(video.Url));
                }
            }
        });

        private void VideoAdReportingFailed(Exception obj)
        {
            var properties = new Dictionary<string, string>();
            // The error is tracked only while a video is current, tagged with its Id under the "Ad
            // Reporting" key.
            if (Video != null)
            {
                properties.Add("Ad Reporting", Video?.Id.ToString());
                Crashes.TrackError(obj, properties);
            }
        }

        private void ReportImpressiontoAPI()
        {
            if (Video != null)
            {
                _videoService.ImpressionOnVideo(Video.Id).SafeFireAndForget(ImpressionReportingFailed);
            }
        }

        private void ImpressionReportingFailed(Exception obj)
        {
        }

        public AsyncCommand<VideoModel> DeleteVideo => new AsyncCommand<VideoModel>(DeleteVideoItem);

        /// <summary>
        /// Asks for confirmation first, then deletes by arg.Id while a loading dialog is shown. The
        /// loading dialog is hidden before any alert appears. Success needs a response whose Data
        /// is true, and it returns to the previous page. Otherwise the server's message is shown if
        /// a response came back, or a generic message if not.
        /// </summary>
        private async Task DeleteVideoItem(VideoModel arg)
        {
            if (arg != null)
            {
                var res = await _pageDialogService.DisplayAlertAsync("Warning", "Are you sure you want to delete this video?", "Delete", "Cancel");
                if(res)
                {
                    _userDialogs.ShowLoading("Deleting Video");
                    (BaseModel<bool> response, ExceptionResponse ex) = await new HttpTaskHandler()
                                                    .SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
                                                    .Process<BaseModel<bool>>(() => _videoService.DeleteMyVideo(arg.Id));
                    Response = ex;
                    _userDialogs.HideLoading();
                    if (response != null && response.Data)
                    {
                        await _pageDialogService.DisplayAlertAsync("Success", "Video Deleted successfully", "Okay");
                        await _navigationService.GoBackAsync();
                    }
                    else
                    {
                        if (response != null)
                        {
                            await _pageDialogService.DisplayAlertAsync("Error", response.Message, "Okay");
                        } 
                        else
                        {
                            await _pageDialogService.DisplayAlertAsync("Error", "Unable to Delete the Video, Please try later", "Okay");
                        }

                    }
                }
            }
        }

        public AsyncCommand LoadMoreVideos => new AsyncCommand(async () =>
        {
            // Both zero is the initial state and the state set by single and user modes, so no
            // paging happens then.
            if (start == 0 && limit == 0) return;
            // Example: 20 videos with start 0 and limit 20 moves start to 20 and requests items 20
            // onward. If that page added nothing, the count stays at 20, which is not above start,
            // so no further request follows. VideoList must be non-null here.
            if (VideoList.Count() > start)
            {
                start += limit;
                await LoadVideos(start, limit);
            }
        });

        public DelegateCommand CloseCommand => new DelegateCommand(() => 
        { 
            SharePopup = false; 
        });

        public AsyncCommand ReportCommand => new AsyncCommand(async () => 
        {
            // Passes the current mode, list, video and paging offsets to the ReportDialog page;
            // mode is null if none was supplied on navigation.
            NavigationParameters nav = new NavigationParameters();
            nav.Add("mode", mode);
            nav.Add("VideoList", VideoList);
            nav.Add("Video", Video);
            nav.Add("start", start);
            nav.Add("limit", limit);
            
            await _navigationService.NavigateAsync("ReportDialog", nav);
        });

        public AsyncCommand ShareVideoCommand => new AsyncCommand(async () => 
        {
            if (Video != null)
            {
                // The share text is a fixed message, then the base share URI, then the video's
                // TinyUrl appended directly after it.
                var baseShareUrl = BaseFactory.GetBaseShareUri();
                var shareItem = new ShareTextRequest(string.Format($"Checkout this video at GarreTra, {baseShareUrl}" + Video.TinyUrl));
                await Share.RequestAsync(shareItem);
                SharePopup = false;
            }
        });

        public AsyncCommand SaveVideoCommand => new AsyncCommand(async () => 
        {
            if (Video != null)
            {
                // Prefers the watermarked URL and falls back to the plain video URL; the file
                // keeps the URL's last path segment as its name inside AppDataDirectory.
                string urlToUse = Video.WaterMarkVideo ?? Video.Video;
                var fileName = Path.GetFileName(urlToUse);
                dest = FileSystem.AppDataDirectory + $"/{fileName}";
                progress = _userDialogs.Progress("Saving Video", null, null, true);
                progress.Show();
                WebClient webclient = new WebClient();
                webclient.DownloadFileCompleted += new AsyncCompletedEventHandler(Webclient_DownloadFileCompleted);
                webclient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Webclient_DownloadProgressChanged);
                // The download runs in the background and the command returns at once, so progress
                // and completion are handled by the two events. Video is passed as the user state,
                // so the completion handler uses the video that was being downloaded even if Video
                // has changed since.
                webclient.DownloadFileAsync(new Uri(urlToUse), dest, Video);
            }
        }, onException: SaveVideoException);

        private void Webclient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100, which is the scale the progress dialog
            // expects.
            progress.PercentComplete = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs after the download ends. dest is read from a field, so it points to the most recent
        /// download started; the shared link is the downloaded video's.
        /// </summary>
        private async void Webclient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            (sender as WebClient)?.Dispose();
            progress?.Hide();
            // On success the saved file at dest is shared along with the link text and the popup
            // closes; on failure an alert is shown and the error goes to App Center.
            if(e.Error == null)
            {
                var baseShareUrl = BaseFactory.GetBaseShareUri();
                var shareFile = new ShareFile(dest);
                var shareItem = new ShareFileRequest(string.Format($"Checkout this video at GarreTra, {baseShareUrl}" + ((VideoModel)e.UserState).TinyUrl), shareFile);
                await Share.RequestAsync(shareItem);
                SharePopup = false;
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.error, "Failed to Download and Save the File, Try Again!", AppResources.ok);
                Crashes.TrackError(e.Error);
            }
        }

        /// <summary>
        /// AsyncCommand calls this for exceptions thrown while the save command's body runs, such
        /// as an invalid download URI; the alert is not awaited.
        /// </summary>
        private void SaveVideoException(Exception obj)
        {
            Console.WriteLine(obj);
            progress.Hide();
            _pageDialogService.DisplayAlertAsync(AppResources.error, "Failed to Download and Save the File, Try Again!", AppResources.ok);
        }

        /// <summary>
        /// The argument is ignored; this only opens the share popup, which CloseCommand,
        /// ShareVideoCommand and a finished save close again.
        /// </summary>
        public AsyncCommand<VideoModel> ShareCommand => new AsyncCommand<VideoModel>(async (x) => 
        {
            SharePopup = true;
        });

        /// <summary>
        /// The vote is applied to the current Video first, and VoteVideo undoes it if the server
        /// call fails. Example: IsVoted false with Votes 10 becomes true with 11, and a failed call
        /// returns it to false with 10. The change is made on Video, while the id sent is x.Id.
        /// </summary>
        public AsyncCommand<VideoModel> VoteCommand => new AsyncCommand<VideoModel>(async (x) => 
        {
            if (x != null && !string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                if (Video.IsVoted)
                {
                    Video.IsVoted = false;
                    Video.Votes += -1;
                }
                else
                {
                    Video.IsVoted = true;
                    Video.Votes += 1;
                }

                await VoteVideo(x.Id);
            } 
            else if (string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                var res = await _pageDialogService.DisplayAlertAsync("Not Logged In", "You should log in to your GarreTra account to vote!", AppResources.LoginNow, AppResources.cancel);
                // The absolute URI replaces the navigation stack with the login page.
                if (res) await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/LoginPage");
            }
        });

        /// <summary>
        /// The same VoteAVideo call is made whether the local state is now voted or unvoted.
        /// </summary>
        public async Task VoteVideo(long VideoId)
        {
            (BaseModel<bool> response, ExceptionResponse ex) = await new HttpTaskHandler()
                                                            .SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
                                                            .Process<BaseModel<bool>>(() => _videoService.VoteAVideo(VideoId));
            Response = ex;
            // Success needs Data to be true. Anything else, including a null response after a
            // network error, flips IsVoted and Votes back. A message is shown only when a response
            // came back.
            if (response != null && response.Data)
            {
            }
            else
            {
                if (Video.IsVoted)
                {
                    Video.IsVoted = false;
                    Video.Votes += -1;
                }
                else
                {
                    Video.IsVoted = true;
                    Video.Votes += 1;
                }

                if (response != null) await _pageDialogService.DisplayAlertAsync(AppResources.error, response.Message, AppResources.ok);
            }
        }

        #endregion

        #region -- Overrides --
        /// <summary>
        /// Declared async void, so the navigation framework does not wait for the deep-link lookup
        /// to finish. Nothing happens when no mode parameter is present.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.TryGetValue("mode", out mode))
            {
                // Single mode shows one video, with paging turned off by zeroing start and limit.
                if (mode == "single")
                {
                    start = 0;
                    limit = 0;
                    List<VideoModel> videoListsingle = new List<VideoModel>();
                    // This writes the backing field directly, so Video's setter does not run;
                    // ShouldShowShare and ShouldShowReport are raised here instead.
                    if (parameters.TryGetValue("Video", out video))
                    {
                        videoListsingle.Add(video);
                        VideoList = videoListsingle;
                        RaisePropertyChanged(nameof(Video));
                        RaisePropertyChanged(nameof(ShouldShowShare));
                        RaisePropertyChanged(nameof(ShouldShowReport));
                    }
                }
                else if (mode == "user")
                {
                    // Same as single mode, but it also sets IsUserMode, which hides both the share
                    // and report options.
                    IsUserMode = true;
                    start = 0;
                    limit = 0;
                    List<VideoModel> videoListsingle = new List<VideoModel>();
                    if (parameters.TryGetValue("Video", out video))
                    {
                        videoListsingle.Add(video);
                        VideoList = videoListsingle;
                        RaisePropertyChanged(nameof(Video));
                        RaisePropertyChanged(nameof(ShouldShowShare));
                        RaisePropertyChanged(nameof(ShouldShowReport));
                    }
                }
                else if (mode == "deeplink")
                {
                    // Resolves the link through FetchWithTinyUrl while a loading dialog is shown.
                    // Without a link parameter nothing is loaded.
                    if (parameters.TryGetValue("link", out string link))
                    {
                        List<VideoModel> videoListsingle = new List<VideoModel>();
                        _userDialogs.ShowLoading();
                        var (linkResponse, error) = await new HttpTaskHandler()
                                                    .SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
                                                    .Process(() => _videoService.FetchWithTinyUrl(link));
                        Response = error;
                        _userDialogs.HideLoading();
                        
                        if (linkResponse != null && linkResponse.Data != null)
                        {
                            // This assignment bypasses the Video setter, so its property
                            // changes are raised here.
                            video = linkResponse.Data;
                            videoListsingle.Add(video);
                            VideoList = videoListsingle;
                            RaisePropertyChanged(nameof(Video));
                            RaisePropertyChanged(nameof(ShouldShowShare));
                            RaisePropertyChanged(nameof(ShouldShowReport));
                        }
                        else
                        {
                            // A failed lookup or a response with no video sends the user back to
                            // the root page.
                            await _navigationService.GoBackToRootAsync();
                        }

                    }
                }
                else
                {
                    // Any other mode, including an unrecognised one, takes the caller's paging
                    // offsets so that LoadMoreVideos can continue from where that list stopped.
                    parameters.TryGetValue("start", out start);
                    parameters.TryGetValue("limit", out limit);
                    // The parameter is written straight into the backing field, so the change for
                    // VideoList is raised by hand.
                    if (parameters.TryGetValue("VideoList", out videoList))
                    {
                        RaisePropertyChanged(nameof(VideoList));
                        Console.WriteLine("Video Count : " + VideoList.Count().ToString());
                    }
                    if (parameters.TryGetValue("Video", out video))
                    {
                        // The Video notification is posted to the main thread, so it fires after
                        // the current work rather than at once.
                        Device.BeginInvokeOnMainThread(() => RaisePropertyChanged(nameof(Video)));
                    }
                    else
                    {
                        // With no Video given, the first item is selected through the setter on
                        // the main thread, which also raises the share and report flags.
                        if (videoList != null && videoList.Count() > 0)
                        {
                            Device.BeginInvokeOnMainThread(() => 
                            {
                                Video = videoList.FirstOrDefault();
                            });
                        }
                    }
                }
            }
        }
        #endregion

        #region -- Private Helpers --

        public async Task LoadVideos(int start, int limit)
        {
            // Returns early when paging is off (start and limit both zero) or when an earlier page
            // already reached TotalCount.
            if (start == 0 && limit == 0 || !shouldLoadMore) return;
            
            (BaseModel<IEnumerable<VideoModel>> response, ExceptionResponse ex) = await new HttpTaskHandler()
            .SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
            .Process<BaseModel<IEnumerable<VideoModel>>>(() => _videoService.ListHomeVideos(start, limit));
            Response = ex;
            if (response?.Data != null)
            {
                // Concat builds a deferred sequence over the previous list and the new page, so
                // each Count() walks every appended page again.
                VideoList = VideoList.Concat(response.Data);
                // Example: TotalCount 55 with 40 items loaded keeps loading on; at 55 items
                // loading stops.
                if (VideoList.Count() < response.TotalCount)
                {
                    shouldLoadMore = true;
                } 
                else
                {
                    shouldLoadMore = false;
                }
                Console.WriteLine("Video Count New :" + VideoList.Count());
            }
            else
            {
                if (response != null) await _pageDialogService.DisplayAlertAsync(AppResources.error, response.Message, AppResources.ok);
            }
        }

        #endregion

        public VideoViewModel(INavigationService navigationService,
                                IVideoService videoService,
                                IPageDialogService pageDialogService, 
                                IUserDialogs userDialogs)
        {
            ReportImpression = new DelegateCommand(ReportImpressiontoAPI);
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _videoService = videoService;
            _userDialogs = userDialogs;
            // Video starts as an empty model with IsUserFlagged false, so before navigation
            // ShouldShowShare reads true and ShouldShowReport is computed against that empty
            // model.
            Video = new VideoModel { IsUserFlagged = false };
        }

        public void Dispose()
        {
            
        }
    }

    
}
