// Stand-in for FFImageLoading's ImageService (the image loader's work queue): pausing and resuming the
// loading work, as HomePage does while its list scrolls.
namespace FFImageLoading
{
    /// <summary>
    /// The shared image loader.
    /// </summary>
    public class ImageService
    {
        private static readonly ImageService _instance = new ImageService();

        private volatile bool _paused;

        public static ImageService Instance => _instance;

        /// <summary>
        /// True while loading work is paused.
        /// </summary>
        public bool IsPaused => _paused;

        public void SetPauseWork(bool pauseWork)
        {
            _paused = pauseWork;
        }
    }
}
