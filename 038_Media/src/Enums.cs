/*
 * Holds the shared enumerations for playback state, player capabilities, TV errors, renderers and
 * DVB service, subtitle and teletext metadata. Many enums declare aliases that share a value with
 * a canonical member. An alias therefore compares equal to its canonical name, cannot appear as a
 * second case label for the same value in a switch, and ToString may print either name. Two enums
 * are [Flags]: ScrambleMode packs a system and a version into one value, and PlayerCapabilities is
 * a true bit set.
 */
#region namespaces

using System;

#endregion

namespace WELTETIX.Misc.Media
{
  /// <summary>
  /// The high word (ModeFilter) holds the system and the low word (VersionFilter) holds a version.
  /// For example, Nagravision2 0x00060002 masked with ModeFilter gives 0x00060000, which is
  /// Nagravision, and masked with VersionFilter gives 2. Systems are numbered rather than single
  /// bits, so compare the masked mode by equality and do not use HasFlag. NotSet is -1, which sets
  /// every bit, so HasFlag reports it as containing any member.
  /// </summary>
  [Flags]
  public enum ScrambleMode
  {
    NotSet = -1,
    None = 0x0,
    VersionFilter = 0xFFFF,
    ModeFilter = 0x7FFF0000,
    Betacrypt = 0x00010000,
    Conax = 0x00020000,
    Cryptoworks = 0x00030000,
    Irdeto = 0x00040000,
    Mediaguard = 0x00050000,
    Nagravision = 0x00060000,
    Viaccess = 0x00070000,
    Videoguard = 0x00080000,
    Nagravision2 = 0x00060002,
    Viaccess30 = 0x0007001E,
    /// <summary>
    /// Unknown, Any and Unsupported equal -1, and Free, NotScrambled, Unscrambled and Unvailable
    /// equal 0, so none of them can be told apart by value.
    /// </summary>
    Unknown = NotSet, Any = NotSet, Unsupported = NotSet, Free = None, NotScrambled = None, Unscrambled = None, Unvailable = None

  }


  public enum WorkState
  {
    Unknown,
    Stopped,
    Running,
    Paused,
    Intermediate,
    None = Unknown, Init = Unknown, Uninitialized = Unknown, Stop = Stopped, STOPPED = Stopped, Idle = Stopped,
    Run = Running, RUNNING = Running, Runnig = Running, Playing = Running, Start = Running, Started = Running,
    /// <summary>
    /// Halted follows the alias Starting, so it takes Intermediate + 1 = 5, a distinct state, while
    /// every other name on these lines reuses 0 to 4.
    /// </summary>
    Pause = Paused, Starting = Intermediate, Halted
  }


  public enum SeekType
  {
    Begin,
    End,
    Absolut,
    Relativ,
    /// <summary>
    /// SeekCurrent, Relative and RelativeTo all equal Relativ (3), and SeekTimeshiftEnd and
    /// EndOfStream equal End (1).
    /// </summary>
    Absolute = Absolut, Relative = Relativ, RelativeTo = Relativ, SeekCurrent = Relativ, EndOfStream = End, SeekTimeshiftBegin = Begin, SeekTimeshiftEnd = End
  }


  /// <summary>
  /// Each capability occupies its own bit, so capabilities combine with | and are tested with
  /// &amp;. The aliases reuse those bits, so Position is the same bit as CanGetPosition,
  /// 0x00100000.
  /// </summary>
  [Flags]
  public enum PlayerCapabilities
  {
    None = 0x00000000,
    CanPlay = 0x00000001,
    CanPause = 0x00000002,
    CanSeek = 0x00000004,
    CanTimeShift = 0x00000008,
    CanJumpStart = 0x00000100,
    CanJumpEnd = 0x00000200,
    CanJumpStepFw = 0x00000400,
    CanJumpStepBw = 0x00000800,
    CanPlaySpeedFw = 0x00010000,
    CanPlaySpeedBw = 0x00020000,
    Run = CanPlay, CanRun = CanPlay, Pause = CanPause, Seek = CanSeek, Start = CanJumpStart, Forward = CanPlaySpeedFw, Rewind = CanPlaySpeedBw,
    CanGetPosition = 0x00100000, Position = CanGetPosition, Duration = 0x00200000, LimitedSeek = 0x00400000, CanPreview = 0x00800000,
    CanSetVideoInformation = 0x01000000, CanSetAudioInformation = 0x02000000, CanSetTextInformation = 0x04000000,
    HasVideoInformation = 0x08000000, HasAudioInformation = 0x10000000, HasTextInformation = 0x20000000
  }


