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

        public bool Contains(string key)
        {
            lock (_gate)
            {
                return Read().ContainsKey(key);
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

        public static bool ContainsKey(string key) => _store.Contains(key);

        public static void Remove(string key) => _store.Update(v => v.Remove(key));

        public static void Clear() => _store.Update(v => v.Clear());

        public static string Get(string key, string defaultValue) => _store.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);

        public static int Get(string key, int defaultValue) => Get(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));

        public static long Get(string key, long defaultValue) => Get(key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));

        public static double Get(string key, double defaultValue) => Get(key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));

        public static void Set(string key, string value)
        {
            if (value == null)
            {
                Remove(key);
            }
            else
            {
                _store.Update(v => v[key] = value);
            }
        }

        public static void Set(string key, bool value) => Set(key, value.ToString());

        public static void Set(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, long value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, double value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));

        static T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            var text = _store.Get(key);
            return text == null ? defaultValue : parse(text);
        }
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
            _store.Update(v => v[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var removed = false;
            _store.Update(v => removed = v.Remove(key));
            return removed;
        }

        public static void RemoveAll() => _store.Update(v => v.Clear());
    }
}
