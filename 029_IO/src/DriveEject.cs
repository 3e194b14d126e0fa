using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.IO
{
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
            // Any platform whose separator is not a backslash is treated as Unix-like and uses
            // eject(1), where exit code 0 means success.
            if (Path.DirectorySeparatorChar != '\\')
            {
                using (Process p = Process.Start(new ProcessStartInfo("eject", "\"" + path + "\"") { UseShellExecute = false }))
                {
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
            }
            // E:\movies\a.ts opens the volume \\.\E: for read and write with shared read and
            // write, which the volume controls below need.
            IntPtr h = CreateFile(@"\\.\" + Path.GetPathRoot(path).TrimEnd('\\'), 0xC0000000, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
            if (h == new IntPtr(-1)) return false;
            try
            {
                uint n;
                // Lock, dismount and eject run in this order and stop at the first failure.
                // Locking fails while files on the volume are open.
                return DeviceIoControl(h, 0x90018 /* LOCK_VOLUME */, IntPtr.Zero, 0, IntPtr.Zero, 0, out n, IntPtr.Zero)
                    && DeviceIoControl(h, 0x90020 /* DISMOUNT_VOLUME */, IntPtr.Zero, 0, IntPtr.Zero, 0, out n, IntPtr.Zero)
                    && DeviceIoControl(h, 0x2D4808 /* STORAGE_EJECT_MEDIA */, IntPtr.Zero, 0, IntPtr.Zero, 0, out n, IntPtr.Zero);
            }
            finally { CloseHandle(h); }
        }
    }
}
