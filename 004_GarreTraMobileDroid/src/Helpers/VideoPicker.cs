/*
 * Lets the user pick a video through the cross-platform media plugin and returns the chosen file's
 * path.
 */
using Plugin.Media;
using System.Threading.Tasks;


namespace GarreTra.Mobile.Droid.Helpers
{
    public class VideoPicker : GarreTra.Mobile.Helpers.IVideoPicker
    {
        public async Task<string> PickVideo()
        {
            if (CrossMedia.Current.IsPickVideoSupported)
            {
                var file = await CrossMedia.Current.PickVideoAsync();
                // If no file comes back, the result is a null path rather than an exception.
                return file?.Path;
            }
            return null;
        }
    }
}
