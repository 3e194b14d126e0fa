using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Windows;
using System.Security.AccessControl;
using System.Security.Principal;
using WELTETIX.Misc.Util;

namespace WELTETIX.WPFCore {
    /// <summary>
    /// Three layers. Reads look in user, then app, then install. Writes and removals go only to
    /// user or app. The install layer is never written, saved or watched.
    /// </summary>
    public class WPFSettings : ISettings {
        public WPFSettings(string userSettingsPath, string appSettingsPath, string installSettingsPath) {
            m_UserSettingsPath = userSettingsPath;
            m_AppSettingsPath = appSettingsPath;
            m_InstallSettingsPath = installSettingsPath;
            // A null or empty path leaves that dictionary null. Reads then skip the layer, and
            // Set, Remove and RemoveAll do nothing for it.
            if (string.IsNullOrEmpty(m_UserSettingsPath) == false) {
                m_UserDictionary = ReadSettings(m_UserSettingsPath);
                // A missing or unreadable file gives an empty dictionary, so Set still works and
                // the first save creates the file.
                if (m_UserDictionary == null) {
                    m_UserDictionary = new SettingsDictionary();
                }
                // Subscribed only after loading, so the loaded contents do not count as changes.
                m_UserDictionary.DictionaryChanged += OnUserDictionaryChanged;
            }
            if (string.IsNullOrEmpty(m_AppSettingsPath) == false) {
                m_AppDictionary = ReadSettings(m_AppSettingsPath);
                if (m_AppDictionary == null) {
                    m_AppDictionary = new SettingsDictionary();
                }
                m_AppDictionary.DictionaryChanged += OnAppDictionaryChanged;
            }
            if (string.IsNullOrEmpty(m_InstallSettingsPath) == false) {
                // No empty fallback and no change handler here: without a readable file this layer
                // stays null.
                m_InstallDictionary = ReadSettings(m_InstallSettingsPath);
            }
        }

        /// <summary>Gets a value indicating whether the App or User settings dictionaries are flagged as modified</summary>
        public bool IsModified {
            get { return m_UserSettingsModified || m_AppSettingsModified; }
        }

        /// <summary>Gets a flag indicating whether the dictionaries are automatically written to disk every time a value changes</summary>
        /// <remarks>A value of true causes the settings to be persisted after each change immediately, a value of false requires
        /// that the Save method to be called before the settings are persisted to disk.</remarks>
        public bool IsAutoSave {
            get { return m_IsAutoSave; }
            set { m_IsAutoSave = value; }
        }

        /// <summary>Saves the App and User dictionaries to their respective locations on disk</summary>
        public void Save() {
            if (m_UserSettingsModified) {
                // The flag is cleared before writing. WriteSettings sets it again on failure, so a
                // failed write stays pending for the next Save and keeps IsModified true.
                m_UserSettingsModified = false;
                // false creates a missing directory with default inherited permissions. The app
                // path passes true and gets a directory granting Everyone and SYSTEM full control.
                WriteSettings(m_UserSettingsPath, m_UserDictionary, false);
            }
            if (m_AppSettingsModified) {
                m_AppSettingsModified = false;
                WriteSettings(m_AppSettingsPath, m_AppDictionary, true);
            }
        }

        public event SettingsChangedEventHandler SettingsChanged;

        /// <summary>Determines whether the settings dictionaries contains the setting key</summary>
        public bool ContainsKey(string key) {
            if (m_UserDictionary != null && m_UserDictionary.ContainsKey(key)) {
                return true;
            }
            if (m_AppDictionary != null && m_AppDictionary.ContainsKey(key)) {
                return true;
            }
            if (m_InstallDictionary != null && m_InstallDictionary.ContainsKey(key)) {
                return true;
            }
            return false;
        }

        /// <summary>Removes a key from all settings dictionaries</summary>
        /// <remarks>Seting a settings value to null does the removal of the key from the settings dictionary</remarks>
        public void Remove(string key) {
            // A trailing '*' makes the key a prefix. For example, "Recent*" removes every key
            // starting with "Recent". Only one trailing star is stripped. The install layer is
            // untouched, and a null key throws.
            bool isWildCard = key.EndsWith("*");
            if (isWildCard) {
                key = key.Substring(0, key.Length - 1);
            }
            RemoveKey(m_UserDictionary, key, isWildCard);
            RemoveKey(m_AppDictionary, key, isWildCard);
        }

