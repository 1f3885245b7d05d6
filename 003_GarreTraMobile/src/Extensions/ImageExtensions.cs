using System.IO;
using Xamarin.Forms;

namespace GarreTra.Mobile.Extensions
{
    public static class ImageExtensions
    {
        /// <summary>
        /// An encoded image (a video frame) as a StreamImageSource whose every read starts at the
        /// first byte; null gives null.
        /// </summary>
        public static ImageSource ToImageSource(this byte[] image)
        {
            if (image == null)
                return null;
            return ImageSource.FromStream(() => new MemoryStream(image));
        }
    }
}
