using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.IO
{
    public enum PluginTrustLevel { FullTrust }
    public enum PluginCriteria { ImplementsInterface }

    /// <summary>Finds plug-in types in the assemblies FilePattern names in the folder FullTrustPath.</summary>
    public static class PluginManager
    {
        public static string FullTrustPath = AppDomain.CurrentDomain.BaseDirectory;
        public static string FilePattern = "*.dll";

        /// <summary>The concrete classes of the plug-in assemblies that implement type (for FullTrust and ImplementsInterface).</summary>
        public static Type[] LoadPluginTypes(PluginTrustLevel trustLevel, PluginCriteria criteria, Type type)
        {
            var types = new List<Type>();
            foreach (string file in Directory.GetFiles(FullTrustPath, FilePattern))
            {
                Type[] candidates;
                try { candidates = Assembly.LoadFrom(file).GetTypes(); }
                catch (Exception ex) { Trace.WriteLine("PluginManager: " + file + ": " + ex.Message); continue; }
                foreach (Type t in candidates)
                    if (t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t)) types.Add(t);
            }
            return types.ToArray();
        }

        public static object CreateInstance(Type type, object[] args)
        {
            return Activator.CreateInstance(type, args);
        }
    }

    /// <summary>Access to files, plain or packed.</summary>
    public class ArchiveManager
    {
        public static readonly ArchiveManager GlobalInstance = new ArchiveManager();

        public bool FileExists(string path) { return File.Exists(path); }
    }

    public static class DriveEject
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr CreateFile(string name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeviceIoControl(IntPtr device, uint code, IntPtr inBuffer, uint inSize, IntPtr outBuffer, uint outSize, out uint returned, IntPtr overlapped);
        [DllImport("kernel32.dll")] static extern bool CloseHandle(IntPtr handle);

        /// <summary>Ejects the removable drive that holds path (on Windows by volume lock/dismount/eject, elsewhere with eject(1)).</summary>
        public static bool Eject(string path)
        {
            if (Path.DirectorySeparatorChar != '\\')
            {
                using (Process p = Process.Start(new ProcessStartInfo("eject", "\"" + path + "\"") { UseShellExecute = false }))
                {
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
            }
            IntPtr h = CreateFile(@"\\.\" + Path.GetPathRoot(path).TrimEnd('\\'), 0xC0000000, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
            if (h == new IntPtr(-1)) return false;
            try
            {
                uint n;
                return DeviceIoControl(h, 0x90018 /* LOCK_VOLUME */, IntPtr.Zero, 0, IntPtr.Zero, 0, out n, IntPtr.Zero)
                    && DeviceIoControl(h, 0x90020 /* DISMOUNT_VOLUME */, IntPtr.Zero, 0, IntPtr.Zero, 0, out n, IntPtr.Zero)
                    && DeviceIoControl(h, 0x2D4808 /* STORAGE_EJECT_MEDIA */, IntPtr.Zero, 0, IntPtr.Zero, 0, out n, IntPtr.Zero);
            }
            finally { CloseHandle(h); }
        }
    }
}
