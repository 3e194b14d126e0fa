/*
 * Wraps a Dictionary and raises DictionaryChanged with the action, key, old and new value after
 * each add, replace, remove or clear of a non-empty dictionary. Generic and non-generic interface
 * members all route writes through the same indexer, Add and Remove, so every change path raises
 * the event, while reads go straight to the inner dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WELTETIX.Misc.Util
{
    public enum NotifyDictionaryChangedAction { Add, Remove, Replace, Reset }

    public class NotifyDictionaryChangedEventArgs<TKey, TValue> : EventArgs
    {
        public NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action, TKey key, TValue oldValue, TValue newValue)
        {
            Action = action; Key = key; OldValue = oldValue; NewValue = newValue;
        }
        public NotifyDictionaryChangedAction Action { get; private set; }
        public TKey Key { get; private set; }
        public TValue OldValue { get; private set; }
        public TValue NewValue { get; private set; }
    }

    /// <summary>A dictionary that reports every change; also a plain IDictionary so XAML can write and read it.</summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary
    {
        private readonly Dictionary<TKey, TValue> m_Dict = new Dictionary<TKey, TValue>();

        public event EventHandler<NotifyDictionaryChangedEventArgs<TKey, TValue>> DictionaryChanged;

        private void OnChanged(NotifyDictionaryChangedAction action, TKey key, TValue oldValue, TValue newValue)
        {
            var h = DictionaryChanged;
            if (h != null) h(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(action, key, oldValue, newValue));
        }

        public TValue this[TKey key]
        {
            get { return m_Dict[key]; }
            set
            {
                TValue old;
                bool had = m_Dict.TryGetValue(key, out old);
                // Assigning a value equal to the stored one is ignored; object.Equals handles
                // nulls and otherwise uses the value's own Equals.
                if (had && Equals(old, value)) return;
                m_Dict[key] = value;
                // For a new key, old is still default, so Add is reported with a default old
                // value.
                OnChanged(had ? NotifyDictionaryChangedAction.Replace : NotifyDictionaryChangedAction.Add, key, old, value);
            }
        }

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate key before the event, so no change is reported.
            m_Dict.Add(key, value);
            OnChanged(NotifyDictionaryChangedAction.Add, key, default(TValue), value);
        }

        public bool Remove(TKey key)
        {
            TValue old;
            if (!m_Dict.TryGetValue(key, out old)) return false;
            // The old value read above is passed with the Remove notice, so listeners learn what
            // was removed.
            m_Dict.Remove(key);
            OnChanged(NotifyDictionaryChangedAction.Remove, key, old, default(TValue));
            return true;
        }

        public void Clear()
        {
            // Clearing an empty dictionary raises nothing; otherwise one Reset carries default key
            // and values, not the removed entries.
            if (m_Dict.Count == 0) return;
            m_Dict.Clear();
            OnChanged(NotifyDictionaryChangedAction.Reset, default(TKey), default(TValue), default(TValue));
        }

        public bool ContainsKey(TKey key) { return m_Dict.ContainsKey(key); }
        public bool TryGetValue(TKey key, out TValue value) { return m_Dict.TryGetValue(key, out value); }
        /// <summary>
        /// These are live views of the inner dictionary, so they follow later changes.
        /// </summary>
        public ICollection<TKey> Keys { get { return m_Dict.Keys; } }
        public ICollection<TValue> Values { get { return m_Dict.Values; } }
        public int Count { get { return m_Dict.Count; } }
        public bool IsReadOnly { get { return false; } }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return m_Dict.GetEnumerator(); }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)m_Dict).Contains(item); }
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int index) { ((ICollection<KeyValuePair<TKey, TValue>>)m_Dict).CopyTo(array, index); }
        /// <summary>
        /// Removes only when the stored value equals the pair's value, so a pair with a different
        /// value leaves the entry in place.
        /// </summary>
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Dict.GetEnumerator(); }

        /// <summary>
        /// The non-generic getter returns null for a missing key instead of throwing; the casts
        /// fail for a key or value of the wrong type.
        /// </summary>
        object IDictionary.this[object key] { get { TValue v; return m_Dict.TryGetValue((TKey)key, out v) ? (object)v : null; } set { this[(TKey)key] = (TValue)value; } }
        void IDictionary.Add(object key, object value) { Add((TKey)key, (TValue)value); }
        /// <summary>
        /// Contains and Remove of the non-generic view ignore a key of another type instead of
        /// throwing.
        /// </summary>
        bool IDictionary.Contains(object key) { return key is TKey && m_Dict.ContainsKey((TKey)key); }
        /// <summary>
        /// Enumerates the inner dictionary directly, so no event is involved.
        /// </summary>
        IDictionaryEnumerator IDictionary.GetEnumerator() { return ((IDictionary)m_Dict).GetEnumerator(); }
        void IDictionary.Remove(object key) { if (key is TKey) Remove((TKey)key); }
        bool IDictionary.IsFixedSize { get { return false; } }
        ICollection IDictionary.Keys { get { return m_Dict.Keys; } }
        ICollection IDictionary.Values { get { return m_Dict.Values; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)m_Dict).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        /// <summary>
        /// Locking on this SyncRoot locks the inner dictionary's root object.
        /// </summary>
        object ICollection.SyncRoot { get { return ((ICollection)m_Dict).SyncRoot; } }
    }
}
