/*
 * Declares structs and enums whose layouts and int values mirror native COM and DirectShow
 * definitions, so they can be passed across interop calls. The structs use sequential layout with
 * 4-byte packing, so the managed field order and offsets line up with the native side. The enums
 * carry plain int values for pin direction, filter state, parameter settings, command ids and
 * notification ids.
 */
namespace CODEC.VRBox
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Field order and Pack=4 fix the offsets the native side reads, so reordering or repacking any
    /// struct in this file shifts every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagFRect
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }

    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagPOINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct _PinInfo
    {
        [MarshalAs(UnmanagedType.Interface)]
        public IBaseFilter pFilter;
        public _PinDirection dir;
        /// <summary>
        /// The name is marshalled inline as a 128-element array of 16-bit characters rather than as
        /// a pointer, so SizeConst is part of the struct's size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=128)]
        public ushort[] achName;
    }

    [StructLayout(LayoutKind.Sequential, Pack=4)]
    [ComConversionLoss]
    public struct _AMMediaType
    {
        public Guid majortype;
        public Guid subtype;
        public int bFixedSizeSamples;
        public int bTemporalCompression;
        public uint lSampleSize;
        public Guid formattype;
        [MarshalAs(UnmanagedType.IUnknown)]
        public object        pUnk;
        /// <summary>
        /// This is the byte count of the format block that pbFormat points to; the struct holds
        /// only the block's address, not the block itself.
        /// </summary>
        public uint cbFormat;
        [ComConversionLoss]
        public IntPtr pbFormat;
    }

    public enum _PinDirection : int
    {
        PINDIR_INPUT = 0,
        PINDIR_OUTPUT = 1
    }

    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct _FilterInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=128)]
        public ushort[] achName;
        [MarshalAs(UnmanagedType.Interface)]
        public IFilterGraph pGraph;
    }

    public enum _FilterState : int
    {
        State_Stopped = 0,
        State_Paused = 1,
        State_Running = 2
    }

    /// <summary>
    /// One enum holds the values of several parameter groups, so numbers repeat across groups:
    /// VMRVersion_UseInstance, OsdMode_UseVMR and DeinterlaceMode_VMR are all 0. Which meaning
    /// applies depends on the command the value is sent with.
    /// </summary>
    public enum __ParValues : int
    {
        VMRVersion_UseInstance = 0,
        VMRVersion_UsePcle = 1,
        VMRVersion_UseVMR7 = 7,
        VMRVersion_UseVMR9 = 9,
        VMRVersion_UseEVR = 10,
        OsdMode_UseVMR = 0,
        OsdMode_UsePcle = 1,
        OsdMode_NotUse = 2,
        OsdclrSrcKey_NotUse = -16777216,
        DeinterlaceMode_VMR = 0,
        DeinterlaceMode_Scaler = 1,
        DeinterlaceMode_Named = 2,
        /// <summary>
        /// Both spellings map to 3, so they compare equal.
        /// </summary>
        DeinterlacedMode_NotUse = 3,
        DeinterlaceMode_NotUse = 3,
        DeinterlaceMode_UseInstance = 4,
        DeinterlaceFmt_Weave = -1,
        DeinterlaceFmt_BOB = 0,
        DeinterlaceFmt_Interpolated = 1,
        DeinterlaceFmt_Filtered = 2,
        DeinterlaceFmt_Object = 3
    }

    /// <summary>
    /// Command ids fall into three ranges. General commands run consecutively from 196608, OSD
    /// commands start 256 higher at 196864, and monitor commands start 512 higher at 197120. Each
    /// *Base name equals the first id of its range, and ManagerId and UBase also equal 196608.
    /// </summary>
    public enum __CmdID : int
    {
        VRBoxCmd_Base = 196608,
        VRBoxCmd_ManagerId = 196608,
        VRBoxCmd_PlayHWND = 196609,
        VRBoxCmd_VMRVersion = 196610,
        VRBoxCmd_VMRMode = 196611,
        VRBoxCmd_VMRStreams = 196612,
        VRBoxCmd_DeinterlaceMode = 196613,
        VRBoxCmd_DeinterlaceFmt = 196614,
        VRBoxCmd_UpdateWindow = 196615,
        VRBoxCmd_DisplayModeChanged = 196616,
        VRBoxCmd_MonitorID = 196617,
        VRBoxCmd_Border = 196618,
        VRBoxCmd_AspectRatioMode = 196619,
        VRBoxCmd_Brightness = 196620,
        VRBoxCmd_Contrast = 196621,
        VRBoxCmd_Saturation = 196622,
        VRBoxCmd_Hue = 196623,
        VRBoxCmd_OvrKeyColor = 196624,
        VRBoxCmd_RepaintVideo = 196625,
        VRBoxCmd_AspectRatio = 196626,
        VRBoxCmd_OsdBase = 196864,
        VRBoxCmd_OsdMode = 196864,
        VRBoxCmd_OsdEnable = 196865,
        VRBoxCmd_OsdclrSrcKey = 196866,
        VRBoxCmd_OsdAlpha = 196867,
        VRBoxCmd_MixerPrefs = 196868,
        VRBoxCmd_NormXDest = 196869,
        VRBoxCmd_NormYDest = 196870,
        VRBoxCmd_NormDestWidth = 196871,
        VRBoxCmd_NormDestHeight = 196872,
        VRBoxCmd_MonitorBase = 197120,
        VRBoxCmd_MonName = 197120,
        VRBoxCmd_MonDescription = 197121,
        VRBoxCmd_MonHandle = 197122,
        VRBoxCmd_MonFlags = 197123,
        VRBoxCmd_MonTop = 197124,
        VRBoxCmd_MonLeft = 197125,
        VRBoxCmd_MonWidth = 197126,
        VRBoxCmd_MonHeight = 197127,
        VRBoxCmd_MonVendorId = 197128,
        VRBoxCmd_MonDeviceId = 197129,
        VRBoxCmd_MonSubSysId = 197130,
        VRBoxCmd_UBase = 196608
    }

    /// <summary>
    /// All six names share 36865, so a switch over this enum can hold only one case label for them.
    /// </summary>
    public enum __NotifyID : int
    {
        NotifyBase_L = 36865,
        NotifyBase_LL = 36865,
        NotifyBase_df = 36865,
        NotifyBase_str = 36865,
        NotifyBase_guid = 36865,
        NotifyBase_obj = 36865
    }

}
