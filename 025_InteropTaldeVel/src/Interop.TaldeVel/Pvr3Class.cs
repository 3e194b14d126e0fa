/*
 * Managed view of the PVR COM object. It enumerates devices and modes, drives the graph with Run,
 * Pause and Stop, and exposes the mode, the source, the capturer and timeshift control. The
 * methods and properties are extern runtime stubs dispatched to the COM object. The events are
 * extern too, and they are wired through _IPvrEvents_Event to the _IPvrEvents connection point
 * that ComSourceInterfaces names.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.TaldeVel
{
    /// <summary>
    /// ComSourceInterfaces takes a double-NUL-terminated list of source interface names. Here it
    /// names only _IPvrEvents, the interface behind every event on this class.
    /// </summary>
    [TypeLibType(2)]
    [Guid("33326715-2A9D-4B41-90CA-9FF33EB7E30D")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("Interop.TaldeVel._IPvrEvents\0\0")]
    [ComImport]
    public class Pvr3Class : IPvr3, Pvr3, _IPvrEvents_Event
    {
        /// <summary>
        /// Both enumerator getters return through out parameters marshaled as interfaces, so a call
        /// needs no prior value.
        /// </summary>
        [DispId(1500)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void GetDeviceEnumerator([MarshalAs(UnmanagedType.Interface), Out] out IPvrDeviceEnumerator ppDevEnum);

        [DispId(1503)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void GetModeEnumerator([MarshalAs(UnmanagedType.Interface), Out] out IPvrModes ppPvrModes);

        /// <summary>
        /// Run, Pause and Stop take no arguments. Their effect is reported back through the OnRun,
        /// OnPause and OnStop events.
        /// </summary>
        [DispId(1504)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Run();

        [DispId(1505)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Pause();

        [DispId(1506)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Stop();

        /// <summary>
        /// Mode and Source are read-write, and the setters pass the interface in as an [In]
        /// argument.
        /// </summary>
        [DispId(1507)]
        public virtual extern IPvrMode Mode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(1508)]
        public virtual extern ISource Source { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        /// <summary>
        /// Capturer and TimeshiftControl have only getters, so callers cannot replace these objects
        /// through this class.
        /// </summary>
        [DispId(1509)]
        public virtual extern ICapturer3 Capturer { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(1510)]
        public virtual extern ITimeshiftControl3 TimeshiftControl { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Adding a handler to any of these events goes through the runtime's event provider, which
        /// connects a sink to the component on the caller's behalf.
        /// </summary>
        public virtual extern event _IPvrEvents_OnRunEventHandler OnRun;

        public virtual extern event _IPvrEvents_OnPauseEventHandler OnPause;

        public virtual extern event _IPvrEvents_OnStopEventHandler OnStop;

        public virtual extern event _IPvrEvents_OnDestroyEventHandler OnDestroy;

        public virtual extern event _IPvrEvents_OnFilterAddedEventHandler OnFilterAdded;

        public virtual extern event _IPvrEvents_OnPreConnectEventHandler OnPreConnect;

        public virtual extern event _IPvrEvents_OnPostConnectEventHandler OnPostConnect;

        public virtual extern event _IPvrEvents_OnPreRenderEventHandler OnPreRender;

        public virtual extern event _IPvrEvents_OnPostRenderEventHandler OnPostRender;

        public virtual extern event _IPvrEvents_OnMediaEventEventHandler OnMediaEvent;
    }
}
