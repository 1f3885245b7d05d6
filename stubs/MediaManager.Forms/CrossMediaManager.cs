// Stand-in for Plugin.MediaManager (the video player): one shared player with its state machine
// (Loading -> Playing/Paused/Stopped, Failed), a position clock that advances while playing and raises
// PositionChanged, the end of the item (stop, or start again when repeating), and the duration of the
// real file or URL probed with ffprobe (FFMpegCore). State changes are shown as `player: <state> <source>`.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using FFMpegCore;
using MediaManager.Library;
using MediaManager.Playback;
using MediaManager.Player;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        static readonly Lazy<IMediaManager> _current = new Lazy<IMediaManager>(() => new DeviceMediaManager());

        public static IMediaManager Current => _current.Value;
    }

    public interface IMediaManager
    {
        IMediaQueue Queue { get; }

        MediaPlayerState State { get; }

        TimeSpan Position { get; }

        TimeSpan Duration { get; }

        /// <summary>
        /// Whether media loaded by a VideoView starts playing at once.
        /// </summary>
        bool AutoPlay { get; set; }

        event EventHandler<StateChangedEventArgs> StateChanged;

        event EventHandler<PositionChangedEventArgs> PositionChanged;

        /// <summary>
        /// Plays the loaded item: resumes a paused one, restarts one that reached its end.
        /// </summary>
        Task Play();

        /// <summary>
        /// Loads the file or URL (probing its duration) and plays it from the start.
        /// </summary>
        Task Play(string uri);

        Task Pause();

        /// <summary>
        /// Stops and rewinds to the start.
        /// </summary>
        Task Stop();

        Task SeekTo(TimeSpan position);
    }

    public static class MediaManagerExtensions
    {
        public static bool IsPlaying(this IMediaManager mediaManager)
            => mediaManager.State == MediaPlayerState.Playing || mediaManager.State == MediaPlayerState.Buffering;
    }

    internal sealed class DeviceMediaManager : IMediaManager, IMediaQueue
    {
        const int TickMilliseconds = 200;

        static readonly Dictionary<string, TimeSpan> _durations = new Dictionary<string, TimeSpan>();

        readonly object _gate = new object();
        readonly Stopwatch _clock = new Stopwatch();
        readonly Timer _timer;
        string _source;
        bool _loaded;
        bool _playWhenLoaded;
        int _generation;
        TimeSpan _startPosition;
        TimeSpan _duration;
        MediaPlayerState _state = MediaPlayerState.Stopped;

        public DeviceMediaManager()
        {
            _timer = new Timer(_ => Tick(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        /// <summary>
        /// The queue is this manager itself and holds only the one loaded source, so Clear just
        /// forgets that source and stops. In the library, the queue is a separate list of media
        /// items.
        /// </summary>
        public IMediaQueue Queue => this;

        public bool AutoPlay { get; set; } = true;

        internal RepeatMode RepeatMode { get; set; }

        public MediaPlayerState State
        {
            get
            {
                lock (_gate)
                {
                    return _state;
                }
            }
        }

        public TimeSpan Duration
        {
            get
            {
                lock (_gate)
                {
                    return _duration;
                }
            }
        }

        public TimeSpan Position
        {
            get
            {
                lock (_gate)
                {
                    return CurrentPosition();
                }
            }
        }

        public Task Play(string uri) => Open(uri, true);

        public Task Play()
        {
            string reload = null;
            lock (_gate)
            {
                if (_source == null || _state == MediaPlayerState.Playing)
                {
                    return Task.CompletedTask;
                }
                if (_state == MediaPlayerState.Loading)
                {
                    _playWhenLoaded = true;
                    return Task.CompletedTask;
                }
                if (!_loaded)
                {
                    reload = _source;
                }
                else if (_startPosition >= _duration)
                {
                    _startPosition = TimeSpan.Zero;
                }
            }
            return reload != null ? Open(reload, true) : Start();
        }

        public Task Pause()
        {
            lock (_gate)
            {
                _playWhenLoaded = false;
                if (_state != MediaPlayerState.Playing)
                {
                    return Task.CompletedTask;
                }
                _startPosition = CurrentPosition();
                _clock.Reset();
            }
            ChangeState(MediaPlayerState.Paused);
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            lock (_gate)
            {
                if (_state == MediaPlayerState.Loading)
                {
                    _generation++;
                }
                _playWhenLoaded = false;
                _startPosition = TimeSpan.Zero;
                _clock.Reset();
            }
            ChangeState(MediaPlayerState.Stopped);
            RaisePosition(TimeSpan.Zero);
            return Task.CompletedTask;
        }

        public Task SeekTo(TimeSpan position)
        {
            lock (_gate)
            {
                if (position < TimeSpan.Zero)
                {
                    position = TimeSpan.Zero;
                }
                if (_loaded && position > _duration)
                {
                    position = _duration;
                }
                _startPosition = position;
                if (_clock.IsRunning)
                {
                    _clock.Restart();
                }
            }
            RaisePosition(position);
            return Task.CompletedTask;
        }

        void IMediaQueue.Clear()
        {
            lock (_gate)
            {
                Reset(null, false);
            }
            ChangeState(MediaPlayerState.Stopped);
        }

        /// <summary>
        /// Under the lock: forgets the current source for another one; returns the new generation.
        /// </summary>
        int Reset(string uri, bool play)
        {
            _source = uri;
            _loaded = false;
            _playWhenLoaded = play;
            _startPosition = TimeSpan.Zero;
            _duration = TimeSpan.Zero;
            _clock.Reset();
            return ++_generation;
        }

        /// <summary>
        /// Loads a source: Loading while ffprobe reads its duration, then Playing when asked to play,
        /// else Stopped at the start; Failed when the source cannot be read.
        /// </summary>
        internal async Task Open(string uri, bool play)
        {
            int generation;
            lock (_gate)
            {
                generation = Reset(uri, play);
            }
            ChangeState(MediaPlayerState.Loading);
            TimeSpan duration;
            try
            {
                duration = await ProbeDuration(uri).ConfigureAwait(false);
            }
            catch (Exception)
            {
                lock (_gate)
                {
                    if (generation != _generation)
                    {
                        return;
                    }
                }
                ChangeState(MediaPlayerState.Failed);
                return;
            }
            lock (_gate)
            {
                if (generation != _generation)
                {
                    return;
                }
                _loaded = true;
                _duration = duration;
                play = _playWhenLoaded;
            }
            await (play ? Start() : Stop()).ConfigureAwait(false);
        }

        static async Task<TimeSpan> ProbeDuration(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentException("No media source.", nameof(source));
            }
            lock (_durations)
            {
                if (_durations.TryGetValue(source, out var known))
                {
                    return known;
                }
            }
            var isUrl = Uri.TryCreate(source, UriKind.Absolute, out var uri) && !uri.IsFile;
            var analysis = isUrl
                ? await FFProbe.AnalyseAsync(uri).ConfigureAwait(false)
                : await FFProbe.AnalyseAsync(uri?.IsFile == true ? uri.LocalPath : source).ConfigureAwait(false);
            lock (_durations)
            {
                _durations[source] = analysis.Duration;
            }
            return analysis.Duration;
        }

        Task Start()
        {
            lock (_gate)
            {
                _clock.Restart();
                _timer.Change(TickMilliseconds, TickMilliseconds);
            }
            ChangeState(MediaPlayerState.Playing);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clock tick while playing: reports the position and handles the end of the item.
        /// </summary>
        void Tick()
        {
            TimeSpan position;
            bool finished;
            lock (_gate)
            {
                if (_state != MediaPlayerState.Playing)
                {
                    return;
                }
                position = CurrentPosition();
                finished = position >= _duration;
                if (finished)
                {
                    _startPosition = RepeatMode == RepeatMode.Off ? _duration : TimeSpan.Zero;
                    if (RepeatMode == RepeatMode.Off)
                    {
                        _clock.Reset();
                    }
                    else
                    {
                        _clock.Restart();
                    }
                }
            }
            RaisePosition(position);
            if (finished && RepeatMode == RepeatMode.Off)
            {
                ChangeState(MediaPlayerState.Stopped);
            }
        }

        /// <summary>
        /// Position is worked out here, not read from a decoder: it is the Stopwatch time since the
        /// last Start plus _startPosition, capped at the probed duration once loaded. In the
        /// library, the platform's native player reports the position. For example, SeekTo(1 s)
        /// while playing restarts the clock, so half a second later Position reads 1.5 s.
        /// </summary>
        TimeSpan CurrentPosition()
        {
            var position = _startPosition + _clock.Elapsed;
            return _loaded && position > _duration ? _duration : position;
        }

        void ChangeState(MediaPlayerState state)
        {
            string source;
            lock (_gate)
            {
                if (_state == state)
                {
                    return;
                }
                _state = state;
                source = _source;
                if (state != MediaPlayerState.Playing)
                {
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            Console.WriteLine($"player: {state.ToString().ToLowerInvariant()} {source}".TrimEnd());
            Post(() => StateChanged?.Invoke(this, new StateChangedEventArgs(state)));
        }

        void RaisePosition(TimeSpan position)
        {
            Post(() => PositionChanged?.Invoke(this, new PositionChangedEventArgs(position)));
        }

        /// <summary>
        /// Player events reach the app on the main thread, as on the device (directly while no device
        /// has initialised Xamarin.Forms).
        /// </summary>
        static void Post(Action raise)
        {
            try
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(raise);
            }
            catch (InvalidOperationException)
            {
                raise();
            }
        }
    }
}
