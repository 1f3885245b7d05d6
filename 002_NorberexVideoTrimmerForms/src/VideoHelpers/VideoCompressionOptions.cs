namespace Norberex.VideoTrimmer
{
    /// <summary>
    /// Output video settings: size, frames per second, seconds between key frames and bits per second.
    /// </summary>
    public class VideoCompressionOptions
    {
        public Resolution Resolution { get; set; }
        public int FrameRate { get; set; }
        public float KeyFrameInterval { get; set; }
        public float BitRate { get; set; }
    }

    public class Resolution
    {
        public Resolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}
