using System;

namespace Norberex.VideoTrimmer
{
    /// <summary>
    /// Entry point to the video helpers: one shared instance, created on first use.
    /// </summary>
    public static class CrossVideoHelpers
    {
        static readonly Lazy<VideoHelpers> _current = new Lazy<VideoHelpers>(() => new VideoHelpers());

        public static VideoHelpers Current => _current.Value;
    }
}
