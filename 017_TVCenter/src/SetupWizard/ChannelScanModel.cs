/*
 * Drives the setup wizard's channel scan. It runs a hardware scanner for each antenna group,
 * merges the channels found into the stored device channels, saves them, and writes an XML report.
 * UpdateScanners groups the valid antenna configurations into Scanner objects. StartScan then
 * clears the per-scan collections and calls StartScanners, which links each idle enabled scanner
 * to a PVR scanner, loads the stored channels for its tuner and antenna, and runs it. As each
 * scanner finishes, OnScannerDone collects its channels and calls StartScanners again. Once no
 * scanner is active, OnScanEnd merges and saves the results and sets the state to Done. The
 * scanner list and the per-scan collections are shared under lock(this).
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.TV.PvrManager;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.IO;
using WELTETIX.QUASL;
using WELTETIX.WPFCore;

namespace TvApp.SetupWizard
{
  public class ChannelScanModel : ViewModel, IDisposable
  {
    public ChannelScanModel()
    {
      m_Scanners = new ScannerCollection();

      // Each command forwards to the public member of the same name, so bound buttons and direct
      // calls behave alike.
      RegisterCommand(CommandResetScanState,
        param => { ResetScanState(); });
      RegisterCommand(CommandToggleScanStartStop,
        param => CanToggleScanStartStop,
        param => ToggleScanStartStop());
      RegisterCommand(CommandStartScan,
        param => CanStartScan,
        param => StartScan());
      RegisterCommand(CommandStopScan,
        param => CanStopScan,
        param => StopScan());

      // The scanner list is built as soon as the model is created, so HasScanners is already valid
      // for the first binding.
      UpdateScanners();
    }

    ~ChannelScanModel()
    {
      Dispose(false);
      GC.SuppressFinalize(this);
    }

    public void Dispose()
    {
      Dispose(true);
    }

    public CountryInfo[] CountryInfos
    {
      get
      {
        return CountryHelper.Global.CountryInfos;
      }
    }

    public ScannerCollection Scanners
    {
      get
      {
        return m_Scanners;
      }
    }

    public bool HasScanners
    {
      get
      {
        return m_Scanners.Count > 0;
      }
    }

    /// <summary>
    /// When true, stored channels that this scan did not find are kept instead of being deleted in
    /// SaveDeviceChannels.
    /// </summary>
    public bool AdditiveScan { get; set; }

    #region Operations

    public static RoutedCommand CommandResetScanState = new RoutedCommand();

    public static RoutedCommand CommandToggleScanStartStop = new RoutedCommand();

    public static RoutedCommand CommandStartScan = new RoutedCommand();

    public static RoutedCommand CommandStopScan = new RoutedCommand();

    public ModelScanState ModelScanState
    {
      get
      {
        return m_ModelScanState;
      }
      private set
      {
        // Besides ModelScanState, the setter raises change events for the flags derived from it,
        // because those flags have no setters of their own.
        if (m_ModelScanState != value)
        {
          m_ModelScanState = value;
          OnPropertyChanged("ModelScanState");
          OnPropertyChanged("IsIdle");
          OnPropertyChanged("IsScanning");
          OnPropertyChanged("IsDone");
          OnPropertyChanged("CanConfigure");
        }
      }
    }

    public bool IsIdle
    {
      get
      {
        return ModelScanState == ModelScanState.Idle;
      }
    }

    public bool IsScanning
    {
      get
      {
        return ModelScanState == ModelScanState.Scanning;
      }
    }

    public bool IsDone
    {
      get
      {
        return ModelScanState == ModelScanState.Done;
      }
    }

    public bool CanConfigure
    {
      get
      {
        return !IsScanning;
      }
    }

    /// <summary>
    /// True when the channel mapper offers at least one AntennaConfigEx, whatever the current scan
    /// state.
    /// </summary>
    public static bool NeedsChannelScan
    {
      get
      {
        IList<IAntennaConfig> antennaConfigs = App.Current.TvContext.Configuration.ChannelMapper.
          GetAvailableAntennaConfigs(typeof(AntennaConfigEx));

        return antennaConfigs.Count > 0;
      }
    }

    public void ResetScanState()
    {
      if (IsScanning)
      {
        StopScan();
      }

      // Stopping first lets any partial results be saved before the state falls back to Idle.
      ModelScanState = ModelScanState.Idle;
    }

    public bool CanToggleScanStartStop
    {
      get
      {
        if (!IsScanning)
        {
          return CanStartScan;
        }
        else
        {
          return CanStopScan;
        }
      }
    }

    public void ToggleScanStartStop()
    {
      if (IsScanning)
      {
        StopScan();
      }
      else
      {
        StartScan();
      }
    }

    public bool CanStartScan
    {
      get
      {
        return HasEnabledScanners && !IsScanning;
      }
    }

    public void StartScan()
    {
      if (IsScanning)
      {
        return;
      }

      // The per-scan collections are created fresh on every start. OnScanEnd sets them back to
      // null, and GetScanResults drops results while the new-channel list is null.
      m_DeviceChannelsAffected = new Dictionary<string,int>();
      m_DeviceChannels = new Dictionary<string,List<IDeviceChannel>>();
      m_NewDeviceChannels = new List<IDeviceChannel>();

      foreach (Scanner scanner in m_Scanners)
      {
        scanner.Reset();
      }
      
      StartScanners();

      // If no scanner could be started, StartScanners has already called OnScanEnd and set the
      // state to Done, and this line then overwrites it with Scanning.
      ModelScanState = ModelScanState.Scanning;
    }

    public bool CanStopScan
    {
      get
      {
        return IsScanning;
      }
    }

    public void StopScan()
    {
      StopScanners();
    }

    private void Dispose(bool isDisposing)
    {
      // Disposing, whether through Dispose or the finalizer, stops any running scan.
      StopScan();
    }
    #endregion

    /// <summary>
    /// Builds one Scanner per antenna GroupId, holding all valid configurations of that group. For
    /// example, configs in groups A, A and B give two scanners, the first with two configs.
    /// </summary>
    public void UpdateScanners()
    {
      m_Scanners.Clear();

      IList<IAntennaConfig> antennaConfigs = App.Current.TvContext.Configuration.ChannelMapper.
        GetAvailableAntennaConfigs(typeof(AntennaConfigEx));

      Dictionary<string, Scanner> scannerGroups = new Dictionary<string, Scanner>();
      foreach (AntennaConfigEx antennaConfig in antennaConfigs)
      {
        if (antennaConfig.IsValid)
        {
          if (!scannerGroups.ContainsKey(antennaConfig.GroupId))
          {
            scannerGroups[antennaConfig.GroupId] = new Scanner(true, true);
          }

          scannerGroups[antennaConfig.GroupId].AntennaConfigs.Add(antennaConfig);
        }
      }

      foreach (Scanner scanner in scannerGroups.Values)
      {
        // Enable changes are watched so the cached HasEnabledScanners, and with it CanStartScan,
        // stays current.
        scanner.PropertyChanged += OnScannerPropertyChanged;

        m_Scanners.Add(scanner);
      }

      UpdateHasEnabledScanners();

      OnPropertyChanged("HasScanners");
    }

    /// <summary>
    /// Links the scanner to the first PVR scanner that matches one of its antenna configurations by
    /// source name and tuner type. An available scanner ends the search at once. A used one is only
    /// kept if nothing is found yet, so a later config's available scanner replaces it.
    /// </summary>
    public void InitializeScanner(Scanner scanner)
    {
      lock (this)
      {
        IPvrManager pvrManager = App.Current.TvContext.Configuration.PvrManager;

        // The PVR manager stays locked for the whole lookup; if nothing matches, the scanner stays
        // uninitialized and StartScanners skips it.
        pvrManager.Lock();

        IScanner pvrScanner = null;
        AntennaConfigEx scannerAntennaConfig = null;

        foreach (AntennaConfigEx antennaConfig in scanner.AntennaConfigs)
        {
          PvrMgrObjDesc desc = new PvrMgrObjDesc(antennaConfig.PvrSourceName, (int)antennaConfig.TunerType);
          const GetObjFlags flags = GetObjFlags.GETOBJ_BYNAME | GetObjFlags.GETOBJ_BYTYPE | GetObjFlags.GETOBJ_AVAIL;
          IList<IScanner> scanners = pvrManager.GetScanners(desc, 1, flags);
          if (scanners.Count > 0)
          {
            scannerAntennaConfig = antennaConfig;
            pvrScanner = scanners[0];
            break;
          }

          if (pvrScanner == null)
          {
            const GetObjFlags flags2 = GetObjFlags.GETOBJ_BYNAME | GetObjFlags.GETOBJ_BYTYPE | GetObjFlags.GETOBJ_USED;
            scanners = pvrManager.GetScanners(desc, 1, flags2);
            if (scanners.Count > 0)
            {
              scannerAntennaConfig = antennaConfig;
              pvrScanner = scanners[0];
            }
          }
        }

        if (pvrScanner != null)
        {
          scanner.Initialize(pvrScanner, scannerAntennaConfig);
        }

        pvrManager.Unlock();
      }
    }

    private void OnScannerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsEnabled")
      {
        UpdateHasEnabledScanners();
      }
    }

    /// <summary>
    /// Starts every enabled idle scanner that has, or can get, a PVR scanner. It is called from
    /// StartScan and again after each scanner finishes, so it picks up only scanners still idle.
    /// </summary>
    private void StartScanners()
    {
      ScannerCollection activeScanners = new ScannerCollection();

      lock (this)
      {
        foreach (Scanner scanner in m_Scanners)
        {
          if (scanner.IsEnabled &&
            scanner.ScanState == ScanState.Idle)
          {
            if (scanner.PvrScanner == null)
            {
              InitializeScanner(scanner);
            }

            if (scanner.PvrScanner != null)
            {
              // The stored channels for this tuner and antenna must be loaded before the scan
              // runs, so that AddToDeviceChannels can match new results against them.
              UpdateAffectedDeviceChannels(scanner.AntennaConfig);

              scanner.Done += OnScannerDone;

              activeScanners.Add(scanner);
            }
          }
        }
      }

      // Scanners are run after the lock is released, so a scanner that finishes at once can
      // re-enter this model through OnScannerDone without waiting on the loop.
      foreach (Scanner scanner in activeScanners)
      {
        scanner.Run();
      }

      // If nothing could be started, the scan ends here at once.
      CheckForScanEnd();
    }

    private void StopScanners()
    {
      lock(this)
      {
        foreach (Scanner scanner in m_Scanners)
        {
          if (scanner.IsEnabled &&
            scanner.ScanState != ScanState.Done)
          {
            // The Done handler is detached first, so an aborted scanner's results are not
            // collected a second time through OnScannerDone.
            scanner.Done -= OnScannerDone;

            // Partial results are gathered before Abort and Terminate, so a stopped scan still
            // saves what it found.
            GetScanResults(scanner);

            scanner.Abort();
            scanner.Terminate();
          }
        }
      }

      CheckForScanEnd();
    }

    private void OnScannerDone(Scanner scanner)
    {
      // Results must be read before Terminate releases the scanner; StartScanners then moves on to
      // any scanners still waiting.
      GetScanResults(scanner);

      scanner.Done -= OnScannerDone;
      scanner.Terminate();

      StartScanners();
    }

    private void CheckForScanEnd()
    {
      if (!HasActiveScanners)
      {
        OnScanEnd();
      }
    }

    private void OnScanEnd()
    {
      // The null check makes OnScanEnd merge and save only once per scan; a later call only sets
      // the state to Done again.
      lock(this)
      {
        if (m_NewDeviceChannels != null)
        {
          AddToDeviceChannels(m_NewDeviceChannels);
          // SaveDeviceChannels also writes the log, which reads m_DeviceChannels, so the
          // collections are cleared only after it returns.
          SaveDeviceChannels();

          m_DeviceChannelsAffected = null;
          m_DeviceChannels = null;
          m_NewDeviceChannels = null;
        }
      }

      ModelScanState = ModelScanState.Done;
    }

    private bool HasActiveScanners
    {
      get
      {
        int numActiveScanners = 0;
        lock (this)
        {
          foreach (Scanner scanner in m_Scanners)
          {
            // A scanner counts as active while it is scanning, or while it is idle but already has
            // a PVR scanner and so is still due to run; an idle scanner with no PVR scanner does
            // not block the end.
            if (scanner.IsEnabled && (((scanner.ScanState == ScanState.Idle) && (scanner.PvrScanner != null)) || (scanner.ScanState == ScanState.Scanning)))
            {
              numActiveScanners++;
            }
          }
        }

        return numActiveScanners > 0;
      }
    }

    /// <summary>
    /// Cached value, recomputed only through UpdateHasEnabledScanners; the setter raises no change
    /// event.
    /// </summary>
    private bool HasEnabledScanners
    {
      get
      {
        return m_HasEnabledScanners;
      }
      set
      {
        if (m_HasEnabledScanners != value)
        {
          m_HasEnabledScanners = value;
        }
      }
    }

    private void UpdateHasEnabledScanners()
    {
      foreach (Scanner scanner in m_Scanners)
      {
        if (scanner.IsEnabled)
        {
          HasEnabledScanners = true;
          return;
        }
      }

      HasEnabledScanners = false;
    }

    private void GetScanResults(Scanner scanner)
    {
      // Results from several scanners all go into the new-channel list; OnScanEnd merges them at
      // the end.
      IList<IDeviceChannel> deviceChannels = scanner.GetChannels(false);
      if (deviceChannels.Count > 0)
      {
        lock (this)
        {
          if (m_NewDeviceChannels != null)
          {
            m_NewDeviceChannels.AddRange(deviceChannels);
          }
        }
      }
    }

    private void UpdateAffectedDeviceChannels(WELTETIX.TV.Configuration.AntennaConfig antennaConfig)
    {
      // The key joins tuner type and antenna id, such as "<tuner>|<antenna id>". Stored channels
      // are loaded only the first time a key is seen, and the counter records how many scanners
      // share that key.
      string key = string.Concat(antennaConfig.TunerType.ToString(), "|", antennaConfig.AntennaId.ToString());

      lock (m_DeviceChannels)
      {
        if (!m_DeviceChannelsAffected.ContainsKey(key))
        {
          m_DeviceChannelsAffected.Add(key, 0);

          ChannelFilter filter = new ChannelFilter();
          filter.Operand = FilterOperand.AND;
          filter.Tuner = antennaConfig.TunerType;
          filter.Antenna = antennaConfig.AntennaCfg;

          IChannelManager channelManager = App.Current.TvContext.ChannelManager;

          List<IDeviceChannel> deviceChannels = new List<IDeviceChannel>();
          // Stored channels come back as TaggedDeviceChannel objects, whose Tag starts as Unknown,
          // the enum's first value. Any channel still Unknown after the merge is deleted in
          // SaveDeviceChannels.
          channelManager.DeviceChannelsGet(deviceChannels, typeof(TaggedDeviceChannel), filter);
          foreach (IDeviceChannel deviceChannel in deviceChannels)
          {
            string chKey = ChannelHelper.GetUniqueKey(deviceChannel);
            if (!m_DeviceChannels.ContainsKey(chKey))
            {
              m_DeviceChannels.Add(chKey, new List<IDeviceChannel>());
            }
            m_DeviceChannels[chKey].Add(deviceChannel);
          }
        }

        m_DeviceChannelsAffected[key]++;
      }
    }

    /// <summary>
    /// Merges scan results into m_DeviceChannels by unique key. A stored entry with the same tuner,
    /// device and antenna takes over the new data and becomes Modified. A result that matches no
    /// stored entry is added to the list and, not being tagged, is later saved as Added.
    /// </summary>
    private void AddToDeviceChannels(List<IDeviceChannel> newDeviceChannels)
    {
      foreach (IDeviceChannel newDeviceChannel in newDeviceChannels)
      {
        string chKey = ChannelHelper.GetUniqueKey(newDeviceChannel);

        // Every scanned channel, whether merged or added, is stored as NotTunable.
        newDeviceChannel.State = DeviceChannelState.NotTunable;

        if (!m_DeviceChannels.ContainsKey(chKey))
        {
          m_DeviceChannels.Add(chKey, new List<IDeviceChannel>());
          m_DeviceChannels[chKey].Add(newDeviceChannel);
        }
        else
        {
          bool updated = false;

          // Update any matching devicechannels
          foreach (IDeviceChannel deviceChannel in m_DeviceChannels[chKey])
          {
            if (IsUpdate(deviceChannel, newDeviceChannel))
            {
              updated = true;

              TaggedDeviceChannel tdc = deviceChannel as TaggedDeviceChannel;
              if (tdc != null)
              {
                tdc.Tag = TaggedDeviceChannel.TagType.Modified;
              }

              deviceChannel.CopyFrom(newDeviceChannel);

              deviceChannel.State = DeviceChannelState.NotTunable; 
            }

            // A tagged entry carries the stored Id that later updates and deletes depend on. If
            // the copy has cleared it, the merge stops with an exception.
            if (deviceChannel.Id == 0 && deviceChannel is TaggedDeviceChannel)
            {
              throw new Exception("deviceChannel.CopyFrom reset ID prop => need to save/restore it!");
            }
          }

          if (!updated)
          {
            m_DeviceChannels[chKey].Add(newDeviceChannel);
          }
        }
      }
    }

    private bool IsUpdate(IDeviceChannel dc, IDeviceChannel newDC)
    {
      return 
        dc.TunerType == newDC.TunerType &&
        dc.Device == newDC.Device &&
        dc.Antenna == newDC.Antenna;
    }

    /// <summary>
    /// Sorts the merged channels by tag and applies them through the channel manager. For example,
    /// 2 Unknown, 3 untagged and 1 Modified give Add 3, Del 2 and Modified 1 in the trace. The two
    /// deletions are applied only when AdditiveScan is false, although the counter still counts
    /// them.
    /// </summary>
    private void SaveDeviceChannels()
    {
      PTrace.D1("Scan save results for {0} deviceChannels", m_DeviceChannels.Count);
      IChannelManager channelManager = App.Current.TvContext.ChannelManager;

      List<int> deleteList = new List<int>();
      List<IChannelBase> addList = new List<IChannelBase>();
      int added = 0;
      int deleted = 0;
      int modified = 0;
      int verified = 0;
      foreach (List<IDeviceChannel> deviceChannels in m_DeviceChannels.Values)
      {
        foreach (IDeviceChannel deviceChannel in deviceChannels)
        {
          TaggedDeviceChannel tdc = deviceChannel as TaggedDeviceChannel;
          // Entries that are not TaggedDeviceChannel came from the scan and had no stored match,
          // so they are treated as new.
          TaggedDeviceChannel.TagType tag = (tdc != null) ? tdc.Tag : TaggedDeviceChannel.TagType.Added;

          switch (tag)
          {
            case TaggedDeviceChannel.TagType.Unknown:
              deleted++;
              deleteList.Add(deviceChannel.Id);
              break;
            case TaggedDeviceChannel.TagType.Added:
              added++;
              addList.Add(deviceChannel);
              break;
            case TaggedDeviceChannel.TagType.Modified:
              modified++;
              channelManager.DeviceChannelUpdate(deviceChannel);
              break;
            // A Deleted tag also ends up here, so it is counted as verified and nothing is
            // changed.
            case TaggedDeviceChannel.TagType.Verified:
            default:
              verified++;
              break;
          }
        }
      }

      if (addList.Count > 0)
      {
        channelManager.DeviceChannelsAdd(addList);
      }

      if (!AdditiveScan && deleteList.Count > 0)
      {
        channelManager.DeviceChannelsDelete(deleteList.ToArray());
      }

      PTrace.D1("Scan save results: Add:{0}, Del:{1}, Modified:{2}, Verified:{3}", added, deleted, modified, verified);
      WriteLogFile();
    }

    /// <summary>
    /// Writes a timestamped XML report to the application data folder. The report has overall
    /// counts by channel type, then one element per enabled scanner with its antenna details,
    /// timing and channels.
    /// </summary>
    private void WriteLogFile()
    {
      string filename = string.Format("ChannelScanLog {0}.xml", DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
      filename = Path.Combine(WELTETIX.WPFCore.Application.AppDataPath, filename);

      // Create a list of all publicly accessible properties, these will be dumped as attributes
      PropertyInfo[] pis = typeof(DeviceChannel).GetProperties();

      int tvChannelCount = 0;
      int tvScrambledChannelCount = 0;
      int audioChannelCount = 0;
      int audioScrambledChannelCount = 0;
      int dataChannelCount = 0;
      foreach (Scanner scanner in m_Scanners)
      {
        if (scanner.IsEnabled)
        {
          IList<IDeviceChannel> deviceChannels = scanner.GetChannels(false);
          foreach (IDeviceChannel deviceChannel in deviceChannels)
          {
            switch (deviceChannel.ChannelType)
            {
              case ChannelType.Television:
                tvChannelCount++;
                if (deviceChannel.Scrambled != ScrambleMode.Free)
                {
                  tvScrambledChannelCount++;
                }
                break;

              case ChannelType.Radio:
                audioChannelCount++;
                if (deviceChannel.Scrambled != ScrambleMode.Free)
                {
                  audioScrambledChannelCount++;
                }
                break;

              // Channels with no type are counted as data channels.
              case ChannelType.NotSet:
                dataChannelCount++;
                break;

              default:
                break;
            }
          }
        }
      }

      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.NewLineOnAttributes = true;
      using (XmlWriter xmlWriter = XmlWriter.Create(filename, settings))
      {
        xmlWriter.WriteStartDocument();

        xmlWriter.WriteStartElement("ChannelScan");
        xmlWriter.WriteAttributeString("Date", DateTime.Now.ToString());
        xmlWriter.WriteAttributeString("Channels", (tvChannelCount + audioChannelCount + dataChannelCount).ToString());
        xmlWriter.WriteAttributeString("ChannelsTv", tvChannelCount.ToString());
        xmlWriter.WriteAttributeString("ChannelsTvScrambled", tvScrambledChannelCount.ToString());
        xmlWriter.WriteAttributeString("ChannelsRadio", audioChannelCount.ToString());
        xmlWriter.WriteAttributeString("ChannelsRadioScrambled", audioScrambledChannelCount.ToString());
        xmlWriter.WriteAttributeString("ChannelsData", dataChannelCount.ToString());

        foreach (Scanner scanner in m_Scanners)
        {
          if (scanner.IsEnabled)
          {
            xmlWriter.WriteStartElement("Scanner");

            if (scanner.AntennaConfig == null)
            {
              xmlWriter.WriteAttributeString("Error", "AntennaConfig not set!");
            }
            else
            {
              xmlWriter.WriteAttributeString("Device", scanner.AntennaConfig.PvrSourceName);
              xmlWriter.WriteAttributeString("TunerType", scanner.AntennaConfig.TunerType.ToString());
              xmlWriter.WriteAttributeString("Connector", scanner.AntennaConfig.PvrConnectorId);
              xmlWriter.WriteAttributeString("AntennaType", scanner.AntennaConfig.AntennaType.ToString());
              xmlWriter.WriteAttributeString("Amplifier", scanner.AntennaConfig.Amplifier.ToString());
              xmlWriter.WriteAttributeString("StartTime", scanner.ScanTimeStart.ToString("HH:mm:ss"));
              xmlWriter.WriteAttributeString("EndTime", scanner.ScanTimeEnd.ToString("HH:mm:ss"));
              // The duration is formatted through a DateTime, so 1h 2m 5s gives "01:02:05" and
              // spans of a day or more wrap around. An end time not after the start gives
              // "00:00:00".
              TimeSpan span = (scanner.ScanTimeEnd > scanner.ScanTimeStart) ? (scanner.ScanTimeEnd - scanner.ScanTimeStart) : new TimeSpan();
              xmlWriter.WriteAttributeString("Duration", new DateTime(span.Ticks).ToString("HH:mm:ss"));
            }

            IList<IDeviceChannel> deviceChannels = scanner.GetChannels(false);

            xmlWriter.WriteAttributeString("Channels", deviceChannels.Count.ToString());

            xmlWriter.WriteStartElement("Channels");
            foreach (IDeviceChannel deviceChannel in deviceChannels)
            {
              // A scanned channel that is itself stored in m_DeviceChannels was added as new, and
              // so was one whose key was missing. Otherwise its data went into a stored entry, so
              // it is reported as Modified.
              TaggedDeviceChannel.TagType tag = TaggedDeviceChannel.TagType.Modified;
              string chKey = ChannelHelper.GetUniqueKey(deviceChannel);
              if (m_DeviceChannels.ContainsKey(chKey))
              {
                IList<IDeviceChannel> deviceChannelList = m_DeviceChannels[chKey];
                foreach (IDeviceChannel dc in deviceChannelList)
                {
                  if (dc == deviceChannel)
                  {
                    tag = TaggedDeviceChannel.TagType.Added;
                    break;
                  }
                }
              }
              else
              {
                tag = TaggedDeviceChannel.TagType.Added;
              }

              xmlWriter.WriteStartElement("Channel");
              xmlWriter.WriteAttributeString("Action", tag.ToString());
              xmlWriter.WriteAttributeString("Name", deviceChannel.DisplayName);

              // Dump all the properties as attributes
              foreach (PropertyInfo pi in pis)
              {
                // DisplayName is already written as Name, so it and AntennaConfig are left out of
                // the property dump.
                if (pi.Name == "AntennaConfig" || pi.Name == "DisplayName")
                {
                  continue;
                }

                object o = pi.GetValue(deviceChannel, null);
                if (o != null)
                {
                  xmlWriter.WriteAttributeString(pi.Name, o.ToString());
                }
              }
              xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
          }
        }
        xmlWriter.WriteEndElement();

        PTrace.D1("Written logfile {0}", filename);
      }
    }

    private bool m_HasEnabledScanners;

    private ScannerCollection m_Scanners;

    private ModelScanState m_ModelScanState;

    /// <summary>
    /// Maps each tuner|antenna key to the number of scanners using it; it exists only during a
    /// scan.
    /// </summary>
    private Dictionary<string, int> m_DeviceChannelsAffected;

    /// <summary>
    /// Stored and newly found device channels grouped by ChannelHelper unique key; a key can hold
    /// several entries for different devices or antennas.
    /// </summary>
    private Dictionary<string, List<IDeviceChannel>> m_DeviceChannels;

    /// <summary>
    /// Channels gathered from finished or stopped scanners; it is null outside a scan, so late
    /// results are ignored.
    /// </summary>
    private List<IDeviceChannel> m_NewDeviceChannels;
  }

  /// <summary>
  /// Device channel marked with what the scan did to it; SaveDeviceChannels uses the Tag to choose
  /// between delete, add and update.
  /// </summary>
  class TaggedDeviceChannel : DeviceChannel
  {
    public enum TagType
    {
      Unknown,
      Added,
      Deleted,
      Modified,
      Verified,
    }

    public TagType Tag
    {
      get
      {
        return m_Tag;
      }
      set
      {
        m_Tag = value;
      }
    }

    #region Variables

    private TagType m_Tag;

    #endregion
  }
}
