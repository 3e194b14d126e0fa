/*
 * Static helpers for channel objects: they build identity keys, normalize names through an alias
 * table, format channel numbers and frequencies, compare channels, step through a channel list
 * with wrap-around, and read or write device channels as XML attributes. Name lookups share two
 * static dictionaries. These stay null until the first lookup, when __Setup creates them and loads
 * ChannelTranslator.xml through OnReadContent. GetUniqueKey builds on GetVirtualKey, which builds
 * on GetNormalizedName, and IsSameVirtualChannel falls back from virtual ids to these keys.
 * Serialization writes properties by reflection as attributes, and deserialization maps attributes
 * back onto a new DeviceChannel by property name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

using WELTETIX.Misc.IO;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Helper
{
    public static class ChannelHelper
    {
        #region CONSTANTS

        /// <summary>
        /// String2ChannelNo splits on this character, while ChannelNo2String writes a literal '.'
        /// in its format, so the two must agree for a channel number to round-trip.
        /// </summary>
        public const char MajorMinorChannelSeparator = '.';

        #endregion CONSTANTS


        #region retrieving infomation from a deviceChannel

        static public string GetUniqueKey(IDeviceChannel deviceChannel)
        {
            string key;
            // Fields are joined with '|' as virtual key, frequency, original network id, transport
            // stream id and service id, e.g. "<ChannelType>_Name|474000|1|2|3". Because the
            // virtual key is included, two services with identical tuning data still differ when
            // their names normalize differently.
            key = GetVirtualKey(deviceChannel) + "|" +
                  deviceChannel.Frequency + "|" +
                  deviceChannel.OriginalNetworkId + "|" +
                  deviceChannel.TransportStreamId + "|" +
                  deviceChannel.ServiceId;
            // for satellite channel, we need to specify the antenna and modulation
            if (TunerHelper.IsSat(deviceChannel.TunerType))
            {
                key += "|" + deviceChannel.Antenna;
                key += "|" + deviceChannel.Modulation;
            }

            return key;
        }

        /// <summary>
        /// Joins the channel type and the normalized display name with '_', so all aliases of one
        /// channel give the same key whatever their casing. DeviceChannel2Channel uses this key to
        /// find the linked channel.
        /// </summary>
        static public string GetVirtualKey(IDeviceChannel deviceChannel)
        {
            return string.Format("{0}_{1}", deviceChannel.ChannelType, GetNormalizedName(deviceChannel.DisplayName));
        }

        static public string GetNormalizedName(IDeviceChannel deviceChannel)
        {
            return GetNormalizedName(deviceChannel.DisplayName);
        }

        /// <summary>
        /// Lowercases the name and looks it up in the alias table, which maps each lowercased
        /// channel name and alias to the name as written in its Channel element. Unknown names come
        /// back unchanged, so "FOO" becomes "Foo" only if "foo" is listed. A null name throws when
        /// ToLower is called.
        /// </summary>
        static public string GetNormalizedName(string originalName)
        {
            // __Setup creates both dictionaries together, so checking either one is enough to
            // trigger the one-time load.
            if (s_ChannelTranslator == null)
            {
                __Setup();
            }

            string normalizedName;
            if (s_ChannelTranslator.TryGetValue(originalName.ToLower(), out normalizedName))
            {
                return normalizedName;
            }

            return originalName;
        }

        /// <summary>
        /// Keys of the short-name table are normalized names in their written casing, so pass the
        /// result of GetNormalizedName, not a raw or lowercased name. Without an entry the input is
        /// returned as is.
        /// </summary>
        static public string GetShortChannelName(string normalizedChannelName)
        {
            if (s_ShortChannelNames == null)
            {
                __Setup();
            }

            string shortChannelName;
            if (s_ShortChannelNames.TryGetValue(normalizedChannelName, out shortChannelName))
            {
                return shortChannelName;
            }

            return normalizedChannelName;
        }

        /// <summary>
        /// Zero means no number: (5, 2) gives "5.2", (5, 0) gives "5", and a major of 0 gives an
        /// empty string whatever the minor is.
        /// </summary>
        static public string ChannelNo2String(int majorChannelNo, int minorChannelNo)
        {
            if (majorChannelNo != 0)
            {
                if (minorChannelNo != 0)
                {
                    return string.Format("{0}.{1}", majorChannelNo, minorChannelNo);
                }
                else
                {
                    return string.Format("{0}", majorChannelNo);
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses "major.minor". A missing minor part yields 0, and parts after the second are
        /// ignored. The return value is the outcome of the last TryParse that ran: "5" and "5.2"
        /// give true, and "x.2" also gives true with major 0, because only the minor parse is
        /// reported.
        /// </summary>
        static public bool String2ChannelNo(string input, out int majorChannelNo, out int minorChannelNo)
        {
            string[] splitInput = input.Split(MajorMinorChannelSeparator);
            bool result = false;
            if (splitInput.Length > 0) result = Int32.TryParse(splitInput[0], out majorChannelNo);
            else majorChannelNo = 0;
            if (splitInput.Length > 1) result = Int32.TryParse(splitInput[1], out minorChannelNo);
            else minorChannelNo = 0;
            return result;
        }

        /// <summary>
        /// Produces e.g. "Name (5.2)". A null channel or an empty name gives an empty string, and
        /// the name alone is returned when there is no channel number.
        /// </summary>
        static public string Channel2DisplayName(IChannelBase channelBase)
        {
            if (channelBase == null)
            {
                return string.Empty;
            }

            string displayName = channelBase.DisplayName;
            if (displayName == string.Empty)
            {
                return displayName;
            }

            string no = ChannelNo2String(channelBase.MajorChannelNo, channelBase.MinorChannelNo);
            if (no == string.Empty)
            {
                return displayName;
            }

            return string.Format("{0} ({1})", displayName, no);
        }

        /// <summary>
        /// IChannel is tested first, so an object implementing both interfaces reports its own Id.
        /// Any other channel yields 0, which IsSameVirtualChannel treats as not linked.
        /// </summary>
        static public int GetVirtualChannelId(this IChannelBase channel)
        {
            if (channel is IChannel)
            {
                return channel.Id;
            }
            else if (channel is IDeviceChannel)
            {
                return (channel as IDeviceChannel).VirtualChannelId;
            }

            return 0;
        }

        /// <summary>
        /// Decides in three stages: equal virtual ids when both are nonzero; otherwise equal unique
        /// keys when both are device channels; otherwise, only for two input channels, equal
        /// display names. A stage applies only when both sides qualify, so one linked and one
        /// unlinked channel fall through to the key comparison.
        /// </summary>
        static public bool IsSameVirtualChannel(this IChannelBase channelA, IChannelBase channelB)
        {
            // VirtualChannelId can be 0 for unlinked DeviceChannels and Channels
            int virtualIdA = GetVirtualChannelId(channelA);
            if (virtualIdA != 0)
            {
                int virtualIdB = GetVirtualChannelId(channelB);
                if (virtualIdB != 0)
                {
                    return (virtualIdA == virtualIdB);
                }
            }
            
            string uniqueKeyA = (channelA as IDeviceChannel) != null ? GetUniqueKey(channelA as IDeviceChannel) : string.Empty;
            if (!string.IsNullOrEmpty(uniqueKeyA))
            {
                string uniqueKeyB = (channelB as IDeviceChannel) != null ? GetUniqueKey(channelB as IDeviceChannel) : string.Empty;
                if (!string.IsNullOrEmpty(uniqueKeyB))
                {
                    return (uniqueKeyA == uniqueKeyB);
                }
            }

            return (((channelA is IInputChannel) && (channelB is IInputChannel)) && (channelA.DisplayName == channelB.DisplayName));
        }

        /// <summary>
        /// Compares by Id. If either side is null, the result is true only when both are null.
        /// </summary>
        static public bool IsSameDeviceChannel(IDeviceChannel channelA, IDeviceChannel channelB)
        {
            if(channelA != null && channelB != null)
                return (channelA.Id == channelB.Id);

            return channelA == channelB; // both null?
        }
        
        /// <summary>
        /// Scans for an index whose channel has Available greater than zero, excluding startIdx and
        /// including endIdx. It moves downward when startIdx is above endIdx and upward otherwise.
        /// Null entries are skipped, and -1 means none was found. Callers pass Count or -1 as
        /// startIdx so that the last index or index 0 is included in a wrapped search.
        /// </summary>
        static private int __FindAvailableChannelIdx(IChannelList channelList, int startIdx, int endIdx)
        {
            if (startIdx > endIdx)
            {
                for (int idx = startIdx - 1; idx >= endIdx; idx--)
                {
                    IChannelBase channel = channelList[idx];
                    if (channel != null)
                    {
                        if (channel.Available > 0)
                        {
                            return idx;
                        }
                    }
                }
            }
            else
            {
                for (int idx = startIdx + 1; idx <= endIdx; idx++)
                {
                    IChannelBase channel = channelList[idx];
                    if (channel != null)
                    {
                        if (channel.Available > 0)
                        {
                            return idx;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Searches below currentIndex down to 0, then wraps and scans from the last index down to
        /// currentIndex itself. With 5 channels and current 1, it checks 0, then 4, 3, 2, 1, so the
        /// current channel is returned only when no other is available.
        /// </summary>
        static public int FindPrevAvailableChannelIndex(this IChannelList channelList, int currentIndex)
        {
            int prevChannelIndex = __FindAvailableChannelIdx(channelList, currentIndex, 0);
            if (prevChannelIndex < 0)
            {
                prevChannelIndex = __FindAvailableChannelIdx(channelList, channelList.Count, currentIndex);
            }

            return prevChannelIndex;
        }

        /// <summary>
        /// Searches above currentIndex up to the last index, then wraps from 0 up to currentIndex.
        /// With 5 channels and current 3, it checks 4, then 0, 1, 2, 3. A null or empty list gives
        /// -1.
        /// </summary>
        static public int FindNextAvailableChannelIndex(this IChannelList channelList, int currentIndex)
        {
            if (channelList == null || channelList.Count == 0)
            {
                return -1;
            }

            int nextChannelIndex = __FindAvailableChannelIdx(channelList, currentIndex, channelList.Count - 1);
            if (nextChannelIndex < 0)
            {
                nextChannelIndex = __FindAvailableChannelIdx(channelList, -1, currentIndex);
            }

            return nextChannelIndex;
        }

        static private void __Setup()
        {
            // Both dictionaries must exist before loading, because OnReadContent adds entries to
            // them while the file is read.
            s_ChannelTranslator = new Dictionary<string, string>();
            s_ShortChannelNames = new Dictionary<string, string>();
            XMLLoader.Load("ChannelTranslator.xml", OnReadContent);
        }

        /// <summary>
        /// Frequency is in kHz and is widened to long before multiplying by 1000: 11,000,000 kHz is
        /// 11,000,000,000 Hz, which exceeds int range. Satellite channels use the "f2" format plus
        /// " H" or " V" for horizontal or vertical polarisation, and other tuners use "f1". A null
        /// channel gives an empty string.
        /// </summary>
        static public string FrequencyToString(IDeviceChannel dc)
        {
            if (dc == null)
            {
                return string.Empty;
            }

            if (TunerHelper.IsSat(dc.TunerType))
            {
                var result = WELTETIX.Translation.TranslatorHelper.Samplerate2String(((long)dc.Frequency * 1000), "f2", 1000000L);
                switch (dc.Polarisation)
                {
                    case Polarisation.Horizontal:
                        result += " H";
                        break;
                    case Polarisation.Vertical:
                        result += " V";
                        break;
                }

                return result;
            }
            else
            {
                return WELTETIX.Translation.TranslatorHelper.Samplerate2String(((long)dc.Frequency * 1000), "f1", 1000000L);
            }
        }

        /// <summary>
        /// Asks channelManager for a channel of channelClass whose key equals this device channel's
        /// virtual key. Non-device channels give null.
        /// </summary>
        static public IChannel DeviceChannel2Channel(IChannelManager channelManager, IChannelBase channel, Type channelClass)
        {
            IDeviceChannel deviceChannel = channel as IDeviceChannel;
            if (deviceChannel == null)
            {
                return null;
            }

            string virtualKey = GetVirtualKey(deviceChannel);
            if (string.IsNullOrEmpty(virtualKey))
            {
                return null;
            }

            return channelManager.ChannelGet(virtualKey, channelClass);
        }

        /// <summary>
        /// Highest file version this reader accepts. A newer Version attribute aborts loading and a
        /// missing one is accepted, while a malformed one makes the Version constructor throw.
        /// </summary>
        static private Version c_XmlVersion = new Version(1, 0);

        /// <summary>
        /// The root must be a ChannelAlias element. Each Channel element sets the current
        /// normalized name, maps its lowercased name to itself and, if it has a Short attribute,
        /// maps the name to that short form. Each Alias element maps its lowercased name to the
        /// most recent Channel name, and aliases that come before any Channel are ignored.
        /// </summary>
        static private void OnReadContent(XmlReader reader)
        {
            if (!reader.IsStartElement("ChannelAlias"))
            {
                PTrace.DERR("Invalid XML file {0}!", reader.BaseURI);
                return;
            }

            string version = reader.GetAttribute("Version");
            if (!string.IsNullOrEmpty(version))
            {
                if (c_XmlVersion < new Version(version))
                {
                    PTrace.DERR("Invalid version in XML file {0}!", reader.BaseURI);
                    return;
                }
            }

            string normalizedName = string.Empty;
            string shortChannelName = string.Empty;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Channel")
                    {
                        normalizedName = reader.GetAttribute("Name");
                        try
                        {
                            // Dictionary.Add throws on a duplicate key, and ToLower throws when
                            // the Name attribute is missing. Both are caught and logged, so one
                            // bad entry does not stop the load and the first mapping for a key is
                            // kept.
                            s_ChannelTranslator.Add(normalizedName.ToLower(), normalizedName);
                        }
                        catch
                        {
                            PTrace.DERR("Unexpected Entry for channel {0} in ChannelTranslator.xml", normalizedName);
                        }

                        shortChannelName = reader.GetAttribute("Short");
                        if (!string.IsNullOrEmpty(shortChannelName))
                        {
                            try
                            {
                                // Keyed by the name as written, not lowercased, which is why
                                // GetShortChannelName needs the exact normalized name.
                                s_ShortChannelNames.Add(normalizedName, shortChannelName);
                            }
                            catch
                            {
                                PTrace.DERR("Unexpected short Entry {0} for channel {1} in ChannelTranslator.xml", shortChannelName, normalizedName);
                            }
                        }
                    }
                    else if (reader.Name == "Alias" && !string.IsNullOrEmpty(normalizedName))
                    {
                        string originalName = reader.GetAttribute("Name");
                        try
                        {
                            s_ChannelTranslator.Add(originalName.ToLower(), normalizedName);
                        }
                        catch
                        {
                            PTrace.DERR("Unexpected Entry {0} for channel {1} in ChannelTranslator.xml", originalName, normalizedName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for the six listed MHP service types; null or any other service type gives
        /// false.
        /// </summary>
        public static bool IsAVCDeviceChannel(IDeviceChannel channel)
        {
            if (channel != null)
            {
                switch (channel.ServiceType)
                {
                    case ServiceType.DigitalVideoBroadcastMHP:
                    case ServiceType.DigitalVideoBroadcastMHPTeletext:
                    case ServiceType.DigitalVideoBroadcastMHPVps:
                    case ServiceType.DigitalVideoBroadcastMHPWss:
                    case ServiceType.DigitalVideoBroadcastMHPCCdata:
                    case ServiceType.DigitalVideoBroadcastMHPAudio:
                            return true;
                }
            }

            return false;
        }
        #endregion retrieving infomation from a deviceChannel

        #region IChannelLogo handling

        /// <summary>
        /// Turns a channel name into a logo file name: strips a trailing parenthesized part,
        /// replaces spaces with underscores, passes the result through FileHelper.ValidateFilename
        /// and appends ".png". Null or empty input gives an empty string without the extension.
        /// </summary>
        static public string ValidateChannelLogoZipId(string id)
        {
            if (string.IsNullOrEmpty(id)) return string.Empty;
            
            // remove Network names (e.g. 'blau TV (HD+)' -> 'blau TV')
            if (id.EndsWith(")"))
            {
                int index = id.LastIndexOf('(');
                // Requiring index > 0 keeps a name that begins with '(', such as "(X)", whole
                // instead of reducing it to an empty string.
                if (index > 0)
                {
                    id = id.Substring(0, index).Trim();
                }
            }
            return FileHelper.ValidateFilename(id.Replace(' ','_'), "") + ".png";
        }

        #endregion IChannelLogo handling

        #region DeviceChannel Serialization

        /// <summary>
        /// Writes one DeviceChannel element whose attributes are property names with their ToString
        /// values. Null values produce no attribute.
        /// </summary>
        static public void SerializeDeviceChannel(XmlWriter writer, IDeviceChannel deviceChannel)
        {
            writer.WriteStartElement("DeviceChannel");
            SerializeChannelBase(writer, deviceChannel);

            // GetProperties on an interface type returns only the members that interface declares,
            // not inherited ones, which is why the IChannelBase properties are written separately
            // above.
            PropertyInfo[] properties = typeof(IDeviceChannel).GetProperties();
            foreach (PropertyInfo info in properties)
            {
                if (info.Name == "AntennaConfig")     // can't serialize as string
                    continue;
                object value = info.GetValue(deviceChannel, null);
                if (value != null)
                {
                    writer.WriteAttributeString(info.Name, value.ToString());
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Id and Available are left out, so a deserialized channel keeps the Id and availability
        /// of a freshly created DeviceChannel.
        /// </summary>
        static public void SerializeChannelBase(XmlWriter writer, IChannelBase channelBase)
        {
            PropertyInfo[] properties = typeof(IChannelBase).GetProperties();
            foreach (PropertyInfo info in properties)
            {
                if (info.Name != "Available" && info.Name != "Id")
                {
                    object value = info.GetValue(channelBase, null);
                    if (value != null)
                    {
                        writer.WriteAttributeString(info.Name, value.ToString());
                    }
                }
            }
        }

        static public bool IsSerializedDeviceChannel(XmlReader reader)
        {
            return reader.IsStartElement("DeviceChannel");
        }

        /// <summary>
        /// Reads only the attributes of the element the reader is on and does not move the reader.
        /// TypeDescriptor on the concrete class also lists inherited properties, so both base and
        /// device attributes are matched by name and converted with each property's TypeConverter.
        /// Absent or empty attributes leave the default value.
        /// </summary>
        static public IDeviceChannel DeserializeDeviceChannel(XmlReader reader)
        {
            System.ComponentModel.PropertyDescriptorCollection pdc = System.ComponentModel.TypeDescriptor.GetProperties(typeof(DeviceChannel));
            DeviceChannel deviceChannel = new DeviceChannel();
            foreach (System.ComponentModel.PropertyDescriptor pd in pdc)
            {
                string value = reader.GetAttribute(pd.Name);
                if (!string.IsNullOrEmpty(value))
                {
                    object convertedValue = pd.Converter.ConvertFromString(value);
                    if (convertedValue != null)
                    {
                        pd.SetValue(deviceChannel, convertedValue);
                    }
                }
            }

            return deviceChannel;
        }

        /// <summary>
        /// Wraps all channels, in list order, in one DeviceChannels element.
        /// </summary>
        static public void SerializeDeviceChannels(XmlWriter writer, IList<IDeviceChannel> deviceChannels)
        {
            writer.WriteStartElement("DeviceChannels");
            foreach (IDeviceChannel deviceChannel in deviceChannels)
            {
                SerializeDeviceChannel(writer, deviceChannel);
            }
            writer.WriteEndElement();
        }

        static public bool IsSerializedDeviceChannels(XmlReader reader)
        {
            return reader.IsStartElement("DeviceChannels");
        }

        /// <summary>
        /// Expects the reader on a DeviceChannels start element. DeviceChannel elements carry only
        /// attributes, so each Read steps to the next node, and IsStartElement moves past
        /// whitespace to the next content node. The loop ends at the first node that is not a
        /// DeviceChannel start element, such as the closing tag, and an empty element yields an
        /// empty list.
        /// </summary>
        static public IList<IChannelBase> DeserializeDeviceChannels(XmlReader reader)
        {
            IList<IChannelBase> deviceChannels = new List<IChannelBase>();
            if (!reader.IsEmptyElement)  // if it is empty element, it is no need to read further...
            {
                while (reader.Read() && IsSerializedDeviceChannel(reader))
                {
                    IDeviceChannel deviceChannel = DeserializeDeviceChannel(reader);
                    deviceChannels.Add(deviceChannel);
                }
            }

            return deviceChannels;
        }

        #endregion DeviceChannel Serialization

        #region EpgChannel

        /// <summary>
        /// True for EPG-type channels, except device channels on an analog tuner; null gives false.
        /// </summary>
        static public bool IsEpgChannel(IChannelBase channelBase)
        {
            bool result = channelBase != null && channelBase.ChannelType == ChannelType.Epg;
            if (result)
            {
                IDeviceChannel deviceChannel = channelBase as IDeviceChannel;
                if (deviceChannel != null && TunerHelper.IsAnalog(deviceChannel.TunerType))
                {
                    result = false;      // don't support useSubChannel for analog channel
                }
            }

            return result;
        }

        #endregion EpgChannel

        /// <summary>
        /// Lowercased channel names and aliases mapped to normalized names; null until the first
        /// lookup runs __Setup.
        /// </summary>
        static private Dictionary<string, string> s_ChannelTranslator = null;
        /// <summary>
        /// Normalized names, in their written casing, mapped to short names.
        /// </summary>
        static private Dictionary<string, string> s_ShortChannelNames = null;
    }
}
