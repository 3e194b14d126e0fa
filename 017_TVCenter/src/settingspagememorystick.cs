/*
 * Implements a settings page that lists memory sticks. It builds one MemoryStickItem per logical
 * disk reported by IMemoryStickManager and exposes the list plus a HasLogicalDisks flag for
 * binding. The list is rebuilt whenever the manager raises LogicalDisksChanged. When the settings
 * UI is cancelled or finished, every item's operations are stopped. If no manager is registered,
 * the list stays empty and the flag stays false.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Events;
using WELTETIX.TV.MemoryStick;
using WELTETIX.WPFCore;

namespace TvApp
{
    [SettingsPageInfo(Name="Settings.MemoryStick",
                      MinWidth=400,
                      MinHeight=300,
                      ImagePackURI="pack://application:,,,/Images/SettingsMemoryStick.png")]
    public partial class SettingsPageMemoryStick : UserControl
    {
        /// <summary>
        /// Defaults to false, matching an empty list before the constructor fills it.
        /// </summary>
        public static readonly DependencyProperty HasLogicalDisksProperty =
            DependencyProperty.Register("HasLogicalDisks", typeof(bool), typeof(SettingsPageMemoryStick), new UIPropertyMetadata(false));

        private ObservableCollection<MemoryStickItem> m_MemoryStickItems = new ObservableCollection<MemoryStickItem>();

        public SettingsPageMemoryStick(ISettingsNavigation settingsNavigation)
        {
            InitializeComponent();

            // Bindings in the page's markup resolve against the page itself, which is how
            // MemoryStickItems and HasLogicalDisks are reached.
            DataContext = this;

            // Cancel and Finish share one handler, so items are stopped however the settings UI is
            // left.
            settingsNavigation.ExecuteCancel += OnExitSettings;
            settingsNavigation.ExecuteFinish += OnExitSettings;

            IMemoryStickManager memoryStickManager = PublicInterface.Get<IMemoryStickManager>();
            if (memoryStickManager != null)
            {
                foreach (LogicalDisk disk in memoryStickManager.LogicalDisks)
                {
                    m_MemoryStickItems.Add(new MemoryStickItem(disk));
                }
            }
            // Computed only after the list is filled, so it reflects the initial disk count.
            HasLogicalDisks = m_MemoryStickItems.Count > 0;

            if (memoryStickManager != null)
            {
                // Subscribed after the initial fill, so the first list comes from reading
                // LogicalDisks directly rather than from the event.
                memoryStickManager.LogicalDisksChanged += OnLogicalDisksChanged;
            }
        }

        public ObservableCollection<MemoryStickItem> MemoryStickItems
        {
            get { return m_MemoryStickItems; }
        }

        public Boolean HasLogicalDisks
        {
            get { return (Boolean)GetValue(HasLogicalDisksProperty); }
            set { SetValue(HasLogicalDisksProperty, value); }
        }

        /// <summary>
        /// Called when UI leaves settings. 
        /// </summary>
        void OnExitSettings(object sender, EventArgs e)
        {
            foreach (MemoryStickItem item in MemoryStickItems)
            {
                item.StopOperations();
            }
        }

                // This can come from background thread so check if we need to
        void OnLogicalDisksChanged(object sender, DataChangedEventArgs e)
        {
            // The ObservableCollection is bound to the UI and must be changed on the UI thread.
            // Off that thread, the handler re-posts itself with the same sender and arguments and
            // returns; the queued call then passes CheckAccess and runs the rebuild.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new DataChangedEventHandler(OnLogicalDisksChanged), sender, e);
                return;
            }
            // The list is rebuilt from scratch with new items. Items removed here are not stopped
            // first.
            m_MemoryStickItems.Clear();
            // Relies on the sender being the memory stick manager that raised the event.
            IMemoryStickManager memoryStickManager = (IMemoryStickManager)sender;
            foreach (LogicalDisk disk in memoryStickManager.LogicalDisks)
            {
                m_MemoryStickItems.Add(new MemoryStickItem(disk));
            }
            HasLogicalDisks = m_MemoryStickItems.Count > 0;
            // Makes WPF re-evaluate commands' CanExecute, since the items they act on have just
            // been replaced.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
