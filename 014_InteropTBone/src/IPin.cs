/*
 * Declares a managed view of a native COM interface so that .NET code can call pin objects through
 * the runtime's COM interop layer. Connect, ReceiveConnection, Disconnect and ConnectedTo link one
 * IPin to another and pass media type structures by reference. The query methods read back
 * connection, identity and direction data, and the last four methods pass stream notifications. No
 * managed class implements it here; instances come from native objects whose interface pointers
 * the runtime wraps.
 */
namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///IPin
    [System.Runtime.InteropServices.GuidAttribute("56A86891-0AD4-11CE-B03A-0020AF0BA770")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IPin
    {
        /// <summary>
        /// With no PreserveSig, each void method here turns a failing HRESULT from the native side
        /// into a managed exception. The media type goes by reference, so a C# caller must pass a
        /// variable and cannot pass null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Connect([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPin pReceivePin, [System.Runtime.InteropServices.InAttribute()] ref WELTETIX.TBone._AMMediaType pmt);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ReceiveConnection([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPin pConnector, [System.Runtime.InteropServices.InAttribute()] ref WELTETIX.TBone._AMMediaType pmt);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Disconnect();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ConnectedTo([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] out IPin pPin);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ConnectionMediaType(out WELTETIX.TBone._AMMediaType pmt);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void QueryPinInfo(out WELTETIX.TBone._PinInfo pInfo);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void QueryDirection(out WELTETIX.TBone._PinDirection pPinDir);
        
        /// <summary>
        /// The marshaler copies the native wide string into a managed string and frees the native
        /// buffer with CoTaskMemFree, so callers do not release it themselves.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void QueryId([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string Id);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void QueryAccept([System.Runtime.InteropServices.InAttribute()] ref WELTETIX.TBone._AMMediaType pmt);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnumMediaTypes([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] out WELTETIX.TBone.IEnumMediaTypes ppEnum);
        
        /// <summary>
        /// The array is marshaled out with the length of the managed array, while nPin travels in
        /// both directions, so its value after the call is whatever the native side writes back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void QueryInternalConnections([System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.Interface)] WELTETIX.TBone.IPin[] apPin, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref uint nPin);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EndOfStream();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void BeginFlush();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EndFlush();
        
        /// <summary>
        /// Like EndOfStream, BeginFlush and EndFlush, this returns no out values, so a caller
        /// learns of a failure only through the exception raised for a failing HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void NewSegment([System.Runtime.InteropServices.InAttribute()] long tStart, [System.Runtime.InteropServices.InAttribute()] long tStop, [System.Runtime.InteropServices.InAttribute()] double dRate);
    }
}
