/*
 * Declares the COM interface for controlling a satellite tuner: choosing an audio source,
 * starting, stopping and polling a scan between two bands, tuning to a channel, reading bands,
 * channels, sub-streams and signal measurements, and setting the satellite. Each bool-returning
 * method hands back the native result as its return value, and a failing HRESULT surfaces as a
 * managed exception instead of a false return.
 */
namespace Interop.TaldeVel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType((short) 0x10c0), Guid("4860F11E-CA20-479A-B899-1F90D33B6F80"), ComImport]
    public interface IDVBSTuner : IDVBTuner
    {
        [DispId(100)]
        string Name { [DispId(100), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// Declaration order, not DispId order, fixes the vtable: CurrentAudioSource (0x67) sits
        /// before SetAudioSource (0x66), and swapping them would make each call the other's native
        /// slot.
        /// </summary>
        [DispId(0x65)]
        IAudioSources AudioSources { [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x67)]
        IAudioSource CurrentAudioSource { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x67)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x66)]
        bool SetAudioSource([MarshalAs(UnmanagedType.Interface), In] IAudioSource pAudioSource);
        /// <summary>
        /// Both band arguments are marshaled as VARIANTs, so any object the native scan accepts can
        /// be passed, and the strategy enum travels as its integer value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(200)]
        bool StartScan([MarshalAs(UnmanagedType.Struct), In] object StartBand, [In, MarshalAs(UnmanagedType.Struct)] object pEndBand, [In] tagTuningStrategy Strategy);
        [DispId(0xc9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool StopScan();
        /// <summary>
        /// The scan info is passed by reference in both directions, so the native side may read the
        /// object supplied and put a different one back into the caller's variable.
        /// </summary>
        [DispId(0xca), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool GetScanStatus([In, Out, MarshalAs(UnmanagedType.Interface)] ref IScanInfo pScanInfo);
        [DispId(0xcb), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool SetChannel([In, MarshalAs(UnmanagedType.Interface)] IChannel pChannel);
        [DispId(0xcc)]
        IBands Bands { [DispId(0xcc), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0xcd)]
        IChannelList Channels { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcd)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0xce)]
        IChannel CurrentChannel { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xce)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(300)]
        ISubStreams SubStreams { [DispId(300), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x12d)]
        int SignalStrength { [DispId(0x12d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0x12e)]
        int SignalQuality { [DispId(0x12e), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0x12f)]
        int TransportStreamQuality { [DispId(0x12f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        /// <summary>
        /// The satellite is set and read through two methods instead of one property, in a fourth
        /// DispId group of 400 and 0x191 (401).
        /// </summary>
        [DispId(400), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetSatellite([In] int Satellite);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x191)]
        int GetSatellite();
    }
}
