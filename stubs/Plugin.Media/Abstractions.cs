// Stand-in for Xam.Plugin.Media (the device's gallery and camera): the media interface, the picked file
// and the option classes the app passes.
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        bool IsPickVideoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);

        Task<MediaFile> PickVideoAsync();
    }

    /// <summary>
    /// A file returned by the gallery or camera.
    /// </summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public class PickMediaOptions
    {
        /// <summary>
        /// JPEG quality 0-100 (the device keeps the staged file as it is).
        /// </summary>
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>
        /// JPEG quality 0-100 (the device keeps the staged file as it is).
        /// </summary>
        public int CompressionQuality { get; set; } = 100;
    }
}
