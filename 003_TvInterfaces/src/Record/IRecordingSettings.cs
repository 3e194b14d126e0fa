namespace WELTETIX.TV.Record
{
  /// <summary>
  /// Source and Destination are untyped, so a wrong object only shows up when the recorder uses it.
  /// </summary>
  public interface IRecordingSettings
  {
    // source
    //
    // typically an IDeviceChannel or an IStream,
    // depending on the recorder
    object      Source  { get; set; }

    // sink
    //
    // typically an IDestination<IMediaData>
    object      Destination  { get; set; }

    // recording profile
    IRecordingProfile Profile  { get; set; }

    // recording to EPG data
    string EpgData { get; set; }
  }
}
