/*
 * Declares a COM interface for reading and writing a byte stream. It derives only from IUnknown,
 * so calls go through vtable slots in the order the methods are declared, and reordering or
 * inserting members would call the wrong native function.
 */
namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    /// ISequentialStream
    [System.Runtime.InteropServices.GuidAttribute("0C733A30-2A1C-11CE-ADE5-00AA0044773D")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ISequentialStream
    {
        
        /// <summary>
        /// cb is the requested byte count, and pcbRead reports how many bytes actually arrived.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RemoteRead(out byte pv, [System.Runtime.InteropServices.InAttribute()] uint cb, out uint pcbRead);
        
        /// <summary>
        /// pcbWritten reports how many of the cb requested bytes were written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RemoteWrite([System.Runtime.InteropServices.InAttribute()] ref byte pv, [System.Runtime.InteropServices.InAttribute()] uint cb, out uint pcbWritten);
    }
}
