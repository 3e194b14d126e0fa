/*
 * Declares the kinds of change, the handler delegate and the interface for objects that raise
 * DataChanged with DataChangedEventArgs.
 */
using System;

namespace WELTETIX.TV.Events
{
  public enum DataChangedAction
  {
    Add,
    Remove,
    Replace,
    Move,
    Reset,
    Update,
    /// <summary>
    /// Refresh, Batch and DevicePropertiesChanged continue the implicit run after Update (5), so
    /// the distinct values are 0 to 8. Every later name aliases one of them.
    /// </summary>
    Refresh = 6, Batch = 7, DevicePropertiesChanged = 8,
    Added = Add, ItemAdded = Add, Delete = Remove, Removed = Remove, ItemRemoved = Remove,
    Changed = Update, Change = Update, Updated = Update, ItemChanged = Update, Set = Update, AddOrUpdate = Update,
    ItemMoved = Move, Clear = Reset, Invalidate = Reset, ListModified = Reset
  }

  public delegate void DataChangedEventHandler(Object sender, DataChangedEventArgs e);

  public interface IDataChanged
  {
    event DataChangedEventHandler DataChanged;
  }
}
