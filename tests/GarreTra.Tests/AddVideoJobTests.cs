/*
 * Drives the add-video flow on the device from challenge to posted video. Most tests make a fresh
 * 4 s clip with the ffmpeg command-line tool, stage it for the picker, and then check screens, log
 * lines and view-model state through the shared DeviceTest helpers. OpenTrimmer logs in, picks the
 * clip and waits for the trimmer's strip. TrimAndSubmit builds on it, so later steps start on
 * UploadVideo with a known range. Handle drags are given in strip pixels and turned into times
 * through Strip, and the posted result is read back from the server through Feed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FFImageLoading.Forms;
using FFMpegCore;
using GarreTra.Mobile.ViewModels.VideoManagement;
using MediaManager;
using Xamarin.Forms;
using Xunit;
using XPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace GarreTra.Tests
{
    /// <summary>
    /// Issue 10: adding a video on a real 4 s clip made with ffmpeg: choose a challenge, pick the clip, trim it,
    /// upload it with its thumbnail, locate it and post it.
    /// </summary>
    public class AddVideoJobTests : DeviceTest
    {
        // The phone's screen is 360 wide: the trimmer's strip is 360 - 2 * 12 (handles) - 40 (margins) px.
        const double Strip = 296;

        /// <summary>
        /// Reads the shown page's binding context inside AndroidDevice.Phone.OnMain and casts it
        /// with as, so a page bound to another type gives null rather than throwing.
        /// </summary>
        T ViewModel<T>() where T : class
        {
            T vm = null;
            AndroidDevice.Phone.OnMain(() => vm = XPlatform.ShownPage.BindingContext as T);
            return vm;
        }

        /// <summary>
        /// Tests take this count before an action and then wait for it to grow, so lines logged
        /// earlier can't satisfy the wait.
        /// </summary>
        int Count(string start) => Phone.Log.Count(l => l.StartsWith(start));

        static string Clip()
        {
            // A GUID in the name keeps repeated calls from writing over each other's clip.
            var path = Path.Combine(Path.GetTempPath(), $"clip-{Guid.NewGuid():N}.mp4");
            // Makes a 320x240, 25 fps test pattern with a sine audio track, both 4 s long;
            // -shortest ends the output at the shorter input. WaitForExit blocks until ffmpeg is
            // done, so the file is complete before it is staged.
            Process.Start("ffmpeg", $"-v error -f lavfi -i testsrc=duration=4:size=320x240:rate=25 -f lavfi -i sine=duration=4 -pix_fmt yuv420p -shortest \"{path}\"").WaitForExit();
            return path;
        }

        /// <summary>
        /// Logs in, picks a new clip on AddVideo and waits for the trimmer's thumbnail strip.
        /// </summary>
        string OpenTrimmer()
        {
            var clip = Clip();
            LogIn();
            Do("tap Add video");
            Assert.True(Feed.Shows(Phone, "button: Select video"));
            // The clip is staged before the tap; with nothing staged, the same tap leaves the
            // screen on AddVideo, as SelectVideo... checks.
            Do($"stage {clip}", "tap Select video");
            AssertScreen("VideoEdit");
            // The trimmer counts as ready once a CachedImage sits directly inside a StackLayout,
            // the thumbnail strip the handles are dragged over.
            Assert.True(Phone.WaitFor(() => XPlatform.ShownPage.Descendants().OfType<CachedImage>().Any(i => i.Parent is StackLayout)));
            return clip;
        }

        /// <summary>
        /// Trims 0.5 s to 2 s of the clip and waits for UploadVideo.
        /// </summary>
        void TrimAndSubmit()
        {
            OpenTrimmer();
            // Drags are in strip pixels over 4 s: 148 / 296 of 4000 ms puts the end at 2000 ms,
            // and 37 px puts the start at 500 ms.
            Do("drag > 148", "drag < 37", "tap Submit Video");
            AssertScreen("UploadVideo");
        }

        [Fact]
        public void AddVideoShowsTheOpenChallengeAndItsInstructionsAndAGuestIsAskedToLogIn()
        {
            Phone.Launch();
            Do("notify HOME", "tap Add video");
            AssertScreen("AddVideo");

            // The expected title and instructions come from the server's first active challenge,
            // so the test follows whatever data the server holds.
            var challenge = Feed.Api("Challenge/list?active=true")["data"][0];
            Assert.True(Feed.Shows(Phone, $"label: {challenge["title"]}"));
            Do("tap Tap here for the instructions");
            AssertScreen("InstructionDialog");
            // The instructions must match exactly, including the trailing <br/> tag.
            Assert.True(Feed.Shows(Phone, $"label: {challenge["instructions"]}<br/>"));
            Do("tap Close");
            AssertScreen("AddVideo");
            Do("tap Select video");
            // Alert lines join the title, message and buttons with " | ". A guest's tap must ask
            // for a login instead of opening the picker.
            Assert.Equal("alert: Not Logged In | You should log in to your GarreTra to upload video | Login Now | Cancel", AssertLog("alert:"));
            Do("answer Login Now");
            AssertScreen("LoginPage");
        }

        [Fact]
        public void SelectVideoOpensTheStagedClipInTheTrimmerAndDoesNothingWithNoneStaged()
        {
            LogIn();
            Do("tap Add video");
            Assert.True(Feed.Shows(Phone, "button: Select video"));

            // With no clip staged, the screen must stay on AddVideo one second later and no alert
            // may appear.
            Do("tap Select video", "wait 1");
            Assert.Equal("AddVideo", Phone.Screen);
            Assert.DoesNotContain(Phone.Log, l => l.StartsWith("alert:"));
            var clip = Clip();
            Do($"stage {clip}", "tap Select video");
            AssertScreen("VideoEdit");
            AssertLog($"player: playing {clip}");
            File.Delete(clip);
        }

        [Fact]
        public void DraggingTheHandlesSetsTheRangeTapPlaysInsideItAndSubmitTrimsItForUpload()
        {
            var clip = OpenTrimmer();
            // Milliseconds per strip pixel: the probed duration of about 4000 ms over 296 px gives
            // about 13.5 ms/px.
            var msPerPx = FFProbe.Analyse(clip).Duration.TotalMilliseconds / Strip;

            Do("drag > 148", "drag < 37");
            var edit = ViewModel<VideoEditViewModel>();
            // A 1 ms tolerance absorbs rounding: 37 × 13.5 ≈ 500 ms and 148 × 13.5 ≈ 2000 ms.
            Assert.Equal(37 * msPerPx, edit.Start.TotalMilliseconds, 1.0);
            Assert.Equal(148 * msPerPx, edit.End.TotalMilliseconds, 1.0);
            // Counts are taken before the tap, so the wait below sees only new play and pause
            // lines.
            var (playing, paused) = (Count("player: playing"), Count("player: paused"));
            Do($"tap {Path.GetFileNameWithoutExtension(clip)}");
            Assert.True(Phone.WaitFor(() => Count("player: playing") > playing && Count("player: paused") > paused, 5));
            // Playback must stop at End, or within half a second after it, rather than run on to
            // the clip's end.
            Assert.InRange(CrossMediaManager.Current.Position, edit.End, edit.End + TimeSpan.FromSeconds(0.5));

            Do("tap Submit Video");
            AssertScreen("UploadVideo");
            AssertLog("progress: Processing your Video 100%");
            // The trimmed clip's duration is End − Start, about 2000 − 500 = 1500 ms.
            Assert.Equal(edit.End - edit.Start, ViewModel<UploadVideoViewModel>().Duration);
        }

        [Fact]
        public void TheTrimmedClipAndThumbnailUploadAndPostWithTheChosenPlace()
        {
            TrimAndSubmit();
            var upload = ViewModel<UploadVideoViewModel>();
            // Post is tried only once it is enabled, the clip is fully sent (progress 1) and the
            // thumbnail is set.
            Assert.True(Phone.WaitFor(() => upload.PostEnabled && upload.VideoUploadProgress == 1 && upload.VideoThumbnail != null));

            Do("tap Post Video");
            // A first Post with no place must give the location error.
            Assert.Equal("alert: Error | Select Location to Post the Video | OK", AssertLog("alert:"));
            Do("answer OK", "tap Select Location");
            AssertScreen("SearchLocation");
            Do("type SearchBar Barc");
            Assert.True(Feed.Shows(Phone, "label: Barcelona, Spain"));
            Do("tap Barcelona, Spain");
            AssertScreen("UploadVideo");
            Assert.True(Feed.Shows(Phone, "label: Barcelona, Spain"));
            // A GUID caption lets Feed.Video find exactly this post among all the server's videos.
            var caption = $"Tapas {Guid.NewGuid():N}";
            Do($"type Write here... {caption}", "tap Post Video");
            AssertScreen("ProfilePage");

            var video = Feed.Video(caption);
            // The server must store the chosen place's name and coordinates with challenge id 1.
            Assert.Equal(("Barcelona, Spain", 41.385064, 2.173404, 1L), ((string)video["place"], (double)video["latitude"], (double)video["longitude"], (long)video["challengeId"]));
            // The stored clip must last 1.5 s, the 0.5 s to 2 s trim, within 0.1 s.
            Assert.Equal(1.5, FFProbe.Analyse(new Uri((string)video["video"])).Duration.TotalSeconds, 0.1);
            Assert.EndsWith(".png", (string)video["image"]);
        }

        [Fact]
        public void PostWaitsForTheClipAndCancelUploadGoesHome()
        {
            OpenTrimmer();
            // Only the end handle is moved. Going offline before Submit makes the upload fail with
            // the connection alert.
            Do("drag > 148", "offline", "tap Submit Video");
            AssertScreen("UploadVideo");
            AssertLog("alert: Error | Issues connecting to our Server, Please try again!");

            // After Cancel, Post is tapped while the clip is still not uploaded. It must raise no
            // second alert, even once the network is back, so exactly one alert line stays in the
            // log.
            Do("answer Cancel", "tap Post Video", "online", "wait 1");
            Assert.Single(Phone.Log, l => l.StartsWith("alert:"));
            Do("tap Cancel upload");
            AssertScreen("HomePage");
        }
    }
}
