/*
 * Sunday is 0x1 up to Saturday 0x40, so 1 << (int)System.DayOfWeek gives each day's bit. All seven
 * days OR to 0x7f, which differs from All at 0xff.
 */
using System;

namespace WELTETIX.TV.Tasks
{
  [Flags()]
  public enum DaysOfWeek
  {
    All       = 0xff,
    None      = 0x0,
    Monday    = 0x2,
    Tuesday   = 0x4,
    Wednesday = 0x8,
    Thursday  = 0x10,
    Friday    = 0x20,
    Saturday  = 0x40,
    Sunday    = 0x1,
    Never = None
  }
}
