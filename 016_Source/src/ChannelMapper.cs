using System;
using System.Collections.Generic;
using System.Threading;

using Interop.TaldeVel;
using WELTETIX.TV;
using WELTETIX.QUASL;
using WELTETIX.TV.Events;
using WELTETIX.TV.Channels;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Helper;
using IChannel = WELTETIX.TV.Channels.IChannel;

namespace WELTETIX.TV.Configuration
{
	/// <summary>
	/// Implements IChannelMapper interface.
	/// </summary>
	public class ChannelMapper : Configured, IChannelMapper, IInitializable
	{
		/// <summary>
		/// Creates a channel mapper instance.
		/// @param configuration The Configuration (ala IConfiguration) instance.
		/// </summary>
		public ChannelMapper( IConfiguration configuration )
		: base(configuration)
		{
		}

		/// <summary>
		/// Eventually initializes this instance.
		/// @param config The initialization data.
		/// </summary>
		public void Initialize(IInitializationData config)
		{
		}

		/// <summary>
		/// Terminates this instance if initialized before.
		/// @paramconfig The initialization data.
		/// </summary>
		public void Terminate(IInitializationData config)
		{
			lock (m_DeviceChannelsToUpdate)
			{
				m_DeviceChannelsToUpdate.Clear();
				m_InsideDeviceChannelAddBlock = false;
			}
			if (m_Thread != null && m_Thread.IsAlive)
			{
				m_Thread.Join();
				m_Thread = null;
			}
		}

		/// <summary>
		/// Returns device channels for a given channel.
		/// </summary>
		/// <param name="channel"> The channel to look for. </param>
		/// <returns> all device channels for the channel. Empty list if nothing matched. </returns>
		public IList<IChannelBase> Channel2DeviceChannels(IChannel channel)
		{
			return ChannelId2DeviceChannels(channel == null ? 0 : channel.Id);
		}

		/// <summary>
		/// Returns device channels for a given channelId.
		/// </summary>
		/// <param name="channelId"> The channel id to look for. </param>
		/// <returns> Device channels for the specified channel id. Empty list if nothing matched. </returns>
		public IList<IChannelBase> ChannelId2DeviceChannels(int channelId)
		{
			IList<IChannelBase> inList = new List<IChannelBase>();
			if (channelId == 0)
				return inList;
			IChannelManager mgr = Configuration.ChannelManager;
			mgr.ChannelGetDeviceChannels(inList, typeof(DeviceChannel), channelId);

			List<IChannelBase> outList = SetupDeviceChannels(inList, false) as List<IChannelBase>;
			// sort to get available ones first
			outList.Sort(CompareDeviceChannels);
			// ordering is wrong, need to reverse it
			outList.Reverse();
			return outList;
		}

		/// <summary> gets a specific device channel and eventually maps it to current antenna configs.
		/// </summary>
		/// <param name="deviceChannelId"></param>
		public IDeviceChannel GetDeviceChannel(int deviceChannelId)
		{
			IChannelManager mgr = Configuration.ChannelManager;
			IDeviceChannel inChannel = mgr.DeviceChannelGet(deviceChannelId, typeof(DeviceChannel));
			if (inChannel == null)
				return null;
			IList<IChannelBase> inList = new List<IChannelBase>();
			inList.Add(inChannel);

			List<IChannelBase> outList = SetupDeviceChannels(inList, true) as List<IChannelBase>;
			if (outList.Count == 0)
				return null;
			outList.Sort(CompareDeviceChannels);
			outList.Reverse();
			return outList[0] as IDeviceChannel;
		}

