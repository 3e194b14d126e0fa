/*
 * Describes one change to a collection: the kind of change, the items added and removed, and the
 * positions they held. Each public constructor has a twin without a source that passes null for
 * it. Each checks that the action fits its argument shape and throws ArgumentException otherwise,
 * then goes through InitializeAdd for the new side and InitializeRemove for the old side. Single
 * items are wrapped in one-element arrays, so handlers always read lists. The fields are written
 * only during construction and read through getters, so they are not reassigned afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WELTETIX.TV.Events
{
  public class DataChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Always set by InitializeAdd or InitializeRemove; Move and Replace set it twice to the same
    /// value.
    /// </summary>
    private DataChangedAction _action;
    /// <summary>
    /// Null for Reset and Remove; otherwise a read-only ArrayList wrapper over the list passed in.
    /// </summary>
    private IList _newItems;
    /// <summary>
    /// -1 when no position is given or the new side is unused, e.g. for Remove.
    /// </summary>
    private int _newStartingIndex;
    /// <summary>
    /// Filled only for Remove, Replace and Move; null otherwise.
    /// </summary>
    private IList _oldItems;
    private int _oldStartingIndex;
    private object _originalSource;

    public DataChangedEventArgs(DataChangedAction action)
      : this(null, action)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action)
    {
      _originalSource = orignalSource;
      // Both indexes start at -1 so the side a given action leaves untouched reports -1 rather
      // than 0.
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      // Only Reset fits this shape, giving null NewItems and both indexes -1.
      if (action != DataChangedAction.Reset)
        throw new ArgumentException("Wrong constructor", "action");
      InitializeAdd(action, null, -1);
    }

    public DataChangedEventArgs(DataChangedAction action, IList changedItems)
      : this(null, action, changedItems)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, IList changedItems)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      // Accepts Add, Remove, Update or Reset; Move and Replace need the constructors that take old
      // and new values.
      if (action != DataChangedAction.Add && action != DataChangedAction.Remove && (action != DataChangedAction.Update && action != DataChangedAction.Reset))
        throw new ArgumentException("Wrong constructor", "action");
      if (action == DataChangedAction.Reset)
      {
        if (changedItems != null)
          throw new ArgumentException("Reset requires null item", "action");
        InitializeAdd(action, null, -1);
      }
      else if (action == DataChangedAction.Update)
      {
        if (changedItems == null)
          throw new ArgumentNullException("changedItems");
        // Update is stored like Add: the items go to NewItems and OldItems stays null.
        InitializeAdd(action, changedItems, -1);
      }
      else
      {
        if (changedItems == null)
          throw new ArgumentNullException("changedItems");
        // For Add and Remove the items land on the new or old side respectively, with index -1.
        InitializeAddOrRemove(action, changedItems, -1);
      }
    }

    public DataChangedEventArgs(DataChangedAction action, object changedItem)
      : this(null, action, changedItem)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, object changedItem)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      if (action != DataChangedAction.Add && action != DataChangedAction.Remove && (action != DataChangedAction.Update && action != DataChangedAction.Reset))
        throw new ArgumentException("Wrong constructor", "action");
      if (action == DataChangedAction.Reset)
      {
        if (changedItem != null)
          throw new ArgumentException("Reset requires null item", "action");
        InitializeAdd(action, null, -1);
      }
      else if (action == DataChangedAction.Update)
      {
        // The exception names changedItems although the parameter is changedItem.
        if (changedItem == null)
          throw new ArgumentNullException("changedItems");
        InitializeAdd(action, new object[1] {changedItem}, -1);
      }
      else
        InitializeAddOrRemove(action, new object[1] {changedItem}, -1);
    }

    public DataChangedEventArgs(DataChangedAction action, IList newItems, IList oldItems)
      : this(null, action, newItems, oldItems)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, IList newItems, IList oldItems)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      if (action != DataChangedAction.Replace)
        throw new ArgumentException("Wrong constructor", "action");
      if (newItems == null)
        throw new ArgumentNullException("newItems");
      if (oldItems == null)
        throw new ArgumentNullException("oldItems");
      // Both index arguments are -1, so a list Replace built here carries no position.
      InitializeMoveOrReplace(action, newItems, oldItems, -1, -1);
    }

    public DataChangedEventArgs(DataChangedAction action, IList changedItems, int startingIndex)
      : this(null, action, changedItems, startingIndex)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, IList changedItems, int startingIndex)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      if (action != DataChangedAction.Add && action != DataChangedAction.Remove && action != DataChangedAction.Reset)
        throw new ArgumentException("Wrong constructor", "action");
      if (action == DataChangedAction.Reset)
      {
        if (changedItems != null)
          throw new ArgumentException("Reset requires null item", "action");
        if (startingIndex != -1)
          throw new ArgumentException("Reset requires index -1", "action");
        InitializeAdd(action, null, -1);
      }
      else
      {
        if (changedItems == null)
          throw new ArgumentNullException("changedItems");
        // -1 is still accepted and means no known position; -2 and below throw.
        if (startingIndex < -1)
          throw new ArgumentException("Index can't be negativ", "startingIndex");
        InitializeAddOrRemove(action, changedItems, startingIndex);
      }
    }

    public DataChangedEventArgs(DataChangedAction action, object changedItem, int index)
      : this(null, action, changedItem, index)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, object changedItem, int index)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      if (action != DataChangedAction.Add && action != DataChangedAction.Remove && action != DataChangedAction.Reset)
        throw new ArgumentException("Wrong constructor", "action");
      if (action == DataChangedAction.Reset)
      {
        if (changedItem != null)
          throw new ArgumentException("Reset requires null item", "action");
        if (index != -1)
          throw new ArgumentException("Reset requires index -1", "action");
        InitializeAdd(action, null, -1);
      }
      else
        InitializeAddOrRemove(action, new object[1] {changedItem}, index);
    }

    public DataChangedEventArgs(DataChangedAction action, object newItem, object oldItem)
      : this(null, action, newItem, oldItem)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, object newItem, object oldItem)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      if (action != DataChangedAction.Replace)
        throw new ArgumentException("Wrong constructor", "action");
      // Unlike the list forms, neither item is null-checked; a null just becomes a one-element
      // list holding null.
      InitializeMoveOrReplace(action, new object[1] {newItem}, new object[1] {oldItem}, -1, -1);
    }

    public DataChangedEventArgs(DataChangedAction action, IList newItems, IList oldItems, int startingIndex)
      : this(null, action, newItems, oldItems, startingIndex)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, IList newItems, IList oldItems, int startingIndex)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      if (action != DataChangedAction.Replace)
        throw new ArgumentException("Wrong constructor", "action");
      if (newItems == null)
        throw new ArgumentNullException("newItems");
      if (oldItems == null)
        throw new ArgumentNullException("oldItems");
      // Old and new share one index: a Replace at 4 gives NewStartingIndex 4 and OldStartingIndex
      // 4.
      InitializeMoveOrReplace(action, newItems, oldItems, startingIndex, startingIndex);
    }

    public DataChangedEventArgs(DataChangedAction action, IList changedItems, int index, int oldIndex)
      : this(null, action, changedItems, index, oldIndex)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, IList changedItems, int index, int oldIndex)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      if (action != DataChangedAction.Move)
        throw new ArgumentException("Wrong constructor", "action");
      // Only the destination is checked; oldIndex passes through unchecked.
      if (index < 0)
        throw new ArgumentException("Index can't be negativ", "index");
      // The same list fills both sides. A null list is not rejected; InitializeAdd and
      // InitializeRemove then leave both item lists null.
      InitializeMoveOrReplace(action, changedItems, changedItems, index, oldIndex);
    }

    public DataChangedEventArgs(DataChangedAction action, object changedItem, int index, int oldIndex)
      : this(null, action, changedItem, index, oldIndex)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, object changedItem, int index, int oldIndex)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      if (action != DataChangedAction.Move)
        throw new ArgumentException("Wrong constructor", "action");
      if (index < 0)
        throw new ArgumentException("Index can't be negativ", "index");
      IList list;
      object[] items = new object[1] {changedItem};
      list = items;
      // Example: moving item X from 2 to 5 gives NewItems [X], OldItems [X], NewStartingIndex 5
      // and OldStartingIndex 2.
      InitializeMoveOrReplace(action, list, list, index, oldIndex);
    }

    public DataChangedEventArgs(DataChangedAction action, object newItem, object oldItem, int index)
      : this(null, action, newItem, oldItem, index)
    {
    }

    public DataChangedEventArgs(object orignalSource, DataChangedAction action, object newItem, object oldItem, int index)
    {
      _originalSource = orignalSource;
      _newStartingIndex = -1;
      _oldStartingIndex = -1;
      if (action != DataChangedAction.Replace)
        throw new ArgumentException("Wrong constructor", "action");
      // The single index fills both starting indexes, as in the list form of Replace.
      InitializeMoveOrReplace(action, new object[1] {newItem}, new object[1] {oldItem}, index, index);
    }

    public DataChangedAction Action
    {
      get { return _action; }
    }

    public object OriginalSource
    {
      get { return _originalSource; }
    }

    /// <summary>
    /// Read-only wrapper, so a handler cannot add to or remove from it.
    /// </summary>
    public IList NewItems
    {
      get { return _newItems; }
    }

    public int NewStartingIndex
    {
      get { return _newStartingIndex; }
    }

    public IList OldItems
    {
      get { return _oldItems; }
    }

    public int OldStartingIndex
    {
      get { return _oldStartingIndex; }
    }

    public override string ToString()
    {
      // For a Remove at 3 this yields "Action Remove, OldStartingIndex 3, NewStartingIndex -1";
      // item lists are not included.
      return string.Format("Action {0}, OldStartingIndex {1}, NewStartingIndex {2}", Action, OldStartingIndex,
                           NewStartingIndex);
    }

    private void InitializeAdd(DataChangedAction action, IList newItems, int newStartingIndex)
    {
      _action = action;
      // ArrayList.ReadOnly wraps the list rather than copying it, and null is kept as null.
      _newItems = newItems == null ? null : ArrayList.ReadOnly(newItems);
      _newStartingIndex = newStartingIndex;
    }

    private void InitializeAddOrRemove(DataChangedAction action, IList changedItems, int startingIndex)
    {
      // Only Add and Remove are routed; any other action sets nothing here, but callers pass only
      // these two.
      if (action == DataChangedAction.Add)
        InitializeAdd(action, changedItems, startingIndex);
      else if (action == DataChangedAction.Remove)
        InitializeRemove(action, changedItems, startingIndex);
    }

    private void InitializeMoveOrReplace(DataChangedAction action, IList newItems, IList oldItems, int startingIndex,
                                         int oldStartingIndex)
    {
      // The new side is filled before the old side; both write the same action, so the order
      // doesn't change the result.
      InitializeAdd(action, newItems, startingIndex);
      InitializeRemove(action, oldItems, oldStartingIndex);
    }

    private void InitializeRemove(DataChangedAction action, IList oldItems, int oldStartingIndex)
    {
      _action = action;
      // Mirrors InitializeAdd for the old side: null stays null, otherwise it gets a read-only
      // wrapper.
      _oldItems = oldItems == null ? null : ArrayList.ReadOnly(oldItems);
      _oldStartingIndex = oldStartingIndex;
    }
  }
}
