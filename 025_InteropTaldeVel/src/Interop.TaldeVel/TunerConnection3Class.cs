/*
 * Managed view of the tuner connection COM object. Connect attaches it to an event source, and
 * Disconnect detaches it. Tuner events then arrive through _ITunerConnectionEvents3_Event, which
 * ComSourceInterfaces ties to the _ITunerConnectionEvents3 connection point.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.TaldeVel
{
    [ComImport]
    [Guid("49927CE7-C51B-44D9-AAFB-5BBB5005DC3A")]
    [ComSourceInterfaces("Interop.TaldeVel._ITunerConnectionEvents3\0\0")]
    [TypeLibType(2)]
    [ClassInterface(ClassInterfaceType.None)]
    public class TunerConnection3Class : ITunerConnection, TunerConnection3, _ITunerConnectionEvents3_Event
    {
        /// <summary>
        /// The event source is marshaled as IDispatch, so the object passed must support it. The
        /// bool reports whether the component accepted the connection.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool Connect([In, MarshalAs(UnmanagedType.IDispatch)] object pEventSource);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool Disconnect();
        /// <summary>
        /// Channel change, channel scan, channel found, scan info and tuned notifications. Each add
        /// or remove goes through the event provider named on _ITunerConnectionEvents3_Event.
        /// </summary>
        public virtual extern event _ITunerConnectionEvents3_OnChannelChangeBegin3EventHandler OnChannelChangeBegin3;

        public virtual extern event _ITunerConnectionEvents3_OnChannelChangeEnd3EventHandler OnChannelChangeEnd3;

        public virtual extern event _ITunerConnectionEvents3_OnChannelScanBegin3EventHandler OnChannelScanBegin3;

        public virtual extern event _ITunerConnectionEvents3_OnChannelScanEnd3EventHandler OnChannelScanEnd3;

        public virtual extern event _ITunerConnectionEvents3_OnChannelFound3EventHandler OnChannelFound3;

        public virtual extern event _ITunerConnectionEvents3_OnScanInfoUpdate3EventHandler OnScanInfoUpdate3;

        public virtual extern event _ITunerConnectionEvents3_OnTuned3EventHandler OnTuned3;
    }
}
