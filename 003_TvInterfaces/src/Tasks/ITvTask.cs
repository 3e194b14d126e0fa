using System;

namespace WELTETIX.TV.Tasks
{
  /// <summary>
  /// ITimeInformation also comes through ITask, and one implementation covers both. With a real
  /// 20:00 to 21:00 and offsets of 0:05 and 0:10, StartTime and EndTime are 19:55 and 21:10.
  /// </summary>
  public interface ITvTask : ITask, ITimeInformation
  {
    // real task limits, without margins
    DateTime       RealStartTime { get; set; }
    DateTime       RealEndTime { get; set; }
    TimeSpan       RealDuration { get; set; }

    // times subtracted from or added to real limits
    TimeSpan       StartOffset { get; set; }
    TimeSpan       EndOffset { get; set; }
  }
}
