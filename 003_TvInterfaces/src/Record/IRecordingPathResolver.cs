namespace WELTETIX.TV.Record
{
  /// <summary>
  /// Resolves the output path of recorded files.
  /// </summary>
  /// <example>
  /// For example the recording path may contain wildcards that have to be
  /// replaced with context specific content e.g. the Epg title for certain
  /// wildcards. This functionality is not part of the tasks themselves, because
  /// not the task itself but the recorder requires that context information, and 
  /// it would be unnecessary to clutter the task with the implementation
  /// of the IRecordingPathResolver and it's state.
  /// </example>
  public interface IRecordingPathResolver
  {
    /// <summary>
    /// Gets the resolved path for a recording task.
    /// </summary>
    /// <param name="recordingTask">The recording task.</param>
    /// <returns>The resolved path</returns>
    string GetResolvedPath(IRecordingTask recordingTask);
  }
}
