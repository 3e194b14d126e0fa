/*
 * Wraps one unsigned 64-bit value. IStream uses it for positions, sizes, byte counts and lock
 * ranges, none of which can be negative.
 */
namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///_ULARGE_INTEGER
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=8)]
    public struct _ULARGE_INTEGER
    {
        
        public ulong QuadPart;
    }
}
