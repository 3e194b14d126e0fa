/*
 * Writes channel lists to XML and reads them back. Each list becomes a ChannelList element with
 * DisplayName and ChannelType attributes and one Channel element per entry holding only its name.
 * A ChannelLists element wraps several of them. The readers expect the XmlReader to be on the
 * matching start element, which the IsSerialized checks test.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using WELTETIX.QUASL;

namespace WELTETIX.TV.Channels
{
	public class ChannelListHelper
	{
		public static void SerializeChannelList(XmlWriter writer, IChannelList channelList)
		{
			writer.WriteStartElement("ChannelList");
			{
				writer.WriteAttributeString("DisplayName", channelList.DisplayName);
				writer.WriteAttributeString("ChannelType", channelList.Type.ToString());

				// Every entry must implement IChannel, or the foreach cast throws
				// InvalidCastException.
				foreach (IChannel channel in channelList)
				{
					writer.WriteStartElement("Channel");
					writer.WriteAttributeString("Name", channel.Name);
					writer.WriteEndElement();
				}

			}
			writer.WriteEndElement();
		}


		public static bool IsSerializedChannelList(XmlReader reader)
		{
			return reader.IsStartElement("ChannelList");
		}


		public static IChannelList DeserializeChannelList(XmlReader reader)
		{
			ChannelList channelList = new ChannelList();

			channelList.DisplayName = reader.GetAttribute("DisplayName");
			// Enum.Parse throws if the attribute is missing or names no ChannelType value.
			channelList.Type = (ChannelType)Enum.Parse(typeof(ChannelType), reader.GetAttribute("ChannelType"));

			if (!reader.IsEmptyElement)
			{
				// Reading stops at the first node that is not a Channel start element, such as the
				// list's end tag. Restored channels carry only their name.
				while (reader.Read() && reader.IsStartElement("Channel"))
				{
					Channel channel = new Channel();
					channel.Name = reader.GetAttribute("Name");
					// This list has no manager, so Channels starts empty and each add goes to the
					// local list.
					channelList.Channels.Add(channel);
				}
			}

			return channelList;
		}


		public static void SerializeChannelLists(XmlWriter writer, IList<IChannelList> channelLists)
		{
			writer.WriteStartElement("ChannelLists");
			{
				foreach (IChannelList channelList in channelLists)
				{
					SerializeChannelList(writer, channelList);
				}
			}
			writer.WriteEndElement();
		}


		public static bool IsSerializedChannelLists(XmlReader reader)
		{
			return reader.IsStartElement("ChannelLists");
		}


		public static IList<IChannelList> DeserializeChannelLists(XmlReader reader)
		{
			IList<IChannelList> channelLists = new List<IChannelList>();
			if (!reader.IsEmptyElement)
			{
				while (reader.Read() && IsSerializedChannelList(reader))
				{
					IChannelList channelList = DeserializeChannelList(reader);
					channelLists.Add(channelList);
				}
			}

			return channelLists;
		}
		
		
		public static int CompareContentByName(IChannelList a, IChannelList b)
		{
		    if (a.Count != b.Count) {
                // Sizes 5 and 3 give 2, sizes 3 and 5 give -2.
                return a.Count - b.Count;
            }
            for (int i = 0; i < a.Count; i++) {
                if ((a[i] as IChannel).Name != (b[i] as IChannel).Name) {
                    // Any mismatch at the same position returns 1, whichever name would sort
                    // first. 0 means equal sizes and identical names in order.
                    return 1;
                }
            }
            return 0;
		}
	}
}
