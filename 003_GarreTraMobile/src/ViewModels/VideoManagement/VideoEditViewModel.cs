/*
 * Trims a selected video between Start and End, re-encodes it to at most 960 pixels on its longer
 * side, and hands the result to the upload page. OnNavigatedTo supplies the source path and the
 * challenge id. TrimVideo reads the video's metadata, derives a resolution and bitrate, and runs
 * the trim behind a cancellable progress dialog. It then deletes the source and navigates to
 * UploadVideo with the new file, the clip duration and the challenge id. The dialog's cancel
 * action and the trim share the token source ct, and sampled progress events drive the dialog's
 * percentage.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AsyncAwaitBestPractices.MVVM;
using Norberex.VideoTrimmer;
using MediaManager;
using GarreTra.Mobile.Resources;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarreTra.Mobile.ViewModels.VideoManagement
{
    public class VideoEditViewModel : ViewModelBase,IDisposable
    {
        private INavigationService _navigationService;
        private IUserDialogs _userDialogs;
        private IPageDialogService _pageDialogService;
        private TimeSpan start=TimeSpan.Zero;
        private TimeSpan end=TimeSpan.Zero;
        private string path;
        private CancellationTokenSource ct;
        private IProgressDialog progressDialog;
        private IDisposable sub;

        private TimeSpan maxDuration= TimeSpan.FromMinutes(2);// Default Max of 2 minutes video
        /// <summary>
        /// Stays zero when navigation omits challengeid, and is forwarded to the upload page either
        /// way.
        /// </summary>
        private long challengeId;

        public TimeSpan Start
        {
            get => start;
            set => SetProperty(ref start,value);
        }
        
        public TimeSpan End
        {
            get => end;
            set => SetProperty(ref end,value);
        }
        public TimeSpan MaxDuration
        {
            get => maxDuration;
            set => SetProperty(ref maxDuration,value);
        }
        
        public string Path
        {
            get => path;
            set => SetProperty(ref path,value);
        }

        public VideoEditViewModel(INavigationService navigationService, IUserDialogs userDialogs, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _userDialogs = userDialogs;
            _pageDialogService = pageDialogService;
        }

        /// <summary>
        /// A new AsyncCommand is built on each read.
        /// </summary>
        public IAsyncCommand SelectVideoCommand
        {
            get => new AsyncCommand(TrimVideo);
        }
        
        public IAsyncCommand CancelCommand
        {
            get => new AsyncCommand(Cancel);
        }
        
        private async Task Cancel()
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Rejects only an empty range; with both bounds still at their zero defaults, TrimVideo
        /// returns without showing any message.
        /// </summary>
        private bool IsValidTrim()
        {
            if (Start == End)
            { 
               return false;
            }

            return true;
        }

        private async Task TrimVideo()
        {
            if (!IsValidTrim())
                return;
         

            // A fresh token source is created for each run, so cancelling an earlier run does not
            // cancel this one.
            ct=new CancellationTokenSource();
            progressDialog=_userDialogs.Progress(new ProgressDialogConfig
            {
                Title = "Processing your Video",
                CancelText = "Cancel",
                IsDeterministic = true,
                OnCancel =VideoProcessCancel,

            });
            progressDialog.Show();
            
            
            MetaData metadata;
            try
            {
                metadata=await CrossVideoHelpers.Current.GetVideoMetaData(path);
            }
            catch (Exception)
            {
                progressDialog.Hide();
                await _pageDialogService.DisplayAlertAsync("Error","Can't process this video","Ok");
                return;
            }

            int requiredWidth = metadata.VideoWidth;
            int requiredHeight = metadata.VideoHeight;

            // Caps the longer side at 960 and scales the other side by the same factor. For
            // example, a 1080x1920 portrait video gives div 2 and 540x960. Square videos take the
            // width branch, and sources under 960 keep their size.
            if (metadata.VideoHeight > metadata.VideoWidth)
            {
                if (metadata.VideoHeight >= 960)
                {
                    // Target Height as 960
                    requiredHeight = 960;
                    var div = metadata.VideoHeight/ 960f;
                    requiredWidth = (int)(metadata.VideoWidth / div);
                }
            }
            else
            {
                if (metadata.VideoWidth >= 960)
                {
                    // Target Width as 960
                    requiredWidth = 960;
                    var div = metadata.VideoWidth / 960f;
                    requiredHeight = (int) (metadata.VideoHeight / div);
                }
            }
            
            // The bitrate is pixels x 30 fps x 1.5 x 0.07; for 540x960 that gives 1,632,960.
            var videoOption = new VideoCompressionOptions()
            {
                Resolution = new Resolution(requiredWidth,requiredHeight),
                FrameRate = 30,
                KeyFrameInterval = 1.5f,
                BitRate = requiredWidth*requiredHeight*30f*1.5f*0.07f,
            };
            
            var audioOptions = new AudioCompressOptions()
            {
                Channels = 2,
                BitRate = 65536, 
            };

            

            // The output keeps the source's base name with an .mp4 extension in the cache
            // directory; for example, clip.mov becomes clip.mp4.
            var destination= System.IO.Path.Combine(FileSystem.CacheDirectory, System.IO.Path.GetFileNameWithoutExtension(Path) + ".mp4");

            var progress = new Progress<float>();
            // Sampled every 100 ms and moved to the main thread before it updates the dialog
            // percentage; a previous run's subscription is disposed first.
            sub?.Dispose();
            sub = Observable.FromEvent<EventHandler<float>, float>(
                eventhandler => (sender, e) => eventhandler(e), x => progress.ProgressChanged += x, x => progress.ProgressChanged -= x).Sample(TimeSpan.FromMilliseconds(100),RxApp.TaskpoolScheduler).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ProgressUpdated);

            

            try
            {
                // Any playback is stopped and its queue cleared before the source is trimmed and
                // then deleted.
                await CrossMediaManager.Current.Stop();
                CrossMediaManager.Current.Queue?.Clear();
                await CrossVideoHelpers.Current.Trim(path, destination, start, end, ct.Token, progress,videoOption,audioOptions);
                // Set directly because the sampled stream may drop the final report of 1.
                progressDialog.PercentComplete = 100;
                progressDialog.Hide();
                var navparam = new NavigationParameters
                {
                    {"fileUrlToUpload", destination},
                    {"Duration", end-start},
                    {"challengeid",challengeId}
                };

                // The source is deleted only after a successful trim; the trimmed file goes to the
                // upload page, which deletes it once its upload succeeds.
                File.Delete(path);
                var res = await _navigationService.NavigateAsync("UploadVideo",navparam);
                
                if(!res.Success)
                    Console.WriteLine(res.Exception);
            }
            catch (TaskCanceledException e)
            {
                // A cancel from the progress dialog leaves the page instead of showing an error.
                await _navigationService.GoBackAsync();
            }
            catch (Exception e)
            {
                progressDialog.Hide();
                await _pageDialogService.DisplayAlertAsync("Error","Can't process this video","Ok");
            }



        }

        private void ProgressUpdated(float obj)
        {
            // Reports arrive as a fraction; for example, 0.37 shows as 37 percent.
            progressDialog.PercentComplete = (int) (obj * 100);
        }
        
        private void VideoProcessCancel()
        {
            ct.Cancel();
        }
        
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (!string.IsNullOrEmpty(parameters.GetValue<string>("path")))
            {
                // Path is assigned on the main thread, so it may be set only after this method
                // returns; TrimVideo reads the path field.
                Device.BeginInvokeOnMainThread(()=>
                {
                    Path = parameters.GetValue<string>("path");
                    
                });
            }

            parameters.TryGetValue<long>("challengeid", out challengeId);
        }

        public void Dispose()
        {
            
            sub?.Dispose();
        }
    }

}
