/*
 * Writes device channels and channel lists to an XML file whose root is DeviceSync, tagged with a
 * version attribute. When the async result carries a logical disk, only the device whose PVR id
 * matches the disk's associated id is used, and its channels are written once per antenna
 * configuration of that device. Without a disk, all device channels are written. Channel lists are
 * always written unfiltered, and a write failure deletes the file before the exception propagates.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using WELTETIX.Misc.IO;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;

namespace WELTETIX.TV.Assistant
{
    public class SaveRestoreChannel
    {
        /// <summary>
        /// Version(3,0).ToString() gives "3.0", which is written as the root's Version attribute.
        /// </summary>
        static Version c_XmlVersion = new Version(3,0);

        public static bool WriteDeviceChannelsAndLists(ReadWriteSyncAysncResult<bool> ar, string fileChannels, double minProgress, double maxProgress)
        {
            IDevice devSync = null;

            // With no logical disk the device lookup is skipped and devSync stays null, which
            // selects the unfiltered channel write below.
            if (ar.LogicalDisk != null)
            {
                // find the device with pvr id of ar.LogicalDisk.AssociatedPvrId;
                DeviceCollection devColl = new DeviceCollection();
                ar.DeviceManager.GetDevicesWithConfigurations(devColl, ar.ConfigurationManager, ar.Configuration);
                foreach (IDevice dev in devColl)
                {
                    // Ids are compared ignoring case, and the first device that matches is used.
                    if (dev.PvrId.Equals(ar.LogicalDisk.AssociatedPvrId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        devSync = dev;
                        break;
                    }
                }
                if (devSync == null)
                {
                    // If no device matches, false is returned before any file is created.
                    return false;
                }
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // NewLineOnAttributes puts each attribute on its own indented line.
            settings.NewLineOnAttributes = true;

            try
            {
                using (XmlWriter writer = XmlWriter.Create(fileChannels, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("DeviceSync");
                    writer.WriteAttributeString("Version", c_XmlVersion.ToString());

                    if (devSync != null)
                        WriteDeviceChannels(writer, ar, devSync);
                    else
                        WriteDeviceChannels(writer, ar);

                    // No need to restore ChannelLists per antenna
                    WriteChannelLists(writer, ar);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                // The using block has already closed the writer, so a partly written file can be
                // deleted here.
                if (File.Exists(fileChannels))
                {
                    File.Delete(fileChannels);
                }
                throw ex;
            }

            return true;
        }
        
        private static void WriteDeviceChannels(XmlWriter writer, ReadWriteSyncAysncResult<bool> ar, IDevice device)
        {
            // Antenna configurations are matched to the device by its device configuration id. A
            // device with several matching configurations gets one channel block each, and one
            // with none gets no device channels.
            IAntennaConfigManager acManager = ar.Configuration.AntennaConfigManager;
            List<IAntennaConfig> antennaConfigList = new List<IAntennaConfig>();
            acManager.Get(antennaConfigList, typeof(AntennaConfig), null);
            foreach (IAntennaConfig antennaConfig in antennaConfigList)
            {
                if (antennaConfig.DeviceConfigId == device.DeviceConfig.Id)
                {
                    WriteDeviceChannels(writer, ar, antennaConfig);
                }
            }
        }

        private static void WriteDeviceChannels(XmlWriter writer, ReadWriteSyncAysncResult<bool> ar)
        {
            // A null filter makes DeviceChannelsGet return all device channels.
            __WriteDeviceChannels(writer, ar, null);
        }

        private static void WriteDeviceChannels(XmlWriter writer, ReadWriteSyncAysncResult<bool> ar, IAntennaConfig antennaConfig)
        {
            ChannelFilter filter = new ChannelFilter();

            // Filters the device channels by the antenna configuration's PVR source name, with
            // conditions joined by AND.
            filter.Device = antennaConfig.PvrSourceName;
            filter.Operand = FilterOperand.AND;

            __WriteDeviceChannels(writer, ar, filter);
        }

        private static void __WriteDeviceChannels(XmlWriter writer, ReadWriteSyncAysncResult<bool> ar, ChannelFilter channelFilter)
        {
            IChannelManager chanManager = ar.Configuration.ChannelManager;
            List<IDeviceChannel> deviceChannelList = new List<IDeviceChannel>();
            chanManager.DeviceChannelsGet(deviceChannelList, typeof(DeviceChannel), channelFilter);
            ChannelHelper.SerializeDeviceChannels(writer, deviceChannelList);
        }

        private static void WriteChannelLists(XmlWriter writer, ReadWriteSyncAysncResult<bool> ar)
        {
            IChannelManager chanManager = ar.Configuration.ChannelManager;
            IList<IChannelList> channelLists = new List<IChannelList>();
            // A null filter returns all channel lists.
            chanManager.ChannelListsGet(channelLists, typeof(ChannelList), null);
            ChannelListHelper.SerializeChannelLists(writer, channelLists);
        }
    }
}
