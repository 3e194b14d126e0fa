using System;
using System.Collections.Generic;
using System.ComponentModel;
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.Record
{
  /// <summary>
  /// Profiles and state are read-only; Settings is replaced per task. Changes are reported through
  /// INotifyPropertyChanged.
  /// </summary>
  public interface IRecorder : INotifyPropertyChanged
  {
    // supported recording profiles
    IList<IRecordingProfile> Profiles  { get; }
    // task-specific settings
    IRecordingSettings Settings  { get; set; }

    /// <summary>
    /// Lifecycle per the comments below: Prepare once, Run, Stop to end early, Unprepare once.
    /// </summary>
    Boolean CanRecord  { get; }

    // one-off initialization
    void    Prepare();
    // start actual processing
    void    Run();
    // stop processing in progress
    void    Stop();
    // one-off deinitialization
    void    Unprepare();

    // overall state
    WorkState WorkState  { get; }

    // end result
    Int32 Result { get; }
  }
}
