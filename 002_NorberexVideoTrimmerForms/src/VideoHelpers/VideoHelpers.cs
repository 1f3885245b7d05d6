using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFMpegCore;
using FFMpegCore.Enums;

namespace Norberex.VideoTrimmer
{
    /// <summary>
    /// Reads, grabs frames from and trims video files; the media work is done by ffmpeg through FFMpegCore.
    /// </summary>
    public class VideoHelpers
    {
        public async Task<MetaData> GetVideoMetaData(string path)
        {
            var analysis = await FFProbe.AnalyseAsync(path);
            var video = analysis.PrimaryVideoStream;
            // A video recorded sideways is shown turned by 90 degrees, so its stored width is its
            // shown height.
            var turned = video != null && Math.Abs(video.Rotation) % 180 == 90;

            return new MetaData
            {
                VideoWidth = (turned ? video.Height : video?.Width) ?? 0,
                VideoHeight = (turned ? video.Width : video?.Height) ?? 0,
                Duration = analysis.Duration,
            };
        }

        /// <summary>
        /// The frame shown at the position as PNG bytes, or null when the file has no frame there. A
        /// position past the last frame gives the last frame, as the device's frame grabbers do.
        /// </summary>
        public async Task<byte[]> GetFrame(string path, TimeSpan position)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");

            try
            {
                await FFMpeg.Snapshot(path, file, null, position).ProcessAsynchronously(false);

                if (!File.Exists(file) && position > TimeSpan.Zero)
                {
                    var earlier = position > TimeSpan.FromSeconds(1) ? position - TimeSpan.FromSeconds(1) : TimeSpan.Zero;
                    await FFMpeg.Snapshot(path, file, null, earlier).ProcessAsynchronously(false);
                }

                return File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Writes the part from start to end of source to destination (H.264/AAC MP4) at the given
        /// size, frame rate and bit rates. Progress goes from 0 to 1; cancelling removes the
        /// partial file and throws TaskCanceledException.
        /// </summary>
        public async Task Trim(string source, string destination, TimeSpan start, TimeSpan end, CancellationToken token,
            IProgress<float> progress, VideoCompressionOptions video, AudioCompressOptions audio)
        {
            var length = end - start;
            // H.264 in 4:2:0 needs an even width and height.
            var width = video.Resolution.Width / 2 * 2;
            var height = video.Resolution.Height / 2 * 2;

            try
            {
                await FFMpegArguments
                    .FromFileInput(source, true, o => o.WithStartTime(start))
                    .OutputToFile(destination, true, o => o
                        .WithDuration(length)
                        .WithVideoCodec(VideoCodec.LibX264)
                        .WithVideoFilters(f => f.Scale(width, height))
                        .WithFrameRate(video.FrameRate)
                        .WithGopSize((int)Math.Round(video.FrameRate * video.KeyFrameInterval))
                        .WithVideoBitrate((int)(video.BitRate / 1000))
                        .WithCustomArgument("-pix_fmt yuv420p")
                        .WithAudioCodec(AudioCodec.Aac)
                        .WithAudioChannels(audio.Channels)
                        .WithAudioBitrate(audio.BitRate / 1000)
                        .WithFastStart())
                    .NotifyOnProgress(done => progress?.Report((float)Math.Min(1, done.TotalMilliseconds / length.TotalMilliseconds)))
                    .CancellableThrough(token)
                    .ProcessAsynchronously();
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
            }

            if (token.IsCancellationRequested)
            {
                File.Delete(destination);
                throw new TaskCanceledException();
            }

            progress?.Report(1);
        }
    }
}
