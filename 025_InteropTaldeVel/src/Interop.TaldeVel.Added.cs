// Declarations of Interop.TaldeVel that the fragments and their callers use but no fragment holds.
namespace Interop.TaldeVel
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    /// <summary>
    /// new Pvr3() creates a Pvr3Class through the CoClass attribute. Because the interface also
    /// inherits _IPvrEvents_Event, the same reference exposes the PVR's events.
    /// </summary>
    [ComImport, Guid("730C4C8C-C6A8-459A-A4AD-210CCD5D7711"), CoClass(typeof(Pvr3Class))]
    public interface Pvr3 : IPvr3, _IPvrEvents_Event { }

    /// <summary>
    /// new PvrControl3() creates a PvrControl3Class.
    /// </summary>
    [ComImport, Guid("900CD234-6EBB-41AD-89F8-CD2117F98284"), CoClass(typeof(PvrControl3Class))]
    public interface PvrControl3 : IPvrControl3 { }

    /// <summary>
    /// new TunerConnection3() creates a TunerConnection3Class whose events come through
    /// _ITunerConnectionEvents3_Event.
    /// </summary>
    [ComImport, Guid("C6F313D8-8DEE-4284-832A-B40283C3CC9C"), CoClass(typeof(TunerConnection3Class))]
    public interface TunerConnection3 : ITunerConnection, _ITunerConnectionEvents3_Event { }

    /// <summary>
    /// new ChannelManager() creates a ChannelManagerClass, typed as IChannelManager3.
    /// </summary>
    [ComImport, Guid("86321815-C64D-4E55-83F6-4FE9D62E3143"), CoClass(typeof(ChannelManagerClass))]
    public interface ChannelManager : IChannelManager3 { }

    /// <summary>
    /// Outgoing dispinterface of the PVR. The component calls these members through
    /// IDispatch::Invoke by DispId, so each DispId from 1 to 10 must stay paired with its method,
    /// or callbacks reach the wrong handler.
    /// </summary>
    [ComImport, Guid("938F5A39-8D5C-4E35-9734-C847F43BEABA"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType((short)4096)]
    public interface _IPvrEvents
    {
        [DispId(1)] void OnRun();
        [DispId(2)] void OnPause();
        [DispId(3)] void OnStop();
        [DispId(4)] void OnDestroy();
        /// <summary>
        /// The filter name arrives as a BSTR and the second argument as a raw IUnknown, so a
        /// handler must cast it to a COM interface before using it.
        /// </summary>
        [DispId(5)] void OnFilterAdded([MarshalAs(UnmanagedType.BStr)] string filter, [MarshalAs(UnmanagedType.IUnknown)] object contolearg);
        /// <summary>
        /// The pre- and post-connect callbacks carry two filter names and two pins, as separate
        /// BSTR and IUnknown pairs.
        /// </summary>
        [DispId(6)] void OnPreConnect([MarshalAs(UnmanagedType.BStr)] string strucsFilter, [MarshalAs(UnmanagedType.IUnknown)] object strucsPin, [MarshalAs(UnmanagedType.BStr)] string rendererFilter, [MarshalAs(UnmanagedType.IUnknown)] object rendererPin);
        [DispId(7)] void OnPostConnect([MarshalAs(UnmanagedType.BStr)] string strucsFilter, [MarshalAs(UnmanagedType.IUnknown)] object strucsPin, [MarshalAs(UnmanagedType.BStr)] string rendererFilter, [MarshalAs(UnmanagedType.IUnknown)] object rendererPin);
        [DispId(8)] void OnPreRender([MarshalAs(UnmanagedType.BStr)] string filter, [MarshalAs(UnmanagedType.IUnknown)] object pin);
        [DispId(9)] void OnPostRender([MarshalAs(UnmanagedType.BStr)] string filter, [MarshalAs(UnmanagedType.IUnknown)] object pin);
        /// <summary>
        /// Both lParam arguments are marshaled as VARIANTs (UnmanagedType.Struct), so their .NET
        /// type depends on what the component puts in them for each eventCode.
        /// </summary>
        [DispId(10)] void OnMediaEvent(int eventCode, [MarshalAs(UnmanagedType.Struct)] object lParam1, [MarshalAs(UnmanagedType.Struct)] object lParam2);
    }

    /// <summary>
    /// Handler signatures for the argument-bearing _IPvrEvents callbacks. Their parameter lists
    /// match the dispinterface methods above, minus the marshaling attributes. ComVisible(false)
    /// keeps them out of COM.
    /// </summary>
    [ComVisible(false)] public delegate void _IPvrEvents_OnFilterAddedEventHandler(string filter, object contolearg);
    [ComVisible(false)] public delegate void _IPvrEvents_OnPreConnectEventHandler(string strucsFilter, object strucsPin, string rendererFilter, object rendererPin);
    [ComVisible(false)] public delegate void _IPvrEvents_OnPostConnectEventHandler(string strucsFilter, object strucsPin, string rendererFilter, object rendererPin);
    [ComVisible(false)] public delegate void _IPvrEvents_OnPreRenderEventHandler(string filter, object pin);
    [ComVisible(false)] public delegate void _IPvrEvents_OnPostRenderEventHandler(string filter, object pin);
    [ComVisible(false)] public delegate void _IPvrEvents_OnMediaEventEventHandler(int eventCode, object lParam1, object lParam2);

    /// <summary>
    /// ComEventInterface ties this event interface to _IPvrEvents and its
    /// _IPvrEvents_EventProvider. Adding a handler goes through that provider, which connects to
    /// the COM object's connection point for _IPvrEvents. TypeLibType 16 is the same FHidden flag
    /// that IMediaEventSink_Event sets by name.
    /// </summary>
    [ComEventInterface(typeof(_IPvrEvents), typeof(_IPvrEvents_EventProvider)), ComVisible(false), TypeLibType((short)16)]
    public interface _IPvrEvents_Event
    {
        event _IPvrEvents_OnRunEventHandler OnRun;
        event _IPvrEvents_OnPauseEventHandler OnPause;
        event _IPvrEvents_OnStopEventHandler OnStop;
        event _IPvrEvents_OnDestroyEventHandler OnDestroy;
        event _IPvrEvents_OnFilterAddedEventHandler OnFilterAdded;
        event _IPvrEvents_OnPreConnectEventHandler OnPreConnect;
        event _IPvrEvents_OnPostConnectEventHandler OnPostConnect;
        event _IPvrEvents_OnPreRenderEventHandler OnPreRender;
        event _IPvrEvents_OnPostRenderEventHandler OnPostRender;
        event _IPvrEvents_OnMediaEventEventHandler OnMediaEvent;
    }

    /// <summary>
    /// Event counterpart of _ITunerConnectionEvents3, wired through
    /// _ITunerConnectionEvents3_EventProvider in the same way as _IPvrEvents_Event.
    /// </summary>
    [ComEventInterface(typeof(_ITunerConnectionEvents3), typeof(_ITunerConnectionEvents3_EventProvider)), ComVisible(false), TypeLibType((short)16)]
    public interface _ITunerConnectionEvents3_Event
    {
        event _ITunerConnectionEvents3_OnChannelChangeBegin3EventHandler OnChannelChangeBegin3;
        event _ITunerConnectionEvents3_OnChannelChangeEnd3EventHandler OnChannelChangeEnd3;
        event _ITunerConnectionEvents3_OnChannelScanBegin3EventHandler OnChannelScanBegin3;
        event _ITunerConnectionEvents3_OnChannelScanEnd3EventHandler OnChannelScanEnd3;
        event _ITunerConnectionEvents3_OnChannelFound3EventHandler OnChannelFound3;
        event _ITunerConnectionEvents3_OnScanInfoUpdate3EventHandler OnScanInfoUpdate3;
        event _ITunerConnectionEvents3_OnTuned3EventHandler OnTuned3;
    }

    /// <summary>
    /// TypeLibType 4288 is FDispatchable (4096) plus FNonExtensible (128) plus FDual (64), the same
    /// value used for the other dual interfaces in this file.
    /// </summary>
    [ComImport, Guid("9F45F9CB-6469-4569-8BAC-FCA836B88ABF"), TypeLibType((short)4288)]
    public interface IDeviceSource : ISource
    {
        /// <summary>
        /// Inputs lists the selectable inputs and CurrentInput reports the active one. SetInput
        /// switches the input and returns a bool result.
        /// </summary>
        [DispId(200)] IInputs Inputs { [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(201)] IInput CurrentInput { [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(202)] bool SetInput([In, MarshalAs(UnmanagedType.Interface)] IInput pInput);
    }

    [ComImport, Guid("8B1BA208-5DD3-47A8-B049-D737269CF8A5"), TypeLibType((short)4288)]
    public interface IDeviceDestination : IController
    {
        /// <summary>
        /// Mirror of IDeviceSource for the output side: a collection, the current item, and a
        /// setter that returns bool.
        /// </summary>
        [DispId(200)] IOutputs Outputs { [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(201)] IOutput CurrentOutput { [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(202)] bool SetOutput([In, MarshalAs(UnmanagedType.Interface)] IOutput pOutput);
    }

    [ComImport, Guid("6FDFF503-7785-437C-85A8-FCBC45DE3EE8"), TypeLibType((short)4288)]
    public interface IFileDestination : IController
    {
        /// <summary>
        /// The file name goes in as a BSTR, and the File property reads a file name back.
        /// </summary>
        [DispId(200)] bool SetFile([In, MarshalAs(UnmanagedType.BStr)] string FileName);
        [DispId(201)] string File { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, Guid("DCE9EE41-24C9-4152-99F1-FAF761B168F2"), TypeLibType((short)4288)]
    public interface IExtension
    {
        [DispId(100)] string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// Value comes back as a bare IUnknown, so callers must cast it to whatever interface the
        /// named extension carries.
        /// </summary>
        [DispId(101)] object Value { [return: MarshalAs(UnmanagedType.IUnknown)] get; }
    }

    [ComImport, Guid("1C642DA8-D353-417D-9B36-F877579C44B7"), TypeLibType((short)4288)]
    public interface IExtensions : IEnumerable
    {
        /// <summary>
        /// DispId -4 is DISPID_NEWENUM. The custom marshaler wraps the COM enumerator as a .NET
        /// IEnumerator, so foreach over the collection works. The new keyword hides
        /// IEnumerable.GetEnumerator so that this marshaled version is the one called.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// DispId 0 makes this the default member. The index is marshaled as a VARIANT, so the
        /// index types the component accepts decide what may be passed.
        /// </summary>
        [DispId(0)] IExtension this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(1)] int Count { get; }
    }

    [ComImport, Guid("F2821F27-A8A0-4B70-8988-400F56DF63B6"), TypeLibType((short)4288)]
    public interface IDVBTuner : ITunerInput
    {
        [DispId(300)] ISubStreams SubStreams { [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Signal readings come back as plain ints. Their scale is set by the component.
        /// </summary>
        [DispId(301)] int SignalStrength { get; }
        [DispId(302)] int SignalQuality { get; }
        [DispId(303)] int TransportStreamQuality { get; }
    }

    [ComImport, Guid("A549715D-BC38-4364-A023-1F37E4C5ABBE"), TypeLibType((short)4288)]
    public interface IDVBTTuner : IDVBTuner
    {
        /// <summary>
        /// IDVBTTuner adds only a country-code setter at DispId 500. IFMRadioTuner declares the
        /// same setter at the same DispId on its own branch.
        /// </summary>
        [DispId(500)] bool SetCountryCode([In] int CountryCode);
    }

    [ComImport, Guid("7F9CFC84-E5FB-4CFE-A825-40ABF7651BB6"), TypeLibType((short)4288)]
    public interface IFMRadioTuner : ITunerInput
    {
        [DispId(500)] bool SetCountryCode([In] int CountryCode);
    }

    [ComImport, Guid("45BFA25B-271E-4676-90AD-B3BB024986B6"), TypeLibType((short)4288)]
    public interface IFMRadioBand : IBand
    {
        /// <summary>
        /// The band's middle, lower and upper frequencies come back as ints.
        /// </summary>
        [DispId(200)] int MidFrequency { get; }
        [DispId(201)] int LowerFrequency { get; }
        [DispId(202)] int UpperFrequency { get; }
    }

    [ComImport, Guid("24F2689D-9C32-479D-B96D-C18568102777"), TypeLibType((short)4288)]
    public interface IDescriptors : IEnumerable
    {
        /// <summary>
        /// Same enumerator pattern as IExtensions. The indexer here yields an IDispatch object
        /// rather than a typed interface.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        [DispId(0)] object this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(1)] int Count { get; }
    }

    /// <summary>
    /// OLE connection enumerator declared as IUnknown-based, so its methods must keep this vtable
    /// order.
    /// </summary>
    [ComImport, Guid("B196B287-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumConnections
    {
        /// <summary>
        /// rgcd is a single out struct, so one call can return one connection. A count of 1 matches
        /// it, and pcFetched reports 0 once the list is exhausted.
        /// </summary>
        void RemoteNext([In] uint cConnections, out tagCONNECTDATA rgcd, out uint pcFetched);
        void Skip([In] uint cConnections);
        void Reset();
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumConnections ppEnum);
    }

    [ComImport, Guid("B196B285-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumConnectionPoints
    {
        /// <summary>
        /// Like IEnumConnections.RemoteNext, this receives one connection point per call through a
        /// single out reference.
        /// </summary>
        void RemoteNext([In] uint cConnections, [MarshalAs(UnmanagedType.Interface)] out IConnectionPoint ppCP, out uint pcFetched);
        void Skip([In] uint cConnections);
        void Reset();
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumConnectionPoints ppEnum);
    }

    /// <summary>
    /// _IControllerInput and _IControllerOutput share one shape: a name and the IController the
    /// input or output belongs to.
    /// </summary>
    [ComImport, Guid("619F8421-3C81-4AA9-BE86-2354C1498DD2"), TypeLibType((short)4288)]
    public interface _IControllerInput
    {
        [DispId(1)] string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(2)] IController Controller { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("48EF50D0-EF80-4BF2-9840-7C173D5F61E0"), TypeLibType((short)4288)]
    public interface _IControllerOutput
    {
        [DispId(1)] string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(2)] IController Controller { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Parameter ids grouped by their high bits: 0x1001 is the analogue entry, and 0x2001 to 0x2003
    /// are the DVB entries.
    /// </summary>
    public enum _PARAMS_ID
    {
        PARAM_ID_ANLG_VIDEOSTANDARD = 0x1001,
        PARAM_ID_DVB_LNBLIST = 0x2001,
        PARAM_ID_DVB_SATELLITE_CONTEST = 0x2002,
        PARAM_ID_DVB_ACTIVESATELLITE = 0x2003
    }

    public enum _SatelliteId
    {
        /// <summary>
        /// Only the first satellite id is declared, with the value 0.
        /// </summary>
        satIdFirst = 0
    }
}
