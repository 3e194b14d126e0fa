using System;
using System.Collections.Generic;
using WELTETIX.Translation;

namespace WELTETIX.Misc.Util
{
    /// <summary>Enum values with their texts (key "&lt;EnumType&gt;.&lt;Member&gt;") for combo boxes; SelectedValuePath "Value".</summary>
    public class LocalizedEnumList<T> : NamedObjectList<T>
    {
        public void Add(T value)
        {
            // The display text is looked up by enum type and value, following the key scheme in
            // the class summary.
            Add(new NamedObject<T>(TranslatorHelper.EnumGetValue(typeof(T), value), value));
        }

        /// <summary>All members of the enum but those in <paramref name="exclude"/>.</summary>
        public static LocalizedEnumList<T> Create(IList<T> exclude = null)
        {
            var list = new LocalizedEnumList<T>();
            // Enum.GetValues returns members sorted by underlying value, so the list follows that
            // order. A null exclude list keeps every member.
            foreach (T value in Enum.GetValues(typeof(T)))
                if (exclude == null || !exclude.Contains(value))
                    list.Add(value);
            return list;
        }
    }
}
