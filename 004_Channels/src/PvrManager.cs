/*
 * Finds capture devices and hands out typed player, recorder, scanner and decoder objects for
 * them, sharing device-usage state across processes. A named mutex guards a named shared memory
 * block holding a DeviceInfoList that records which services each device currently serves.
 * Initialize must run before any Get* query, because it creates the device enumerator and
 * registers this process with it. Every Get* call funnels into __GetObjects, which turns the
 * criteria into InputCriterion records and walks the enumerator's sources. It filters each source
 * through __AreFlagsOk against the shared list, picks a matching input, and creates typed objects
 * through a GetObjectsInfo collector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Windows;
using WELTETIX.QUASL;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using Interop_TaldeVel = Interop.TaldeVel;

//---------------------------------------------------------------

namespace WELTETIX.TV.PvrManager
	{
	/////////////////////////////////
	// class PvrManager

	public class PvrManager : IPvrManager, IDisposable
		{
		// methods

		public event EventHandler DeviceListChanged
			{
			// Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
			// cannot lose a handler.
			[ MethodImpl( MethodImplOptions.Synchronized ) ] add { m_DeviceListChanged += value; }
			[ MethodImpl( MethodImplOptions.Synchronized ) ] remove { m_DeviceListChanged -= value; }
			}

		public event EventHandlerT<IPvrMgrObj,AcquisitionReason> AcquisitionStateChanged
			{
			[ MethodImpl( MethodImplOptions.Synchronized ) ] add { m_AcquisitionStateChanged += value; }
			[ MethodImpl( MethodImplOptions.Synchronized ) ] remove { m_AcquisitionStateChanged -= value; }
			}

		/// <summary>
		/// The first process to open the shared block seeds it with an empty list; later processes
		/// keep the contents already there.
		/// </summary>
		public PvrManager()
			{
			using ( MutexAutoLock l_AutoLock = new MutexAutoLock(m_Mutex) )
				{
				if ( m_SharedMem.Read() == null )
					m_SharedMem.Write( new DeviceInfoList() );
				}
			}

		/// <summary>
		/// The mutex is disposed only after the using block has released it, because the auto lock
		/// still needs it in order to unlock.
		/// </summary>
		public void Dispose()
			{
			using ( MutexAutoLock l_AutoLock = new MutexAutoLock(m_Mutex) )
				{
				Shutdown();
				if ( m_SharedMem != null ) { m_SharedMem.Dispose(); m_SharedMem = null; }
				}
			m_Mutex.Dispose();
			}

		public void Initialize()
			{
			using ( MutexAutoLock l_AutoLock = new MutexAutoLock(m_Mutex) )
				{
				// Repeat calls are no-ops, so the listener and the client registration happen once
				// per instance.
				if ( m_bInitialized ) return;

				SystemHelper.Global.RegisterListener( SystemHelperChannelName );

				m_DevicePvr = new Interop_TaldeVel.Pvr3Class();
				m_DevicePvr.GetDeviceEnumerator( out m_DeviceEnumerator );
				// The client is registered under the current process id, which Shutdown undoes
				// through UnregisterClient.
				m_DeviceEnumerator.RegisterClient( System.Diagnostics.Process.GetCurrentProcess().Id );

				m_bInitialized = true;
				}
			}

		public void Shutdown()
			{
			using ( MutexAutoLock l_AutoLock = new MutexAutoLock(m_Mutex) )
				{
				if ( ! m_bInitialized ) return;
				// The flag is cleared first, so a second Shutdown returns early. A failing
				// UnregisterClient is only traced, so both COM references are still dropped.
				m_bInitialized = false;

				SystemHelper.Global.UnregisterListener( SystemHelperChannelName );

				try
					{
					m_DeviceEnumerator.UnregisterClient();
					}
				catch ( Exception e )
					{ PTrace.D1( e.ToString() ); }

				m_DeviceEnumerator = null;
				m_DevicePvr = null;
				}
			}

		/// <summary>
		/// All five Get* methods share one pattern and differ only in the collector type and the
		/// service passed to __GetObjects.
		/// </summary>
		public IList<IPlayer> GetPlayers( object a_Criteria, uint a_uMaxCount, GetObjFlags a_uFlags )
			{
			GetPlayersInfo info = new GetPlayersInfo();
			__GetObjects( info, a_Criteria, a_uMaxCount, a_uFlags, DeviceInfo.Service.Player );
			return info.Result;
			}

		public IList<IRecorder> GetRecorders( object a_Criteria, uint a_uMaxCount, GetObjFlags a_uFlags )
			{
			GetRecordersInfo info = new GetRecordersInfo();
			__GetObjects( info, a_Criteria, a_uMaxCount, a_uFlags, DeviceInfo.Service.Recorder );
			return info.Result;
			}

		public IList<IScanner> GetScanners( object a_Criteria, uint a_uMaxCount, GetObjFlags a_uFlags )
			{
			GetScannersInfo info = new GetScannersInfo();
			__GetObjects( info, a_Criteria, a_uMaxCount, a_uFlags, DeviceInfo.Service.Scanner );
			return info.Result;
			}

		public IList<IEpgDecoder> GetEpgDecoders( object a_Criteria, uint a_uMaxCount, GetObjFlags a_uFlags )
			{
			GetEpgDecodersInfo info = new GetEpgDecodersInfo();
			__GetObjects( info, a_Criteria, a_uMaxCount, a_uFlags, DeviceInfo.Service.EpgDecoder );
			return info.Result;
			}

		public IList<IVbiDecoder> GetVbiDecoders( object a_Criteria, uint a_uMaxCount, GetObjFlags a_uFlags )
			{
			GetVbiDecodersInfo info = new GetVbiDecodersInfo();
			__GetObjects( info, a_Criteria, a_uMaxCount, a_uFlags, DeviceInfo.Service.VbiDecoder );
			return info.Result;
			}

		/// <summary>
		/// Lock, TryLock and Unlock expose the cross-process mutex, so callers can group several
		/// manager calls into one atomic step.
		/// </summary>
		public void Lock()
			{ m_Mutex.Lock(); }

		public bool TryLock( int a_nMSTimeout )
			{ return m_Mutex.TryLock( a_nMSTimeout ); }

		public void Unlock()
			{ m_Mutex.Unlock(); }

		// "internal" methods

		internal Interop_TaldeVel.IDeviceSource GetSource( string a_strSource )
			{ return m_DeviceEnumerator.Sources[ a_strSource ] as Interop_TaldeVel.IDeviceSource; }

		/// <summary>
		/// Asks the enumerator for a capturer on the given source. ReleaseCapturer is the matching
		/// release for the same source.
		/// </summary>
		internal Interop_TaldeVel.ICapturer3 GetCapturer( Interop_TaldeVel.IDeviceSource a_Source )
			{
			Interop_TaldeVel.ICapturer3 l_Result;
			m_DeviceEnumerator.CreateCapturer( a_Source, out l_Result );
			return l_Result;
			}

		internal void ReleaseCapturer( Interop_TaldeVel.IDeviceSource a_Source )
			{ m_DeviceEnumerator.ReleaseCapturer( a_Source ); }

		/// <summary>
		/// Updates the shared list by reading it, changing one device and writing the whole list
		/// back. No lock is taken here, so the update is atomic across processes only while the
		/// caller holds Mutex.
		/// </summary>
		internal void AddToAcquiredDevices( PvrMgrObj a_Obj )
			{
			DeviceInfoList l_List = m_SharedMem.Read() as DeviceInfoList;
			l_List[a_Obj.DeviceName].AddService( a_Obj.GetServiceType() );
			m_SharedMem.Write( l_List );
			}

		internal void RemoveFromAcquiredDevices( PvrMgrObj a_Obj )
			{
			DeviceInfoList l_List = m_SharedMem.Read() as DeviceInfoList;
			l_List[a_Obj.DeviceName].RemoveService( a_Obj.GetServiceType() );
			m_SharedMem.Write( l_List );
			}

		internal void FireAcquisitionStateChanged( PvrMgrObj a_Obj, AcquisitionReason a_Reason )
			{
			if ( m_AcquisitionStateChanged != null ) m_AcquisitionStateChanged( a_Obj, a_Reason );
			}

		// properties

		internal MutexLock Mutex
			{ get { return m_Mutex; } }

		/// <summary>
		/// For a known device, the caps follow from the service that predominates when this object
		/// is passed in. An unknown device gets the service's base caps plus PreferAnalog,
		/// InputSelector and SupportsVideoWindow.
		/// </summary>
		internal PvrMgrObjCaps GetObjectCapabilities( PvrMgrObj a_Obj )
			{
			PvrMgrObjCaps l_Result;
			using ( MutexAutoLock l_AutoLock = new MutexAutoLock(m_Mutex) )
				{
				DeviceInfoList l_List = m_SharedMem.Read() as DeviceInfoList;
				DeviceInfo l_Info = l_List[ a_Obj.DeviceName ];
				DeviceInfo.Service l_Service = a_Obj.GetServiceType();
				if ( l_Info != null )
					l_Result = DeviceInfo.GetAvailableCaps( l_Info.GetPredominantService( a_Obj ), l_Service );
				else
					l_Result = DeviceInfo.BaseCaps[ (int)l_Service ] | PvrMgrObjCaps.PreferAnalog | PvrMgrObjCaps.InputSelector | PvrMgrObjCaps.SupportsVideoWindow;
				}
			return l_Result;
			}

		// PRIVATE

		private			struct InputCriterion
									{
									/// <summary>
									/// A negative m_TunerType matches no input. A null or empty
									/// m_DeviceName matches any device. An m_Channel that is an
									/// IInputChannel also pins the input by name.
									/// </summary>
									public	int				m_TunerType;
									public	string		m_DeviceName;
									public	IChannelBase	m_Channel;
									}

		/// <summary>
		/// Converts any supported criteria form into a list of InputCriterion, then runs the source
		/// walk. It throws when Initialize has not run; a max count of zero returns with an empty
		/// result.
		/// </summary>
		private			void	__GetObjects( IIGetObjectsInfo a_Info, object a_Criteria, uint a_uMaxCount, GetObjFlags a_uFlags, DeviceInfo.Service a_ServiceType )
									{
			if ( ! m_bInitialized ) throw new PvrMgrException( Result.NotInitialized, "PvrManager.Initialize() not called." );
			if ( a_uMaxCount == 0 ) return;

			using ( MutexAutoLock l_AutoLock = new MutexAutoLock(m_Mutex) )
				{
				// A null literal binds to the List<InputCriterion> overload, the more specific
				// parameter type, so this call does not recurse. A null criteria list there
				// accepts every input.
				if ( a_Criteria == null )
					{ __GetObjects( a_Info, null, a_uMaxCount, a_uFlags, a_ServiceType ); return; }

				List<InputCriterion> l_InputCriteria = null;

				// The first element decides how the whole list is read, so every element must be
				// the same kind; a differing later element fails the foreach cast. If the first
				// element is neither kind, the criteria stay null and the call falls through to
				// the PvrMgrObj check.
				IList<IChannelBase> l_Channels = a_Criteria as IList<IChannelBase>;
				if ( l_Channels != null )
					{
					if ( l_Channels.Count == 0 )
						{ __GetObjects( a_Info, null, a_uMaxCount, a_uFlags, a_ServiceType ); return; }

					if ( l_Channels[ 0 ] is IDeviceChannel )
						{
						List<IDeviceChannel> l_DeviceChannels = new List<IDeviceChannel>();
						foreach ( IDeviceChannel l_Ch in l_Channels ) l_DeviceChannels.Add( l_Ch );
						l_InputCriteria = __GetInputCriteria( l_DeviceChannels );
						}
					else if ( l_Channels[ 0 ] is IInputChannel )
						{
						List<IInputChannel> l_InputChannels = new List<IInputChannel>();
						foreach ( IInputChannel l_Ch in l_Channels ) l_InputChannels.Add( l_Ch );
						l_InputCriteria = __GetInputCriteria( l_InputChannels );
						} // else if IInputChannel
					} // if ( l_Channels != null )

				else if ( a_Criteria is IList<IDeviceChannel> )
					l_InputCriteria = __GetInputCriteria( a_Criteria as IList<IDeviceChannel> );
				else if ( a_Criteria is IDeviceChannel )
					{
					List<IDeviceChannel> l_Channels2 = new List<IDeviceChannel>();
					l_Channels2.Add( a_Criteria as IDeviceChannel );
					l_InputCriteria = __GetInputCriteria( l_Channels2 );
					}

				else if ( a_Criteria is IList<IInputChannel> )
					l_InputCriteria = __GetInputCriteria( a_Criteria as IList<IInputChannel> );
				else if ( a_Criteria is IInputChannel )
					{
					List<IInputChannel> l_Channels2 = new List<IInputChannel>();
					l_Channels2.Add( a_Criteria as IInputChannel );
					l_InputCriteria = __GetInputCriteria( l_Channels2 );
					}

				else if ( a_Criteria is Interop_TaldeVel.IGetSetParamDisp )
					{
					List<Interop_TaldeVel.IGetSetParamDisp> l_Inputs = new List<Interop_TaldeVel.IGetSetParamDisp>();
					l_Inputs.Add( a_Criteria as Interop_TaldeVel.IGetSetParamDisp );
					l_InputCriteria = __GetInputCriteria( l_Inputs );
					}
				else if ( a_Criteria is IList<Interop_TaldeVel.IGetSetParamDisp> )
					l_InputCriteria = __GetInputCriteria( a_Criteria as IList<Interop_TaldeVel.IGetSetParamDisp> );

				else if ( a_Criteria is IList<PvrMgrObjDesc> )
					l_InputCriteria = __GetInputCriteria( a_Criteria as IList<PvrMgrObjDesc> );
				else if ( a_Criteria is PvrMgrObjDesc )
					{
					List<PvrMgrObjDesc> l_Descs = new List<PvrMgrObjDesc>();
					l_Descs.Add( a_Criteria as PvrMgrObjDesc );
					l_InputCriteria = __GetInputCriteria( l_Descs );
					}

				// Without MultipleObjects, all criteria share one walk, so each source yields at
				// most one object. With it, each criterion gets its own walk over every source,
				// with the max reduced by the objects already collected: max 3 and a first pass
				// that yields 2 leave 1 for the next.
				if ( l_InputCriteria != null )
					{
					if ( ( a_uFlags & GetObjFlags.MultipleObjects ) == 0 ) __GetObjects( a_Info, l_InputCriteria, a_uMaxCount, a_uFlags, a_ServiceType );
					else
						{
						foreach ( InputCriterion l_IC in l_InputCriteria )
							{
							__GetObjects( a_Info, new List<InputCriterion>{ l_IC }, a_uMaxCount - (uint) a_Info.Count, a_uFlags, a_ServiceType );
							if ( a_Info.Count >= a_uMaxCount ) break;
							}
						}
					return;
					}

				// An existing manager object as criteria yields one new object on the same source.
				PvrMgrObj l_Obj = a_Criteria as PvrMgrObj;
				if ( l_Obj != null )
					{ __GetObject( a_Info, l_Obj, a_uFlags, a_ServiceType ); return; }
				} // AutoLock

			// Any criteria type not handled above ends here with InvalidArg.
			throw new PvrMgrException( Result.InvalidArg, "The criteria must be null or its type must be of one of the following: "
			+"IGetSetParamDisp, IList<IGetSetParamDisp>"
			+", IDeviceChannel, IList<IDeviceChannel>, PvrMgrObjDesc, IPvrMgrObj." );
			}

		/// <summary>
		/// Takes no lock of its own; the callers hold the mutex. Each available source that passes
		/// the flag check contributes at most one object, bound to its first matching input.
		/// </summary>
		private			void	__GetObjects( IIGetObjectsInfo a_Info, List<InputCriterion> a_Criteria, uint a_uMaxCount, GetObjFlags a_uFlags, DeviceInfo.Service a_ServiceType )
									{
					DeviceInfoList l_List = m_SharedMem.Read() as DeviceInfoList;
					int l_nSources = m_DeviceEnumerator.Sources.Count;
					// The loop stops as soon as the remaining count reaches zero, even with
					// sources left.
					for ( int i = 1; a_uMaxCount > 0 && i <= l_nSources; ++i )
						{
						Interop_TaldeVel.IDeviceSource l_Src = m_DeviceEnumerator.Sources[ i ] as Interop_TaldeVel.IDeviceSource;
						// important note: DeviceEnumerator.Sources is 1-based, not 0-based!!!

						if ( l_Src == null || ! l_Src.IsAvailable ) continue;

						if ( ! __AreFlagsOk( a_uFlags, l_List[ l_Src.Name ], a_Info, a_ServiceType ) ) continue;

						IChannelBase l_Channel;
						int l_nInput;
						Interop_TaldeVel.IInput l_Input = __GetAppropriateInput( l_Src, a_Criteria, out l_Channel, out l_nInput );
						if ( l_Input != null )
							{
							PvrMgrObj l_Obj = a_Info.CreateAndAddObject();
							--a_uMaxCount;
							// l_nInput is the 1-based position of the chosen input within the
							// source's inputs.
							l_Obj.Initialize( this, l_Src, l_nInput, l_Channel );
							}
						}
			}

		/// <summary>
		/// Copies an existing object onto a new instance after repeating the availability and flag
		/// checks against its source's shared entry. A source that fails either check adds nothing.
		/// </summary>
		private			void	__GetObject( IIGetObjectsInfo a_Info, PvrMgrObj a_Obj, GetObjFlags a_uFlags, DeviceInfo.Service a_ServiceType )
									{
					PvrMgrObj l_Obj;
					using ( MutexAutoLock l_AutoLock = new MutexAutoLock(m_Mutex) )
						{
						DeviceInfoList l_List = m_SharedMem.Read() as DeviceInfoList;
						Interop_TaldeVel.ISource l_Src = a_Obj.Source;
						if ( l_Src == null || ! l_Src.IsAvailable ) return;

						DeviceInfo l_Info = l_List[l_Src.Name];
						if ( ! __AreFlagsOk( a_uFlags, l_Info, a_Info, a_ServiceType ) ) return;

						l_Obj = a_Info.CreateAndAddObject();
						l_Obj.Initialize( this, a_Obj );
						} // lock
			}

		/// <summary>
		/// Decides from the requested flags and the device's shared entry whether a source may
		/// yield an object. Complementary means the device already serves the requested service at
		/// least once.
		/// </summary>
		private static	bool	__AreFlagsOk( GetObjFlags a_Flags, DeviceInfo a_Info, IIGetObjectsInfo a_GOI, DeviceInfo.Service a_Service )
									{
					DeviceInfo.Service l_Service = a_Info.GetPredominantService(null);
					if ( ( a_Flags & GetObjFlags.NoStateCheck ) == 0 ) a_Flags |= GetObjFlags.NoStateCheck; // no state flag: devices in use and free
					if ( ( a_Flags & GetObjFlags.ComplementaryOnly ) != 0 )
						{
						if ( a_Info.GetServiceCount( a_Service ) == 0 ) return false;
						}
					if ( ( a_Flags & GetObjFlags.NonComplementaryOnly ) != 0 )
						{
						if ( a_Info.GetServiceCount( a_Service ) > 0 ) return false;
						}

					// A device already in use passes only when OnlyAvailable is set, and an idle
					// one only when OnlyUnAvailable is set.
					if ( ( a_Flags & GetObjFlags.OnlyAvailable ) == 0 )
						if ( l_Service != DeviceInfo.Service.None ) return false;

					if ( ( a_Flags & GetObjFlags.OnlyUnAvailable ) == 0 )
						if ( l_Service == DeviceInfo.Service.None ) return false;

					// With Unconditional, a busy device is rejected when its current service
					// leaves no caps for the requested one.
					if ( ( a_Flags & GetObjFlags.Unconditional ) != 0 )
						if ( l_Service != DeviceInfo.Service.None && DeviceInfo.GetAvailableCaps( l_Service, a_Service ) == 0 ) return false;

					return true;
			}

		/// <summary>
		/// A non-generic view, so the source walk can fill any typed collector without knowing its
		/// element type.
		/// </summary>
		private interface IIGetObjectsInfo
			{
			PvrMgrObj CreateAndAddObject();
			int Count { get; }
			}
		/// <summary>
		/// The constraint makes each new T usable both as a PvrMgrObj for Initialize and as TItf
		/// for the typed result list.
		/// </summary>
		private class GetObjectsInfo<T, TItf> : IIGetObjectsInfo where T : PvrMgrObj, TItf, new()
			{
			public PvrMgrObj CreateAndAddObject()
				{
				T l_Obj = new T();
				m_Objects.Add( l_Obj );
				return l_Obj;
				}
			public IList<TItf> Result { get { return m_Objects; } }
			public int Count { get { return m_Objects.Count; } }
			private IList<TItf>	m_Objects = new List<TItf>();
			}
		private class GetPlayersInfo : GetObjectsInfo<Player,IPlayer>
			{
			}
		private class GetRecordersInfo : GetObjectsInfo<Recorder,IRecorder>
			{
			}
		private class GetScannersInfo : GetObjectsInfo<Scanner,IScanner>
			{
			}
		private class GetEpgDecodersInfo : GetObjectsInfo<EpgDecoder,IEpgDecoder>
			{
			}
		private class GetVbiDecodersInfo : GetObjectsInfo<VbiDecoder,IVbiDecoder>
			{
			}

		/// <summary>
		/// These criteria carry only a tuner type; device and channel stay null, so any device and
		/// any input name can match. An entry whose property read throws is skipped.
		/// </summary>
		private	static	List<InputCriterion>	__GetInputCriteria( IList<Interop_TaldeVel.IGetSetParamDisp> a_Channels )
												{
												List<InputCriterion> l_Criteria = new List<InputCriterion>();
												foreach ( Interop_TaldeVel.IGetSetParamDisp l_Ch in a_Channels )
													{
													if ( l_Ch == null ) continue;

													InputCriterion l_Crit = new InputCriterion();
													try
														{
														int l_Val = 0; // dummy value; otherwise implicit marshaling causes errors with the call below
														l_Ch.GetLongParam( (int)Interop_TaldeVel._ChannelProperty.propChannelTunerType, ref l_Val );
														l_Crit.m_TunerType = l_Val;
														l_Criteria.Add( l_Crit );
														}
													catch { continue; }
													}
												return l_Criteria;
												}

		/// <summary>
		/// Device channels supply the tuner type, device name and channel. An entry whose property
		/// access throws is left out.
		/// </summary>
		private	static	List<InputCriterion>	__GetInputCriteria( IList<IDeviceChannel> a_Channels )
													{
													List<InputCriterion> l_Criteria = new List<InputCriterion>();
													foreach ( IDeviceChannel l_Ch in a_Channels )
														{
														if ( l_Ch == null ) continue;

														InputCriterion l_Crit = new InputCriterion();
														try
															{
															l_Crit.m_TunerType = (int) l_Ch.TunerType;
															l_Crit.m_DeviceName = l_Ch.Device;
															l_Crit.m_Channel = l_Ch;
															l_Criteria.Add( l_Crit );
															}
														catch { continue; }
														}
													return l_Criteria;
													}

		/// <summary>
		/// Input channels always use tuner type 1 and pin the device name. The stored channel later
		/// restricts the match to its InputName.
		/// </summary>
		private	static	List<InputCriterion>	__GetInputCriteria( IList<IInputChannel> a_Inputs )
													{
													List<InputCriterion> l_Criteria = new List<InputCriterion>();
													foreach ( IInputChannel l_Ch in a_Inputs )
														{
														if ( l_Ch == null ) continue;

														InputCriterion l_Crit = new InputCriterion();
														try
															{
															l_Crit.m_TunerType = 1;
															l_Crit.m_DeviceName = l_Ch.DeviceName;
															l_Crit.m_Channel = l_Ch;

															l_Criteria.Add( l_Crit );
															}
														catch { continue; }
														}
													return l_Criteria;
													}

		/// <summary>
		/// Descriptors constrain tuner type and source name but carry no channel, so any input name
		/// can match.
		/// </summary>
		private	static	List<InputCriterion>	__GetInputCriteria( IList<PvrMgrObjDesc> a_Objs )
													{
													List<InputCriterion> l_Criteria = new List<InputCriterion>();
													foreach ( PvrMgrObjDesc l_Obj in a_Objs )
														{
														if ( l_Obj == null ) continue;

														InputCriterion l_Crit = new InputCriterion();
														try
															{
															l_Crit.m_TunerType = l_Obj.TunerType;
															l_Crit.m_DeviceName = l_Obj.SourceName;

															l_Criteria.Add( l_Crit );
															}
														catch { continue; }
														}
													return l_Criteria;
													}

		/// <summary>
		/// Returns the first input, in enumeration order, that any criterion accepts, and outputs
		/// the matching channel with the input's 1-based index; a match on the third input gives 3.
		/// Null criteria take the first input with index 1. An empty list, or no match, returns
		/// null.
		/// </summary>
		private	static	Interop_TaldeVel.IInput	__GetAppropriateInput( Interop_TaldeVel.IDeviceSource a_Src, List<InputCriterion> a_Criteria, out IChannelBase a_Channel, out int a_Index )
									{
					a_Channel = null;
					a_Index = 0;

					if ( a_Src == null ) return null;

					string l_strDevName = a_Src.Name;
					foreach ( Interop_TaldeVel.IInput l_Input in a_Src.Inputs )
						{
						++a_Index; // do it here, at the beginning of the loop, cause the following code contains branches containing "continue"
						if ( a_Criteria == null )
							return l_Input; // i.e. "no criteria at all" => every input is fine

						try
							{
							// If reading the tuner type throws, the catch skips this input and
							// moves to the next.
							Interop_TaldeVel._TunerType l_TT = PvrUtil.GetTunerType( l_Input as Interop_TaldeVel.IGetSetParamDisp );
							foreach ( InputCriterion l_Crit in a_Criteria )
								{
								// An empty device name acts as a wildcard, and a named device must
								// match this source exactly.
								if ( string.IsNullOrEmpty( l_Crit.m_DeviceName ) || l_Crit.m_DeviceName == l_strDevName )
									{
									if ( l_Crit.m_TunerType >= 0 && TunerHelper.IsCompatible( l_TT, (Interop_TaldeVel._TunerType) l_Crit.m_TunerType ) )
										{
										IInputChannel l_IC = l_Crit.m_Channel as IInputChannel;
										if ( l_IC == null || l_IC.InputName == l_Input.Name )
											{
											a_Channel = l_Crit.m_Channel;
											return l_Input;
											}
										}
									}
								}
							}
						catch
							{
							continue;
							}
						}

					return null;
			}

		// constants
		internal const string SystemHelperChannelName = "PvrManager";

		// fields
		private MutexLock								m_Mutex = new MutexLock( "WELTETIX.TV.PvrManager" );
		/// <summary>
		/// The fixed name lets every process open the same block, which holds the shared
		/// device-usage list.
		/// </summary>
		private	SharedMemBlock					m_SharedMem = new SharedMemBlock( "WELTETIX.TV.PvrManager.SharedMemBlock", 16384 );
		private	EventHandler						m_DeviceListChanged;
		private	EventHandlerT<IPvrMgrObj,AcquisitionReason>	m_AcquisitionStateChanged;

		private Interop_TaldeVel.IPvr3				m_DevicePvr;
		private Interop_TaldeVel.IPvrDeviceEnumerator	m_DeviceEnumerator;

		/// <summary>
		/// Set by Initialize and cleared by Shutdown. __GetObjects refuses to run while it is
		/// false.
		/// </summary>
		private bool										m_bInitialized = false;
		}
	}
