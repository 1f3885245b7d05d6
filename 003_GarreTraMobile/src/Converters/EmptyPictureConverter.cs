using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarreTra.Mobile.Converters
{
    /// <summary>
    /// A picture URL or local file path to an image; null or empty gives no image, so the frame's
    /// own background shows in its place.
    /// </summary>
    public class EmptyPictureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var picture = value as string;
            if (string.IsNullOrWhiteSpace(picture))
                return null;
            if (Uri.TryCreate(picture, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return ImageSource.FromUri(uri);
            return ImageSource.FromFile(picture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
