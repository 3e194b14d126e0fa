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
    Update
  }

  public delegate void DataChangedEventHandler(Object sender, DataChangedEventArgs e);

  public interface IDataChanged
  {
    event DataChangedEventHandler DataChanged;
  }
}
