// Declarations of the CODEC.VRBox interop that its two fragments use but neither holds.
namespace CODEC.VRBox
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// CoClass lets C# code write new VRManager() and get a VRManagerClass instance. The interface
    /// adds no members of its own beyond IOsdClient and the events.
    /// </summary>
    [ComImport, Guid("1AAA42DB-3ED0-4C56-BD86-7C3C0877CC44"), CoClass(typeof(VRManagerClass))]
    public interface VRManager : IOsdClient, INotificationSink_Event { }

    /// <summary>
    /// In the same way, new OsdClient() creates an OsdClientClass.
    /// </summary>
    [ComImport, Guid("1AAA42DB-3ED0-4C56-BD86-7C3C0877CC44"), CoClass(typeof(OsdClientClass))]
    public interface OsdClient : IOsdClient, INotificationSink_Event { }

    /// <summary>
    /// new SnapshotClient() creates a SnapshotClientClass. Only the members of ISnapshot can be
    /// reached through this interface; the parameter accessors need a cast to IGetSetParam.
    /// </summary>
    [ComImport, Guid("36253086-141C-4B60-BEDE-3B66D456C18A"), CoClass(typeof(SnapshotClientClass))]
    public interface SnapshotClient : ISnapshot { }

    /// <summary>
    /// Event side of the notification sink. ComVisible(false) hides it from COM, and the classes
    /// implement it so that their six events can be reached through this interface.
    /// </summary>
    [ComVisible(false), TypeLibType((short)16)]
    public interface INotificationSink_Event
    {
        event INotificationSink_lNotifyEventHandler lNotify;
        event INotificationSink_llNotifyEventHandler llNotify;
        event INotificationSink_dfNotifyEventHandler dfNotify;
        event INotificationSink_strNotifyEventHandler strNotify;
        event INotificationSink_iidNotifyEventHandler iidNotify;
        event INotificationSink_objNotifyEventHandler objNotify;
    }

    /// <summary>
    /// Calls go through the vtable, so these six methods must keep this order. The C# names are
    /// only labels: moving a line would make every call below it land on the wrong slot.
    /// </summary>
    [ComImport, Guid("B9C8DB25-6A48-4B56-A3C1-7CE24E2B6B7E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGetSetParam
    {
        void set_lParam([In] int command, [In] int lvalue);
        void get_lParam([In] int command, out int lvalue);
        void set_dfParam([In] int command, [In] double dfvalue);
        void get_dfParam([In] int command, out double dfvalue);
        void set_strParam([In] int command, [In, MarshalAs(UnmanagedType.LPWStr)] string str);
        /// <summary>
        /// The StringBuilder's capacity fixes the buffer handed over. pSize is read on entry and
        /// written again on return.
        /// </summary>
        void get_strParam([In] int command, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder str, [In, Out] ref uint pSize);
    }

    // Internal: the same interface is Interop.TaldeVel's, which callers that import both namespaces mean.
    [ComImport, Guid("43A3F45C-1930-43FA-8499-41620B75D8FF"), TypeLibType((short)0x10c0)]
    internal interface IGetSetParamDisp
    {
        /// <summary>
        /// DispId fixes the number that a late-bound IDispatch caller uses for each method.
        /// Early-bound calls still depend on the declared order.
        /// </summary>
        [DispId(1)] void SetLongParam([In] int id, [In] int val);
        [DispId(2)] void GetLongParam([In] int id, [In, Out] ref int val);
        [DispId(3)] void SetDoubleParam([In] int id, [In] double val);
        [DispId(4)] void GetDoubleParam([In] int id, [In, Out] ref double val);
        /// <summary>
        /// ref Guid passes a pointer to the caller's GUID, which is the form COM takes for a GUID
        /// argument.
        /// </summary>
        [DispId(5)] void SetGuidParam([In] int id, [In] ref Guid val);
        [DispId(6)] void GetGuidParam([In] int id, [In, Out] ref Guid val);
        /// <summary>
        /// Unlike IGetSetParam, strings cross here as BSTRs. The getter passes the caller's string
        /// in and takes the returned one back.
        /// </summary>
        [DispId(7)] void SetStringParam([In] int id, [In, MarshalAs(UnmanagedType.BStr)] string val);
        [DispId(8)] void GetStringParam([In] int id, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string val);
        /// <summary>
        /// Objects cross as IDispatch, so the value must be something COM can call through
        /// IDispatch.
        /// </summary>
        [DispId(9)] void SetObjectParam([In] int id, [In, MarshalAs(UnmanagedType.IDispatch)] object val);
        [DispId(10)] void GetObjectParam([In] int id, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object val);
    }

    /// <summary>
    /// .NET does not lay out a base interface's slots inside a derived COM interface. The inherited
    /// IMediaFilter methods are therefore declared again with new, in vtable order, ahead of the
    /// filter's own methods.
    /// </summary>
    [ComImport, Guid("56A86895-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter : IMediaFilter
    {
        new void GetClassID(out Guid pClassID);
        new void Stop();
        new void Pause();
        new void Run(long tStart);
        new void GetState([In] uint dwMilliSecsTimeout, out _FilterState State);
        new void SetSyncSource([In, MarshalAs(UnmanagedType.Interface)] IReferenceClock pClock);
        new void GetSyncSource([MarshalAs(UnmanagedType.Interface)] out IReferenceClock pClock);
        void EnumPins([MarshalAs(UnmanagedType.Interface)] out IEnumPins ppEnum);
        void FindPin([In, MarshalAs(UnmanagedType.LPWStr)] string id, [MarshalAs(UnmanagedType.Interface)] out IPin ppPin);
        void QueryFilterInfo(out _FilterInfo pInfo);
        void JoinFilterGraph([In, MarshalAs(UnmanagedType.Interface)] IFilterGraph pGraph, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);
        void QueryVendorInfo([MarshalAs(UnmanagedType.LPWStr)] out string pVendorInfo);
    }

    [ComImport, Guid("56A8689F-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph
    {
        void AddFilter([In, MarshalAs(UnmanagedType.Interface)] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);
        void RemoveFilter([In, MarshalAs(UnmanagedType.Interface)] IBaseFilter pFilter);
        void EnumFilters([MarshalAs(UnmanagedType.Interface)] out IEnumFilters ppEnum);
        void FindFilterByName([In, MarshalAs(UnmanagedType.LPWStr)] string pName, [MarshalAs(UnmanagedType.Interface)] out IBaseFilter ppFilter);
        /// <summary>
        /// The media type is passed by reference, that is, as a pointer to the structure.
        /// </summary>
        void ConnectDirect([In, MarshalAs(UnmanagedType.Interface)] IPin ppinOut, [In, MarshalAs(UnmanagedType.Interface)] IPin ppinIn, [In] ref _AMMediaType pmt);
        void Reconnect([In, MarshalAs(UnmanagedType.Interface)] IPin pPin);
        void Disconnect([In, MarshalAs(UnmanagedType.Interface)] IPin pPin);
        void SetDefaultSyncSource();
    }

    [ComImport, Guid("56A86892-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPins
    {
        /// <summary>
        /// The out parameter holds one interface, so one pin per call matches this declaration.
        /// pcFetched says how many came back.
        /// </summary>
        void Next([In] uint cPins, [MarshalAs(UnmanagedType.Interface)] out IPin ppPins, out uint pcFetched);
        void Skip([In] uint cPins);
        void Reset();
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumPins ppEnum);
    }

    [ComImport, Guid("56A86893-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumFilters
    {
        /// <summary>
        /// As with IEnumPins, the out parameter has room for one filter per call.
        /// </summary>
        void Next([In] uint cFilters, [MarshalAs(UnmanagedType.Interface)] out IBaseFilter ppFilter, out uint pcFetched);
        void Skip([In] uint cFilters);
        void Reset();
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumFilters ppEnum);
    }

    [ComImport, Guid("89C31040-846B-11CE-97D3-00AA0055595A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumMediaTypes
    {
        /// <summary>
        /// Next yields a raw pointer rather than a marshalled structure, so the caller reads the
        /// media types at that address itself.
        /// </summary>
        void Next([In] uint cMediaTypes, out IntPtr ppMediaTypes, out uint pcFetched);
        void Skip([In] uint cMediaTypes);
        void Reset();
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumMediaTypes ppEnum);
    }

    [ComImport, Guid("6F6BE2F1-4C0B-4D1E-B0C6-0E9E2C0C2D53"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumUnkObjects
    {
        /// <summary>
        /// Elements come back as plain IUnknown objects. VRManagerClass.GetAvailableMonitors hands
        /// out an enumerator of this kind.
        /// </summary>
        void Next([In] uint cElements, [MarshalAs(UnmanagedType.IUnknown)] out object ppElements, out uint pcFetched);
        void Skip([In] uint cElements);
        void Reset();
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumUnkObjects ppEnum);
    }
}
