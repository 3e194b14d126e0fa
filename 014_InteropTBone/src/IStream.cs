/*
 * Declares the full IUnknown-based stream interface. The importer's OpenStream returns it, and
 * RemoteCopyTo writes into it. .NET does not lay out inherited members of an imported interface in
 * the derived vtable, so the two ISequentialStream methods are declared again here, first and in
 * the same order, ahead of the seek, size, commit, locking, stat and clone slots. Every method
 * returns void, so a failing native result surfaces as an exception rather than as a return value.
 */
namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    /// IStream
    [System.Runtime.InteropServices.GuidAttribute("0000000C-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IStream : ISequentialStream
    {
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RemoteRead(out byte pv, [System.Runtime.InteropServices.InAttribute()] uint cb, out uint pcbRead);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RemoteWrite([System.Runtime.InteropServices.InAttribute()] ref byte pv, [System.Runtime.InteropServices.InAttribute()] uint cb, out uint pcbWritten);
        
        /// <summary>
        /// dlibMove is signed, so the position can move backward. dwOrigin selects the point the
        /// move is measured from, and plibNewPosition returns the resulting absolute position.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RemoteSeek([System.Runtime.InteropServices.InAttribute()] WELTETIX.TBone._LARGE_INTEGER dlibMove, [System.Runtime.InteropServices.InAttribute()] uint dwOrigin, out WELTETIX.TBone._ULARGE_INTEGER plibNewPosition);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetSize([System.Runtime.InteropServices.InAttribute()] WELTETIX.TBone._ULARGE_INTEGER libNewSize);
        
        /// <summary>
        /// Copies up to cb bytes into pstm, which is marshalled as a COM interface pointer. pcbRead
        /// and pcbWritten can differ when the target accepts fewer bytes than were read.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void RemoteCopyTo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] WELTETIX.TBone.IStream pstm, [System.Runtime.InteropServices.InAttribute()] WELTETIX.TBone._ULARGE_INTEGER cb, out WELTETIX.TBone._ULARGE_INTEGER pcbRead, out WELTETIX.TBone._ULARGE_INTEGER pcbWritten);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Commit([System.Runtime.InteropServices.InAttribute()] uint grfCommitFlags);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Revert();
        
        /// <summary>
        /// libOffset and cb give the byte range and dwLockType the kind of lock. UnlockRegion takes
        /// the same three arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void LockRegion([System.Runtime.InteropServices.InAttribute()] WELTETIX.TBone._ULARGE_INTEGER libOffset, [System.Runtime.InteropServices.InAttribute()] WELTETIX.TBone._ULARGE_INTEGER cb, [System.Runtime.InteropServices.InAttribute()] uint dwLockType);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void UnlockRegion([System.Runtime.InteropServices.InAttribute()] WELTETIX.TBone._ULARGE_INTEGER libOffset, [System.Runtime.InteropServices.InAttribute()] WELTETIX.TBone._ULARGE_INTEGER cb, [System.Runtime.InteropServices.InAttribute()] uint dwLockType);
        
        /// <summary>
        /// Fills the caller's tagSTATSTG, converting its string field to a managed string during
        /// marshalling.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Stat(out WELTETIX.TBone.tagSTATSTG pstatstg, [System.Runtime.InteropServices.InAttribute()] uint grfStatFlag);
        
        /// <summary>
        /// Returns a second IStream through an out interface pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Clone([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] out WELTETIX.TBone.IStream ppstm);
    }
}
