/*
 * Win32 helpers for WPF code: window style bits, window-long indexes, a system command value, the
 * live cursor position mapped into a visual's coordinates, Windows version checks and a NaN test.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace WELTETIX.WPFCore
{
    [Flags]
    public enum WindowStyles : uint
    {
        /// <summary>
        /// The Win32 WS_ bit values, combined as flags with the style read through GWL_STYLE.
        /// </summary>
        WS_MAXIMIZEBOX = 0x00010000,
        WS_MINIMIZEBOX = 0x00020000,
        WS_SYSMENU = 0x00080000,
        WS_CLIPCHILDREN = 0x02000000,
        WS_CLIPSIBLINGS = 0x04000000,
    }

    /// <summary>
    /// Negative indexes, as Win32 defines them for reading and writing window longs.
    /// </summary>
    public enum WindowLong { GWL_EXSTYLE = -20, GWL_STYLE = -16 }

    public enum SysCommands { SC_SIZE = 0xF000 }

    public static class MouseUtil
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int X, Y; }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT pt);

        /// <summary>The cursor position relative to <paramref name="relativeTo"/>, read from the system (Mouse.GetPosition is stale during drag and drop).</summary>
        public static Point GetPosition(Visual relativeTo)
        {
            POINT pt;
            GetCursorPos(out pt);
            // PointFromScreen throws when relativeTo is not connected to a presentation source.
            return relativeTo.PointFromScreen(new Point(pt.X, pt.Y));
        }
    }

    public static class OSVersionUtil
    {
        private static bool IsWindows { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }
        /// <summary>
        /// Any major version of 6 or higher passes, e.g. 6.1.
        /// </summary>
        public static bool IsWindowsVistaOrBetter { get { return IsWindows && Environment.OSVersion.Version.Major >= 6; } }
        /// <summary>
        /// Major 5 with minor 1 or more passes, so 5.1 and 5.2 count and 5.0 does not.
        /// </summary>
        public static bool IsWindowsXP { get { return IsWindows && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1; } }
    }

    public static class DoubleUtil
    {
        /// <summary>Fast NaN test (NaN is the only value unequal to itself).</summary>
        public static bool IsNaN(double value) { return value != value; }
    }
}