        /// <summary>Removes all keys from the settings dictionaries of a particular SettingsType</summary>
        public void RemoveAll(SettingsType type) {
            SettingsDictionary dictionary = null;
            // Any type other than User or App leaves dictionary null, so nothing is cleared.
            switch (type) {
                case SettingsType.User: {
                    dictionary = m_UserDictionary;
                    break;
                }
                case SettingsType.App: {
                    dictionary = m_AppDictionary;
                    break;
                }
            }
            if (dictionary != null) {
                dictionary.Clear();
            }
        }

        /// <summary>Gets the setting value for the specified key from the settings dictionaries.</summary> 
        /// <returns>The setting value, type converted to the type of aDefault, if it exists. 
        /// Otherwise, anObject.</returns> 
        public object Get(string key, object aDefault) {
            object obj;
            if (GetObjectCore(key, out obj)) {
                return obj;
            }
            return aDefault;
        }

        /// <summary> Gets the setting value for the specified key from the settings dictionaries.</summary> 
        /// <returns>The setting value, type converted to the type of aDefault, if it exists. 
        /// Otherwise, anObject.</returns> 
        public string Get(string key, string aDefault) {
            object obj;
            // A value is returned only if it already has exactly this type. A value of another
            // type under the key yields aDefault, even when a lower layer holds a value of the
            // right type, because the first layer that has the key wins.
            if (GetObjectCore(key, out obj) && obj is string) {
                return (string)obj;
            }
            return aDefault;
        }

        /// <summary> Gets the setting value for the specified key from the settings dictionaries.</summary> 
        /// <returns>The setting value, type converted to the type of aDefault, if it exists. 
        /// Otherwise, anObject.</returns> 
        public bool Get(string key, bool aDefault) {
            object obj;
            if (GetObjectCore(key, out obj) && obj is bool) {
                return (bool)obj;
            }
            return aDefault;
        }

        /// <summary> Gets the setting value for the specified key from the settings dictionaries.</summary> 
        /// <returns>The setting value, type converted to the type of aDefault, if it exists. 
        /// Otherwise, anObject.</returns> 
        public int Get(string key, int aDefault) {
            object obj;
            if (GetObjectCore(key, out obj) && obj is int) {
                return (int)obj;
            }
            return aDefault;
        }

        /// <summary> Gets the setting value for the specified key from the settings dictionaries.</summary> 
        /// <returns>The setting value, type converted to the type of aDefault, if it exists. 
        /// Otherwise, anObject.</returns> 
        public long Get(string key, long aDefault) {
            object obj;
            if (GetObjectCore(key, out obj) && obj is long) {
                return (long)obj;
            }
            return aDefault;
        }

        /// <summary> Gets the setting value for the specified key from the settings dictionaries.</summary> 
        /// <returns>The setting value, type converted to the type of aDefault, if it exists. 
        /// Otherwise, anObject.</returns> 
        public double Get(string key, double aDefault) {
            object obj;
            if (GetObjectCore(key, out obj) && obj is double) {
                return (double)obj;
            }
            return aDefault;
        }

        /// <summary> Gets the setting value for the specified key from the settings dictionaries.</summary> 
        /// <returns>The setting value, type converted to the type of aDefault, if it exists. 
        /// Otherwise, anObject.</returns> 
        public byte[] Get(string key, byte[] aDefault) {
            object obj;
            if (GetObjectCore(key, out obj) && obj is string) {
                // Byte arrays are kept as Base64 strings; for example, bytes 1,2,3 are stored as
                // "AQID". A stored string that is not Base64 throws FormatException here.
                return Convert.FromBase64String((string)obj);
            }
            return aDefault;
        }

        /// <summary> Gets the setting value for the specified key from the settings dictionaries.</summary> 
        /// <returns>The setting value, type converted to the type of aDefault, if it exists. 
        /// Otherwise, anObject.</returns> 
        public DateTime Get(string key, DateTime aDefault) {
            object obj;
            if (GetObjectCore(key, out obj) && obj is DateTime) {
                return (DateTime)obj;
            }
            return aDefault;
        }

        /// <summary>Sets a key's value in a settings dictionary</summary>
        public void Set(string key, object value, SettingsType type) {
            SetObjectCore(key, value, type);
        }

