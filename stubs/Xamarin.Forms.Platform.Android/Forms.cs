// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init and ExportRendererAttribute: Init gives
// Xamarin.Forms the phone's platform services (main thread = Android.OS.Looper.MainLooper, timers, named
// sizes, "Android"), the system resources Application needs, and registers every [assembly: ExportRenderer]
// of the loaded assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Names the renderer of a view type: [assembly: ExportRenderer(typeof(View), typeof(Renderer))].
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            ElementType = handler;
            RendererType = target;
        }

        public Type ElementType { get; }

        public Type RendererType { get; }
    }

    public static class Forms
    {
        static bool _initialized;

        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            if (_initialized)
            {
                return;
            }
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // Always reports a phone, whereas Xamarin.Forms on Android chooses Phone or Tablet
            // from the smallest width of the screen.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResources>();
            foreach (var export in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>()))
            {
                Platform.Android.Platform.Register(export.ElementType, export.RendererType);
            }
            _initialized = true;
        }
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler());
        static readonly HashSet<Timer> _timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, whereas the Xamarin.Forms Android services follow the system's night mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// The Material text sizes, in sp.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await _http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        /// <summary>
        /// Only logs the address, whereas the Xamarin.Forms Android services start an activity to
        /// view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"url: {uri}");

        /// <summary>
        /// Calls back on the main thread after each interval until the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (_timers)
                {
                    _timers.Remove(timer);
                }
                timer.Dispose();
            }));
            lock (_timers)
            {
                _timers.Add(timer);
            }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Looper.MainLooper.Quit();

        /// <summary>
        /// Nothing is drawn, so native views take no room of their own.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>
    /// The animation clock: a signal every 16 ms on the main thread while animations run.
    /// </summary>
    sealed class AndroidTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer() => _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(16)), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// A 1080 x 1920 phone at 3 pixels per unit: its screen is 360 x 640 units.
    /// </summary>
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// The app's private files (Xamarin.Forms keeps its image cache there), in the temp folder.
    /// </summary>
    sealed class AppStorage : IIsolatedStorageFile
    {
        static readonly string _root = Path.Combine(Path.GetTempPath(), "garretra-app-storage");

        static string Full(string path) => Path.Combine(_root, path.TrimStart('/'));

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    sealed class AndroidSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the Device.Styles entries are missing here, such as the title
        /// and body text styles that the Xamarin.Forms Android provider supplies.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
