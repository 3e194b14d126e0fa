/*
 * Declares managed views of COM interfaces for a tuner component so that .NET code can call it
 * through runtime-callable wrappers. None of the members has a managed body: each is marked
 * InternalCall with the Runtime code type, so the CLR forwards the call to the COM object. The
 * interfaces refer to one another: a tuner exposes bands, channel lists, sub-streams and audio
 * sources, a controller exposes parameters, extensions and property pages, and the
 * connection-point pair lets a caller find an event source and attach a sink. Because the
 * interfaces are ComImport, member order fixes the vtable slot order and each Guid fixes the
 * identity used in QueryInterface, so neither may be changed or reordered.
 */
namespace Interop.TaldeVel
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A collection of ICompressor objects that can be walked with foreach, indexed and counted.
    /// Dispatch id 0 makes the indexer the default member for late-bound callers.
    /// </summary>
    [ComImport, Guid("D10F093E-3D0E-4292-9E59-72B13CFA9846"), TypeLibType((short) 0x10c0)]
    public interface ICompressors : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard automation id for a new enumerator. The custom marshaler wraps
        /// the returned COM enumerator so that it behaves as a .NET IEnumerator. The new modifier
        /// hides IEnumerable.GetEnumerator so that the call is routed to this COM method.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// The index is marshaled as a VARIANT, so the managed object can carry a number or another
        /// automation-compatible value. Which kinds of key the server accepts is decided by the COM
        /// object. Because PreserveSig is not set, a failing HRESULT from the lookup is raised as
        /// an exception rather than returned.
        /// </summary>
        [DispId(0)]
        ICompressor this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Each read of Count is a call into the COM object, and nothing is cached on the managed
        /// side.
        /// </summary>
        [DispId(1)]
        int Count { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
    }

    /// <summary>
    /// Declared as IUnknown-only, so calls go through the vtable alone, with no IDispatch late
    /// binding. The five methods must stay in this order because it matches the slot order of the
    /// COM interface.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("B196B286-BAB4-101A-B69C-00AA00341D07"), ComImport]
    public interface IConnectionPoint
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetConnectionInterface(out Guid pIID);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetConnectionPointContainer([MarshalAs(UnmanagedType.Interface)] out IConnectionPointContainer ppCPC);
        /// <summary>
        /// Advise attaches a sink object and hands back a cookie. Unadvise takes only that cookie,
        /// so the caller must keep it for as long as the sink stays attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Advise([In, MarshalAs(UnmanagedType.IUnknown)] object pUnkSink, out uint pdwCookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Unadvise([In] uint dwCookie);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void EnumConnections([MarshalAs(UnmanagedType.Interface)] out IEnumConnections ppEnum);
    }

    /// <summary>
    /// Looks up a connection point by the Guid of an outgoing interface. The ref on riid matches a
    /// pointer parameter in the COM signature, and the Guid is input only. The connection point
    /// comes back through the out parameter, and EnumConnectionPoints lists all of them.
    /// </summary>
    [Guid("B196B284-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IConnectionPointContainer
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void EnumConnectionPoints([MarshalAs(UnmanagedType.Interface)] out IEnumConnectionPoints ppEnum);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void FindConnectionPoint([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IConnectionPoint ppCP);
    }

    /// <summary>
    /// No InterfaceType is given, so the default dual layout applies: the members are reachable
    /// through the vtable and, by their DispIds, through IDispatch. Every property here has only a
    /// getter, so nothing on this interface changes state.
    /// </summary>
    [Guid("001981FD-B190-43AF-B46C-DF2A41924F94"), ComImport, TypeLibType((short) 0x10c0)]
    public interface IController
    {
        [DispId(100)]
        IParameters Parameters { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(100)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x65)]
        bool IsAvailable { [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0x66)]
        string Name { [DispId(0x66), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x67)]
        IExtensions Extensions { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x67)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x68)]
        IPropertyPages PropertyPages { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x68)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// A read-only description of one band. Name and Id sit at dispatch ids 100–101, and the tuning
    /// values sit at 200–208. The members declared here define this interface's own vtable slots in
    /// the order written.
    /// </summary>
    [TypeLibType((short) 0x10c0), Guid("9DE491DE-C235-469D-B774-2562D15D5574"), ComImport]
    public interface IDVBBand : IBand
    {
        [DispId(100)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(100)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x65)]
        int Id { [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        /// <summary>
        /// The frequency, FEC, modulation and symbol-rate values are plain integers. Their units
        /// and code meanings are set by the COM server, not by this declaration.
        /// </summary>
        [DispId(200)]
        int MidFrequency { [DispId(200), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xc9)]
        int LowerFrequency { [DispId(0xc9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xca)]
        int UpperFrequency { [DispId(0xca), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xcb)]
        int InnerFEC { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcb)] get; }

        [DispId(0xcc)]
        int InnerFECRate { [DispId(0xcc), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xcd)]
        int Modulation { [DispId(0xcd), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xce)]
        int OuterFEC { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xce)] get; }

        [DispId(0xcf)]
        int OuterFECRate { [DispId(0xcf), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xd0)]
        int SymbolRate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xd0)] get; }
    }

    /// <summary>
    /// Unlike the band, a channel is mostly writable. Name and the tuning fields have setters,
    /// while Id, Scrambled and SubStreams are read-only. Each setter is a separate COM call that
    /// carries one value.
    /// </summary>
    [Guid("A6320725-8650-4A84-BD6F-4CC0E267FBB3"), ComImport, TypeLibType((short) 0x10c0)]
    public interface IDVBCChannel : IDVBChannel
    {
        [DispId(100)]
        string Name { [DispId(100), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(100), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x65)]
        int Id { [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        [DispId(0xc9)]
        int OriginalNetworkId { [DispId(0xc9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xc9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xca)]
        int NetworkId { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xca)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xca)] [param: In] set; }

        [DispId(0xcb)]
        int TransportStreamId { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcb)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcb)] [param: In] set; }

        [DispId(0xcc)]
        int ServiceId { [DispId(0xcc), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xcc), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xcd)]
        int CarrierFrequency { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcd)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcd)] [param: In] set; }

        [DispId(0xce)]
        int InnerFEC { [DispId(0xce), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xce)] [param: In] set; }

        [DispId(0xcf)]
        int InnerFECRate { [DispId(0xcf), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xcf), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xd0)]
        int Modulation { [DispId(0xd0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xd0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xd1)]
        int OuterFEC { [DispId(0xd1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xd1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(210)]
        int OuterFECRate { [DispId(210), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(210)] [param: In] set; }

        [DispId(0xd3)]
        int SymbolRate { [DispId(0xd3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(0xd3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        [DispId(0xd4)]
        int PcrPid { [DispId(0xd4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xd4)] [param: In] set; }

        /// <summary>
        /// Scrambled has no setter, so it only reflects what the COM object reports.
        /// </summary>
        [DispId(0xd5)]
        bool Scrambled { [DispId(0xd5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        /// <summary>
        /// SubStreams returns the channel's sub-stream collection from the COM object on each read.
        /// </summary>
        [DispId(0xd6)]
        ISubStreams SubStreams { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xd6)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// A tuner interface that adds scanning, channel selection, signal readings, country code and
    /// antenna control. The members marked new hide same-named members inherited from IDVBTTuner,
    /// so calls bind to this interface's own slots. Inserting or moving a member shifts every later
    /// vtable slot.
    /// </summary>
    [Guid("3392C979-F8BF-4A45-9101-04B828FE81B8"), TypeLibType((short) 0x10c0), ComImport]
    public interface IDVBCTuner : IDVBTTuner
    {
        [DispId(100)]
        new string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(100)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x65)]
        new IAudioSources AudioSources { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x65)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x67)]
        IAudioSource CurrentAudioSource { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x67)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// The bool is the COM return value, carried separately from the HRESULT. A false result
        /// and an exception are therefore two different outcomes that a caller must handle, and the
        /// same holds for every bool-returning method below.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x66)]
        bool SetAudioSource([In, MarshalAs(UnmanagedType.Interface)] IAudioSource pAudioSource);
        /// <summary>
        /// StartBand and pEndBand are marshaled as VARIANTs, so any automation-compatible value can
        /// be passed. Strategy goes by value as the enum's underlying integer. StopScan and
        /// GetScanStatus occupy the next two dispatch ids.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(200)]
        bool StartScan([In, MarshalAs(UnmanagedType.Struct)] object StartBand, [In, MarshalAs(UnmanagedType.Struct)] object pEndBand, [In] tagTuningStrategy Strategy);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xc9)]
        bool StopScan();
        /// <summary>
        /// pScanInfo is in/out: the caller's reference is sent in, and the callee may replace it.
        /// The variable must therefore be read again after the call rather than relying on the
        /// object passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xca)]
        bool GetScanStatus([In, Out, MarshalAs(UnmanagedType.Interface)] ref IScanInfo pScanInfo);
        /// <summary>
        /// SetChannel takes the general IChannel interface. The channel now in use is read back
        /// separately through CurrentChannel.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcb)]
        bool SetChannel([In, MarshalAs(UnmanagedType.Interface)] IChannel pChannel);
        [DispId(0xcc)]
        IBands Bands { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcc)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0xcd)]
        IChannelList Channels { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcd)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0xce)]
        IChannel CurrentChannel { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xce)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(300)]
        ISubStreams SubStreams { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(300)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// SignalStrength, SignalQuality and TransportStreamQuality sit at consecutive ids
        /// 0x12d–0x12f. Each read is a fresh COM call, and the scale of each value is set by the
        /// server.
        /// </summary>
        [DispId(0x12d)]
        int SignalStrength { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x12d)] get; }

        [DispId(0x12e)]
        int SignalQuality { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x12e)] get; }

        [DispId(0x12f)]
        int TransportStreamQuality { [DispId(0x12f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }

        /// <summary>
        /// SetCountryCode sends the code by value. GetCountryCode writes the current code into the
        /// ref int, and because that parameter is In, Out, its starting value is also sent to the
        /// callee.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(400)]
        bool SetCountryCode([In] int CountryCode);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x191)]
        bool GetCountryCode([In, Out] ref int pCountryCode);
        /// <summary>
        /// SetSelfPoweredAntenna switches antenna power with a single bool. AntennaStatus is a
        /// separate read-only property that returns a tagDvbtAntennaStatus value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x192)]
        bool SetSelfPoweredAntenna([In] bool On);
        [DispId(0x193)]
        tagDvbtAntennaStatus AntennaStatus { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x193)] get; }
    }
}
