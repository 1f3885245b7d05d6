using AndroidDevice;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xunit;

namespace GarreTra.Tests
{
    /// <summary>
    /// The server stand-in, started once per test run on a free loopback port and stopped when the device
    /// tests end.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        static readonly Lazy<string> _url = new Lazy<string>(Start);
        static Process _server;

        /// <summary>
        /// The API base URI the app is pointed at (GARRETRA_API_URL).
        /// </summary>
        public static string Url => _url.Value;

        static string Start()
        {
            var output = AppContext.BaseDirectory.Replace(Path.Combine("tests", "GarreTra.Tests"), Path.Combine("stubs", "GarreTraServer")).Replace("GarreTra.Tests", "GarreTraServer");
            var server = _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(output, "GarreTraServer.dll")}\" --urls http://127.0.0.1:0")
            {
                WorkingDirectory = output,
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            string line;
            while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on: "))
            {
            }
            Assert.NotNull(line);
            System.Threading.Tasks.Task.Run(() => server.StandardOutput.ReadToEnd());
            return line.Substring(line.IndexOf("http")).Trim() + "/v1/";
        }

        public void Dispose()
        {
            _server?.Kill(true);
            _server?.WaitForExit();
        }
    }

    /// <summary>
    /// A job as the user does it: a fresh phone (its own data folder) pointed at the server stand-in.
    /// </summary>
    [Collection("Device")]
    public abstract class DeviceTest
    {
        protected readonly Phone Phone = new Phone();

        protected DeviceTest()
        {
            Environment.SetEnvironmentVariable("GARRETRA_API_URL", TestServer.Url);
            DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "garretra-job-" + Guid.NewGuid().ToString("N"));
            DeviceState.NetworkAccess = NetworkAccess.Internet;
        }

        /// <summary>
        /// Runs the commands one after another, as the user types them on the device.
        /// </summary>
        protected void Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                Phone.Run(command);
            }
        }

        protected void AssertScreen(string page, double seconds = 20) => Assert.True(Phone.WaitForScreen(page, seconds), $"expected {page}, screen is {Phone.Screen}");

        /// <summary>
        /// Waits for a screen-log line that starts with the text.
        /// </summary>
        protected string AssertLog(string start, double seconds = 20)
        {
            string line = null;
            Assert.True(Phone.WaitFor(() => (line = Phone.Log.FirstOrDefault(l => l.StartsWith(start))) != null, seconds), $"no line '{start}' in:\n{string.Join("\n", Phone.Log)}");
            return line;
        }

        /// <summary>
        /// Launches the app and logs in through the login page.
        /// </summary>
        protected void LogIn(string username = "demo", string password = "demo1234")
        {
            Phone.Launch();
            AssertScreen("PreLoginPage");
            Do("tap Sign in to your account");
            AssertScreen("LoginPage");
            Do($"type Username {username}", $"type Password {password}", "tap Login");
            AssertScreen("HomePage");
        }
    }
}
