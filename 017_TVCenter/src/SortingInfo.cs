/*
 * Describes one sort option: a name, the property to sort by, and whether the name is shown
 * through the global translator. SortingInfoCollection is a plain list of these options.
 */
using System.Collections.Generic;
using WELTETIX.Translation;

namespace TvApp
{
    public class SortingInfo
    {
        private string m_Name;
        private string m_PropertyName;
        private bool m_Localize;

        /// <summary>
        /// Localization defaults to on.
        /// </summary>
        public SortingInfo(string name, string propertyName) :
            this(name, propertyName, true)
        {
        }

        public SortingInfo(string name, string propertyName, bool localize)
        {
            m_Name = name;
            m_PropertyName = propertyName;
            m_Localize = localize;
        }

        public string DisplayName
        {
            get
            {
                // Translation runs on each read, so the label follows the translator's current
                // language.
                return m_Localize == true ? Translator.Global.Localize(m_Name) : m_Name;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public string PropertyName
        {
            get
            {
                return m_PropertyName;
            }
        }
    }

    public class SortingInfoCollection : List<SortingInfo>
    {
    }
}
