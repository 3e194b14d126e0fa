/*
 * Mirrors a native media-type record field for field. Sequential layout with 8-byte packing means
 * the field order and types must stay exactly as written to line up with native memory.
 */
namespace WELTETIX.TBone
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///_AMMediaType
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=8)]
    [System.Runtime.InteropServices.ComConversionLossAttribute()]
    public struct _AMMediaType
    {
        
        public System.Guid majortype;
        
        public System.Guid subtype;
        
        public System.Int32 bFixedSizeSamples;
        
        public System.Int32 bTemporalCompression;
        
        public System.UInt32 lSampleSize;
        
        public System.Guid formattype;
        
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)]
        public object pUnk;
        
        public System.UInt32 cbFormat;
        
        /// <summary>
        /// Only the address of the cbFormat-byte format block is carried. Its contents are not
        /// marshalled and must be read through the pointer, for example with Marshal.Copy.
        /// </summary>
        [System.Runtime.InteropServices.ComConversionLossAttribute()]
        public System.IntPtr pbFormat;
    }
}
