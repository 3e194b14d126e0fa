/*
 * Declares COM interfaces through which managed code calls native DirectShow filters: one gets and
 * sets parameters by integer id, one grabs a thumbnail, and one exposes stream selection and
 * renders a file into a caller-supplied filter graph. The order of methods in each interface fixes
 * its vtable slots, so reordering them breaks calls.
 */
using System;
using System.Runtime.InteropServices;


namespace WELTETIX.Misc.DirectShow.TBone {
    #region ComImport, InterfaceType
    [ComImport, Guid("2FA67CDC-B9C4-489D-A848-9D9FC971B2C9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(TypeLibTypeFlags.FNonExtensible)]
    public interface IParameters {
        /// <summary>
        /// Both methods marshal the value as a VARIANT, so the managed type of the returned object
        /// depends on the id.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetParameter([In] int Id);
        void SetParameter([In] int Id, [In, MarshalAs(UnmanagedType.Struct)] object pValue);
    }

    [System.Runtime.InteropServices.Guid("9519A08C-912C-4E6D-9B94-9419D45C057F")][ComImport]
    [System.Runtime.InteropServices.TypeLibType((System.Int16)4288)]
    public interface ISnapshot
    {
        [System.Runtime.InteropServices.DispId(1)]
        System.IntPtr GetThumbnail([System.Runtime.InteropServices.In] uint uWidth, [System.Runtime.InteropServices.In] uint uHeight);
    }

    [System.Runtime.InteropServices.Guid("DA11C998-8C20-4EF7-891E-E305DCAE1D5D")][ComImport]
    [System.Runtime.InteropServices.TypeLibType((System.Int16)4288)]
    public interface IMediaPlayer
    {
        [System.Runtime.InteropServices.DispId(1)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IAMStreamSelect GetStreamSelection();
        /// <summary>
        /// The caller supplies the graph builder, and the file name crosses as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        void RenderFileInGraph([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] IGraphBuilder pGraphBuilder, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName);
    }
    #endregion

    /// <summary>
    /// Has no access modifier, so it is internal to this assembly.
    /// </summary>
    enum VRVersion {VMR7, VMR9};
}
