/*
 * Declares a read-only COM view of a satellite band: its name and id, a frequency range with
 * midpoint, coding, modulation and symbol-rate values, and satellite and polarisation numbers. No
 * member has a setter, so managed code can only query a band it gets from the native side. As in
 * the other interfaces here, members are declared in this interface itself because its vtable
 * comes from this declaration's order.
 */
namespace Interop.TaldeVel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType((short) 0x10c0), ComImport, Guid("60F766DF-672A-418E-A346-F4C87908CCF7")]
    public interface IDVBSBand : IDVBBand
    {
        [DispId(100)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(100)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x65)]
        int Id { [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(200)]
        int MidFrequency { [DispId(200), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xc9)]
        int LowerFrequency { [DispId(0xc9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xca)]
        int UpperFrequency { [DispId(0xca), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        /// <summary>
        /// The same names carry different DispIds here than on the channel interfaces (InnerFEC is
        /// 0xcb here and 0xce on IDVBChannel), so a late-bound caller must take the id from the
        /// interface it actually holds.
        /// </summary>
        [DispId(0xcb)]
        int InnerFEC { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcb)] get; }

        [DispId(0xcc)]
        int InnerFECRate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcc)] get; }

        [DispId(0xcd)]
        int Modulation { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcd)] get; }

        [DispId(0xce)]
        int OuterFEC { [DispId(0xce), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xcf)]
        int OuterFECRate { [DispId(0xcf), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xd0)]
        int SymbolRate { [DispId(0xd0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(300)]
        int Satellite { [DispId(300), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0x12d)]
        int Polarisation { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x12d)] get; }
    }
}
