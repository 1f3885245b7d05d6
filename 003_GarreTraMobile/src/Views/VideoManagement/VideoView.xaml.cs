/*
 * Drives video playback for a page whose binding context is a VideoViewModel. Item changes from
 * videoView are throttled, then the chosen VideoModel's video is loaded into myvideoview on the
 * main thread. State and position events from the shared CrossMediaManager.Current player update
 * duration, the playing flag and progress in the view model. Those handlers are attached in
 * OnAppearing and detached in OnDisappearing, so they run only while the page is shown.
 */
using System;
using MediaManager;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.ViewModels;
using GarreTra.Mobile.ViewModels.VideoManagement;
using System.Reactive.Linq;
using Xamarin.Forms;
using MediaManager.Library;
using MediaManager.Playback;
using MediaManager.Player;
using ReactiveUI;
using System.Reactive;

namespace GarreTra.Mobile.Views.VideoManagement
{
    public partial class VideoView : ContentPage
    {
        public VideoView()
        {
            InitializeComponent();

            // Turns the CurrentItemChanged event into an observable that passes on only the event
            // args and unhooks the handler when the subscription ends.
            var currentItemChanges = Observable.FromEvent<EventHandler<CurrentItemChangedEventArgs>, CurrentItemChangedEventArgs>(
                eventhandler => (object sender, CurrentItemChangedEventArgs e) => eventhandler(e),
                x => videoView.CurrentItemChanged += x,
                x => videoView.CurrentItemChanged -= x);

            // An item change is emitted only after 500 ms with no further change, so quick swiping
            // loads just the final item. Emissions arrive off the UI thread, which is why
            // ChangeMedia marshals to the main thread.
            currentItemChanges.Throttle(TimeSpan.FromMilliseconds(500)).Subscribe(ChangeMedia);
        }

        private void ChangeMedia(CurrentItemChangedEventArgs obj)
        {
            var vm = (VideoViewModel)BindingContext;
            if (vm != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (CrossMediaManager.Current.IsPlaying())
                    {
                        await CrossMediaManager.Current.Stop();
                        vm.VideoProgress = 0;
                    }

                    // Items are cast to VideoModel; a flagged item leaves the previous source in
                    // place.
                    if (!(obj.CurrentItem as VideoModel).IsUserFlagged)
                    {
                        myvideoview.Source = (obj.CurrentItem as VideoModel).Video;
                    }
                });
            }
        }

        void Current_PositionChanged(object sender, MediaManager.Playback.PositionChangedEventArgs e)
        {
            var currentVideoViewModel = (VideoViewModel)BindingContext;

            if (currentVideoViewModel != null)
            {
                // A zero duration would make the division below invalid, so progress stays
                // unchanged until both values are known.
                if (e.Position == TimeSpan.Zero || CrossMediaManager.Current.Duration == TimeSpan.Zero)
                    return;

                var currentPosition = e.Position.TotalMilliseconds;
                // Maps play time onto the bar width: a 300-wide box and a 60,000 ms video give
                // 0.005 per ms, so at 12,000 ms progress is 60.
                var pixelsPerMs = currentVideoViewModel.BoxViewWidth / CrossMediaManager.Current.Duration.TotalMilliseconds;
                currentVideoViewModel.VideoProgress = currentPosition * pixelsPerMs;
            }
        }



        void Current_StateChanged(object sender, MediaManager.Playback.StateChangedEventArgs e)
        {
            var currentVideoViewModel = (VideoViewModel)BindingContext;

            if (currentVideoViewModel != null)
            {
                if (e.State != MediaPlayerState.Failed)
                {
                    currentVideoViewModel.VideoDuration = CrossMediaManager.Current.Duration;
                }
                if (e.State is MediaPlayerState.Playing)
                {
                    currentVideoViewModel.IsPlaying = true;
                    // The impression command runs every time the player reports Playing.
                    currentVideoViewModel.ReportImpression.Execute();
                }
                else if (e.State is MediaPlayerState.Buffering || e.State is MediaPlayerState.Loading)
                {
                    currentVideoViewModel.IsPlaying = false;
                }
                else
                {
                    // Every state other than buffering or loading, including paused, stopped and
                    // failed, sets IsPlaying to true.
                    currentVideoViewModel.IsPlaying = true;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CrossMediaManager.Current.StateChanged += Current_StateChanged;
            CrossMediaManager.Current.PositionChanged += Current_PositionChanged;
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            myvideoview.AutoPlay = false;
            await CrossMediaManager.Current.Stop();
            CrossMediaManager.Current.Queue.Clear();
            CrossMediaManager.Current.AutoPlay = false;

            // Handlers are added again when the page reappears.
            CrossMediaManager.Current.StateChanged -= Current_StateChanged;
            CrossMediaManager.Current.PositionChanged -= Current_PositionChanged;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var vm = (VideoViewModel)BindingContext;
            if (vm != null)
            {
                // Acts only while playing: it stops, resets duration and progress, then plays the
                // view model's video again.
                if (CrossMediaManager.Current.IsPlaying())
                {
                    await CrossMediaManager.Current.Stop();
                    vm.VideoDuration = TimeSpan.Zero;
                    vm.VideoProgress = 0;

                    await CrossMediaManager.Current.Play(vm.Video.Video);
                }
            }
        }
    }
}
