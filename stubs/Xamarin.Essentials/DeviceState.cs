// Stand-in for Xamarin.Essentials (the device's Essentials): the device state the other members read.
// Device hooks: DeviceState.DataFolder (where Preferences, SecureStorage and the app folders live) and
// DeviceState.NetworkAccess (what Connectivity reports); set by the device (offline/online) or by tests.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Device hooks: the device's data folder and network state.
    /// </summary>
    public static class DeviceState
    {
        static string _dataFolder;

        /// <summary>
        /// Data folder of the device: GARRETRA_DEVICE_DIR, else garretra-device in the temp folder.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                var folder = _dataFolder ?? Environment.GetEnvironmentVariable("GARRETRA_DEVICE_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetTempPath(), "garretra-device");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
            set => _dataFolder = value;
        }

        /// <summary>
        /// Network state of the device, read by Connectivity.NetworkAccess.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    /// <summary>
    /// The two states the device switches between (offline/online).
    /// </summary>
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceState.NetworkAccess;
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => SubFolder("files");

        public static string CacheDirectory => SubFolder("cache");

        static string SubFolder(string name)
        {
            var path = Path.Combine(DeviceState.DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
