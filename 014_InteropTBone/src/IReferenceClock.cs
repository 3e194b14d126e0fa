/*
 * Declares a managed view of a native COM clock interface. GetTime reads a 64-bit time value, and
 * AdviseTime and AdvisePeriodic each take a handle and write out a cookie. Unadvise takes a cookie
 * of that same type back. As with other ComImport interfaces, the member order must match the
 * native layout.
 */
namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///IReferenceClock
    [System.Runtime.InteropServices.GuidAttribute("56A86897-0AD4-11CE-B03A-0020AF0BA770")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IReferenceClock
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetTime(out long pTime);
        
        /// <summary>
        /// The handle and the cookie are IntPtr, so they stay pointer-sized in both 32-bit and
        /// 64-bit processes. The ComAliasName attribute only records the native type name and does
        /// not change marshaling.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AdviseTime([System.Runtime.InteropServices.InAttribute()] long baseTime, [System.Runtime.InteropServices.InAttribute()] long streamTime, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.ComAliasNameAttribute("WELTETIX.TBone.ULONG_PTR")] System.IntPtr hEvent, [System.Runtime.InteropServices.ComAliasNameAttribute("WELTETIX.TBone.ULONG_PTR")] out System.IntPtr pdwAdviseCookie);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AdvisePeriodic([System.Runtime.InteropServices.InAttribute()] long startTime, [System.Runtime.InteropServices.InAttribute()] long periodTime, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.ComAliasNameAttribute("WELTETIX.TBone.ULONG_PTR")] System.IntPtr hSemaphore, [System.Runtime.InteropServices.ComAliasNameAttribute("WELTETIX.TBone.ULONG_PTR")] out System.IntPtr pdwAdviseCookie);
        
        /// <summary>
        /// Takes the cookie by value as the same IntPtr type that AdviseTime and AdvisePeriodic
        /// write out.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Unadvise([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.ComAliasNameAttribute("WELTETIX.TBone.ULONG_PTR")] System.IntPtr dwAdviseCookie);
    }
}
