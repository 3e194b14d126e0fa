/*
 * Declares a COM interface with a single thumbnail call. Without an InterfaceType attribute it is
 * treated as dual, so the method is reachable through its vtable slot and through dispatch ID 1.
 */
namespace WELTETIX.TBone
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    /// ISnapshot
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4288)))]
    [System.Runtime.InteropServices.GuidAttribute("9519A08C-912C-4E6D-9B94-9419D45C057F")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ISnapshot
    {
        
        /// <summary>
        /// uWidth and uHeight are passed by value as unsigned 32-bit sizes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        System.Int32 GetThumbnail([System.Runtime.InteropServices.InAttribute()] uint uWidth, [System.Runtime.InteropServices.InAttribute()] uint uHeight);
    }
}
