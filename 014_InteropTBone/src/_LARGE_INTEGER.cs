/*
 * Wraps one signed 64-bit value. IStream.RemoteSeek takes it as a move distance, so negative
 * values are allowed.
 */
namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///_LARGE_INTEGER
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=8)]
    public struct _LARGE_INTEGER
    {
        
        public long QuadPart;
    }
}
