using System.Threading.Tasks;

namespace GarreTra.Mobile.Helpers
{
    /// <summary>
    /// Lets the user pick a video from the device; null when nothing was picked.
    /// </summary>
    public interface IVideoPicker
    {
        Task<string> PickVideo();
    }
}
