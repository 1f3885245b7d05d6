// Stand-in for FFImageLoading's ImageService (the image loader's work queue): HomePage pauses and resumes
// the loading work while its list scrolls. CachedImage draws nothing here, so there is no loading work to hold.
namespace FFImageLoading
{
    /// <summary>
    /// The shared image loader.
    /// </summary>
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        /// <summary>
        /// Pauses or resumes loading; with no images being loaded, there is nothing to pause.
        /// </summary>
        public void SetPauseWork(bool pauseWork)
        {
        }
    }
}
