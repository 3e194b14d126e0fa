/*
 * Options for adding or updating tasks, and the results of such edits.
 */
using System;

namespace WELTETIX.TV.Tasks
{
  [Flags()]
  public enum EditOptions
  {
    None = 0,
    RemoveOverlappingOffsets = 0x1,
    /// <summary>
    /// CheckOnly is bit 0x2 and RemoveOverlappingOffsets is bit 0x1, so the two combine into 3.
    /// </summary>
    Default = None, AdjustOffsets = RemoveOverlappingOffsets, AcceptConflicts = RemoveOverlappingOffsets, CheckOnly = 0x2, CheckConflicts = CheckOnly
  }

  public enum EditResult
  {
    Ok,
    OverlappingOffsets,
    OverlappingTasks,
    /// <summary>
    /// EditResult values run 0 to 2, and every alias maps to one of them; for example, Conflicting
    /// is 2.
    /// </summary>
    NoConflicts = Ok, Okay = Ok, Success = Ok, SuccessWithConflictsWithOffsets = OverlappingOffsets, SameSource = OverlappingOffsets, Conflicting = OverlappingTasks
  }
}
