// WELTETIX.Misc.DirectShow: the DirectShow media types, structures and enums the other folders use.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.DirectShow
{
    /// <summary>
    /// A class, not a struct, so it is passed by reference and reaches native code as an
    /// AM_MEDIA_TYPE pointer. Field order must match that structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majortype;
        public Guid subtype;
        /// <summary>
        /// Marshalled as a 4-byte Win32 BOOL, not a 1-byte bool, so the offsets of the later fields
        /// line up.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)] public bool bFixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)] public bool bTemporalCompression;
        public uint lSampleSize;
        public Guid formattype;
        public IntPtr pUnk;
        public uint cbFormat;
        /// <summary>
        /// Points to cbFormat bytes of a format block whose layout is given by formattype, such as
        /// VideoInfoHeader or WaveFormatEx.
        /// </summary>
        public IntPtr pbFormat;
    }

    public static class MediaType
    {
        /// <summary>
        /// Video, Audio and Text end in the same -0000-0010-8000-00AA00389B71 suffix that Tag and
        /// FourCC build.
        /// </summary>
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
        public static readonly Guid Text = new Guid("73747874-0000-0010-8000-00AA00389B71");
        public static readonly Guid Subtitle = new Guid("E487EB08-6B26-4BE9-9DD3-993434D313FD");
        public static readonly Guid Stream = new Guid("E436EB83-524F-11CE-9F53-0020AF0BA770");
        public static readonly Guid Image = new Guid("5B0E4B8A-3F2D-4C3E-9F55-6A1C2E7D9B01");
    }

    public static class MediaSubType
    {
        /// <summary>
        /// The first four ASCII bytes become Data1 in machine byte order. On a little-endian
        /// machine "H264" gives Data1 0x34363248. Fewer than four characters make BitConverter
        /// throw, and extra characters are ignored.
        /// </summary>
        static Guid FourCC(string fcc) { return new Guid(BitConverter.ToInt32(System.Text.Encoding.ASCII.GetBytes(fcc), 0), 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71); }
        /// <summary>
        /// Puts a WAVE_FORMAT tag in Data1 over the fixed base suffix, so Tag(0x0055) is
        /// 00000055-0000-0010-8000-00AA00389B71.
        /// </summary>
        static Guid Tag(int formatTag) { return new Guid(formatTag, 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71); }

        public static readonly Guid Asf = new Guid("3DB80F90-9412-11D1-ADED-0000F8754B99");
        public static readonly Guid Avi = new Guid("E436EB88-524F-11CE-9F53-0020AF0BA770");
        public static readonly Guid WAVE = new Guid("E436EB8B-524F-11CE-9F53-0020AF0BA770");
        public static readonly Guid RGB32 = new Guid("E436EB7E-524F-11CE-9F53-0020AF0BA770");
        public static readonly Guid MPEG1Payload = new Guid("E436EB81-524F-11CE-9F53-0020AF0BA770");
        public static readonly Guid MPEG1Audio = new Guid("E436EB87-524F-11CE-9F53-0020AF0BA770");
        /// <summary>
        /// 0x0050 and 0x0055 are WAVE_FORMAT_MPEG and WAVE_FORMAT_MPEGLAYER3 in the WAVE_FORMAT
        /// enum. Change both together.
        /// </summary>
        public static readonly Guid MPEG1AudioPayload = Tag(0x0050);
        public static readonly Guid MP3 = Tag(0x0055);
        /// <summary>
        /// Same value as FormatTag.PCM.
        /// </summary>
        public static readonly Guid PCM = Tag(0x0001);
        public static readonly Guid WMA_V8 = Tag(0x0161);
        public static readonly Guid WMA_V9 = Tag(0x0162);
        public static readonly Guid MPEG4_Audio = Tag(0x00FF);
        public static readonly Guid MPEG2_VIDEO = new Guid("E06D8026-DB46-11CF-B4D1-00805F6CBBEA");
        public static readonly Guid MPEG2_AUDIO = new Guid("E06D802B-DB46-11CF-B4D1-00805F6CBBEA");
        public static readonly Guid DOLBY_AC3 = new Guid("E06D802C-DB46-11CF-B4D1-00805F6CBBEA");
        public static readonly Guid DVD_LPCM_AUDIO = new Guid("E06D8032-DB46-11CF-B4D1-00805F6CBBEA");
        public static readonly Guid DOLBY_EAC3 = new Guid("A7FB87AF-2D02-42FB-A4D4-05CD93843BDD");
        public static readonly Guid FLAC = FourCC("flac");
        public static readonly Guid OGG_Vorbis = new Guid("8D2FD10B-5841-4A6B-8905-588FEC1ADED9");
        public static readonly Guid H264_Video = FourCC("H264");
        public static readonly Guid MPEG4_Video = FourCC("MP4V");
        public static readonly Guid WMV3 = FourCC("WMV3");
        public static readonly Guid XVid = FourCC("XVID");
        public static readonly Guid DivX = FourCC("DIVX");
        public static readonly Guid Div3 = FourCC("DIV3");
        public static readonly Guid DivX4 = FourCC("DIV4");
        public static readonly Guid DivX5 = FourCC("DX50");
        // The TBone encoder's output profiles.
        public static readonly Guid MPEG1VideoCD = new Guid("E436EB85-524F-11CE-9F53-0020AF0BA770");
        /// <summary>
        /// These differ only in the last byte, and each id must stay distinct because profiles are
        /// told apart by Guid equality.
        /// </summary>
        public static readonly Guid MPEG1VideoCD_NTSC = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F01");
        public static readonly Guid MPEG2_SVCD = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F02");
        public static readonly Guid MPEG2_SVCD_NTSC = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F03");
        public static readonly Guid MPEG2_DVD = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F04");
        public static readonly Guid MPEG2_DVD_NTSC = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F05");
        public static readonly Guid MPEG2_DVDLP = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F06");
        public static readonly Guid MPEG2_DVDLP_NTSC = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F07");
        public static readonly Guid TBONE_MPEG4_SP = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F10");
        public static readonly Guid TBONE_MPEG4_SP_HW = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F11");
        public static readonly Guid TBONE_MPEG4_SP_DICAS = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F12");
        public static readonly Guid TBONE_MPEG4_PSP_SP = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F13");
        public static readonly Guid TBONE_MPEG4_PSP_HW = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F14");
        public static readonly Guid TBONE_MPEG4_DIVX_AVI = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F15");
        public static readonly Guid TBONE_H264_IPOD = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F16");
        public static readonly Guid TBONE_3GPP = new Guid("7B1A5E10-39C4-4F0B-A6E1-0C2B5D8E4F17");
    }

    public static class MediaFormatType
    {
        public static readonly Guid None = new Guid("0F6417D6-C318-11D0-A43F-00A0C9223196");
        public static readonly Guid VideoInfo = new Guid("05589F80-C356-11CE-BF01-00AA0055595A");
        public static readonly Guid VideoInfo2 = new Guid("F72A76A0-EB0A-11D0-ACE4-0000C0CC16BA");
        public static readonly Guid WaveEx = new Guid("05589F81-C356-11CE-BF01-00AA0055595A");
        public static readonly Guid MpegVideo = new Guid("05589F82-C356-11CE-BF01-00AA0055595A");
        public static readonly Guid Mpeg2Video = new Guid("E06D80E3-DB46-11CF-B4D1-00805F6CBBEA");
    }

    public static class MFServices
    {
        public static readonly Guid MR_VIDEO_RENDER_SERVICE = new Guid("1092A86C-AB1A-459A-A336-831FBC4D11FF");
    }

    /// <summary>
    /// Pack = 2 keeps the size at 18 bytes, as in WAVEFORMATEX. Default packing would pad it to 20
    /// and move anything that follows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct WaveFormatEx
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;
    }

    /// <summary>
    /// Total size is 40 bytes, 22 of them after wfx. That is the extra byte count wfx.cbSize
    /// describes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Mpeg1WaveFormat
    {
        public WaveFormatEx wfx;
        public ushort fwHeadLayer;
        public uint dwHeadBitrate;
        public ushort fwHeadMode;
        public ushort fwHeadModeExt;
        public ushort wHeadEmphasis;
        public ushort fwHeadFlags;
        public uint dwPTSLow;
        public uint dwPTSHigh;
    }

    /// <summary>
    /// 40 bytes. biSize holds that size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int biSize;
        public int biWidth;
        /// <summary>
        /// A positive height means a bottom-up image and a negative one means top-down.
        /// </summary>
        public int biHeight;
        public short biPlanes;
        public short biBitCount;
        /// <summary>
        /// Either a FOURCC or a BI_ constant such as the one in BICompression.
        /// </summary>
        public uint biCompression;
        public int biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public int biClrUsed;
        public int biClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int left, top, right, bottom; }

    /// <summary>
    /// bmiHeader sits at offset 48 (16 + 16 + 4 + 4 + 8). AvgTimePerFrame is in 100 ns units, so 25
    /// fps is 400000.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VideoInfoHeader
    {
        public RECT rcSource;
        public RECT rcTarget;
        public uint dwBitRate;
        public uint dwBitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader bmiHeader;
    }

    /// <summary>
    /// The extra six uints move bmiHeader to offset 72. Code that reads a format block must pick
    /// this struct only when formattype is VideoInfo2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VideoInfoHeader2
    {
        public RECT rcSource;
        public RECT rcTarget;
        public uint dwBitRate;
        public uint dwBitErrorRate;
        public long AvgTimePerFrame;
        public uint dwInterlaceFlags;
        public uint dwCopyProtectFlags;
        public uint dwPictAspectRatioX;
        public uint dwPictAspectRatioY;
        public uint dwControlFlags;
        public uint dwReserved2;
        public BitmapInfoHeader bmiHeader;
    }

    /// <summary>
    /// A class, so it reaches native code by reference. Right and bottom come from
    /// Rectangle.Right/Bottom, which are exclusive: Left + Width.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DsRect
    {
        public int left, top, right, bottom;
        public DsRect() { }
        public DsRect(Rectangle r) { left = r.Left; top = r.Top; right = r.Right; bottom = r.Bottom; }
    }

    /// <summary>
    /// Coordinates are fractions of the output, so (0, 0, 1, 1) is the whole area.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NormalizedRect
    {
        public float left, top, right, bottom;
        public NormalizedRect(float l, float t, float r, float b) { left = l; top = t; right = r; bottom = b; }
    }

    /// <summary>
    /// S_FALSE is a success code too. Test for failure with a negative value, not with != S_OK.
    /// </summary>
    public enum HResult { S_OK = 0, S_FALSE = 1 }

    public enum FilterStates { Stopped = 0, Paused = 1, Running = 2 }

    public enum EventCode
    {
        /// <summary>
        /// EndOfStream has the same value as Complete, so a switch cannot list both as separate
        /// cases.
        /// </summary>
        Complete = 0x01, UserAbort = 0x02, ErrorAbort = 0x03, EndOfStream = Complete,
        VideoSizeChanged = 0x0A, Paused = 0x0E, VMRRenderDeviceSet = 0x53,
        /// <summary>
        /// Lies in the range from 0x8000 reserved for application-defined events.
        /// </summary>
        OSDIconNotify = 0x8001
    }

    [Flags]
    public enum WindowStyle { Child = 0x40000000, ClipSiblings = 0x04000000, ClipChildren = 0x02000000 }

    /// <summary>
    /// NoPositioning is 0, so HasFlag(NoPositioning) is always true. Compare with == instead.
    /// </summary>
    [Flags]
    public enum AMSeekingSeekingFlags { NoPositioning = 0, AbsolutePos = 1, RelativePos = 2 }

    /// <summary>
    /// Disabled is 0. Test it with == rather than HasFlag.
    /// </summary>
    [Flags]
    public enum AMStreamSelectInfoFlags { Disabled = 0, Enabled = 1, Exclusive = 2 }

    /// <summary>
    /// Not a flags enum. Exactly one value is passed.
    /// </summary>
    public enum AMStreamSelectEnableFlags { DisableAll = 0, EnableOnly = 1, EnableAll = 2 }

    public enum VMRAspectRatioMode { None = 0, LetterBox = 1 }

    public enum VMR9AspectRatioMode { None = 0, LetterBox = 1 }

    [Flags]
    public enum VMR9Mode { Windowed = 1, Windowless = 2, Renderless = 4 }

    [Flags]
    public enum MFVideoAspectRatioMode { None = 0, PreservePicture = 1, PreservePixel = 2, NonLinearStretch = 4 }

    // Image codecs as subtype GUIDs whose first field is the BITMAPINFOHEADER biCompression value.
    public static class BICompression
    {
        /// <summary>
        /// Built like Tag, with Data1 set to the BI_JPEG compression value 4.
        /// </summary>
        public static readonly Guid BI_JPEG = new Guid(4, 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71);
    }

    public static class FormatTag
    {
        public const int PCM = 0x0001;
    }

    /// <summary>
    /// Channel modes for Mpeg1WaveFormat.fwHeadMode. They are bits and can be combined.
    /// </summary>
    [Flags]
    public enum ACM_MPEG { ACM_MPEG_STEREO = 1, ACM_MPEG_JOINTSTEREO = 2, ACM_MPEG_DUALCHANNEL = 4, ACM_MPEG_SINGLECHANNEL = 8 }

    public enum WAVE_FORMAT { WAVE_FORMAT_PCM = 0x0001, WAVE_FORMAT_MPEG = 0x0050, WAVE_FORMAT_MPEGLAYER3 = 0x0055 }
}
