/*
 * Declares a creatable COM class that .NET code can make and call as a managed object. None of the
 * extern methods has a managed body: the runtime forwards each call to the matching slot of the
 * COM object's interfaces. The class joins several groups of members: the bitmap-handle and
 * rectangle methods of IOsdClient, the numbered long, double and string parameter accessors, Take,
 * and six notification events. Subscribing to those events reaches the COM object's notification
 * sink.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace CODEC.VRBox
{
    /// <summary>
    /// ComSourceInterfaces names the event interface as a string list closed by two null
    /// characters. The runtime uses it to connect the six events below to the object's connection
    /// point.
    /// </summary>
    [ComImport, ComSourceInterfaces("CODEC.VRBox.INotificationSink\0\0"), Guid("A877E2DB-C003-455E-96EB-D70487A5300A"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None)]
    public class OsdClientClass : IOsdClient, OsdClient, INotificationSink_Event, IGetSetParam, ISnapshot
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Attach([In] int id, [In] long hbitmap, [In] tagFRect Dest);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Detach();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Update([In] long hbitmap, [In] tagRECT Src, [In] tagPOINT At);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Commit();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_lParam([In] int command, [In] int lvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void get_lParam([In] int command, out int lvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_dfParam([In] int command, [In] double dfvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void get_dfParam([In] int command, out double dfvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_strParam([In] int command, [In, MarshalAs(UnmanagedType.LPWStr)] string str);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void get_strParam([In] int command, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder str, [In, Out] ref uint pSize);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Take([In] int id, [In] long hbitmap, [In] long At);

        public virtual extern event INotificationSink_lNotifyEventHandler lNotify;
        public virtual extern event INotificationSink_llNotifyEventHandler llNotify;
        public virtual extern event INotificationSink_dfNotifyEventHandler dfNotify;
        public virtual extern event INotificationSink_strNotifyEventHandler strNotify;
        public virtual extern event INotificationSink_iidNotifyEventHandler iidNotify;
        public virtual extern event INotificationSink_objNotifyEventHandler objNotify;
    }
}
