/*
 * A CollectionBase subclass that checks each stored item against an optional item type and raises
 * ListChanged after inserts, removals, replacements and clears, in the form data binding listens
 * for.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace WELTETIX.Misc.Util
{
    public interface ICustomProperties
    {
        IDictionary CustomProperties { get; }
    }

    /// <summary>A list of items of one type that reports its changes through ListChanged (for data binding).</summary>
    public class ListBase : CollectionBase
    {
        private readonly Type m_ItemType;

        /// <summary>
        /// Without an item type any non-null item is accepted.
        /// </summary>
        protected ListBase() { }
        protected ListBase(Type itemType) { m_ItemType = itemType; }

        public event ListChangedEventHandler ListChanged;

        protected virtual void OnListChanged(ListChangedEventArgs e)
        {
            var h = ListChanged;
            if (h != null) h(this, e);
        }

        /// <summary>Throws when the item is not of the list's item type.</summary>
        protected virtual void ValidateItem(object value)
        {
            // Null is rejected even when no item type is set.
            if (value == null || (m_ItemType != null && !m_ItemType.IsInstanceOfType(value)))
                throw new ArgumentException("Item must be a " + (m_ItemType != null ? m_ItemType.Name : "non-null value"), "value");
        }

        /// <summary>
        /// CollectionBase calls OnValidate before it stores an item, so a wrong item throws before
        /// the list changes.
        /// </summary>
        protected override void OnValidate(object value) { ValidateItem(value); }
        protected override void OnInsertComplete(int index, object value) { OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index)); }
        protected override void OnRemoveComplete(int index, object value) { OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index)); }
        protected override void OnSetComplete(int index, object oldValue, object newValue) { OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index)); }
        /// <summary>
        /// A clear has no single index, so Reset is sent with -1.
        /// </summary>
        protected override void OnClearComplete() { OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1)); }
    }
}