		/// <summary>
		/// map a list of device channels to existing antenna configs
		/// </summary>
		/// <param name="deviceChannels">list of device channels</param>
		/// <param name="exactMatchesOnly">
		/// if true this method just returns device channels that are already mapped to antenna configs
		/// else, for every deviceChannel/antennaConfig pair that is tune compatible but not in database jet,
		/// a new device channel is created and added to the database.
		/// </param>
		/// <returns>list of mapped channels</returns>
		public IList<IChannelBase> SetupDeviceChannels(IList<IChannelBase> deviceChannels, bool exactMatchesOnly)
		{
			IList<IAntennaConfig> configs = GetAvailableAntennaConfigs(typeof(AntennaConfig));
			Dictionary<_TunerType, bool> supportedTuners = new Dictionary<_TunerType, bool>();
			List<IChannelBase> outList = new List<IChannelBase>();
			List<string> idStrList = new List<string>();

			// first pass get exact matches
			foreach (IDeviceChannel deviceChannel in deviceChannels)
			{
				if (!supportedTuners.ContainsKey(deviceChannel.TunerType))
				{
					supportedTuners[deviceChannel.TunerType] = true;
					// because of backwards compatibility add all compatible types
					_TunerType t = deviceChannel.TunerType;
					if (TunerHelper.HasCompatible(deviceChannel.TunerType, ref t))
						supportedTuners[t] = true;
				}
				foreach (AntennaConfig config in configs)
				{
					// if this config is comaptible add it to the result list as is
					if (__MatchExact(deviceChannel, config))
					{
						deviceChannel.AntennaConfig = config;
						outList.Add(deviceChannel);
						// store double entries
						String idStr = String.Format("{0}.{1}.{2}", deviceChannel.Device, deviceChannel.TunerType, deviceChannel.Antenna);
						idStrList.Add(idStr);
						break;
					}
				}
			}

			// if just exmacte matches are required return yet.
			if (exactMatchesOnly)
				return outList;

			// second pass, compare all device channels with all not yet mapped, 
			// but potentially usable antenna configs
			IChannelManager chMgr = Configuration.ChannelManager;
			List<IChannelBase> newChannels = new List<IChannelBase>();
			foreach (AntennaConfig config in configs)
			{
				// first filter out all incompatibles
				if (!supportedTuners.ContainsKey(config.TunerType))
					continue;

				foreach (IDeviceChannel deviceChannel in deviceChannels)
				{
					// just consider those that are not exact match yet
					String idStr = String.Format("{0}.{1}.{2}", config.PvrSourceName, deviceChannel.TunerType, config.AntennaCfg);
					if (idStrList.Contains(idStr) || !__Match(deviceChannel, config))
						continue;

					DeviceChannel newChannel = new DeviceChannel();
					newChannel.CopyFrom(deviceChannel);
					newChannel.Id = 0;
					newChannel.AntennaConfig = config;
					newChannel.Device = config.PvrSourceName;
					newChannel.Antenna = config.AntennaCfg;
					newChannel.State = DeviceChannelState.NotScanned;
					outList.Add(newChannel);
					newChannels.Add(newChannel);
				}
			}
			if (newChannels.Count > 0)
				chMgr.DeviceChannelsAdd(newChannels);
			return outList;
		}

		private static int CompareDeviceChannels(IChannelBase c1, IChannelBase c2)
		{
			IDeviceChannel ch1 = c1 as IDeviceChannel;
			IDeviceChannel ch2 = c2 as IDeviceChannel;
			if (ch1 == null)
				return ch2 == null ? 0 : -1;
			if (ch2 == null)
				return 1;

			// first order by availability
			if (ch1.Scrambled != ch2.Scrambled)
			{
				if (ch1.Scrambled == ScrambleMode.None)
					return 1;
				else if (ch2.Scrambled == ScrambleMode.None)
					return -1;
			}
			// second order by TunerType
			int p1 = tunerPrioList.IndexOf(ch1.TunerType);
			int p2 = tunerPrioList.IndexOf(ch2.TunerType);
			if (p1 == p2)
			{
				// third order by signalQuality and strength
				if (ch1.SignalQuality != ch2.SignalQuality)
				{
					if (ch1.SignalQuality > ch2.SignalQuality)
						return 1;
					else
						return -1;
				}
				if (ch1.SignalStrength != ch2.SignalStrength)
				{
					if (ch1.SignalStrength > ch2.SignalStrength)
						return 1;
					else
						return -1;
				}
				return 0;
			}
			if (p1 < p2)
				return -1;
			return 1;
		}

