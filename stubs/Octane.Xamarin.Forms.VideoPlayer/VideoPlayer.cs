// Stand-in for Octane.Xamarin.Forms.VideoPlayer (a video view drawn by a platform renderer): the
// Xamarin.Forms view with the bindable properties the app's XAML sets, and the video source it plays.
// Nothing is drawn.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    /// <summary>
    /// How the video fills the view.
    /// </summary>
    public enum FillMode
    {
        ResizeAspect,
        ResizeAspectFill
    }

    /// <summary>
    /// A video to play: a resource embedded in an assembly.
    /// </summary>
    public sealed class VideoSource
    {
        private VideoSource(string resource, Assembly assembly)
        {
            Resource = resource;
            Assembly = assembly;
        }

        public string Resource { get; }

        public Assembly Assembly { get; }

        /// <summary>
        /// A video embedded as a manifest resource of the given assembly.
        /// </summary>
        public static VideoSource FromResource(string resource, Assembly assembly)
        {
            if (string.IsNullOrWhiteSpace(resource))
            {
                throw new ArgumentException("A resource name is required.", nameof(resource));
            }
            return new VideoSource(resource, assembly);
        }
    }

    /// <summary>
    /// The video view; a renderer would play Source.
    /// </summary>
    public class VideoPlayer : global::Xamarin.Forms.View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer));

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);

        public static readonly BindableProperty DisplayControlsProperty =
            BindableProperty.Create(nameof(DisplayControls), typeof(bool), typeof(VideoPlayer), true);

        public static readonly BindableProperty FillModeProperty =
            BindableProperty.Create(nameof(FillMode), typeof(FillMode), typeof(VideoPlayer), FillMode.ResizeAspect);

        public static readonly BindableProperty RepeatProperty =
            BindableProperty.Create(nameof(Repeat), typeof(bool), typeof(VideoPlayer), false);

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public bool DisplayControls
        {
            get => (bool)GetValue(DisplayControlsProperty);
            set => SetValue(DisplayControlsProperty, value);
        }

        public FillMode FillMode
        {
            get => (FillMode)GetValue(FillModeProperty);
            set => SetValue(FillModeProperty, value);
        }

        public bool Repeat
        {
            get => (bool)GetValue(RepeatProperty);
            set => SetValue(RepeatProperty, value);
        }
    }
}
