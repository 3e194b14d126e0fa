/*
 * Wraps a few kernel32 and libc calls, reimplements the INI profile functions in managed code, and
 * adds a named in-process lock. Every INI function runs under one static lock and takes the same
 * path: IniPath maps the file name, ReadLines loads the whole file, FindSection and FindKey locate
 * the header and the key line, and writers save the whole file again. SetEndOfFile chooses between
 * the Windows call and lseek plus ftruncate by looking at the path separator. Semaphore maps a
 * name to one shared lock object, and AutoSemaphore holds that object through Monitor from
 * construction until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace WELTETIX.Misc.IO
{
    /// <summary>GEOTYPE values of GetGeoInfo.</summary>
    public enum GeoType
    {
        GeoNation = 1, GeoLatitude = 2, GeoLongitude = 3, GeoIso2 = 4, GeoIso3 = 5, GeoRfc1766 = 6,
        GeoLcid = 7, GeoFriendlyName = 8, GeoOfficialName = 9,
    }

    /// <summary>kernel32 wrappers. The INI-file calls are done in managed code, so they work on every platform.</summary>
    public static partial class Kernel32
    {
        public const int GEOCLASS_NATION = 16;
        public const GeoType GEO_ISO2 = GeoType.GeoIso2;
        public const uint LOCALE_SENGCOUNTRY = 0x1002;

        /// <summary>
        /// Sequential layout keeps the native field order: four bytes followed by two ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_POWER_STATUS
        {
            public byte ACLineStatus, BatteryFlag, BatteryLifePercent, Reserved1;
            public int BatteryLifeTime, BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll")] public static extern bool GetSystemPowerStatus(ref SYSTEM_POWER_STATUS status);
        [DllImport("kernel32.dll")] public static extern bool CloseHandle(uint handle);
        [DllImport("kernel32.dll", EntryPoint = "GetUserGeoID")] static extern int GetUserGeoIDWin(int geoClass);
        [DllImport("kernel32.dll", EntryPoint = "GetGeoInfo")] static extern int GetGeoInfoWin(int geoId, GeoType geoType, IntPtr data, int size, int langId);
        [DllImport("kernel32.dll", EntryPoint = "GetLocaleInfo")] static extern int GetLocaleInfoWin(int locale, uint lcType, IntPtr data, int size);
        [DllImport("kernel32.dll", EntryPoint = "SetEndOfFile")] static extern bool SetEndOfFileWin(IntPtr handle);
        [DllImport("libc", EntryPoint = "lseek")] static extern long lseek(int fd, long offset, int whence);
        [DllImport("libc", EntryPoint = "ftruncate")] static extern int ftruncate(int fd, long length);

        /// <summary>
        /// A backslash separator is taken to mean Windows; on any other platform the libc branches
        /// run.
        /// </summary>
        static bool IsWindows { get { return Path.DirectorySeparatorChar == '\\'; } }

        /// <summary>Last error of the last P/Invoke call of this thread.</summary>
        public static uint GetLastError() { return (uint)Marshal.GetLastWin32Error(); }

        /// <summary>Cuts the file of the handle at its current position.</summary>
        public static bool SetEndOfFile(IntPtr handle)
        {
            // Off Windows the handle is treated as a file descriptor: lseek with offset 0 and
            // whence 1 returns the current position without moving it, ftruncate cuts the file
            // there, and only a return of 0 counts as success.
            if (IsWindows) return SetEndOfFileWin(handle);
            int fd = handle.ToInt32();
            return ftruncate(fd, lseek(fd, 0, 1 /* SEEK_CUR */)) == 0;
        }

        #region INI files
        /// <summary>
        /// One lock serves all INI calls in the process, so the read-modify-write in
        /// WritePrivateProfileString cannot interleave with any other INI call here.
        /// </summary>
        static readonly object s_IniLock = new object();

        /// <summary>Maps a Windows-style path to this machine: '\' separators, case-insensitive names.</summary>
        static string IniPath(string file)
        {
            if (IsWindows || string.IsNullOrEmpty(file)) return file;
            // Example: "Conf\App.ini" becomes "Conf/App.ini"; if that file is missing, the first
            // file in "Conf" whose name matches while ignoring case (say "app.INI") is returned,
            // and with no match the slash path is kept, so a writer creates it with the given
            // case.
            file = file.Replace('\\', '/');
            if (File.Exists(file)) return file;
            string dir = Path.GetDirectoryName(file);
            if (!Directory.Exists(dir)) return file;
            foreach (string f in Directory.GetFiles(dir))
                if (string.Equals(Path.GetFileName(f), Path.GetFileName(file), StringComparison.OrdinalIgnoreCase)) return f;
            return file;
        }

        static List<string> ReadLines(string file)
        {
            // A missing file gives an empty list, so readers return their default and writers
            // start from nothing.
            return File.Exists(file) ? new List<string>(File.ReadAllLines(file, Encoding.Default)) : new List<string>();
        }

        static bool IsSection(string line, out string name)
        {
            string t = line.Trim();
            // A trimmed line "[ Main ]" gives the name "Main" and "[]" gives ""; any other line
            // gives null.
            name = (t.StartsWith("[") && t.EndsWith("]")) ? t.Substring(1, t.Length - 2).Trim() : null;
            return name != null;
        }

        /// <summary>Index of the section header, and the end (exclusive) of the section; -1 if absent.</summary>
        static int FindSection(List<string> lines, string section, out int end)
        {
            end = -1;
            string name;
            for (int i = 0; i < lines.Count; i++)
            {
                // Section names are compared ignoring case, and the first matching header wins;
                // later headers with the same name are never reached.
                if (!IsSection(lines[i], out name) || !string.Equals(name, section, StringComparison.OrdinalIgnoreCase)) continue;
                // end moves forward to the next header or to Count, so the body spans start+1 to
                // end-1, blank and comment lines included.
                for (end = i + 1; end < lines.Count && !IsSection(lines[end], out name); end++) { }
                return i;
            }
            return -1;
        }

        static int FindKey(List<string> lines, int start, int end, string key)
        {
            for (int i = start + 1; i < end; i++)
            {
                int eq = lines[i].IndexOf('=');
                // A line matches when its '=' is not at position 0, it does not start with ';',
                // and the text before the first '=' equals the key after trimming, ignoring case:
                // "Port = 80" matches "port".
                if (eq > 0 && !lines[i].TrimStart().StartsWith(";") && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        public static string GetPrivateProfileString(string section, string key, string defaultValue, string file)
        {
            lock (s_IniLock)
            {
                List<string> lines = ReadLines(IniPath(file));
                int end, start = FindSection(lines, section, out end);
                int i = start < 0 ? -1 : FindKey(lines, start, end, key);
                // A missing section or key gives defaultValue, while "k=" gives an empty string.
                if (i < 0) return defaultValue;
                // The value is everything after the first '=', trimmed; one pair of matching
                // quotes is stripped, so "\"a b\"" gives a b, while 'x" stays as it is.
                string value = lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
                if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                    value = value.Substring(1, value.Length - 2);
                return value;
            }
        }

        public static int GetPrivateProfileInt(string section, string key, int defaultValue, string file)
        {
            string value = GetPrivateProfileString(section, key, null, file);
            if (value == null) return defaultValue;
            int n = 0;
            while (n < value.Length && (char.IsDigit(value[n]) || (n == 0 && value[n] == '-'))) n++;
            int result;
            return int.TryParse(value.Substring(0, n), out result) ? result : 0;
        }

        /// <summary>The "key=value" lines of a section (empty if the section or file does not exist).</summary>
        public static StringCollection GetPrivateProfileSection(string section, string file)
        {
            StringCollection result = new StringCollection();
            lock (s_IniLock)
            {
                List<string> lines = ReadLines(IniPath(file));
                int end, start = FindSection(lines, section, out end);
                // Because start >= 0 is part of the loop condition, an absent section yields an
                // empty collection; lines are trimmed, and blanks and ';' comments are skipped.
                for (int i = start + 1; start >= 0 && i < end; i++)
                {
                    string t = lines[i].Trim();
                    if (t.Length > 0 && !t.StartsWith(";")) result.Add(t);
                }
            }
            return result;
        }

        /// <summary>Writes a key; a null value deletes the key, a null key the whole section.</summary>
        public static bool WritePrivateProfileString(string section, string key, string value, string file)
        {
            lock (s_IniLock)
            {
                try
                {
                    file = IniPath(file);
                    List<string> lines = ReadLines(file);
                    int end, start = FindSection(lines, section, out end);
                    if (start < 0)
                    {
                        // Deleting from an absent section returns true without writing the file.
                        if (key == null || value == null) return true;
                        // A blank line separates the new header from existing text unless the file
                        // is empty or already ends in a blank line.
                        if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0) lines.Add(string.Empty);
                        lines.Add("[" + section + "]");
                        start = lines.Count - 1;
                        end = lines.Count;
                    }
                    // A null key removes the header and every line up to the next header, comments
                    // and blank lines included.
                    if (key == null) lines.RemoveRange(start, end - start);
                    else
                    {
                        int i = FindKey(lines, start, end, key);
                        if (value == null) { if (i >= 0) lines.RemoveAt(i); }
                        else if (i >= 0) lines[i] = key + "=" + value;
                        else
                        {
                            while (end > start + 1 && lines[end - 1].Trim().Length == 0) end--;
                            lines.Insert(end, key + "=" + value);
                        }
                    }
                    // The directory is created if needed, then the whole file is rewritten with
                    // Encoding.Default.
                    string dir = Path.GetDirectoryName(Path.GetFullPath(file));
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                    File.WriteAllLines(file, lines.ToArray(), Encoding.Default);
                    return true;
                }
                catch (IOException) { return false; }
                catch (UnauthorizedAccessException) { return false; }
            }
        }
        #endregion

        #region Semaphores
        /// <summary>A lock shared by every user of the same name within the process.</summary>
        public class Semaphore
        {
            /// <summary>
            /// Shared by all instances and never emptied; a null name shares the lock of "".
            /// </summary>
            static readonly Dictionary<string, object> s_Locks = new Dictionary<string, object>();
            internal readonly object Lock;

            public Semaphore(string name)
            {
                // Creation happens under the dictionary lock, so two threads asking for the same
                // name get the same object.
                lock (s_Locks)
                    if (!s_Locks.TryGetValue(name ?? "", out Lock)) s_Locks[name ?? ""] = Lock = new object();
            }
        }

        /// <summary>Holds a Semaphore until disposed.</summary>
        public sealed class AutoSemaphore : IDisposable
        {
            object m_Lock;

            public AutoSemaphore(Semaphore semaphore)
            {
                m_Lock = semaphore.Lock;
                // Blocks until the lock is free; Monitor lets the same thread enter again.
                System.Threading.Monitor.Enter(m_Lock);
            }

            public void Dispose()
            {
                // m_Lock is cleared before Exit, so a second Dispose does nothing; Monitor.Exit
                // must run on the thread that entered, or it throws SynchronizationLockException.
                object l = m_Lock;
                m_Lock = null;
                if (l != null) System.Threading.Monitor.Exit(l);
            }
        }
        #endregion
    }
}
