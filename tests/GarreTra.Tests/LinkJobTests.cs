/*
 * Drives the app on the phone to check that a shared video link and each kind of opened push
 * notification land on the expected screen, including what happens when a link names no video or
 * the phone is offline. Link asks Feed for the short code of the captioned video, so both tests
 * open that same clip. Checks that follow a step in the middle of a test read only the log lines
 * written after a saved count, so earlier lines can't satisfy them.
 */
using System.Linq;
using AndroidDevice;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GarreTra.Tests
{
    /// <summary>
    /// Issue 12: shared video links and opened push notifications reach their pages.
    /// </summary>
    public class LinkJobTests : DeviceTest
    {
        const string Caption = "Paella for six";

        /// <summary>
        /// Evaluated on every access, so each use asks Feed again for the video's short code.
        /// </summary>
        static string Link => $"https://app.clipportal.example/v/{Feed.Video(Caption)["tinyUrl"]}";

        /// <summary>
        /// The failure message names the screen that was showing, so a wrong page is visible in the
        /// test output.
        /// </summary>
        void AssertShows(string line) => Assert.True(Feed.Shows(Phone, line), $"'{line}' not shown on {Phone.Screen}");

        [Fact]
        public void ASharedLinkOpensItsVideoOverTheFeedAndAnUnknownLinkReturnsToTheFeed()
        {
            Phone.Launch();
            AssertScreen("PreLoginPage");
            Do($"open {Link}");
            AssertScreen("VideoView");
            AssertShows($"label: {Caption}");
            AssertLog("player: playing");
            Do("back");
            AssertScreen("HomePage");

            var before = Phone.Log.Count;
            Do("open https://app.clipportal.example/v/nothing");
            // The wait needs both the feed on screen and a VideoView line since the saved count,
            // so the unknown link must have opened the video page before falling back; on failure
            // the message lists those new log lines.
            Assert.True(Phone.WaitFor(() => Phone.Screen == "HomePage" && Phone.Log.Skip(before).Contains("screen: VideoView")), string.Join("\n", Phone.Log.Skip(before)));
            var pages = 0;
            // The navigation stack is read on the main thread; a count of one means the video page
            // was removed rather than left under the feed.
            Phone.OnMain(() => pages = Platform.ShownPage.Navigation.NavigationStack.Count);
            Assert.Equal(1, pages);

            before = Phone.Log.Count;
            // With no network the link can't load; the test passes once the feed is showing and
            // the loading indicator has been reported hidden.
            Do("offline", $"open {Link}");
            Assert.True(Phone.WaitFor(() => Phone.Screen == "HomePage" && Phone.Log.Skip(before).Contains("loading: hidden")), string.Join("\n", Phone.Log.Skip(before)));
        }

        [Fact]
        public void OpenedNotificationsGoToThePageOfTheirAction()
        {
            // Notifications are opened by a signed-in user.
            LogIn();
            Do($"notify VIDEO link={Link}");
            AssertScreen("VideoView");
            AssertShows($"label: {Caption}");

            Do("notify WINNERS");
            AssertScreen("ChallengeTab");
            AssertShows("label: Dance at Home");
            Do("notify PROFILE");
            AssertScreen("ProfilePage");
            Do("notify HOME");
            AssertScreen("HomePage");
            // An approval notification leads to the profile page, like PROFILE.
            Do("notify APPROVAL");
            AssertScreen("ProfilePage");
        }
    }
}
