using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace WELTETIX.Translation
{
    public delegate void CultureChangedEventHandler(CultureInfo culture);

    /// <summary>What Localize returns for a key no table holds.</summary>
    public enum LocalizeFailedMode
    {
        ReturnKey,
        ReturnNull,
        ReturnNameOnly,             // the last dotted part of the key
        OriginalText = ReturnKey,   // the key as written in markup is the original text
        Original = ReturnNull       // the caller keeps the control's original text
    }

    public enum GetCulturesMode
    {
        SupportedTranslations,      // the cultures the tables hold, as written there
        CreateSpecificCultures,     // the same, as specific cultures (en -> en-US)
        AvailableForGui = SupportedTranslations
    }

    public interface ITranslate
    {
        string Localize(string key);
    }

    public interface ITranslator : ITranslate
    {
        string Localize(string key, LocalizeFailedMode mode);
        LocalizeFailedMode LocalizeFailedMode { get; set; }
        CultureInfo CurrentCulture { get; set; }
        event CultureChangedEventHandler CultureChanged;
        CultureInfo[] Cultures(GetCulturesMode mode);
        void Add(XmlTranslatorProvider provider, bool first);
    }

    /// <summary>
    /// Looks keys up in the tables added, for the current culture, then its parents, then each table's
    /// first language.
    /// </summary>
    public class Translator : ITranslator
    {
        public static readonly Translator Global = new Translator();

        readonly List<XmlTranslatorProvider> m_Providers = new List<XmlTranslatorProvider>();
        CultureInfo m_Culture = CultureInfo.CurrentUICulture;

        public LocalizeFailedMode LocalizeFailedMode { get; set; }

        public event CultureChangedEventHandler CultureChanged;

        public CultureInfo CurrentCulture
        {
            get { return m_Culture; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value.Equals(m_Culture))
                    return;
                m_Culture = value;
                CultureChanged?.Invoke(value);
            }
        }

        /// <summary>Adds a table; first: its keys win over the tables already held, else they only fill gaps.
        /// A table already held (same file) is replaced.</summary>
        public void Add(XmlTranslatorProvider provider, bool first)
        {
            lock (m_Providers)
            {
                m_Providers.RemoveAll(p => string.Equals(p.FileName, provider.FileName, StringComparison.OrdinalIgnoreCase));
                m_Providers.Insert(first ? 0 : m_Providers.Count, provider);
            }
        }

        public string Localize(string key)
        {
            return Localize(key, LocalizeFailedMode);
        }

        public string Localize(string key, LocalizeFailedMode mode)
        {
            if (key == null)
                return null;
            lock (m_Providers)
            {
                for (CultureInfo c = m_Culture; ; c = c.Parent)
                {
                    foreach (XmlTranslatorProvider p in m_Providers)
                    {
                        string s = p.Lookup(c.Name, key);
                        if (s != null)
                            return s;
                    }
                    if (c.Name.Length == 0)
                        break;
                }
                foreach (XmlTranslatorProvider p in m_Providers)
                {
                    string s = p.Lookup(p.DefaultCulture, key);
                    if (s != null)
                        return s;
                }
            }
            switch (mode)
            {
                case LocalizeFailedMode.ReturnNull: return null;
                case LocalizeFailedMode.ReturnNameOnly: return key.Substring(key.LastIndexOf('.') + 1);
                default: return key;
            }
        }

        public CultureInfo[] Cultures(GetCulturesMode mode)
        {
            lock (m_Providers)
            {
                return m_Providers.SelectMany(p => p.CultureNames).Where(n => n.Length > 0)
                    .Select(n => mode == GetCulturesMode.CreateSpecificCultures ? CultureInfo.CreateSpecificCulture(n) : new CultureInfo(n))
                    .Distinct().ToArray();
            }
        }
    }
}