  /// <summary>
  /// Names from Failed (1000) upward are failures, and each one counts up by one: Internal 1001
  /// through Expired 1007. SystemNotReady is set explicitly to 1008, directly after Expired.
  /// WarningPreviewRecording is 1, below Failed.
  /// </summary>
  public enum TvError
  {
    Ok = 0,
    WarningPreviewRecording,
    Failed = 1000,
    Internal,
    InvalidChannel,
    NoDeviceChannelFound,
    NoFreeDeviceFound,
    PvrFailed,
    m3uFailed,
    Expired,
    NoError = Ok, TVERROR_GENERAL = Failed, ChannelNotFound = InvalidChannel, SystemNotReady = 1008, InvalidService = NoFreeDeviceFound
  }


  #region AV - Audio/Video

  public enum VideoRendererMode
  {
    Automatic = 0,
    VMR7,
    VMR9,
    VMR9_Windowless,
    EVR,
    Network,
    VMR7Windowless = VMR7, VmrRendererless = VMR7, VMR9Windowed = VMR9, DsVmr9 = VMR9, VMR9Windowless = VMR9_Windowless,
    /// <summary>
    /// VMR9Renderless comes after an alias of Network (5), so it takes 6, Vmr9Renderless aliases
    /// it, and EvrCustom then takes 7.
    /// </summary>
    EvrFilter = EVR, DsEvr = EVR, NoRenderer = Network, VMR9Renderless, Vmr9Renderless = VMR9Renderless, EvrCustom
  }


  public enum Interlace
  {
    DeinterlacedFinest = 0,
    DeinterlacedTemporal = 1,
    DeinterlacedInterpolated = 2,
    Deinterlaced = 3,
    Interlaced = 4,
    BilinearInterlace = DeinterlacedInterpolated, ProgressiveNoLumaSmoothing = Deinterlaced, OrigInterlace = Interlaced, InterlacedField1 = Interlaced
  }
  #endregion

  #region ATSC/DVB related



  public enum Polarisation
  {
    NotSet = -1,
    NotDefined = 0,
    LinearH = 1,
    LinearV = 2,
    CircularL = 3,
    CircularR = 4,
    Max = 5,
    /// <summary>
    /// Max (5) lies one past CircularR and marks the upper bound. Horizontal and Vertical are
    /// aliases of the linear values.
    /// </summary>
    Horizontal = LinearH, Vertical = LinearV
  };


  #endregion

  #region Cable specific classes

  public enum ParentalControlType
  {
    DVD = 0,
    MPAA,
    FSK,
    UnRated
  }


  /// <summary>
  /// DVD ratings count up implicitly from 1 to 8, and the MPAA and FSK ratings reuse those numbers.
  /// For example, MPAA_PG13, FSK_12 and DVD_Teenage are all 4, so a value only has meaning when
  /// paired with a ParentalControlType.
  /// </summary>
  public enum ParentalControlValue
  {
    Unknown = 0,
    DVD_General,
    DVD_Most,
    DVD_MatureYoung,
    DVD_Teenage,
    DVD_MatureTeenage,
    DVD_Mature,
    DVD_Adult,
    DVD_Unrated,

    MPAA_G = 1,
    MPAA_PG = 3,
    MPAA_PG13 = 4,
    MPAA_R = 6,
    MPAA_NC17 = 7,
    MPAA_NR = 8,

    FSK_0 = 1,
    FSK_6 = 3,
    FSK_12 = 4,
    FSK_16 = 6,
    FSK_18 = 7
  }

  /// <summary>
  /// The high nibble selects the group (0x10 normal, 0x20 hearing impaired), and the low nibble
  /// counts the aspect variant from 0 to 3. For example, subtitleHearingImpairedAspect16_9 is 0x22.
  /// </summary>
  public enum SubtitleType
  {
    subtitleNormalNoAspect = 0x10,
    subtitleNormalAspect4_3,
    subtitleNormalAspect16_9,
    subtitleNormalAspect221_100,

    subtitleHearingImpairedNoAspect = 0x20,
    subtitleHearingImpairedAspect4_3,
    subtitleHearingImpairedAspect16_9,
    subtitleHearingImpairedAspect221_100,
  }


