// Stands in for the TBone media engine's file parser: asks Debian's ffprobe/ffmpeg about a media file and describes
// its streams as DirectShow media types (AMMediaType with VIDEOINFOHEADER / WAVEFORMATEX blocks).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace WELTETIX.Misc.DirectShow.TBone
{
    internal static class FFProbe
    {
        internal const int VFW_E_UNKNOWN_FILE_TYPE = unchecked((int)0x80040240), VFW_E_INVALIDSUBTYPE = unchecked((int)0x80040248);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        // DirectShow subtypes the engine reports and DirectShow (011) does not name.
        static readonly Guid MPEG1System = new Guid("E436EB84-524F-11CE-9F53-0020AF0BA770"), RGB24 = new Guid("E436EB7D-524F-11CE-9F53-0020AF0BA770"),
            MJPG = new Guid("47504A4D-0000-0010-8000-00AA00389B71"), PNG = new Guid("20474E50-0000-0010-8000-00AA00389B71");

        internal static string Quote(string s) { return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }

        internal static Process Start(string exe, string args, bool redirect)
        {
            // ffmpeg's errors (-v error) go to this process's stderr; only stdout is read (probe text, -progress).
            return Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = redirect, RedirectStandardInput = true });
        }

        internal static int Run(string exe, string args, out string output)
        {
            using (Process p = Start(exe, args, true))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        // ffprobe's flat output (streams.stream.0.codec_type="video", format.tags.title="...") as a dictionary.
        internal static Dictionary<string, string> Probe(string path)
        {
            string text;
            if (!System.IO.File.Exists(path) || Run("ffprobe", "-v error -show_format -show_streams -of flat " + Quote(path), out text) != 0)
                throw new COMException("ffprobe cannot read " + path, VFW_E_UNKNOWN_FILE_TYPE);
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in text.Split('\n'))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    d[line.Substring(0, i)] = line.Substring(i + 1).Trim().Trim('"');
            }
            return d;
        }

        internal static string Get(Dictionary<string, string> d, string key) { string v; return d.TryGetValue(key, out v) ? v : ""; }

        internal static double Num(Dictionary<string, string> d, string key)
        {
            string v = Get(d, key);
            int slash = v.IndexOf('/');
            double a, b;
            if (slash > 0)
                return double.TryParse(v.Substring(0, slash), NumberStyles.Float, Inv, out a) && double.TryParse(v.Substring(slash + 1), NumberStyles.Float, Inv, out b) && b != 0 ? a / b : 0;
            return double.TryParse(v, NumberStyles.Float, Inv, out a) ? a : 0;
        }

        // Duration in 100 ns units.
        internal static long Duration(Dictionary<string, string> d) { return (long)(Num(d, "format.duration") * 1e7); }

        static readonly string[] ImageCodecs = { "png", "mjpeg", "bmp", "gif", "tiff", "webp" };

        internal static bool IsImage(Dictionary<string, string> d)
        {
            string fmt = Get(d, "format.format_name");
            return Get(d, "format.nb_streams") == "1" && Array.IndexOf(ImageCodecs, Get(d, "streams.stream.0.codec_name")) >= 0
                && (fmt.EndsWith("_pipe") || fmt == "image2" || fmt == "gif");
        }

        internal static Guid ContainerSubtype(Dictionary<string, string> d)
        {
            string fmt = Get(d, "format.format_name");
            if (fmt == "avi") return MediaSubType.Avi;
            if (fmt == "asf") return MediaSubType.Asf;
            if (fmt == "wav") return MediaSubType.WAVE;
            if (fmt == "mp3") return MediaSubType.MPEG1Audio;
            if (fmt == "flac") return MediaSubType.FLAC;
            if (fmt == "ogg") return MediaSubType.OGG_Vorbis;
            if (fmt.StartsWith("mov,")) return Get(d, "format.nb_streams") == "1" && Get(d, "streams.stream.0.codec_type") == "audio" ? MediaSubType.MPEG4_Audio : MediaSubType.MPEG4_Video;
            if (fmt.StartsWith("mpeg")) return MPEG1System;
            return Guid.Empty;
        }

        static Guid CodecSubtype(string codec)
        {
            switch (codec)
            {
                case "mp1": case "mp2": case "mp3": return MediaSubType.MPEG1AudioPayload;
                case "aac": return MediaSubType.MPEG4_Audio;
                case "ac3": return MediaSubType.DOLBY_AC3;
                case "flac": return MediaSubType.FLAC;
                case "vorbis": return MediaSubType.OGG_Vorbis;
                case "wmav1": case "wmav2": return MediaSubType.WMA_V8;
                case "h264": return MediaSubType.H264_Video;
                case "mpeg4": return MediaSubType.MPEG4_Video;
                case "mpeg2video": return MediaSubType.MPEG2_VIDEO;
                case "mpeg1video": return MediaSubType.MPEG1Payload;
                case "wmv3": return MediaSubType.WMV3;
                case "png": return PNG;
                case "mjpeg": return MJPG;
                case "bmp": return RGB24;
            }
            return codec.StartsWith("pcm_") ? MediaSubType.PCM : Guid.Empty;
        }

        // The engine reports a FOURCC in reversed byte order (DIVX as XVID, MP43 as 34PM); MPEG-4 video in MP4 as MPG4.
        static int FourCC(string s)
        {
            byte[] b = Encoding.ASCII.GetBytes(s == "MP4V" ? "MPG4" : s);
            Array.Reverse(b);
            return b.Length == 4 ? BitConverter.ToInt32(b, 0) : 0;
        }

        // The media type of stream i (an image's single picture when major is MediaType.Image).
        internal static AMMediaType StreamType(Dictionary<string, string> d, int i, Guid major)
        {
            string p = "streams.stream." + i + ".";
            string codec = Get(d, p + "codec_name");
            // MP3 that the container tags WAVE_FORMAT_MPEGLAYER3 (AVI) is reported as such, other MPEG audio as WAVE_FORMAT_MPEG
            bool layer3 = codec == "mp3" && Get(d, p + "codec_tag") == "0x0055";
            AMMediaType mt = new AMMediaType { subtype = layer3 ? MediaSubType.MP3 : CodecSubtype(codec), bFixedSizeSamples = true };
            if (Get(d, p + "codec_type") == "video")
            {
                VideoInfoHeader v = new VideoInfoHeader();
                double fps = Num(d, p + "avg_frame_rate");
                v.AvgTimePerFrame = fps > 0 ? (long)(1e7 / fps) : 0;
                v.dwBitRate = (uint)Num(d, p + "bit_rate");
                v.bmiHeader.biSize = Marshal.SizeOf(typeof(BitmapInfoHeader));
                v.bmiHeader.biWidth = (int)Num(d, p + "width");
                v.bmiHeader.biHeight = (int)Num(d, p + "height");
                v.bmiHeader.biPlanes = 1;
                v.bmiHeader.biBitCount = 24;
                string tag = Get(d, p + "codec_tag_string");
                v.bmiHeader.biCompression = codec == "mjpeg" ? 4u : codec == "png" ? 5u : codec == "bmp" ? 0u : (uint)FourCC(tag.ToUpperInvariant());
                string[] sar = Get(d, p + "sample_aspect_ratio").Split(':');
                if (sar.Length == 2 && sar[0] != "0")
                {
                    v.bmiHeader.biXPelsPerMeter = int.Parse(sar[1], Inv) * 1000;
                    v.bmiHeader.biYPelsPerMeter = int.Parse(sar[0], Inv) * 1000;
                }
                mt.majortype = major == MediaType.Image || Get(d, p + "disposition.attached_pic") == "1" ? MediaType.Image : MediaType.Video; // a cover is no video
                mt.formattype = MediaFormatType.VideoInfo;
                mt.cbFormat = (uint)Marshal.SizeOf(v);
                mt.pbFormat = Marshal.AllocCoTaskMem((int)mt.cbFormat);
                Marshal.StructureToPtr(v, mt.pbFormat, false);
            }
            else if (Get(d, p + "codec_type") == "audio")
            {
                Mpeg1WaveFormat m = new Mpeg1WaveFormat();
                m.wfx.wFormatTag = (ushort)(layer3 ? 0x55 : codec == "mp1" || codec == "mp2" || codec == "mp3" ? 0x50 : codec.StartsWith("pcm_") ? 1 : codec == "aac" ? 0xFF : 0);
                m.wfx.nChannels = (ushort)Num(d, p + "channels");
                m.wfx.nSamplesPerSec = (uint)Num(d, p + "sample_rate");
                m.wfx.wBitsPerSample = (ushort)(Num(d, p + "bits_per_sample") > 0 ? Num(d, p + "bits_per_sample") : Num(d, p + "bits_per_raw_sample") > 0 ? Num(d, p + "bits_per_raw_sample") : 16);
                m.wfx.nBlockAlign = (ushort)(m.wfx.nChannels * m.wfx.wBitsPerSample / 8);
                double rate = Num(d, p + "bit_rate") > 0 ? Num(d, p + "bit_rate") : Num(d, "format.bit_rate");
                m.wfx.nAvgBytesPerSec = (uint)(rate / 8);
                m.fwHeadLayer = (ushort)(codec == "mp1" ? 1 : codec == "mp2" ? 2 : 4);
                m.dwHeadBitrate = (uint)rate;
                mt.majortype = MediaType.Audio;
                mt.formattype = MediaFormatType.WaveEx;
                mt.cbFormat = (uint)Marshal.SizeOf(m);
                mt.pbFormat = Marshal.AllocCoTaskMem((int)mt.cbFormat);
                Marshal.StructureToPtr(m, mt.pbFormat, false);
            }
            else
                mt.majortype = MediaType.Text;
            return mt;
        }
    }

    // The streams of a file (IAMStreamSelect as the TBone importer and player hand it out).
    internal class StreamSelect : IAMStreamSelect
    {
        readonly Dictionary<string, string> m_Info;
        readonly int m_Count;
        internal StreamSelect(Dictionary<string, string> info) { m_Info = info; m_Count = (int)FFProbe.Num(info, "format.nb_streams"); }

        public int Count(out uint pcStreams) { pcStreams = (uint)m_Count; return 0; }

        public int Info(int lIndex, ref AMMediaType ppmt, ref int pdwFlags, ref int plcid, ref int pdwGroup, ref string ppszName, ref object ppObject, ref object ppUnk)
        {
            if (lIndex < 0 || lIndex >= m_Count)
                return unchecked((int)0x80070057);
            ppmt = FFProbe.StreamType(m_Info, lIndex, Guid.Empty);
            pdwFlags = (int)AMStreamSelectInfoFlags.Enabled;
            pdwGroup = ppmt.majortype == MediaType.Audio ? 1 : 0;
            ppszName = FFProbe.Get(m_Info, "streams.stream." + lIndex + ".codec_long_name");
            return 0;
        }

        public int Enable(int lIndex, uint dwFlags) { return 0; }
    }
}
