/*
 * Holds the application's active TV configuration, its channel manager, the observable list of
 * channel lists and the selected channel list, and raises PropertyChanged for each so bindings
 * follow. Initialize loads every configuration and selects the first one. The Configuration setter
 * then initializes that configuration, subscribes to its channel manager, rebuilds the channel
 * lists and restores the last selected list from machine-specific settings. ChannelListsChanged
 * events are replayed on the UI thread into the same observable list, and a change of the
 * UseMajorMinorChannelIds setting is passed on to each list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using WELTETIX.Misc.Util;
using WELTETIX.Translation;
using WELTETIX.WPFCore;


using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Events;
using WELTETIX.TV.Helper;

namespace TvApp
{
    public class TvContext : INotifyPropertyChanged, IInitializable
    {
        #region constructors 
        public TvContext()
        {
        }
        #endregion 

        #region public 
        public event PropertyChangedEventHandler PropertyChanged;

        public IList<IChannelList> ChannelLists { get { return m_ChannelLists; } }

        /// <summary>
        /// Each actual change stores the new list's Id in the machine-specific settings under
        /// c_LastChannelList. Null stores 0, which the Configuration setter reads back as no saved
        /// list.
        /// </summary>
        public IChannelList ChannelList 
        {
            get { return m_ChannelList; }
            set
            {
                if (m_ChannelList != value)
                {
                    m_ChannelList = value;
                    if (m_ChannelList != null)
                    {
                        ISettings settings = PublicInterface.Get<ISettings>();
                        settings.Set(c_LastChannelList, m_ChannelList.Id, SettingsType.MachineSpecific);
                    }
                    else
                    {
                        ISettings settings = PublicInterface.Get<ISettings>();
                        //assign all channels
                        settings.Set(c_LastChannelList, 0, SettingsType.MachineSpecific);
                    }
                    OnPropertyChanged("ChannelList");
                }
            }
        }

        /// <summary>
        /// The private setter moves the ChannelListsChanged subscription from the old manager to
        /// the new one, so only the current manager feeds m_ChannelLists.
        /// </summary>
        public IChannelManager ChannelManager
        {
            get { return m_ChannelManager; }
            private set
            {
                if (m_ChannelManager != value)
                {
                    if (m_ChannelManager != null)
                    {
                        m_ChannelManager.ChannelListsChanged -= OnChannelListsChanged;
                    }
                    m_ChannelManager = value;
                    if (m_ChannelManager != null)
                    {
                        m_ChannelManager.ChannelListsChanged += OnChannelListsChanged;
                    }
                    OnPropertyChanged("ChannelManager");
                }
            }
        }

        public IList<IConfiguration> Configurations
        {
            get { return m_Configurations; }
            private set
            {
                if (m_Configurations != value)
                {
                    m_Configurations = value;
                    OnPropertyChanged("Configurations");
                }
            }
        }

        public IConfiguration Configuration
        {
            get { return m_Configuration; }
            // Order matters here. The old configuration is unsubscribed and terminated before it
            // is replaced, and the new one is initialized with the stored init data before its
            // ChannelManager is read and SetupChannelLists uses it.
            set
            {
                if (m_Configuration != value)
                {
                    SettingsBag settingsBag = App.Current.SettingsBag;
                    if (m_Configuration != null)
                    {
                        settingsBag.PropertyChanged -= OnSettingsPropertyChanged;
                        (m_Configuration as IInitializable)?.Terminate(m_InitData);
                    }
                    m_Configuration = value;
                    if (m_Configuration != null)
                    {
                        (m_Configuration as IInitializable)?.Initialize(m_InitData);
                        ChannelManager = m_Configuration.ChannelManager;
                        SetupChannelLists();
                        if (m_ChannelLists.Count > 0)
                        {
                            int id = -1;
                            // A saved id of 0, or one that no longer exists, gives -1 and falls
                            // back to index 0. Example: if the saved id belongs to a deleted list,
                            // IndexOfChannelList returns -1 and the first list is chosen, which
                            // SetupChannelLists makes the all television channels list.
                            int listId = PublicInterface.Get<ISettings>().Get(c_LastChannelList, 0);
                            if (listId != 0)
                            {
                                id = m_ChannelLists.IndexOfChannelList(listId);
                            }
                            if (id < 0)
                            {
                                id = 0; // first
                            }
                            ChannelList = m_ChannelLists[id];
                        }
                        else
                        {
                            ChannelList = null;
                        }
                        // The settings subscription exists only while a configuration is set; the
                        // next change of Configuration removes it again.
                        settingsBag.PropertyChanged += OnSettingsPropertyChanged;
                    }
                    else
                    {
                        // With no configuration both derived values are cleared, and clearing
                        // ChannelList also writes 0 to the saved setting.
                        ChannelManager = null;
                        ChannelList = null;
                    }
                    OnPropertyChanged("Configuration");
                }
            }
        }

        /// <summary>
        /// Tries the localized base name first, then the base name followed by a space and 1, 2 and
        /// so on. It returns the first candidate that no list's DisplayName matches exactly.
        /// Example: with base name N and lists named N and N 1, the result is N 2. At most one more
        /// candidate than there are lists is needed.
        /// </summary>
        public string GetUniqueChannelListName()
        {
            string name = Translator.Global.Localize("TV.NewChannelListName");
            string newName;
            for (int i = 0; ; ++i)
            {
                bool bNameTaken = false;
                newName = (i == 0) ? name : string.Format("{0} {1}", name, i.ToString());
                foreach (IChannelList channelList in ChannelLists)
                {
                    if (channelList.DisplayName == newName)
                    {
                        bNameTaken = true;
                        break;
                    }
                }
                if (!bNameTaken)
                {
                    break;
                }
            }
            return newName;
        }

        #endregion

        #region IInitializable

        public void Initialize(IInitializationData config)
        {
            // Stored first because the Configuration setter passes m_InitData to the
            // configuration's Initialize.
            m_InitData = config;

            List<IConfiguration> configs = new List<IConfiguration>();
            ConfigurationManager.Global.ConfigsGet(configs, typeof(Configuration));
            Configurations = configs;
            // With no configurations, Configuration stays null and no channel lists are built.
            if (configs.Count > 0)
            {
                Configuration = configs[0];
            }
        }

        /// <summary>
        /// The fields are cleared directly instead of through the setters, so no PropertyChanged is
        /// raised and the saved channel list setting is left unchanged. The configuration is
        /// terminated with the data passed here.
        /// </summary>
        public void Terminate(IInitializationData config)
        {
            m_ChannelList = null;
            (m_Configuration as IInitializable)?.Terminate(config);
            m_Configuration = null;
            m_InitData = null;
        }
        #endregion

        #region private
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnChannelListsChanged(object sender, DataChangedEventArgs e)
        {
            // The event can arrive on another thread. The handler re-posts itself to the
            // application dispatcher at Normal priority because bound UI reads m_ChannelLists, an
            // observable collection.
            if (!App.Current.CheckAccess())
            {
                App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new DataChangedEventHandler(OnChannelListsChanged), sender, e);
                return;
            }
            try
            {
                switch (e.Action)
                {
                    case DataChangedAction.Add:
                        {
                            var items = e.NewItems;
                            if (items != null)
                            {
                                foreach (var item in items)
                                {
                                    // Added lists are fetched again from the channel manager as
                                    // AppChannelList objects and set to sync in both directions,
                                    // like the lists loaded in SetupChannelLists.
                                    AppChannelList channelList = ChannelManager.ChannelListGet(((IChannelList)item).Id, typeof(AppChannelList)) as AppChannelList;
                                    channelList.UpdateFromChannelManager = true;
                                    channelList.UpdateToChannelManager = true;
                                    m_ChannelLists.Add(channelList);
                                }
                            }
                        }
                        break;
                    case DataChangedAction.Remove:
                        {
                            var items = e.OldItems;
                            if (items != null)
                            {
                                foreach (var item in items)
                                {
                                    // For removals, OldItems carries list ids cast straight to
                                    // int, not list objects. After a removal, if no list is
                                    // selected, the first remaining list is chosen.
                                    int lastIndex = m_ChannelLists.IndexOfChannelList((int)item);
                                    if (lastIndex >= 0)
                                    {
                                        m_ChannelLists.RemoveAt(lastIndex);
                                        if (ChannelList == null && m_ChannelLists.Count > 0)
                                        {
                                            ChannelList = m_ChannelLists[0];
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case DataChangedAction.Clear:
                        // Clear empties the whole collection, including the all channels and input
                        // lists that SetupChannelLists inserted.
                        m_ChannelLists.Clear();
                        break;
                    case DataChangedAction.Change:
                        {
                            var items = e.NewItems;
                            // Two moves at the same index leave the order unchanged but raise two
                            // Move notifications, so bound views redraw the changed list. Example:
                            // with lists A, B, C and B changed, Move(1,2) gives A, C, B and the
                            // second Move(1,2) gives A, B, C again. The last item is moved
                            // together with its predecessor instead, and a single list cannot be
                            // moved, hence the Count > 1 test.
                            if (items != null && m_ChannelLists.Count > 1)
                            {
                                foreach (var item in items)
                                {
                                    int lastIndex = m_ChannelLists.IndexOfChannelList(((IChannelList)item).Id);
                                    if (lastIndex >= 0)
                                    {
                                        if (lastIndex == m_ChannelLists.Count - 1)
                                        {
                                            lastIndex--;
                                        }
                                        // cant direct move two position :(
                                        m_ChannelLists.Move(lastIndex, lastIndex + 1);
                                        m_ChannelLists.Move(lastIndex, lastIndex + 1);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (System.Exception exc)
            {
                // Any exception is written to the trace and not rethrown, so one bad event does
                // not stop later ones.
                WELTETIX.QUASL.PTrace.DERR(exc.ToString());
            }
        }
        private void OnChannelsChanged(object sender, DataChangedEventArgs e)
        {
        }
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Lists derived from AppChannelListBase get a property change under the same name, so
            // their bindings re-read the values; other lists are skipped.
            if (e.PropertyName == "UseMajorMinorChannelIds")
            {
                //force update display
                foreach (IChannelList channelList in m_ChannelLists)
                {
                    AppChannelListBase list = channelList as AppChannelListBase;
                    if (list != null)
                    {
                        list.FirePropertyChanged(e.PropertyName);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the final order: all television channels, all radio channels, the input list if
        /// it has entries, and then the channel manager's lists in the order it returns them.
        /// Inserting each at index 0 in reverse order produces this.
        /// </summary>
        private void SetupChannelLists()
        {
            m_ChannelLists.Clear();
            ChannelManager.ChannelListsGet(m_ChannelLists, typeof(AppChannelList), null);
            // Runs before the built-in lists are inserted, so every element here came from
            // ChannelListsGet as an AppChannelList.
            foreach (AppChannelList list in m_ChannelLists)
            {
                list.UpdateFromChannelManager = true;
                list.UpdateToChannelManager = true;
            }

            {
                var list = new AppInputChannelList(m_Configuration.InputConfigManager);
                if (list.Count > 0)
                {
                    m_ChannelLists.Insert(0, list);
                }
                m_ChannelLists.Insert(0, new AllChannelsList(ChannelManager, ChannelType.Radio));
                m_ChannelLists.Insert(0, new AllChannelsList(ChannelManager, ChannelType.Television));
            }
        }
        /// <summary>
        /// The settings key for the id of the last selected channel list.
        /// </summary>
        private const string c_LastChannelList = "TvContextLastChannelList";

        private IInitializationData m_InitData;
        /// <summary>
        /// A single instance for the lifetime of the context, cleared and refilled rather than
        /// replaced, so bindings to ChannelLists stay attached.
        /// </summary>
        private ObservableChannelListsList m_ChannelLists = new ObservableChannelListsList();
        private IChannelList m_ChannelList;

        private IConfiguration m_Configuration;
        private IList<IConfiguration> m_Configurations;
        private IChannelManager m_ChannelManager;
        #endregion

    }

    /// <summary>
    /// List of IChannelLists and Inserted channel lists
    /// </summary>
    public class ObservableChannelListsList : ObservableCollection<IChannelList>
    {
        /// <summary>
        /// Linear search by Id that returns the index of the first match, or -1 when none matches.
        /// It is used with ids from settings and from channel manager events.
        /// </summary>
        public int IndexOfChannelList(int channelListId)
        {
            for (int i = 0; i < Count; ++i)
            {
                if (this[i].Id == channelListId)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
