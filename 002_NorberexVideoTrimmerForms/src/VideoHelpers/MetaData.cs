using System;

namespace Norberex.VideoTrimmer
{
    /// <summary>
    /// Size of the video as it is shown (rotation applied) and its length.
    /// </summary>
    public class MetaData
    {
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
