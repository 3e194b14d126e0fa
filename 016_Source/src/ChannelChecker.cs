using System;
using System.Collections.Generic;

using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.PvrManager;
using WELTETIX.QUASL;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// Answers whether channels, players and EPG decoders can be served by the present devices,
  /// caching answers until acquisition, antenna/device or device-channel changes reset them.
  /// </summary>
  public class ChannelChecker : Configured, IChannelChecker, IDisposable
  {
    private IPlayer m_CachedPlayer;
    private Dictionary<string, int> m_CacheDeviceNames = new Dictionary<string, int>();
    private Dictionary<int, bool> m_CacheChannels = new Dictionary<int, bool>();
    private Dictionary<ChannelType, bool> m_CacheIsPlayerAvailable = new Dictionary<ChannelType, bool>();

    public ChannelChecker(IConfiguration configuration)
      : base(configuration)
    {
      // Released in Dispose; until then the PVR manager's event keeps this instance reachable.
      Configuration.PvrManager.AcquisitionStateChanged += OnAcquisitionStateChanged;
    }

    public void Dispose()
    {
      Configuration.PvrManager.AcquisitionStateChanged -= OnAcquisitionStateChanged;
    }

    public bool IsAvailable(IChannelBase channelBase, IPlayer player)
    {
      if (channelBase == null)
        return false;

      IDeviceChannel dc;
      IInputChannel ic;
      IChannel c;

      lock (this)
      {
        // Rebuilds the device-name cache when the player changes or the cache is empty; with no
        // sources at all, every call queries the PVR manager again.
        __CacheUpdate(player);

        // bail out early if there are no sources at all
        if (m_CacheDeviceNames.Count == 0)
          return false;

        // 1) we have a DeviceChannel
        dc = channelBase as IDeviceChannel;
        if (dc != null)
          return m_CacheDeviceNames.ContainsKey(dc.Device);

        // 2) we have an InputChannel
        ic = channelBase as IInputChannel;
        if (ic != null)
          return m_CacheDeviceNames.ContainsKey(ic.DeviceName);

        // 3) we have a Channel, meaning we know that it's name and all but not
        // which device will receive the signal
        // => try to find any device channel that would receive it
        // and whether this device channel is connected to a device
        c = channelBase as IChannel;
        if (c != null)
        {
          // Both true and false results are cached per channel id; only a Channels reset or a
          // player change clears them.
          if (m_CacheChannels.ContainsKey(c.Id))
            return m_CacheChannels[c.Id];

          IList<IChannelBase> dcs = Configuration.ChannelMapper.Channel2DeviceChannels(c);
          if (dcs.Count == 0)
          {
            m_CacheChannels[c.Id] = false;
            return false;
          }

          // Every entry from Channel2DeviceChannels must be an IDeviceChannel, otherwise the cast
          // throws out of this method.
          foreach (IDeviceChannel i in dcs)
          {
            string device = i.Device;
            if (m_CacheDeviceNames.ContainsKey(device))
            {
              m_CacheChannels[c.Id] = true;
              return true;
            }
          }

          m_CacheChannels[c.Id] = false;
        }
      }

      // Other channel-base kinds end here with false and are not cached.
      return false;
    }

    /// <summary>
    /// Counts distinct source names, not configs: two TV configs on source "A" and one on "B" give
    /// 2.
    /// </summary>
    public int GetAvailableDevices(ChannelType type)
    {
      // compose raw list of devices matching the specified type
      IList<IAntennaConfig> acs = Configuration.ChannelMapper.GetAvailableAntennaConfigs(typeof(AntennaConfig));
      Dictionary<string, int> matches = new Dictionary<string, int>();
      foreach (AntennaConfig ac in acs)
      {
        if ((!matches.ContainsKey(ac.PvrSourceName)) && (__MatchType(ac, type)))
          matches.Add(ac.PvrSourceName, 1);
      }
      return matches.Count;
    }

    #region PlayerAvailable caching

    /// <summary>
    /// False answers are cached too; any cache reset clears this map.
    /// </summary>
    public bool IsPlayerAvailable(ChannelType type)
    {
      if (!m_CacheIsPlayerAvailable.ContainsKey(type))
      {
        m_CacheIsPlayerAvailable[type] = InternalIsPlayerAvailable(type);
      }
      return m_CacheIsPlayerAvailable[type];
    }

    /// <summary>
    /// Check if it's theory a player available
    /// But there could be currently no signal for him
    /// 
    /// Uses the OnAcquisitionStateChanged to clear the cache, therefor hardware may be changed
    /// </summary>
    /// <param name="type">channel type the player has to support</param>
    private bool InternalIsPlayerAvailable(ChannelType type)
    {
      // compose raw list of devices matching the specified type
      IList<IAntennaConfig> acs = Configuration.ChannelMapper.GetAvailableAntennaConfigs(typeof(AntennaConfig));
      // Available means some matching player is idle or already playing a channel of the requested
      // type; errors are logged and count as unavailable.
      List<PvrMgrObjDesc> matches = new List<PvrMgrObjDesc>();
      foreach (AntennaConfig ac in acs)
      {
        if (__MatchType(ac, type))
          matches.Add(new PvrMgrObjDesc(ac.PvrSourceName, (int)ac.TunerType));
      }

      // bail out early if there are no sources at all
      if (matches.Count == 0)
        return false;

      IPvrManager pvrMgr = Configuration.PvrManager;
      // Unlock runs in finally, so the early returns inside the loop still release the manager.
      pvrMgr.Lock();

      try
      {
        GetObjFlags capabilitiesMask = GetObjFlags.Capabilities; // only interested in capabilities
        capabilitiesMask |= GetObjFlags.InUse;                   // this is very important as otherwise playback access would deadlock
        IList<IPlayer> players = pvrMgr.GetPlayers(matches, uint.MaxValue, capabilitiesMask);
        foreach(IPlayer p in players)
        {
          IChannelBase c = p.CurrentChannelOfRunningDevice;
          if (c == null) // not streaming
            return true;
          // have to decide by the type ...
          if (type == ChannelType.Tv && c.ChannelType == ChannelType.Tv)
            return true;
          if (type == ChannelType.Radio && c.ChannelType == ChannelType.Radio)
            return true;
        }

      }
      catch (Exception ex)
      {
        PTrace.DERR(ex.ToString());
      }
      finally
      {
        pvrMgr.Unlock();
      }
      return false;
    }

    #endregion

    #region EpgDecoderAvailable

    /// <summary>
    /// Only DVB sources are asked; the result is true if any decoder with EPG decoding is not
    /// acquired.
    /// </summary>
    public bool IsEpgDecoderAvailable()
    {
      // compose raw list of devices matching the specified type
      IList<IAntennaConfig> acs = Configuration.ChannelMapper.GetAvailableAntennaConfigs(typeof(AntennaConfig));
      List<PvrMgrObjDesc> matches = new List<PvrMgrObjDesc>();
      foreach (AntennaConfig ac in acs)
      {
        if(TunerHelper.IsDvb(ac.TunerType))
          matches.Add(new PvrMgrObjDesc(ac.PvrSourceName, (int)ac.TunerType));
      }

      if (matches.Count == 0)
        return false;

      IPvrManager pvrMgr = Configuration.PvrManager;
      pvrMgr.Lock();

      try
      {
        GetObjFlags capabilitiesMask = GetObjFlags.Capabilities; // only interested in capabilities
        capabilitiesMask |= GetObjFlags.InUse;                   // this is very important as otherwise playback access would deadlock
        IList<IEpgDecoder> dcs = pvrMgr.GetEpgDecoders(matches, uint.MaxValue, capabilitiesMask);
        foreach (IEpgDecoder dc in dcs)
        {
          if (dc.IsAcquired == false && (dc.Capabilities & PvrMgrObjCaps.PvrMgrObjCap_EpgDecoding) == PvrMgrObjCaps.PvrMgrObjCap_EpgDecoding)
            return true;
        }

      }
      catch (Exception ex)
      {
        PTrace.DERR(ex.ToString());
      }
      finally
      {
        pvrMgr.Unlock();
      }

      return false;
    }

    #endregion

    /// <summary>
    /// Each source is counted once per category and once in the total: source "A" for TV and radio
    /// plus "B" for radio only gives 1, 2 and 2.
    /// </summary>
    public void GetAvailableDevices(out int tvTypeCount, out int radioTypeCount, out int totalCount)
    {
      tvTypeCount = 0;
      radioTypeCount = 0;
      totalCount = 0;

      IList<IAntennaConfig> acs = Configuration.ChannelMapper.GetAvailableAntennaConfigs(typeof(AntennaConfig));

      Dictionary<string, int> total = new Dictionary<string, int>();
      Dictionary<string, int> tvType = new Dictionary<string, int>();
      Dictionary<string, int> radioType = new Dictionary<string, int>();
      bool add;
      foreach (AntennaConfig ac in acs)
      {
        add = false;

        if ((__MatchType(ac, ChannelType.Tv)) && (!tvType.ContainsKey(ac.PvrSourceName)))
        {
          tvType.Add(ac.PvrSourceName, 1);
          add = true;
        }

        if ((__MatchType(ac, ChannelType.Radio)) && (!radioType.ContainsKey(ac.PvrSourceName)))
        {
          radioType.Add(ac.PvrSourceName, 1);
          add = true;
        }

        if ((add) && (!total.ContainsKey(ac.PvrSourceName)))
        {
          total.Add(ac.PvrSourceName, 1);
        }
      }
      tvTypeCount = tvType.Count;
      radioTypeCount = radioType.Count;
      totalCount = total.Count;
      Console.WriteLine(string.Format("GetAvailableDevices Tv: {0}  Radio: {1}   Total: {2}", tvTypeCount, radioTypeCount, totalCount));
    }

    /// <summary>
    /// Types other than Radio and Tv match nothing.
    /// </summary>
    private bool __MatchType(IAntennaConfig ac, ChannelType type)
    {
      switch (type)
      {
        case ChannelType.Radio: return TunerHelper.IsRadio(ac.TunerType);
        case ChannelType.Tv: return TunerHelper.IsTv(ac.TunerType);
      }
      return false;
    }

    #region Caching Stuff
      
    /// <summary>
    /// parts of the cache to reset
    /// </summary>
    [Flags]
    private enum ResetFlags
    {
      /// <summary>reset nothing</summary>
      None = 0,
      /// <summary>reset player</summary>
      Player = 1,
      /// <summary>reset device names</summary>
      Devices = 2,
      /// <summary>reset list of device names per channel</summary>
      Channels = 4,
      /// <summary>reset all</summary>
      All = ~0
    }

    #region Caching Methods

    private void __CacheUpdate(IPlayer player)
    {
      // setup cache entries
      if ((player != m_CachedPlayer) || (m_CacheDeviceNames.Count == 0))
      {
        // Assigned before the reset, which leaves m_CachedPlayer alone because it omits the Player
        // flag.
        m_CachedPlayer = player;
        __ResetChaches();
        if (player != null && (player.Capabilities & PvrMgrObjCaps.PvrMgrObjCap_EpgDecoding) == PvrMgrObjCaps.PvrMgrObjCap_EpgDecoding)
        {
          string name = player.DeviceName;
          // Add cannot collide here because the reset just cleared the device names; the PVR pass
          // below skips names already present.
          m_CacheDeviceNames.Add(name, 1);
        }
        __CacheUpdateFromPvr();
      }
    }

    private void __CacheUpdateFromPvr()
    {
      IPvrManager pvrMgr = Configuration.PvrManager;
      pvrMgr.Lock();
      try
      {
        GetObjFlags capabilitiesMask = GetObjFlags.Capabilities; // only interested in capabilities
        capabilitiesMask |= GetObjFlags.WasOpened;               // the actual scanning may not be the goal, but preparing a scan is
        IList<IPlayer> players = pvrMgr.GetPlayers(null, uint.MaxValue, capabilitiesMask);
        string name;
        foreach (IPlayer p in players)
        {
          name = p.DeviceName;
          if (!m_CacheDeviceNames.ContainsKey(name))
            m_CacheDeviceNames.Add(name, 0);
          // Only names are kept; each player is disposed right after its name is read.
          p.Dispose();
        }
      }
      catch (Exception ex)
      {
        PTrace.DERR(ex.ToString());
      }
      finally
      {
        pvrMgr.Unlock();
      }
    }

    protected override void OnAntennasOrDevicesChanged()
    {
      // All also drops the cached player, so the next IsAvailable rebuilds everything.
      __ResetChaches(ResetFlags.All);
    }

    protected override void OnDeviceChannelChanged(object sender, WELTETIX.TV.Events.DataChangedEventArgs e)
    {
      try
      {
        switch (e.Action)
        {
          case WELTETIX.TV.Events.DataChangedAction.Add:// new device channel
          case WELTETIX.TV.Events.DataChangedAction.Delete:// deleted device channel
          case WELTETIX.TV.Events.DataChangedAction.Reset:
            // Updates leave cached channel results in place; only Add, Delete and Reset clear
            // them.
            __ResetChaches(ResetFlags.Channels);
            break;
          case WELTETIX.TV.Events.DataChangedAction.Update:
            break;
        }
      }
      catch (Exception ex)
      {
        PTrace.DERR(ex.ToString());
      }
    }

    private void OnAcquisitionStateChanged(IPvrMgrObj obj, AcquisitionReason reason)
    {
      PvrMgrObjCaps capsMask = PvrMgrObjCaps.PvrMgrObjCap_EpgDecoding
                             | PvrMgrObjCaps.PvrMgrObjCap_Playback
                             | PvrMgrObjCaps.PvrMgrObjCap_PlaybackLive;

      // The cached player is kept; device names, channel results and player availability are
      // cleared.
      if ((obj.Capabilities & capsMask) != 0)
        __ResetChaches();
    }
    #endregion

    private void __ResetChaches(ResetFlags flags)
    {
      // Monitor locks are reentrant, so this also runs when called from inside IsAvailable's lock.
      lock (this)
      {
        if ((flags & ResetFlags.Player) != 0)
          m_CachedPlayer = null;
        if ((flags & ResetFlags.Devices) != 0)
          m_CacheDeviceNames.Clear();
        if ((flags & ResetFlags.Channels) != 0)
          m_CacheChannels.Clear();
        // Cleared on every call, whatever the flags, even None.
        m_CacheIsPlayerAvailable.Clear();
      }
    }

    private void __ResetChaches()
    {
      __ResetChaches(ResetFlags.Devices | ResetFlags.Channels);
    }

    #endregion
  }
}
