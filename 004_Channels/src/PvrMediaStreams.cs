/*
 * Implements the COM stream collection over a list of PvrMediaStream objects. The list is built
 * from a channel's StreamInfo text, in which streams are separated by semicolons. Serialize writes
 * that same text from any IMediaStreams3, and indexing is one-based.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELTETIX.TV.Channels;
using WELTETIX.QUASL;

namespace WELTETIX.TV.PvrManager
{
	[ComVisible(true)]
	public class PvrMediaStreams :
		Interop.TaldeVel.IMediaStreams3,
		Interop.TaldeVel.IObjCollection
	{
		#region Constructors

		public PvrMediaStreams(IDeviceChannel channel)
		{
			// A null StreamInfo gives an empty collection. An empty string splits into one entry,
			// so it adds one stream with no parameters.
			if (null == channel.StreamInfo)
			{
				return;
			}
			foreach (string stringInfo in channel.StreamInfo.Split(new char[] { ';' }))
			{
				m_Streams.Add(new PvrMediaStream(stringInfo));
			}
		}

		#endregion

		#region static methods

		public static string Serialize(Interop.TaldeVel.IMediaStreams3 streams)
		{
			int count = streams.Count;
			string serialized = string.Empty;
			for (int i = 1 ; i <= count ; ++i)
			{
				Interop.TaldeVel.IGetSetParamDisp stream = streams[i] as Interop.TaldeVel.IGetSetParamDisp;
				serialized += PvrMediaStream.Serialize(stream) + ";";
			}
			// TrimEnd removes every trailing semicolon, so streams at the end that serialize to
			// empty text are dropped. For example, two streams where the second has no readable
			// parameters give "2:7", which parses back as one stream.
			return serialized.TrimEnd(new char[] { ';' });
		}

		public static void CopyDeviceChannelToPvrMediaStreams (IDeviceChannel channel, Interop.TaldeVel.IMediaStreams3 mediaStreams)
		{
			string serialized = channel.StreamInfo;
			if (null == serialized)
			{
				return;
			}
			foreach (string stringInfo in serialized.Split(new char[] { ';' }))
			{
				PvrMediaStream stream = new PvrMediaStream(stringInfo);
				stream.CopyToPvrMediaStream(mediaStreams);
			}
		}

		#endregion

		#region IMediaStreams3 Members
		public void Add(object Item)
		{
			// Stores a new PvrMediaStream built from the item's parameters, not the item itself.
			m_Streams.Add(
				new PvrMediaStream(Item as Interop.TaldeVel.IGetSetParamDisp)
			);
		}

		public int Count
		{
			get
			{
				return m_Streams.Count;
			}
		}

		public void Create(Interop.TaldeVel._MediaStreamType type, ref object Item)
		{
			// Only creates the stream; the caller must pass it to Add to put it in the collection.
			Item = new PvrMediaStream(type);
		}

		public void FindItem(int Id, ref object Item)
		{
			Item = null;
			foreach (PvrMediaStream stream in m_Streams)
			{
				int val = -1;
				stream.GetLongParam((int)Interop.TaldeVel._MediaStreamProperty.MEDIA_FORMAT_TYPE, ref val);
				// Matches on the format type and keeps the first match, so Remove deletes only
				// that first match.
				if (val == Id)
				{
					Item = stream;
					break;
				}
			}
		}

		public void Remove(int Id)
		{
			object item = null;
			FindItem(Id, ref item);
			if (null != item)
			{
				m_Streams.Remove(item as PvrMediaStream);
			}
		}

		public void RemoveAll()
		{
			m_Streams.Clear();
		}
		#endregion

		#region IObjCollection Members
		public object _NewEnum
		{
			get { return m_Streams.GetEnumerator(); }
		}

		public object get_Item(int idx)
		{
			// Index 1 maps to the first element; 0 or Count+1 throws ArgumentOutOfRangeException.
			return m_Streams[idx - 1];
		}
		#endregion

		#region members

		private List<PvrMediaStream> m_Streams = new List<PvrMediaStream>();

		#endregion
	}
}
