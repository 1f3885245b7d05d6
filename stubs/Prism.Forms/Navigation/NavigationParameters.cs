// Stand-in for Prism (MVVM framework): navigation parameters with the navigation mode, the navigation
// result and the view-model lifecycle interfaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Navigation
{
    /// <summary>
    /// How a page was reached.
    /// </summary>
    public enum NavigationMode
    {
        Back,
        New
    }

    /// <summary>
    /// Values handed from one page to the next.
    /// </summary>
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }

        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>
    /// Ordered key/value list (keys are case-sensitive); also carries the navigation mode.
    /// </summary>
    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        internal NavigationMode Mode { get; set; } = NavigationMode.New;

        public int Count => _entries.Count;

        /// <summary>
        /// The value of the key, or null when it is missing.
        /// </summary>
        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        /// <summary>
        /// The value as T, or default(T) when it is missing or of another type.
        /// </summary>
        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        /// <summary>
        /// True with the value when the key is present and its value is a T (or converts to one).
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            foreach (var entry in _entries.Where(e => e.Key == key))
            {
                if (entry.Value is T typed)
                {
                    value = typed;
                    return true;
                }
                if (entry.Value == null)
                {
                    return default(T) == null;
                }
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (entry.Value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    try
                    {
                        value = (T)(target.IsEnum ? Enum.Parse(target, entry.Value.ToString()) : Convert.ChangeType(entry.Value, target));
                        return true;
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                    {
                        return false;
                    }
                }
                return false;
            }
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The parameters of one navigation, marked with its mode (copied when they are another implementation).
        /// </summary>
        internal static NavigationParameters For(INavigationParameters given, NavigationMode mode)
        {
            var parameters = given as NavigationParameters;
            if (parameters == null)
            {
                parameters = new NavigationParameters();
                foreach (var entry in given ?? Enumerable.Empty<KeyValuePair<string, object>>())
                {
                    parameters.Add(entry.Key, entry.Value);
                }
            }
            parameters.Mode = mode;
            return parameters;
        }
    }

    /// <summary>
    /// Reads the navigation mode the parameters were delivered with.
    /// </summary>
    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            return parameters is NavigationParameters navigation ? navigation.Mode : NavigationMode.New;
        }
    }

    /// <summary>
    /// Outcome of a navigation: failures are reported here instead of thrown.
    /// </summary>
    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    internal sealed class NavigationResult : INavigationResult
    {
        public NavigationResult(Exception exception = null)
        {
            Exception = exception;
        }

        public bool Success => Exception == null;

        public Exception Exception { get; }

        public override string ToString() => Success ? "Navigation succeeded" : $"Navigation failed: {Exception}";
    }

    /// <summary>
    /// Called on a page's view model after the page is created, before it is shown.
    /// </summary>
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    /// <summary>
    /// Called on the view models of the page left and the page shown.
    /// </summary>
    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    /// <summary>
    /// Called on a page's view model when the page leaves the navigation stack.
    /// </summary>
    public interface IDestructible
    {
        void Destroy();
    }
}
