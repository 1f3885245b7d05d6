// Stand-in for Xam.Plugin.Media (the device's gallery and camera): every pick or photo returns the file
// the user staged on the device. Device hook: DeviceGallery.StagedFile (null = the user cancelled).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>
    /// Device hook: the file the next gallery pick or camera shot returns; cleared when taken.
    /// </summary>
    public static class DeviceGallery
    {
        static string _stagedFile;

        public static string StagedFile
        {
            get => Volatile.Read(ref _stagedFile);
            set => Volatile.Write(ref _stagedFile, value);
        }

        internal static MediaFile Take()
        {
            var path = Interlocked.Exchange(ref _stagedFile, null);
            if (path == null)
            {
                return null;
            }
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The staged file does not exist.", path);
            }
            return new MediaFile(Path.GetFullPath(path));
        }
    }

    public static class CrossMedia
    {
        static readonly Lazy<IMedia> _current = new Lazy<IMedia>(() => new DeviceMedia());

        public static IMedia Current => _current.Value;
    }

    /// <summary>
    /// The device has a camera and a gallery, so every capability is there.
    /// </summary>
    internal sealed class DeviceMedia : IMedia
    {
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public bool IsPickVideoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(DeviceGallery.Take());

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Task.FromResult(DeviceGallery.Take());

        public Task<MediaFile> PickVideoAsync() => Task.FromResult(DeviceGallery.Take());
    }
}
