// Stand-in for MediaManager.Forms (the video player's view and helpers): VideoView hands its Source to the
// shared player (CrossMediaManager.Current), which plays it when AutoPlay is on; nothing is drawn.
// ImageSourceExtensions turns a frame's image bytes into an ImageSource.
using System.IO;
using MediaManager.Playback;
using MediaManager.Video;
using Xamarin.Forms;

namespace MediaManager.Forms
{
    public class VideoView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(object), typeof(VideoView), null, propertyChanged: OnSourceChanged);

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoView), true, propertyChanged: (b, o, n) => Player.AutoPlay = (bool)n);

        public static readonly BindableProperty RepeatProperty =
            BindableProperty.Create(nameof(Repeat), typeof(RepeatMode), typeof(VideoView), RepeatMode.Off, propertyChanged: (b, o, n) => Player.RepeatMode = (RepeatMode)n);

        public static readonly BindableProperty VideoAspectProperty =
            BindableProperty.Create(nameof(VideoAspect), typeof(VideoAspectMode), typeof(VideoView), VideoAspectMode.AspectFit);

        public static readonly BindableProperty ShowControlsProperty =
            BindableProperty.Create(nameof(ShowControls), typeof(bool), typeof(VideoView), true);

        /// <summary>
        /// The file path or URL to play.
        /// </summary>
        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public RepeatMode Repeat
        {
            get => (RepeatMode)GetValue(RepeatProperty);
            set => SetValue(RepeatProperty, value);
        }

        public VideoAspectMode VideoAspect
        {
            get => (VideoAspectMode)GetValue(VideoAspectProperty);
            set => SetValue(VideoAspectProperty, value);
        }

        public bool ShowControls
        {
            get => (bool)GetValue(ShowControlsProperty);
            set => SetValue(ShowControlsProperty, value);
        }

        static DeviceMediaManager Player => (DeviceMediaManager)CrossMediaManager.Current;

        static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (VideoView)bindable;
            var source = newValue?.ToString();
            if (string.IsNullOrWhiteSpace(source))
            {
                return;
            }
            // The view applies its own settings to the shared player when it loads media into it.
            Player.AutoPlay = view.AutoPlay;
            Player.RepeatMode = view.Repeat;
            _ = Player.Open(source, view.AutoPlay);
        }
    }

    public static class ImageSourceExtensions
    {
        /// <summary>
        /// An ImageSource over a frame's image bytes.
        /// </summary>
        public static ImageSource ToImageSource(this byte[] image) => ImageSource.FromStream(() => new MemoryStream(image));
    }
}
