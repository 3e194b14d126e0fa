using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace WELTETIX.Misc.IO
{
    public static class FileHelper
    {
        /// <summary>Characters Windows forbids in file names (the set stays the same on every platform).</summary>
        public static readonly char[] InvalidFilenameChars = BuildInvalidChars();

        /// <summary>
        /// Nine printable characters plus every control character from 0 to 31, 41 in all.
        /// </summary>
        static char[] BuildInvalidChars()
        {
            var chars = new List<char>("\"<>|:*?\\/");
            for (char c = '\0'; c < ' '; c++) chars.Add(c);
            return chars.ToArray();
        }

        /// <summary>
        /// Uses "_" as the replacement.
        /// </summary>
        public static string ValidateFilename(string name) { return ValidateFilename(name, "_"); }

        /// <summary>Replaces every forbidden character of name by replacement.</summary>
        public static string ValidateFilename(string name, string replacement)
        {
            // A null name gives an empty string, not an exception.
            if (name == null) return string.Empty;
            var sb = new System.Text.StringBuilder(name.Length);
            foreach (char c in name)
                if (Array.IndexOf(InvalidFilenameChars, c) >= 0) sb.Append(replacement); else sb.Append(c);
            // Trim drops leading and trailing whitespace, so " a:b? " becomes "a_b_".
            return sb.ToString().Trim();
        }

        /// <summary>Name of the folder that holds path ("" if none); '\' and '/' both separate.</summary>
        public static string GetFolderName(string path)
        {
            string[] parts = (path ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length >= 2 && !parts[parts.Length - 2].EndsWith(":") ? parts[parts.Length - 2] : string.Empty;
        }

        /// <summary>Deletes a folder with everything in it, read-only files too; a missing folder is fine.</summary>
        public static void DeleteDirectoryDeep(string path)
        {
            // Emptying first lets the non-recursive Directory.Delete succeed.
            if (!Directory.Exists(path)) return;
            EmptyDirectoryDeep(path);
            Directory.Delete(path);
        }

        /// <summary>Deletes everything inside a folder and keeps the folder.</summary>
        public static void EmptyDirectoryDeep(string path)
        {
            if (!Directory.Exists(path)) return;
            foreach (string file in Directory.GetFiles(path))
            {
                // File.Delete fails on read-only files, so attributes are reset first.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            // Recurses through DeleteDirectoryDeep, which empties each subfolder before removing
            // it.
            foreach (string dir in Directory.GetDirectories(path)) DeleteDirectoryDeep(dir);
        }

        /// <summary>Creates a folder every user may change (on Windows through its ACL).</summary>
        public static void CreateDirectoryFullControl(string path)
        {
            DirectoryInfo info = Directory.CreateDirectory(path);
            // Elsewhere the folder only gets default permissions.
            if (Path.DirectorySeparatorChar != '\\') return;
            DirectorySecurity security = info.GetAccessControl();
            // Everyone gets full control, inherited by subfolders and files created later.
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            info.SetAccessControl(security);
        }
    }

    /// <summary>Where the parts of the suite are installed. TVCENTER_INSTALLDIR points elsewhere; default: the program's folder.</summary>
    public static class InstallPath
    {
        public static string Root
        {
            get
            {
                // The variable wins only when it names an existing folder; otherwise the program's
                // own folder is used.
                string dir = Environment.GetEnvironmentVariable("TVCENTER_INSTALLDIR");
                return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) ? dir : AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>Sub folder of Root when it exists, else Root itself.</summary>
        static string Folder(string name)
        {
            // Falls back to Root, so PVR or StreamingServer files may sit directly in Root.
            string dir = Path.Combine(Root, name);
            return Directory.Exists(dir) ? dir : Root;
        }

        public static string PvrDir { get { return Folder("PVR"); } }
        public static string TvCenterExe { get { return Path.Combine(Root, "TVCenter.exe"); } }
        public static string WebUpdaterExe { get { return Path.Combine(Root, "WebUpdater.exe"); } }
        public static string PixieDll { get { return Path.Combine(Root, "Pixie.dll"); } }
        public static string TranscodeServerExe { get { return Path.Combine(Root, "TranscodeServer3.exe"); } }
        /// <summary>Folder of ffmpeg below the common program files.</summary>
        public static string TranscodeServerSubfolder { get { return Path.Combine("WELTETIX Systems", "TranscodeServer"); } }
        public static string StreamingServerExe { get { return Path.Combine(Folder("StreamingServer"), "StrmServer.exe"); } }
        /// <summary>The streaming server's settings, where StreamingSettings edits them: beside the server when there, else in the common application data.</summary>
        public static string StreamingServerIni
        {
            get
            {
                string ini = Path.Combine(Folder("StreamingServer"), "StrmServer.ini");
                // The fallback path is returned even when no file exists there.
                return File.Exists(ini) ? ini : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WELTETIX Systems", "StreamingServer", "StrmServer.ini");
            }
        }
        /// <summary>The streaming server's DocRoot, whether or not it exists (DistanTV is available only when it does).</summary>
        public static string StreamingServerDocRoot { get { return Path.Combine(Root, "StreamingServer", "DocRoot"); } }
        public static string RemoTermExe { get { return Path.Combine(Root, "RemoTerm.exe"); } }
        public static string RemoTermProfilesIni { get { return Path.Combine(Root, "RemoTerm.ini"); } }
    }

    public static class RegPath
    {
        /// <summary>Registry path of TVCenter 6 (below HKCU or HKLM).</summary>
        public const string TVCV6 = @"Software\WELTETIX Systems\TVCenter6";

        /// <summary>Empties key when its stored "Version" differs from version, then stores version.</summary>
        public static void CleanOnVersionChange(RegistryKey key, int version)
        {
            // A null key is ignored.
            if (key == null) return;
            object stored = key.GetValue("Version");
            // Only a DWORD equal to version counts. A missing value or a string "6" triggers the
            // cleanup.
            if (stored is int && (int)stored == version) return;
            // Every value and subkey goes, so key must have been opened writable.
            foreach (string name in key.GetValueNames()) key.DeleteValue(name, false);
            foreach (string name in key.GetSubKeyNames()) key.DeleteSubKeyTree(name);
            // Version is written last, so an interrupted cleanup runs again next time.
            key.SetValue("Version", version, RegistryValueKind.DWord);
        }
    }

    public static class IPHelper
    {
        public static bool IsLocalhost(string ip)
        {
            IPAddress address;
            return string.Equals(ip, "localhost", StringComparison.OrdinalIgnoreCase) || (IPAddress.TryParse(ip ?? "", out address) && IPAddress.IsLoopback(address));
        }

        /// <summary>True for loopback, private (10/8, 172.16/12, 192.168/16), link-local and IPv6 site/unique-local addresses.</summary>
        public static bool IsPrivateIp(string ip)
        {
            IPAddress address;
            // Text that is not an address falls back to the localhost check, so among host names
            // only "localhost" passes.
            if (!IPAddress.TryParse(ip ?? "", out address)) return IsLocalhost(ip);
            if (IPAddress.IsLoopback(address)) return true;
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
                return address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || (address.GetAddressBytes()[0] & 0xFE) == 0xFC;
            byte[] b = address.GetAddressBytes();
            // 172.16 to 172.31 are private and 172.32 is not. 169.254 is link-local.
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] < 32) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254);
        }

        /// <summary>Adds the addresses of this machine's running network interfaces (no loopback), each put through format ("{0}" if null).</summary>
        public static void LANAddresses(ICollection<string> list, string format, bool includeIPv6)
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are down or loopback are skipped.
                if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    IPAddress a = ua.Address;
                    if (IPAddress.IsLoopback(a) || (a.AddressFamily == AddressFamily.InterNetworkV6 && !includeIPv6)) continue;
                    string text = a.AddressFamily == AddressFamily.InterNetworkV6 && format != null ? "[" + a + "]" : a.ToString();
                    list.Add(string.Format(format ?? "{0}", text));
                }
            }
        }
    }
}
