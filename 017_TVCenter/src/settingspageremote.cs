/*
 * Implements a settings page for choosing a TV device with remote support and a remote type, and
 * keeps the external remoterm process in line with that choice. The constructor first applies the
 * default remote, fills the device combo from RemoteDevices, and restores the stored device or
 * falls back to the first one. Device changes call UpdateRemotes, which rebuilds the remote list,
 * restores the stored RemoteType and then calls UpdateRemoTerm. Remote changes call UpdateRemoTerm
 * as well, which hands the current device and remote to InternalUpdateRemoterm. On Finish, the
 * selections are saved as RemoteDevice and RemoteType.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.WPFCore;

namespace TvApp
{
    [SettingsPageInfo(Name = "Settings.Remote",
                      MinWidth = 400,
                      MinHeight = 400,
                      ImagePackURI="pack://application:,,,/Images/SettingsRemote.png")]
    public partial class SettingsPageRemote : UserControl
    {
        /// <summary>
        /// A cache for RemoteDevices, built on first access; null means it has not been built yet.
        /// </summary>
        private List<IDeviceConfig> m_RemoteDevices;

        public SettingsPageRemote(ISettingsNavigation settingsNavigation)
        {
            InitializeComponent();

            // Reset remote to default "No Remote" if remote type is not configured
            RemoteManager.SelectInitialRemote(false);

            // Only bindings inside m_PanelReceiver resolve against this page.
            m_PanelReceiver.DataContext = this;

            m_ComboxBoxDevices.DisplayMemberPath = "DisplayName";
            m_ComboxBoxDevices.SelectedValuePath = "PvrId";
            // Items display DisplayName, which RemoteDevices overwrote with the product name.
            // SelectedValue is PvrId, so a stored device id can be selected directly.
            m_ComboxBoxDevices.ItemsSource = RemoteDevices;
            if (RemoteDevices.Count > 0)
            {
                String pvrId = App.Current.SettingsBag.Settings.Get("RemoteDevice", string.Empty);
                if (pvrId != string.Empty)
                {
                    // If the stored id is not in the list, SelectedValue stays null and the
                    // fallback below picks a device.
                    m_ComboxBoxDevices.SelectedValue = pvrId;
                }
                if (m_ComboxBoxDevices.SelectedValue == null)
                {
                    SelectFirstAvailableDevice();
                }
            }
            else
            {
                // With no devices, the combo stays empty, so the remote list is built here and
                // holds only the "None" remote.
                UpdateRemotes();
            }

            // Settings are written only on Finish. remoterm, however, is already reconfigured on
            // each selection change.
            settingsNavigation.ExecuteFinish += OnExecuteFinish;
            Loaded += OnLoaded;
        }

        public List<IDeviceConfig> RemoteDevices
        {
            get
            {
                // Built once per page instance, so devices whose state changes later are not
                // reflected.
                if (m_RemoteDevices == null)
                {
                    m_RemoteDevices = new List<IDeviceConfig>();
                    List<IDeviceConfig> deviceConfigs = new List<IDeviceConfig>();

                    ConfigurationManager.Global.DevicesGet(deviceConfigs, typeof(DeviceConfig));

                    foreach (IDeviceConfig device in deviceConfigs)
                    {
                        // Uses the same filter as RemoteManager: the device must be in use and
                        // have product info listing at least one remote protocol.
                        if ((device.State & DeviceState.InUse)!=0)
                        {
                            String sourceName = PvrDeviceHelper.GetSourceName(device.PvrId);
                            DeviceInfo info = ProductManager.Global.GetDeviceInfo(sourceName);
                            if (info != null && info.RemoteProtocols.Length > 0)
                            {
                                // This changes DisplayName on the config object returned by the
                                // configuration manager, not on a copy made here.
                                device.DisplayName = info.DisplayName; // Override display name        
                                m_RemoteDevices.Add(device);
                            }
                        }
                    }
                }
                return m_RemoteDevices;
            }
        }

        public bool HasMultipleRemoteDevices
        {
            get
            {
                return RemoteDevices.Count > 1;
            }
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Makes the page focusable and takes focus once loaded, so key presses reach
            // OnPreviewKeyDown.
            Focusable = true;
            Focus();
        }

        /// <summary>
        /// Flash indicator - The remote is still responsive, but the PC-TV TV Center
        /// will not react on the events.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            PTrace.D1("{0} {1}", e.Key, e.KeyboardDevice.Modifiers);
            ColorAnimationBase a = TryFindResource("IndicatorAnimation") as ColorAnimationBase;
            // A new brush is created for each key press, starting red and animated by the
            // "IndicatorAnimation" resource.
            SolidColorBrush brush = new SolidColorBrush(Colors.Red);
            brush.BeginAnimation(SolidColorBrush.ColorProperty, a);
            m_Indicator.Background = brush;
            // Marks every key press on this page as handled, so the key goes no further than the
            // indicator flash.
            e.Handled = true;
        }

        void OnExecuteFinish(object sender, EventArgs e)
        {
            // With an empty combo, the stored RemoteDevice is removed rather than written as null.
            if (m_ComboxBoxDevices.Items.Count == 0)
            {
                App.Current.SettingsBag.Settings.Remove("RemoteDevice");
            }
            else
            {
                App.Current.SettingsBag.Settings.Set("RemoteDevice", m_ComboxBoxDevices.SelectedValue, SettingsType.User);
            }
            // If the remote list is empty, the name of RemoteProtocol.None is stored as the type.
            object type = (m_ListBoxRemotes.Items.Count > 0) ? m_ListBoxRemotes.SelectedValue : RemoteProtocol.None.ToString();
            App.Current.SettingsBag.Settings.Set("RemoteType", type, SettingsType.User);
            UpdateRemoTerm();
        }

        /// <summary>
        /// Handle devices become available or unavailable during the runtime...
        /// </summary>
        private void SelectFirstAvailableDevice()
        {
            // Returns early when the combo has no items, so there is nothing to select.
            if (m_ComboxBoxDevices.Items.Count == 0)
            {
                return;
            }
            foreach (IDeviceConfig deviceConfig in m_ComboxBoxDevices.ItemsSource)
            {
                // Items come from RemoteDevices, which was filtered on InUse when built. So this
                // normally picks the first item unless a device's State has changed since.
                if ((deviceConfig.State & DeviceState.InUse) == DeviceState.InUse)
                {
                    m_ComboxBoxDevices.SelectedItem = deviceConfig;
                    return;
                }
            }
            // nothing found --> select a first available device which is important for the remotes
            m_ComboxBoxDevices.SelectedIndex = 0;
        }

        /// <summary>
        /// TV device is selected
        /// </summary>
        void OnDeviceChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilding the remote list also re-selects the remote from the stored RemoteType.
            UpdateRemotes();
        }

        /// <summary>
        /// Modifiers must equal Control exactly; Ctrl+Shift does not count. For any other click,
        /// Handled is false.
        /// </summary>
        void OnRemotesPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ctrl+click on remote type allows to change remote type and stops event propagation
            e.Handled = Keyboard.Modifiers == ModifierKeys.Control;
        }

        /// <summary>
        /// Remote type is selected
        /// </summary>
        void OnRemoteChanged(object sender, SelectionChangedEventArgs e)
        {
            RemoteInfo info = m_ListBoxRemotes.SelectedItem as RemoteInfo;
            // Null when the selection is cleared, for example while the ItemsSource is being
            // replaced.
            if (info == null)
            {
                return;
            }
            // The indicator panel is shown at half opacity for the "None" remote.
            m_PanelIndicator.Opacity = (info.Protocol == RemoteProtocol.None) ? 0.5F : 1.0F;
            UpdateRemoTerm();
        }

        private void UpdateRemotes()
        {
            // Update remote list
            List<RemoteInfo> remoteInfos = new List<RemoteInfo>();

            // Null when the combo is empty or has no selection.
            IDeviceConfig deviceConfig = m_ComboxBoxDevices.SelectedItem as IDeviceConfig;
            
            if (deviceConfig == null) // no TV device -> only display "No Remote" Remote
            {
                RemoteInfo noneRemoteInfo = ProductManager.Global.GetRemoteInfo("None");
                remoteInfos.Add(noneRemoteInfo);
            }
            else
            {
                String sourceName = PvrDeviceHelper.GetSourceName(deviceConfig.PvrId);

                // Devices in the combo came from RemoteDevices, which kept only devices with
                // DeviceInfo and at least one remote protocol.
                DeviceInfo deviceInfo = ProductManager.Global.GetDeviceInfo(sourceName);

                // Add always supported remotes: "None"
                foreach (RemoteInfo remoteInfo in ProductManager.Global.RemoteInfos)
                {
                    // The two checks are independent; a remote is added if either one matches. The
                    // list order follows ProductManager.Global.RemoteInfos.
                    if (remoteInfo.Protocol == RemoteProtocol.None)
                    {
                        remoteInfos.Add(remoteInfo);
                    }
                    // Add remotes from product description
                    if (Array.IndexOf(deviceInfo.RemoteProtocols, remoteInfo.Protocol) >= 0)
                    {
                        remoteInfos.Add(remoteInfo);
                    }
                }
            }

            // SelectedValue is the remote's Name, the same value stored as RemoteType here and by
            // RemoteManager.
            m_ListBoxRemotes.SelectedValuePath = "Name";
            m_ListBoxRemotes.ItemsSource = remoteInfos;

            // Update remote selection
            String type = App.Current.SettingsBag.Settings.Get("RemoteType", string.Empty);
            if (type != string.Empty)
            {
                // An unknown name leaves SelectedIndex at -1, which the fallback below handles.
                m_ListBoxRemotes.SelectedValue = type;
            }
            if (m_ListBoxRemotes.SelectedIndex < 0)
            {
                // Falls back to the first entry: "None" when there is no device, otherwise the
                // first match in RemoteInfos order.
                m_ListBoxRemotes.SelectedIndex = 0;
            }

            UpdateRemoTerm();
        }

        /// <summary>
        /// Static so RemoteManager can call it without a page. It stops any running remoterm and
        /// removes its Run entry, rewrites the profiles ini, restarts remoterm and registers it
        /// again. Errors are traced, not thrown.
        /// </summary>
        public static void InternalUpdateRemoterm(IDeviceConfig device, RemoteInfo remoteInfo)
        {
            if (device == null || remoteInfo == null)
            {
                // Do not launch RemoTerm if there is no encoder or remote or
                // selected remote protocol doesn't supports RemoTerm.
                return;
            }

            try
            {
                // Matches by process name, and only the first instance found is handled.
                Process[] procs = Process.GetProcessesByName("remoterm");
                if (procs.Length > 0)
                {
                    Process proc = procs[0];
                    if (proc.Threads.Count > 0)
                    {
                        // Posts WM_QUIT to the first thread up to 10 times, waiting 100 ms after
                        // each, so about one second passes before the process is killed.
                        for (Int32 i = 0; i < 10; i++)
                        {
                            Boolean ret = WELTETIX.Misc.Windows.Messages.PostThreadMessage(proc.Threads[0].Id, WELTETIX.Misc.Windows.Messages.WM_QUIT, IntPtr.Zero, IntPtr.Zero);
                            PTrace.D2("Quit remoterm...ThreadId={0} Count={1} Res={2}", proc.Threads[0].Id, proc.Threads.Count, ret);
                            proc.WaitForExit(100);
                            if (proc.HasExited)
                            {
                                break;
                            }
                        }
                    }
                    if (!proc.HasExited)
                    {
                        PTrace.DERR("Kill remoterm...");
                        // Kill is followed by a wait with no timeout.
                        proc.Kill();
                        proc.WaitForExit();
                        PTrace.DERR("Kill remoterm...done!");
                    }

                    // This key should be also removed on uninstall
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    if (key != null)
                    {
                        // Passing false means a missing value raises no exception.
                        key.DeleteValue("RemoTerm.exe", false);
                    }
                }
                // A null RemoTermID means the remote has no remoterm keymap, so remoterm stays
                // stopped and its Run entry removed.
                if (device != null && remoteInfo != null && remoteInfo.RemoTermID != null)
                {
                    String sourceName = PvrDeviceHelper.GetSourceName(device.PvrId);
                    DeviceInfo deviceInfo = ProductManager.Global.GetDeviceInfo(sourceName);
                    
                    // Update profiles
                    String protocol = string.Format("galroza_{0}", remoteInfo.Protocol).Replace("112", "M").ToLower();
                    // The protocol written below is "galroza_" plus the protocol name with "112"
                    // replaced by "M", all lower-cased. For example, a name like Abc112 becomes
                    // galroza_abcm.
                    String iniFile = WELTETIX.Misc.IO.InstallPath.RemoTermProfilesIni; 

                    if (File.Exists(iniFile))
                    {
                        // Writes three keys into the [default] section of the ini file. deviceInfo
                        // is not null-checked here; any exception is caught below.
                        WELTETIX.Misc.IO.Kernel32.WritePrivateProfileString("default", "HWID", deviceInfo.RemoTermID.ToString("D"), iniFile);
                        WELTETIX.Misc.IO.Kernel32.WritePrivateProfileString("default", "keymap", remoteInfo.RemoTermID, iniFile);
                        WELTETIX.Misc.IO.Kernel32.WritePrivateProfileString("default", "protocol", protocol, iniFile);
                    }
                    else
                    {
                        PTrace.DW("Unable to update RemoTerm profiles.ini: {0} - file not found", iniFile);
                    }

                    // Start RemoTerm.exe again
                    String remoExe = WELTETIX.Misc.IO.InstallPath.RemoTermExe;
                    if (File.Exists(remoExe))
                    {
                        // remoterm is started without waiting for it.
                        Process remoProc = Process.Start(remoExe);

                        // This key should be also removed on uninstall
                        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                        if (key != null)
                        {
                            // Registers the exe under the current user's Run key so Windows starts
                            // it at logon.
                            key.SetValue("RemoTerm.exe", WELTETIX.Misc.IO.InstallPath.RemoTermExe);
                        }
                    }
                    else
                    {
                        PTrace.DW("Unable to start {0} - file not found", remoExe);
                    }
                }
            }
            catch (Exception e)
            {
                // Process, registry and file failures are only traced, so callers never see an
                // exception.
                PTrace.DERR(e);
            }
        }

        /// <summary>
        /// Reads the current combo and list selections and does nothing until both are set.
        /// </summary>
        private void UpdateRemoTerm()
        {
            IDeviceConfig device = m_ComboxBoxDevices.SelectedItem as IDeviceConfig;
            RemoteInfo remoteInfo = m_ListBoxRemotes.SelectedItem as RemoteInfo;
            if (device == null || remoteInfo == null)
            {
                return;
            }
            InternalUpdateRemoterm(device, remoteInfo);
        }

    }
}
