/*
 * Declares the managed side of a set of COM interfaces and the enums whose values pass through
 * them, so .NET code can call native components through runtime wrappers. Each interface is
 * [ComImport], and its members are marked InternalCall/Runtime, so the runtime forwards every call
 * to the native object and no managed body runs. The enums supply named integer constants, and
 * many of them give several alias names to a single value. On the buffer side, a destination is
 * handed to a source and advised sources are tracked by cookie. _IControllerBase fills enumerable
 * input and output collections through ref parameters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.TaldeVel
{
    /// <summary>
    /// These four parameterless void delegates are hidden from COM type export by
    /// ComVisible(false). A handler receives no data, only the call itself.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IPvrEvents_OnDestroyEventHandler();

    [ComVisible(false)]
    public delegate void _IPvrEvents_OnPauseEventHandler();

    [ComVisible(false)]
    public delegate void _IPvrEvents_OnRunEventHandler();

    [ComVisible(false)]
    public delegate void _IPvrEvents_OnStopEventHandler();

    /// <summary>
    /// Alias members share values with the amptype names. A switch can therefore use only one name
    /// per value, because a second case label for the same value is a compile error. ToString on a
    /// shared value may return any of the names that carry it.
    /// </summary>
    public enum _AmplifierType
    {
        amptypeNoAmplifier = 0,
        amptypeExternalAmplifier = 1,
        amptypeInternalAmplifier = 2,
        /// <summary>
        /// 3 equals AntPower | Amplifier (1 | 2), so combining those two aliases yields
        /// amptypeBothAmplifiers. The enum has no [Flags], but 3 is defined, so ToString still
        /// prints a single member name.
        /// </summary>
        amptypeBothAmplifiers = 3,
        /// <summary>
        /// 4 shares no bit with 1 or 2, so combining it with another value gives an unnamed number.
        /// For example, 4 | 1 is 5, and ToString prints "5".
        /// </summary>
        amptypeInternalAuto = 4,
        // Names callers use (as flags).
        Amplifier = amptypeInternalAmplifier, AmplifierIsAutoMatic = amptypeInternalAuto, AntPower = amptypeExternalAmplifier
    }

    /// <summary>
    /// Values run from 0 to 11, plus -1 and 255, all of which fit the default int base. Casting an
    /// unlisted number such as 12 yields an unnamed enum value rather than an error.
    /// </summary>
    public enum _AntennaType
    {
        anttypeUnknown = 0,
        anttypeRoof = 1,
        anttypeRoomActive = 2,
        anttypeRoomPassive = 3,
        anttypeCable = 4,
        anttypeFMRadio = 5,
        anttypeSatellite = 6,
        anttypeAerialSystem = 7,
        /// <summary>
        /// anttypeInvalid is -1, which sits below every other member, so a check of the form value
        /// &gt;= anttypeUnknown excludes it.
        /// </summary>
        anttypeInvalid = -1,
        anttypeCableVolks = 8,
        anttypeDiseqcCable = 9,
        anttypeSwitchDiseqc12DiseqcCable = 10,
        anttypeSatelliteCascade = 11,
        anttypeAll = 255,
        // Names callers use.
        AntennaType_None = anttypeUnknown, eAntennaTypeNone = anttypeUnknown, _AntennaDefaultType = anttypeUnknown,
        Terrestrial = anttypeRoof, Air = anttypeRoof, _RoofAntenna = anttypeRoof,
        /// <summary>
        /// _RoomSmallAntenna is 3 (room passive), while UHFVHF and _RoomAntenna are both 2.
        /// </summary>
        UHFVHF = anttypeRoomActive, _RoomAntenna = anttypeRoomActive, _RoomSmallAntenna = anttypeRoomPassive,
        Cable = anttypeCable, AntennaType_Cable = anttypeCable, _CableConnection = anttypeCable,
        Satellite = anttypeSatellite, Satelite = anttypeSatellite, _SatelliteAntenna = anttypeSatellite, eAntennaTypeSatellite = anttypeSatellite,
        /// <summary>
        /// Every name here is 6. Cascade satellite (11) and the DiSEqC cable entries (9 and 10)
        /// remain separate values.
        /// </summary>
        ANTENNA_TYPE_SAT = anttypeSatellite, ANT_TYPE_SATELLITE = anttypeSatellite, ANT_DISEQC_LNB = anttypeSatellite, BDA_DVBS = anttypeSatellite,
        _OtherAntenna = anttypeAerialSystem, invalid = anttypeInvalid, CableVolks = anttypeCableVolks,
        AntennaType_DiseqcCable = anttypeDiseqcCable, AntennaType_Switch_Diseqc_1_2_DiseqcCable = anttypeSwitchDiseqc12DiseqcCable,
        AntennaType_Satellite_Cascade = anttypeSatelliteCascade, AntennaType_AntennaAll = anttypeAll
    }

    /// <summary>
    /// The ids fall into hex groups: 4096 is 0x1000, 4112 is 0x1010 and 4352 is 0x1100. The numeric
    /// gaps lie between these groups.
    /// </summary>
    public enum _ChannelListProperty
    {
        propChannelListId = 4096,
        propChannelListTunerType = 4097,
        propChannelListName = 4098,
        propChannelListMaxChannelId = 4099,
        propChannelListCountryCode = 4112,
        propChannelListSatellite = 4113,
        propChannelListLnbListId = 4352,
        propChannelListLnbId = 4353,
        propChannelListLnb = 4354
    }

    /// <summary>
    /// Channel ids are written in decimal but grouped by hex. For example, 8208 is 0x2010, 8240 is
    /// 0x2030, 8451 is 0x2103, 8704 is 0x2200 and 9728 is 0x2600. A new id placed in a gap must not
    /// repeat an existing value, because a duplicate silently becomes an alias instead of a new
    /// property.
    /// </summary>
    public enum _ChannelProperty
    {
        propChannelId = 8192,
        propChannelChannelListId = 8193,
        propChannelTunerType = 8194,
        propChannelName = 8195,
        propChannelMediaStreams = 8196,
        propChannelFrequency = 8197,
        propChannelTeletextCache = 8198,
        propChannelValid = 8199,
        propChannelServiceId = 8208,
        propChannelNetworkId = 8209,
        propChannelOriginalNetworkId = 8210,
        propChannelTransportStreamId = 8211,
        propChannelServiceType = 8212,
        propChannelPmtPid = 8213,
        propChannelPcrPid = 8214,
        propChannelScrambled = 8224,
        propChannelInnerFecMethod = 8240,
        propChannelInnerFecRate = 8241,
        propChannelOuterFecMethod = 8242,
        propChannelOuterFecRate = 8243,
        propChannelModulation = 8244,
        propChannelSymbolRate = 8245,
        propChannelSpectralInversion = 8246,
        propChannelBandwidth = 8256,
        propChannelLpInnerFecMethod = 8257,
        propChannelLpInnerFecRate = 8258,
        propChannelGuardInterval = 8259,
        propChannelHAlpha = 8260,
        propChannelPolarisation = 8261,
        propChannelLnbListId = 8262,
        propChannelLnbId = 8263,
        propChannelLnb = 8264,
        propChannelSatellite = 8451,
        propChannelLnbDiSEqCVersion = 8452,
        propChannelLnbDiSEqCCmd = 8453,
        propChannelLnbDiSEqCRepeat = 8454,
        propChannelLnbHighFrequency = 8455,
        propChannelLnbLowFrequency = 8456,
        propChannelLnbSwitchFrequency = 8457,
        propChannelLnbDiSEqCPosOpt = 8464,
        propChannelLnbOrbitalPosition = 8465,
        propChannelLnbEastWest = 8466,
        propChannelLnbChannelListId = 8467,
        propChannelVideoStandard = 8704,
        propChannelCountryNetworkId = 8705,
        propChannelCountryCode = 8706,
        propChannelCountryName = 8707,
        propChannelSignalQuality = 8960,
        propChannelSignalStrength = 8961,
        propChannelTransportStreamQuality = 8962,
        propChannelMinFrequency = 9216,
        propChannelMaxFrequency = 9217,
        propChannelMidFrequency = 9218,
        propChannelMajorChannelNo = 9472,
        propChannelMinorChannelNo = 9473,
        propChannelSourceId = 9474,
        propChannelTuneFrequencyOnly = 9728,
        /// <summary>
        /// 8200 is 0x2008, which lies numerically between propChannelValid (8199) and
        /// propChannelServiceId (8208) even though it is declared last. Declaration order does not
        /// affect the values.
        /// </summary>
        propChannelDbKey = 8200,
        // Names callers use.
        CHN_ID = propChannelId, CHN_DBKEY = propChannelDbKey, CHN_NAME = propChannelName, CHN_TUNER_TYPE = propChannelTunerType,
        TUNING_FREQ = propChannelFrequency, TUNING_INFO_TELETEXT_CACHE = propChannelTeletextCache, STREAM_COLLECTION = propChannelMediaStreams,
        SERVICE_ID = propChannelServiceId, ORIG_ID = propChannelOriginalNetworkId, TS_ID = propChannelTransportStreamId, SERVICE_TYPE = propChannelServiceType,
        PMT_ID = propChannelPmtPid, PCR_ID = propChannelPcrPid, SCRAMBLED = propChannelScrambled, FEC_METHOD = propChannelOuterFecMethod, FEC_RATE = propChannelOuterFecRate,
        MODULATION = propChannelModulation, SYMBOL_RATE = propChannelSymbolRate, BANDWIDTH = propChannelBandwidth, DVB_POLARISATION = propChannelPolarisation,
        DVB_LNB = propChannelLnb, DVB_SAT_ID = propChannelSatellite, DVB_DISEQC_ID = propChannelLnbDiSEqCPosOpt, LNB_HI_FREQ = propChannelLnbHighFrequency,
        LNB_LO_FREQ = propChannelLnbLowFrequency, LNB_SWITCH = propChannelLnbSwitchFrequency, VIDEO_STANDARD = propChannelVideoStandard, COUNTRYCODE = propChannelCountryCode,
        SIGNAL_QUALITY = propChannelSignalQuality, SIGNAL_STRENGTH = propChannelSignalStrength, ATSC_CHANNEL_NUMBER = propChannelMajorChannelNo,
        ATSC_PROGRAM_NUMBER = propChannelMinorChannelNo, SOURCE_ID = propChannelSourceId
    }

    public enum _ConnectorProperty
    {
        propConnectorDeviceClass = 1,
        propConnectorDeviceBoard = 2,
        propConnectorDeviceConnector = 3,
        propConnectorConnectorType = 4,
        propConnectorAntennaType = 5,
        propConnectorCanAmplify = 6,
        propConnectorAmplified = 7,
        propConnectorAmplifierType = 8
    }

    public enum _ConnectorType
    {
        cnctUnknown = 0,
        cnctCoaxMale = 1,
        cnctCoaxFemale = 2,
        cnctFSeries = 3
    }

    /// <summary>
    /// The size codes 2000 to 2003 do not overlap the default style value 0.
    /// </summary>
    public enum _DvbDecompressorCCValues
    {
        valueDvbDecompressorCCTextSizeDefault = 2000,
        valueDvbDecompressorCCTextSizeStandard = 2001,
        valueDvbDecompressorCCTextSizeSmall = 2002,
        valueDvbDecompressorCCTextSizeLarge = 2003,
        valueDvbDecompressorCCTextStyleDefault = 0,
        valueDvbDecompressorCCColorDefault = -16777473
    }

    public enum _DvbDecompressorProperty
    {
        propDvbDecompressorMediaStreams = 0,
        propDvbDecompressorPreferSPDIF = 1,
        propDvbDecompressorPreferDXVA = 2,
        propDvbDecompressorResolution = 3,
        propDvbDecompressorStreamDate = 4,
        propDvbDecompressorStreamTime = 5,
        propDvbDecompressorCCEnable = 6,
        propDvbDecompressorCCTextSize = 7,
        propDvbDecompressorCCTextStyle = 8,
        propDvbDecompressorCCTextColor = 9,
        propDvbDecompressorCCTextBColor = 10,
        propDvbDecompressorCCWindowColor = 11,
        /// <summary>
        /// This value is int.MinValue, the only member with the sign bit set; the other members run
        /// from 0 to 11.
        /// </summary>
        propDvbDecompressorRRTParam = -2147483648
    }

    /// <summary>
    /// The two members are separate bits, 1 and 2. Without [Flags], the combined value 3 prints as
    /// "3" from ToString.
    /// </summary>
    public enum _DvbSTunerFeatures
    {
        dvbsQPSK = 1,
        dvbs8PSK = 2
    }

    /// <summary>
    /// InterfaceType(1) makes this an IUnknown-based vtable interface, so the runtime calls members
    /// by their slot order. Reordering, inserting or removing members sends calls to the wrong
    /// native method. The Guid is the identifier requested through QueryInterface when a wrapper is
    /// cast to this interface.
    /// </summary>
    [ComImport]
    [TypeLibType(128)]
    [InterfaceType(1)]
    [Guid("CC025747-AFB1-4B84-B226-D2B8FACC4CDB")]
    public interface _IBufferDestination
    {
        /// <summary>
        /// AdviseSource registers a source object and returns a cookie. UnadviseSource and
        /// EnableFileBuffer identify that source by the same cookie, so the caller keeps it for as
        /// long as it works with that source.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AdviseSource([In, MarshalAs(UnmanagedType.IUnknown)] object pUnkSource, out uint pCookie);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UnadviseSource([In] uint cookie);

        /// <summary>
        /// Enable is declared as an int rather than a bool, so it crosses unchanged as a 32-bit
        /// value with no bool marshaling applied.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void EnableFileBuffer([In] uint cookie, [In] int Enable);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void IsFileBufferEnabled();
    }

    [ComImport]
    [TypeLibType(128)]
    [Guid("0E2E6958-0100-4DD3-B55E-CD2BAFA4901A")]
    [InterfaceType(1)]
    public interface _IBufferSource
    {
        /// <summary>
        /// Init hands the source a _IBufferDestination, the interface whose AdviseSource issues
        /// cookies. Deinit takes no arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Init([In, MarshalAs(UnmanagedType.Interface)] _IBufferDestination pDest);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Deinit();
    }

    [ComImport]
    [Guid("4EBD4BAB-91F8-4F2C-A6F6-E7E953AC36E8")]
    [InterfaceType(1)]
    [TypeLibType(128)]
    public interface _IControllerBase
    {
        /// <summary>
        /// Path and Id are BSTR properties, so the marshaler converts between native strings and
        /// managed strings in both directions. Each getter and setter occupies its own vtable slot
        /// in declaration order.
        /// </summary>
        [DispId(4)]
        string Path
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(6)]
        string Id
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// The collection arrives through a ref parameter rather than a return value. Callers pass
        /// a variable, which may start as null, and read the filled-in wrapper afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ControllerInputs([MarshalAs(UnmanagedType.Interface)] ref _IControllerInputs pVal);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ControllerOutputs([MarshalAs(UnmanagedType.Interface)] ref _IControllerOutputs pVal);

        /// <summary>
        /// Freeze/Unfreeze and Attach/Detach are declared as pairs with no arguments or results. A
        /// failing native HRESULT surfaces as a COMException, because the signatures do not
        /// preserve it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Freeze();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Unfreeze();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Attach();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Detach();
    }

    /// <summary>
    /// With no InterfaceType attribute, this interface defaults to dual. DispIds 1 and 2 are the
    /// ids under which OnAttached and OnDetached are invoked through IDispatch.
    /// </summary>
    [ComImport]
    [Guid("5E5CDF97-C760-4A03-9AD3-D27637D6AE30")]
    [TypeLibType(4304)]
    public interface _IControllerEvents
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnAttached();

        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDetached();
    }

    /// <summary>
    /// DispId -4 is the standard new-enum id, and the custom marshaler wraps the native enumerator
    /// as an IEnumerator so that foreach works. The new modifier hides the inherited
    /// IEnumerable.GetEnumerator with this marshaled version.
    /// </summary>
    [ComImport]
    [Guid("33CECBC9-EA88-4986-8670-04A6EAEB3696")]
    [TypeLibType(4288)]
    public interface _IControllerInputs : System.Collections.IEnumerable
    {
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// DispId 0 makes this indexer the default member. Index is marshaled as a VARIANT, so
        /// whatever object the caller passes is converted to a VARIANT before the call.
        /// </summary>
        [DispId(0)]
        _IControllerInput this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(1)]
        int Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
    }

    /// <summary>
    /// Mirrors _IControllerInputs for _IControllerOutput items, with the same enumerator,
    /// default-member indexer and Count layout.
    /// </summary>
    [ComImport]
    [Guid("ACD5E873-6B9C-4C10-92E9-C5665B567B2D")]
    [TypeLibType(4288)]
    public interface _IControllerOutputs : System.Collections.IEnumerable
    {
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();

        [DispId(0)]
        _IControllerOutput this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(1)]
        int Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
    }

    [ComImport]
    [TypeLibType(128)]
    [InterfaceType(1)]
    [Guid("C3C6754F-D190-4DDB-8F50-9D9738EB543A")]
    public interface _IControllerSite
    {
        /// <summary>
        /// The bool return is marshaled by default as a 4-byte Win32 BOOL, so any nonzero native
        /// result reads as true.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool IsStateLocked();

        [DispId(2)]
        string RootDirectory
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    [ComImport]
    [Guid("67656563-DA1C-4292-B0ED-8C33FDFBF2CA")]
    [InterfaceType(1)]
    [TypeLibType(128)]
    public interface _IPvr
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Attach();

        /// <summary>
        /// Detach takes the caller's class id by reference. Because a ref argument must be a
        /// variable or field, a property value cannot be passed directly. ForceUnlock is a plain
        /// int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Detach([In] ref Guid pCID, [In] int ForceUnlock);

        /// <summary>
        /// Window and device-context handles cross as 32-bit ints under the wireHWND and wireHDC
        /// aliases. Callers therefore convert IntPtr handles to int before calling SetWindow or
        /// RepaintWindow.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetWindow([In, ComAliasName("Interop.TaldeVel.wireHWND")] int hwnd);

        /// <summary>
        /// tagRECT is passed by reference as a pointer, and [In] marks it as input only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetWindowRect([In] ref tagRECT pRect);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RepaintWindow([In, ComAliasName("Interop.TaldeVel.wireHDC")] int hDC);

        /// <summary>
        /// Results come back through out ints instead of return values. A failing call raises a
        /// COMException, so the out value is never read in that case.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ProcessAttachCount([In] int Pid, out int pResult);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void NumberOfAttachedProcesses(out int pResult);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void NotifyDisplayModeChanged();

        /// <summary>
        /// ActivateWindow and DeactivateWindow take a class id by ref in the same way Detach does,
        /// and Exclusive is a plain int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ActivateWindow([In] ref Guid pCID, [In] int Exclusive);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void DeactivateWindow([In] ref Guid pCID);
    }
}
