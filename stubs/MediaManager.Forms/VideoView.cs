// Stand-in for MediaManager.Forms (the video player's view and helpers): VideoView hands its Source to the
// shared player (CrossMediaManager.Current), which plays it when AutoPlay is on; nothing is drawn.
// ImageSourceExtensions turns a frame (image bytes, a stream, an image file or an ImageSource) into an ImageSource.
using System;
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
        /// An ImageSource for a frame: ImageSources pass through; image bytes, streams and image files
        /// become a StreamImageSource over a copy of the bytes.
        /// </summary>
        public static ImageSource ToImageSource(this object image)
        {
            byte[] bytes;
            switch (image)
            {
                case null:
                    return null;
                case ImageSource source:
                    return source;
                case byte[] data:
                    bytes = data;
                    break;
                case Stream stream:
                    using (var copy = new MemoryStream())
                    {
                        if (stream.CanSeek)
                        {
                            stream.Position = 0;
                        }
                        stream.CopyTo(copy);
                        bytes = copy.ToArray();
                    }
                    break;
                case string path:
                    bytes = File.ReadAllBytes(path);
                    break;
                default:
                    throw new ArgumentException($"Cannot make an image from {image.GetType().Name}.", nameof(image));
            }
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }
    }
}
