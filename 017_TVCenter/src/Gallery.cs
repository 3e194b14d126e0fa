/*
 * Reads the installation and licence data of an external program named OnGuide from one fixed key
 * under the local-machine registry hive, and launches that program's AppStart.exe with
 * command-line switches. Each property opens the key again on every read and falls back to a
 * default when the key or value is missing or malformed. ExePath is the common gate: IsInstalled
 * and every launch method depend on it, and they do nothing when AppStart.exe is not found on
 * disk.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using WELTETIX;
using WELTETIX.BaseMedia;
using WELTETIX.QUASL;
using WELTETIX.Transcode;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;

namespace TvApp
{
    public abstract class OnGuide
    {
        public enum UserStates
        {
            Free,
            Trial,
            Subscription,
        }

        /// <summary>
        /// Returns null when the subkey does not exist, and every reader below checks for that. A
        /// new handle is opened read-only on every access.
        /// </summary>
        public static RegistryKey Key
        {
            get
            {
                var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TV DIGITAL\OnGuide");
                return key;
            }
        }

        public static string Version
        {
            get
            {
                string result = null;

                var key = Key;
                if (key != null)
                {
                    result = key.GetValue("Version") as string;
                }

                // Covers a missing key, a missing value and a value that is not a string, since
                // the "as string" cast yields null for other registry types.
                if (string.IsNullOrEmpty(result))
                {
                    result = Translator.Global.Localize("Unknown");
                }

                return result;
            }
        }

        public static UserStates UserState
        {
            get
            {
                // Free is the default for a missing key, a missing or empty value, or text that
                // Enum.Parse rejects (it compares case-sensitively here).
                UserStates result = UserStates.Free;

                var key = OnGuide.Key;
                if (key != null)
                {
                    var str = key.GetValue("UserState") as string;
                    if (!string.IsNullOrEmpty(str))
                    {
                        try
                        {
                            result = (UserStates)Enum.Parse(typeof(UserStates), str);
                        }
                        catch
                        {
                        }
                    }
                }

                return result;
            }
        }

        public static string UserStateText
        {
            get
            {
                // The date uses the current culture's short format. Without a stored expiration
                // time it shows the date of DateTime.MinValue, that is 1/1/0001 in en-US.
                var result = string.Format("{0} ({1})", TranslatorHelper.EnumGetValue(typeof(UserStates), UserState), ExpirationDate.ToShortDateString());
                return result;
            }
        }

        public static DateTime ExpirationDate
        {
            get
            {
                DateTime result = DateTime.MinValue;

                var key = OnGuide.Key;
                if (key != null)
                {
                    var str = key.GetValue("ExpirationTime") as string;
                    if (!string.IsNullOrEmpty(str))
                    {
                        // The stored text is parsed with the invariant culture, so it does not
                        // depend on the user's locale. On failure TryParse sets result to
                        // DateTime.MinValue, which is also the "no date" value used above.
                        DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
                    }
                }
                return result;
            }
        }

        public static string ExePath
        {
            get
            {
                string result = null;

                var key = OnGuide.Key;
                if (key != null)
                {
                    result = key.GetValue("InstallPath") as string;
                }
                // Without an InstallPath value, the program is looked for in a fixed folder under
                // Program Files.
                if (string.IsNullOrEmpty(result))
                {
                    result = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    result = Path.Combine(result, @"TV DIGITAL\OnGuide");
                }

                result = Path.Combine(result, @"AppStart.exe");
                // Null means "not installed" to the members below, so a registry entry whose
                // executable has been removed counts as not installed.
                if (!File.Exists(result))
                {
                    return null;
                }
                return result;
            }
        }

        public static bool IsInstalled
        {
            get
            {
                var path = ExePath;
                return path != null;
            }
        }

        public static bool IsRunning
        {
            get
            {
                // Matches processes by name only; it does not check that the running process came
                // from ExePath.
                var processes = Process.GetProcessesByName("OnGuide");
                return processes.Length > 0;
            }
        }

        public static void Startup()
        {
            var path = OnGuide.ExePath;
            if (path != null)
            {
                // Every launch method goes through AppStart.exe with the -ptvc switch plus one
                // action switch. Exceptions from Process.Start are not caught here.
                Process.Start(path, @"-ptvc -silent");
            }
        }

        public static void Shutdown()
        {
            var path = OnGuide.ExePath;
            if (path != null)
            {
                Process.Start(path, @"-ptvc -shutdown");
            }
        }

        public static void Activate()
        {
            var path = OnGuide.ExePath;
            if (path != null)
            {
                Process.Start(path, @"-ptvc");
            }
        }

        public static void Activate(int channelId)
        {
            var path = OnGuide.ExePath;
            if (path != null)
            {
                // "D" formats the id as plain decimal digits, so channel 42 gives "-id=42".
                Process.Start(path, @"-ptvc -channel -id=" + channelId.ToString("D"));
            }
        }

        public static void Activate(int channelId, DateTime utcTime)
        {
            var path = OnGuide.ExePath;
            if (path != null)
            {
                // utcTime is converted with DateTime.ToString(), which uses the current culture's
                // general date and time pattern and does not change the value's Kind or time zone.
                Process.Start(path, @"-ptvc -broadcast -id=" + channelId.ToString("D") + " -time=" + utcTime.ToString());
            }
        }

        public static void Subscribe()
        {
            var path = OnGuide.ExePath;
            if (path != null)
            {
                Process.Start(path, @"-ptvc -subscription");
            }
        }
    }
}
