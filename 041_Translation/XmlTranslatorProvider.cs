/*
 * Parses one translation file at construction into per-culture key/text tables, with culture names
 * matched case-insensitively. The first Language element's culture is kept as the fallback. The
 * translator reads these tables through Lookup and CultureNames.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WELTETIX.Translation
{
    /// <summary>
    /// A translation table, the file &lt;directory&gt;/&lt;name&gt;.xml:
    /// &lt;Translation&gt;&lt;Language Culture="en"&gt;&lt;String Key="k"&gt;text&lt;/String&gt;...&lt;/Language&gt;...&lt;/Translation&gt;.
    /// The first Language is the one used when the current culture has no text for a key.
    /// </summary>
    public class XmlTranslatorProvider
    {
        readonly Dictionary<string, Dictionary<string, string>> m_Tables = new Dictionary<string, Dictionary<string, string>>(System.StringComparer.OrdinalIgnoreCase);

        public XmlTranslatorProvider(string directory, string name)
        {
            FileName = Path.GetFullPath(Path.Combine(directory, name + ".xml"));
            foreach (XElement language in XDocument.Load(FileName).Root.Elements("Language"))
            {
                // A Language without Culture is stored under the empty name, the invariant
                // culture, which the translator's parent walk reaches last.
                string culture = (string)language.Attribute("Culture") ?? string.Empty;
                if (DefaultCulture == null)
                    DefaultCulture = culture;
                Dictionary<string, string> table;
                // Repeated Language elements for one culture merge into one table, and a later
                // String with the same Key overwrites the earlier text.
                if (!m_Tables.TryGetValue(culture, out table))
                    m_Tables[culture] = table = new Dictionary<string, string>();
                foreach (XElement s in language.Elements("String"))
                    table[(string)s.Attribute("Key")] = s.Value;
            }
        }

        public string FileName { get; }

        internal string DefaultCulture { get; }

        internal IEnumerable<string> CultureNames { get { return m_Tables.Keys; } }

        internal string Lookup(string culture, string key)
        {
            Dictionary<string, string> table;
            string text;
            // A null culture, unknown culture or unknown key gives null, so the caller goes on to
            // the next table.
            return culture != null && m_Tables.TryGetValue(culture, out table) && table.TryGetValue(key, out text) ? text : null;
        }
    }
}
