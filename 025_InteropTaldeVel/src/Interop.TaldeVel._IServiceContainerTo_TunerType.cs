/*
 * COM interop declarations that the runtime reads to marshal calls and data to and from unmanaged
 * code: three IUnknown-based interfaces called through vtable slots, one IDispatch event interface
 * called by DispId, one ComVisible(false) delegate per event method, and enums and structs whose
 * values and layouts must match the native side. None of it runs code; GUIDs, interface kinds,
 * method order, DispIds, enum values and StructLayout settings together form the binary contract,
 * so reordering or renumbering anything changes what native code sees. Many enums append alias
 * members that reuse earlier values and add no new ones.
 */
namespace Interop.TaldeVel {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// InterfaceType(1) is ComInterfaceType.InterfaceIsIUnknown, so each method maps to a vtable
    /// slot by declaration order after IUnknown's three; AddService must stay before RemoveService.
    /// Casting a COM object to this interface performs QueryInterface with the Guid above, and a
    /// mismatch surfaces as InvalidCastException.
    /// </summary>
    [Guid("D2BF8759-4ACA-41B0-815A-3FEC06E5C4B9")]
    [TypeLibType(128)]
    [InterfaceType(1)]
    [ComImport()]
    public interface _IServiceContainer {
        /// <summary>
        /// The service GUID is passed by reference, so the native side receives a pointer to the
        /// caller's variable. pService is marshaled as a raw IUnknown, so any COM-callable object
        /// can be passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddService(
                        ref System.Guid pGuidService, 
                        [MarshalAs(UnmanagedType.IUnknown)]
                        object pService);
        