        /// <summary>Sets a key's value in a settings dictionary</summary>
        public void Set(string key, string value, SettingsType type) {
            // Compared by content, so any empty string is refused. Null is refused later in
            // SetObjectCore.
            if (value == String.Empty) {
                throw new ArgumentException("value cannot be string.Empty");
            }
            SetObjectCore(key, value, type);
        }

        /// <summary>Sets a key's value in a settings dictionary</summary>
        public void Set(string key, bool value, SettingsType type) {
            SetObjectCore(key, value, type);
        }

        /// <summary>Sets a key's value in a settings dictionary</summary>
        public void Set(string key, int value, SettingsType type) {
            SetObjectCore(key, value, type);
        }

        /// <summary>Sets a key's value in a settings dictionary</summary>
        public void Set(string key, long value, SettingsType type) {
            SetObjectCore(key, value, type);
        }

        /// <summary>Sets a key's value in a settings dictionary</summary>
        public void Set(string key, double value, SettingsType type) {
            SetObjectCore(key, value, type);
        }

        /// <summary>Sets a key's value in a settings dictionary</summary>
        public void Set(string key, byte[] value, SettingsType type) {
            // Convert.ToBase64String throws ArgumentNullException for a null array before
            // SetObjectCore sees it.
            string stringValue = Convert.ToBase64String(value);
            SetObjectCore(key, stringValue, type);
        }

        /// <summary>Sets a key's value in a settings dictionary</summary>
        public void Set(string key, DateTime value, SettingsType type) {
            SetObjectCore(key, value, type);
        }

        /// <summary>Writes a settings dictionary to disk</summary> 
        private void WriteSettings(string filePath, SettingsDictionary dictionary, bool isAppSettings) {
            try {
                string dir = Path.GetDirectoryName(filePath);
                if (Directory.Exists(dir) == false) {
                    if (isAppSettings) {
                        CreateDirectoryFullControl(dir);
                    }
                    else {
                        Directory.CreateDirectory(dir);
                    }
                }
                // OpenOrCreate plus SetLength(0) truncates an existing file, so a shorter
                // dictionary leaves no trailing bytes of the old contents.
                using (FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate)) {
                    stream.SetLength(0);
                    XmlWriterSettings writerSettings = new XmlWriterSettings();
                    writerSettings.Indent = true;
                    writerSettings.IndentChars = new string(' ', 4);
                    XmlWriter xmlWriter = XmlWriter.Create(stream, writerSettings);
                    XamlWriter.Save(dictionary, xmlWriter);
                    // The XmlWriter is never disposed, so this flush is what pushes its buffered
                    // output into the stream before the using block closes it.
                    xmlWriter.Flush();
                }
            }
            catch (Exception ex) {
                // Failures are traced, not thrown. The matching modified flag is restored so the
                // dictionary is written again on the next Save.
                Trace.WriteLine(ex.ToString());
                if (isAppSettings) {
                    m_AppSettingsModified = true;
                }
                else {
                    m_UserSettingsModified = true;
                }
            }
        }

