/*
 * Binds a creatable COM class to managed code. The Guid is its class ID, so constructing the class
 * with new activates the native object. Every method is an extern stub that the runtime forwards
 * to that object through the implemented interfaces. ClassInterfaceType.None means no extra class
 * interface is generated, and ComSourceInterfaces names IMediaEventSink as the event source that
 * Notify subscribes to.
 */
namespace WELTETIX.TBone
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    /// MediaConverterClass
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(2)))]
    [System.Runtime.InteropServices.GuidAttribute("98F8A5F0-9BD8-4EA1-8A51-34DE2FD9D3E0")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("WELTETIX.TBone.IMediaEventSink\0\0")]
    public class MediaConverterClass : WELTETIX.TBone.IMediaConverter, WELTETIX.TBone.MediaConverter, WELTETIX.TBone.IMediaEventSink_Event
    {
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual extern void BeginSetup();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        public virtual extern void EndSetup();
        
        /// <summary>
        /// pszSourceName is marshalled as a null-terminated UTF-16 pointer. The UInt32 returned has
        /// the same type as GetStreamSelection's uSrcIdx.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        public virtual extern System.UInt32 AddSource([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszSourceName);
        
        /// <summary>
        /// pmt is passed by reference and marked In, so the struct is copied to native memory for
        /// the call, but changes made there are not copied back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        public virtual extern void AddSink([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszDestName, [System.Runtime.InteropServices.InAttribute()] ref WELTETIX.TBone._AMMediaType pmt);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WELTETIX.TBone.IAMStreamSelect GetStreamSelection([System.Runtime.InteropServices.InAttribute()] uint uSrcIdx);
        
        /// <summary>
        /// Adding or removing a handler goes through IMediaEventSink_Event, which connects the
        /// delegate to the native event source.
        /// </summary>
        public virtual extern event WELTETIX.TBone.IMediaEventSink_NotifyEventHandler Notify;
    }
}
