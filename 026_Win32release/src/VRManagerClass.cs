/*
 * Declares the creatable COM class that new VRManager() produces, with the widest member set of
 * the three classes. Each extern method forwards to the COM object. Alongside IOsdClient's bitmap
 * methods it carries Render, Backout and GetAvailableMonitors. It also carries two parameter
 * families: IGetSetParam's numbered long, double and wide-string accessors, and IGetSetParamDisp's
 * Long, Double, Guid, BSTR-string and IDispatch-object accessors. Take and the six notification
 * events complete it, and the events are wired to the object's sink.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.InteropServices.ComTypes;

namespace CODEC.VRBox
{
    /// <summary>
    /// Here the event interface is named by type rather than by the string list that OsdClientClass
    /// uses; both point the events at INotificationSink.
    /// </summary>
    [Guid("6E61A05D-AA6C-41A9-8146-7F7C86E10A1C")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(INotificationSink))]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport]
    public class VRManagerClass : IOsdClient, VRManager, INotificationSink_Event, IVRConfig, IVRMonitorConfig, IGetSetParam, IGetSetParamDisp, ISnapshot
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Attach([In] int id, [In] long hbitmap, [In] tagFRect Dest);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Detach();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Update([In] long hbitmap, [In] tagRECT Src, [In] tagPOINT At);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Commit();

        /// <summary>
        /// The caller supplies both the graph builder and the pin enumerator as COM interface
        /// pointers.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Render([In] [MarshalAs(UnmanagedType.Interface)] IGraphBuilder pGB, [In] [MarshalAs(UnmanagedType.Interface)] IEnumPins pPinsToConnect);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Backout();

        /// <summary>
        /// The monitors come back as an enumerator of plain IUnknown objects, which the caller
        /// casts to the interface it needs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetAvailableMonitors([MarshalAs(UnmanagedType.Interface)] out IEnumUnkObjects ppMonitors);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_lParam([In] int command, [In] int lvalue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void get_lParam([In] int command, out int lvalue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_dfParam([In] int command, [In] double dfvalue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void get_dfParam([In] int command, out double dfvalue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_strParam([In] int command, [In] [MarshalAs(UnmanagedType.LPWStr)] string str);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void get_strParam([In] int command, [Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder str, [In] [Out] ref uint pSize);

        /// <summary>
        /// IGetSetParamDisp is internal, so outside this assembly these six methods are reachable
        /// only through the class itself. Strings cross here as BSTR and objects as IDispatch,
        /// unlike the wide strings of set_strParam and get_strParam above.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetLongParam([In] int id, [In] int val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetLongParam([In] int id, [In] [Out] ref int val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetDoubleParam([In] int id, [In] double val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetDoubleParam([In] int id, [In] [Out] ref double val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetGuidParam([In] int id, [In] ref Guid val);

        /// <summary>
        /// The caller's GUID variable is passed by reference and receives the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetGuidParam([In] int id, [In] [Out] ref Guid val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetStringParam([In] int id, [In] [MarshalAs(UnmanagedType.BStr)] string val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetStringParam([In] int id, [In] [Out] [MarshalAs(UnmanagedType.BStr)] ref string val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetObjectParam([In] int id, [In] [MarshalAs(UnmanagedType.IDispatch)] object val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetObjectParam([In] int id, [In] [Out] [MarshalAs(UnmanagedType.IDispatch)] ref object val);

        /// <summary>
        /// Take has the same signature as in the other two classes, so code that holds an ISnapshot
        /// behaves the same with any of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Take([In] int id, [In] long hbitmap, [In] long At);

        /// <summary>
        /// These are extern events: adding or removing a handler subscribes to or leaves the COM
        /// object's sink.
        /// </summary>
        public virtual extern event INotificationSink_lNotifyEventHandler lNotify;
        public virtual extern event INotificationSink_llNotifyEventHandler llNotify;
        public virtual extern event INotificationSink_dfNotifyEventHandler dfNotify;
        public virtual extern event INotificationSink_strNotifyEventHandler strNotify;
        public virtual extern event INotificationSink_iidNotifyEventHandler iidNotify;
        public virtual extern event INotificationSink_objNotifyEventHandler objNotify;
    }
}
