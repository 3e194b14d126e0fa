/*
 * Plain holder for a recording's source, destination, profile and EPG data, without logic.
 */
namespace WELTETIX.TV.Record
{
  public class RecordingSettings : IRecordingSettings
  {
    #region IRecordingSettings Members

    public object Source { get; set; }

    public object Destination { get; set; }

    public IRecordingProfile Profile { get; set; }

    public string EpgData { get; set; }

    #endregion
  }
}
