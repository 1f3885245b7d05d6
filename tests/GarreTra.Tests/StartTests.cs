/*
 * Declares the "Device" collection, which runs the phone tests one at a time and shares a single
 * TestServer fixture among them. StartTests launches the app through Phone and checks the first
 * screen in both the signed-out and signed-in cases, and that the borderless custom renderers
 * strip the native background and padding. It also checks how the Android HTTP client's socket and
 * IO failures become the app's localized messages. The constructor gives each test a new data
 * folder and an API URL on a free loopback port where nothing answers, which is what the
 * refused-connection test needs.
 */
using Android.Widget;
using AndroidDevice;
using GarreTra.Mobile.CustomRenderers;
using GarreTra.Mobile.Droid.Services;
using GarreTra.Mobile.Helpers;
using Norberex.RestClient.Services;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GarreTra.Tests
{
    /// <summary>
    /// Tests that drive the phone (one app on one main thread per process, console and settings shared) run
    /// alone, one after another; the server stand-in is stopped when they end.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection : ICollectionFixture<TestServer>
    {
    }

    /// <summary>
    /// The start as MainActivity runs it on the phone, the Android renderers of shown pages, and the Android
    /// HTTP client's failures as the app's error messages.
    /// </summary>
    [Collection("Device")]
    public class StartTests
    {
        /// <summary>
        /// A new Phone for each test, since xUnit makes a new instance of the class for each test.
        /// </summary>
        readonly Phone _phone = new Phone();

        public StartTests()
        {
            // A unique temporary folder, so no data from another test is present at launch.
            DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "garretra-start-" + Guid.NewGuid().ToString("N"));
            // The port is chosen and then released by FreePort, so connections to this URL are
            // refused.
            Environment.SetEnvironmentVariable("GARRETRA_API_URL", $"http://127.0.0.1:{FreePort()}/v1/");
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Reads a string from the app's AppResources in the assembly that holds HttpTaskHandler,
        /// so expected messages match the text the app shows.
        /// </summary>
        static string Text(string name) => new ResourceManager("GarreTra.Mobile.Resources.AppResources", typeof(HttpTaskHandler).Assembly).GetString(name);

        /// <summary>
        /// The native controls of the shown page's elements of type T.
        /// </summary>
        static EditText[] Controls<T>() where T : VisualElement
        {
            EditText[] controls = null;
            // Runs on the main thread; every renderer's native view is cast to EditText, so a
            // control of another type throws here.
            Phone.OnMain(() => controls = Platform.ShownPage.Descendants().OfType<T>().Select(e => (EditText)Platform.GetRenderer(e).View).ToArray());
            // Fails when the page has no such element, so Assert.All on the result can't pass with
            // nothing to check.
            Assert.NotEmpty(controls);
            return controls;
        }

        [Fact]
        public void LaunchShowsTheWelcomePageWhenLoggedOut()
        {
            _phone.Launch();

            Assert.True(_phone.WaitForScreen("PreLoginPage"));
            _phone.Run("tap Sign in to your account");
            Assert.True(_phone.WaitForScreen("LoginPage"));
            // Only the screen lines are compared, in order, so no other page was shown on the way.
            Assert.Equal(new[] { "screen: PreLoginPage", "screen: LoginPage" }, _phone.Log.Where(l => l.StartsWith("screen:")));
        }

        [Fact]
        public void LaunchShowsTheFeedWhenSettingsHoldAUserAndToken()
        {
            // A stored user ID and token before launch make the app start signed in.
            Settings.UserID = 7;
            Settings.AccessToken = "token-7";

            _phone.Launch();

            Assert.True(_phone.WaitForScreen("HomePage"));
        }

        [Fact]
        public void BorderlessFieldsLoseTheirBackgroundAndPaddingAndAPlainEntryKeepsItsOwn()
        {
            _phone.Launch();
            _phone.Run("tap Sign in to your account");
            Assert.True(_phone.WaitForScreen("LoginPage"));
            Assert.All(Controls<BorderlessEntry>(), c => Assert.Null(c.Background));

            _phone.Run("tap Signup");
            Assert.True(_phone.WaitForScreen("SignupStep1"));
            Assert.All(Controls<BorderlessPicker>().Concat(Controls<BorderlessDatePicker>()), c =>
            {
                Assert.Null(c.Background);
                Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { c.PaddingLeft, c.PaddingTop, c.PaddingRight, c.PaddingBottom });
            });

            // A plain Entry on a pushed page shows that only the borderless types lose the native
            // background.
            Phone.OnMain(() => Application.Current.MainPage.Navigation.PushAsync(new ContentPage { Content = new Entry() }));
            Assert.True(_phone.WaitForScreen("ContentPage"));
            Assert.NotNull(Controls<Entry>().Single().Background);
        }

        [Fact]
        public async Task ARefusedConnectionIsASocketErrorWithoutRetry()
        {
            var client = new RestClient(new AndroidHttpClient());
            var url = Environment.GetEnvironmentVariable("GARRETRA_API_URL") + "app/version";

            // Called directly, the refused connection throws SocketException; through
            // HttpTaskHandler.Process the same failure comes back in the tuple's second item as a
            // message with no retry action.
            await Assert.ThrowsAsync<SocketException>(() => client.SendAsync(HttpMethod.Get, url));
            var response = (await new HttpTaskHandler().Process(() => client.SendAsync(HttpMethod.Get, url))).Item2;

            Assert.Equal(Text("SocketException"), response.ErrorMessage);
            Assert.False(response.HasAction);
        }

        [Fact]
        public async Task ABrokenReplyIsAnIOErrorWithRetry()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var replies = Task.Run(async () =>
            {
                // Serves exactly two connections, one for each SendAsync below.
                for (var i = 0; i < 2; i++)
                {
                    using (var connection = await server.AcceptTcpClientAsync())
                    {
                        var stream = connection.GetStream();
                        // Reads up to 4096 bytes of the request, then answers with a line that
                        // isn't HTTP.
                        await stream.ReadAsync(new byte[4096]);
                        await stream.WriteAsync(Encoding.ASCII.GetBytes("NOT HTTP\r\n\r\n"));
                    }
                }
            });
            var client = new RestClient(new AndroidHttpClient());
            var url = $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/v1/app/version";

            // createClient: true makes each call get a new HttpClient instead of reusing the held
            // one.
            await Assert.ThrowsAsync<IOException>(() => client.SendAsync(HttpMethod.Get, url, createClient: true));
            var response = (await new HttpTaskHandler().Process(() => client.SendAsync(HttpMethod.Get, url, createClient: true))).Item2;
            // The replies task must finish before the listener stops.
            await replies;
            server.Stop();

            Assert.Equal(Text("IOException"), response.ErrorMessage);
            // Unlike a socket error, an IO error offers the retry action.
            Assert.True(response.HasAction);
        }
    }
}
