// Stand-in for Xamarin.Essentials (the device's Essentials): Preferences and SecureStorage, each kept
// in a small JSON file in DeviceState.DataFolder and read again on every call, so values outlive the app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A string map persisted as JSON in a file of the device's data folder.
    /// </summary>
    internal sealed class KeyValueFile
    {
        static readonly object _gate = new object();
        readonly string _fileName;

        public KeyValueFile(string fileName)
        {
            _fileName = fileName;
        }

        string FilePath => Path.Combine(DeviceState.DataFolder, _fileName);

        public string Get(string key)
        {
            lock (_gate)
            {
                return Read().TryGetValue(key, out var value) ? value : null;
            }
        }

        public void Update(Action<Dictionary<string, string>> change)
        {
            lock (_gate)
            {
                var values = Read();
                change(values);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        Dictionary<string, string> Read()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }
    }

    public static class Preferences
    {
        static readonly KeyValueFile _store = new KeyValueFile("preferences.json");

        public static void Clear() => _store.Update(v => v.Clear());

        public static string Get(string key, string defaultValue) => _store.Get(key) ?? defaultValue;

        public static long Get(string key, long defaultValue)
        {
            var text = _store.Get(key);
            return text == null ? defaultValue : long.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stores the value; null removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            if (value == null)
            {
                _store.Update(v => v.Remove(key));
            }
            else
            {
                _store.Update(v => v[key] = value);
            }
        }

        public static void Set(string key, long value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        static readonly KeyValueFile _store = new KeyValueFile("securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
            return Task.FromResult(_store.Get(key));
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            // The value goes into the JSON file as it is, like any preference, whereas
            // Xamarin.Essentials encrypts it with a key kept in the Android Keystore before
            // saving.
            _store.Update(v => v[key] = value);
            return Task.CompletedTask;
        }
    }
}
