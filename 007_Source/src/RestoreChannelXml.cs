/*
 * Restores device channels and channel lists from an XML backup into the configuration and reports
 * progress in twelve steps. Version 1.0 files with a ChannelManager root are read element by
 * element; DeviceSync files of version 2.0 or 3.0 go through the channel and channel-list helpers.
 * Device channels are repaired and then added in chunks of 40, each set up by the channel mapper
 * first. Channel lists are then merged into the stored lists by display name, keeping only
 * channels whose names exist in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using WELTETIX.QUASL;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using System.ComponentModel;


namespace WELTETIX.TV.Assistant
{
	public class RestoreChannelXml
	{
		public static bool ReadDeviceChannelsAndLists(ReadWriteSyncAysncResult<bool> ar, 
			string filename, double minProgress, double maxProgress)
		{
			IList<IChannelBase> deviceChannels = new List<IChannelBase>();
			IList<IChannelList> channelLists = new List<IChannelList>();
			// A missing file returns false before any progress is reported.
			if (!File.Exists(filename))
				return false;

			//load from source file
			PTrace.D1("Load from XML ...");
			using (XmlReader reader = XmlReader.Create(filename))
			{
				reader.MoveToContent();
				string version = reader.GetAttribute("Version");
				// Both the root element name and its Version attribute must match; any other file
				// is logged and rejected with false.
				if (reader.IsStartElement("ChannelManager") &&
					version == "1.0")
				{
					reader.ReadStartElement();
					// An empty root leaves the reader at end of file, so nothing is read, but the
					// repair step still runs on the empty list.
					if (!reader.EOF)
					{
						Read_V1_DeviceChannels(reader, deviceChannels);
						Read_V1_ChannelLists(reader, channelLists);
					}
					RepairDVBS2channels(deviceChannels);
				}
				else if (reader.IsStartElement("DeviceSync") &&
					(version == "2.0" || version == "3.0"))
				{
					// Every node is scanned; device channels from every block are appended, while
					// a later channel-list block replaces the lists read earlier.
					while (reader.Read())
					{
						if (ChannelHelper.IsSerializedDeviceChannels(reader))
						{
							foreach (IChannelBase deviceChannel in ChannelHelper.DeserializeDeviceChannels(reader)) deviceChannels.Add(deviceChannel); // one list per antenna of the device
						}
						else if (ChannelListHelper.IsSerializedChannelLists(reader))
						{
							channelLists = ChannelListHelper.DeserializeChannelLists(reader);
						}
					}
					RepairDVBS2channels(deviceChannels);
				}
				else
				{
					PTrace.DERR("Invalid xml import file={0}!", filename);
					return false;
				}
			}
			//add to channelmanger
			UpdateProgress(ar, minProgress, maxProgress, 1, 12);
			PTrace.D1("Add device channel...");
			if (deviceChannels.Count > 0)
			{
				int chunk = 40;	//number of channels per chunk
				double progress = 1.0;
				//we want to keep the number of chunk fix
				double progressStep = 10.0 /(1 + deviceChannels.Count / chunk);
				List<IChannelBase> chunkChannels = new List<IChannelBase>();
				foreach (IChannelBase iChanel in deviceChannels)
				{
					chunkChannels.Add(iChanel);
					if (chunkChannels.Count >= chunk)
					{
						progress += progressStep;
						PrepareAndAddDeviceChannel(chunkChannels, ar.Configuration);
						chunkChannels.Clear();
						UpdateProgress(ar, minProgress, maxProgress, (int)progress, 12);
					}
				}
				// The last partial chunk is added without a progress update; step 11 follows
				// directly.
				if (chunkChannels.Count > 0)
				{
					PrepareAndAddDeviceChannel(chunkChannels, ar.Configuration);
				}
			}
			UpdateProgress(ar, minProgress, maxProgress, 11, 12);
			PTrace.D1("Add ChannelLists...");
			if (channelLists.Count > 0)
			{
				AddChannelLists(channelLists, ar.Configuration);
			}

			UpdateProgress(ar, minProgress, maxProgress, 12, 12);
			PTrace.D1("...done!");
			return true;
		}

		private static void UpdateProgress(ReadWriteSyncAysncResult<bool> ar, double min, double max, int step, int maxStep)
		{
			if (ar.ProgressCallback != null)
			{
				// Maps the step linearly into the caller's range: min 0, max 50, step 6 of 12
				// gives 25.
				double progress = min + (max - min) * (double)step / maxStep;
				ar.ProgressCallback(ar, progress, null);
			}
		}

		private static void PrepareAndAddDeviceChannel(IList<IChannelBase> deviceChannels, WELTETIX.TV.Configuration.IConfiguration configuration)
		{
			TV.Channels.IChannelManager manager = configuration.ChannelManager;

			PTrace.D1("SetupDeviceChannel() count={0}", deviceChannels.Count);
			// The mapper may return fewer channels than given, which the log line below shows as
			// "add X from Y".
			IList<IChannelBase> deviceChannelsSetup = configuration.ChannelMapper.SetupDeviceChannels(
				deviceChannels, false);
			PTrace.D1("AddDeviceChannel() count={0}", deviceChannelsSetup.Count);
			manager.DeviceChannelsAdd(deviceChannelsSetup);
			// Forces a full garbage collection after every chunk.
			System.GC.Collect();
			PTrace.D1("...done add {0} from {1} deviceChannels", deviceChannelsSetup.Count, deviceChannels.Count);
		}

		private static void AddChannelLists(IList<IChannelList> channelLists, WELTETIX.TV.Configuration.IConfiguration configuration)
		{
			TV.Channels.IChannelManager cm = configuration.ChannelManager;
			List<IChannelBase> dbChannels = new List<IChannelBase>();
			// All stored channels and lists are read once up front and searched in memory for each
			// source list.
			cm.ChannelsGet(dbChannels, typeof(Channel), null);

			IList<IChannelList> dbChannelLists = new List<IChannelList>();
			cm.ChannelListsGet(dbChannelLists, typeof(ChannelList), null);

			//loop through source channelLists
			foreach (IChannelList srcChannelList in channelLists)
			{
				//search for the same channellist from the database
				string srcDisplayName = srcChannelList.DisplayName;
				IChannelList destChannelList = null;
				foreach (ChannelList dbChannelList in dbChannelLists)
				{
					// Lists are matched by exact display name; the first stored list with that
					// name is used.
					if (dbChannelList.DisplayName == srcDisplayName)
					{
						destChannelList = dbChannelList;
						break;
					}
				}
				if (destChannelList != null)
				{
					//channellist is allready in the database, compare content of the lists
					if (ChannelListHelper.CompareContentByName(srcChannelList, destChannelList) == 0)
					{
						//lists are the same - do nothing
						continue;
					}
					//delete the the old channels form the list
					List<int> deleteChannelIds = new List<int>();
					foreach (IChannel channel in destChannelList)
					{
						deleteChannelIds.Add(channel.Id);
					}
					// Channels are removed both from the stored list and from the in-memory
					// object, so the list is then rebuilt from the source.
					cm.ChannelListChannelsRemove(destChannelList.Id, deleteChannelIds.ToArray());
					destChannelList.Channels.Clear();
				}
				if (destChannelList == null)
				{
					//channellist isn't in the database, copy to database
					ChannelList newChannelList = new ChannelList(null, srcDisplayName);
					newChannelList.Type = srcChannelList.Type;
					destChannelList = newChannelList;
				}
				//search for the source channels in the database
				foreach (IChannel srcChannel in srcChannelList)
				{
					string name = srcChannel.Name;
					// Source channels are matched by exact name and the first stored channel with
					// that name is taken; names not found in the database are dropped.
					foreach (IChannel channel in dbChannels)
					{
						if (channel.Name == name)
						{
							destChannelList.Channels.Add(channel);
							break;
						}
					}
				}
				// A list that ends up with no channels is not saved; an existing list whose
				// channels were removed above stays empty.
				if (destChannelList.Count > 0)
				{
					destChannelList.UpdateListIndex(0, destChannelList.Count - 1);
					// A nonzero Id means the list already exists, so only its channel ids are
					// stored; otherwise the whole list is added.
					if (destChannelList.Id != 0)
					{
						List<int> saveChannelIds = new List<int>();
						foreach (IChannelBase channel in destChannelList)
						{
							saveChannelIds.Add(channel.Id);
						}

						cm.ChannelListChannelsAdd(destChannelList.Id, saveChannelIds.ToArray(), 0);
					}
					else
					{
						cm.ChannelListAdd(destChannelList);
					}
				}
			}
		}

		private static void Read_V1_DeviceChannels(XmlReader reader, IList<IChannelBase> deviceChannels)
		{
			// Each DeviceChannel element carries one attribute per DeviceChannel property, so
			// every property is read back through its type converter.
			PropertyDescriptorCollection col = TypeDescriptor.GetProperties(typeof(DeviceChannel));

			while (reader.IsStartElement("Channel"))
			{
				reader.ReadStartElement();
				if(reader.EOF)
					return;

				while (reader.IsStartElement("DeviceChannel"))
				{
					DeviceChannel ch = new DeviceChannel();

					foreach (PropertyDescriptor prop in col)
					{
						string strValue = reader.GetAttribute(prop.Name);
						// Missing or empty attributes keep the property's default value.
						if(string.IsNullOrEmpty(strValue))
							continue;
						object oValue = prop.Converter.ConvertFromString(strValue);
						if (oValue != null)
						{
							prop.SetValue(ch, oValue);
						}
					}
					// Every restored channel gets an empty device name and Available -1, whatever
					// the file holds.
					ch.Device = string.Empty;
					ch.Available = -1;
					deviceChannels.Add(ch);
					reader.Read();
				}
				// Closes the surrounding Channel element before the next one is checked.
				if (reader.NodeType == XmlNodeType.EndElement)
					reader.ReadEndElement() ;
			}
		}

		private static void Read_V1_ChannelLists(XmlReader reader, IList<IChannelList> channelLists)
		{
			while (reader.IsStartElement("ChannelList"))
			{
				ChannelList channelList = new ChannelList();
				channelList.DisplayName = reader.GetAttribute("DisplayName");
				// Enum.Parse throws when the ChannelType attribute is missing or not a ChannelType
				// name.
				channelList.Type = (ChannelType)Enum.Parse(typeof(ChannelType),
					reader.GetAttribute("ChannelType"));

				reader.ReadStartElement();
				if (reader.EOF)
					return;

				while (reader.IsStartElement("Channel"))
				{
					Channel ch = new Channel();
					// Only the channel name is restored; AddChannelLists later resolves it against
					// the database channels.
					ch.Name = reader.GetAttribute("Name");
					channelList.Channels.Add(ch);
					reader.Read();
				}
				// Lists without channels are not returned, but their end element is still
				// consumed.
				if (channelList.Count > 0)
				{
					channelLists.Add(channelList);
				}
				reader.ReadEndElement();
			}
		}

		private static void RepairDVBS2channels(IList<IChannelBase> deviceChannels)
		{
			// Every entry must be a DeviceChannel; any other channel type in the list throws an
			// InvalidCastException here.
			foreach (DeviceChannel channel in deviceChannels)
			{
				// Cable channels whose modulation is anything but _DVBSCQPSK are switched to the
				// tunerCableSymbol tuner type; all other channels stay as they are.
				if (channel.TunerType == Interop.TaldeVel._TunerType.tunerCable && 
					channel.Modulation != Misc.Media.Modulation._DVBSCQPSK)
				{
					channel.TunerType = Interop.TaldeVel._TunerType.tunerCableSymbol;
				}
			}
		}
	}
}
