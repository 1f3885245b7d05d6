/*
 * Plays a video through the shared MediaManager player and lays over it a strip of frame
 * thumbnails with two draggable handles that pick a time range to trim. Each handle position is a
 * pixel offset along the strip, and _divisionFactor (milliseconds per pixel, the video duration
 * over the strip width) turns those offsets into Start and End, which leave through bindable
 * properties and the TrimPositionChanged event. Layout runs through bound Rectangle properties:
 * pan handlers and size changes write new rectangles and the views follow through bindings.
 * Metadata must be loaded and a size allocated before the times and thumbnails mean anything, and
 * the player's position events move the seek bar and pause playback at End.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CSharpForMarkup;
using MediaManager;
using MediaManager.Forms;
using MediaManager.Playback;
using MediaManager.Player;
using MediaManager.Video;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Norberex.VideoTrimmer.Forms
{
    [DesignTimeVisible(true)]
    public class TrimControl : ContentView
    {
        /// <summary>
        /// Usable strip width in pixels: the allocated width less both handle widths and the
        /// 20-pixel margins on each side of the strip; _divisionFactor and every pan limit derive
        /// from it.
        /// </summary>
        double _maxValue;
        /// <summary>
        /// Left edge of the selection in pixels from the start of the strip; Start is this times
        /// _divisionFactor.
        /// </summary>
        double _slideValue = 0;
        /// <summary>
        /// Width of each handle in pixels; the thumbnail strip is inset by this much on both sides
        /// and every inner rectangle is offset by it.
        /// </summary>
        double _sliderThickness = 12;
        /// <summary>
        /// Width of the selection between the handles in pixels, kept by the pan handlers between 0
        /// and the room left on the strip.
        /// </summary>
        double _videoWidth = 0;
        /// <summary>
        /// Video length in milliseconds, taken from the loaded metadata; stays 0 until metadata
        /// arrives.
        /// </summary>
        double _totalVideoDuration;
        /// <summary>
        /// MaxVideoDuration in milliseconds, cached by SetupCalculationProperties for the pan
        /// handlers.
        /// </summary>
        double _maxVideoDuration;
        /// <summary>
        /// Last allocated size, so OnSizeAllocated reacts only when the size really changes.
        /// </summary>
        double _width, _height;

        /// <summary>
        /// Milliseconds of video per strip pixel, _totalVideoDuration over _maxValue; a 60000 ms
        /// video on a 360-pixel strip gives about 166.7.
        /// </summary>
        double _divisionFactor;
        /// <summary>
        /// Longest allowed selection in pixels, MaxVideoDuration converted through _divisionFactor;
        /// 10000 ms at 166.7 ms per pixel is 60 pixels.
        /// </summary>
        double _maxVideoWidth;

        /// <summary>
        /// Backing stores for the public rectangle properties below, which the child views bind
        /// their AbsoluteLayout bounds to.
        /// </summary>
        Rectangle _videoBackgroundRectangle { get; set; }
        Rectangle _thumbnailsRectangle { get; set; }
        Rectangle _leftSliderRectangle { get; set; }
        Rectangle _videoControlRectangle { get; set; }
        Rectangle _rightSliderRectangle { get; set; }
        Rectangle _videoSeekBarRectangle { get; set; }
        Rectangle _videoSliderRectangle { get; set; }

        /// <summary>
        /// Each rectangle setter raises PropertyChanged so the views bound with source: this move
        /// or resize; since Rectangle is a struct, callers replace the whole value to change any
        /// part of it.
        /// </summary>
        public Rectangle VideoBackGroundRectangle
        {
            get => _videoBackgroundRectangle;
            set
            {
                _videoBackgroundRectangle = value;
                OnPropertyChanged();
            }
        }

        public Rectangle ThumbnailsRectangle
        {
            get => _thumbnailsRectangle;
            set
            {
                _thumbnailsRectangle = value;
                OnPropertyChanged();
            }
        }

        public Rectangle LeftSliderRectangle
        {
            get => _leftSliderRectangle;
            set
            {
                _leftSliderRectangle = value;
                OnPropertyChanged();
            }
        }

        public Rectangle VideoControlRectangle
        {
            get => _videoControlRectangle;
            set
            {
                _videoControlRectangle = value;
                OnPropertyChanged();
            }
        }

        public Rectangle RightSliderRectangle
        {
            get => _rightSliderRectangle;
            set
            {
                _rightSliderRectangle = value;
                OnPropertyChanged();
            }
        }

        public Rectangle VideoSeekBarRectangle
        {
            get => _videoSeekBarRectangle;
            set
            {
                _videoSeekBarRectangle = value;
                OnPropertyChanged();
            }
        }

        public Rectangle VideoSliderRectangle
        {
            get => _videoSliderRectangle;
            set
            {
                _videoSliderRectangle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Optional cap on the selection length; while it is set and the video is longer than it,
        /// handle drags that would widen the selection past it are ignored.
        /// </summary>
        public TimeSpan? MaxVideoDuration
        {
            get => (TimeSpan?)GetValue(MaxVideoDurationProperty);
            set => SetValue(MaxVideoDurationProperty, value);
        }

        /// <summary>
        /// Written by UpdateTimeFrame after every drag or resize, as is End below; values set from
        /// outside are not read back into the handle positions.
        /// </summary>
        public TimeSpan Start
        {
            get => (TimeSpan)GetValue(StartProperty);
            set => SetValue(StartProperty, value);
        }

        public TimeSpan End
        {
            get => (TimeSpan)GetValue(EndProperty);
            set => SetValue(EndProperty, value);
        }

        /// <summary>
        /// Height of the strip in pixels; it sizes every strip rectangle and, with the video aspect
        /// ratio, the width of each thumbnail.
        /// </summary>
        public double SlideHeightRequest
        {
            get => (double)GetValue(SlideHeightRequestProperty);
            set => SetValue(SlideHeightRequestProperty, value);
        }

        public Color SliderColor
        {
            get => (Color)GetValue(SliderColorProperty);
            set => SetValue(SliderColorProperty, value);
        }

        public Color SliderIconColor
        {
            get => (Color)GetValue(SliderIconColorProperty);
            set => SetValue(SliderIconColorProperty, value);
        }

        public Color ThumbnailBackgroundColor
        {
            get => (Color)GetValue(ThumbnailBackgroundColorProperty);
            set => SetValue(ThumbnailBackgroundColorProperty, value);
        }

        public double ThumbnailOpacity
        {
            get => (double)GetValue(ThumbnailOpacityProperty);
            set => SetValue(ThumbnailOpacityProperty, value);
        }

        public Color SeekBarColor
        {
            get => (Color)GetValue(SeekBarColorProperty);
            set => SetValue(SeekBarColorProperty, value);
        }

        /// <summary>
        /// Bound straight to the VideoView and handed to the metadata and frame helpers as a
        /// string; any other type reaches those helpers as null through the as cast.
        /// </summary>
        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Views and gesture recognizers are kept as fields so handlers can show or hide the seek
        /// bar and OnPropertyChanged can detach and reattach the handlers.
        /// </summary>
        Grid videoSeekBar;
        VideoView mediaElement;
        /// <summary>
        /// _didAppear flips on each "Renderer" change; _unhooked records that the handlers were
        /// removed and must be added back.
        /// </summary>
        bool _didAppear = false;
        bool _unhooked = false;
        StackLayout thumbnails;


        /// <summary>
        /// Changing the cap recomputes the cached limits through MaxVideoDurationChanged.
        /// </summary>
        public static readonly BindableProperty MaxVideoDurationProperty = BindableProperty.Create(nameof(MaxVideoDuration), typeof(TimeSpan?), typeof(TrimControl), null, BindingMode.TwoWay, propertyChanged: MaxVideoDurationChanged);
        public static readonly BindableProperty StartProperty = BindableProperty.Create(nameof(Start), typeof(TimeSpan), typeof(TrimControl), TimeSpan.Zero, BindingMode.TwoWay);
        public static readonly BindableProperty EndProperty = BindableProperty.Create(nameof(End), typeof(TimeSpan), typeof(TrimControl), TimeSpan.Zero, BindingMode.TwoWay);
        public static readonly BindableProperty SlideHeightRequestProperty = BindableProperty.Create(nameof(SlideHeightRequest), typeof(double), typeof(TrimControl), null, BindingMode.TwoWay, propertyChanged: SlideHeightRequestChanged);
        public static readonly BindableProperty SliderColorProperty = BindableProperty.Create(nameof(SliderColor), typeof(Color), typeof(TrimControl), default(Color), BindingMode.TwoWay);
        public static readonly BindableProperty SliderIconColorProperty = BindableProperty.Create(nameof(SliderIconColor), typeof(Color), typeof(TrimControl), default(Color), BindingMode.TwoWay);
        public static readonly BindableProperty ThumbnailBackgroundColorProperty = BindableProperty.Create(nameof(ThumbnailBackgroundColor), typeof(Color), typeof(TrimControl), default(Color), BindingMode.TwoWay);
        /// <summary>
        /// Values outside 0 to 1 are clamped, so 1.5 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public static readonly BindableProperty ThumbnailOpacityProperty = BindableProperty.Create(nameof(ThumbnailOpacity), typeof(double), typeof(TrimControl), 1d, BindingMode.TwoWay,
            coerceValue: (bindable, value) => ((double)value).Clamp(0, 1));
        public static readonly BindableProperty SeekBarColorProperty = BindableProperty.Create(nameof(SeekBarColor), typeof(Color), typeof(TrimControl), default(Color), BindingMode.TwoWay);
        /// <summary>
        /// A new non-null Source clears the old thumbnails and loads the new video's metadata.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(object), typeof(TrimControl), null, BindingMode.TwoWay, propertyChanged: SourcePropertyChanged);

        /// <summary>
        /// Width, height and duration of the current video; null until LoadVideoMetaData finishes,
        /// and GenerateThumbnails does nothing while it is null.
        /// </summary>
        MetaData metaData;
        TapGestureRecognizer videoTap;
        PanGestureRecognizer leftPan;
        PanGestureRecognizer rightPan;
        PanGestureRecognizer videoPan;

        /// <summary>
        /// Builds the view tree once: the video fills the control and the trim strip sits 20 pixels
        /// below its top. Player and gesture handlers are attached here, so OnPropertyChanged only
        /// has to add them back after it has removed them.
        /// </summary>
        public TrimControl()
        {
            // _height starts at -1 so the first real size allocation always counts as a change.
            _height = -1;
            // Sets the rectangles before any size is known, with the handles together at the left
            // edge, so the bindings below start from defined bounds.
            UpdateRectangles();

            // Tint layer with ThumbnailBackgroundColor and ThumbnailOpacity; it is added after the
            // thumbnails in the strip layout, so it is drawn over them.
            var thumbnailsBackground = new Grid
            {
                Margin = new Thickness(_sliderThickness, 0, _sliderThickness, 0),
            }
            .Bind(Grid.BackgroundColorProperty, nameof(ThumbnailBackgroundColor), source: this)
            .Bind(Grid.HeightRequestProperty, nameof(SlideHeightRequest), source: this)
            .Bind(Grid.OpacityProperty, nameof(ThumbnailOpacity), source: this)
            .Bind(AbsoluteLayout.LayoutBoundsProperty, nameof(VideoBackGroundRectangle), source: this);
            // With WidthProportional, the width 1 in its rectangle means the whole strip width,
            // while X, Y and height stay in pixels.
            AbsoluteLayout.SetLayoutFlags(thumbnailsBackground, AbsoluteLayoutFlags.WidthProportional);

            // Holds the frame images side by side with no spacing; GenerateThumbnails fills it and
            // UpdateThumbnailSize resizes its children.
            thumbnails = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(_sliderThickness, 0, _sliderThickness, 0),
            }
            .Bind(AbsoluteLayout.LayoutBoundsProperty, nameof(ThumbnailsRectangle), source: this);
            AbsoluteLayout.SetLayoutFlags(thumbnails, AbsoluteLayoutFlags.WidthProportional);

            var leftSlider = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Label
                    {
                        // The arrow label ignores input so drags land on the handle grid and reach
                        // leftPan.
                        Text = "<",
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        InputTransparent = true
                    }.Bind(Label.TextColorProperty, nameof(SliderIconColor), source: this)
                }
            }
            .Bind(Grid.BackgroundColorProperty, nameof(SliderColor), source: this);

            // Dragging this handle moves the start of the selection while the end stays put.
            leftPan = new PanGestureRecognizer();
            leftPan.PanUpdated += OnLeftPan;
            leftSlider.GestureRecognizers.Add(leftPan);

            var rightSlider = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Label
                    {
                        Text = ">",
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        InputTransparent = true
                    }.Bind(Label.TextColorProperty, nameof(SliderIconColor), source: this)
                }
            }
            .Bind(Grid.BackgroundColorProperty, nameof(SliderColor), source: this);

            // Dragging this handle moves the end of the selection while the start stays put.
            rightPan = new PanGestureRecognizer();
            rightPan.PanUpdated += OnRightPan;
            rightSlider.GestureRecognizers.Add(rightPan);

            // The bordered area between the handles; dragging it shifts the whole selection
            // without changing its width.
            var videoControl = new Grid
            {
                Padding = new Thickness(0),
                Children =
                {
                    new Frame
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(0),
                        CornerRadius = 0,
                        BackgroundColor = Color.Transparent,
                    }.Bind(Frame.BorderColorProperty, nameof(SliderColor), source: this)
                }
            };

            videoPan = new PanGestureRecognizer();
            videoPan.PanUpdated += OnVideoPan;
            videoControl.GestureRecognizers.Add(videoPan);

            // A 4-pixel bar marking the playback position inside the strip; shown while playing.
            videoSeekBar = new Grid
            {
                Children =
                {
                    new Frame
                    {
                        CornerRadius = 2,
                        Padding = new Thickness(0),
                    }
                    .Bind(BackgroundColorProperty, nameof(SeekBarColor), source: this)
                    .Bind(Frame.BorderColorProperty, nameof(SeekBarColor), source: this),
                }
            }
            .Bind(AbsoluteLayout.LayoutBoundsProperty, nameof(VideoSeekBarRectangle), source: this);

            leftSlider.Bind(AbsoluteLayout.LayoutBoundsProperty, nameof(LeftSliderRectangle), source: this);
            videoControl.Bind(AbsoluteLayout.LayoutBoundsProperty, nameof(VideoControlRectangle), source: this);
            rightSlider.Bind(AbsoluteLayout.LayoutBoundsProperty, nameof(RightSliderRectangle), source: this);

            // Taps on the video toggle play and pause; the recognizer goes on the parent grid
            // below because the VideoView itself ignores input.
            videoTap = new TapGestureRecognizer();
            videoTap.Tapped += VideoTap_Tapped;

            // The player is a process-wide singleton, so its queue is emptied and this control
            // subscribes to its events; these are the subscriptions OnPropertyChanged removes and
            // restores.
            CrossMediaManager.Current.Queue.Clear();
            CrossMediaManager.Current.PositionChanged += Current_PositionChanged;
            CrossMediaManager.Current.StateChanged += Current_StateChanged;

            // AutoPlay starts the video once Source loads, and Current_StateChanged shows the seek
            // bar when the player reports Playing.
            mediaElement = new VideoView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VideoAspect = VideoAspectMode.AspectFit,
                InputTransparent = true,
                BackgroundColor = Color.Black,
                AutoPlay = true
            }
            .Bind(VideoView.SourceProperty, nameof(Source), source: this);

            var mediaElementParent = new Grid
            {
                Children =
                {
                    mediaElement,
                },
            };

            mediaElementParent.GestureRecognizers.Add(videoTap);

            // Proportional bounds of 0, 0, 1, 1 with all flags make the video fill the whole
            // control.
            AbsoluteLayout.SetLayoutBounds(mediaElementParent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mediaElementParent, AbsoluteLayoutFlags.All);

            var videoSlider = new Grid
            {
                Margin = new Thickness(20, 0, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new AbsoluteLayout()
                    {
                        // Later children are drawn on top, so the handles, the selection frame and
                        // the seek bar lie over the thumbnails and their tint.
                        Children =
                        {
                            thumbnails,
                            thumbnailsBackground,
                            leftSlider,
                            videoControl,
                            rightSlider,
                            videoSeekBar,
                        }
                    }
                }
            }
            .Bind(AbsoluteLayout.LayoutBoundsProperty, nameof(VideoSliderRectangle), source: this);
            // Only the width is proportional, so the strip spans the control's width (less its
            // 20-pixel margins) at the Y and height from VideoSliderRectangle.
            AbsoluteLayout.SetLayoutFlags(videoSlider, AbsoluteLayoutFlags.WidthProportional);

            BackgroundColor = Color.Black;

            Content = new AbsoluteLayout
            {
                Children =
                {
                    mediaElementParent,
                    videoSlider,
                }
            };
        }

        /// <summary>
        /// Shows the seek bar while playing and hides it when paused or stopped; other states leave
        /// it as it is. The change is posted to the main thread.
        /// </summary>
        void Current_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (CrossMediaManager.Current.State == MediaPlayerState.Playing)
            {
                Device.BeginInvokeOnMainThread(() => videoSeekBar.IsVisible = true);
            }
            else if (CrossMediaManager.Current.State == MediaPlayerState.Paused ||
                     CrossMediaManager.Current.State == MediaPlayerState.Stopped)
            {
                Device.BeginInvokeOnMainThread(() => videoSeekBar.IsVisible = false);
            }
        }

        /// <summary>
        /// Keeps playback inside the selection while the player is Playing: once the position
        /// passes End the player is paused, otherwise the seek bar moves to the matching pixel.
        /// </summary>
        void Current_PositionChanged(object sender, MediaManager.Playback.PositionChangedEventArgs e)
        {
            Console.WriteLine(CrossMediaManager.Current.State);
            if (CrossMediaManager.Current.State == MediaPlayerState.Playing)
            {
                // Same End as UpdateTimeFrame, in milliseconds; (90 + 36) pixels at 166.7 ms per
                // pixel is 21000 ms.
                var trimmerEndPosition = (_slideValue + _videoWidth) * _divisionFactor;
                // Converts the position back to pixels: 18000 ms at 166.7 ms per pixel is pixel
                // 108, drawn at 120 after the handle offset below.
                var sliderTrimmerPosition = CrossMediaManager.Current.Position.TotalMilliseconds / _divisionFactor;

                // Pausing here leaves the position past End, so the next tap seeks back to Start
                // before playing.
                if (CrossMediaManager.Current.Position.TotalMilliseconds > trimmerEndPosition)
                {
                    CrossMediaManager.Current.Pause();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        videoSeekBar.IsVisible = true;

                        VideoSeekBarRectangle = new Rectangle(
                            sliderTrimmerPosition + _sliderThickness,
                            VideoSeekBarRectangle.Y,
                            VideoSeekBarRectangle.Width,
                            VideoSeekBarRectangle.Height);
                    });
                }
            }
        }

        /// <summary>
        /// Fetches frames on a background task and adds them to the thumbnail strip one at a time
        /// as each arrives, each frame showing the video at the time under its left edge.
        /// </summary>
        void GenerateThumbnails()
        {
            _ = Task.Run(async () =>
            {
                if (metaData != null)
                {
                    // This runs on a background task; clearing is marshalled to the main thread like
                    // the adds below, so it also removes adds still queued from an earlier run.
                    Device.BeginInvokeOnMainThread(() => thumbnails?.Children?.Clear());

                    // Aspect ratio as width over height; 1920 by 1080 gives about 1.78.
                    var ratio = (float)metaData.VideoWidth / metaData.VideoHeight;
                    var overallWidth = 0.0;

                    // Frames are laid side by side until they fill _maxValue, each with the
                    // video's aspect ratio at the strip height, and the last one is cut to the
                    // remaining space. A time with no frame is skipped, and a strip with no
                    // height gets no frames.
                    while (overallWidth < _maxValue && SlideHeightRequest * ratio > 0)
                    {
                        // Full width for one frame: a 50-pixel strip at 1.78 gives about 88.9
                        // pixels, so a 360-pixel strip gets four full frames and a fifth of about
                        // 4.4 pixels.
                        var widthForThisVideo = SlideHeightRequest * ratio;

                        if (overallWidth + widthForThisVideo > _maxValue)
                        {
                            widthForThisVideo = _maxValue - overallWidth;
                        }

                        // The frame time is the pixel offset of the frame's left edge through
                        // _divisionFactor; the second frame above starts at 88.9 pixels, about
                        // 14800 ms into a 60000 ms video.
                        var frame = await CrossVideoHelpers.Current.GetFrame(
                            Source as string,
                            TimeSpan.FromMilliseconds(_divisionFactor * overallWidth));

                        if (frame != null)
                        {
                            var img = new FFImageLoading.Forms.CachedImage
                            {
                                Source = ImageSourceExtensions.ToImageSource(frame),
                                HeightRequest = SlideHeightRequest,
                                WidthRequest = widthForThisVideo,
                                DownsampleToViewSize = true,
                            };

                            // Attaching the image to the strip is posted to the main thread.
                            Device.BeginInvokeOnMainThread(() => { thumbnails.Children.Add(img); });
                        }

                        // The offset advances even when no frame came back, so the next frame is
                        // still taken at its own time.
                        overallWidth += widthForThisVideo;
                    }
                }
            });
        }

        /// <summary>
        /// Toggles playback: from Stopped or Paused it plays, first seeking back to Start if the
        /// position has reached End; while Playing it pauses. Other player states are ignored.
        /// </summary>
        async void VideoTap_Tapped(object sender, EventArgs e)
        {
            var trimmerEndPosition = (_slideValue + _videoWidth) * _divisionFactor;

            if (CrossMediaManager.Current.State == MediaPlayerState.Stopped ||
                CrossMediaManager.Current.State == MediaPlayerState.Paused)
            {
                var trimmerStartPosition = TimeSpan.FromMilliseconds(_slideValue * _divisionFactor);

                // With End at 21000 ms and the player paused at 21050 ms by
                // Current_PositionChanged, a tap seeks to Start and replays the selection.
                if (CrossMediaManager.Current.Position.TotalMilliseconds >= trimmerEndPosition)
                {
                    await CrossMediaManager.Current.SeekTo(trimmerStartPosition);
                    await CrossMediaManager.Current.Play();
                }
                else
                {
                    await CrossMediaManager.Current.Play();
                }
            }
            else if (CrossMediaManager.Current.State == MediaPlayerState.Playing)
            {
                await CrossMediaManager.Current.Pause();
            }
        }

        /// <summary>
        /// Recomputes the strip geometry whenever the control gets a new size, since every pixel
        /// value is relative to the strip width.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Skips the -1 placeholder sizes and repeats of the current size.
            if (width != -1 && height != -1 && ((width != _width || height != _height)))
            {
                _width = width;
                _height = height;

                Console.WriteLine($"OnSizeAllocated width {width} height {height}");

                // A width of 424 gives 424 - 24 - 40 = 360: the 24 is the two handles and the 40
                // the strip's left and right margins.
                _maxValue = width - _sliderThickness * 2 - 40;
                // Any resize resets the selection to zero width at the left edge, because pixel
                // positions from the old width no longer map to the same times; Start, End and
                // the trim event follow.
                _videoWidth = 0;
                _slideValue = 0;

                // UpdateTimeFrame needs the _divisionFactor that SetupCalculationProperties
                // derives from the new _maxValue, so these three calls keep this order.
                UpdateRectangles();
                SetupCalculationProperties();
                UpdateTimeFrame();

                // Existing frames are stretched to the new width instead of fetched again; frames
                // are generated only when none exist yet.
                if (thumbnails?.Children?.Count > 0)
                {
                    UpdateThumbnailSize();
                }
                else
                {
                    GenerateThumbnails();
                }
            }
        }

        /// <summary>
        /// Spreads the current frames evenly over the strip width: 5 frames on a 360-pixel strip
        /// become 72 pixels each, whatever their widths were before.
        /// </summary>
        void UpdateThumbnailSize()
        {
            var newwidth = _maxValue / thumbnails.Children.Count;

            foreach (var item in thumbnails.Children)
            {
                // Each width change is posted to the main thread; the foreach variable is fresh
                // per iteration, so each post sets its own frame.
                Device.BeginInvokeOnMainThread(() => { item.WidthRequest = newwidth; });
            }
        }

        /// <summary>
        /// Recomputes the cached limits only for a non-null cap; clearing the cap keeps the old
        /// cached numbers, but the pan handlers check MaxVideoDuration.HasValue first, so those
        /// numbers stop applying.
        /// </summary>
        static void MaxVideoDurationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TrimControl)bindable;

            if (newValue != null)
            {
                control.SetupCalculationProperties();
            }
        }

        /// <summary>
        /// The callback returns void, so metadata loading goes on after the Source setter returns.
        /// </summary>
        static async void SourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TrimControl)bindable;

            if (newValue != null)
            {
                // Clearing first lets LoadVideoMetaData find an empty strip and generate frames
                // for the new video.
                control.thumbnails.Children.Clear();
                await control.LoadVideoMetaData();
            }
        }

        /// <summary>
        /// A new strip height resizes every strip rectangle; existing thumbnails keep their size.
        /// </summary>
        static void SlideHeightRequestChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TrimControl)bindable;

            if (newValue != null)
            {
                control.UpdateRectangles();
            }
        }

        /// <summary>
        /// Loads metadata for the current Source, then refreshes the pixel-to-time factor with the
        /// real duration.
        /// </summary>
        async Task LoadVideoMetaData()
        {
            metaData = await CrossVideoHelpers.Current.GetVideoMetaData(Source as string);
            SetupCalculationProperties();

            // Thumbnails are generated once per Source: a Source change first clears the frames of
            // the previous video (SourcePropertyChanged).
            if (thumbnails.Children.Count == 0)
            {
                GenerateThumbnails();
            }
        }

        /// <summary>
        /// Derives _divisionFactor and the cap in pixels from duration and strip width. Before the
        /// first size allocation _maxValue is 0, so the results only mean something once
        /// OnSizeAllocated has run and called this again; without metadata the last known duration
        /// is reused, 0 at first.
        /// </summary>
        void SetupCalculationProperties()
        {
            if (metaData != null)
            {
                _totalVideoDuration = metaData.Duration.TotalMilliseconds;
            }

            _divisionFactor = _totalVideoDuration / _maxValue;

            if (MaxVideoDuration.HasValue)
            {
                _maxVideoDuration = MaxVideoDuration.Value.TotalMilliseconds;
                // The cap in pixels depends on the current factor, so it is recomputed every time
                // the factor is.
                _maxVideoWidth = _maxVideoDuration / _divisionFactor;
            }
        }

        /// <summary>
        /// Every strip rectangle is SlideHeightRequest tall, and the handles and selection frame
        /// are placed as if the selection began at the left edge (_slideValue 0), which is where
        /// OnSizeAllocated puts it.
        /// </summary>
        void UpdateRectangles()
        {
            // Y 20 puts the strip 20 pixels below the top of the video.
            VideoSliderRectangle = new Rectangle(0, 20, 1, SlideHeightRequest);
            VideoBackGroundRectangle = new Rectangle(0, 0, 1, SlideHeightRequest);
            ThumbnailsRectangle = new Rectangle(0, 0, 1, SlideHeightRequest);

            LeftSliderRectangle = new Rectangle(0, 0, _sliderThickness, SlideHeightRequest);
            VideoControlRectangle = new Rectangle(_sliderThickness, 0, _videoWidth, SlideHeightRequest);
            RightSliderRectangle = new Rectangle(_sliderThickness + _videoWidth, 0, _sliderThickness, SlideHeightRequest);
            // The seek bar is 4 pixels wide and reaches 2 pixels above and below the strip; it
            // starts at time 0, just right of the left handle.
            VideoSeekBarRectangle = new Rectangle(_sliderThickness, -2, 4, SlideHeightRequest + 4);
        }

        /// <summary>
        /// Turns the pixel selection into times: at 166.7 ms per pixel, _slideValue 90 and
        /// _videoWidth 36 give Start 15000 ms and End 21000 ms. It also moves the player to Start,
        /// so each drag shows the frame at the new start, and raises TrimPositionChanged.
        /// </summary>
        void UpdateTimeFrame()
        {
            var start = _slideValue * _divisionFactor;
            var end = (_slideValue + _videoWidth) * _divisionFactor;

            Start = TimeSpan.FromMilliseconds(start);
            End = TimeSpan.FromMilliseconds(end);

            // The seek is not awaited; the event below is raised without waiting for the player.
            CrossMediaManager.Current.SeekTo(Start);
            OnTrimPositionChanged(Start, End);
        }

        /// <summary>
        /// On iOS, _slideValue at the start of the gesture, the base that the pan offset is added
        /// to.
        /// </summary>
        double previousSlideValue;

        /// <summary>
        /// Shifts the whole selection sideways without changing its width, holding the left edge
        /// between 0 and _maxValue minus the width; playback is paused while dragging.
        /// </summary>
        void OnVideoPan(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    CrossMediaManager.Current.Pause();
                    videoSeekBar.IsVisible = false;
                    previousSlideValue = _slideValue;
                    break;

                case GestureStatus.Running:
                    // Rightmost allowed left edge: _maxValue 360 with a 60-pixel selection gives
                    // 300.
                    var availableValue = _maxValue - _videoWidth;

                    // The iOS branch adds TotalX to the value saved at Started, while the other
                    // branch adds it to the current _slideValue on each update.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        var passedValue = previousSlideValue + e.TotalX;

                        // Past the right limit the edge sticks at availableValue: from 250 with
                        // TotalX 80, passedValue 330 becomes 300.
                        if (passedValue >= availableValue)
                        {
                            var diffVal = availableValue - previousSlideValue;

                            if (previousSlideValue + diffVal <= availableValue)
                            {
                                _slideValue = previousSlideValue + diffVal;
                            }
                        }

                        if (passedValue <= availableValue)
                        {
                            _slideValue = previousSlideValue + e.TotalX;
                        }

                        // Below the left limit the edge sticks at 0: from 250 with TotalX -300,
                        // passedValue -50 is taken first and then replaced with 0.
                        if (passedValue <= 0)
                        {
                            _slideValue = 0;
                        }
                    }
                    else
                    {
                        var passedValue = _slideValue + e.TotalX;

                        if (passedValue >= availableValue)
                        {
                            var diffVal = availableValue - _slideValue;

                            if (_slideValue + diffVal <= availableValue)
                            {
                                _slideValue += diffVal;
                            }
                        }

                        if (passedValue <= availableValue)
                        {
                            _slideValue += e.TotalX;
                        }

                        if (passedValue <= 0)
                        {
                            _slideValue = 0;
                        }
                    }

                    // All three pieces move by the same offset; their widths stay the same.
                    LeftSliderRectangle = new Rectangle(
                        _slideValue,
                        LeftSliderRectangle.Y,
                        LeftSliderRectangle.Width,
                        LeftSliderRectangle.Height);

                    VideoControlRectangle = new Rectangle(
                        _slideValue + _sliderThickness,
                        VideoControlRectangle.Y,
                        _videoWidth,
                        VideoControlRectangle.Height);

                    RightSliderRectangle = new Rectangle(
                        _slideValue + _videoWidth + _sliderThickness,
                        RightSliderRectangle.Y,
                        RightSliderRectangle.Width,
                        RightSliderRectangle.Height);

                    // Each update refreshes Start, End and the player position, so the preview
                    // follows the drag.
                    UpdateTimeFrame();
                    break;

                // Clears the iOS base so the next gesture starts from its own Started value.
                case GestureStatus.Completed:
                    previousSlideValue = 0;
                    break;
            }
        }

        /// <summary>
        /// On iOS, _videoWidth at the start of a left-handle drag, the base for the pan offset.
        /// </summary>
        double leftStartingVideoWidth;

        /// <summary>
        /// Moves the start of the selection while keeping its end fixed by changing width and left
        /// edge together; the width stays between 0 and the right edge position, so the left edge
        /// cannot pass 0.
        /// </summary>
        void OnLeftPan(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    CrossMediaManager.Current.Pause();
                    videoSeekBar.IsVisible = false;
                    leftStartingVideoWidth = _videoWidth;
                    break;

                case GestureStatus.Running:
                    double updatedWidth = 0;
                    double minVideoWidth = 0;
                    // Right edge of the selection, the widest the selection can become when only
                    // its left edge moves.
                    var availableRemainingWidth = _slideValue + _videoWidth;

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        updatedWidth = leftStartingVideoWidth - e.TotalX;
                    }
                    else
                    {
                        updatedWidth = _videoWidth - e.TotalX;
                    }

                    // When a cap applies, an update that would exceed _maxVideoWidth is dropped
                    // entirely: the handle stays at its last accepted place and the times are not
                    // refreshed.
                    if (MaxVideoDuration.HasValue && _totalVideoDuration > _maxVideoDuration)
                    {
                        if (updatedWidth > _maxVideoWidth)
                        {
                            return;
                        }
                    }

                    var dis = 0.0;

                    // A width outside its range is clamped to 0 or to the right edge, and dis
                    // records how much the width actually changed.
                    if (updatedWidth >= minVideoWidth && updatedWidth <= availableRemainingWidth)
                    {
                        dis = updatedWidth - _videoWidth;
                        _videoWidth = updatedWidth;
                    }
                    else if (updatedWidth < minVideoWidth)
                    {
                        Console.WriteLine("Updated Width less than min");
                        dis = minVideoWidth - _videoWidth;
                        _videoWidth = minVideoWidth;
                    }
                    else
                    {
                        Console.WriteLine("Updated Width more than max");
                        dis = availableRemainingWidth - _videoWidth;
                        _videoWidth = availableRemainingWidth;
                    }

                    // Shifting the left edge by the width change keeps the right edge in place:
                    // from _slideValue 100 and width 50, TotalX -30 gives width 80, dis 30 and
                    // _slideValue 70, so the right edge stays at 150.
                    _slideValue -= dis;

                    LeftSliderRectangle = new Rectangle(
                        _slideValue,
                        LeftSliderRectangle.Y,
                        LeftSliderRectangle.Width,
                        LeftSliderRectangle.Height);

                    // The right handle is not redrawn because the right edge has not moved.
                    VideoControlRectangle = new Rectangle(
                        _slideValue + _sliderThickness,
                        VideoControlRectangle.Y,
                        _videoWidth,
                        VideoControlRectangle.Height);

                    UpdateTimeFrame();
                    break;

                case GestureStatus.Completed:
                    leftStartingVideoWidth = 0;
                    break;
            }
        }

        double rightStartingVideoWidth;

        /// <summary>
        /// Moves the end of the selection while its left edge stays fixed; the width stays between
        /// 0 and the room to the right of the left edge.
        /// </summary>
        void OnRightPan(object sender, PanUpdatedEventArgs e)
        {
            Console.WriteLine("On Right Pan");

            // Room right of the left edge: with _maxValue 360 and _slideValue 300 the selection
            // can be at most 60 pixels wide, so a drag asking for 120 is clamped to 60.
            var availableRemainingWidth = _maxValue - _slideValue;
            var minVideoWidth = 0;

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    CrossMediaManager.Current.Pause();
                    videoSeekBar.IsVisible = false;
                    rightStartingVideoWidth = _videoWidth;
                    break;

                case GestureStatus.Running:
                    double updatedWidth = 0;

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        updatedWidth = rightStartingVideoWidth + e.TotalX;
                    }
                    else
                    {
                        updatedWidth = _videoWidth + e.TotalX;
                    }

                    // Same cap rule as the left handle: an update past _maxVideoWidth is dropped
                    // and the times are not refreshed.
                    if (MaxVideoDuration.HasValue && _totalVideoDuration > _maxVideoDuration)
                    {
                        if (updatedWidth > _maxVideoWidth)
                        {
                            return;
                        }
                    }

                    if (updatedWidth >= minVideoWidth && updatedWidth <= availableRemainingWidth)
                    {
                        _videoWidth = updatedWidth;
                    }
                    else if (updatedWidth < minVideoWidth)
                    {
                        _videoWidth = minVideoWidth;
                    }
                    else
                    {
                        _videoWidth = availableRemainingWidth;
                    }

                    // The left handle is not redrawn because the left edge does not move.
                    VideoControlRectangle = new Rectangle(
                        _slideValue + _sliderThickness,
                        VideoControlRectangle.Y,
                        _videoWidth,
                        VideoControlRectangle.Height);

                    RightSliderRectangle = new Rectangle(
                        _slideValue + _videoWidth + _sliderThickness,
                        RightSliderRectangle.Y,
                        RightSliderRectangle.Width,
                        RightSliderRectangle.Height);

                    UpdateTimeFrame();
                    break;

                case GestureStatus.Completed:
                    rightStartingVideoWidth = 0;
                    break;
            }
        }

        /// <summary>
        /// Raised by UpdateTimeFrame on each change to the selection, including the reset on every
        /// resize, carrying Start and End.
        /// </summary>
        public event EventHandler<TrimPositionChangedEventArgs> TrimPositionChanged;

        void OnTrimPositionChanged(TimeSpan start, TimeSpan end)
        {
            TrimPositionChanged?.Invoke(this, new TrimPositionChangedEventArgs() { Start = start, End = end });
        }

        /// <summary>
        /// Sees every property change, including the rectangle changes raised on each drag, and
        /// picks out the "Renderer" change that signals attach and detach. Exceptions from those
        /// steps are written to the console and not rethrown.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            try
            {
                Console.WriteLine(propertyName);

                // A change of the "Renderer" property is used as the appear and disappear signal.
                // The first change marks the control as shown and hooks the handlers (again, after
                // a detach), and the next one stops playback and unhooks the shared player events.
                // Without that step, a detached control would keep reacting to the singleton player.
                if (propertyName == "Renderer" && !_didAppear)
                {
                    _didAppear = true;

                    // The constructor hooked the handlers; only a teardown makes them needed again.
                    if (_unhooked)
                    {
                        _unhooked = false;
                        CrossMediaManager.Current.PositionChanged += Current_PositionChanged;
                        CrossMediaManager.Current.StateChanged += Current_StateChanged;
                        videoTap.Tapped += VideoTap_Tapped;
                        leftPan.PanUpdated += OnLeftPan;
                        rightPan.PanUpdated += OnRightPan;
                        videoPan.PanUpdated += OnVideoPan;
                    }
                }
                else if (propertyName == "Renderer" && _didAppear)
                {
                    _didAppear = false;

                    if (CrossMediaManager.Current.IsPlaying())
                    {
                        CrossMediaManager.Current.Stop();
                    }

                    CrossMediaManager.Current.PositionChanged -= Current_PositionChanged;
                    CrossMediaManager.Current.StateChanged -= Current_StateChanged;
                    videoTap.Tapped -= VideoTap_Tapped;
                    leftPan.PanUpdated -= OnLeftPan;
                    rightPan.PanUpdated -= OnRightPan;
                    videoPan.PanUpdated -= OnVideoPan;
                    _unhooked = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
