/*
 * Pairs a value with a display name that ToString returns, raising PropertyChanged when the name
 * changes; the non-generic list fills itself from an enum's members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WELTETIX.Misc.Util
{
    /// <summary>A value with a display name (shown by ToString, e.g. in lists and combo boxes).</summary>
    [Serializable]
    public class NamedObject<T> : INotifyPropertyChanged
    {
        private string m_Name;

        public NamedObject(string name, T value) { m_Name = name; Value = value; }

        /// <summary>
        /// The event's backing field is skipped by serialization, so subscribers are not serialized
        /// with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return m_Name; }
            set
            {
                // Setting the same name again raises no event.
                if (m_Name == value) return;
                m_Name = value;
                var h = PropertyChanged;
                if (h != null) h(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public T Value { get; private set; }

        public override string ToString() { return m_Name; }
    }

    [Serializable]
    public class NamedObject : NamedObject<object>
    {
        public NamedObject(string name, object value) : base(name, value) { }
    }

    public class NamedObjectList<T> : List<NamedObject<T>>
    {
    }

    /// <summary>The members of an enum as named objects, in declaration order.</summary>
    public class NamedObjectList : List<NamedObject>
    {
        public NamedObjectList(Type enumType)
        {
            // Enum.GetValues returns the members sorted by their underlying values, and each gets
            // its display name from Enum.GetName.
            foreach (object value in Enum.GetValues(enumType))
                Add(new NamedObject(Enum.GetName(enumType, value), value));
        }
    }
}
