/*
 * Managed view of the TaldeVel channel manager COM object, which exports, imports, queries,
 * creates and edits channel lists and channels by integer id. Each method is an extern
 * InternalCall stub, so the runtime forwards the call to the COM object, and DispIds 1 through 8
 * must match the component's. Create hands out an int cookie through an out parameter, and Import
 * and Unedit both take an int cookie.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.TaldeVel
{
    [TypeLibType(((short)(TypeLibTypeFlags.FCanCreate)))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    [Guid("91B6FD69-49D9-47BC-8691-6EA7670CAB52")]
    public class ChannelManagerClass : IChannelManager3, ChannelManager
    {
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void ExportList([In()] int Id, [In()] [Out()] [MarshalAs(UnmanagedType.Interface)] ref IChannelList3 channellist);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void ExportChannel([In()] int listid, [In()] int Id, [In()] [Out()] [MarshalAs(UnmanagedType.IDispatch)] ref object Channel);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void Import([In()] int cookie, [In()] [MarshalAs(UnmanagedType.IDispatch)] object Item);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void QueryLists([In()] _TunerType type, [In()] [Out()] [MarshalAs(UnmanagedType.Interface)] ref IIdCollection channellists);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void QueryChannels([In()] int listid, [In()] [Out()] [MarshalAs(UnmanagedType.Interface)] ref IIdCollection Channels);
        
        /// <summary>
        /// The cookie needs no starting value because it is out. The channellist parameter is ref,
        /// so the caller must pass a variable, which the component may fill or replace.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void Create([In()] _TunerType type, [Out()] out int cookie, [In()] [Out()] [MarshalAs(UnmanagedType.Interface)] ref IChannelList3 channellist);
        
        /// <summary>
        /// Returns an int, while Unedit takes both the id and a cookie.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern int Edit([In()] int Id);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void Unedit([In()] int Id, [In()] int cookie);
    }
}
