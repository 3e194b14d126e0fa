/*
 * Holds a 64-bit value as two 32-bit halves. The full value is ((ulong)dwHighDateTime << 32) |
 * dwLowDateTime, so high 1 and low 0 give 4294967296.
 */
namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///_FILETIME
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=4)]
    public struct _FILETIME
    {
        
        public uint dwLowDateTime;
        
        public uint dwHighDateTime;
    }
}
