/*
 * Tests the trim control and its ffmpeg core in-process. When no platform has been started, the
 * static constructor installs TestPlatform so Xamarin.Forms can run. LoadedControl lays a control
 * out at 400 x 300 and waits until its thumbnail strip fills. Pan then sends a start, one move and
 * a completion to one of the control's pan recognizers. Expected times are pixels times msPerPx,
 * which is the clip's duration over the 336 px strip. The 4 s clip is made once by ffmpeg and read
 * with FFProbe. Dispose attaches and detaches every control that was made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FFMpegCore;
using MediaManager;
using MediaManager.Player;
using Norberex.VideoTrimmer;
using Norberex.VideoTrimmer.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GarreTra.Tests
{
    /// <summary>
    /// The trim control (002): dragging its handles sets the trim range it reports, and its core reads and
    /// trims a real 4 s clip through ffmpeg. Not run beside other tests: the control writes to the console,
    /// which device tests read.
    /// </summary>
    [CollectionDefinition(nameof(TrimControlTests), DisableParallelization = true)]
    [Collection(nameof(TrimControlTests))]
    public class TrimControlTests : IDisposable
    {
        /// <summary>
        /// Positions in the depth-first list of the control's pan recognizers that Pan indexes
        /// into.
        /// </summary>
        const int LeftHandle = 0, Selection = 1, RightHandle = 2;
        // A 400 wide control leaves 400 - 2 * 12 (handles) - 40 (margins) = 336 px of strip.
        const double Strip = 336;

        /// <summary>
        /// The clip is generated on first use and then shared by every test in the process.
        /// </summary>
        static readonly Lazy<string> _clip = new Lazy<string>(MakeClip);
        /// <summary>
        /// Every control made by this test, so Dispose can detach each one.
        /// </summary>
        readonly List<TrimControl> _controls = new List<TrimControl>();

        static TrimControlTests()
        {
            try
            {
                // Reading PlatformServices throws InvalidOperationException when no platform was
                // set up; only then is the proxy installed.
                _ = Device.PlatformServices;
            }
            catch (InvalidOperationException)
            {
                Device.PlatformServices = DispatchProxy.Create<Xamarin.Forms.Internals.IPlatformServices, TestPlatform>();
            }
        }

        // ---- the control: handles and the range it reports ----

        [Fact]
        public async Task RightHandleSetsEndAndRaisesTrimPositionChanged()
        {
            // For the 4 s clip, msPerPx is 4000 / 336 ≈ 11.9.
            var (control, msPerPx) = await LoadedControl();
            TrimPositionChangedEventArgs raised = null;
            control.TrimPositionChanged += (s, e) => raised = e;

            // 168 px is half the strip, so End ≈ 168 × 11.9 ≈ 2000 ms while Start stays at zero.
            Pan(control, RightHandle, 168);

            Assert.Equal(TimeSpan.Zero, control.Start);
            Assert.Equal(168 * msPerPx, control.End.TotalMilliseconds, 1.0);
            Assert.Equal((control.Start, control.End), (raised.Start, raised.End));
        }

        [Fact]
        public async Task DraggingTheSelectionMovesStartAndEnd()
        {
            var (control, msPerPx) = await LoadedControl();

            Pan(control, RightHandle, 100);
            // Moving the selection by 84 px shifts both edges: Start 0 → 84 px and End 100 → 184
            // px.
            Pan(control, Selection, 84);

            Assert.Equal(84 * msPerPx, control.Start.TotalMilliseconds, 1.0);
            Assert.Equal(184 * msPerPx, control.End.TotalMilliseconds, 1.0);
        }

        [Fact]
        public async Task LeftHandleMovesStartAndKeepsEnd()
        {
            var (control, msPerPx) = await LoadedControl();
            Pan(control, RightHandle, 100);
            Pan(control, Selection, 84);

            // Dragging the left handle back 42 px takes Start from 84 to 42 px while End stays at
            // 184 px.
            Pan(control, LeftHandle, -42);

            Assert.Equal(42 * msPerPx, control.Start.TotalMilliseconds, 1.0);
            Assert.Equal(184 * msPerPx, control.End.TotalMilliseconds, 1.0);
        }

        [Fact]
        public async Task WidthOverMaxVideoDurationIsIgnored()
        {
            // With a 2 s limit, the first 100 px (≈ 1190 ms) fits.
            var (control, msPerPx) = await LoadedControl(TimeSpan.FromSeconds(2));
            Pan(control, RightHandle, 100);

            // A second 100 px would make the range 200 px ≈ 2381 ms, over 2 s, so End stays at 100
            // px.
            Pan(control, RightHandle, 100);

            Assert.Equal(100 * msPerPx, control.End.TotalMilliseconds, 1.0);
        }

        [Fact]
        public async Task TrimRangeReachesTheBoundViewModel()
        {
            var (control, _) = await LoadedControl();
            var viewModel = new Range();
            control.BindingContext = viewModel;
            control.SetBinding(TrimControl.StartProperty, nameof(Range.Start));
            // The values reach the plain Range object through these two bindings.
            control.SetBinding(TrimControl.EndProperty, nameof(Range.End));

            Pan(control, RightHandle, 100);
            Pan(control, Selection, 50);

            Assert.Equal((control.Start, control.End), (viewModel.Start, viewModel.End));
            // Guards against both values being zero and still matching.
            Assert.NotEqual(viewModel.Start, viewModel.End);
        }

        [Fact]
        public async Task ResizingResetsTheReportedRange()
        {
            var (control, _) = await LoadedControl();
            Pan(control, RightHandle, 100);
            TrimPositionChangedEventArgs raised = null;
            control.TrimPositionChanged += (s, e) => raised = e;

            // A new size resets the range to zero and raises TrimPositionChanged.
            control.Layout(new Rectangle(0, 0, 300, 300));

            Assert.Equal((TimeSpan.Zero, TimeSpan.Zero), (control.Start, control.End));
            Assert.Equal(TimeSpan.Zero, raised.End);
        }

        [Fact]
        public async Task HandlesWorkAgainWhenTheControlIsAttachedAgain()
        {
            var (control, msPerPx) = await LoadedControl();
            // An attach, detach, attach cycle must leave the handles working.
            Attach(control);
            Detach(control);
            Attach(control);

            Pan(control, RightHandle, 100);

            Assert.Equal(100 * msPerPx, control.End.TotalMilliseconds, 1.0);
            Detach(control);
        }

        [Fact]
        public async Task ControlAttachedWhileInvisibleStopsThePlayerWhenDetached()
        {
            var (control, _) = await LoadedControl();
            control.IsVisible = false;
            // The shared player is started while the control is hidden; detaching that control
            // must stop it.
            await CrossMediaManager.Current.Play();

            Attach(control);
            Detach(control);

            Assert.Equal(MediaPlayerState.Stopped, CrossMediaManager.Current.State);
        }

        [Fact]
        public async Task StripWithNoHeightGetsNoFrames()
        {
            // Without SlideHeightRequest the strip has no height.
            var control = new TrimControl { Source = _clip.Value };
            _controls.Add(control);

            control.Layout(new Rectangle(0, 0, 400, 300));
            // A fixed wait gives frames time to appear if any were going to.
            await Task.Delay(3000);

            Assert.Empty(Descendants(control).OfType<StackLayout>().Single().Children);
        }

        // ---- the core: metadata and trimming through ffmpeg ----

        [Fact]
        public async Task GetVideoMetaDataReadsSizeAndDuration()
        {
            // The clip was generated at 320 x 240 and 4 s long.
            var metaData = await CrossVideoHelpers.Current.GetVideoMetaData(_clip.Value);

            Assert.Equal((320, 240), (metaData.VideoWidth, metaData.VideoHeight));
            Assert.Equal(4, metaData.Duration.TotalSeconds, 0.1);
        }

        [Fact]
        public async Task TrimWritesTheRangeScaledAndReportsProgressUpToOne()
        {
            var destination = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
            var progress = new Reports();

            // The 1 s to 3 s range gives a 2 s output, scaled to 160 x 120 at 15 fps.
            await CrossVideoHelpers.Current.Trim(_clip.Value, destination, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3),
                CancellationToken.None, progress, Video(160, 120), new AudioCompressOptions { Channels = 2, BitRate = 65536 });

            var analysis = await FFProbe.AnalyseAsync(destination);
            Assert.Equal(2, analysis.Duration.TotalSeconds, 0.1);
            Assert.Equal((160, 120, 15d), (analysis.PrimaryVideoStream.Width, analysis.PrimaryVideoStream.Height, analysis.PrimaryVideoStream.AverageFrameRate));
            Assert.Equal(2, analysis.PrimaryAudioStream.Channels);
            // The final progress report is 1, and no report falls outside 0 to 1.
            Assert.Equal(1f, progress.Last());
            Assert.All(progress, p => Assert.InRange(p, 0f, 1f));
            File.Delete(destination);
        }

        [Fact]
        public async Task CancelledTrimThrowsTaskCanceledAndLeavesNoFile()
        {
            var destination = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
            var cancel = new CancellationTokenSource();
            // The token is cancelled before the trim starts.
            cancel.Cancel();

            await Assert.ThrowsAsync<TaskCanceledException>(() => CrossVideoHelpers.Current.Trim(_clip.Value, destination,
                TimeSpan.Zero, TimeSpan.FromSeconds(4), cancel.Token, null, Video(160, 120), new AudioCompressOptions { Channels = 2, BitRate = 65536 }));

            Assert.False(File.Exists(destination));
        }

        // ---- helpers ----

        /// <summary>
        /// A 400 x 300 control showing the clip, once its thumbnail strip (which needs the metadata) fills.
        /// </summary>
        /// <summary>
        /// Takes the test's controls off the shared player as the platform does when they leave the screen:
        /// their renderer is set, then cleared.
        /// </summary>
        public void Dispose()
        {
            // Setting and then clearing the renderer on each control made by this test.
            foreach (var control in _controls)
            {
                Attach(control);
                Detach(control);
            }
        }

        /// <summary>
        /// Any non-null renderer value will do; an EntryRenderer with no context is used.
        /// </summary>
        static void Attach(TrimControl control) => control.SetValue(Platform.RendererProperty, new EntryRenderer(null));

        static void Detach(TrimControl control) => control.ClearValue(Platform.RendererProperty);

        /// <summary>
        /// SlideHeightRequest gives the strip a height, which it needs to get frames. The strip is
        /// polled up to 600 × 50 ms = 30 s; the result pairs the control with the clip's duration
        /// over Strip.
        /// </summary>
        async Task<(TrimControl control, double msPerPx)> LoadedControl(TimeSpan? maxVideoDuration = null)
        {
            var control = new TrimControl { SlideHeightRequest = 40, MaxVideoDuration = maxVideoDuration, Source = _clip.Value };
            _controls.Add(control);
            control.Layout(new Rectangle(0, 0, 400, 300));
            // The control holds a single StackLayout, which is the thumbnail strip.
            var strip = Descendants(control).OfType<StackLayout>().Single();

            for (var i = 0; i < 600 && strip.Children.Count == 0; i++)
            {
                await Task.Delay(50);
            }

            Assert.NotEmpty(strip.Children);
            var metaData = await CrossVideoHelpers.Current.GetVideoMetaData(_clip.Value);
            // For the 4 s clip this is 4000 / 336 ≈ 11.9 ms per pixel.
            return (control, metaData.Duration.TotalMilliseconds / Strip);
        }

        static void Pan(TrimControl control, int which, double totalX)
        {
            // Recognizers are taken in the pre-order of Descendants, and which picks by that
            // position.
            var pan = Descendants(control).SelectMany(v => v.GestureRecognizers.OfType<PanGestureRecognizer>()).ElementAt(which);
            pan.SendPanStarted(control, 1);
            // A single update carries the whole horizontal distance, with 1 as the gesture ID
            // throughout.
            pan.SendPan(control, totalX, 0, 1);
            pan.SendPanCompleted(control, 1);
        }

        static IEnumerable<View> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.OfType<View>().SelectMany(v => Descendants(v).Prepend(v));

        /// <summary>
        /// Bit rate is 0.07 bits per pixel per frame at 1.5 times the frame rate; for 160 x 120
        /// that is 19200 × 15 × 1.5 × 0.07 = 30240.
        /// </summary>
        static VideoCompressionOptions Video(int width, int height) => new VideoCompressionOptions
        {
            Resolution = new Resolution(width, height),
            FrameRate = 15,
            KeyFrameInterval = 1.5f,
            BitRate = width * height * 15 * 1.5f * 0.07f,
        };

        static string MakeClip()
        {
            var path = Path.Combine(Path.GetTempPath(), $"trim-{Guid.NewGuid():N}.mp4");
            // Needs ffmpeg on the PATH; it combines 4 s of a 320 x 240, 25 fps test pattern with 4
            // s of sine audio into an MP4.
            var ffmpeg = Process.Start("ffmpeg", $"-v error -f lavfi -i testsrc=duration=4:size=320x240:rate=25 -f lavfi -i sine=duration=4 -pix_fmt yuv420p -shortest \"{path}\"");
            ffmpeg.WaitForExit();
            return path;
        }

        public class Range
        {
            public TimeSpan Start { get; set; }
            public TimeSpan End { get; set; }
        }

        /// <summary>
        /// Report locks the list, so reports arriving from several threads don't corrupt it.
        /// </summary>
        sealed class Reports : List<float>, IProgress<float>
        {
            public void Report(float value)
            {
                lock (this)
                {
                    Add(value);
                }
            }
        }

        /// <summary>
        /// Test scaffolding, used only when no platform was started: Xamarin.Forms' platform services as an
        /// Android with the calling thread as its main thread; every other member gives its type's default.
        /// </summary>
        public class TestPlatform : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case "BeginInvokeOnMainThread":
                        ((Action)args[0])();
                        return null;
                    case "get_RuntimePlatform":
                        return Device.Android;
                    case "GetAssemblies":
                        return AppDomain.CurrentDomain.GetAssemblies();
                    default:
                        // A value type gets its default from Activator; void, reference types and
                        // every other member get null.
                        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
                }
            }
        }
    }
}
