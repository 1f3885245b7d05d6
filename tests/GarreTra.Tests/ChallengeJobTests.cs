/*
 * Checks the challenges screen, opened from the home page's crown, against the server's own data.
 * Each tab's labels, as listed by show after the Jury Panel tab label, must equal labels built
 * from the same records the server returns. Server fetches a list through Feed.Api and
 * deserialises its data array into the app's models. OpenChallenges logs in first, so every test
 * starts on ChallengeTab.
 */
using System.Collections.Generic;
using System.Linq;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.ViewModels.Challenges;
using Newtonsoft.Json;
using Xunit;
using XPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace GarreTra.Tests
{
    /// <summary>
    /// Issue 9: the challenges screen from HomePage's crown, its Ongoing, Winners and Jury tabs against the
    /// server's data, and the way back.
    /// </summary>
    public class ChallengeJobTests : DeviceTest
    {
        static List<T> Server<T>(string path) => JsonConvert.DeserializeObject<List<T>>(Feed.Api(path)["data"].ToJsonString());

        /// <summary>
        /// Waits until the open tab lists the lines under the tab bar.
        /// </summary>
        void AssertTab(IEnumerable<string> expected)
        {
            string[] lines = null;
            Phone.WaitFor(() =>
            {
                // Only lines from this show count. Everything up to and including the Jury Panel
                // tab label is dropped, which leaves the open tab's content.
                var seen = Phone.Log.Count;
                Phone.Run("show");
                lines = Phone.Log.Skip(seen).Select(l => l.Trim()).SkipWhile(l => l != "label: Jury Panel").Skip(1).ToArray();
                return lines.SequenceEqual(expected);
            });
            // Asserting after the wait reports the last lines seen if they never matched.
            Assert.Equal(expected, lines);
        }

        ChallengesTabViewModel Challenges()
        {
            ChallengesTabViewModel vm = null;
            AndroidDevice.Phone.OnMain(() => vm = XPlatform.ShownPage.BindingContext as ChallengesTabViewModel);
            return vm;
        }

        /// <summary>
        /// Nulls and blank values give no line, and numbers go through ToString. Example: ("Win",
        /// null, 3) gives "label: Win" and "label: 3".
        /// </summary>
        static IEnumerable<string> Labels(params object[] texts) => texts.Select(t => t?.ToString()).Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => "label: " + t);

        void OpenChallenges()
        {
            LogIn();
            Do("tap crown");
            AssertScreen("ChallengeTab");
        }

        [Fact]
        public void OngoingShowsTheActiveChallengesOnArrivalAndPullToRefreshReloadsThem()
        {
            OpenChallenges();

            var expected = Server<ChallengeModel>("Challenge/list?active=true").SelectMany(c => Labels(c.Instructions, c.Title, c.Timeline, c.RemainingDays));
            AssertTab(expected);
            var shown = Challenges().OngoingViewModel.ChallengeList;
            Do("swipe down");
            // A refresh must replace the list object, not only reload into the same one, before
            // the labels are checked again.
            Assert.True(Phone.WaitFor(() => Challenges().OngoingViewModel.ChallengeList is { } list && list != shown));
            AssertTab(expected);
        }

        [Fact]
        public void WinnersShowTheLeaderboardByChallengeAndATapPlaysTheWinner()
        {
            OpenChallenges();
            Do("tap Winners");

            var board = Server<LeaderboardModel>("Challenge/leaderboard/0/0");
            // Winners are grouped by challenge: a header of the first winner's challenge title and
            // timeline, then each winner's fields in server order.
            AssertTab(board.GroupBy(w => w.ChallengeId).SelectMany(g => Labels(g.First().ChallengeTitle, g.First().Timeline)
                .Concat(g.SelectMany(w => Labels(w.Username, w.Place, w.Position, w.Caption, w.Votes)))));
            Do($"tap {board[0].Caption}");
            AssertScreen("VideoView");
            AssertLog($"player: playing {board[0].Video}");
        }

        [Fact]
        public void JuryShowsTheVisibleMembersAndHomeGoesBack()
        {
            OpenChallenges();
            Do("tap Jury Panel");

            var jury = Server<JuryModel>("Jury/list");
            AssertTab(jury.SelectMany(j => Labels(j.Description, j.Name, j.SocialHandle)));
            // Pictures produce no label, so they are compared on the view model.
            Assert.Equal(jury.Select(j => j.Picture), Challenges().JuryViewModel.JuryList.Select(j => j.Picture));
            Do("tap Home");
            AssertScreen("HomePage");
        }
    }
}
