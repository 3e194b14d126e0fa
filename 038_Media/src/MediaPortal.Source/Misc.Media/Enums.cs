#region namespaces

using System;

#endregion

namespace WELTETIX.Misc.Media
{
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

  }


  public enum WorkState
  {
    Unknown,
    Stopped,
    Running,
    Paused,
    Intermediate,
  }


  public enum SeekType
  {
    Begin,
    End,
    Absolut,
    Relativ
  }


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
  }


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
  }


  #region AV - Audio/Video

  public enum VideoRendererMode
  {
    Automatic = 0,
    VMR7,
    VMR9,
    VMR9_Windowless,
    EVR,
    Network
  }


  public enum Interlace
  {
    DeinterlacedFinest = 0,
    DeinterlacedTemporal = 1,
    DeinterlacedInterpolated = 2,
    Deinterlaced = 3,
    Interlaced = 4,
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
  };


  #endregion

  #region Cable specific classes

  public enum ParentalControlType
  {
    DVD = 0,
    MPAA,
    FSK
  }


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
    Mpeg2MpHlHDTV = 0x98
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
  }

  public enum TvResource
  {
    Unknown,
    ChannelLogo,
    GalleryIcon
  }


  #endregion
}
