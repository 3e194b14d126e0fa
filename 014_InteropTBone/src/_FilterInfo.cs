/*
 * Mirrors a native record holding an inline name buffer and a graph reference.
 */
namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///_FilterInfo
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=4)]
    public struct _FilterInfo
    {
        
        /// <summary>
        /// The name occupies exactly 128 UTF-16 code units inline, and a managed array of another
        /// length cannot be marshalled into it.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=128)]
        public ushort[] achName;
        
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public WELTETIX.TBone.IFilterGraph pGraph;
    }
}
