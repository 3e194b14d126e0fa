/*
 * Clips generates media files with the ffmpeg command line for these and other tests.
 * MediaDetectTests runs detection on a video, an MP3, a JPEG, an MP3 with cover art and a DivX
 * AVI. It checks stream properties, thumbnails, device support and tags, and requires detection to
 * throw on a text file with a media extension.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using WELTETIX.BaseMedia;
using WELTETIX.Misc.DirectShow;
using WELTETIX.Mobile;
using Xunit;

namespace Tests.MediaInfoNET
{
    public static class Clips
    {
        // Makes a file with Debian's ffmpeg from lavfi sources (testsrc, sine).
        public static string Make(string dir, string name, string args)
        {
            // Creates the directory first, so callers may pass one that does not exist yet.
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            // -y overwrites an existing file of that name and -nostdin keeps ffmpeg off standard
            // input; the quoted output path comes last, after the caller's arguments.
            using (Process p = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -v error -y " + args + " \"" + path + "\"") { UseShellExecute = false }))
                p.WaitForExit();
            // Success is judged by the file existing, not by the exit code.
            Assert.True(File.Exists(path), "ffmpeg made " + name);
            return path;
        }

        /// <summary>
        /// Two seconds of 320x180 H.264 at 25 fps with AAC sound, saved as clip.mp4.
        /// </summary>
        public static string Video(string dir) { return Make(dir, "clip.mp4", "-f lavfi -i testsrc=duration=2:size=320x180:rate=25 -f lavfi -i sine=duration=2 -c:v libx264 -pix_fmt yuv420p -c:a aac"); }
    }

    public class MediaDetectTests
    {
        [Fact]
        public void DetectsVideoAudioAndImage()
        {
            string dir = Path.Combine(Path.GetTempPath(), "md" + Guid.NewGuid().ToString("N"));
            var video = (VideoItem)MediaDetect.CreateMediaItemFromFile(Clips.Video(dir));
            Assert.Equal(MediaTypes.Video, video.MediaType);
            Assert.Equal(320, video.vWidth);
            Assert.Equal(180, video.vHeight);
            Assert.Equal(25, video.vFrameRate, 1);
            // Durations are in 100-nanosecond units: the 2-second clip is 20,000,000, allowed
            // 1,000,000 either way.
            Assert.InRange(video.vDuration, 19000000, 21000000);
            Assert.Equal(MediaSubType.H264_Video, video.vStreamSubtype);
            // 44100 Hz is the sine source's default rate, since no rate is given.
            Assert.Equal(44100, video.aSampleRate);
            Assert.Equal("clip", video.Name);

            var audio = (AudioItem)MediaDetect.CreateMediaItemFromFile(Clips.Make(dir, "tone.mp3", "-f lavfi -i sine=duration=1 -c:a libmp3lame -b:a 128k -metadata title=Tone"));
            Assert.Equal(MediaTypes.Audio, audio.MediaType);
            Assert.Equal(MediaSubType.MPEG1Audio, audio.FileSubtype);
            Assert.Equal(128000, audio.aBitRate);
            // One second gives 10,000,000 in the same units.
            Assert.InRange(audio.aDuration, 9000000, 11000000);

            var image = (ImageItem)MediaDetect.CreateMediaItemFromFile(Clips.Make(dir, "pic.jpg", "-f lavfi -i testsrc=size=64x48 -frames:v 1"));
            Assert.Equal(MediaTypes.Image, image.MediaType);
            Assert.Equal(64, image.iWidth);
            Assert.Equal(4, image.iCompressionType);

            using (var thumbs = new ThumbnailProvider())
            using (Image thumb = thumbs.CreateThumbnail(video, new Size(160, 160)))
                Assert.Equal(160, thumb.Width);

            // an MP3 with a front cover (an attached picture, no video stream): its thumbnail is the cover
            IPMediaItem covered = MediaDetect.CreateMediaItemFromFile(Clips.Make(dir, "covered.mp3", "-f lavfi -i sine=duration=1 -i \"" + image.StoragePath + "\" -map 0 -map 1 -c:a libmp3lame -c:v copy -disposition:v attached_pic"));
            Assert.Equal(MediaTypes.Audio, covered.MediaType);
            using (var thumbs = new ThumbnailProvider())
            using (Image thumb = thumbs.CreateThumbnail(covered))
                Assert.Equal(new Size(64, 48), thumb.Size);

            // DivX with MP3 in AVI (WAVE_FORMAT_MPEGLAYER3), what the Archos players take
            var avi = (VideoItem)MediaDetect.CreateMediaItemFromFile(Clips.Make(dir, "divx.avi", "-f lavfi -i testsrc=duration=1:size=320x240:rate=25 -f lavfi -i sine=duration=1 -c:v mpeg4 -vtag DIVX -c:a libmp3lame"));
            Assert.Equal(MediaSubType.MP3, avi.aStreamSubtype);
            Assert.True(TranscodeCheckerHelper.GetDeviceTranscodeChecker().Single(c => c.GroupID == DeviceGroupIDs.ArchosAV500).IsSupported(avi));

            var tags = new MediaTag();
            tags.ReadFromFile(audio.StoragePath, MediaTag.Flags.Clear);
            Assert.Equal("Tone", tags.GetTag(MediaTag.Tags.Title));

            File.WriteAllText(Path.Combine(dir, "noise.mpg"), "not a clip");
            // Any exception type passes.
            Assert.ThrowsAny<Exception>(() => MediaDetect.CreateMediaItemFromFile(Path.Combine(dir, "noise.mpg")));
            Directory.Delete(dir, true);
        }
    }
}
