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
    public interface INavigationParameters
    {
        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>
    /// Ordered key/value list (keys are case-sensitive); also carries the navigation mode. Enumerable so
    /// that a collection initializer fills it.
    /// </summary>
    public class NavigationParameters : INavigationParameters, IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        internal NavigationMode Mode { get; set; } = NavigationMode.New;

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
        /// True with the value when the key's first entry holds a T (or null, for a T that takes null).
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
                return entry.Value == null && default(T) == null;
            }
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The parameters of one navigation (new ones when none are given), marked with its mode.
        /// </summary>
        internal static NavigationParameters For(INavigationParameters given, NavigationMode mode)
        {
            var parameters = (NavigationParameters)given ?? new NavigationParameters();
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
