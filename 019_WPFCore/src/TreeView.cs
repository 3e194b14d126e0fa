/*
 * Adds drag and drop to the WPF TreeView by routing DragManager and DropManager events through its
 * own handlers into public events. Starting a drag records the dragged data item and the list
 * holding it, and ending the drag clears them. Between the two, a data object carrying this
 * instance's private format marks a drag as internal. While dragging over the tree, each position
 * becomes drop flags passed to CanDropInternal or CanDrop, whose handlers set the effect. Dropped
 * then lets the caller make the change, using ResolveDropData to work out the lists and the index
 * involved.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WELTETIX.WPFCore
{
    /// <summary>A tree view whose items can be dragged (the data item, as a list under DragDataFormat) and dropped on:
    /// into an item, before or after it (upper or lower quarter), or onto the empty tree (NewList). Drops of its own items
    /// are offered through CanDropInternal, others through CanDrop; the handlers decide and Dropped carries them out.</summary>
    public class TreeView : System.Windows.Controls.TreeView
    {
        /// <summary>
        /// Returns the copy to insert; ResolveDropData calls it with the dragged item.
        /// </summary>
        public delegate object CloneTreeViewDataItemEventHandler(object dataItem);

        public event CanDragEventHandler CanDrag;
        public event DraggingEventHandler BeginDrag;
        public event DraggingEventHandler EndDrag;
        public event CanDropEventHandler CanDrop;
        public event CanDropEventHandler CanDropInternal;
        public event DroppedEventHandler Dropped;
        /// <summary>Asked for a copy of a data item dropped with the copy effect (ResolveDropData hands the copy on).</summary>
        public event CloneTreeViewDataItemEventHandler CloneTreeViewDataItem;

        /// <summary>
        /// A fresh GUID per instance makes this marker unique to this tree, so drags from any other
        /// tree or application count as external.
        /// </summary>
        private readonly string m_InternalFormat = "TreeViewInternal_" + Guid.NewGuid().ToString();
        private readonly DragManager m_DragManager;
        private readonly DropManager m_DropManager;
        private object m_DragItem;
        /// <summary>
        /// Set in OnBeginDragCore and cleared in OnEndDragCore; non-null only while a drag started
        /// in this tree is in progress.
        /// </summary>
        private IList m_DragList;
        private string m_DragDataFormat = "TreeViewSelection";

        public TreeView()
        {
            m_DragManager = new DragManager(this);
            m_DragManager.CanDrag += OnCanDragCore;
            m_DragManager.BeginDrag += OnBeginDragCore;
            m_DragManager.EndDrag += OnEndDragCore;
            m_DropManager = new DropManager(this);
            // Every drop position is allowed here; the CanDrop handlers narrow it by setting
            // effects.
            m_DropManager.AllowDropFlags = DropFlags.OntoRoot | DropFlags.OntoChild | DropFlags.AboveChild | DropFlags.BelowChild;
            m_DropManager.CanDrop += OnCanDropCore;
            // The same handler serves the first check and each repeated one while the mouse moves
            // over the tree.
            m_DropManager.CanDropRepeated += OnCanDropCore;
            m_DropManager.Dropped += OnDroppedCore;
        }

        public string DragDataFormat
        {
            get { return m_DragDataFormat; }
            set
            {
                // Null or empty is rejected; a change applies from the next drag on.
                if (String.IsNullOrEmpty(value)) throw new ArgumentException("DragDataFormat must be a valid non empty string.");
                m_DragDataFormat = value;
            }
        }

        private void OnCanDragCore(object sender, CanDragEventArgs e)
        {
            // Walks up from the element under the mouse to its TreeViewItem; a press outside any
            // item returns without setting CanDrag.
            TreeViewItem item = VisualTree.FindParent<TreeViewItem>(e.MouseButtonEventArgs.OriginalSource as DependencyObject, true);
            if (item == null) return;
            e.RelatedSource = item;
            // Without a CanDrag handler, every item may be dragged.
            if (CanDrag != null) CanDrag(this, e);
            else e.CanDrag = true;
        }

        private void OnBeginDragCore(object sender, DraggingEventArgs e)
        {
            var item = e.RelatedSource as TreeViewItem;
            if (item == null) return;
            m_DragItem = item.DataContext;
            // The list holding the item, taken from its parent item or the tree; null when that
            // control's ItemsSource is not an IList.
            m_DragList = ListOf(ParentOf(item));
            // The data item is wrapped in a one-element list under DragDataFormat, with the
            // internal marker set beside it.
            e.DataObject = new DataObject(m_DragDataFormat, new ArrayList { m_DragItem });
            e.DataObject.SetData(m_InternalFormat, true);
            e.AllowedEffects = DragDropEffects.Move | DragDropEffects.Copy;
            // Handlers run after the defaults, so they may replace the data object or narrow the
            // effects.
            if (BeginDrag != null) BeginDrag(this, e);
        }

        private void OnEndDragCore(object sender, DraggingEventArgs e)
        {
            if (EndDrag != null) EndDrag(this, e);
            m_DragItem = null;
            m_DragList = null;
        }

        private void OnCanDropCore(object sender, DropEventArgs e)
        {
            var item = VisualTree.FindParent<TreeViewItem>(e.DragEventArgs.OriginalSource as DependencyObject, true);
            // Off any item the target is the tree itself, and the drop means a new entry in the
            // root list.
            e.RelatedTarget = (object)item ?? this;
            if (item == null)
                e.DropFlags = DropFlags.NewList;
            else
            {
                // Measured against the header when the template names PART_Header, because an
                // expanded item's ActualHeight includes its children.
                double y = e.DragEventArgs.GetPosition(item).Y, h = item.ActualHeight;
                var header = item.Template != null ? item.Template.FindName("PART_Header", item) as FrameworkElement : null;
                if (header != null) h = header.ActualHeight;
                // Splits the height into quarters: with a 20-pixel header, y below 5 inserts
                // before, above 15 inserts after, and 5 to 15 drops into the item.
                e.DropFlags = y < h / 4 ? DropFlags.InsertBefore : y > h * 3 / 4 ? DropFlags.InsertAfter : DropFlags.Into;
            }
            e.FeedbackDropFlags = e.DropFlags;
            DropManager.SetupDragDropEffects(e.DragEventArgs);
            // Internal drags go to CanDropInternal and others to CanDrop; if the matching handler
            // is absent, the drop is refused with no effect.
            CanDropEventHandler handler = IsInternal(e) ? CanDropInternal : CanDrop;
            if (handler != null) handler(this, e);
            else e.DragEventArgs.Effects = DragDropEffects.None;
            // Marked handled so that outer elements do not process the event again.
            e.DragEventArgs.Handled = true;
        }

        private void OnDroppedCore(object sender, DropEventArgs e)
        {
            // Dropped is raised only when both a position and an effect were accepted.
            if (Dropped != null && e.DropFlags != DropFlags.None && e.DragEventArgs.Effects != DragDropEffects.None) Dropped(this, e);
        }

        private bool IsInternal(DropEventArgs e)
        {
            // Requires both the recorded item and this instance's marker, so a data object from
            // elsewhere is never treated as internal.
            return m_DragItem != null && e.DragEventArgs.Data.GetDataPresent(m_InternalFormat);
        }

        /// <summary>What an internal drop means: the target item, the dragged data item (a copy from CloneTreeViewDataItem for
        /// the copy effect) and its list, the list the drop inserts into and the index there (-1: at the end).</summary>
        public void ResolveDropData(DropEventArgs e, out TreeViewItem tvi, out object originalDataItem, out IList originalDataItems, out IList targetDataItems, out int index)
        {
            // Null for a drop onto the empty area of the tree.
            tvi = e.RelatedTarget as TreeViewItem;
            originalDataItem = IsInternal(e) ? m_DragItem : null;
            originalDataItems = IsInternal(e) ? m_DragList : null;
            // A clone is made only for an internal drop with the Copy effect and a handler;
            // external drops give a null item and list.
            if (originalDataItem != null && (e.DragEventArgs.Effects & DragDropEffects.Copy) != 0 && CloneTreeViewDataItem != null)
                originalDataItem = CloneTreeViewDataItem(originalDataItem);
            targetDataItems = null;
            index = -1;
            if (tvi == null)
            {
                // A drop on the tree appends to its root list, with index -1.
                targetDataItems = ListOf(this);
                return;
            }
            if ((e.DropFlags & DropFlags.Into) != 0)
            {
                // A drop into an item appends to that item's child list.
                targetDataItems = ListOf(tvi);
                return;
            }
            ItemsControl parent = ParentOf(tvi);
            targetDataItems = ListOf(parent);
            // IndexFromContainer gives -1 when the container is not found, and -1 then stays. A
            // target at index 2 yields 2 for InsertBefore and 3 for InsertAfter.
            index = parent.ItemContainerGenerator.IndexFromContainer(tvi);
            if (index >= 0 && (e.DropFlags & DropFlags.InsertAfter) != 0) index++;
        }

        private static ItemsControl ParentOf(TreeViewItem item)
        {
            return ItemsControl.ItemsControlFromItemContainer(item);
        }

        private static IList ListOf(ItemsControl control)
        {
            if (control == null) return null;
            var view = control.ItemsSource as ICollectionView;
            // A collection view is unwrapped to its source list so changes reach the underlying
            // data; items added without ItemsSource give null.
            return view != null ? view.SourceCollection as IList : control.ItemsSource as IList;
        }
    }
}
