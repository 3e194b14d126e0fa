/*
 * Managed view of the PVR control COM object. SetViewRect places one PVR's video in a rectangle
 * given by its string id and an alignment, and Pvrs returns the collection of PVRs. Both are
 * extern runtime stubs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.TaldeVel
{
    [TypeLibType(2)]
    [Guid("73CDBF4F-AA56-4A82-A815-BE083CCBCBBA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class PvrControl3Class : IPvrControl3, PvrControl3
    {
        /// <summary>
        /// The rectangle is passed as four separate ints in the order left, top, right, bottom.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetViewRect([In, MarshalAs(UnmanagedType.BStr)] string pvrId, [In] tagPvr3VideoAlignment align,
            [In] int left, [In] int top, [In] int right, [In] int bottom);

        [DispId(3)]
        public virtual extern IPvrs3 Pvrs { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