		/// <summary>
		/// Returns list of valid antenna configs. 
		/// The returned configuration does not uncessarily depend on the DVB Lnb configurations.
		/// Each config is associated with a device (PvrSourceName) plus a ChannelInputMapping 
		/// Derived classes may filter the whole AantennaConfig list found in database.
		/// </summary>
		/// <param name="antennaConfigClass">type of the antenna configs to create</param>
		/// <returns>list of antenna configurations.</returns>
		public IList<IAntennaConfig> GetAvailableAntennaConfigs(Type antennaConfigClass)
		{
			lock (this)
			{
				if (m_CachedAntennaConfigs == null || m_CachedAntennaConfigsType != antennaConfigClass)
				{
					IConfigurationManager cfgMgr = ConfigurationManager.Global;
					List<int> devIds = GetAvailableDeviceIds();

					IAntennaConfigManager mgr = Configuration.AntennaConfigManager;
					IAntennaConfigFilter filter = null;
					m_CachedAntennaConfigs = new List<IAntennaConfig>();
					mgr.Get(m_CachedAntennaConfigs, antennaConfigClass, filter);
					// remove antenna configs that are not part of the allowed devIds
					for (int i = m_CachedAntennaConfigs.Count - 1; i >= 0; i--)
					{
						IAntennaConfig config = m_CachedAntennaConfigs[i];
						if (devIds.IndexOf(config.DeviceConfigId) < 0 || Array.IndexOf<_AntennaType>(PvrDeviceHelper.GetAntennaTypes(config.TunerType), config.AntennaType) < 0)
							m_CachedAntennaConfigs.RemoveAt(i);
					}
					// in case of satellite, resolve refferenced antenna
					// dupclicate and way for more helper objects
					for (int i = m_CachedAntennaConfigs.Count - 1; i >= 0; i--)
					{
						AntennaConfig config = m_CachedAntennaConfigs[i] as AntennaConfig;
						if (config.AntennaType == _AntennaType.ANTENNA_TYPE_SAT)
						{
							IAntenna asset = cfgMgr.AntennaGet(config.AntennaId, typeof(Antenna));
							if (asset != null && asset.Lnbs != null)
							{
								// replicate the antennas to be used per lnb						
								IList<ILnb> lnbs = asset.Lnbs;
								if (asset.Lnbs.Count > 0)
									config.Lnb = asset.Lnbs[0];
								for (int j = 1; j < lnbs.Count; j++)
								{
									AntennaConfig cfg = Activator.CreateInstance(antennaConfigClass) as AntennaConfig;
									cfg.CopyFrom(config);
									cfg.Lnb = asset.Lnbs[j];
									m_CachedAntennaConfigs.Add(cfg);
								}
							}
						}
					}
					m_CachedAntennaConfigsType = antennaConfigClass;
				}
				return new List<IAntennaConfig>(m_CachedAntennaConfigs);
			}
		}

		/// <summary>
		/// returns all known devIds which are Available and Active.
		/// </summary>
		public List<int> GetAvailableDeviceIds()
		{
			IConfigurationManager cfgMgr = ConfigurationManager.Global;
			List<IDeviceConfig> devices = new List<IDeviceConfig>();
			cfgMgr.DevicesGet(devices, typeof(DeviceConfig));
			List<int> result = new List<int>();
			foreach (IDeviceConfig cfg in devices)
				if (((int)cfg.State & (int)(DeviceState.Available | DeviceState.Active)) == (int)(DeviceState.Available | DeviceState.Active))
					result.Add(cfg.Id);
			return result;
		}

		private bool __MatchExact(IDeviceChannel deviceChannel, IAntennaConfig antennaConfig)
		{
			return antennaConfig.PvrSourceName == deviceChannel.Device && __Match(deviceChannel, antennaConfig);
		}

		private bool __Match(IDeviceChannel deviceChannel, IAntennaConfig antennaConfig)
		{
			AntennaConfig config = antennaConfig as AntennaConfig;
			if (config.AntennaCfg == deviceChannel.Antenna && TunerHelper.IsCompatible(config.TunerType, deviceChannel.TunerType))
				return true;
			return false;
		}

