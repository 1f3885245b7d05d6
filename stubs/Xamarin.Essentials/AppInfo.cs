// Stand-in for Xamarin.Essentials (the device's Essentials): AppInfo.BuildString read from the app's
// AndroidManifest.xml in AppContext.BaseDirectory; Launcher and Share shown on the device's screen log.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";

        /// <summary>
        /// android:versionCode of the manifest.
        /// </summary>
        public static string BuildString => (string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root.Attribute(_android + "versionCode");
    }

    public static class Launcher
    {
        /// <summary>
        /// The device opens any absolute URI (a browser or store app handles it).
        /// </summary>
        public static Task<bool> CanOpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            // Any absolute URI with a scheme counts as openable here, whereas Xamarin.Essentials
            // asks Android whether an installed app can handle it.
            return Task.FromResult(uri.IsAbsoluteUri && !string.IsNullOrEmpty(uri.Scheme));
        }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            // Only writes the address to the console, where Xamarin.Essentials starts an app to
            // open it.
            Console.WriteLine($"url: {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }

    public static class Share
    {
        /// <summary>
        /// Both overloads write a log line instead of opening Android's share sheet as
        /// Xamarin.Essentials does.
        /// </summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (string.IsNullOrEmpty(request.Text))
            {
                throw new ArgumentException("The request has no text to share.");
            }
            // A text request has no title: the title part of the line stays empty.
            Console.WriteLine($"share:  | {request.Text}");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null)
            {
                throw new ArgumentException("File path was not specified.");
            }
            if (!File.Exists(request.File.FullPath))
            {
                throw new FileNotFoundException("The file to share does not exist.", request.File.FullPath);
            }
            Console.WriteLine($"share: {request.Title} | {request.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public ShareTextRequest(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest(string title, ShareFile file)
        {
            Title = title;
            File = file;
        }

        public string Title { get; }

        public ShareFile File { get; }
    }
}
