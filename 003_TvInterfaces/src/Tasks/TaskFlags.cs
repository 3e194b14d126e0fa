/*
 * Single-bit task flags. Bit 1 << 1 (value 2) is unused, so InstantRecording is 1 and
 * RecurrenceItem is 4.
 */
using System;

namespace WELTETIX.TV.Tasks
{
  [Flags()]
  public enum TaskFlags
  {
    None                  = 0,
    InstantRecording      = 1 << 0,
    RecurrenceItem        = 1 << 2,
    Disabled              = 1 << 3,
    Clone = 1 << 4, ExecutionCountAsPostfix = 1 << 5, IgnoreSetStartTime = 1 << 6, Protected = 1 << 7
  }
}