		/// <summary>
		/// updates the Availablity flag of all virtualchannels in database
		/// depending on currently connected tuners and antennas
		/// </summary>
		private void UpdateVirtualChannelAvailability()
		{
			PTrace.D1("Start update...");
			IList<IAntennaConfig> antCfgList = GetAvailableAntennaConfigs(typeof(AntennaConfig));
			if (antCfgList.Count == 0)
				return;
			IChannelManager channelMgr = Configuration.ChannelManager;
			List<IChannelBase> channels = new List<IChannelBase>();
			channelMgr.ChannelsGet(channels, typeof(Channel), null);
			if (channels.Count == 0)
				return;
			Dictionary<int, int> allIds = new Dictionary<int, int>();
			foreach (IChannel channel in channels)
				allIds.Add(channel.Id, channel.Available);

			// for each available source / antenna config get pvr channels and match with virtualChannels
			List<int> unavailableIds = new List<int>();
			Dictionary<string, int> availSourceConfig = new Dictionary<string, int>();
			foreach (AntennaConfig antCfg in antCfgList)
			{
				string strKey = string.Format("{0}.{1}",antCfg.PvrSourceName,antCfg.AntennaCfg);
				if (availSourceConfig.ContainsKey(strKey))
					continue;
				availSourceConfig[strKey] = 1;
				int[] pvrChIds = channelMgr.GetChannelIds(antCfg.PvrSourceName, antCfg.AntennaCfg);
				foreach (int pvrChId in pvrChIds)
				{
					if (allIds.ContainsKey(pvrChId))
					{
						if (allIds[pvrChId] == 0)
							unavailableIds.Add(pvrChId);
						allIds.Remove(pvrChId);
					}
				}
			}
			// write result to channelMgr
			PTrace.D1("...write to channelManager (count={0})...", unavailableIds.Count + allIds.Count);
			if (unavailableIds.Count > 0)
				channelMgr.ChannelsUpdateAvailable(unavailableIds.ToArray(), 1);
			if (allIds.Count > 0)
				channelMgr.ChannelsUpdateAvailable(new List<int>(allIds.Keys).ToArray(), 0);
			PTrace.D1("...done.");
		}

		protected override void OnAntennasOrDevicesChanged()
		{
			lock (this)
			{
				m_CachedAntennaConfigs = null;
			}
			UpdateVirtualChannelAvailability();
		}

		protected override void OnDeviceChannelChanged(object sender , TV.Events.DataChangedEventArgs e)
		{
			try
			{
				switch (e.Action)
				{
					case DataChangedAction.Add:
						lock (m_DeviceChannelsToUpdate)
						{
							foreach (IDeviceChannel deviceChannel in e.NewItems)
								m_DeviceChannelsToUpdate.Add(deviceChannel);
						}
						m_InsideDeviceChannelAddBlock = true;
						if (m_Thread == null || !m_Thread.IsAlive)
						{
							m_Thread = new Thread(UpdateDeviceChannel);
							m_Thread.Start();
						}
						break;
					case DataChangedAction.Update:
						break;
					case DataChangedAction.Remove:
						break;
					case DataChangedAction.Refresh:
						break;
					case DataChangedAction.Batch:
						break;
					case DataChangedAction.Reset:
						break;
				}
			}
			catch (Exception ex)
			{
				PTrace.DERR(ex.ToString());
			}
		}



		public void UpdateDeviceChannel()
		{
			while (true)
			{
				if (m_InsideDeviceChannelAddBlock)
				{
					m_InsideDeviceChannelAddBlock = false;
					Thread.Sleep(100);
				}
				else
				{
					IList<IChannelBase> deviceChannels = new List<IChannelBase>();
					lock (m_DeviceChannelsToUpdate)
					{
						foreach (IDeviceChannel deviceChannel in m_DeviceChannelsToUpdate)
							deviceChannels.Add(deviceChannel);
						m_DeviceChannelsToUpdate.Clear();
					}
					if (deviceChannels.Count == 0)
						return;
					SetupDeviceChannels(deviceChannels, false);
				}
			}
		}

		private static List<_TunerType> tunerPrioList = new List<_TunerType>
																				{
																					_TunerType.TUNER_TYPE_DVBC,
																					_TunerType.TUNER_TYPE_DVBC_PCLE,
																					_TunerType.TUNER_TYPE_DVBT_NXT,
																					_TunerType.TUNER_TYPE_DVBT_NXT_PCLE,
																					_TunerType.TUNER_TYPE_DVBT_PCLE,
																					_TunerType.TUNER_TYPE_DVBS2,
																					_TunerType.TUNER_TYPE_ATSC_PCLE,
																				};
		private System.Threading.Thread m_Thread;
		private List<IChannelBase> m_DeviceChannelsToUpdate = new List<IChannelBase>();
		private bool m_InsideDeviceChannelAddBlock = false;
		private List<IAntennaConfig> m_CachedAntennaConfigs;
		private Type m_CachedAntennaConfigsType;
	}
}
