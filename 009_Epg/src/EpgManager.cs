/*
 * Keeps a table from TV channel ids to EPG provider ids, saves it as XML in the app settings
 * folder, and routes time-range, entry and update requests to the registered providers. Initialize
 * loads the table, or rebuilds it from the device channels when it comes back empty, then
 * initializes each provider and removes its entries up to one day before now (UTC); Terminate
 * saves the table and terminates the providers. A lookup takes two steps: this table gives the
 * provider id, then that provider's own GetMapping gives its EPG channel id, and -1 at either step
 * means no mapping. Device-channel events keep the table up to date while the manager runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Events;
using WELTETIX.TV.Helper;

namespace WELTETIX.TV.Epg {
  public class EpgManager : IEpgManager, IInitializable, IDisposable {

    /// <summary>
    /// Written into every saved file; LoadFromXML ignores any file whose Version attribute is
    /// higher than this.
    /// </summary>
    private static Version c_XmlVersion = new Version(2, 0);

    #region Fields
    private EventHandler m_DataChanged;
    private IConfiguration m_Configuration;
    private IInitializationData m_Config;
    private List<IEpgProvider> m_Providers = new List<IEpgProvider>();
    /// <summary>
    /// GetMapping reports a missing key as -1, so -1 is never a usable provider id here.
    /// </summary>
    private Dictionary<int/*tvChannelId*/, int/*epgProviderId*/> m_Mappings = new Dictionary<int, int>();
    #endregion

    #region ctor
    public EpgManager(IConfiguration configuration) {
      m_Configuration = configuration;
      // Dispose removes this subscription; while it stays, the channel manager holds a reference
      // to this instance and keeps calling the handler.
      m_Configuration.ChannelManager.DeviceChannelsChanged += OnDeviceChannelsChanged;
    }
    #endregion

    #region IDisposable interface
    public void Dispose() {
      m_Configuration.ChannelManager.DeviceChannelsChanged -= OnDeviceChannelsChanged;
    }
    #endregion

    #region IInitializable interface
    public void Initialize(IInitializationData config) {
      // Repeated calls do nothing; a non-null m_Config also tells Register and Unregister that the
      // manager is running.
      if (m_Config != null) return;
      m_Config = config;
      // load mappings
      string xmlpath = Path.Combine(config.AppSettingsFolder, "EpgManager.xml");
      LoadFromXML(xmlpath);
      // The table is empty when the file is missing, unreadable, of a newer version or has no
      // entries; each device channel is then mapped to provider 1.
      if (m_Mappings.Count == 0) RebuildMappings();
      // initialize and cleanup EPG providers
      foreach (IEpgProvider provider in m_Providers) {
        IInitializable initializable = provider as IInitializable;
        if (initializable != null) initializable.Initialize(config);
        provider.RemoveEntries(new Range<DateTime>(DateTime.MinValue, DateTime.UtcNow.AddDays(-1)));
      }
    }

    public void Terminate(IInitializationData config) {
      if (m_Config == null) return;
      // Cleared before saving, so a second Terminate returns at once and later Register calls no
      // longer initialize providers.
      m_Config = null;
      string xmlpath = Path.Combine(config.AppSettingsFolder, "EpgManager.xml");
      SaveToXML(xmlpath);
      // terminate EPG providers
      foreach (IEpgProvider provider in m_Providers) {
        IInitializable initializable = provider as IInitializable;
        if (initializable != null) initializable.Terminate(config);
      }
    }
    #endregion

    #region mapping
    public void SetMapping(int tvChannelId, int epgProviderId) {
      // Overwrites any earlier entry for the channel; the provider id is not checked against the
      // registered providers.
      m_Mappings[tvChannelId] = epgProviderId;
    }
    public void ClearMapping(int tvChannelId) {
      if (m_Mappings.ContainsKey(tvChannelId)) m_Mappings.Remove(tvChannelId);
    }
    public int GetMapping(int tvChannelId) {
      return m_Mappings.ContainsKey(tvChannelId) ? m_Mappings[tvChannelId] : -1;
    }
    #endregion

    #region provider handling
    /// <summary>
    /// Duplicates are ignored. Before Initialize, the provider is only stored and the Initialize
    /// loop sets it up later; afterwards it gets the same initialize-and-remove-old-entries step
    /// right away.
    /// </summary>
    public void Register(IEpgProvider provider) {
      if (!m_Providers.Contains(provider)) {
        m_Providers.Add(provider);
        if (m_Config != null) {
          // initialize and cleanup provider
          IInitializable initializable = provider as IInitializable;
          if (initializable != null) initializable.Initialize(m_Config);
          provider.RemoveEntries(new Range<DateTime>(DateTime.MinValue, DateTime.UtcNow.AddDays(-1)));
        }
      }
    }

    public void Unregister(IEpgProvider provider) {
      if (m_Providers.Contains(provider)) {
        m_Providers.Remove(provider);
        if (m_Config != null) {
          // (deinitialize) provider
          IInitializable initializable = provider as IInitializable;
          if (initializable != null) initializable.Terminate(m_Config);
        }
      }
    }

    public IList<IEpgProvider> EpgProviders {
      // The wrapper is read-only for callers but still reflects later Register and Unregister
      // calls.
      get { return m_Providers.AsReadOnly(); }
    }

    /// <summary>
    /// Returns the first provider with a matching id, or null when none matches.
    /// </summary>
    public IEpgProvider GetEpgProvider(int id) {
      foreach (IEpgProvider provider in m_Providers) {
        if (provider.Id == id) return provider;
      }
      return null;
    }
    #endregion

    #region channel handling
    /// <summary>
    /// Example: channel 5 maps to provider 1, and provider 1 maps channel 5 to EPG channel 42, so
    /// the result is provider 1's range for 42. A missing provider or -1 at either step gives an
    /// empty range.
    /// </summary>
    public Range<DateTime> GetTimeRange(int tvChannelId) {
      int providerId = GetMapping(tvChannelId);
      if (providerId != -1) {
        IEpgProvider provider = GetEpgProvider(providerId);
        if (provider != null) {
          long epgChannelId = provider.GetMapping(tvChannelId);
          if (epgChannelId != -1) return provider.GetTimeRange(epgChannelId);
        }
      }
      return Range<DateTime>.Empty;
    }
    #endregion

    #region collecting data
    public IList<IEpgChannel> EpgChannels {
      get {
        List<IEpgChannel> list = new List<IEpgChannel>();
        foreach (IEpgProvider provider in m_Providers) {
          // A provider that returns null adds nothing, so the property never fails on it.
          list.AddRange(provider.EpgChannels ?? new List<IEpgChannel>());
        }
        return list;
      }
    }

    /// <summary>
    /// Appends to the caller's list. The list is left unchanged if no registered provider has the
    /// mapped id or that provider has no mapping for the channel.
    /// </summary>
    public void GetEpgEntries(IList<IEpgEntry> list, int tvChannelId, Range<DateTime> timeRange, int maxCount) {
      int providerId = GetMapping(tvChannelId);
      foreach (IEpgProvider provider in m_Providers) {
        if (providerId == provider.Id) {
          long epgChannelId = provider.GetMapping(tvChannelId);
          if (epgChannelId == -1) break;
          provider.GetEpgEntries(list, epgChannelId, timeRange, maxCount);
          break;
        }
      }
    }
    #endregion

    public void RemoveEntries(Range<DateTime> timeRange) {
      foreach (IEpgProvider provider in m_Providers) {
        provider.RemoveEntries(timeRange);
      }
    }

    #region asynchronous retrieval
    public IAsyncResult BeginUpdate(int tvChannelId, Range<DateTime> timeRange, AsyncCallback callback) {
      foreach (IEpgProvider provider in m_Providers) {
        // Every non-EIT provider is asked, whatever this manager's table maps the channel to; the
        // callback is not passed on and null is returned.
        if (provider.Type != ProviderType.Eit) {
          long epgChannelId = provider.GetMapping(tvChannelId);
          provider.BeginUpdate(epgChannelId, timeRange, null);
        }
      }
      return null;
    }

    public int EndUpdate(IAsyncResult ar) {
      // no-op
      return (0);
    }
    #endregion

    #region event handling
    public event EventHandler DataChanged {
      // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls do not
      // lose handlers.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_DataChanged += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_DataChanged -= value; }
    }
    #endregion

    #region private methods
    /// <summary>
    /// Reads Mappings with a Version attribute and one Mapping element per entry, with TvChannelId
    /// and EpgProviderId attributes. A missing Version is accepted. Any exception is logged, and
    /// the entries read before it stay in the table.
    /// </summary>
    private void LoadFromXML(string filename) {
      if (!File.Exists(filename)) return;
      try {
        using (XmlReader reader = XmlReader.Create(filename)) {
          reader.MoveToContent();
          if (!reader.IsStartElement("Mappings")) return;
          string versionString = reader.GetAttribute("Version");
          if (!String.IsNullOrEmpty(versionString)
           && c_XmlVersion < new Version(versionString)) return;
          reader.ReadStartElement();
          // Stops here when nothing follows the Mappings start element.
          if (reader.EOF) return;
          while (reader.IsStartElement("Mapping")) {
            int tvChannelId = Int32.Parse(reader.GetAttribute("TvChannelId"));
            int epgChannelId = Int32.Parse(reader.GetAttribute("EpgProviderId"));
            SetMapping(tvChannelId, epgChannelId);
            // Moves past the current Mapping element; the loop ends at the first element that is
            // not a Mapping.
            reader.Read();
          }
          reader.ReadEndElement();
        }
        PTrace.D1("Restored {0} EPG mappings", m_Mappings.Count);
      } catch (Exception ex) {
        PTrace.DERR(ex.ToString());
      }
    }

    private void SaveToXML(string filename) {
      try {
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        // Writes each attribute on its own line.
        settings.NewLineOnAttributes = true;
        // Replaces any existing file; a write failure is only logged, so the saved mappings may be
        // lost.
        using (XmlWriter writer = XmlWriter.Create(filename, settings)) {
          writer.WriteStartDocument();
          {
            writer.WriteStartElement("Mappings");
            writer.WriteAttributeString("Version", c_XmlVersion.ToString());
            foreach (KeyValuePair<int, int> kvp in m_Mappings) {
              writer.WriteStartElement("Mapping");
              writer.WriteAttributeString("TvChannelId", kvp.Key.ToString());
              writer.WriteAttributeString("EpgProviderId", kvp.Value.ToString());
              writer.WriteEndElement();
            }
            writer.WriteEndElement();
          }
          writer.WriteEndDocument();
        }
        PTrace.D1("Saved {0} EPG mappings", m_Mappings.Count);
      } catch (Exception ex) {
        PTrace.DERR(ex.ToString());
      }
    }

    private void OnDataChanged() {
      // Does nothing when no handler is attached.
      if (m_DataChanged != null) m_DataChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Example: channels [3, 7], where 3 maps to this provider as EPG channel 42 and 7 maps to
    /// another provider, give [42]. Channels without an EPG mapping are skipped.
    /// </summary>
    private long[] GetEpgChannelIds(IEpgProvider provider, int[] tvChannelIds) {
      List<long> list = new List<long>();
      foreach (int tvChannelId in tvChannelIds) {
        int providerId = GetMapping(tvChannelId);
        if (providerId == provider.Id) {
          long epgChannelId = provider.GetMapping(tvChannelId);
          if (epgChannelId != -1) list.Add(epgChannelId);
        }
      }
      return list.ToArray();
    }

    private void OnDeviceChannelsChanged(object sender, DataChangedEventArgs e) {
      // Added channels get provider 1; removed channels lose their entry; changed or moved
      // channels keep it; a list change rebuilds the whole table.
      switch (e.Action) {
        case DataChangedAction.ItemAdded:
          SetMapping(e.NewItems);
          break;
        case DataChangedAction.ItemRemoved:
          foreach (IDeviceChannel deviceChannel in e.OldItems) ClearMapping(deviceChannel.Id);
          break;
        case DataChangedAction.ItemChanged:
        case DataChangedAction.ItemMoved:
          break;
        case DataChangedAction.ListModified:
          RebuildMappings();
          break;
        default:
          break;
      }
    }

    private void RebuildMappings() {
      // Clearing the table discards every mapping set through SetMapping, not just stale ones.
      m_Mappings.Clear();
      IList<IDeviceChannel> channelList = new List<IDeviceChannel>();
      m_Configuration.ChannelManager.DeviceChannelsGet(channelList, typeof(DeviceChannel), null);
      SetMapping(channelList);
      PTrace.D1("Rebuilt {0} EPG mappings", m_Mappings.Count);
    }

    private void SetMapping(IEnumerable channels) {
      // Each item is cast to IDeviceChannel. Any existing entry for that id is replaced with
      // provider 1.
      foreach (IDeviceChannel channel in channels) {
        // default: map to provider 1 [EIT] by default (can be overwritten with the SetMapping method)
        SetMapping(channel.Id, 1);
      }
    }
    #endregion
  }
}
