using System.Globalization;
using System.Text;
using System.Xml;
using WELTETIX.Misc.IO;

namespace WebUpdater
{
    /// <summary>
    /// Reads an update file:
    /// &lt;Updates Product="..."&gt;
    ///   &lt;Update Name="..." File="path below -url" Url="web page" Version="..." Severity="..." Enabled="true|false"/&gt;
    ///   &lt;Translation Culture="de" Name="update name"&gt;translated name&lt;/Translation&gt;
    /// &lt;/Updates&gt;
    /// An update is listed unless the registry state kept under the CRC of its name and file says it was installed,
    /// hidden or ignored.
    /// </summary>
    public class ParseUpdateFile
    {
        public string Product { get; private set; }

        public UpdateData Run(string path)
        {
            var data = new UpdateData();
            var doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;
            Product = root.GetAttribute("Product");
            CultureInfo culture = CultureInfo.CurrentUICulture;
            foreach (XmlElement e in root.SelectNodes("Update"))
            {
                string name = e.GetAttribute("Name"), file = Attr(e, "File");
                // The state is looked up under the CRC of name and file joined with no separator,
                // so SetFeatureUpdateState must be given that same string. An update with no
                // stored state (STATUS_UNKNOWN) is listed.
                if (IsNew(name + file))
                    data.UpdateList.Add(new UpdateTask(name, file, Attr(e, "Url"), e.GetAttribute("Enabled") != "false",
                        Attr(e, "Version"), Attr(e, "Severity")));
            }
            foreach (XmlElement e in root.SelectNodes("Translation"))
            {
                string c = e.GetAttribute("Culture");
                // Matches either the full culture name ("de-DE") or its two-letter language
                // ("de"). When several elements match the same update name, the last one wins.
                if (c == culture.Name || c == culture.TwoLetterISOLanguageName)
                    data.Translations[e.GetAttribute("Name")] = e.InnerText;
            }
            return data;
        }

        /// <summary>
        /// Returns null rather than "" when the attribute is absent, so callers can tell absent
        /// from empty. For example, a missing Severity shows as a blank column.
        /// </summary>
        static string Attr(XmlElement e, string name)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : null;
        }

        static bool IsNew(string key)
        {
            var calc = new CRCCalc();
            calc.Init(CRCCalc.CRCCode.CRC_CCITT);
            // The CRC is cut to ushort and written in decimal, so the value name is "0" to
            // "65535". Different keys can map to the same value.
            UpdateStates state = WebUpdaterController.GetCRCKey(((ushort)calc.crctablefast(Encoding.ASCII.GetBytes(key))).ToString());
            return state != UpdateStates.STATUS_INSTALLED && state != UpdateStates.STATUS_HIDDEN && state != UpdateStates.STATUS_IGNORED;
        }
    }
}
