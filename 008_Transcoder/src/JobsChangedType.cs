namespace WELTETIX.Transcode {
  /// <summary>
  /// RemoteJobManaging only,
  /// this specifies what has changed on the TC stack
  /// </summary>
  public enum JobsChangedType {      // situation on TCStack
    Reset = 0,        // total rewrite: TCStack contains TCJobs[] again
    Add,              //                TCJobs[] have been added
    Remove,           //                TCJobs[] have been canceled
    RemoveForTranscode, // if the job is currently being processed, TranscodeAborted will be called, else TCJobs[] have been canceled
    /// <summary>
    /// Deleted has the same value as Remove, so the two compare equal and a handler cannot tell
    /// them apart.
    /// </summary>
    Deleted = Remove
  } //enum JobsChangedType
} //namespace WELTETIX.Transcode
