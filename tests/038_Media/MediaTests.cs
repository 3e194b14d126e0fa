/*
 * Builds MPEG transport stream packets by hand and uses them to check the media helpers. The tests
 * cover PCR extraction from one packet, the segmenter's playlist for a file of such packets, the
 * volume curve, the page-path helpers and, through an external ffmpeg, a full transcode. Ts is the
 * shared source of packets. The segmenter test writes them into a temporary folder laid out as the
 * segmenter expects, starts it, polls until it reports valid, stops it and compares the playlist
 * it leaves behind. The ffmpeg test fails on a machine without the executable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WELTETIX.Misc.Media;
using Xunit;

namespace Tests.Media
{
    static class Ts
    {
        // One 188-byte transport packet; with pcrSeconds >= 0 it carries an adaptation field with that PCR.
        public static byte[] Packet(int pid, double pcrSeconds = -1)
        {
            var p = new byte[188];
            // Byte 0 is the sync byte. The 13-bit PID is split over the low five bits of byte 1
            // and all of byte 2. 0x10 in byte 3 marks a payload with no adaptation field and
            // continuity counter 0.
            p[0] = 0x47; p[1] = (byte)((pid >> 8) & 0x1F); p[2] = (byte)pid; p[3] = 0x10;
            if (pcrSeconds >= 0)
            {
                // The PCR base counts a 90 kHz clock, so 2.5 s gives 225000. The 27 MHz value read
                // back is base × 300 plus the 9-bit extension (here 0), which is 67,500,000.
                long b = (long)(pcrSeconds * 90000);
                // 0x30 adds an adaptation field before the payload; its length of 7 covers the
                // flags byte (0x10, PCR present) and the six PCR bytes.
                p[3] = 0x30; p[4] = 7; p[5] = 0x10;
                // The 33-bit base is stored big-endian from bit 32 down, with these four bytes
                // holding bits 32 to 1.
                p[6] = (byte)(b >> 25); p[7] = (byte)(b >> 17); p[8] = (byte)(b >> 9); p[9] = (byte)(b >> 1);
                // Bit 0 of the base goes to the top bit of byte 10. Six reserved one bits (0x7E)
                // follow, then a zero extension spread over the low bit of byte 10 and all of byte
                // 11.
                p[10] = (byte)(((b & 1) << 7) | 0x7E); p[11] = 0;
            }
            return p;
        }
    }

    public class TransportPacketTests
    {
        [Fact]
        public void GetPCRReadsTheAdaptationField()
        {
            long pcr = 0;
            Assert.True(TransportPacketHelper.GetPCR(new TransportPacket(Ts.Packet(0x100, 2.5), 0), ref pcr));
            // The long overload yields 27 MHz ticks, so 2.5 s must read back as 2.5 × 27,000,000.
            Assert.Equal(2.5 * 27000000, pcr);
            // Starting from MaxValue shows that the DateTime overload overwrites the value with
            // DateTime.MinValue plus the PCR time.
            DateTime t = DateTime.MaxValue;
            Assert.True(TransportPacketHelper.GetPCR(new TransportPacket(Ts.Packet(0x100, 2.5), 0), ref t));
            Assert.Equal(TimeSpan.FromSeconds(2.5), t - DateTime.MinValue);
        }

        [Fact]
        public void GetPCRIsFalseWithoutAdaptationField()
        {
            // A non-zero start value shows that a packet without an adaptation field leaves the
            // ref argument untouched.
            long pcr = 7;
            var tp = new TransportPacket(Ts.Packet(0x100), 0);
            Assert.Equal(0x100, tp.PID);
            Assert.False(TransportPacketHelper.GetPCR(tp, ref pcr));
            Assert.Equal(7, pcr);
        }
    }

    public class SegmenterTests
    {
        [Fact]
        public void PlaylistSegmentsFollowThePcrTimes()
        {
            // A fresh folder for each run serves as the segmenter's root; the .ts file path passed
            // to Addfile is resolved below it.
            string root = Path.Combine(Path.GetTempPath(), "seg" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "iTVCenter", "temp"));
            // each second: a PCR packet, a PAT packet (PID 0), 20 null packets; then padding
            using (var fs = File.Create(Path.Combine(root, "iTVCenter", "temp", "1_80.ts")))
            {
                // 13 blocks of 22 packets each, carrying PCRs of 1 to 13 s.
                for (int s = 0; s <= 12; s++)
                {
                    fs.Write(Ts.Packet(0x100, 1 + s), 0, 188);  // a PCR of 0 counts as none
                    fs.Write(Ts.Packet(0), 0, 188);
                    for (int i = 0; i < 20; i++) fs.Write(Ts.Packet(0x1FFF), 0, 188);
                }
                for (int i = 0; i < 60; i++) fs.Write(Ts.Packet(0x1FFF), 0, 188);
            }
            string m3u = Path.Combine(root, "1_80.m3u8");
            var segmenter = new Segmenter(root, m3u);
            // The file is named by its path below the root, written with forward slashes.
            segmenter.Addfile("/iTVCenter/temp/1_80.ts");
            segmenter.Run();
            // Waits up to 100 × 50 ms = 5 s for a valid playlist, then half a second more before
            // stopping; the playlist is read only after Stop.
            for (int i = 0; i < 100 && !segmenter.IsValid; i++) Thread.Sleep(50);
            Thread.Sleep(500);
            segmenter.Stop();
            string[] lines = File.ReadAllLines(m3u);
            // The folder is removed before the comparison, so a failing assert does not leave it
            // behind.
            Directory.Delete(root, true);

            // a segment ends with the PAT after the first PCR past 3, 6, 9 s from the first one (blocks 4, 7, 10)
            long p = 22 * 188;
            // The header expects a target duration of 3 s and a media sequence starting at 1.
            var expected = new List<string> { "#EXTM3U", "# WELTETIX-SEGMENTER", "#EXT-X-TARGETDURATION:3", "#EXT-X-MEDIA-SEQUENCE:1" };
            long offset = 0;
            // No fourth segment is expected: the last PCR, 13 s, is only 12 s past the first, not
            // beyond it.
            foreach (int s in new[] { 4, 7, 10 })
            {
                // A segment ends just after the PCR packet and the PAT of block s, where p is one
                // block of 22 × 188 = 4136 bytes. Block 4 gives 4 × 4136 + 376 = 16920, block 7
                // gives 29328 and block 10 gives 41736, so the sizes are 16920, 12408 and 12408.
                long end = s * p + 2 * 188;
                expected.Add("#EXTINF:3,");
                // Every entry points into the same .ts file, through the running offset o and the
                // segment size s.
                expected.Add(string.Format("/iTVCenter/Stream/1_80.ts?o={0}&s={1}", offset, end - offset));
                offset = end;
            }
            Assert.Equal(expected, lines);
        }
    }

    public class VolumeControlTests
    {
        [Fact]
        public void InverseUndoesConvert()
        {
            var vc = new VolumeControl(0, -100, 6);
            // The last argument of these asserts is the number of decimal places compared.
            Assert.Equal(0, vc.Convert(0.0), 6);
            Assert.Equal(-10000, vc.Convert(-10000.0), 6);
            // Inverse must undo Convert across the whole range, both ends included.
            foreach (double v in new[] { -10000.0, -7500, -5000, -1000, 0 })
                Assert.Equal(v, vc.Inverse(vc.Convert(v)), 6);
            Assert.True(vc.Convert(-5000.0) > -5000);  // logarithmic: half way is louder than linear
        }
    }

    public class TvUriPathTests
    {
        [Fact]
        public void BuildsAndParsesITVCenterUris()
        {
            string error = TvUriPath.UriError(TvError.Expired);
            Assert.Equal("/iTVCenter/Error.aspx?code=Expired", error);
            // Uri2FilePath drops the query string and keeps the page path.
            Assert.Equal("/iTVCenter/Error.aspx", TvUriPath.Uri2FilePath(error));

            string live = "http://192.168.0.2:8080" + TvUriPath.ChannelsGet + "?" + TvUriPath.ParamChannel + "=3";
            // An absolute URL with host, port and query still maps to the page path, and the page
            // title is that file name without its extension.
            Assert.Equal("/iTVCenter/LiveTV.aspx", TvUriPath.Uri2FilePath(live));
            Assert.Equal("LiveTV", TvUriPath.Uri2PageTitle(live));
            Assert.True(TvUriPath.IsTopPage(live));
            Assert.True(TvUriPath.IsMasterPage("/iTVCenter/settings.aspx"));
            Assert.False(TvUriPath.IsMasterPage(TvUriPath.Login));
            // A null URI is reported as not a top page rather than raising an error.
            Assert.False(TvUriPath.IsTopPage(null));
        }
    }
}

namespace Tests.Media
{
    public class FFMpegTests
    {
        [Fact]
        public void ConvertsAClipWithAPreset()
        {
            // The test needs the ffmpeg executable that the library locates; without it, the first
            // assert fails.
            Assert.True(FFMpeg.IsAvailable, "Debian's ffmpeg (installed by .ci/run)");
            Assert.Contains("iPhone.H264(320x240).stream.ffpreset", FFMpeg.Presets);

            string dir = Path.Combine(Path.GetTempPath(), "ffm" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string clip = Path.Combine(dir, "clip.mpg"), dest = Path.Combine(dir, "out.ts");
            // Generates a 1-second test clip (a 160x120, 10 fps test pattern with a sine tone) as
            // MPEG-2 video with MP2 audio, then waits for ffmpeg to exit before the clip is used.
            var make = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(FFMpeg.PathExecutable,
                "-nostdin -v error -f lavfi -i testsrc=duration=1:size=160x120:rate=10 -f lavfi -i sine=duration=1 -c:v mpeg2video -c:a mp2 " + clip) { UseShellExecute = false });
            make.WaitForExit();

            var ff = new FFMpeg();
            // The override replaces the preset's own -b value in place: the expected command line
            // carries -b "200k" between -s and -r.
            ff.OverloadParameters["b"] = "200k";
            ff.Source = clip; ff.Preset = "iPhone.H264(320x240).stream.ffpreset"; ff.Destination = dest;
            Assert.Equal("ts", ff.PresetDefaultFileExtension);
            // Source and destination are quoted, and -y lets ffmpeg overwrite an existing
            // destination.
            Assert.Equal("-i \"" + clip + "\" -vcodec libx264 -profile:v baseline -s 320x240 -b \"200k\" -r 25 -acodec aac -ab 64k -ar 44100 -ac 2 -f mpegts -y \"" + dest + "\"", ff.Commandline);

            Assert.True(ff.Start());
            // Waits at most 600 × 50 ms = 30 s for the transcode to end.
            for (int i = 0; i < 600 && ff.IsTranscoding; i++) Thread.Sleep(50);
            Assert.False(ff.IsTranscoding);
            Assert.Equal(0, ff.LastErrorCode);
            for (int i = 0; i < 40 && ff.Progress < 0.5; i++) Thread.Sleep(50);  // stderr may still be read after the exit
            Assert.True(ff.HasProgress && ff.Progress >= 0.5, "progress from ffmpeg's time=hh:mm:ss.xx");
            // The codec table comes from the same executable: it must list ac3 and have an h264
            // encoder.
            Assert.True(ff.CodecInfos.HasCodec("ac3"));
            Assert.True(ff.CodecInfos.GetFFMpegCodecInfo("h264").HasEncoder);
            byte[] ts = File.ReadAllBytes(dest);
            Directory.Delete(dir, true);
            // The output must consist of whole 188-byte packets, more than ten of them, and the
            // second packet must start with the 0x47 sync byte.
            Assert.True(ts.Length > 188 * 10 && ts.Length % 188 == 0);
            Assert.Equal(0x47, ts[188]);
        }
    }
}
