/*
 * Declares a creatable COM class that offers Take and the numbered long, double and string
 * parameter accessors, with no events. Each extern call goes straight to the COM object. The
 * signatures match the same members of OsdClientClass and VRManagerClass, so code that holds an
 * ISnapshot or an IGetSetParam can use any of the three classes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace CODEC.VRBox
{
    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), Guid("23EC965D-23E7-4D9C-8345-29B551AD1F5E")]
    public class SnapshotClientClass : ISnapshot, SnapshotClient, IGetSetParam
    {
        /// <summary>
        /// The bitmap handle and At both cross as 64-bit integers.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Take([In] int id, [In] long hbitmap, [In] long At);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_lParam([In] int command, [In] int lvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void get_lParam([In] int command, out int lvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_dfParam([In] int command, [In] double dfvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void get_dfParam([In] int command, out double dfvalue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_strParam([In] int command, [In, MarshalAs(UnmanagedType.LPWStr)] string str);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void get_strParam([In] int command, [MarshalAs(UnmanagedType.LPWStr), Out] StringBuilder str, [Out, In] ref uint pSize);
    }
}
