/*
 * Mirrors a native record that pairs a filter reference, a direction and a fixed-size name.
 */
namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///_PinInfo
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=4)]
    public struct _PinInfo
    {
        
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public WELTETIX.TBone.IBaseFilter pFilter;
        
        public WELTETIX.TBone._PinDirection dir;
        
        /// <summary>
        /// Inline buffer of exactly 128 UTF-16 code units. Elements convert to text by casting each
        /// to char.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=128)]
        public ushort[] achName;
    }
}
