/*
 * Runs the home feed and video-screen jobs on the device. Feed is the shared helper that queries
 * the test server directly and polls the screen listing. Each test either logs in or launches as a
 * guest, acts through commands, and checks both the screen log and the server's state read back
 * through Feed.Api, so votes, shares and reports are confirmed on both sides. The mandatory-update
 * test starts its own server from an edited seed and points the app at it before launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading;
using AndroidDevice;
using GarreTra.Mobile.ViewModels;
using GarreTra.Mobile.ViewModels.VideoManagement;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GarreTra.Tests
{
    /// <summary>
    /// Steps the feed and link jobs share: the server's own view of its state, and what the screen shows.
    /// </summary>
    internal static class Feed
    {
        /// <summary>
        /// Sends the same API key header name as the app, so calls from outside the app reach the
        /// server the same way.
        /// </summary>
        static readonly HttpClient _http = new HttpClient { DefaultRequestHeaders = { { "HOMEVIDEO-API-KEY", "YOUR_API_KEY" } } };

        /// <summary>
        /// The server stand-in's reply to an API call made outside the app.
        /// </summary>
        public static JsonNode Api(string path, object body = null) => JsonNode.Parse((body == null ? _http.GetAsync(TestServer.Url + path)
            : _http.PostAsync(TestServer.Url + path, JsonContent.Create(body))).Result.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// Fetches up to 1000 videos in one page and takes the first with the caption. First throws
        /// if none matches, which fails the test.
        /// </summary>
        public static JsonNode Video(string caption) => Api("Videos/list/0/1000")["data"].AsArray().First(v => (string)v["caption"] == caption);

        /// <summary>
        /// Waits until `show` lists the line (e.g. "label: Hi Guest").
        /// </summary>
        public static bool Shows(Phone phone, string line, double seconds = 10)
        {
            // Polls every 200 ms until the deadline, running show again each time because the
            // screen may not have caught up yet.
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(200))
            {
                var before = phone.Log.Count;
                phone.Run("show");
                // Only lines from this show count, and each is trimmed before the exact compare.
                if (phone.Log.Skip(before).Any(l => l.Trim() == line))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Issue 8: the home feed, push registration, version check, and watching, voting, sharing and reporting videos.
    /// </summary>
    public class FeedJobTests : DeviceTest
    {
        /// <summary>
        /// Two seeded captions; one swipe up from First reaches Second, as the playback test
        /// checks.
        /// </summary>
        const string First = "Chin chin crunch test", Second = "Egusi soup for the family";

        void AssertShows(string line) => Assert.True(Feed.Shows(Phone, line), $"'{line}' not shown on {Phone.Screen}");

        int Count(string start) => Phone.Log.Count(l => l.StartsWith(start));

        static int Cards()
        {
            var count = 0;
            // Counts the items of the first CollectionView on the shown page; a null ItemsSource
            // counts as 0.
            Phone.OnMain(() => count = Platform.ShownPage.Descendants().OfType<CollectionView>().First().ItemsSource?.Cast<object>().Count() ?? 0);
            return count;
        }

        void OpenVideo(string caption)
        {
            AssertShows($"label: {caption}");
            Do($"tap {caption}");
            AssertScreen("VideoView");
            AssertShows($"label: {caption}");
        }

        [Fact]
        public void TheFeedPagesUpToTheTotalCountAndPullToRefreshReloads()
        {
            LogIn();
            // Asks for a single item just to read totalCount.
            var total = (int)Feed.Api("Videos/list/0/1")["totalCount"];
            // A page holds 20 videos.
            Assert.True(Phone.WaitFor(() => Cards() == 20));
            // A swipe while offline must not break paging; the later swipes still load every page.
            Do("offline", "swipe up", "wait 1", "online");
            // total / 20 + 1 swipes cover every page. Example: 45 videos gives 3 swipes, more than
            // the 2 needed to go from 20 cards to 45.
            for (var i = 0; i < total / 20 + 1; i++)
            {
                Do("swipe up", "wait 1");
            }
            Assert.True(Phone.WaitFor(() => Cards() == total));

            Do("swipe down");
            Assert.True(Phone.WaitFor(() => Cards() == 20));

            // A pull to refresh while the next page is loading shows the first page alone.
            HomePageViewModel feed = null;
            // Starting a page load and then a refresh in the same main-thread call forces them to
            // overlap. The end state must be exactly one page, with neither flag left set.
            Phone.OnMain(() =>
            {
                feed = (HomePageViewModel)Platform.ShownPage.BindingContext;
                _ = feed.LoadMoreVideos.ExecuteAsync();
                feed.RefreshPage();
            });
            Assert.True(Phone.WaitFor(() => !feed.IsBusy && !feed.IsRefreshing && Cards() == 20),
                $"busy {feed.IsBusy}, refreshing {feed.IsRefreshing}, {Cards()} cards after:\n{string.Join("\n", Phone.Log.TakeLast(20))}");
        }

        [Fact]
        public void PushRegistrationKeepsTheServersEndpointArn()
        {
            LogIn();
            string arn = null;
            // The push registration made after login leaves its ARN in secure storage.
            Assert.True(Phone.WaitFor(() => (arn = SecureStorage.GetAsync("EndPointArn").Result) != null));

            var again = Feed.Api("Notification/Register", new { Platform = "Android", Token = Plugin.PushNotification.CrossPushNotification.Current.Token });
            // Registering the same token again from outside must return the same ARN the app
            // stored.
            Assert.Equal(arn, (string)again["data"]["endpointArn"]);
        }

        [Fact]
        public void AMandatoryUpdateOffersOnlyUpdateWhichOpensTheStore()
        {
            // The server's build folder, found by swapping the test project's part of the path for
            // the server's.
            var folder = AppContext.BaseDirectory.Replace(Path.Combine("tests", "GarreTra.Tests"), Path.Combine("stubs", "GarreTraServer")).Replace("GarreTra.Tests", "GarreTraServer");
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "seed.json")));
            // Every seeded version becomes version 2 and mandatory, so the app must see a required
            // update.
            foreach (var version in seed["versions"].AsArray())
            {
                version["versionNumber"] = "2";
                version["mandatory"] = true;
            }
            // The edited seed goes in this phone's own data folder.
            var seedFile = Path.Combine(DeviceState.DataFolder, "seed.json");
            File.WriteAllText(seedFile, seed.ToJsonString());
            // Port 0 lets the OS pick a free port. The URL is read from the server's "Now
            // listening on" line.
            using var server = Process.Start(new ProcessStartInfo("dotnet", $"GarreTraServer.dll --urls http://127.0.0.1:0 --Seed \"{seedFile}\"")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true
            });
            try
            {
                string line;
                while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on: "))
                {
                }
                // Replaces the URL set by the constructor and must come before Launch.
                Environment.SetEnvironmentVariable("GARRETRA_API_URL", line.Substring(line.IndexOf("http")).Trim() + "/v1/");
                Phone.Launch();
                Do("notify HOME");

                // A mandatory update offers only the Update button.
                Assert.Equal("alert: Update available | New Update Available! | Update", AssertLog("alert:"));
                Do("answer Update");
                AssertLog("url: https://play.google.com/store/apps/details?id=com.garretra.app");
            }
            finally
            {
                // Killed in finally so a failed assertion does not leave the server running.
                // Kill(true) also ends its child processes.
                server.Kill(true);
            }
        }

        [Fact]
        public void AVideoPlaysWithItsClockSwipesToTheNextAndReplays()
        {
            LogIn();
            OpenVideo(First);
            AssertLog("player: playing");
            AssertShows("label: 00:03");
            var model = (VideoViewModel)Platform.ShownPage.BindingContext;
            // Progress must be moving: it must first rise above 0 and then change within 2 s.
            Assert.True(Phone.WaitFor(() => model.VideoProgress > 0));
            var progress = model.VideoProgress;
            Assert.True(Phone.WaitFor(() => model.VideoProgress != progress, 2));

            Do("swipe up");
            AssertShows($"label: {Second}");
            // The swipe must start a second play; replay then makes the third.
            Assert.True(Phone.WaitFor(() => Count("player: playing") == 2));
            Do("tap replay_white");
            Assert.True(Phone.WaitFor(() => Count("player: playing") == 3));
            Do("wait 1");
            Assert.True(Phone.WaitFor(() => model.VideoProgress > 0, 2));
        }

        [Fact]
        public void ASignedInVoteTogglesOnTheServer()
        {
            LogIn();
            // The starting count comes from the server, so the test holds whatever the count was
            // before.
            var votes = (int)Feed.Video(First)["votes"];
            OpenVideo(First);
            Do("tap heart_grey");
            AssertShows("image: heart_red");
            AssertShows($"label: {votes + 1}");
            // The server must show +1, and a second tap must bring it back to the starting count.
            Assert.True(Phone.WaitFor(() => (int)Feed.Video(First)["votes"] == votes + 1));

            Do("tap heart_red");
            AssertShows("image: heart_grey");
            Assert.True(Phone.WaitFor(() => (int)Feed.Video(First)["votes"] == votes));
        }

        [Fact]
        public void AGuestVoteAsksToLogIn()
        {
            Phone.Launch();
            Do("notify HOME");
            OpenVideo(First);
            Do("tap heart_grey");

            Assert.Equal("alert: Not Logged In | You should log in to your GarreTra account to vote! | Login Now | Cancel", AssertLog("alert:"));
            Do("answer Login Now");
            AssertScreen("LoginPage");
        }

        [Fact]
        public void TheUploaderOfAVideoOpensNothingAndAnAdOpensItsUrl()
        {
            LogIn();
            OpenVideo(Second);
            // Tapping the uploader sam must open nothing; the swipe then reaches the ad, and no
            // url line may appear until the ad is tapped.
            Do("tap sam", "swipe up");
            AssertShows("label: Sponsored: win a camera kit");
            Assert.DoesNotContain(Phone.Log, l => l.StartsWith("url:"));

            Do("tap garretra");
            AssertLog("url: https://sponsor.example/spring-offer");
        }

        [Fact]
        public void ShareSendsTheLinkAndSaveSharesTheDownloadedFile()
        {
            LogIn();
            var video = Feed.Video(First);
            OpenVideo(First);
            Do("tap share", "tap Share");
            // The expected text embeds the video's tinyUrl as the server stores it.
            var text = $"Checkout this video at GarreTra, https://app.clipportal.example/v/{video["tinyUrl"]}";
            // A link share logs an empty first field before the text.
            Assert.Equal($"share:  | {text}", AssertLog("share:"));

            Do("tap share", "tap Save");
            AssertLog("progress: Saving Video 100%");
            // The saved file's path is the second field of the share line, and its bytes must
            // equal the server's video.
            var file = AssertLog($"share: {text} | ").Split(" | ")[1];
            Assert.Equal(new HttpClient().GetByteArrayAsync((string)video["video"]).Result, File.ReadAllBytes(file));
        }

        [Fact]
        public void AReportNeedsInfoForTheLastReasonThenHidesTheUploader()
        {
            // A fresh user makes the report, which keeps the demo account used by the other tests
            // free of it.
            var name = "rep" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Feed.Api("user/signup", new { Username = name, Password = "pass1234", Name = name, CountryId = 1 });
            LogIn(name, "pass1234");
            OpenVideo(First);
            Do("tap share", "tap Report Video");
            AssertScreen("ReportDialog");
            AssertShows("label: Other");

            // The sequence checks three cases: no reason is refused, Other needs extra info, and
            // Spam goes through.
            Do("tap Submit");
            AssertLog("alert: Error | Required field | OK");
            Do("answer OK", "tap Other", "tap Submit");
            AssertLog("alert: Error | Please enter the additional info | OK");
            Do("answer OK", "tap Spam", "tap Submit");
            AssertLog("alert: Successful");
            Do("answer OK");
            AssertScreen("VideoView");
            const string hidden = "label: This video is hidden since you've reported a video posted by this user!";
            // After the report, the notice shows on this video and again on Second after a swipe.
            AssertShows(hidden);
            Do("swipe up");
            AssertShows($"label: {Second}");
            AssertShows(hidden);
        }
    }
}
