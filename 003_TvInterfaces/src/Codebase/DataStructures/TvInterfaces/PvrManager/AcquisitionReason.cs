namespace WELTETIX.TV.PvrManager
{
  public enum AcquisitionReason
  {
    Unknown,
    ServiceStopped,
    External,
    PlayerStarted,
    RecorderStarted,
    ScannerStarted,
    EpgDecoderStarted,
    VbiDecoderStarted,
  }
}
