/*
 * Receives stream details from IStream.Stat. Its fields follow the native layout in order, with
 * 8-byte packing aligning the 64-bit cbSize.
 */
namespace WELTETIX.TBone
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///tagSTATSTG
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=8)]
    public struct tagSTATSTG
    {
        
        /// <summary>
        /// Marshalled from a native UTF-16 pointer into a managed string when Stat returns.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        public string pwcsName;
        
        public uint type;
        
        /// <summary>
        /// Stream length in bytes, as an unsigned 64-bit value.
        /// </summary>
        public WELTETIX.TBone._ULARGE_INTEGER cbSize;
        
        public WELTETIX.TBone._FILETIME mtime;
        
        public WELTETIX.TBone._FILETIME ctime;
        
        public WELTETIX.TBone._FILETIME atime;
        
        public uint grfMode;
        
        public uint grfLocksSupported;
        
        public System.Guid clsid;
        
        public uint grfStateBits;
        
        public uint reserved;
    }
}
