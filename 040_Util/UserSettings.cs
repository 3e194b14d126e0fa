/*
 * Keeps per-user string settings in memory under path\name keys. It loads them from an XML file at
 * construction and writes the whole set back after changes. One lock guards the values and the
 * modified flag, and the first instance constructed becomes the shared one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace WELTETIX.Misc.Util
{
    /// <summary>
    /// The program's per-user settings: string values under a path and a name, kept in
    /// %APPDATA%/WELTETIX/&lt;program&gt;/UserSettings.xml. The first instance made is Global.
    /// </summary>
    public class UserSettings
    {
        private static UserSettings s_Global;
        private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();
        private readonly string m_File;
        private bool m_Modified;

        /// <summary>
        /// The default path is the application-data folder, a vendor folder, a folder named after
        /// the entry assembly file (or this library when there is none), then UserSettings.xml.
        /// </summary>
        public UserSettings() : this(Path.Combine(Path.Combine(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WELTETIX"),
            Path.GetFileNameWithoutExtension((Assembly.GetEntryAssembly() ?? typeof(UserSettings).Assembly).Location)), "UserSettings.xml")) { }

        public UserSettings(string file)
        {
            m_File = file;
            AutoSave = true;
            if (File.Exists(file))
            {
                try
                {
                    // A later element with the same Key overwrites an earlier one. A load failure
                    // is only traced, so the instance may start empty or partly filled.
                    foreach (XElement e in XElement.Load(file).Elements("Value"))
                        m_Values[(string)e.Attribute("Key")] = e.Value;
                }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("UserSettings: " + ex.Message); }
            }
            if (s_Global == null) s_Global = this;
        }

        public static UserSettings Global { get { return s_Global ?? new UserSettings(); } }

        /// <summary>When true every SetValue is written at once; otherwise Save writes.</summary>
        public bool AutoSave { get; set; }

        public string GetValue(string path, string name, string defaultValue)
        {
            string v;
            // GetValue("Player", "Volume", d) looks up Player\Volume, the same key SetValue
            // builds.
            lock (m_Values) return m_Values.TryGetValue(path + "\\" + name, out v) ? v : defaultValue;
        }

        public void SetValue(string path, string name, string value)
        {
            lock (m_Values)
            {
                m_Values[path + "\\" + name] = value;
                m_Modified = true;
            }
            if (AutoSave) Save();
        }

        public void Save()
        {
            lock (m_Values)
            {
                // With no change since the last write, the file is left alone. The directory is
                // created because the first save may come before it exists.
                if (!m_Modified) return;
                var root = new XElement("UserSettings");
                foreach (var kv in m_Values) root.Add(new XElement("Value", new XAttribute("Key", kv.Key), kv.Value));
                Directory.CreateDirectory(Path.GetDirectoryName(m_File));
                root.Save(m_File);
                m_Modified = false;
            }
        }
    }
}
