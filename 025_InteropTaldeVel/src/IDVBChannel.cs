/*
 * Declares the COM interface through which managed code reads and writes a channel's name, network
 * identifiers and transmission parameters, and reaches its sub-streams. None of the accessors has
 * a managed body: the runtime sends each call to the native object, through the vtable slot set by
 * declaration order or, for late binding, through the DispId. Each writable property pairs a
 * getter and a setter under one DispId, while Id, Scrambled and SubStreams are read-only.
 */
namespace Interop.TaldeVel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid is the identifier the runtime asks the native object for when casting to this
    /// interface, so changing it makes that cast fail.
    /// </summary>
    [Guid("B838D42A-5F09-4A92-B8EB-29265A5802D4")]
    [TypeLibType((short) 0x10c0)]
    [ComImport]
    public interface IDVBChannel : IChannel
    {
        /// <summary>
        /// Name is marshaled as a BSTR both ways, and the setter's In marks the value as passed
        /// only to the native side.
        /// </summary>
        [DispId(100)]
        string Name { [DispId(100), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(100)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x65)]
        int Id { [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        /// <summary>
        /// DispIds jump from 0x65 (101) to 0xc9 (201), starting a second numbered group that
        /// late-bound callers must address by these exact values.
        /// </summary>
        [DispId(0xc9)]
        int OriginalNetworkId { [DispId(0xc9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xc9)] [param: In] set; }

        [DispId(0xca)]
        int NetworkId { [DispId(0xca), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xca)] [param: In] set; }

        [DispId(0xcb)]
        int TransportStreamId { [DispId(0xcb), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcb)] [param: In] set; }

        [DispId(0xcc)]
        int ServiceId { [DispId(0xcc), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcc)] [param: In] set; }

        [DispId(0xcd)]
        int CarrierFrequency { [DispId(0xcd), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xcd), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xce)]
        int InnerFEC { [DispId(0xce), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xce), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xcf)]
        int InnerFECRate { [DispId(0xcf), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xcf), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xd0)]
        int Modulation { [DispId(0xd0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xd0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xd1)]
        int OuterFEC { [DispId(0xd1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xd1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        /// <summary>
        /// 210 is written in decimal but equals 0xd2, so it fills the gap between 0xd1 and 0xd3.
        /// </summary>
        [DispId(210)]
        int OuterFECRate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(210)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(210)] [param: In] set; }

        [DispId(0xd3)]
        int SymbolRate { [DispId(0xd3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xd3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xd4)]
        int PcrPid { [DispId(0xd4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xd4)] [param: In] set; }

        [DispId(0xd5)]
        bool Scrambled { [DispId(0xd5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        /// <summary>
        /// The runtime wraps the returned COM interface pointer, and no setter is declared, so the
        /// sub-streams can be read but not replaced here.
        /// </summary>
        [DispId(0xd6)]
        ISubStreams SubStreams { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xd6)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
