/*
 * Declares how devices are installed, uninstalled and listed: installation runs asynchronously,
 * starting with BeginDeviceInstall under a timeout and finishing with EndDeviceInstall, while
 * listing fills a collection the caller passes in.
 */
using System;
using System.ComponentModel;
using Interop.TaldeVel;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Assistant
{
    public delegate void DeviceChangedEventHandler(Object sender, DeviceChangedEventArgs e);
    public enum DeviceChangedType { Added, Removed, Changed };

    public interface IDeviceManager : INotifyPropertyChanged
    {
        event DeviceChangedEventHandler DeviceChanged;

        /// <summary>
        /// Pass the returned IAsyncResult to EndDeviceInstall to get the bool outcome.
        /// </summary>
        IAsyncResult BeginDeviceInstall(AsyncCallback callback, int timeoutInMilliSeconds);

        bool EndDeviceInstall(IAsyncResult asyncResult);

        void DeviceUninstall(IDeviceConfig device);

        IConfigurationManager ConfigurationManager { get; }

        void GetDevices(IDeviceCollection devices);

        void GetDevicesWithConfigurations(
            IDeviceCollection devices, IConfigurationManager configurationManager, IConfiguration configuration);

    }
}
