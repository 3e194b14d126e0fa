/*
 * Serves programme guide data from a Jet database file in the application settings folder, and
 * keeps a map from TV channel ids to packed EPG channel ids. Each query opens its own OleDb
 * connection through DbConnection and closes it in a finally block. Failures are logged and
 * returned as empty ranges, null or no entries. Initialize must run first, because the database
 * path is built from the stored initialization data. Initialize restores the mappings from XML, or
 * rebuilds them from the device channels, and Terminate saves them. Between those calls, device
 * channel change events keep the mappings current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Xml;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Events;
using WELTETIX.TV.Helper;

namespace WELTETIX.TV.Epg
{
	public class EpgProviderBroadcast : IEpgProvider, IInitializable, IDisposable
	{
		/// <summary>
		/// Subscribes to device channel changes right away, so Dispose has to be called to drop the
		/// subscription.
		/// </summary>
		public EpgProviderBroadcast(IConfiguration configuration)
		{
			m_Configuration = configuration;
			m_Configuration.ChannelManager.DeviceChannelsChanged += OnDeviceChannelsChanged;
		}

		public void Dispose()
		{
			m_Configuration.ChannelManager.DeviceChannelsChanged -= OnDeviceChannelsChanged;
		}

		#region IEpgProvider Members

		public static string EpgDatabaseFile
		{
			get { return "PvrEpg.mdb"; }
		}

		/// <summary>
		/// A second call is a no-op while m_Config is set. When the XML yields no mappings, whether
		/// the file is missing, unreadable or has a newer version, all device channels are mapped
		/// again.
		/// </summary>
		public void Initialize(IInitializationData config)
		{
			if (m_Config != null)
				return;
			m_Config = config;

			// Restore channel mappings.
			string path = Path.Combine(config.AppSettingsFolder, ConfigFileName);
			LoadFromXML(path);

			if (m_Mappings.Count == 0)
				RebuildMappings();
		}

		/// <summary>
		/// m_Config is cleared before saving, so the path is built from the argument, and a second
		/// call does nothing.
		/// </summary>
		public void Terminate(IInitializationData config)
		{
			if (m_Config == null)
				return;
			m_Config = null;

			// Save channel mappings.
			string path = Path.Combine(config.AppSettingsFolder, ConfigFileName);
			SaveToXML(path);
		}

		public int Id
		{
			get { return ProviderId; }
		}

		public ProviderType Type
		{
			get { return ProviderType.EpgProviderBroadcast; }
		}

		public ProviderCapabilities Capabilities
		{
			get { return ProviderCapabilities.None; }
		}

		/// <summary>
		/// Needs Initialize to have run, since EpgDatabasePath reads m_Config.
		/// </summary>
		public bool IsAvailable
		{
			get { return (File.Exists(EpgDatabasePath)); }
		}

		/// <summary>
		/// Replaces any mapping the TV channel already has.
		/// </summary>
		public void SetMapping(int tvChannelId, long epgChannelId)
		{
			m_Mappings[tvChannelId] = epgChannelId;
		}

		/// <summary>
		/// Returns -1 for an unmapped TV channel, which GetTimeRange also takes to mean all
		/// channels.
		/// </summary>
		public long GetMapping(int tvChannelId)
		{
			if (m_Mappings.ContainsKey(tvChannelId))
				return m_Mappings[tvChannelId];
			return -1;
		}

		public void ClearMapping(int tvChannelId)
		{
			if (m_Mappings.ContainsKey(tvChannelId))
				m_Mappings.Remove(tvChannelId);
		}

		/// <summary>
		/// An id of -1 covers every event in the table. Any other id is first resolved to a service
		/// key, and an unknown channel gives an empty range.
		/// </summary>
		public Range<DateTime> GetTimeRange(long epgChannelId)
		{
			OleDbConnection conn = DbConnection;
			if (conn == null)
				return Range<DateTime>.Empty;

			OleDbDataReader dataReader = null;
			try
			{
				OleDbCommand command = conn.CreateCommand();
				if (epgChannelId == -1)
				{
					command.CommandText = "SELECT MIN(StartTime), MAX(StopTime) FROM Event";
				}
				else
				{
					int serviceKey = GetServiceKey(conn, epgChannelId);
					if (serviceKey == -1)
						return Range<DateTime>.Empty;

					command.CommandText = "SELECT MIN(StartTime), MAX(StopTime) FROM EventLanguage el, Event e" +
					                      String.Format(" WHERE (el.EventKey = e.EventId) AND (el.ServiceKey = {0})",
					                                    serviceKey);
				}
				dataReader = command.ExecuteReader();
				if (!dataReader.Read())
					return Range<DateTime>.Empty;
				// MIN over zero rows still returns one row, holding NULL, so this check is what
				// catches a channel without events.
				if (dataReader.GetValue(0) == DBNull.Value)
					return Range<DateTime>.Empty;

				DateTime timeStart = dataReader.GetDateTime(0);
				DateTime timeStop = dataReader.GetDateTime(1);

				return new Range<DateTime>(timeStart, timeStop);
			}
			catch (Exception ex)
			{
				PTrace.DERR(ex.ToString());
				return Range<DateTime>.Empty;
			}
			finally
			{
				if (dataReader != null)
					dataReader.Close();
				conn.Close();
			}
		}

		/// <summary>
		/// Builds one channel for each Service row joined to its Channel row, ordered by the three
		/// id parts, with a display name such as "1.2.3". Returns an empty list when there are no
		/// rows, and null when the database is missing or the query fails.
		/// </summary>
		public IList<IEpgChannel> EpgChannels
		{
			get
			{
				OleDbConnection conn = DbConnection;
				if (conn == null)
					return null;

				OleDbDataReader dataReader = null;
				try
				{
					OleDbCommand command = conn.CreateCommand();
					command.CommandText =
						"SELECT ch.OriginalNetworkId, ch.TransportStreamId, s.ServiceId FROM Service s, Channel ch WHERE (s.ChannelKey = ch.Id) ORDER BY ch.OriginalNetworkId, ch.TransportStreamId, s.ServiceId";
					dataReader = command.ExecuteReader();

					List<IEpgChannel> list = new List<IEpgChannel>();
					while (dataReader.Read())
					{
						EpgChannel epgChannel = new EpgChannel();
						epgChannel.OriginalNetworkId = dataReader.GetInt32(0);
						epgChannel.TransportStreamId = dataReader.GetInt32(1);
						epgChannel.ServiceId = dataReader.GetInt32(2);

						epgChannel.Id = EpgChannel.GetId(
							epgChannel.OriginalNetworkId,
							epgChannel.TransportStreamId,
							epgChannel.ServiceId);
						epgChannel.ProviderId = Id;
						epgChannel.DisplayName = string.Format("{0}.{1}.{2}",
						                                       epgChannel.OriginalNetworkId,
						                                       epgChannel.TransportStreamId,
						                                       epgChannel.ServiceId);

						list.Add(epgChannel);
					}

					return list;
				}
				catch (Exception ex)
				{
					PTrace.DERR(ex.ToString());
					return null;
				}
				finally
				{
					if (dataReader != null)
						dataReader.Close();
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Appends to the caller's list instead of replacing its contents. A maxCount of zero or
		/// less removes the row limit.
		/// </summary>
		public void GetEpgEntries(IList<IEpgEntry> list, long epgChannelId, Range<DateTime> timeRange, int maxCount)
		{
			OleDbConnection conn = DbConnection;
			if (conn == null)
				return;

			OleDbDataReader dataReader = null;
			try
			{
				OleDbCommand command = conn.CreateCommand();
				command.CommandText = "SELECT";
				if (maxCount > 0)
				{
					// The join yields one row per EventLanguage row, so one event can fill several
					// rows. Doubling the TOP limit leaves room for the duplicates skipped below.
					maxCount *= 2;
					command.CommandText += String.Format(" TOP {0}", maxCount);
				}
				command.CommandText +=
					" e.EventId, e.TableId, e.StartTime, e.StopTime, el.Title, el.ShortDescription, el.ExtendedDescription FROM EventLanguage el, Event e WHERE (el.EventKey = e.EventId)";

				int serviceKey = GetServiceKey(conn, epgChannelId);
				// The finally block still closes the connection on this early return.
				if (serviceKey == -1)
					return;
				command.CommandText += String.Format(" AND (e.ServiceKey = {0}) AND (el.ServiceKey = {0})", serviceKey);

				// Keeps events that overlap the range: they end after its start and begin before
				// its end. MinValue and MaxValue leave that side open. For a range of 20:00 to
				// 21:00, an event from 19:30 to 20:15 is kept, and one starting at 21:00 is not.
				if (!timeRange.IsEmpty)
				{
					if (timeRange.Start != DateTime.MinValue)
						command.CommandText += String.Format(" AND (e.StopTime > {0}) ",
						                                     ToDbFormat(timeRange.Start));
					if (timeRange.End != DateTime.MaxValue)
						command.CommandText += String.Format(" AND (e.StartTime < {0}) ", ToDbFormat(timeRange.End));
				}
				command.CommandText += " ORDER BY e.StartTime, e.TableId";

				dataReader = command.ExecuteReader();
				int eventId = -1;
				while (dataReader.Read())
				{
					EpgEntry epgEntry = new EpgEntry();

					int eventId2 = dataReader.GetInt32(0);
					int tableId = dataReader.GetInt32(1);
					// Only a row whose EventId differs from the previous row's is added, so only
					// adjacent duplicates are dropped.
					if (eventId != eventId2)
					{
						eventId = eventId2;
						epgEntry.Id = GetEpgEntryId(eventId, serviceKey, tableId);
						epgEntry.ProviderId = Id;
						epgEntry.EpgChannelId = epgChannelId;
						epgEntry.StartTime = dataReader.GetDateTime(2);
						epgEntry.EndTime = dataReader.GetDateTime(3);
						epgEntry.Title = dataReader.GetString(4);
						epgEntry.ShortDescription = dataReader.GetString(5);
						epgEntry.LongDescription = dataReader.GetString(6);

						list.Add(epgEntry);
					}
				}
			}
			catch (Exception ex)
			{
				PTrace.DERR(ex.ToString());
			}
			finally
			{
				if (dataReader != null)
					dataReader.Close();
				conn.Close();
			}
		}

		/// <summary>
		/// Unpacks the entry id made by GetEpgEntryId and looks up that single event again. The
		/// channel id is rebuilt from the Channel and Service rows of that service key. Returns
		/// null when no row matches or the query fails.
		/// </summary>
		public IEpgEntry GetEpgEntry(long id)
		{
			OleDbConnection conn = DbConnection;
			if (conn == null)
				return null;

			OleDbDataReader dataReader = null;
			try
			{
				int eventId = GetEventId(id);
				int serviceKey = GetServiceKey(id);
				int tableId = GetTableId(id);
				OleDbCommand command = conn.CreateCommand();
				command.CommandText =
					"SELECT e.EventId, e.StartTime, e.StopTime, el.Title, el.ShortDescription, el.ExtendedDescription , ch.OriginalNetworkId, ch.TransportStreamId, s.ServiceId FROM EventLanguage el, Event e, Channel ch, Service s WHERE (el.EventKey = e.EventId) AND (s.ChannelKey = ch.Id)"
					+ String.Format(" AND (e.EventId = {0})", eventId)
					+ String.Format(" AND (e.ServiceKey = {0}) AND (el.ServiceKey = {0}) AND (s.Id = {0})", serviceKey)
					+ String.Format(" AND (e.TableId = {0})", tableId);

				dataReader = command.ExecuteReader();

				EpgEntry epgEntry = null;
				if (dataReader.Read())
				{
					epgEntry = new EpgEntry();
					epgEntry.Id = id;
					epgEntry.ProviderId = Id;

					epgEntry.StartTime = dataReader.GetDateTime(1);
					epgEntry.EndTime = dataReader.GetDateTime(2);
					epgEntry.Title = dataReader.GetString(3);
					epgEntry.ShortDescription = dataReader.GetString(4);
					epgEntry.LongDescription = dataReader.GetString(5);

					int originalNetworkId = dataReader.GetInt32(6);
					int transportStreamId = dataReader.GetInt32(7);
					int serviceId = dataReader.GetInt32(8);

					epgEntry.EpgChannelId = EpgChannel.GetId(
						originalNetworkId,
						transportStreamId,
						serviceId);
				}

				return epgEntry;
			}
			catch (Exception ex)
			{
				PTrace.DERR(ex.ToString());
				return null;
			}
			finally
			{
				if (dataReader != null)
					dataReader.Close();
				conn.Close();
			}
		}

		public void RemoveEntries(Range<DateTime> timeRange)
		{
		}

		/// <summary>
		/// Updating is not offered, as Capabilities reporting None indicates.
		/// </summary>
		public IAsyncResult BeginUpdate(long epgChannelId, Range<DateTime> timeRange, AsyncCallback callback)
		{
			throw new NotSupportedException();
		}

		public int EndUpdate(IAsyncResult ar)
		{
			throw new NotSupportedException();
		}

		public event EventHandler DataChanged;

		#endregion

		/// <summary>
		/// Returns without loading when the file is missing, the root is not Mappings, or its
		/// Version is newer than c_XmlVersion; a file without a Version attribute is accepted. A
		/// parse error is logged and ends the load, and mappings read up to that point are kept.
		/// </summary>
		private void LoadFromXML(string filename)
		{
			if (!File.Exists(filename))
				return;

			try
			{
				using (XmlReader xr = XmlReader.Create(filename))
				{
					xr.MoveToContent();
					if (!xr.IsStartElement(XmlElementMappings))
						return;
					string version = xr.GetAttribute(XmlAttributeVersion);
					if (!String.IsNullOrEmpty(version))
					{
						if (c_XmlVersion < new Version(version))
							return;
					}
					xr.ReadStartElement();

					if (xr.EOF)
						return;

					// IsStartElement skips whitespace first, so the indented output of SaveToXML
					// reads back correctly.
					while (xr.IsStartElement(XmlElementMapping))
					{
						int tvChannelId = Int32.Parse(xr.GetAttribute(XmlAttributeTvChannelId));
						int originalNetworkId = Int32.Parse(xr.GetAttribute(XmlAttributeOriginalNetworkId));
						int transportStreamId = Int32.Parse(xr.GetAttribute(XmlAttributeTransportStreamId));
						int serviceId = Int32.Parse(xr.GetAttribute(XmlAttributeServiceId));

						long epgChannelId = EpgChannel.GetId(originalNetworkId, transportStreamId, serviceId);
						SetMapping(tvChannelId, epgChannelId);

						// Moves past the current Mapping element. This works for the empty
						// elements SaveToXML writes.
						xr.Read();
					}
					xr.ReadEndElement();
				}
				PTrace.D1("Restored {0} EPG mappings", m_Mappings.Count);
			}
			catch (Exception ex)
			{
				PTrace.DERR(ex.ToString());
			}
		}

		/// <summary>
		/// Writes the current version and one Mapping element per entry, splitting each packed id
		/// back into its three parts. Errors are logged and not rethrown.
		/// </summary>
		private void SaveToXML(string filename)
		{
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.NewLineOnAttributes = true;
				using (XmlWriter xw = XmlWriter.Create(filename, settings))
				{
					xw.WriteStartDocument();
					xw.WriteStartElement(XmlElementMappings);
					xw.WriteAttributeString(XmlAttributeVersion, c_XmlVersion.ToString());

					foreach (KeyValuePair<int, long> kvp in m_Mappings)
					{
                        xw.WriteStartElement(XmlElementMapping);
                        xw.WriteAttributeString(XmlAttributeTvChannelId, kvp.Key.ToString());
                        xw.WriteAttributeString(XmlAttributeOriginalNetworkId, EpgChannel.GetOriginalNetworkId(kvp.Value).ToString());
                        xw.WriteAttributeString(XmlAttributeTransportStreamId, EpgChannel.GetTransportStreamId(kvp.Value).ToString());
                        xw.WriteAttributeString(XmlAttributeServiceId, EpgChannel.GetServiceId(kvp.Value).ToString());
                        xw.WriteEndElement();
					}

					xw.WriteEndElement();
					xw.WriteEndDocument();
				}
				PTrace.D1("Saved {0} EPG mappings", m_Mappings.Count);
			}
			catch (Exception ex)
			{
				PTrace.DERR(ex.ToString());
			}
		}

		private void OnDataChanged()
		{
			EventHandler eventHandler = DataChanged;
			if (eventHandler != null)
				eventHandler(this, EventArgs.Empty);
		}

		#region Private data accessors

		/// <summary>
		/// Jet SQL takes date literals inside # signs. The invariant culture keeps the digits and
		/// separators the same on every system locale.
		/// </summary>
		private static string ToDbFormat(DateTime value)
		{
			return String.Format("#{0}#", value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
		}

		private string EpgDatabasePath
		{
			get { return Path.Combine(m_Config.AppSettingsFolder, EpgDatabaseFile); }
		}

		/// <summary>
		/// Returns a newly opened connection on each access, and the caller must close it. Returns
		/// null when the file is missing or opening fails, and logs the failure.
		/// </summary>
		private OleDbConnection DbConnection
		{
			get
			{
				try
				{
					if (File.Exists(EpgDatabasePath))
					{
						string connectionString =
							string.Format("Provider=Microsoft.Jet.OLEDB.4.0; Data Source={0}; user id=Admin; password=; ",
							              EpgDatabasePath);
						OleDbConnection conn = new OleDbConnection(connectionString);
						conn.Open();
						while (conn.State != ConnectionState.Open)
							;
						return conn;
					}
				}
				catch (Exception ex)
				{
					PTrace.D1(ex.ToString());
				}

				return null;
			}
		}

		/// <summary>
		/// Takes a packed EPG channel id, unlike the one-argument overload below, which takes an
		/// entry id. It first finds the Channel row for the network and transport stream ids, then
		/// the Service row for that row and the service id. It returns -1 when either lookup finds
		/// no row, because ExecuteScalar then returns null.
		/// </summary>
		private int GetServiceKey(OleDbConnection conn, long epgChannelId)
		{
			OleDbCommand command = conn.CreateCommand();

			int originalNetworkId = EpgChannel.GetOriginalNetworkId(epgChannelId);
			int transportStreamId = EpgChannel.GetTransportStreamId(epgChannelId);
			int serviceId = EpgChannel.GetServiceId(epgChannelId);

			command.CommandText = "SELECT Id FROM Channel" +
			                      String.Format(" WHERE (OriginalNetworkId = {0}) AND (TransportStreamId = {1})",
			                                    originalNetworkId, transportStreamId);
			object channelKey = command.ExecuteScalar();
			if (channelKey == null)
				return -1;

			command.CommandText = "SELECT Id FROM Service" +
			                      String.Format(" WHERE (ChannelKey = {0}) AND (ServiceId = {1})", (int) channelKey, serviceId);
			object serviceKey = command.ExecuteScalar();
			if (serviceKey == null)
				return -1;

			return (int) serviceKey;
		}

		#endregion

		#region Private channel mapping management

		/// <summary>
		/// Used as this provider's Id and stamped on every channel and entry it returns.
		/// </summary>
		private const int ProviderId = 1;
		private const string ConfigFileName = "EpgProviderBroadcast.xml";
		private const string XmlElementMappings = "Mappings";
		private const string XmlElementMapping = "Mapping";
		private const string XmlAttributeVersion = "Version";
		private const string XmlAttributeTvChannelId = "TvChannelId";
		private const string XmlAttributeOriginalNetworkId = "OriginalNetworkId";
		private const string XmlAttributeTransportStreamId = "TransportStreamId";
		private const string XmlAttributeServiceId = "ServiceId";

		/// <summary>
		/// Written to saved files. Files with a higher version are ignored on load.
		/// </summary>
		static Version c_XmlVersion = new Version(2, 0);

		/// <summary>
		/// Add and AddOrUpdate map the new channels, Remove drops the mappings of the old ones, and
		/// Clear rebuilds them all. Other actions leave the mappings unchanged.
		/// </summary>
		private void OnDeviceChannelsChanged(object sender, DataChangedEventArgs e)
		{
			DataChangedAction action = e.Action;
			switch (action)
			{
				case DataChangedAction.Add:
					SetMapping(e.NewItems);
					break;

				case DataChangedAction.AddOrUpdate:
					SetMapping(e.NewItems);
					break;

				case DataChangedAction.Remove:
					foreach (IDeviceChannel deviceChannel in e.OldItems)
					{
						ClearMapping(deviceChannel.Id);
					}
					break;

				case DataChangedAction.Clear:
					RebuildMappings();
					break;
			}
		}

		/// <summary>
		/// Fetches all channels of type DeviceChannel, with no further filter, from the channel
		/// manager, and maps each one.
		/// </summary>
		private void RebuildMappings()
		{
			m_Mappings.Clear();
			IList<IDeviceChannel> list = new List<IDeviceChannel>(10);
			m_Configuration.ChannelManager.DeviceChannelsGet(list, typeof (DeviceChannel), null);
			SetMapping(list);
			PTrace.D1("Rebuilt {0} EPG mappings", m_Mappings.Count);
		}

		private void SetMapping(IEnumerable channels)
		{
			foreach (IDeviceChannel channel in channels)
			{
				// A nonzero SourceId takes the place of ServiceId. For example, SourceId 0 and
				// ServiceId 5 map to service 5.
				int serviceId = channel.SourceId != 0 ? channel.SourceId : channel.ServiceId;
				long epgChannelId = EpgChannel.GetId(channel.OriginalNetworkId, channel.TransportStreamId, serviceId);
				// A channel whose three parts are all zero packs to 0 and gets no mapping.
				if (epgChannelId > 0)
					SetMapping(channel.Id, epgChannelId);
			}
		}

		#endregion

		#region EpgEntryId helper methods

		/// <summary>
		/// Packs the event id into the upper 32 bits, the service key into bits 16 to 31 and the
		/// table id into the low 16 bits. Example: event 7, service key 3 and table 80 give
		/// 30064967760, and the three getters below recover 7, 3 and 80.
		/// </summary>
		private static long GetEpgEntryId(int eventId, int serviceKey, int tableId)
		{
			return ((long) eventId << 32) | ((long) serviceKey << 16) | ((uint) tableId);
		}

		private static int GetEventId(long epgEntryId)
		{
			return (int) ((epgEntryId >> 32) & 0xffffffffL);
		}

		private static int GetServiceKey(long epgEntryId)
		{
			return (int) ((epgEntryId >> 16) & 0xffff);
		}

		private static int GetTableId(long epgEntryId)
		{
			return (int) ((epgEntryId) & 0xffff);
		}

		#endregion

		/// <summary>
		/// Maps TV channel ids to packed EPG channel ids. It is saved by SaveToXML and restored by
		/// LoadFromXML.
		/// </summary>
		private IDictionary<int, long> m_Mappings = new Dictionary<int, long>();

		private IConfiguration m_Configuration;
		/// <summary>
		/// Non-null only between Initialize and Terminate, which is how both methods detect repeat
		/// calls.
		/// </summary>
		private IInitializationData m_Config;
	}
}
