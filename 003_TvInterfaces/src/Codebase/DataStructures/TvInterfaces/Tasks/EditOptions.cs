using System;

namespace WELTETIX.TV.Tasks
{
  [Flags()]
  public enum EditOptions
  {
    None = 0,
    RemoveOverlappingOffsets = 0x1,
  }

  public enum EditResult
  {
    Ok,
    OverlappingOffsets,
    OverlappingTasks
  }
}
