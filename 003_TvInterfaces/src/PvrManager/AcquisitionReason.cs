/*
 * Values 0 to 7 name why a device was acquired, and the second set of names aliases them.
 */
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
    None = Unknown, UserRelease = ServiceStopped, UserAcquire = External, Playback = PlayerStarted, Recording = RecorderStarted,
    /// <summary>
    /// Exclusive follows VbiDecoding (7), so it is 8 and is the only value with a single name.
    /// </summary>
    Scanning = ScannerStarted, EpgDecoding = EpgDecoderStarted, VbiDecoding = VbiDecoderStarted, Exclusive
  }
}
