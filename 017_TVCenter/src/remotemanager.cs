/*
 * Picks a default remote control when none is configured. Unless forced, it returns as soon as
 * RemoteDevice or RemoteType is already stored. Otherwise it scans the configured devices and, for
 * the first in-use device whose product info lists the protocol of the "Flat" remote, stores that
 * device id and remote name as user settings. It then passes both to
 * SettingsPageRemote.InternalUpdateRemoterm to reconfigure the external remoterm process. If no
 * device matches, nothing is written.
 */
using System;
using System.Collections.Generic;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;

namespace TvApp
{
    public class RemoteManager
    {
        /// <summary>
        /// Selects the first device in use that supports the "Flat" remote,
        /// unless a remote is already configured or an initial selection is forced.
        /// </summary>
        public static void SelectInitialRemote(bool bInit)
        {
            PTrace.D1("SelectInitialRemote");
            // With bInit false, a non-empty stored value for either key counts as already
            // configured. With bInit true, the check is skipped and existing values can be
            // overwritten.
            if (!bInit)
            {
                String value = App.Current.SettingsBag.Settings.Get("RemoteDevice", string.Empty);
                if (value != string.Empty)
                {
                    return;
                }
                value = App.Current.SettingsBag.Settings.Get("RemoteType", string.Empty);
                if (value != string.Empty)
                {
                    return;
                }
            }

            List<IDeviceConfig> deviceConfigs = new List<IDeviceConfig>();
            ConfigurationManager.Global.DevicesGet(deviceConfigs, typeof(DeviceConfig));
            PTrace.D1("{0} devices", deviceConfigs.Count);

            foreach (IDeviceConfig device in deviceConfigs)
            {
                PTrace.D1("device={0} state={1}", device.PvrId, device.State & DeviceState.InUse);
                // State is a flag set; only the InUse bit decides whether the device is
                // considered.
                if ((device.State & DeviceState.InUse) != 0)
                {
                    String sourceName = PvrDeviceHelper.GetSourceName(device.PvrId);
                    DeviceInfo info = ProductManager.Global.GetDeviceInfo(sourceName);
                    if (info != null && info.RemoteProtocols.Length != 0)
                    {
                        PTrace.D1("{0} remote protocols", info.RemoteProtocols.Length);
                        // The "Flat" remote info is looked up again for each qualifying device and
                        // is not null-checked.
                        RemoteInfo remoteInfo = ProductManager.Global.GetRemoteInfo("Flat");
                        if (Array.IndexOf(info.RemoteProtocols, remoteInfo.Protocol) >= 0)
                        {
                            PTrace.D1("set device={0} remote={1}", device.PvrId, remoteInfo.Name);
                            App.Current.SettingsBag.Settings.Set("RemoteDevice", device.PvrId, SettingsType.User);
                            App.Current.SettingsBag.Settings.Set("RemoteType", remoteInfo.Name, SettingsType.User);
                            SettingsPageRemote.InternalUpdateRemoterm(device, remoteInfo);
                            // The first matching device wins; later devices are not examined.
                            break;
                        }
                    }
                }
            }
        }
    }
}
