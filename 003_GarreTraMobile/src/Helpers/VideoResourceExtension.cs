using System;
using Octane.Xamarin.Forms.VideoPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTra.Mobile.Helpers
{
    /// <summary>
    /// XAML {me:VideoResource name}: the video resource of that name shipped with the app.
    /// </summary>
    [ContentProperty(nameof(Resource))]
    public class VideoResourceExtension : IMarkupExtension<VideoSource>
    {
        public string Resource { get; set; }

        public VideoSource ProvideValue(IServiceProvider serviceProvider) => VideoSource.FromResource(Resource, typeof(VideoResourceExtension).Assembly);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
