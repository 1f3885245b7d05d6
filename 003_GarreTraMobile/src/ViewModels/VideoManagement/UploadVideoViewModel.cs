/*
 * Uploads a trimmed video clip and a first-frame thumbnail to signed CDN URLs, then submits the
 * resulting video record with a caption and a place. Navigation supplies the local file path, the
 * clip duration and a challenge id. OnNavigatedTo starts thumbnail generation and then the upload
 * command, and the shared firstFrame task lets the upload wait for frame extraction before it
 * deletes the file. Both uploads write their download URLs into the shared videoModel, which
 * GoToLocation passes to the location page and Post finally submits. Posting is enabled only after
 * the clip upload finishes, and CancelPost cancels the shared token before returning home.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using FFImageLoading.Svg.Forms;
using Norberex.VideoTrimmer;
using Norberex.VideoTrimmer.Forms;
using Microsoft.AppCenter.Crashes;
using GarreTra.Mobile.Extensions;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using GarreTra.Mobile.Services.FileUpload;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using Xamarin.Forms;

namespace GarreTra.Mobile.ViewModels.VideoManagement
{
    public class UploadVideoViewModel : ViewModelBase, IDisposable
    {
        private readonly INavigationService _navigationService;
        private readonly IVideoService _videoService;
        private readonly IFileService _fileService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IUserDialogs _userDialogs;

        /// <summary>
        /// Accumulates the record to submit: ChallengeId from navigation, Image and Video download
        /// URLs from the two uploads, and Caption and Place from Post.
        /// </summary>
        private VideoModel videoModel = new VideoModel();
        private float videoUploadProgress;
        private string caption;
        private ImageSource videoThumbnail;
        private string filePath = null;
        /// <summary>
        /// Created once per view model and not replaced in this class, so after CancelPost cancels
        /// it, any later upload on this instance receives an already cancelled token.
        /// </summary>
        private CancellationTokenSource ct = new CancellationTokenSource();
        private double boxWidth = 0;
        private bool postEnabled;
        private string videoSize;
        private TimeSpan duration;
        /// <summary>
        /// Holds the progress subscription of the current upload attempt; it is replaced on each
        /// retry and disposed in Dispose.
        /// </summary>
        private IDisposable sub;
        /// <summary>
        /// GenerateThumbnail assigns this before its first await, so Upload can await it before
        /// deleting the source file.
        /// </summary>
        private Task<byte[]> firstFrame;

        public IAsyncCommand OnNavigateExecuteCommand { get; }

        public float VideoUploadProgress
        {
            get => videoUploadProgress;
            set => SetProperty(ref videoUploadProgress,value);
        }

        public string Caption
        {
            get => caption; 
            set => SetProperty(ref caption,value);
        }
       
        public ImageSource VideoThumbnail
        {
            get => videoThumbnail;
            set => SetProperty(ref videoThumbnail,value);
        }
        
        /// <summary>
        /// Computed from videoModel.Place with no backing field, so it must be raised by hand. The
        /// placeholder text returned for a blank Place is also what Post compares against to detect
        /// a missing location.
        /// </summary>
        public string LocationField {
            get
            {
                if(string.IsNullOrWhiteSpace(videoModel?.Place))
                    return AppResources.selectlocation;
                else
                    return videoModel?.Place;
                
            }
            
        }
        
        public bool PostEnabled
        {
            get => postEnabled;
            set => SetProperty(ref postEnabled,value);
        }
        
        public double BoxWidth
        {
            get => boxWidth;
            set => SetProperty(ref boxWidth,value);
        }
        
        public string VideoSize
        {
            get => videoSize;
            set => SetProperty(ref videoSize,value);
        }

        public UploadVideoViewModel(
            INavigationService navigationService, 
            IVideoService videoService, 
            IFileService fileService, 
            IPageDialogService pageDialogService, 
            IUserDialogs userDialogs
            )
        {
            _navigationService = navigationService;
            _videoService = videoService;
            _fileService = fileService;
            _pageDialogService = pageDialogService;
            _userDialogs = userDialogs;
            
            OnNavigateExecuteCommand = new AsyncCommand(Upload);
        }

        public TimeSpan Duration
        {
            get => duration;
            set => SetProperty(ref duration,value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {

            base.OnNavigatedTo(parameters);

            var mode = parameters.GetNavigationMode();
            
            if (mode == NavigationMode.New)
            {
                // TryGetValue writes straight into filePath. The thumbnail is started first
                // because that call assigns firstFrame synchronously, before Upload, which runs
                // next, later awaits it.
                if (parameters.TryGetValue("fileUrlToUpload", out filePath))
                {
                    GenerateThumbnail().SafeFireAndForget();
                    OnNavigateExecuteCommand.Execute(null);
                }

                // The value is written into the backing field directly, bypassing SetProperty, so
                // the change has to be announced by hand.
                if(parameters.TryGetValue<TimeSpan>("Duration",out duration))
                {
                    RaisePropertyChanged(nameof(Duration));
                }

                if (parameters.TryGetValue<long>("challengeid", out var savedChallengeId))
                {
                    videoModel.ChallengeId = savedChallengeId;
                }
            }

            // Raised on every arrival, including a return from the location page, so the bound
            // text re-reads videoModel.Place.
            RaisePropertyChanged(nameof(LocationField));

        }
        
        public async Task GenerateThumbnail()
        {
            // Takes the frame at zero as the thumbnail; the clip upload waits for it before deleting the file.
            var image=await (firstFrame=CrossVideoHelpers.Current.GetFrame(filePath, TimeSpan.Zero));

            VideoThumbnail = image.ToImageSource();
            var path =Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory,"thumbnail.png");
            // The signed URL is requested for the full cache path of thumbnail.png, with delayed
            // retry on internet errors.
            var (response, error) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException),RetryAction.Delayed_Retry))
                .Process(() => _fileService.GetCdnSignedUrl(path));

            Response = error;

            // Without signed data nothing is written or uploaded and videoModel.Image stays unset.
            // Failures after this point only go to crash reporting and show no dialog.
            if (response?.Data != null)
            {
                try
                {
                    // The image built from the frame bytes is read back as a stream and rewound
                    // before copying, because UploadFile takes a file path.
                    var img=(StreamImageSource)VideoThumbnail;
                    var stream=img.Stream(CancellationToken.None).Result;

                    using (var fs = File.Create(path))
                    {
                        stream.Seek(0,SeekOrigin.Begin);
                        stream.CopyTo(fs);
                        fs.Close();
                    }

                    await _fileService.UploadFile(response.Data.Url.AbsoluteUri, path,response.Data.Headers, null);

                    File.Delete(path);
                    videoModel.Image = response.Data.DownloadUrl.AbsoluteUri;
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new DelegateCommand.
        /// </summary>
        public DelegateCommand GoHomeCommand
        {
            get => new DelegateCommand(
                async () =>
                {
                    await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/HomePage");
                });
        }
        
        
        public DelegateCommand GoToLocation
        {
            get => new DelegateCommand(
                async () =>
                {
                    videoModel.Caption = this.Caption;// Prism--property not set onChange, not updated onLocationPage
                    
                    var nav=new NavigationParameters
                    {
                        {"video",videoModel}
                    };
                    await _navigationService.NavigateAsync("SearchLocation", nav);

                });
        }
        
        
         
        public DelegateCommand CancelPost{
            get => new DelegateCommand(async () =>
            {
                // Cancels the token shared with a running clip upload; if that upload then fails,
                // Upload's catch sees the cancellation and returns without a retry prompt.
                ct.Cancel();
                await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/HomePage");
            });
        }
        
        
        
        
        
        public DelegateCommand PostVideo{
            get => new DelegateCommand(async () =>
            {
                await Post();
                
               
            });
        }
        
        

        /// <summary>
        /// Requests a signed URL named after the file and streams the clip to it with throttled
        /// progress. On success it enables posting and records the download URL. Each failure
        /// prompt can run the method again through OnNavigateExecuteCommand.
        /// </summary>
        public async Task Upload()
        {
            if (filePath == null)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.error, AppResources.nofileselected, AppResources.ok);
                return;
            }
                
            
            var fileInfo = new FileInfo(filePath);
            var filelength = fileInfo.Length;
            // Converts bytes to megabytes with two decimals; for example, 5,242,880 bytes gives
            // 5.00 MB.
            VideoSize = ((filelength / 1024f) / 1024f).ToString("n2") + " MB";

            
            
            
            var (response, error) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, true))
                .Process(() => _fileService.GetCdnSignedUrl(Path.GetFileName(filePath)));

            Response = error;

            if (response?.Data != null)
            {

                try
                {
                    var progress = new Progress<float>();

                    // Wraps Progress<float> events as an observable so that they can be throttled
                    // before they reach the bound property.
                    var progressevents = Observable.FromEvent<EventHandler<float>, float>(
                        eventhandler => (sender, e) => eventhandler(e), x => progress.ProgressChanged += x, x => progress.ProgressChanged -= x);

                    // Only a value followed by 200 ms of quiet passes; each new upload attempt
                    // disposes the earlier subscription before replacing sub.
                    sub?.Dispose();
                    sub=progressevents.Throttle(TimeSpan.FromMilliseconds(200),RxApp.MainThreadScheduler).ObserveOn(RxApp.TaskpoolScheduler)
                        .Subscribe(ProgressUpdated);
                
                    // IsBusy covers only the transfer itself; the catch block clears it as well.
                    IsBusy =true;
                    await _fileService.UploadFile(response.Data.Url.AbsoluteUri,filePath,response.Data.Headers,progress,ct.Token);
                    IsBusy = false;
                    // Completion shows full progress and unlocks PostVideo.
                    VideoUploadProgress=1;
                    PostEnabled = true;


                    // Frame extraction reads the same file, so the delete waits for firstFrame.
                    await firstFrame;
                    File.Delete(filePath);
                    videoModel.Video = response.Data.DownloadUrl.AbsoluteUri;

                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    VideoUploadProgress = 0;
                    IsBusy=false;
                    // A cancelled upload has left this page; nothing is offered again.
                    if (ct.IsCancellationRequested)
                        return;

                    // Retrying re-enters Upload through the command, which requests a fresh signed
                    // URL and replaces the progress subscription.
                    var val = await _pageDialogService.DisplayAlertAsync(AppResources.error, "Video upload was unsuccessful, this might be due to Internet Connectivity Issue, Do you want to retry?",
                        AppResources.retry, AppResources.cancel);

                    if (val)
                    {
                        await OnNavigateExecuteCommand.ExecuteAsync();
                    }

                }

            }
            else
            {
                // Response holds the handler's error; when both the response and the error are
                // null, no dialog is shown.
                if (Response != null)
                {
                    var val=await _pageDialogService.DisplayAlertAsync(AppResources.error, "Issues connecting to our Server, Please try again!", AppResources.retry, AppResources.cancel);

                    if (val)
                    {
                        await OnNavigateExecuteCommand.ExecuteAsync();
                    }

                }
            }


        }

        /// <summary>
        /// Interim reports are scaled to 90%, so the bar fills only when a report of exactly 1
        /// arrives; for example, 0.5 shows as 0.45.
        /// </summary>
        private void ProgressUpdated(float obj)
        {
            if (obj == 1)
                VideoUploadProgress= obj;
            else
                VideoUploadProgress = obj * 0.9f;
            
        }

        /// <summary>
        /// Requires a location other than the placeholder, then submits videoModel behind a loading
        /// overlay and opens the profile page on success. A non-null response without Data shows
        /// its Message, while a null response shows nothing here and leaves the error in Response.
        /// </summary>
        public async Task Post()
        {
            videoModel.Caption=Caption;// Prism--property not set onChange, not updated onLocationPage

            if (LocationField == AppResources.selectlocation)
            {
                await _pageDialogService.DisplayAlertAsync("Error", "Select Location to Post the Video", "OK");
                return;
            }
            
            
            
            // LocationField equals Place at this point, so this writes back the same value.
            videoModel.Place =LocationField;        


            _userDialogs.ShowLoading(AppResources.submissionloading);
            
            // Uses the handler's default for internet errors: no retry.
            var (videoResponse,error) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException),RetryAction.No_Retry))
                .Process(()=>_videoService.SubmitAVideo(videoModel));

            Response = error;
            
            _userDialogs.HideLoading();
            
            if (videoResponse?.Data != null)
            {
                await _navigationService.NavigateAsync("GarreTra.Mobile:///NavigationPage/HomePage/ProfilePage");
            }
            else
            {
                if(videoResponse!=null)
                    await _pageDialogService.DisplayAlertAsync(AppResources.error,videoResponse.Message,AppResources.ok);
            }

        }

        public void Dispose()
        {
            
            // Releases the progress subscription of the last upload attempt.
            sub?.Dispose();
        }
    }
}
