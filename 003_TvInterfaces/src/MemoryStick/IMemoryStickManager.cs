/*
 * Reports memory-stick presence through INotifyPropertyChanged and exposes the LogicalDisk list,
 * with its own event for changes to that list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using WELTETIX.TV.Events;

namespace WELTETIX.TV.MemoryStick
{
  public interface IMemoryStickManager : INotifyPropertyChanged
  {
    bool                HasWELTETIXMemoryStick { get; }
    bool                Has280eWithIncompatibleSoftware { get; }
    IList<LogicalDisk>  LogicalDisks { get; }
    event               DataChangedEventHandler LogicalDisksChanged;
  }
}
