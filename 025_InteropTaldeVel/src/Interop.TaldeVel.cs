#pragma warning disable 1591

namespace Interop.TaldeVel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Band view with read-only properties only. The flags mark it dual, non-extensible and
    /// dispatchable, and ComImport with the Guid makes the runtime treat it as the COM interface
    /// with that IID, with no managed implementation. Declaration order fixes the vtable slots used
    /// by early-bound calls, so members must not be reordered or removed.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    [Guid("F3477B23-8213-4FE9-AAEB-46D1EC0FA29B")]
    public interface IAnalogTvBand : IBand
    {
        
        /// <summary>
        /// The band's name. The getter receives a BSTR and the marshaler turns it into a .NET
        /// string.
        /// </summary>
        [DispId(100)]
        string Name
        {
            // The accessor repeats the property's DispId. InternalCall marks the body as supplied
            // by the runtime's COM call path, so there is no managed code to step into.
            [DispId(100)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Integer id with a getter only, so a band cannot be renumbered through this interface.
        /// </summary>
        [DispId(101)]
        int Id
        {
            [DispId(101)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Each of the three frequency properties is a separate COM call, so reading all three
        /// takes three round trips to the object.
        /// </summary>
        [DispId(110)]
        int MidFrequency
        {
            [DispId(110)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Lower bound of the band as an int. Nothing in this declaration checks it against
        /// MidFrequency or UpperFrequency.
        /// </summary>
        [DispId(111)]
        int LowerFrequency
        {
            [DispId(111)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Upper bound of the band as an int, read on its own call like the other two frequency
        /// getters.
        /// </summary>
        [DispId(112)]
        int UpperFrequency
        {
            [DispId(112)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The band's video standard, passed across as the underlying value of the
        /// tagAnalogVideoStandard enum.
        /// </summary>
        [DispId(113)]
        tagAnalogVideoStandard VideoStandard
        {
            [DispId(113)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
    
    /// <summary>
    /// Channel contract with the same dual, imported-by-GUID shape as the band. Unlike the band,
    /// every property except Id has a setter, so a caller can edit a channel in place. The vtable
    /// order again depends on declaration order.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    [Guid("F5C7ABDB-02FD-4AD8-92F5-06629178006F")]
    public interface IAnalogTvChannel : IChannel
    {
        
        /// <summary>
        /// Same DispId 100 as the band's Name. DispIds are scoped to each interface, so the repeat
        /// does not clash.
        /// </summary>
        [DispId(100)]
        string Name
        {
            [DispId(100)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            // The setter passes the string in as a BSTR built for the call; In() marks it as input
            // only.
            [DispId(100)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// The id stays read-only even though the channel's other fields are writable.
        /// </summary>
        [DispId(101)]
        int Id
        {
            [DispId(101)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Tuning frequency as an int, readable and writable under DispId 401.
        /// </summary>
        [DispId(401)]
        int Frequency
        {
            [DispId(401)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            // The new frequency goes in by value; the interface itself applies no range check.
            [DispId(401)]
            [param: In()]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Writable here, unlike the band's read-only VideoStandard, so a channel can carry its own
        /// standard.
        /// </summary>
        [DispId(402)]
        tagAnalogVideoStandard VideoStandard
        {
            [DispId(402)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            // Takes the tagAnalogVideoStandard value in by value.
            [DispId(402)]
            [param: In()]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Country code stored on the channel, as an int.
        /// </summary>
        [DispId(403)]
        int CountryCode
        {
            [DispId(403)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            // Sets the channel's country code; the tuner also has its own SetCountryCode further
            // down.
            [DispId(403)]
            [param: In()]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// A combined country-and-network identifier kept as a single int, with a getter and setter
        /// under DispId 404.
        /// </summary>
        [DispId(404)]
        int CountryAndNetworkId
        {
            [DispId(404)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            // The setter for the combined identifier, passed in by value.
            [DispId(404)]
            [param: In()]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }
    
    /// <summary>
    /// Tuner contract. It groups DispIds by area: the 100s for name and audio sources, the 200s for
    /// scanning, bands and channels, and the 300s for country, input type and audio modes. Most
    /// methods return bool, which COM interop marshals as a VARIANT_BOOL by default.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    [Guid("82DD9837-F008-4734-B13B-23F276963A9F")]
    public interface IAnalogTvTuner : ITunerInput
    {
        
        /// <summary>
        /// Read-only tuner name, marshaled from a BSTR.
        /// </summary>
        [DispId(100)]
        string Name
        {
            [DispId(100)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Collection of the audio sources the tuner offers, returned as an interface pointer.
        /// </summary>
        [DispId(101)]
        IAudioSources AudioSources
        {
            [DispId(101)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// DispId 103 sits above SetAudioSource's 102 in the declaration. The declaration order,
        /// not the DispId, decides the vtable slot, so this order must stay as it is.
        /// </summary>
        [DispId(103)]
        IAudioSource CurrentAudioSource
        {
            [DispId(103)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Selects an audio source, typically one of the items from AudioSources. The result comes
        /// back as a bool.
        /// </summary>
        [DispId(102)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool SetAudioSource([In()] [MarshalAs(UnmanagedType.Interface)] IAudioSource pAudioSource);
        
        /// <summary>
        /// Begins a channel scan. The start and end bands are passed as VARIANTs
        /// (UnmanagedType.Struct on object), so any value the marshaler can wrap is accepted, along
        /// with a tagTuningStrategy value.
        /// </summary>
        [DispId(200)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool StartScan([In()] [MarshalAs(UnmanagedType.Struct)] object StartBand, [In()] [MarshalAs(UnmanagedType.Struct)] object pEndBand, [In()] tagTuningStrategy Strategy);
        
        /// <summary>
        /// Stops a scan started by StartScan, returning a bool.
        /// </summary>
        [DispId(201)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool StopScan();
        
        /// <summary>
        /// The IScanInfo reference goes in and comes back out, so the object the caller passes may
        /// be replaced by the one the tuner returns.
        /// </summary>
        [DispId(202)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool GetScanStatus([In(), Out()] [MarshalAs(UnmanagedType.Interface)] ref IScanInfo pScanInfo);
        
        /// <summary>
        /// Takes the base IChannel, so an IAnalogTvChannel, or any other IChannel, can be passed.
        /// </summary>
        [DispId(203)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool SetChannel([In()] [MarshalAs(UnmanagedType.Interface)] IChannel pChannel);
        
        /// <summary>
        /// The bands the tuner exposes, returned as a collection interface.
        /// </summary>
        [DispId(204)]
        IBands Bands
        {
            [DispId(204)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The tuner's channel list, typically filled by scanning.
        /// </summary>
        [DispId(205)]
        IChannelList Channels
        {
            [DispId(205)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The channel the tuner is on now, typed as the base IChannel; callers cast to
        /// IAnalogTvChannel to reach the analog fields.
        /// </summary>
        [DispId(206)]
        IChannel CurrentChannel
        {
            [DispId(206)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Sets the tuner-wide country code and reports the outcome as a bool.
        /// </summary>
        [DispId(300)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool SetCountryCode([In()] int CountryCode);
        
        /// <summary>
        /// Gives the code back through the out parameter, with the bool return kept separate from
        /// the value.
        /// </summary>
        [DispId(301)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool GetCountryCode(out int pCountryCode);
        
        /// <summary>
        /// Chooses the analog input type from the tagAnalogTvInputType enum.
        /// </summary>
        [DispId(302)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool SetInputType([In()] tagAnalogTvInputType InputType);
        
        /// <summary>
        /// Unlike its neighbors this returns void. The input type comes back through the out
        /// parameter, and a bool travels both ways through the ref parameter.
        /// </summary>
        [DispId(303)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetInputType(out tagAnalogTvInputType pInputType, ref bool pVal);

        /// <summary>
        /// Available audio modes, delivered as a single int through the out parameter.
        /// </summary>
        [DispId(304)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool GetAvailableAudioModes(out int Modes);
        
        /// <summary>
        /// Supported audio modes, likewise a single int. This is a separate call from the available
        /// modes.
        /// </summary>
        [DispId(305)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool GetSupportedAudioModes(out int pModes);
        
        /// <summary>
        /// Current audio mode through the out parameter, with a bool result.
        /// </summary>
        [DispId(306)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool GetAudioMode(out tagAnalogTvAudioMode pMode);
        
        /// <summary>
        /// Sets the audio mode. Like GetInputType it returns void and passes a bool through a ref
        /// parameter.
        /// </summary>
        [DispId(307)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetAudioMode([In()] tagAnalogTvAudioMode Mode, ref bool pVal);
    }

    internal sealed partial class _ITunerConnectionEvents3_EventProvider : 
        _ITunerConnectionEvents3_Event, 
        IDisposable
    {
        /// <summary>
        /// The COM source object, cast in the constructor. Init asks it for the connection point.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One sink helper per added handler, across all seven events. It is null before the first
        /// add and after the last removal.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// The connection point every sink is advised on. A null value is the signal that Init must
        /// run before the next Advise.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for one event interface by its IID, then starts a fresh
        /// helper list. It runs only from the add accessors, while the lock on this instance is
        /// held.
        /// </summary>
        private void Init()
        {
			// Holds the out value so the field is assigned only after FindConnectionPoint returns.
			System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
			System.Guid tempGUID;
			// The IID is built from a 16-byte array. Guid(byte[]) throws unless the array has
			// exactly 16 bytes.
			tempGUID = new System.Guid(new byte[] {
				0x52,
				0x92,
				0xef,
				0x6a,
				0x99,
				0x6a,
				0xa6,
				0x43,
				0xb1,
				0xde,
				0x52,
				0xf0,
				0x54,
				0xa3,
				0xc9,
				0x96});
			// The ComTypes signature returns void, so a failing HRESULT surfaces as an exception.
			// In that case m_ConnectionPoint stays null and no list is created, and the add that
			// called Init fails once its finally has released the lock.
			m_ConnectionPointContainer.FindConnectionPoint(ref tempGUID, out tempConnectionPoint);
			m_ConnectionPoint = tempConnectionPoint;
            // Runs after every Init, so a list cleared by the last removal is replaced before the
            // next Add.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Custom add and remove wire each .NET handler to its own COM sink. The six events below
        /// repeat this pattern and differ only in which helper field they set and match.
        /// </summary>
        public event _ITunerConnectionEvents3_OnChannelChangeBegin3EventHandler OnChannelChangeBegin3
        {
            add
            {
                int tempDW;
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;

                // Locks on the provider instance, so concurrent adds and removes on any of the
                // events are serialized. Outside code that locks on this object would contend with
                // them.
                System.Threading.Monitor.Enter(this);
                try
                {
                    // Lazy setup: the connection point is found on the first add and again after
                    // the last handler has been removed.
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }

                    // A new helper for every add, so three handlers mean three separate Advise
                    // connections to the source.
                    tempSinkHelper = new _ITunerConnectionEvents3_SinkHelper();
                    // Advise registers the helper with the COM source and returns a cookie that
                    // identifies this connection.
                    m_ConnectionPoint.Advise(tempSinkHelper, out tempDW);
                    // The cookie is the only handle Unadvise accepts, so it is stored on the
                    // helper.
                    tempSinkHelper.m_dwCookie = tempDW;
                    // Only this event's delegate field is set on the helper. Its other event
                    // fields stay null, which keeps the remove loops of the other events from
                    // matching it.
                    tempSinkHelper.m_OnChannelChangeBegin3Delegate = value;
                    // Tracked only after Advise succeeds. If Advise throws, the helper is dropped
                    // without being recorded.
                    m_aEventSinkHelpers.Add(tempSinkHelper);
                }
                finally
                {
                    // The lock is released in finally, so a failing Init or Advise does not leave
                    // it held.
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;
                int tempCount;
                int tempInt;

                System.Threading.Monitor.Enter(this);
                try
                {
                    // Null if nothing was ever added or the last handler is already gone. Remove
                    // is then a no-op.
                    if ((m_aEventSinkHelpers != null))
                    {
                        // Count taken before any removal. The loop bound and the release check
                        // below both use this value.
                        tempCount = m_aEventSinkHelpers.Count;
                        tempInt = 0;
                        // The do-while always runs its body once, so an empty list is screened out
                        // here.
                        if ((0 < tempCount))
                        {
                            do
                            {
                                tempSinkHelper = ((_ITunerConnectionEvents3_SinkHelper) (m_aEventSinkHelpers[tempInt]));
                                // Delegate Equals compares target and method, so a separately
                                // created delegate for the same method also matches. Only the
                                // first match is removed. For example, a handler added twice needs
                                // two removes.
                                if (((tempSinkHelper.m_OnChannelChangeBegin3Delegate != null) 
                                            && tempSinkHelper.m_OnChannelChangeBegin3Delegate.Equals(value)))
                                {
                                    // The helper is dropped from the list first, then the
                                    // connection is torn down.
                                    m_aEventSinkHelpers.RemoveAt(tempInt);
                                    // Unadvise with the saved cookie stops the source from calling
                                    // this sink.
                                    m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                    // This compares the count from before the removal, so it holds
                                    // only when the list had one entry and is now empty. For
                                    // example, with handlers on OnChannelChangeBegin3 and
                                    // OnTuned3, removing the first sees 2 and keeps the connection
                                    // point, and removing the second sees 1 and releases it.
                                    if ((1 >= tempCount))
                                    {
                                        // Releases the runtime wrapper's reference to the
                                        // connection point. The nulls that follow make the next
                                        // add run Init again.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    // Stops after one match, so the loop never reads past the
                                    // index it just shifted.
                                    break;
                                }
                                // Moves to the next helper. No match means no change.
                                tempInt = (tempInt + 1);
                                }
                                while ((tempInt < tempCount));
                        }
                    }
                }
                finally
                {
                    // Released in finally, even if Unadvise throws.
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Follows the OnChannelChangeBegin3 pattern, keyed on the helper's
        /// m_OnChannelChangeEnd3Delegate field.
        /// </summary>
        public event _ITunerConnectionEvents3_OnChannelChangeEnd3EventHandler OnChannelChangeEnd3
        {
            add
            {
                int tempDW;
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }

                    tempSinkHelper = new _ITunerConnectionEvents3_SinkHelper();
                    m_ConnectionPoint.Advise(tempSinkHelper, out tempDW);
                    tempSinkHelper.m_dwCookie = tempDW;
                    tempSinkHelper.m_OnChannelChangeEnd3Delegate = value;
                    // Shares the same list and connection point with the other events, so the add
                    // count here spans all seven.
                    m_aEventSinkHelpers.Add(tempSinkHelper);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;
                int tempCount;
                int tempInt;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        tempCount = m_aEventSinkHelpers.Count;
                        tempInt = 0;
                        if ((0 < tempCount))
                        {
                            do
                            {
                                tempSinkHelper = ((_ITunerConnectionEvents3_SinkHelper) (m_aEventSinkHelpers[tempInt]));
                                if (((tempSinkHelper.m_OnChannelChangeEnd3Delegate != null) 
                                            && tempSinkHelper.m_OnChannelChangeEnd3Delegate.Equals(value)))
                                {
                                    m_aEventSinkHelpers.RemoveAt(tempInt);
                                    m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                    // Same last-entry test. A handler still attached to any other
                                    // event keeps the connection point alive.
                                    if ((1 >= tempCount))
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                tempInt = (tempInt + 1);
                                }
                                while ((tempInt < tempCount));
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Same pattern, keyed on m_OnChannelScanBegin3Delegate.
        /// </summary>
        public event _ITunerConnectionEvents3_OnChannelScanBegin3EventHandler OnChannelScanBegin3
        {
            add
            {
                int tempDW;
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }

                    tempSinkHelper = new _ITunerConnectionEvents3_SinkHelper();
                    m_ConnectionPoint.Advise(tempSinkHelper, out tempDW);
                    tempSinkHelper.m_dwCookie = tempDW;
                    // Sets only the scan-begin field, so removal for other events skips this
                    // helper.
                    tempSinkHelper.m_OnChannelScanBegin3Delegate = value;
                    m_aEventSinkHelpers.Add(tempSinkHelper);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;
                int tempCount;
                int tempInt;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        tempCount = m_aEventSinkHelpers.Count;
                        tempInt = 0;
                        if ((0 < tempCount))
                        {
                            do
                            {
                                tempSinkHelper = ((_ITunerConnectionEvents3_SinkHelper) (m_aEventSinkHelpers[tempInt]));
                                // Matches only helpers whose scan-begin field equals the handler
                                // being removed.
                                if (((tempSinkHelper.m_OnChannelScanBegin3Delegate != null) 
                                            && tempSinkHelper.m_OnChannelScanBegin3Delegate.Equals(value)))
                                {
                                    m_aEventSinkHelpers.RemoveAt(tempInt);
                                    m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                    if ((1 >= tempCount))
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                tempInt = (tempInt + 1);
                                }
                                while ((tempInt < tempCount));
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Same pattern, keyed on m_OnChannelScanEnd3Delegate.
        /// </summary>
        public event _ITunerConnectionEvents3_OnChannelScanEnd3EventHandler OnChannelScanEnd3
        {
            add
            {
                int tempDW;
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }

                    tempSinkHelper = new _ITunerConnectionEvents3_SinkHelper();
                    m_ConnectionPoint.Advise(tempSinkHelper, out tempDW);
                    tempSinkHelper.m_dwCookie = tempDW;
                    tempSinkHelper.m_OnChannelScanEnd3Delegate = value;
                    m_aEventSinkHelpers.Add(tempSinkHelper);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;
                int tempCount;
                int tempInt;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        tempCount = m_aEventSinkHelpers.Count;
                        tempInt = 0;
                        if ((0 < tempCount))
                        {
                            do
                            {
                                tempSinkHelper = ((_ITunerConnectionEvents3_SinkHelper) (m_aEventSinkHelpers[tempInt]));
                                // The null check comes first, because helpers added for other
                                // events leave this field empty.
                                if (((tempSinkHelper.m_OnChannelScanEnd3Delegate != null) 
                                            && tempSinkHelper.m_OnChannelScanEnd3Delegate.Equals(value)))
                                {
                                    m_aEventSinkHelpers.RemoveAt(tempInt);
                                    m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                    if ((1 >= tempCount))
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                tempInt = (tempInt + 1);
                                }
                                while ((tempInt < tempCount));
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Same pattern, keyed on m_OnChannelFound3Delegate.
        /// </summary>
        public event _ITunerConnectionEvents3_OnChannelFound3EventHandler OnChannelFound3
        {
            add
            {
                int tempDW;
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }

                    tempSinkHelper = new _ITunerConnectionEvents3_SinkHelper();
                    m_ConnectionPoint.Advise(tempSinkHelper, out tempDW);
                    tempSinkHelper.m_dwCookie = tempDW;
                    // Each found-channel handler gets its own connection, so the source calls one
                    // sink per handler.
                    tempSinkHelper.m_OnChannelFound3Delegate = value;
                    m_aEventSinkHelpers.Add(tempSinkHelper);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;
                int tempCount;
                int tempInt;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        tempCount = m_aEventSinkHelpers.Count;
                        tempInt = 0;
                        if ((0 < tempCount))
                        {
                            do
                            {
                                tempSinkHelper = ((_ITunerConnectionEvents3_SinkHelper) (m_aEventSinkHelpers[tempInt]));
                                if (((tempSinkHelper.m_OnChannelFound3Delegate != null) 
                                            && tempSinkHelper.m_OnChannelFound3Delegate.Equals(value)))
                                {
                                    m_aEventSinkHelpers.RemoveAt(tempInt);
                                    m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                    // Releases only when this was the last helper of any kind in
                                    // the list.
                                    if ((1 >= tempCount))
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                tempInt = (tempInt + 1);
                                }
                                while ((tempInt < tempCount));
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Same pattern, keyed on m_OnScanInfoUpdate3Delegate.
        /// </summary>
        public event _ITunerConnectionEvents3_OnScanInfoUpdate3EventHandler OnScanInfoUpdate3
        {
            add
            {
                int tempDW;
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }

                    tempSinkHelper = new _ITunerConnectionEvents3_SinkHelper();
                    m_ConnectionPoint.Advise(tempSinkHelper, out tempDW);
                    tempSinkHelper.m_dwCookie = tempDW;
                    // Stores the scan-info handler alone on this helper.
                    tempSinkHelper.m_OnScanInfoUpdate3Delegate = value;
                    m_aEventSinkHelpers.Add(tempSinkHelper);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;
                int tempCount;
                int tempInt;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        tempCount = m_aEventSinkHelpers.Count;
                        tempInt = 0;
                        if ((0 < tempCount))
                        {
                            do
                            {
                                tempSinkHelper = ((_ITunerConnectionEvents3_SinkHelper) (m_aEventSinkHelpers[tempInt]));
                                if (((tempSinkHelper.m_OnScanInfoUpdate3Delegate != null) 
                                            && tempSinkHelper.m_OnScanInfoUpdate3Delegate.Equals(value)))
                                {
                                    m_aEventSinkHelpers.RemoveAt(tempInt);
                                    m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                    if ((1 >= tempCount))
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                tempInt = (tempInt + 1);
                                }
                                while ((tempInt < tempCount));
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Same pattern, keyed on m_OnTuned3Delegate.
        /// </summary>
        public event _ITunerConnectionEvents3_OnTuned3EventHandler OnTuned3
        {
            add
            {
                int tempDW;
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }

                    tempSinkHelper = new _ITunerConnectionEvents3_SinkHelper();
                    m_ConnectionPoint.Advise(tempSinkHelper, out tempDW);
                    tempSinkHelper.m_dwCookie = tempDW;
                    // Stores the tuned handler alone on this helper.
                    tempSinkHelper.m_OnTuned3Delegate = value;
                    m_aEventSinkHelpers.Add(tempSinkHelper);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                _ITunerConnectionEvents3_SinkHelper tempSinkHelper;
                int tempCount;
                int tempInt;

                System.Threading.Monitor.Enter(this);
                try
                {
                    if ((m_aEventSinkHelpers != null))
                    {
                        tempCount = m_aEventSinkHelpers.Count;
                        tempInt = 0;
                        if ((0 < tempCount))
                        {
                            do
                            {
                                tempSinkHelper = ((_ITunerConnectionEvents3_SinkHelper) (m_aEventSinkHelpers[tempInt]));
                                if (((tempSinkHelper.m_OnTuned3Delegate != null) 
                                            && tempSinkHelper.m_OnTuned3Delegate.Equals(value)))
                                {
                                    m_aEventSinkHelpers.RemoveAt(tempInt);
                                    m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                    if ((1 >= tempCount))
                                    {
                                        // After this release, adding any handler starts again at
                                        // Init.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                tempInt = (tempInt + 1);
                                }
                                while ((tempInt < tempCount));
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// Only casts the source. No COM connection is made until the first handler is added, and
        /// the cast throws if the source does not implement IConnectionPointContainer.
        /// </summary>
        public _ITunerConnectionEvents3_EventProvider(object source)
        {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(source));
        }
        
        /// <summary>
        /// Runs finalizer-time cleanup on demand, then keeps it from running again.
        /// </summary>
        public void Dispose()
        {
            // Invokes Finalize through reflection. The call dispatches virtually, so any finalizer
            // this type carries runs now.
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(this, null);
            // Stops the garbage collector from calling the finalizer a second time for this
            // instance.
            System.GC.SuppressFinalize(this);
        }
    }
    
}

#pragma warning restore 1591