        /// <summary>
        /// Takes only the GUID key, passed by reference the same way as in AddService.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RemoveService(
                           ref System.Guid pGuidService);
    }

    
    /// <summary>
    /// InterfaceType(2) is InterfaceIsIDispatch, so calls are routed through IDispatch.Invoke by
    /// the DispId on each method, not by slot order. Methods may be reordered, but each of the
    /// numbers 10 to 16 must stay on its method.
    /// </summary>
    [Guid("6AEF9252-6A99-43A6-B1DE-52F054A3C996")]
    [TypeLibType(4096)]
    [InterfaceType(2)]
    [ComImport()]
    public interface _ITunerConnectionEvents3 {
        /// <summary>
        /// Channel arrives as an IDispatch-marshaled object, so its members are reached late-bound;
        /// OnChannelChangeEnd3, OnChannelFound3 and OnTuned3 receive their argument the same way.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnChannelChangeBegin3(
                                   [In(), 
                                    MarshalAs(UnmanagedType.IDispatch)]
                                   object Channel);
        
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnChannelChangeEnd3(
                                 [In(), 
                                  MarshalAs(UnmanagedType.IDispatch)]
                                 object Channel);
        
        /// <summary>
        /// The scan begin and end notifications carry no arguments.
        /// </summary>
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnChannelScanBegin3();
        
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnChannelScanEnd3();
        
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnChannelFound3(
                             [In(), 
                              MarshalAs(UnmanagedType.IDispatch)]
                             object Channel);
        
        /// <summary>
        /// Unlike the other methods, the parameter is marshaled as UnmanagedType.Interface, so it
        /// arrives typed as IScanInfo rather than as object.
        /// </summary>
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnScanInfoUpdate3(
                               [In(), 
                                MarshalAs(UnmanagedType.Interface)]
                               IScanInfo scaninfo);
        
        [DispId(16)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnTuned3(
                      [In(), 
                       MarshalAs(UnmanagedType.IDispatch)]
                      object tuneinfo);
    }
    
    
    /// <summary>
    /// ComVisible(false) keeps these delegates out of COM. Each one copies the parameters and
    /// MarshalAs settings of the event method named after the underscore, so a signature change
    /// there must be mirrored here.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ITunerConnectionEvents3_OnChannelChangeBegin3EventHandler(
        [In()]
        [MarshalAs(UnmanagedType.IDispatch)]
        object Channel);
    
    
    [ComVisible(false)]
    public delegate void _ITunerConnectionEvents3_OnChannelChangeEnd3EventHandler(
        [In()]
        [MarshalAs(UnmanagedType.IDispatch)]
        object Channel);
    
    
    [ComVisible(false)]
    public delegate void _ITunerConnectionEvents3_OnChannelFound3EventHandler(
        [In()]
        [MarshalAs(UnmanagedType.IDispatch)]
        object Channel);
    
    
    /// <summary>
    /// Parameterless, matching OnChannelScanBegin3 and OnChannelScanEnd3.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ITunerConnectionEvents3_OnChannelScanBegin3EventHandler();
    
    
    [ComVisible(false)]
    public delegate void _ITunerConnectionEvents3_OnChannelScanEnd3EventHandler();
    
    
    /// <summary>
    /// Keeps the Interface marshaling of OnScanInfoUpdate3 rather than the IDispatch used by the
    /// other handlers.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ITunerConnectionEvents3_OnScanInfoUpdate3EventHandler(
        [In()]
        [MarshalAs(UnmanagedType.Interface)]
        IScanInfo scaninfo);
    
    
    [ComVisible(false)]
    public delegate void _ITunerConnectionEvents3_OnTuned3EventHandler(
        [In()]
        [MarshalAs(UnmanagedType.IDispatch)]
        object tuneinfo);
    
    /// <summary>
    /// IUnknown-based, so its four methods occupy vtable slots in this order.
    /// </summary>
    [Guid("34E5B0F1-78DC-496E-BC75-F25273BCC774")]
    [TypeLibType(128)]
    [InterfaceType(1)]
    [ComImport()]
    public interface _IWindowDestination {
        /// <summary>
        /// The window handle is a 32-bit int; ComAliasName only records the type-library name for
        /// tools and does not change marshaling.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnWindowAttach(
                            [In()]
                            [ComAliasName("stdole.OLE_HANDLE")]
                            int hwnd);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnWindowSize(
                          [In()]
                          int NewWidth, 
                          [In()]
                          int NewHeight);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnWindowPaint(
                           [In()]
                           [ComAliasName("stdole.OLE_HANDLE")]
                           int hDC);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnDisplayModeChanged();
    }
    
    /// <summary>
    /// .NET does not carry base-interface methods into a derived COM interface's vtable, so the
    /// four _IWindowDestination methods are redeclared first, in the base's order, to fill the same
    /// slots, and OnWindowPos and OnWindowState follow them. Removing or reordering a redeclared
    /// method shifts every later slot.
    /// </summary>
    [Guid("6BEDB077-C4D3-4B19-8B2C-B3BD27AC1D2F")]
    [InterfaceType(1)]
    [TypeLibType(128)]
    [ComImport()]
    public interface _IWindowDestination3 : Interop.TaldeVel._IWindowDestination {
        /// <summary>
        /// Calls made through an _IWindowDestination3 reference bind to these redeclarations, and
        /// calls through the base reference bind to the base's own slots.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnWindowAttach(
                            [In()]
                            [ComAliasName("stdole.OLE_HANDLE")]
                            int hwnd);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnWindowSize(
                          [In()]
                          int NewWidth, 
                          [In()]
                          int NewHeight);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnWindowPaint(
                           [In()]
                           [ComAliasName("stdole.OLE_HANDLE")]
                           int hDC);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnDisplayModeChanged();
        
        /// <summary>
        /// Extends OnWindowSize with a position, taking four ints in x, y, width, height order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnWindowPos(
                         [In()]
                         int NewX, 
                         [In()]
                         int NewY, 
                         [In()]
                         int NewWidth, 
                         [In()]
                         int NewHeight);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnWindowState(
                           [In()]
                           uint State, 
                           [In()]
                           uint Mask);
    }
    
    /// <summary>
    /// Values come in runs (12288–12291, 12304–12305, 12320–12325, 12336–12343), and the numbers
    /// between runs have no member. A cast from int never checks this, so an incoming value needs
    /// Enum.IsDefined before it is trusted.
    /// </summary>
    public enum _MediaStreamProperty {
        
        propMediaStreamId = 12288,
        
        propMediaStreamType = 12289,
        
        propMediaStreamScrambled = 12290,
        
        propMediaStreamClone = 12291,
        
        propMediaStreamPid = 12304,
        
        propMediaStreamStreamType = 12305,
        
        propMediaStreamLanguageCode = 12320,
        
        propMediaStreamAudioType = 12321,
        
        propMediaStreamTeletextType = 12322,
        
        propMediaStreamSubtitleType = 12323,
        
        propMediaStreamSubtitlePage = 12324,
        
        propMediaStreamAncillaryPage = 12325,
        propMediaStreamControlCommand = 12336,
        propMediaStreamStreamMode = 12337,
        propMediaStreamBlockCollect = 12338,
        propMediaStreamNotMuxed = 12339,
        propMediaStreamComponentTag = 12340,
        propMediaStreamEventPid = 12341,
        propMediaStreamTeletextValid = 12342,
        propMediaStreamObject = 12343,
        // Names callers use.
        MEDIA_SUPER_TYPE = propMediaStreamType, MEDIA_FORMAT_TYPE = propMediaStreamStreamType, PID = propMediaStreamPid, LANGUAGE_TYPE = propMediaStreamLanguageCode,
        /// <summary>
        /// These aliases add no values: each shares its number with a prop member, so Enum.GetName
        /// or ToString may return either name, while Enum.Parse accepts both; compare by value.
        /// </summary>
        CONTROL_COMMAND = propMediaStreamControlCommand, STREAM_MODE = propMediaStreamStreamMode, BLOCK_COLLECT = propMediaStreamBlockCollect, NOT_MUXED = propMediaStreamNotMuxed,
        COMPONENT_TAG = propMediaStreamComponentTag, EVENT_PID = propMediaStreamEventPid, IS_TELETEXT_VALID = propMediaStreamTeletextValid, MEDIA_STREAM_OBJECT = propMediaStreamObject,
    }
    
    /// <summary>
    /// Values 3 to 9 have no member.
    /// </summary>
    public enum _MediaStreamType {
        
        mediaAnalogVideo = 0,
        
        mediaAnalogAudio = 1,
        
        mediaAnalogTeletext = 2,
        
        mediaMpeg2Video = 10,
        
        mediaMpeg4Video = 11,
        
        mediaMpeg4AvcVideo = 12,
        
        mediaMpeg2Audio = 13,
        
        mediaAc3Audio = 14,
        
        mediaDvbTeletext = 15,
        
        mediaDvbSubtitle = 16,
        
        mediaDvbClosedCaption = 17,
        
        mediaEAc3Audio = 18,
        mediaLpcmAudio = 19,
        mediaDtsHdAudio = 20,
        mediaMpeg1Video = 21,
        mediaBbcTeletext = 22,
        mediaBitmapSubtitle = 23,
        mediaMpeg1Audio = 24,
        // Names callers use.
        StreamTypeVideoMpeg1 = mediaMpeg1Video, StreamTypeVideoMpeg2 = mediaMpeg2Video, StreamTypeVideoMpeg4 = mediaMpeg4Video, StreamTypeVideoH264 = mediaMpeg4AvcVideo,
        /// <summary>
        /// StreamTypeAudioMpeg and eMediaStreamTypeAudioMpegL2 both equal mediaMpeg2Audio (13), and
        /// eMediaStreamTypeAudioAc31Dd equals mediaAc3Audio (14), so a switch cannot carry case
        /// labels for two names of one value, because duplicate case values do not compile.
        /// </summary>
        StreamTypeAudioMpeg = mediaMpeg2Audio, eMediaStreamTypeAudioMpegL2 = mediaMpeg2Audio, eMediaStreamTypeAudioMpegL1 = mediaMpeg1Audio,
        StreamTypeAudioAc3 = mediaAc3Audio, eMediaStreamTypeAudioAc31Dd = mediaAc3Audio, eMediaStreamTypeAudioAc31DdPlus = mediaEAc3Audio,
        StreamTypeAudioLpcm = mediaLpcmAudio, StreamTypeAudioDtsHd = mediaDtsHdAudio,
        StreamTypeTeletextEbu = mediaDvbTeletext, StreamTypeTeletextBbc = mediaBbcTeletext,
        StreamTypeSubtitleDvb = mediaDvbSubtitle, StreamTypeSubtitleBitmap = mediaBitmapSubtitle,
    }
    
    /// <summary>
    /// Contiguous from 0 to 5 with no aliases, so default(_ParametersProperty) is
    /// propParametersVideoFrameRate.
    /// </summary>
    public enum _ParametersProperty {
        
        propParametersVideoFrameRate = 0,
        
        propParametersVideoWidth = 1,
        
        propParametersVideoHeight = 2,
        
        propParametersAudioChannels = 3,
        
        propParametersAudioBitPerSample = 4,
        
        propParametersAudioSampleRate = 5,
    }
    
    /// <summary>
    /// The values rise by one from -1560248319 to -1560248308, except that -1560248317 has no
    /// member. They are stored as negative ints, so they compare directly with a signed 32-bit
    /// code.
    /// </summary>
    public enum _PvrErrors {
        
        E_PVR_CANNOT_LOAD_SOURCE = -1560248319,
        
        E_PVR_CANNOT_LOAD_COMPRESSOR = -1560248318,
        
        E_PVR_CAPTURER_CONFIG_INCOMPLETE = -1560248316,
        
        E_PVR_CORRUPT_SOURCE_DESCRIPTOR = -1560248315,
        
        E_PVR_CORRUPT_MODES_DESCRIPTOR = -1560248314,
        
        E_PVR_MODE_NOT_SET = -1560248313,
        
        E_PVR_CAPTURER_NOT_LOCKED = -1560248312,
        
        E_PVR_GRAPHBUILDER_FAILURE = -1560248311,
        
        E_PVR_GRAPH_FAILURE = -1560248310,
        
        E_PVR_CAPTURER_RUNNING = -1560248309,
        
        E_PVR_SOURCE_EXCLUSIVELY_USED = -1560248308,
    }
    
    /// <summary>
    /// With sequential layout and Pack=4, fContext sits at offset 0 and the union field at offset
    /// 4, for 8 bytes in total.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct _RemotableHandle {
        public int fContext;
        public Interop.TaldeVel.__MIDL_IWinTypes_0009 u;
    }
    
    /// <summary>
    /// Values come in runs 16384–16389, 16400–16401 and 16416–16417, with no members between them.
    /// </summary>
    public enum _TunerProperty {
        
        propTunerType = 16384,
        
        propTunerMediaStreams = 16385,
        
        propTunerChannelListId = 16386,
        
        propTunerLnbListId = 16387,
        
        propTunerFeaturesSupported = 16388,
        
        propTunerFeaturesSelected = 16389,
        
        propTunerSignalStrength = 16400,
        
        propTunerSignalQuality = 16401,
        
        propTunerVideoStandard = 16416,
        
        propTunerDefaultVideoStandard = 16417,
    }
    
    /// <summary>
    /// Declaration order does not affect values. Enum.GetValues sorts by unsigned magnitude, so
    /// tunerUnknown (-1) is listed after tunerProfileS (15).
    /// </summary>
    public enum _TunerType {
        
        tunerAnalogRadio = 0,
        
        tunerAnalogTv = 1,
        
        tunerDvbC = 2,
        
        tunerDvbH = 3,
        
        tunerDvbS = 4,
        
        tunerDvbT = 5,
        
        tunerLnb = 6,
        
        tunerDvbS2 = 7,
        
        tunerAtsc = 8,
        /// <summary>
        /// default(_TunerType) is 0, which is tunerAnalogRadio, not tunerUnknown, so an unset field
        /// reads as an analog radio tuner.
        /// </summary>
        tunerUnknown = -1,
        tunerQam = 9,
        tunerDvbT2 = 10,
        tunerDvbC2 = 11,
        tunerDigital = 12,
        tunerVmr = 13,
        tunerDv = 14,
        tunerProfileS = 15,
        // Names callers use.
        TunerType_FMRadio = tunerAnalogRadio, TunerType_FM_Radio = tunerAnalogRadio, FMRadioTuner = tunerAnalogRadio, FmRadio = tunerAnalogRadio, TUNER_RADIO_ANALOG = tunerAnalogRadio,
        TunerType_Analog = tunerAnalogTv, AnalogTvTuner = tunerAnalogTv, AnalogTv = tunerAnalogTv, TUNER_ANALOG = tunerAnalogTv, SVT_TR_ANALOG = tunerAnalogTv, tagAnalogTVCDDA = tunerAnalogTv, eAnalog = tunerAnalogTv,
        TunerType_DvbC = tunerDvbC, TunerType_DVBC = tunerDvbC, DvbCTuner = tunerDvbC, DigitalCable = tunerDvbC, C = tunerDvbC, TUNER_DVB_C = tunerDvbC, TUNER_TYPE_DVBC = tunerDvbC, TUNER_TYPE_DVBC_PCLE = tunerDvbC, eCable = tunerDvbC,
        TunerType_DVBH = tunerDvbH,
        TunerType_DvbS = tunerDvbS, TunerType_DVBS = tunerDvbS, DvbsTuner = tunerDvbS, DigitalSatS = tunerDvbS, S = tunerDvbS, TUNER_DVB_S = tunerDvbS, eSatellite = tunerDvbS, tunerCable = tunerDvbS,
        /// <summary>
        /// Value 5 has ten aliases besides tunerDvbT, so (_TunerType)5 may print as any of them.
        /// Switches and comparisons see a single value.
        /// </summary>
        TunerType_DvbT = tunerDvbT, TunerType_DVBT = tunerDvbT, DvbtTuner = tunerDvbT, DigitalTvUnknown = tunerDvbT, T = tunerDvbT, TUNER_DVB_T = tunerDvbT, TUNER_TYPE_DVBT_NXT = tunerDvbT, TUNER_TYPE_DVBT_NXT_PCLE = tunerDvbT, TUNER_TYPE_DVBT_PCLE = tunerDvbT, eTerrestrial = tunerDvbT,
        ePidOnly = tunerLnb,
        DigitalSatS2 = tunerDvbS2, S2 = tunerDvbS2, TUNER_DVB_S2 = tunerDvbS2, TUNER_TYPE_DVBS2 = tunerDvbS2, eOpenCable = tunerDvbS2, tunerCableSymbol = tunerDvbS2,
        TunerType_ATSC = tunerAtsc, AtscDvbTuner = tunerAtsc, DigitalTvAtsc = tunerAtsc, DigitalAustralia = tunerAtsc, TUNER_ATSC_TERR = tunerAtsc, TUNER_TYPE_ATSC_PCLE = tunerAtsc, eDigitalCable = tunerAtsc,
        /// <summary>
        /// TunerType_Auto is the same -1 as tunerUnknown, so code cannot tell the two apart.
        /// </summary>
        Unknown = tunerUnknown, _TUNERTYPE_UNKNOWN = tunerUnknown, TunerType_Auto = tunerUnknown,
        DigitalTvQam = tunerQam, T2 = tunerDvbT2, C2 = tunerDvbC2,
        TunerType_Digital = tunerDigital, UnifiedTuner = tunerDigital,
        TunerType_VMR = tunerVmr, TunerType_DV = tunerDv, TunerType_ProfileS = tunerProfileS,
    }
    
    /// <summary>
    /// Both fields have FieldOffset(0) and share one 4-byte slot, so writing either one changes
    /// what the other reads.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack=4)]
    public struct __MIDL_IWinTypes_0009 {
        [FieldOffset(0)]
        public int hInproc;
        [FieldOffset(0)]
        public int hRemote;
    }
    
    /// <summary>
    /// Each value is a single bit, so values can be combined with |, but the enum lacks [Flags]:
    /// amMono | amStereo (3) matches no member and prints as "3". No member is 0, so the default
    /// prints as "0".
    /// </summary>
    public enum tagAnalogTvAudioMode {
        
        amMono = 1,
        
        amStereo = 2,
        
        amLangA = 16,
        
        amLangB = 32,
        
        amLangC = 64,
    }
    
    /// <summary>
    /// No member is 0, so an unset field matches neither input type.
    /// </summary>
    public enum tagAnalogTvInputType {
        
        itCable = 1,
        
        itAntenna = 2,
        AnalogTvInput_Cable = itCable, AnalogTvInput_Aerial = itAntenna,
    }
    
    /// <summary>
    /// Standards are single bits from 1 to 1048576; bit value 8 is unused.
    /// </summary>
    public enum tagAnalogVideoStandard {
        
        AnalogVideo_None = 0,
        
        AnalogVideo_NTSC_M = 1,
        
        AnalogVideo_NTSC_M_J = 2,
        
        AnalogVideo_NTSC_433 = 4,
        
        AnalogVideo_PAL_B = 16,
        
        AnalogVideo_PAL_D = 32,
        
        AnalogVideo_PAL_G = 64,
        
        AnalogVideo_PAL_H = 128,
        
        AnalogVideo_PAL_I = 256,
        
        AnalogVideo_PAL_M = 512,
        
        AnalogVideo_PAL_N = 1024,
        
        AnalogVideo_PAL_60 = 2048,
        
        AnalogVideo_SECAM_B = 4096,
        
        AnalogVideo_SECAM_D = 8192,
        
        AnalogVideo_SECAM_G = 16384,
        
        AnalogVideo_SECAM_H = 32768,
        
        AnalogVideo_SECAM_K = 65536,
        
        AnalogVideo_SECAM_K1 = 131072,
        
        AnalogVideo_SECAM_L = 262144,
        
        AnalogVideo_SECAM_L1 = 524288,
        
        AnalogVideo_PAL_N_COMBO = 1048576,
        
        /// <summary>
        /// 1052167 = 1 + 2 + 4 + 512 + 1024 + 2048 + 1048576, the three NTSC bits plus PAL_M,
        /// PAL_N, PAL_60 and PAL_N_COMBO.
        /// </summary>
        AnalogVideoMask_MCE_NTSC = 1052167,
        
        /// <summary>
        /// 496 = 16 + 32 + 64 + 128 + 256, the PAL_B through PAL_I bits.
        /// </summary>
        AnalogVideoMask_MCE_PAL = 496,
        
        /// <summary>
        /// 1044480 = 2^20 − 2^12, the eight SECAM bits from 4096 to 524288. The three masks do not
        /// overlap, and together they hold every single-bit member.
        /// </summary>
        AnalogVideoMask_MCE_SECAM = 1044480,
        // Names callers use.
        NtscM = AnalogVideo_NTSC_M, NtscM_Japan = AnalogVideo_NTSC_M_J, Ntsc433 = AnalogVideo_NTSC_433, PalM = AnalogVideo_PAL_M, Pal60 = AnalogVideo_PAL_60,
        KSAnalogVideoStandard_NTSC_M = AnalogVideo_NTSC_M, KSAnalogVideoStandard_NTSC_M_J = AnalogVideo_NTSC_M_J, KSAnalogVideoStandard_NTSC_433 = AnalogVideo_NTSC_433,
        /// <summary>
        /// KSAnalogVideoStandard_525Lines is the whole NTSC mask (1052167), not one standard.
        /// (value &amp; mask) != 0 tests membership, whereas == tests for exactly that combination.
        /// </summary>
        KSAnalogVideoStandard_525Lines = AnalogVideoMask_MCE_NTSC, KSAnalogVideoStandard_SECAM_Mask = AnalogVideoMask_MCE_SECAM,
        KSAnalogVideoStandard_SECAM_B = AnalogVideo_SECAM_B, KSAnalogVideoStandard_SECAM_D = AnalogVideo_SECAM_D, KSAnalogVideoStandard_SECAM_G = AnalogVideo_SECAM_G,
        KSAnalogVideoStandard_SECAM_H = AnalogVideo_SECAM_H, KSAnalogVideoStandard_SECAM_K = AnalogVideo_SECAM_K, KSAnalogVideoStandard_SECAM_K1 = AnalogVideo_SECAM_K1,
        KSAnalogVideoStandard_SECAM_L = AnalogVideo_SECAM_L, KSAnalogVideoStandard_SECAM_L1 = AnalogVideo_SECAM_L1,
    }
    
    /// <summary>
    /// The object is marshaled as a raw IUnknown next to a 32-bit unsigned cookie, in this field
    /// order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagCONNECTDATA {
        
        [MarshalAs(UnmanagedType.IUnknown)]
        public object pUnk;
        public uint dwCookie;
    }
    
    /// <summary>
    /// Run is an alias of capturerRunning (3). The default value 0 is capturerInvalid.
    /// </summary>
    public enum tagCapturerState {
        
        capturerInvalid = 0,
        
        capturerCreated = 1,
        
        capturerStopped = 2,
        
        capturerRunning = 3,
        Run = capturerRunning,
    }
    
    /// <summary>
    /// Its only member is 0, so every other value is undefined.
    /// </summary>
    public enum tagDescriptorTag {
        
        desc = 0,
    }
    
    public enum tagDvbtAntennaStatus {
        
        dasOff = 0,
        
        dasOn = 1,
        
        dasShorted = 2,
    }
    
    /// <summary>
    /// No member is 0, so the default value matches neither mode.
    /// </summary>
    public enum tagFmRadioAudioMode {
        
        fmMono = 1,
        
        fmStereo = 2,
    }
    
    /// <summary>
    /// Sequential layout makes field order the native order. ComConversionLoss only marks that some
    /// type information was lost in conversion. hwnd is pointer-sized, and the remaining scalars
    /// are 32-bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    [ComConversionLoss()]
    public struct tagMSG {
        
        [ComAliasName("Interop.TaldeVel.wireHWND")]
        [ComConversionLoss()]
        public System.IntPtr hwnd;
        public uint message;
        [ComAliasName("Interop.TaldeVel.UINT_PTR")]
        public uint wParam;
        [ComAliasName("Interop.TaldeVel.LONG_PTR")]
        public int lParam;
        public uint time;
        public Interop.TaldeVel.tagPOINT pt;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagPOINT {
        public int x;
        public int y;
    }

    
    /// <summary>
    /// The three string fields are marshaled as pointers to null-terminated UTF-16 text, and a null
    /// string becomes a null pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagPROPPAGEINFO {
        
        public uint cb;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszTitle;
        public Interop.TaldeVel.tagSIZE size;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszDocString;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszHelpFile;
        public uint dwHelpContext;
    }
    
    /// <summary>
    /// Numbering starts at 1, so the default 0 matches no alignment.
    /// </summary>
    public enum tagPvr3VideoAlignment {
        
        alignStretch = 1,
        
        alignCenter = 2,
        
        alignScale = 3,
        
        alignFix = 4,
    }
    
    /// <summary>
    /// Four ints stored in left, top, right, bottom order, the order native code reads them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagRECT {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagSIZE {
        public int cx;
        public int cy;
    }

    /// <summary>
    /// Contiguous from 0, so an unset field reads as ssIdle.
    /// </summary>
    public enum tagScanState {

        ssIdle = 0,

        ssRunning = 1,

        ssError = 2,
    }
    
    /// <summary>
    /// Members form groups of three: 0–2, 256–258, 512–514, and 65536–65538 for calibration.
    /// </summary>
    public enum tagTuningStrategy {
        
        /// <summary>
        /// Value 0, also named CHANNEL_TUNE, so an unset field reads as exact tuning.
        /// </summary>
        tsExact = 0,
        
        tsCoarse = 1,
        
        tsFine = 2,
        
        tsCalibration = 65536,
        
        /// <summary>
        /// 65537 = 65536 + 1, the same value as tsCalibration | tsCoarse. Likewise
        /// tsCalibrationFine is tsCalibration | tsFine (65538).
        /// </summary>
        tsCalibrationCoarse = 65537,
        
        tsCalibrationFine = 65538,
        tsVideoOnly = 256,
        tsVideoAudio = 257,
        tsVideoAudioTeletext = 258,
        tsMinorSdSubchannelFirst = 512,
        tsMinorHdSubchannelFirst = 513,
        tsMajorSubchannelFirst = 514,
        // Names callers use.
        CHANNEL_TUNE = tsExact,
        /// <summary>
        /// Upper-case aliases sharing the 256–258 values, so ToString may print either spelling.
        /// </summary>
        TUNING_STRATEGY_VIDEO_ONLY = tsVideoOnly, TUNING_STRATEGY_VIDEO_AUDIO = tsVideoAudio, TUNING_STRATEGY_VIDEO_AUDIO_TELETEXT = tsVideoAudioTeletext,
        TuningStrategy_Minor_SD_Subchannel_First = tsMinorSdSubchannelFirst, TuningStrategy_Minor_HD_Subchannel_First = tsMinorHdSubchannelFirst,
        TuningStrategy_Major_Subchannel_First = tsMajorSubchannelFirst,
    }
}
