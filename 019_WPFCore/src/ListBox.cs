/*
 * Extends the WPF ListBox with drag-and-drop built on a DragManager and a DropManager, whose
 * events the constructor routes into the handlers here. Flag properties pick what happens. On drag
 * start, the selected items become feedback elements and data in a DataObject. On drop, the
 * pointer position over the target item decides the onto or beside flags. When internal auto-drag
 * flags are set, the selected items are also stored under a per-instance GUID key, and drops
 * carrying that key are applied straight to ItemsSource as a move, copy or delete instead of
 * reaching the public CanDrop and Dropped events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.Collections.ObjectModel;
namespace WELTETIX.WPFCore
{
public class ListBox : System.Windows.Controls.ListBox
{
  // ====================================
  // Fields.
  // ====================================

  public event CanDragEventHandler CanDrag;
  public event DraggingEventHandler BeginDrag;
  public event DraggingEventHandler EndDrag;
  public event CanDropEventHandler CanDrop;
  public event DroppedEventHandler Dropped;
  public event CloneListBoxDataItemEventHandler CloneListBoxDataItem;

  /// <summary>
  /// Bit flags read by the drag handlers: Enable gates dragging, the Preset flags build feedback
  /// and data, and the Auto flags select the move, copy and delete handling.
  /// </summary>
  private DragFlags _AllowDragFlags;
  private DragManager _DragManager;
  private DropFlags _AllowDropFlags;
  private DropManager _DropManager;
  /// <summary>
  /// Unspecified leaves the feedback control's own layout choice in place; any other value is
  /// pushed to it in OnBeginDrag.
  /// </summary>
  private LayoutType _DragFeedbackLayoutType;
  /// <summary>
  /// Format key under which OnBeginDrag stores a List&lt;object&gt; of the selected items when
  /// PresetData, AutoMove or AutoCopy is set.
  /// </summary>
  private string _DragDataFormat = "ListBoxSelection";
  // This key is used to store the dragged items in the drag IDataObject.
  private string _AutoDragInternalFormatString = Guid.NewGuid().ToString();

  // ====================================
  // Constructor.
  // ====================================

  public ListBox()
  {
    // Drag management.
    _DragManager = new DragManager(this);
    // The manager events are wired once here; each handler reads the flag fields at event time, so
    // the flags can be changed after construction.
    _DragManager.CanDrag += OnCanDragCore;
    _DragManager.BeginDrag += OnBeginDrag;
    _DragManager.EndDrag += OnEndDrag;
    _DragManager.NoDrag += OnNoDrag;

    // Drop management.
    _DropManager = new DropManager(this);
    // CanDrop and CanDropRepeated share the same target and flag computation; Dropped goes through
    // the internal auto-drag path first.
    _DropManager.CanDrop += OnCanDropCore;
    _DropManager.CanDropRepeated += OnCanDropRepeatedCore;
    _DropManager.Dropped += OnDroppedCore;
  }

  // ====================================
  // Methods.
  // ====================================

  // -----------------
  // Drag
  // -----------------

  public DragFlags AllowDragFlags
  {
    get { return _AllowDragFlags; }
    set { _AllowDragFlags = value; }
  }

  public string DragDataFormat
  {
    get { return _DragDataFormat; }
    set
    {
      if (String.IsNullOrEmpty(value))
      {
        throw new ArgumentException("DragDataFormat must be a valid non empty string.");
      }
      _DragDataFormat = value;
    }
  }

  public LayoutType DragFeedbackLayoutType
  {
    get { return _DragFeedbackLayoutType; }
    set { _DragFeedbackLayoutType = value; }
  }

  private void OnCanDragCore(object sender, CanDragEventArgs e)
  {
    // Without the Enable flag the request is marked handled and CanDrag is left unset.
    if ((_AllowDragFlags & DragFlags.Enable) == 0)
    {
      e.Handled = true;
      return;
    }

    // Try to infer a ListBoxItem from the original source when e.RelatedSource is not specified.
    ListBoxItem listBoxItem = VisualTree.FindParent<ListBoxItem>(e.MouseButtonEventArgs.OriginalSource as DependencyObject, true);
    if (listBoxItem == null)
    {
      return;
    }
    e.RelatedSource = listBoxItem;

    // Invoke default handler first.
    OnCanDrag(this, e);
    if (e.CanDrag)
    {
      // True only when two or more items are selected.
      bool listBoxItemSelected = (SelectedItems.Count > 1);
      // When an already selected item of a multi-selection is pressed with no modifier keys, the
      // mouse event is marked handled so the ListBox does not act on the press and the selection
      // survives into the drag. WantNoDragEvent lets OnNoDrag reduce the selection to this item if
      // no drag follows.
      if ((listBoxItem.IsSelected) && (Keyboard.Modifiers == ModifierKeys.None))
      {
        if (listBoxItemSelected)
        {
          this.Focus();
          e.MouseButtonEventArgs.Handled = true;
          e.WantNoDragEvent = true;
        }
      }
    }
  }

  protected virtual void OnCanDrag(object sender, CanDragEventArgs e)
  {
    // With no CanDrag subscriber every drag is allowed and Handled is set. With a subscriber, the
    // result is whatever the subscriber writes into e.
    if (CanDrag != null)
    {
      CanDrag(sender, e);
    }
    else
    {
      // Default return before processing rest of ListBox- specific drag event infrastructure.
      e.CanDrag = true;
      e.Handled = true;
    }
  }

  protected virtual void OnBeginDrag(object sender, DraggingEventArgs e)
  {
    IList selectedItems = this.SelectedItems;
    // With nothing selected, no feedback or data is set and BeginDrag is not raised.
    if (selectedItems.Count == 0)
    {
      return;
    }

    // Preset feedback.
    bool allowFeedbackRootUIElement = ((_AllowDragFlags & DragFlags.PresetFeedbackRoot) != 0);
    bool allowFeedbackChildUIElement = ((_AllowDragFlags & DragFlags.PresetFeedbackChild) != 0);
    if (allowFeedbackRootUIElement | allowFeedbackChildUIElement)
    {
      List<UIElement> listElements = new List<UIElement>();
      ItemContainerGenerator itemContainerGenerator = this.ItemContainerGenerator;
      // Only the last selected items up to the feedback maximum are shown. Example: with 10
      // selected and a maximum of 4, i runs from 6 to 9.
      int numberOfElements = Math.Min(selectedItems.Count, DragFeedbackControl.PreferredMaximumNumberOfUIElements);
      for (int i = selectedItems.Count - numberOfElements; i < selectedItems.Count; i++)
      {
        // ContainerFromItem yields null for items with no generated container, and those items add
        // no feedback element.
        ListBoxItem listBoxItem = itemContainerGenerator.ContainerFromItem(selectedItems[i]) as ListBoxItem;
        if (listBoxItem != null)
        {
          // PresetFeedbackRoot wins when both feedback flags are set, so the whole container is
          // used rather than its content.
          if (allowFeedbackRootUIElement)
          {
            listElements.Add(listBoxItem);
          }
          else if (allowFeedbackChildUIElement)
          {
            // Make an attempt to use the content as a UIElement, in most cases
            // this attempt should succeed, even the data source contains plain
            // strings.
            var contentPresenter = VisualTree.FindAssignableChild<ContentPresenter>(listBoxItem);
            if (contentPresenter != null)
            {
              int count = VisualTreeHelper.GetChildrenCount(contentPresenter);
              if (count > 0)
              {
                var contentElement = VisualTreeHelper.GetChild(contentPresenter, 0) as UIElement;
                if (contentElement != null)
                {
                  listElements.Add(contentElement);
                }
              }
            }
          }
        }
      }
      if (listElements.Count > 0)
      {
        // The feedback receives the full selection count, not just the number of elements shown.
        DragFeedbackControl feedbackControl = new DragFeedbackControl(listElements, SelectedItems.Count);
        if (_DragFeedbackLayoutType != LayoutType.Unspecified)
        {
          feedbackControl.PreferredLayoutType = _DragFeedbackLayoutType;
        }
        e.DragFeedback = feedbackControl;
      }
    }

    // IDataObjects
    bool dragFlagsPresetData = ((_AllowDragFlags & DragFlags.PresetData) == DragFlags.PresetData);
    // PresetData, AutoMove and AutoCopy store a fresh List<object> copy of SelectedItems under
    // DragDataFormat, so later selection changes do not alter the dragged data.
    if (dragFlagsPresetData || IsAutoDrag)
    {
      List<Object> dragData = new List<Object>();
      foreach (Object dragObject in selectedItems)
      {
        dragData.Add(dragObject);
      }
      e.DataObject = new DataObject(_DragDataFormat, dragData);
    }

    // Auto drag
    List<Object> internalDragData;
    // Internal auto-drag data goes under this instance's GUID key; drop handling treats that key
    // as marking a drag that started from this same ListBox instance.
    if (IsAutoDragInternal)
    {
      internalDragData = new List<Object>();
      foreach (Object dragObject in selectedItems)
      {
        internalDragData.Add(dragObject);
      }
      // Creates an empty DataObject only if the earlier step left none, so both formats share one
      // object.
      if (e.DataObject == null)
      {
        e.DataObject = new DataObject();
      }
      e.DataObject.SetData(_AutoDragInternalFormatString, internalDragData);
    }
    // Allowed effects are only added to, never cleared, so bits set before this handler stay.
    if ((_AllowDragFlags & (DragFlags.AutoMove | DragFlags.AutoMoveInternal)) != 0)
    {
      e.AllowedEffects |= DragDropEffects.Move;
    }
    if ((_AllowDragFlags & (DragFlags.AutoCopy | DragFlags.AutoCopyInternal)) != 0)
    {
      e.AllowedEffects |= DragDropEffects.Copy;
    }

    // BeginDrag is raised after the defaults, so subscribers can replace the feedback, data or
    // effects set above.
    if (BeginDrag != null)
    {
      BeginDrag(sender, e);
    }
  }

  protected virtual void OnEndDrag(object sender, DraggingEventArgs e)
  {
    // Runs only when the drop ended with no effect and was not canceled; the dragged items are
    // then removed from ItemsSource.
    if ((_AllowDragFlags & DragFlags.AutoDeleteInternal) != 0 && e.Result == DragDropEffects.None && !e.Canceled)
    {
      DragHandleAutoDeleteInternal(e);
    }

    if (EndDrag != null)
    {
      EndDrag(sender, e);
    }
  }

  private void OnNoDrag(object sender, DraggingEventArgs e)
  {
    var itemContainer = e.RelatedSource as System.Windows.Controls.ListBoxItem;
    if ((itemContainer != null) && (Keyboard.Modifiers == ModifierKeys.None))
    {
      // Reset selection.
      this.SelectedItem = null;
      this.SelectedItem = ItemContainerGenerator.ItemFromContainer(itemContainer);
    }
  }

  // -----------------
  // Drop
  // -----------------

  public DropFlags AllowDropFlags
  {
    get { return _AllowDropFlags; }
    set
    {
      _AllowDropFlags = value;
      // The flags are mirrored into the DropManager as well as kept here.
      _DropManager.AllowDropFlags = _AllowDropFlags;
    }
  }

  private void OnCanDropCore(object sender, DropEventArgs e)
  {
    // With dropping disabled, the effect is cleared and the drag event is marked handled, so
    // nothing reaches CanDrop.
    if (_AllowDropFlags == DropFlags.None)
    {
      e.DragEventArgs.Effects = DragDropEffects.None;
      e.DragEventArgs.Handled = true;
      return;
    }

    // Sets RelatedTarget and DropFlags before the internal check, which clears OntoChild from the
    // flags set here.
    SetupDropEventsArgs(e);
    // Internal auto drag?
    if (IsAutoDragInternal)
    {
      // True only when the data carries this instance's key; the host's CanDrop is then skipped
      // and the beside flags alone decide the drop.
      bool handled = DragHandleAutoDragInternalCanDrop(e);
      if (handled)
      { // Unless we actually DO cancel the auto drag drop, don't go further.
        return;
      }
    }
    if (_AllowDropFlags != DropFlags.None)
    {
      OnCanDrop(this, e);
    }
  }

  private void OnCanDropRepeatedCore(object sender, DropEventArgs e)
  {
    // Here the internal check comes before the AllowDropFlags test, so a drag carrying this
    // instance's key is still processed when AllowDropFlags is None.
    if (IsAutoDragInternal)
    {
      SetupDropEventsArgs(e);
      bool handled = DragHandleAutoDragInternalCanDrop(e);
      if (handled)
      { // Unless we actually DO cancel the auto drag drop, don't go further.
        return;
      }
    }
    if (_AllowDropFlags != DropFlags.None)
    {
      SetupDropEventsArgs(e);
      OnCanDrop(this, e);
    }
    else
    {
      e.DragEventArgs.Effects = DragDropEffects.None;
      e.DragEventArgs.Handled = true;
      e.Handled = true;
    }
  }

  private void OnDroppedCore(object sender, DropEventArgs e)
  {
    // A drop carrying this instance's key is applied to ItemsSource and never reaches Dropped,
    // even when the flags lead to no change.
    if (IsAutoDragInternal)
    {
      bool handled = DragHandleAutoDragInternalDropped(e);
      if (handled)
      { // Unless we actually DO cancel the auto drag drop, don't go further.
        return;
      }
    }

    OnDropped(this, e);
  }

  protected virtual void OnCanDrop(object sender, DropEventArgs e)
  {
    // Without a CanDrop subscriber the effect is set to None, so drops other than internal
    // auto-drags are refused by default.
    if (CanDrop != null)
    {
      CanDrop(sender, e);
      e.DragEventArgs.Handled = true;
    }
    else
    {
      e.DragEventArgs.Effects = DragDropEffects.None;
    }
  }

  protected virtual void OnDropped(object sender, DropEventArgs e)
  {
    if (Dropped != null)
    {
      Dropped(sender, e);
    }
  }

  protected virtual void SetupDropEventsArgs(DropEventArgs e)
  {
    // RelatedTarget is the nearest enclosing element of this ListBox class or a ListBoxItem, or
    // null when there is neither.
    object relatedTarget = GetRelatedTarget(e.DragEventArgs.OriginalSource);
    e.RelatedTarget = relatedTarget;

    // Over the list's own background the drop goes onto the root; over an item the flags come from
    // the pointer position; anywhere else nothing is allowed.
    if (relatedTarget is ListBox)
    {
      e.DropFlags = DropFlags.OntoRoot;
      e.FeedbackDropFlags = DropFlags.OntoRoot;
    }
    else if (relatedTarget is ListBoxItem)
    {
      e.DropFlags = GetDropFlagsForListBoxItemDrop(e);
      e.FeedbackDropFlags = e.DropFlags;
    }
    else
    {
      e.DropFlags = DropFlags.None;
      e.FeedbackDropFlags = DropFlags.None;
    }
  }

  protected virtual object GetRelatedTarget(object source)
  {
    // Because ListBox here names this class, a plain WPF ListBox on the way up does not stop the
    // walk; null is returned when nothing matches up to the root.
    DependencyObject relatedTarget = source as DependencyObject;
    while (relatedTarget != null)
    {
      if ((relatedTarget is ListBox) || (relatedTarget is ListBoxItem))
      {
        break;
      }
      relatedTarget = VisualTreeHelper.GetParent(relatedTarget);
    }
    return relatedTarget;
  }

  protected virtual DropFlags GetDropFlagsForListBoxItemDrop(DropEventArgs e)
  {
    DropFlags allowDropFlags = e.AllowDropFlags;
    bool onto = ((allowDropFlags & DropFlags.OntoChild) != 0);
    bool beside = ((allowDropFlags & DropFlags.BesideChild) != 0);
    DropFlags dropFlags = DropFlags.None;
    if (onto)
    {
      dropFlags |= DropFlags.OntoChild;
    }
    // With no beside flag, OntoChild or None is returned without looking at the pointer position.
    if (!beside)
    {
      return dropFlags;
    }

    // Children need to be assigned.
    ListBoxItem targetListBoxItem = e.RelatedTarget as ListBoxItem;
    // Beside flags need a ListBoxItem target; otherwise nothing is allowed, not even OntoChild.
    if (targetListBoxItem == null)
    {
      return DropFlags.None;
    }

    bool checkLHS = ((allowDropFlags & DropFlags.LeftHandChild) != 0);
    bool checkRHS = ((allowDropFlags & DropFlags.RightHandChild) != 0);
    bool checkAbove = ((allowDropFlags & DropFlags.AboveChild) != 0);
    bool checkBelow = ((allowDropFlags & DropFlags.BelowChild) != 0);
    Size size = targetListBoxItem.RenderSize;
    Rect boundsCenter = new Rect(size);
    // Each enabled side claims a third of the item when onto drops are allowed, else a half.
    // Example: a 90-wide item with onto, left and right enabled gives subWidth 30 and a center
    // band from 30 to 60, so x 10 is left, 45 onto and 75 right. Without onto, subWidth is 45 and
    // the band shrinks to zero width at 45.
    double modifier = (onto) ? 3 : 2;
    double subWidth = size.Width / modifier;
    double subHeight = size.Height / modifier;

    if (checkLHS)
    {
      boundsCenter.X += subWidth;
      boundsCenter.Width -= subWidth;
    }
    if (checkRHS)
    {
      // Max keeps the width from going negative after both sides are cut away.
      boundsCenter.Width = Math.Max(0, boundsCenter.Width - subWidth);
    }
    if (checkAbove)
    {
      boundsCenter.Y += subHeight;
      boundsCenter.Height -= subHeight;
    }
    if (checkBelow)
    {
      boundsCenter.Height = Math.Max(0, boundsCenter.Height - subHeight);
    }

    Point pointInTargetListBoxItem = e.DragEventArgs.GetPosition(targetListBoxItem);
    // Inside the center band the result is OntoChild alone; outside it, side flags are added to
    // any OntoChild bit set earlier.
    if (onto && boundsCenter.Contains(pointInTargetListBoxItem))
    {
      return DropFlags.OntoChild;
    }

    // A point exactly on a band edge matches no side.
    if ((checkLHS) && (pointInTargetListBoxItem.X < boundsCenter.Left))
    {
      dropFlags |= DropFlags.LeftHandChild;
    }
    if ((checkRHS) && (pointInTargetListBoxItem.X > boundsCenter.Right))
    {
      dropFlags |= DropFlags.RightHandChild;
    }
    if ((checkAbove) && (pointInTargetListBoxItem.Y < boundsCenter.Top))
    {
      dropFlags |= DropFlags.AboveChild;
    }
    if ((checkBelow) && (pointInTargetListBoxItem.Y > boundsCenter.Bottom))
    {
      dropFlags |= DropFlags.BelowChild;
    }
    return dropFlags;
  }

  // -----------------
  // Internal auto drag.
  // -----------------
  private bool IsAutoDragInternal
  {
    // True when any of the three internal flags is set; this decides whether the GUID-keyed data
    // is written and looked for.
    get { return ((_AllowDragFlags & (DragFlags.AutoMoveInternal | DragFlags.AutoCopyInternal | DragFlags.AutoDeleteInternal)) != 0); }
  }

  private bool IsAutoDrag
  {
    get { return ((_AllowDragFlags & (DragFlags.AutoMove | DragFlags.AutoCopy)) != 0); }
  }

  private bool DragHandleAutoDragInternalCanDrop(DropEventArgs e)
  {
    IDataObject data = e.DragEventArgs.Data;
    if (data.GetDataPresent(_AutoDragInternalFormatString))
    {
      // Clearing OntoChild means an internal drag can only drop beside items, and leaves only the
      // side flags that the insertion index is derived from.
      e.DropFlags &= ~DropFlags.OntoChild;
      e.FeedbackDropFlags &= ~DropFlags.OntoChild;
      return true;
    }
    return false;
  }

  private bool DragHandleAutoDragInternalDropped(DropEventArgs e)
  {
    IDataObject data = e.DragEventArgs.Data;
    if (data.GetDataPresent(_AutoDragInternalFormatString))
    {
      IList dragObjects = data.GetData(_AutoDragInternalFormatString) as IList;
      if (dragObjects != null)
      {
        IList target = ItemsSource as IList;
        // IndexFromContainer gives -1 when RelatedTarget is not an item container.
        int insertionIndex = this.ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);
        // Nothing is changed unless ItemsSource is an IList and a beside flag is set, yet the key
        // is still reported as handled.
        if ((target == null) || ((e.DropFlags & DropFlags.BesideChild) == 0))
        {
          return true;
        }
        // This is an exact equality test: only a lone right or below flag moves the insertion
        // point past the target item.
        if ((e.DropFlags == DropFlags.RightHandChild) || (e.DropFlags == DropFlags.BelowChild))
        {
          insertionIndex++;
        }
        // Copy is tested first, so when both effects are set the items are copied. Each copy goes
        // through CloneListBoxDataItem when it has a subscriber; otherwise the same object is
        // inserted again.
        if ((e.DragEventArgs.Effects & DragDropEffects.Copy) != 0)
        {
          foreach (Object dragObject in dragObjects)
          {
            target.Insert(insertionIndex++, (CloneListBoxDataItem != null) ? CloneListBoxDataItem(dragObject) : dragObject);
          }
        }
        else if ((e.DragEventArgs.Effects & DragDropEffects.Move) != 0)
        {
          // Use the Move method if any exist (ObservableCollection.Move triggers better events).
          Type type = target.GetType();
          MethodInfo moveMethodInfo = null;
          // Only ObservableCollection<T> gets its Move method called; other lists use RemoveAt
          // followed by Insert.
          if ((type.IsGenericType) && (type.GetGenericTypeDefinition() == typeof(ObservableCollection<>)))
          {
            moveMethodInfo = type.GetMethod("Move");
          }

          foreach (Object dragObject in dragObjects)
          {
            int index = target.IndexOf(dragObject);
            if (index >= 0)
            {
              // Example: in [A,B,C,D], dropping A below C gives insertionIndex 3. A sits at 0,
              // before that point, so the index drops to 2 to allow for the removal, and Move(0,2)
              // yields [B,C,A,D].
              if (index < insertionIndex)
              {
                insertionIndex--;
              }
              if (insertionIndex != index)
              {
                if (moveMethodInfo != null)
                {
                  moveMethodInfo.Invoke(target, new Object[] { index, insertionIndex++ });
                }
                else
                {
                  target.RemoveAt(index);
                  target.Insert(insertionIndex++, dragObject);
                }
              }
              else
              {
                // An item already at the insertion point stays where it is, and the next item goes
                // after it.
                insertionIndex++;
              }
            }
            else
            {
              // Dragged items no longer in the list are inserted rather than moved.
              target.Insert(insertionIndex++, dragObject);
            }
          }
        }
      }
      return true;
    }
    return false;
  }

  private void DragHandleAutoDeleteInternal(DraggingEventArgs e)
  {
    IDataObject data = e.DataObject;
    if (data.GetDataPresent(_AutoDragInternalFormatString))
    {
      IList dragObjects = data.GetData(_AutoDragInternalFormatString) as IList;
      if (dragObjects != null)
      {
        // Deletion needs ItemsSource to be an IList; otherwise the items are left as they are.
        IList target = ItemsSource as IList;
        if (target == null)
        {
          return;
        }
        foreach (Object dragObject in dragObjects)
        {
          target.Remove(dragObject);
        }
      }
    }
  }
}
}
