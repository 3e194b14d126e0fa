/*
 * Base class for components bound to an IConfiguration: the constructor subscribes to three change
 * events and forwards them to two virtual hooks for subclasses to override. Antenna-config changes
 * of kind Add, Update, Batch or Reset, and device changes of kind Reset, all lead to
 * OnAntennasOrDevicesChanged. Device-channel changes go straight to OnDeviceChannelChanged. Other
 * actions are ignored, and both default hooks do nothing.
 */
using System;
using WELTETIX.TV;
using WELTETIX.TV.Events;
using WELTETIX.TV.Channels;

namespace WELTETIX.TV.Configuration {

  public class Configured {
    public Configured(IConfiguration configuration) {
      m_Configuration = configuration;
      if (m_Configuration != null) {
        IChannelManager channelManager = m_Configuration.ChannelManager;
        if (channelManager != null) {
          channelManager.DeviceChannelsChanged += OnDeviceChannelChanged;
        }
      }
      // This subscription runs even when the configuration is null, because it goes through the
      // global manager rather than the configuration.
      ConfigurationManager.Global.DevicesChanged += OnDevicesChanged;
      if (m_Configuration != null) {
        IAntennaConfigManager antennaConfigManager = m_Configuration.AntennaConfigManager;
        antennaConfigManager.AntennaConfigChanged += OnAntennaConfigChanged;
      }
    }

    public IConfiguration Configuration {
      get { return m_Configuration; }
    }

    private void OnAntennaConfigChanged(object sender, TV.Events.DataChangedEventArgs e) {
      try {
        switch (e.Action) {
          case DataChangedAction.Add:
          case DataChangedAction.Update:
          case DataChangedAction.Batch:
          case DataChangedAction.Reset:
            this.OnAntennasOrDevicesChanged();
            break;
        }
      }
      catch (Exception ex) {
        QUASL.PTrace.DERR(ex.ToString());
      }
    }

    protected virtual void OnAntennasOrDevicesChanged() {
    }

    private void OnDevicesChanged(object sender, TV.Events.DataChangedEventArgs e) {
      try {
        switch (e.Action) {
          case DataChangedAction.Reset:
            this.OnAntennasOrDevicesChanged();
            break;
        }
      }
      catch (Exception ex) {
        QUASL.PTrace.DERR(ex.ToString());
      }
    }

    protected virtual void OnDeviceChannelChanged(object sender, TV.Events.DataChangedEventArgs e) {
    }

    private IConfiguration m_Configuration;
  }
}
