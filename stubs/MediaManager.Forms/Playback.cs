// Stand-in for Plugin.MediaManager (the video player): the player's states, modes and event arguments.
using System;

namespace MediaManager.Player
{
    public enum MediaPlayerState
    {
        Stopped,
        Loading,
        Buffering,
        Playing,
        Paused,
        Failed
    }
}

namespace MediaManager.Playback
{
    using MediaManager.Player;

    public enum RepeatMode
    {
        Off,
        One
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(MediaPlayerState state)
        {
            State = state;
        }

        public MediaPlayerState State { get; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(TimeSpan position)
        {
            Position = position;
        }

        public TimeSpan Position { get; }
    }
}

namespace MediaManager.Video
{
    public enum VideoAspectMode
    {
        AspectFit
    }
}

namespace MediaManager.Library
{
    /// <summary>
    /// The player's queue: the media item loaded in the player.
    /// </summary>
    public interface IMediaQueue
    {
        /// <summary>
        /// Removes the loaded item; the player stops.
        /// </summary>
        void Clear();
    }
}
