namespace WELTETIX.Transcode
{
  /// <summary>
  /// Summary description for ErrorCode.
  /// </summary>
  public enum ErrorCode
  {
    OK = 0,
    /// <summary>
    /// Failure codes start at 0x1000; the members after Failed count up from there, so every
    /// failure differs from OK.
    /// </summary>
    Failed = 0x1000,
    MissingComponents,
    NotSupported,
    UnknownMediaType,
    UnsupportedDestinationFormat,
    Canceled,
    GENERAL_ERROR = Failed,
  }
}