  public enum ServiceType
  {
    Reserved = 0x00,
    DigitalTelevision = 0x01,
    DigitalRadio = 0x02,
    Teletext = 0x03,
    NearVideoOnDemandReference = 0x04,
    NearVideoOnDemandTimeShifted = 0x05,
    Mosaic = 0x06,
    PALCodedSignal = 0x07,
    SECAMCodedSignal = 0x08,
    D_D2_MAC = 0x09,
    FMRadio = 0x0a,
    NTSCCodedSignal = 0x0b,
    DataBroadcast = 0x0c,
    CommonInterfaceUsage = 0x0d,
    RCSMap = 0x0e,
    RCSFLS = 0x0f,
    DvbMhp = 0x10,
    Mpeg2HD_DigitalTelevision = 0x11,
    ACSD_DigitalTelevision = 0x16,
    ACSD_NearVideoOnDemandTimeShifted = 0x17,
    ACSD_NearVideoOnDemandReference = 0x18,
    ACHD_DigitalTelevision = 0x19,
    ACHD_NearVideoOnDemandTimeShifted = 0x1a,
    ACHD_NearVideoOnDemandReference = 0x1b,
    Undefined = 0x80,
    Mpeg1L2Radio = 0x88,
    Mpeg2MpMlSDTV = 0x90,
    Mpeg2MpHlHDTV = 0x98,
    Television = DigitalTelevision, DTV = DigitalTelevision, Radio = DigitalRadio, DTVAudio = DigitalRadio, Digital_Radio_Sound = DigitalRadio,
    Data = DataBroadcast, DTVData = DataBroadcast, HDTV = Mpeg2HD_DigitalTelevision,
    AdvSDTV = ACSD_DigitalTelevision, Advanced_Codec_SD_Digital_Television = ACSD_DigitalTelevision, AdvHDTV = ACHD_DigitalTelevision, Advanced_Codec_HD_Digital_Television = ACHD_DigitalTelevision,
    /// <summary>
    /// These DigitalVideoBroadcastMHP names reuse the advanced-codec values 0x16 to 0x1b, so by
    /// value they equal the ACSD and ACHD members.
    /// </summary>
    DigitalVideoBroadcastMHP = ACSD_DigitalTelevision, DigitalVideoBroadcastMHPTeletext = ACSD_NearVideoOnDemandTimeShifted, DigitalVideoBroadcastMHPVps = ACSD_NearVideoOnDemandReference,
    DigitalVideoBroadcastMHPWss = ACHD_DigitalTelevision, DigitalVideoBroadcastMHPCCdata = ACHD_NearVideoOnDemandTimeShifted, DigitalVideoBroadcastMHPAudio = ACHD_NearVideoOnDemandReference,
    AnalogTelevision = PALCodedSignal, AnalogTelevisionSecam = SECAMCodedSignal, AnalogTelevisionNtsc = NTSCCodedSignal, AnalogRadio = FMRadio,
    /// <summary>
    /// After SRM at 0x1c, the next members count up implicitly: AdvT1 is 0x1d and AdvMosaic is
    /// 0x21. Atsc is set explicitly to 0x81.
    /// </summary>
    SRM = 0x1c, AdvT1, AdvT2, AdvT3, AdvAudio, AdvMosaic, Atsc = 0x81
  }


  public enum TeletextType
  {
    ttxReserved = 0,
    ttxInitialTeletextPage,
    ttxSubtitlePage,
    ttxAdditionalInformationPage,
    ttxProgrammeSchedulePage,
    ttxSubtitleForHearingImpairedPeople
  }

  #endregion

  #region PreviewFormat

  public enum PreviewFormat
  {
    Undefined,
    Analog,
    Mpeg2,
    Mpa,
    H264,
    Mpeg4,
    DivX,
    TransportStream,
    Unknown = Undefined, NotAvailable = Undefined, Exclusive = Analog, MPEG2 = Mpeg2, MediaStream = Mpeg2, DigitalRadio = Mpa,
    /// <summary>
    /// MotionJpeg, HDTV and Video4Channel take explicit values 8 to 10, continuing after
    /// TransportStream (7), and MPEG2VideoHD aliases HDTV (9).
    /// </summary>
    DigitalTV = H264, MPEG4P10AVC = H264, MPEG4 = Mpeg4, MotionJpeg = 8, HDTV = 9, Video4Channel = 10, MPEG2VideoHD = HDTV
  }

  public enum TvResource
  {
    Unknown,
    ChannelLogo,
    GalleryIcon
  }


  #endregion
}
