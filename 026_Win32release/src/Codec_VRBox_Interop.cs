/*
 * Declares managed views of native COM interfaces so .NET code can drive a DirectShow-style filter
 * graph (graph builder, filters, pins, reference clock) and a set of component-specific interfaces
 * for string parameters, notifications, on-screen bitmaps, snapshots and renderer and monitor
 * configuration. Every interface is ComImport with a fixed GUID and IUnknown layout, so the
 * runtime calls through the native object's vtable in declaration order, not through IDispatch.
 * The interfaces reference one another as parameters: IGraphBuilder takes IBaseFilter and IPin,
 * and IVRConfig.Render takes an IGraphBuilder plus IEnumPins. The six INotificationSink delegates
 * mirror the sink's six methods one for one.
 */
namespace CODEC.VRBox
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Reads and writes string parameters keyed by an integer command; set_UParam passes a UTF-16
    /// string pointer to the native side.
    /// </summary>
    [ComImport, Guid("F0FD0820-2AC0-40A8-B3D1-128D1469299A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGetSetUParam
    {
        /// <summary>
        /// These methods return void, so a failing HRESULT from the native side is thrown as an
        /// exception instead of being returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void set_UParam([In] int command, [In, MarshalAs(UnmanagedType.LPWStr)] string str);
        /// <summary>
        /// The caller must create the StringBuilder with a capacity of at least pSize characters
        /// before the call, because the marshaler hands native code a buffer sized from that
        /// capacity; pSize is passed both ways, so the callee can report a size back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void get_UParam([In] int command, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder str, [In, Out] ref uint pSize);
    }

    /// <summary>
    /// Inherited members of an imported interface are not laid out in the derived vtable, so the
    /// base interface's eight methods, AddFilter through SetDefaultSyncSource, are redeclared here
    /// in native order ahead of the builder's own methods. Reordering or removing any of them
    /// shifts every later slot, and calls would reach the wrong native method.
    /// </summary>
    [ComImport, Guid("56A868A9-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder : IFilterGraph
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddFilter([In, MarshalAs(UnmanagedType.Interface)] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RemoveFilter([In, MarshalAs(UnmanagedType.Interface)] IBaseFilter pFilter);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void EnumFilters([MarshalAs(UnmanagedType.Interface)] out IEnumFilters ppEnum);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void FindFilterByName([In, MarshalAs(UnmanagedType.LPWStr)] string pName, [MarshalAs(UnmanagedType.Interface)] out IBaseFilter ppFilter);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ConnectDirect([In, MarshalAs(UnmanagedType.Interface)] IPin ppinOut, [In, MarshalAs(UnmanagedType.Interface)] IPin ppinIn, [In] ref _AMMediaType pmt);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Reconnect([In, MarshalAs(UnmanagedType.Interface)] IPin pPin);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Disconnect([In, MarshalAs(UnmanagedType.Interface)] IPin pPin);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetDefaultSyncSource();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Connect([In, MarshalAs(UnmanagedType.Interface)] IPin ppinOut, [In, MarshalAs(UnmanagedType.Interface)] IPin ppinIn);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Render([In, MarshalAs(UnmanagedType.Interface)] IPin ppinOut);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RenderFile([In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFile, [In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrPlayList);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AddSourceFilter([In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFileName, [In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFilterName, [MarshalAs(UnmanagedType.Interface)] out IBaseFilter ppFilter);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetLogFile([In, ComAliasName("CODEC.VRBox.ULONG_PTR")] uint hFile);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Abort();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ShouldOperationContinue();
    }

    /// <summary>
    /// Derives from IPersist, so GetClassID is redeclared with new to keep it in the first slot
    /// after IUnknown, ahead of Stop, Pause, Run and the rest.
    /// </summary>
    [ComImport, Guid("56A86899-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaFilter : IPersist
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void GetClassID(out Guid pClassID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Stop();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Pause();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Run(long tStart);
        /// <summary>
        /// The timeout is in milliseconds; State comes back as a _FilterState value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetState([In] uint dwMilliSecsTimeout, out _FilterState State);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSyncSource([In, MarshalAs(UnmanagedType.Interface)] IReferenceClock pClock);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetSyncSource([MarshalAs(UnmanagedType.Interface)] out IReferenceClock pClock);
    }

    /// <summary>
    /// Receives typed notifications, each pairing an integer command with one value: a 32-bit int,
    /// a 64-bit long, a double, a string, a GUID passed by reference, or an IUnknown object.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("5E3CC4E3-570A-4CC3-ABE0-6A18851C6F83")]
    public interface INotificationSink
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void lNotify([In] int command, [In] int lvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void llNotify([In] int command, [In] long llvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void dfNotify([In] int command, [In] double dfvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void strNotify([In] int command, [In, MarshalAs(UnmanagedType.LPWStr)] string str);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void iidNotify([In] int command, [In] ref Guid iid);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void objNotify([In] int command, [In, MarshalAs(UnmanagedType.IUnknown)] object pUnk);
    }

    /// <summary>
    /// ComVisible(false) keeps these delegates out of COM exposure. Each has the parameter list of
    /// the sink method named in its type, including the same ref Guid, LPWStr and IUnknown
    /// marshaling.
    /// </summary>
    [ComVisible(false)]
    public delegate void INotificationSink_dfNotifyEventHandler([In] int command, [In] double dfvalue);

    [ComVisible(false)]
    public delegate void INotificationSink_iidNotifyEventHandler([In] int command, [In] ref Guid iid);

    [ComVisible(false)]
    public delegate void INotificationSink_lNotifyEventHandler([In] int command, [In] int lvalue);

    [ComVisible(false)]
    public delegate void INotificationSink_llNotifyEventHandler([In] int command, [In] long llvalue);

    [ComVisible(false)]
    public delegate void INotificationSink_objNotifyEventHandler([In] int command, [In, MarshalAs(UnmanagedType.IUnknown)] object pUnk);

    [ComVisible(false)]
    public delegate void INotificationSink_strNotifyEventHandler([In] int command, [In, MarshalAs(UnmanagedType.LPWStr)] string str);

    /// <summary>
    /// FNonExtensible marks the interface as fixed, with no members added at run time.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("1AAA42DB-3ED0-4C56-BD86-7C3C0877CC44"), TypeLibType(TypeLibTypeFlags.FNonExtensible)]
    public interface IOsdClient
    {
        /// <summary>
        /// hbitmap is declared as a 64-bit long, so the bitmap handle is widened to 64 bits even in
        /// a 32-bit process. Dest, Src and At are structs passed by value, not by pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Attach([In] int id, [In] long hbitmap, [In] tagFRect Dest);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Detach();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Update([In] long hbitmap, [In] tagRECT Src, [In] tagPOINT At);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Commit();
    }

    /// <summary>
    /// Serves as the base of IMediaFilter. Its single method is repeated there because the derived
    /// interface does not pick up this vtable slot.
    /// </summary>
    [ComImport, Guid("0000010C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPersist
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetClassID(out Guid pClassID);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("56A86891-0AD4-11CE-B03A-0020AF0BA770")]
    public interface IPin
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Connect([In, MarshalAs(UnmanagedType.Interface)] IPin pReceivePin, [In] ref _AMMediaType pmt);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ReceiveConnection([In, MarshalAs(UnmanagedType.Interface)] IPin pConnector, [In] ref _AMMediaType pmt);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Disconnect();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ConnectedTo([MarshalAs(UnmanagedType.Interface)] out IPin pPin);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ConnectionMediaType(out _AMMediaType pmt);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void QueryPinInfo(out _PinInfo pInfo);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void QueryDirection(out _PinDirection pPinDir);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void QueryId([MarshalAs(UnmanagedType.LPWStr)] out string id);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void QueryAccept([In] ref _AMMediaType pmt);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void EnumMediaTypes([MarshalAs(UnmanagedType.Interface)] out IEnumMediaTypes ppEnum);
        /// <summary>
        /// No SizeParamIndex is given, so the marshaler sizes the array from the managed array's
        /// length. nPin should match that length on input and is passed back by reference from the
        /// callee.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void QueryInternalConnections([Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface)] IPin[] apPin, [In, Out] ref uint nPin);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void EndOfStream();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void BeginFlush();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void EndFlush();
        /// <summary>
        /// tStart and tStop are 64-bit times, and dRate is the playback rate as a double.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void NewSegment([In] long tStart, [In] long tStop, [In] double dRate);
    }

    [ComImport, Guid("56A86897-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IReferenceClock
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetTime(out long pTime);
        /// <summary>
        /// ULONG_PTR aliases map to IntPtr here, so the event handle and cookie are pointer-sized
        /// in both 32- and 64-bit processes. The cookie returned by AdviseTime or AdvisePeriodic is
        /// the value to pass to Unadvise.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AdviseTime([In] long baseTime, [In] long streamTime, [In, ComAliasName("CODEC.VRBox.ULONG_PTR")] IntPtr hEvent, [ComAliasName("CODEC.VRBox.ULONG_PTR")] out IntPtr pdwAdviseCookie);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AdvisePeriodic([In] long startTime, [In] long periodTime, [In, ComAliasName("CODEC.VRBox.ULONG_PTR")] IntPtr hSemaphore, [ComAliasName("CODEC.VRBox.ULONG_PTR")] out IntPtr pdwAdviseCookie);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Unadvise([In, ComAliasName("CODEC.VRBox.ULONG_PTR")] IntPtr dwAdviseCookie);
    }

    /// <summary>
    /// Take passes the bitmap handle and At as 64-bit longs alongside an integer id.
    /// </summary>
    [ComImport, Guid("36253086-141C-4B60-BEDE-3B66D456C18A"), TypeLibType(TypeLibTypeFlags.FNonExtensible), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISnapshot
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Take([In] int id, [In] long hbitmap, [In] long At);
    }

    /// <summary>
    /// Render receives the caller's graph builder and an enumerator of pins to connect, so the
    /// implementation works inside the caller's existing graph. Backout takes no arguments and
    /// returns nothing.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6EAB9C6A-8569-481A-B53A-96BEEE4F230D"), TypeLibType(TypeLibTypeFlags.FNonExtensible)]
    public interface IVRConfig
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Render([In, MarshalAs(UnmanagedType.Interface)] IGraphBuilder pGB, [In, MarshalAs(UnmanagedType.Interface)] IEnumPins pPinsToConnect);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Backout();
    }

    /// <summary>
    /// GetAvailableMonitors returns an enumerator of IUnknown objects through an out parameter. The
    /// caller queries each item for whatever interface it needs.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6A63F488-AAD8-4C8D-A5C1-FFB7B28BECD2"), TypeLibType(TypeLibTypeFlags.FNonExtensible)]
    public interface IVRMonitorConfig
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetAvailableMonitors([MarshalAs(UnmanagedType.Interface)] out IEnumUnkObjects ppMonitors);
    }

}
