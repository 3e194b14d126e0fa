/*
 * Interop definitions for Windows touch input: sequential-layout copies of the structures that
 * come with gesture messages, the gesture, flag, flick and digitizer enumerations, a flick handler
 * interface, and event handler delegates for each gesture kind. The field order and types set the
 * memory layout, so they are kept as the native structures define them.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace WELTETIX.WPFCore.MultiTouch
{
    /// <summary>Win32 GESTUREINFO (WM_GESTURE).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GESTUREINFO
    {
        /// <summary>
        /// Like the native cbSize, it holds the size of the structure in bytes.
        /// </summary>
        public int Size;
        public GestureFlags GestureFlags;
        public GestureId GestureId;
        public IntPtr TargetWindow;
        public GesturePoint Location;
        public int InstanceId;
        public int SequenceId;
        /// <summary>
        /// A 64-bit value whose meaning depends on GestureId.
        /// </summary>
        public ulong Arguments;
        public int ExtraArgumentsSize;
    }

    /// <summary>Win32 GESTURENOTIFYSTRUCT (WM_GESTURENOTIFY).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GESTURENOTIFY
    {
        public int Size;
        public int Flags;
        public IntPtr TargetWindow;
        public GesturePoint Location;
        public int InstanceId;
    }

    public enum GestureId
    {
        /// <summary>
        /// The values are the Win32 gesture id numbers, so they must not be renumbered.
        /// </summary>
        All = 0,
        Begin = 1,
        End = 2,
        Zoom = 3,
        Pan = 4,
        Rotate = 5,
        TwoFingerTap = 6,
        PressAndTap = 7,
    }

    [Flags]
    public enum GestureFlags { None = 0, Begin = 1, Inertia = 2, End = 4 }

    [Flags]
    public enum GestureConfigFlag { None = 0, AllGestures = 1 }

    /// <summary>Flick direction as coded in WM_TABLET_FLICK (0 = right, counter-clockwise in steps of 45 degrees).</summary>
    public enum FlickDirection { East = 0, NorthEast, North, NorthWest, West, SouthWest, South, SouthEast }

    /// <summary>
    /// Backed by short to match the field width it is read from.
    /// </summary>
    public enum FlickActionCommandCode : short { Null = 0, Scroll, AppCommand, CustomKey, KeyModifier }

    /// <summary>SM_DIGITIZER bits, named as MultiTouchInfo reads them.</summary>
    [Flags]
    public enum DigitizerStatus : byte
    {
        StackReady = 0x01,
        TipSwitch = 0x02,
        InRange = 0x04,
        DataValid = 0x08,
        MultiInput = 0x40,
        /// <summary>
        /// An alias of MultiInput (0x40): both names test the same bit, and ToString may show
        /// either name.
        /// </summary>
        MultiTouch = MultiInput,
        Ready = 0x80,
    }

    [Flags]
    public enum MultiTouchToHandle { None = 0, Gestures = 1, Flicks = 2 }

    public interface IFlickHandler
    {
        bool HandleFlick(object hitElement, Point screenLocation, FlickData flickData);
    }

    public delegate void GestureNotifyEventHandler(object sender, GestureNotifyEventArgs e);
    public delegate void GestureZoomEventHandler(object sender, GestureZoomEventArgs e);
    public delegate void GesturePanEventHandler(object sender, GesturePanEventArgs e);
    public delegate void GesturePressAndTapEventHandler(object sender, GesturePressAndTapEventArgs e);
    public delegate void GestureTwoFingerTapEventHandler(object sender, GestureTwoFingerTapEventArgs e);
}
