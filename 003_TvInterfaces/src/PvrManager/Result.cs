/*
 * Status codes for device operations, numbered from Ok at 0. The many later names alias earlier
 * codes.
 */
namespace WELTETIX.TV.PvrManager
{
  public enum Result
  {
    /// <summary>
    /// Ok is 0, so default(Result) and any unset Result field read as Ok.
    /// </summary>
    Ok,
    False,
    Running,
    Stopped,
    PvrError,
    InternalError,
    UnspecifiedError,
    NullReference,
    NotInitialized,
    PvrControlNotSet,
    SourceNotSet,
    InputNotSet,
    InvalidTuner,
    NotLocked,
    NotAcquired,
    AlreadyAcquired,
    InvalidRecordingFormat,
    DestinationNotSet,
    InvalidDestination,
    InvalidCriteriaType,
    NoEpgDecoder,
    NoVbiDecoder,
    InvalidStream,
    AccessDenied,
    /// <summary>
    /// The implicit run reaches AccessDenied at 23, so InvalidArgument = 24 continues it without a
    /// gap. The codes that follow take 25 to 32, ending at eSourceOffline.
    /// </summary>
    InvalidArgument = 24, NotSupported, NotAvailable, ResourceNotAvailable, ChannelTuneFailed,
    Pvr_TimeshiftControlUnavailable, Result_NoTunerAvailable, Result_TimedOut, eSourceOffline,
    /// <summary>
    /// Aliases add no values; for example, S_OK is 0 and eTunerNotAvailable is 30.
    /// </summary>
    Success = Ok, S_OK = Ok, eOK = Ok, InvalidArg = InvalidArgument, eTunerNotAvailable = Result_NoTunerAvailable,
    Fail = UnspecifiedError, eUnknown = UnspecifiedError, Unexpected = InternalError, NullArgument = NullReference,
    Result_ModeAlreadyStarted = Running, Result_ModeAlreadyStopped = Stopped, Result_ObjectAlreadyAcquired = AlreadyAcquired,
    Result_ObjectNotAcquiredViaAcquire = NotAcquired, Result_SourceNotSpecified = SourceNotSet, Powerstart_PvrControlIsNull = PvrControlNotSet,
    Pvr_MissingParameter = DestinationNotSet, eFileNotSet = DestinationNotSet, eNoRecordFile = DestinationNotSet, eNoDestinationMode = DestinationNotSet,
    Pvr_ParameterNotSupported = InvalidDestination, eNoDecoder = NoEpgDecoder, eNoVbiDecoder = NoVbiDecoder, PluginInputNotReady = InputNotSet
  }
}