        /// <summary> Reads a settings dictionary from a file</summary>
        private SettingsDictionary ReadSettings(string filePath) {
            SettingsDictionary dictionary = null;
            // A missing file returns null. The constructor turns that into an empty dictionary.
            if (File.Exists(filePath)) {
                // Read the settings from the file
                try {
                    using (FileStream stream = new FileStream(filePath, FileMode.Open)) {
                        // A file whose root is not a SettingsDictionary throws
                        // InvalidCastException, which the catch below treats like a missing file.
                        dictionary = (SettingsDictionary)XamlReader.Load(stream);
                    }
                }
                catch (Exception ex) {
                    // Just write to trace, app just opens as if there is no settings file
                    Trace.WriteLine(ex.ToString());
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Returns false on any failure without creating the directory. WriteSettings ignores the
        /// result, so its following file open fails and is caught there.
        /// </summary>
        private bool CreateDirectoryFullControl(string path) {
            try {
                // Get Everyone
                DirectorySecurity security = new DirectorySecurity();
                IdentityReference everyone = new NTAccount("Everyone");

                // Set rule for everyone to get full control
                FileSystemAccessRule rule = new FileSystemAccessRule(
                    everyone,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);
                // SetAccessRule replaces any rule for the same identity, while the SYSTEM rule
                // below is added. Both rules are inherited by subfolders and files.
                security.SetAccessRule(rule);

                // Set rule for SYSTEM to get full control
                // When logging in as a Guest to a user account we are not able to save a settings to an existing user directory
                // because the guest account is not the owner of the directory. 
                // The SYSTEM account however seems to be who exactly owns it. If SYSTEM has rights, then we gain enough privileges 
                // to write the file successfully
                rule = new FileSystemAccessRule(
                    new NTAccount("System"),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);
                security.AddAccessRule(rule);

                // Create directory 
                Directory.CreateDirectory(path, security);
            }
            catch {
                return false;
            }
            return true;
        }

        /// <summary> Gets the object for the specified key from the settings dictionaries.</summary> 
        private bool GetObjectCore(string key, out object value) {
            // The first layer holding the key wins, regardless of the value's type.
            if (m_UserDictionary != null && m_UserDictionary.TryGetValue(key, out value)) {
                return true;
            }
            if (m_AppDictionary != null && m_AppDictionary.TryGetValue(key, out value)) {
                return true;
            }

            // We require that the installer dictionary is read only. Let it go to it's last resort.
            if (m_InstallDictionary != null && m_InstallDictionary.TryGetValue(key, out value)) {
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>Sets a key's value in a settings dictionary</summary>
        public void SetObjectCore(string key, object value, SettingsType type) {
            // Null is rejected. Keys are removed only through Remove or RemoveAll.
            if (value == null) {
                throw new ArgumentException("value cannot be null");
            }
            ObservableDictionary<string, object> dictionary = null;
            switch (type) {
                case SettingsType.User: {
                    dictionary = m_UserDictionary;
                    break;
                }
                case SettingsType.App: {
                    dictionary = m_AppDictionary;
                    break;
                }
            }
            // Writes to an unconfigured layer, or to any type other than User or App, are silently
            // ignored.
            if (dictionary != null) {
                dictionary[key] = value;
            }
        }

        private void RemoveKey(SettingsDictionary dictionary, string searchkey, bool isWildCard) {
            if (dictionary != null) {
                if (isWildCard) {
                    // Matching keys are collected first so that no entry is removed while Keys is
                    // being enumerated.
                    List<string> keys = new List<string>();
                    foreach (string key in dictionary.Keys) {
                        // StartsWith(string) compares using the current culture.
                        if (key.StartsWith(searchkey)) {
                            keys.Add(key);
                        }
                    }
                    foreach (string key in keys) {
                        dictionary.Remove(key);
                    }
                }
                else {
                    dictionary.Remove(searchkey);
                }
            }
        }

        private void OnUserDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<string, object> e) {
            // The flag is set before Save so that auto-save writes this dictionary. Save also
            // writes the app dictionary if it is pending.
            m_UserSettingsModified = true;
            if (IsAutoSave) {
                Save();
            }
            // Listeners are notified after the save attempt, whether or not the write succeeded.
            OnSettingsChanged(this, new SettingsChangedEventArgs(e.Action, e.Key, e.OldValue, e.NewValue));
        }

        private void OnAppDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<string, object> e) {
            m_AppSettingsModified = true;
            if (IsAutoSave) {
                Save();
            }
            OnSettingsChanged(this, new SettingsChangedEventArgs(e.Action, e.Key, e.OldValue, e.NewValue));
        }

        private void OnSettingsChanged(object sender, SettingsChangedEventArgs e) {
            if (SettingsChanged != null) {
                SettingsChanged(sender, e);
            }
        }

        private SettingsDictionary m_UserDictionary;        // In memory representation of the user dictionary
        private SettingsDictionary m_AppDictionary;         // In memory representation of the app dictionary
        private SettingsDictionary m_InstallDictionary;     // In memory representation of the install dictionary
        private string m_UserSettingsPath;                  // File path of the user dictionary
        private string m_AppSettingsPath;                   // File path of the app dictionary
        private string m_InstallSettingsPath;               // File path of the install dictionary
        private bool m_UserSettingsModified;                // Flag whether the user dictionary has been modified
        private bool m_AppSettingsModified;                 // Flag whether the app dictionary has been modified
        private bool m_IsAutoSave;                          // Flag whether dictionary changes are automatically persisted to disk
    }
}
