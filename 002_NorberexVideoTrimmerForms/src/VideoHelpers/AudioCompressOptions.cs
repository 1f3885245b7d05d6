namespace Norberex.VideoTrimmer
{
    /// <summary>
    /// Output audio settings: channel count and bits per second.
    /// </summary>
    public class AudioCompressOptions
    {
        public int Channels { get; set; }
        public int BitRate { get; set; }
    }
}
