using System;
using System.Collections.ObjectModel;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// List of NamedObjects for Enums, whose names are localized and whch change when culture changes.
    /// </summary>
    /// <typeparam name="T">The enum type whose values and names are used.</typeparam>
    public class ObservableLocalizedEnumList<T> : ObservableCollection<NamedObject<T>>
    {
        /// <summary>
        /// Null means every value of T, in Enum.GetValues order.
        /// </summary>
        public ObservableLocalizedEnumList()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ObservableLocalizedEnumList{T}"/>
        /// </summary>
        /// <param name="init">Can be null. If not null, pass the enum values that should be used and apprear in this list. Can be used to filter aenums.</param>
        public ObservableLocalizedEnumList(T[] init)
        {
            ITranslator translator = Translator.Global;
            // Without a global translator at construction, no handler is attached and the list
            // stays empty, even if a translator appears later.
            if (translator != null) translator.CultureChanged += OnCultureChanged;

            InitList(init);
        }

        private void InitList(T[] init)
        {
            Type t = typeof(T);
            ITranslator translator = Translator.Global;
            if (translator != null)
            {
                this.Clear();
                foreach (T value in (init != null) ? init : (T[])Enum.GetValues(t))
                {
                    // The key is the type name and the value name, so value Red of enum Color
                    // gives "Color.Red". A value not defined in T gives "Color.".
                    String name = translator.Localize(String.Format("{0}.{1}", t.Name, Enum.GetName(t, value)));
                    this.Add(new NamedObject<T>(name, value));
                }
            }
        }

        private void UpdateList()
        {
            Type t = typeof(T);
            ITranslator translator = Translator.Global;
            if (translator != null)
            {
                // Names are replaced in place, keeping the same items in the same order.
                foreach (NamedObject<T> no in this)
                {
                    no.Name = translator.Localize(String.Format("{0}.{1}", t.Name, Enum.GetName(t, no.Value)));
                }
            }
        }

        private void OnCultureChanged(System.Globalization.CultureInfo culture)
        {
            UpdateList();
        }
    }
}
