/*
 * Keeps a list of AppChannel wrappers in step with a channel manager, filtered by channel type
 * and, when the setting asks, by scramble state. CreateChannelList fills the list and records the
 * calling thread's dispatcher. Later manager change events and DisableScrambledChannels setting
 * changes are replayed on that dispatcher. They edit the list in place and re-index it from the
 * first affected entry to the end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Events;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;

namespace TvApp {
  public class AppSmartChannelList : AppChannelListBase {
    /// <summary>
    /// Null until CreateChannelList runs; while it is null, setting changes are ignored.
    /// </summary>
    Dispatcher m_OnCreationDispatcher;
    IChannelFilter m_ChannelFilter;

    #region ctors
    public AppSmartChannelList() : this(null) { }

    public AppSmartChannelList(IChannelManager channelManager) : base(channelManager) {
      SettingsBag settingsBag = App.Current.SettingsBag;
      // Overwrites the field's default of true with the stored setting before any filter is built.
      m_DisableScrambled = settingsBag.DisableScrambledChannels;
      settingsBag.Settings.SettingsChanged += OnSettingsPropertyChanged;
    }
    #endregion

    #region properties
    public virtual IChannelFilter ChannelFilter {
      get {
        // Built lazily and cached; the settings handler clears it so the next read picks up a new
        // scramble mode.
        if (m_ChannelFilter == null) {
          ChannelFilter filter = new ChannelFilter { 
            Operand = FilterOperand.And, 
            Type = Type
          };
          if (m_DisableScrambled)
            filter.ScrambleMode = ScrambleMode.NotScrambled;
          m_ChannelFilter = filter;
        }
        return m_ChannelFilter;
      }
      set {
        throw new NotSupportedException();
      }
    }

    bool m_DisableScrambled = true;

    protected override Type ChannelType {
      get {
        return typeof(AppChannel);
      }
    }
    #endregion

    #region methods
    protected override IList<IChannelBase> CreateChannelList() {
      ExtendedObservableCollection<IChannelBase> channels = new ExtendedObservableCollection<IChannelBase>();
      m_OnCreationDispatcher = Dispatcher.CurrentDispatcher;
      IChannelManager manager = ChannelManager;
      if (manager != null) {
        channels.BeginUpdate();
        manager.ChannelsGet(channels, ChannelType, ChannelFilter);
        channels.EndUpdate();
      }
      return channels;
    }

    public override void UpdateListIndex(int from, int to) {
      ExtendedObservableCollection<IChannelBase> appChannels = Channels as ExtendedObservableCollection<IChannelBase>;
      appChannels.BeginUpdate();
      base.UpdateListIndex(from, to);
      appChannels.EndUpdate();
    }

    protected override void OnChannelsChanged(object sender, DataChangedEventArgs e) {
      base.OnChannelsChanged(sender, e);
      IList<IChannelBase> ourChannels = InternalChannels;
      if (ourChannels == null)
        return;
      // Events from another thread are re-queued at background priority on the creating dispatcher
      // and handled there.
      if (!m_OnCreationDispatcher.CheckAccess()) {
        m_OnCreationDispatcher.BeginInvoke(DispatcherPriority.Background, new DataChangedEventHandler(OnChannelsChanged), sender, new object[] { e });
        return;
      }
      int updateIndex = int.MaxValue;
      switch (e.Action) {
        case DataChangedAction.Added:
          // Add the new channels
          int insertIndex = e.NewStartingIndex;
          // A negative starting index means append, and re-indexing then starts at the current
          // last entry: with 5 channels it starts at 4.
          updateIndex = (insertIndex >= 0) ? insertIndex : Count - 1;
          IChannelFilter channelFilter = ChannelFilter;
          foreach (IChannel newChannel in e.NewItems) {
            if ((channelFilter == null) || (channelFilter.Match(newChannel))) {
              if (insertIndex < 0)
                ourChannels.Add(new AppChannel(newChannel));
              else
                ourChannels.Insert(insertIndex++, new AppChannel(newChannel));
            }
          }
          break;
        case DataChangedAction.Removed:
          if (ourChannels.Count == 0)
            break;
          // Remove the old channels
          foreach (int oldId in (IList<int>)(e.OldItems)) {
            int index = IndexOf(oldId);
            if (updateIndex > index)
              updateIndex = index;
            if (index >= 0)
              ourChannels.RemoveAt(index);
          }
          // Re-indexing starts one before the first removed slot: removing positions 3 and 7 gives
          // 2. Negatives are clamped to 0 below.
          updateIndex -= 1;
          break;
        case DataChangedAction.Updated:
          if (ourChannels.Count == 0)
            break;
          // Update existing channels
          foreach (IChannel updatedChannel in e.NewItems) {
            int index = IndexOf(updatedChannel.Id);
            if (index >= 0)
              this[index].CopyFrom(updatedChannel);
          }
          // Updates copy data into existing entries without moving them, yet the whole list is
          // re-indexed.
          updateIndex = 0;
          break;
      }
      // int.MaxValue means the action was not handled or the list was empty, so no re-index
      // happens.
      if ((updateIndex != int.MaxValue) && (Count > 0)) {
        if (updateIndex < 0)
          updateIndex = 0;
        UpdateListIndex(updateIndex, Count - 1);
      }
    }

    private void OnSettingsPropertyChanged(object sender, SettingsChangedEventArgs e) {
      if (e.Key != "DisableScrambledChannels")
        return;
      bool isDisabled = (bool)e.NewValue;
      if (m_DisableScrambled == isDisabled)
        return;

      if (m_OnCreationDispatcher == null)
        return;
      if (!m_OnCreationDispatcher.CheckAccess()) {
        m_OnCreationDispatcher.BeginInvoke(DispatcherPriority.Background, new SettingsChangedEventHandler(OnSettingsPropertyChanged), sender, new object[] { e });
        return;
      }
      m_DisableScrambled = isDisabled;
      // Dropping the cached filter makes the ChannelFilter getter below rebuild it with the new
      // scramble mode before the list is refilled from scratch.
      m_ChannelFilter = null;
      ExtendedObservableCollection<IChannelBase> appChannels = Channels as ExtendedObservableCollection<IChannelBase>;
      appChannels.BeginUpdate();
      appChannels.Clear();
      IChannelManager manager = ChannelManager;
      if (manager != null)
        manager.ChannelsGet(appChannels, ChannelType, ChannelFilter);
      if (appChannels.Count > 0)
        UpdateListIndex(0, appChannels.Count - 1);
      appChannels.EndUpdate();
    }
    #endregion
  }
}
