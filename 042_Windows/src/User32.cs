/*
 * Gathers the platform calls the application needs: window creation, painting and regions, power
 * actions, theme and power-policy queries, elevation and OS checks, and special folders. Many
 * members are direct P/Invoke declarations into Windows system libraries. MessageBox, the power
 * actions and GDI32.DeleteObject first test IsWindows, and otherwise fall back to standard error,
 * systemctl or libgdiplus. IsWindows is the single switch between the two paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace WELTETIX.Misc.Windows
{
    public static class User32
    {
        public const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// For ShowWindow's cmdShow: brings a minimised or maximised window back to its normal size
        /// and position.
        /// </summary>
        public const int SW_RESTORE = 9;

        /// <summary>
        /// Flags, so styles are combined with | and cast to uint for CreateWindowEx's style
        /// argument; a WS_CHILD window needs a parent handle.
        /// </summary>
        [Flags]
        public enum WindowStyles : uint
        {
            WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000, WS_CLIPSIBLINGS = 0x04000000, WS_CLIPCHILDREN = 0x02000000,
        }

        /// <summary>
        /// Sequential layout mirrors the native struct: the paint rectangle appears as four ints
        /// and the reserved area as a fixed 32-byte inline array, so BeginPaint can fill it in
        /// place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PAINTSTRUCT
        {
            public IntPtr hdc;
            public bool fErase;
            public int rcPaintLeft, rcPaintTop, rcPaintRight, rcPaintBottom;
            public bool fRestore, fIncUpdate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] rgbReserved;
        }

        /// <summary>
        /// Private, so callers go through MessageBox below, and user32 is only bound when the call
        /// actually runs on Windows.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "MessageBox")] static extern int NativeMessageBox(IntPtr hWnd, string text, string caption, uint type);

        /// <summary>Off Windows (no user32) the message goes to standard error and counts as confirmed (IDOK).</summary>
        public static int MessageBox(IntPtr hWnd, string text, string caption, uint type)
        {
            if (IsWindows) return NativeMessageBox(hWnd, text, caption, type);
            Console.Error.WriteLine("{0}: {1}", caption, text);
            return 1;
        }
        [DllImport("user32.dll")] public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern bool ShowWindow(IntPtr hWnd, int cmdShow);
        /// <summary>
        /// After a successful call the system owns hRgn, so the caller must not delete it; only
        /// when the call fails does the region stay the caller's to free.
        /// </summary>
        [DllImport("user32.dll")] public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool redraw);
        [DllImport("user32.dll")] public static extern bool RedrawWindow(IntPtr hWnd, IntPtr rectUpdate, IntPtr hrgnUpdate, uint flags);
        /// <summary>
        /// AsAny lets param be a struct, an array or null, marshalled by its runtime type; for a
        /// WS_CHILD window, menu carries the child id.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr CreateWindowEx(uint exStyle, string className, string windowName, uint style, int x, int y, int width, int height,
            IntPtr parent, int menu, IntPtr instance, [MarshalAs(UnmanagedType.AsAny)] object param);
        [DllImport("user32.dll")] public static extern bool DestroyWindow(IntPtr hWnd);
        /// <summary>
        /// Each BeginPaint must be matched by EndPaint with the same PAINTSTRUCT, which carries the
        /// device context and the area to repaint.
        /// </summary>
        [DllImport("user32.dll")] public static extern IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCT paint);
        [DllImport("user32.dll")] public static extern bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT paint);
        /// <summary>
        /// Private, reached only through Standby and Hibernate, whose first argument picks
        /// hibernate over sleep; the force and wake-event flags stay off.
        /// </summary>
        [DllImport("powrprof.dll")] static extern bool SetSuspendState(bool hibernate, bool force, bool disableWakeEvent);

        /// <summary>
        /// Judged only by the path separator, so any runtime that uses '/' counts as not Windows,
        /// with no OS version check.
        /// </summary>
        internal static bool IsWindows { get { return Path.DirectorySeparatorChar == '\\'; } }

        /// <summary>Runs a power command of the system; false if it could not be started or failed.</summary>
        static bool Run(string file, string args)
        {
            try
            {
                // With no shell and no window, the command runs hidden, and its exit code can be
                // read afterwards.
                using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    // Waits at most 30 seconds. The test below counts a command still running by
                    // then as success, so only a finished command with a nonzero exit code fails;
                    // a command that cannot start fails through the catch.
                    p.WaitForExit(30000);
                    return !p.HasExited || p.ExitCode == 0;
                }
            }
            catch (Exception ex) { Trace.WriteLine("User32: " + ex.Message); return false; }
        }

        /// <summary>
        /// shutdown /s /t 0 powers off at once with no countdown; elsewhere systemctl poweroff does
        /// the same.
        /// </summary>
        public static bool Shutdown() { return IsWindows ? Run("shutdown", "/s /t 0") : Run("systemctl", "poweroff"); }
        /// <summary>
        /// On Windows the result is SetSuspendState's own return value, not a process exit code.
        /// </summary>
        public static bool Standby() { return IsWindows ? SetSuspendState(false, false, false) : Run("systemctl", "suspend"); }
        public static bool Hibernate() { return IsWindows ? SetSuspendState(true, false, false) : Run("systemctl", "hibernate"); }
    }

    public static class GDI32
    {
        [DllImport("gdi32.dll")] public static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);
        [DllImport("gdi32.dll")] public static extern IntPtr CreateRoundRectRgn(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse);
        [DllImport("gdi32.dll")] public static extern int CombineRgn(IntPtr dest, IntPtr src1, IntPtr src2, int mode);
        /// <summary>
        /// Private, so callers use DeleteObject below, which frees the handle on either platform.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")] static extern bool NativeDeleteObject(IntPtr handle);
        [DllImport("gdiplus")] static extern int GdipDisposeImage(IntPtr image);
        // Off Windows, Mono's Bitmap.GetHbitmap hands out a GDI+ image, which libgdiplus frees.
        public static bool DeleteObject(IntPtr handle) { return User32.IsWindows ? NativeDeleteObject(handle) : GdipDisposeImage(handle) == 0; }
    }

    public static class Messages
    {
        /// <summary>
        /// Posting WM_QUIT to a thread ends its message loop; PostThreadMessage returns false when
        /// that thread has no message queue.
        /// </summary>
        public const int WM_QUIT = 0x0012;
        [DllImport("user32.dll")] public static extern bool PostThreadMessage(int threadId, int msg, IntPtr wParam, IntPtr lParam);
    }

    public static class UxTheme
    {
        /// <summary>
        /// The caller passes StringBuilders whose capacity is at least the matching max count; the
        /// int result is an HRESULT, 0 on success.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int GetCurrentThemeName(StringBuilder themeFile, int maxFile, StringBuilder color, int maxColor, StringBuilder size, int maxSize);
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int GetThemeDocumentationProperty(string themeName, string propertyName, StringBuilder value, int maxValue);
    }

    public static class PowrProf
    {
        /// <summary>
        /// These sequential structs mirror the native power-policy layouts field by field, so their
        /// order and types must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POWER_ACTION_POLICY { public uint Action, Flags, EventCode; }

        [StructLayout(LayoutKind.Sequential)]
        public struct USER_POWER_POLICY
        {
            public uint Revision;
            public POWER_ACTION_POLICY IdleAc, IdleDc;
            public uint IdleTimeoutAc, IdleTimeoutDc;
            public byte IdleSensitivityAc, IdleSensitivityDc, ThrottlePolicyAc, ThrottlePolicyDc;
            public int MaxSleepAc, MaxSleepDc;
            public uint Reserved0, Reserved1;
            public uint VideoTimeoutAc, VideoTimeoutDc, SpindownTimeoutAc, SpindownTimeoutDc;
            public byte OptimizeForPowerAc, OptimizeForPowerDc, FanThrottleToleranceAc, FanThrottleToleranceDc, ForcedThrottleAc, ForcedThrottleDc;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MACHINE_POWER_POLICY
        {
            public uint Revision;
            public int MinSleepAc, MinSleepDc, ReducedLatencySleepAc, ReducedLatencySleepDc;
            public uint DozeTimeoutAc, DozeTimeoutDc, DozeS4TimeoutAc, DozeS4TimeoutDc;
            public byte MinThrottleAc, MinThrottleDc, Pad1, Pad2;
            public POWER_ACTION_POLICY OverThrottledAc, OverThrottledDc;
        }

        /// <summary>
        /// Nests the user part before the machine part, the order in which GetCurrentPowerPolicies
        /// fills them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POWER_POLICY { public USER_POWER_POLICY user; public MACHINE_POWER_POLICY mach; }

        /// <summary>GLOBAL_USER_POWER_POLICY and GLOBAL_MACHINE_POWER_POLICY, kept as raw bytes.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GLOBAL_POWER_POLICY { [MarshalAs(UnmanagedType.ByValArray, SizeConst = 392)] public byte[] data; }

        /// <summary>
        /// Fills both arguments by ref; the global part comes back only as raw bytes.
        /// </summary>
        [DllImport("powrprof.dll")] public static extern bool GetCurrentPowerPolicies(ref GLOBAL_POWER_POLICY global, ref POWER_POLICY policy);
    }

    public enum TokenElevationType { Default = 1, Full = 2, Limited = 3 }

    public static class AdvApi32
    {
        /// <summary>User Account Control switched on (EnableLUA).</summary>
        public static bool IsUAC
        {
            get
            {
                // GetValue gives null when the key is missing and the default 0 when only the
                // value is missing; the int test also rejects a value of another type, so each of
                // these reads as off.
                object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA", 0);
                return value is int && (int)value != 0;
            }
        }

        public static bool IsElevated
        {
            // Checks the current Windows identity's membership in the built-in Administrators
            // role.
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }

        public static TokenElevationType ElevationType
        {
            // With UAC off the result is Default whatever the rights; with it on, Full for an
            // administrator and Limited otherwise. Example: UAC on, not an administrator, gives
            // Limited.
            get { return !IsUAC ? TokenElevationType.Default : IsElevated ? TokenElevationType.Full : TokenElevationType.Limited; }
        }
    }

    public static class OSVersion
    {
        /// <summary>
        /// True only for a 32-bit process on a 64-bit system, the WOW64 case.
        /// </summary>
        public static bool IsRunningAsWow64Process { get { return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess; } }
        public static bool IsWindowsVistaOrBetter
        {
            // Major version 6 is the Vista line, so any later NT version passes too.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
        }
    }

    public static class DotNetVersion
    {
        /// <summary>True where the .NET 3.0 libraries (WPF) can be loaded.</summary>
        public static bool IsNetFx30Installed
        {
            get
            {
                // Loading by full strong name throws when the assembly is absent, so any exception
                // reads as not installed.
                try { Assembly.Load("PresentationFramework, Version=3.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"); return true; }
                catch (Exception) { return false; }
            }
        }
    }

    public static class Shell
    {
        public enum SpecialFolderEx { MyMusic, MyPictures, MyVideos }

        /// <summary>The user's music/pictures/videos folder; made (below the home folder) where the system names none.</summary>
        public static string GetSpecialFolderPath(SpecialFolderEx folder)
        {
            // Maps the three choices onto Environment folders; any value other than music or
            // pictures falls through to videos.
            Environment.SpecialFolder sf = folder == SpecialFolderEx.MyMusic ? Environment.SpecialFolder.MyMusic
                : folder == SpecialFolderEx.MyPictures ? Environment.SpecialFolder.MyPictures : Environment.SpecialFolder.MyVideos;
            string path = Environment.GetFolderPath(sf);
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Some systems report an empty path, or the home folder itself, for these folders.
            // Trailing separators are trimmed first, so /home/u/ equals /home/u. Example: MyVideos
            // resolving to /home/u gives /home/u/Videos.
            if (string.IsNullOrEmpty(path) || string.Equals(path.TrimEnd('/', '\\'), home.TrimEnd('/', '\\')))
                path = Path.Combine(home, folder == SpecialFolderEx.MyMusic ? "Music" : folder == SpecialFolderEx.MyPictures ? "Pictures" : "Videos");
            // Does nothing when the folder already exists, so callers always get a folder that is
            // present.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
