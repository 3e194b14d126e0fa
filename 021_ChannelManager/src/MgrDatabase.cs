/*
 * Stores channels in a SQL Server Compact database. Tuning data lives in TunerParameter rows found
 * by a unique key, named channels in VirtualChannels, and their links in
 * VirtualChannelTunerParamMap, whose row id serves as a device channel's id; ChannelLists with
 * ordered ChannelListVirtualChannelsMap entries group channels. Each method builds its SQL by
 * formatting values into text, passes most text values through SqlEscape, and runs it on the
 * inherited Connection. Query methods hand back open readers whose column order is what
 * ReadDeviceChannel, ReadChannel and ReadChannelList expect. Deleting device channels first counts
 * which tuner params and virtual channels they use, then removes whichever of those no remaining
 * map row references.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.Common;
using Interop.TaldeVel;
using System;
using System.Reflection;
using System.IO;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Helper;

namespace WELTETIX.TV.Channels
{
    /// <summary>
    /// Takes Connection and SqlEscape from DatabaseHelper and overrides VersionMajor, VersionMinor,
    /// GetSourceStream and Component for it; being abstract, it is used through a subclass.
    /// </summary>
    public abstract class MgrDatabase : DatabaseHelper
    {
        /// <summary>
        /// Bit flags that AddDeviceChannel ORs together to report what it did: the low group marks
        /// inserted rows, the 0x10 group marks updates. Test a single bit with (value &amp; flag)
        /// == flag, as AddDeviceChannel itself does.
        /// </summary>
        [Flags]
        public enum AddFlags
        {
            None                  = 0x00,
            TunerParamAdded       = 0x01,
            DeviceChannelAdded    = 0x02,
            VirtualChannelAdded   = 0x04,
            TunerParamUpdated     = 0x10,
            DeviceChannelUpdated  = 0x20,
            VirtualChannelUpdated = 0x40,
        }

        /// <summary>
        /// Batch threshold for the id loops: the first id opens an IN list with block at 1, and the
        /// list is flushed when block exceeds this value, so each statement carries 11 ids; 25 ids
        /// run as 11, 11 and 3.
        /// </summary>
        private const int InsertBlockCount = 10;
        /// <summary>
        /// Same columns in the same order as queryVirtualChannels; ReadChannel reads them by
        /// ordinal 0 to 10, so a change here must be matched there and in queryVirtualChannels.
        /// </summary>
        private const string fieldsVirtualChannels = "VirtualChannels.Id,VirtualChannels.DisplayName,VirtualChannels.VirtualName,VirtualChannels.MajorChannelNo,VirtualChannels.MinorChannelNo,VirtualChannels.ParentalType,VirtualChannels.ParentalValue,VirtualChannels.Rating,VirtualChannels.[Statistics],VirtualChannels.Type,VirtualChannels.Available";
        /// <summary>
        /// ReadChannelList reads ordinals 0 to 2 of this column list.
        /// </summary>
        private const string querySelectChannelLists = "SELECT Id,DisplayName,Type FROM ChannelLists";
        /// <summary>
        /// Has no WHERE clause, so the ChannelGet overloads and ExecuteChannelsGet each append
        /// their own condition.
        /// </summary>
        public const string queryVirtualChannels = "SELECT VirtualChannels.Id,VirtualChannels.DisplayName,VirtualChannels.VirtualName,VirtualChannels.MajorChannelNo,VirtualChannels.MinorChannelNo,VirtualChannels.ParentalType,VirtualChannels.ParentalValue,VirtualChannels.Rating,VirtualChannels.[Statistics],VirtualChannels.Type,VirtualChannels.Available FROM VirtualChannels";
        private string m_Configuration;

        /// <summary>
        /// Cache filled on first use of FieldsDeviceChannel; maps each selected column name to its
        /// ordinal in device channel queries.
        /// </summary>
        private Dictionary<string, int> m_FieldsDeviceChannel;
        /// <summary>
        /// Cache of the comma-joined column list built from m_FieldsDeviceChannel's keys.
        /// </summary>
        private string m_sqlFieldsDeviceChannel;

        protected override int VersionMajor { get { return 17; } }
        protected override int VersionMinor { get { return 2; } }

        /// <summary>
        /// Hands the folder, the fixed file name MgrDatabase.sdf and config to DatabaseHelper, and
        /// also keeps config in m_Configuration.
        /// </summary>
        public MgrDatabase(string dbPath, string config) :
          base(dbPath, "MgrDatabase.sdf", config)
        {
            m_Configuration = config;
        }

        /// <summary>
        /// Stores a device channel as three linked rows and reuses whichever already exist: a
        /// TunerParameter row found by unique key, a VirtualChannels row found by virtual name, and
        /// a VirtualChannelTunerParamMap row joining the two. If all three exist the result is
        /// None. On return deviceChannel.Id holds the map row id and VirtualChannelId the channel
        /// id; both are set through casts to DeviceChannel, so an IDeviceChannel of another class
        /// throws InvalidCastException at that point.
        /// </summary>
        public AddFlags AddDeviceChannel(IDeviceChannel deviceChannel)
        {
            AddFlags result = AddFlags.None;
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            int channelId = 0;

            // The key is escaped once here; this escaped text serves both the lookup in
            // __GetTunerParamId, which inserts it verbatim, and the UniqueKey value inserted
            // below, so it must not be escaped again.
            string uniqueKey = SqlEscape(ChannelHelper.GetUniqueKey(deviceChannel));
            // __GetTunerParamId returns -1 when no row has this key, so any value of 0 or below
            // leads to inserting a new row.
            int tunerParamId = __GetTunerParamId(uniqueKey);
            if (tunerParamId <= 0)
            {
                // Column names and values are built in step: each name gets a trailing comma and
                // its value a matching quoted entry, and the last pair, Scrambled, has no comma so
                // both lists close cleanly. Enum properties are stored as their int values.
                string fields = string.Empty;
                string values = string.Empty;

                fields += "Type,";
                values += string.Format("'{0}',", (int)deviceChannel.TunerType);

                fields += "Frequency,";
                values += string.Format("'{0}',", deviceChannel.Frequency);

                fields += "VideoStandard,";
                values += string.Format("'{0}',", (int)deviceChannel.VideoStandard);

                fields += "Polarisation,";
                values += string.Format("'{0}',", (int)deviceChannel.Polarisation);

                fields += "SymbolRate,";
                values += string.Format("'{0}',", deviceChannel.SymbolRate);

                fields += "OuterFecRate,";
                values += string.Format("'{0}',", (int)deviceChannel.OuterFecRate);

                fields += "Modulation,";
                values += string.Format("'{0}',", (int)deviceChannel.Modulation);

                fields += "OuterFecMethod,";
                values += string.Format("'{0}',", (int)deviceChannel.OuterFecMethod);

                fields += "Bandwidth,";
                values += string.Format("'{0}',", deviceChannel.Bandwidth);

                fields += "ServiceId,";
                values += string.Format("'{0}',", deviceChannel.ServiceId);

                fields += "NetworkId,";
                values += string.Format("'{0}',", deviceChannel.OriginalNetworkId);

                fields += "TransportStreamId,";
                values += string.Format("'{0}',", deviceChannel.TransportStreamId);

                fields += "SourceId,";
                values += string.Format("'{0}',", deviceChannel.SourceId);

                fields += "PmtPid,";
                values += string.Format("'{0}',", deviceChannel.PmtPid);

                fields += "PcrPid,";
                values += string.Format("'{0}',", deviceChannel.PcrPid);

                fields += "ServiceType,";
                values += string.Format("'{0}',", (int)deviceChannel.ServiceType);

                fields += "TeletextCache,";
                values += string.Format("'{0}',", SqlEscape(deviceChannel.TeletextCache));

                fields += "StreamCount,";
                values += string.Format("'{0}',", deviceChannel.StreamCount);

                fields += "StreamInfo,";
                values += string.Format("'{0}',", SqlEscape(deviceChannel.StreamInfo));

                fields += "CountryCode,";
                values += string.Format("'{0}',", deviceChannel.CountryCode);

                fields += "MajorChannelNo,";
                values += string.Format("'{0}',", deviceChannel.MajorChannelNo);

                fields += "MinorChannelNo,";
                values += string.Format("'{0}',", deviceChannel.MinorChannelNo);

                fields += "UniqueKey,";
                values += string.Format("'{0}',", uniqueKey);

                fields += "Name,";
                values += string.Format("'{0}',", SqlEscape(deviceChannel.DisplayName));

                fields += "Scrambled";
                values += string.Format("'{0}'", (int)deviceChannel.Scrambled);

                cmd.CommandText = string.Format(
                  "INSERT INTO TunerParameter ({0}) VALUES ({1});",
                  fields, values);
                cmd.ExecuteNonQuery();

                // @@IDENTITY gives the last identity value generated on this connection, so it
                // must run straight after the INSERT to return the new row's id.
                cmd.CommandText = "SELECT @@IDENTITY";
                tunerParamId = Convert.ToInt32(cmd.ExecuteScalar());
                result |= AddFlags.TunerParamAdded;
            }

            // Device channels that yield the same virtual key share one VirtualChannels row, which
            // is how several tuners end up behind one channel.
            string virtualName = ChannelHelper.GetVirtualKey(deviceChannel);
            cmd.CommandText = string.Format(
              "SELECT Id,Available FROM VirtualChannels WHERE VirtualName='{0}';",
              SqlEscape(virtualName));
            SqlCeDataReader reader = cmd.ExecuteReader();
            if (reader != null)
            {
                if (reader.Read())
                {
                    channelId = reader.GetInt32(0);
                    int available = reader.GetInt32(1);
                    // A channel row marked unavailable is switched back on and reused; no flag
                    // reports this.
                    if (available == 0)
                    {
                        cmd.CommandText = string.Format(
                          "UPDATE VirtualChannels SET Available='1' WHERE Id='{0}';",
                          channelId);
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    // A new channel gets the normalized display name, the device channel's
                    // numbers, a type mapped from its service type, unrated parental settings,
                    // rating 0, Available 1 and empty statistics.
                    string fields = string.Empty;
                    string values = string.Empty;
                    string chanName = ChannelHelper.GetNormalizedName(deviceChannel.DisplayName);

                    fields += "DisplayName,";
                    values += string.Format("'{0}',", SqlEscape(chanName));

                    fields += "VirtualName,";
                    values += string.Format("'{0}',", SqlEscape(virtualName));

                    fields += "MajorChannelNo,MinorChannelNo,";
                    values += string.Format("'{0}','{1}',",
                      deviceChannel.MajorChannelNo, deviceChannel.MinorChannelNo);

                    fields += "Type,";
                    values += string.Format("'{0}',", (int)ChannelBase.Service2ChannelType(deviceChannel.ServiceType));

                    fields += "ParentalType,ParentalValue,";
                    values += string.Format("'{0}','{1}',",
                      (int)ParentalControlType.UnRated, (int)ParentalControlValue.Unknown);

                    fields += "Rating,";
                    values += string.Format("'{0}',", 0);

                    fields += "Available,";
                    values += string.Format("'{0}',", 1);

                    fields += "[Statistics]";
                    values += string.Format("'{0}'", string.Empty);

                    cmd.CommandText = string.Format(
                      "INSERT INTO VirtualChannels ({0}) VALUES ({1});",
                      fields, values);
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "SELECT @@IDENTITY";
                    channelId = Convert.ToInt32(cmd.ExecuteScalar());
                    result |= AddFlags.VirtualChannelAdded;
                }
                reader.Close();
            }

            // The map row is matched on the tuner param and channel ids, plus DeviceCfg and
            // AntennaCfg only when those are non-null. With tunerParamId 3, channelId 8, Device
            // "D" and Antenna null the condition is (TunerParamId=3 AND VirtualChannelId=8 AND
            // DeviceCfg='D'), so any antenna value matches.
            int mtxChannelId = 0;
            string whereNetwork = string.Format("TunerParamId={0} AND VirtualChannelId={1}",
              tunerParamId, channelId);
            if (deviceChannel.Device != null)
            {
                whereNetwork += string.Format(" AND DeviceCfg='{0}'",
                    SqlEscape(deviceChannel.Device));
            }
            if (deviceChannel.Antenna != null)
            {
                whereNetwork += string.Format(" AND AntennaCfg='{0}'",
                  SqlEscape(deviceChannel.Antenna));
            }
            cmd.CommandText = string.Format(
              "SELECT Id FROM VirtualChannelTunerParamMap WHERE ({0});",
              whereNetwork);
            reader = cmd.ExecuteReader();
            if (reader != null)
            {
                if (reader.Read())
                {
                    mtxChannelId = reader.GetInt32(0);
                }
                else
                {
                    string fields = string.Empty;
                    string values = string.Empty;

                    fields += "TunerParamId,";
                    values += string.Format("'{0}',", tunerParamId);

                    fields += "VirtualChannelId,";
                    values += string.Format("'{0}',", channelId);

                    fields += "DeviceCfg,";
                    values += string.Format("'{0}',", SqlEscape(deviceChannel.Device));

                    fields += "AntennaCfg,";
                    values += string.Format("'{0}',", SqlEscape(deviceChannel.Antenna));

                    fields += "Quality,";
                    values += string.Format("'{0}',", deviceChannel.SignalQuality);

                    fields += "Strength,";
                    values += string.Format("'{0}',", deviceChannel.SignalStrength);

                    fields += "State";
                    values += string.Format("'{0}'", (int)deviceChannel.State);

                    cmd.CommandText = string.Format(
                      "INSERT INTO VirtualChannelTunerParamMap ({0}) VALUES ({1});",
                      fields, values);
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "SELECT @@IDENTITY";
                    mtxChannelId = Convert.ToInt32(cmd.ExecuteScalar());
                    result |= AddFlags.DeviceChannelAdded;

                    // A new map row under a channel that already existed reports
                    // VirtualChannelUpdated, so the caller sees that the channel gained a device
                    // channel.
                    if ((result & AddFlags.VirtualChannelAdded) != AddFlags.VirtualChannelAdded)
                    {
                        result |= AddFlags.VirtualChannelUpdated;
                    }
                }
                reader.Close();
            }

            ((DeviceChannel)deviceChannel).Id = mtxChannelId;
            ((DeviceChannel)deviceChannel).VirtualChannelId = channelId;
            return result;
        }

        /// <summary>
        /// Builds one UPDATE that sets only the TunerParameter columns whose values differ between
        /// the old and new device channel, or returns null when none differ. The row is located by
        /// the old unique key. For example, if only Frequency differs and the key stays the same,
        /// the result is UPDATE TunerParameter SET Frequency='...' WHERE UniqueKey='old key';.
        /// </summary>
        private string GetTunerParamUpdateQuery(IDeviceChannel oDC, IDeviceChannel nDC)
        {
            string update = string.Empty;
            string oUniqueKey = ChannelHelper.GetUniqueKey(oDC);

            if (oDC.TunerType != nDC.TunerType)
            {
                update += string.Format("Type='{0}',", (int)nDC.TunerType);
            }

            if (oDC.Frequency != nDC.Frequency)
            {
                update += string.Format("Frequency='{0}',", nDC.Frequency);
            }

            if (oDC.VideoStandard != nDC.VideoStandard)
            {
                update += string.Format("VideoStandard='{0}',", (int)nDC.VideoStandard);
            }

            if (oDC.Polarisation != nDC.Polarisation)
            {
                update += string.Format("Polarisation='{0}',", (int)nDC.Polarisation);
            }

            if (oDC.SymbolRate != nDC.SymbolRate)
            {
                update += string.Format("SymbolRate='{0}',", nDC.SymbolRate);
            }

            if (oDC.OuterFecRate != nDC.OuterFecRate)
            {
                update += string.Format("OuterFecRate='{0}',", (int)nDC.OuterFecRate);
            }

            if (oDC.Modulation != nDC.Modulation)
            {
                update += string.Format("Modulation='{0}',", (int)nDC.Modulation);
            }

            if (oDC.OuterFecMethod != nDC.OuterFecMethod)
            {
                update += string.Format("OuterFecMethod='{0}',", (int)nDC.OuterFecMethod);
            }

            if (oDC.Bandwidth != nDC.Bandwidth)
            {
                update += string.Format("Bandwidth='{0}',", nDC.Bandwidth);
            }

            if (oDC.ServiceId != nDC.ServiceId)
            {
                update += string.Format("ServiceId='{0}',", nDC.ServiceId);
            }

            if (oDC.OriginalNetworkId != nDC.OriginalNetworkId)
            {
                update += string.Format("NetworkId='{0}',", nDC.OriginalNetworkId);
            }

            if (oDC.TransportStreamId != nDC.TransportStreamId)
            {
                update += string.Format("TransportStreamId='{0}',", nDC.TransportStreamId);
            }

            if (oDC.SourceId != nDC.SourceId)
            {
                update += string.Format("SourceId='{0}',", nDC.SourceId);
            }

            if (oDC.PmtPid != nDC.PmtPid)
            {
                update += string.Format("PmtPid='{0}',", nDC.PmtPid);
            }

            if (oDC.PcrPid != nDC.PcrPid)
            {
                update += string.Format("PcrPid='{0}',", nDC.PcrPid);
            }

            if (oDC.ServiceType != nDC.ServiceType)
            {
                update += string.Format("ServiceType='{0}',", (int)nDC.ServiceType);
            }

            if (oDC.TeletextCache != nDC.TeletextCache)
            {
                update += string.Format("TeletextCache='{0}',", SqlEscape(nDC.TeletextCache));
            }

            if (oDC.StreamCount != nDC.StreamCount)
            {
                update += string.Format("StreamCount='{0}',", nDC.StreamCount);
            }

            if (oDC.StreamInfo != nDC.StreamInfo)
            {
                update += string.Format("StreamInfo='{0}',", SqlEscape(nDC.StreamInfo));
            }

            if (oDC.CountryCode != nDC.CountryCode)
            {
                update += string.Format("CountryCode='{0}',", nDC.CountryCode);
            }

            if (oDC.MajorChannelNo != nDC.MajorChannelNo)
            {
                update += string.Format("MajorChannelNo='{0}',", nDC.MajorChannelNo);
            }

            if (oDC.MinorChannelNo != nDC.MinorChannelNo)
            {
                update += string.Format("MinorChannelNo='{0}',", nDC.MinorChannelNo);
            }

            if (oDC.DisplayName != nDC.DisplayName)
            {
                update += string.Format("Name='{0}',", SqlEscape(nDC.DisplayName));
            }

            if (oDC.Scrambled != nDC.Scrambled)
            {
                update += string.Format("Scrambled='{0}',", (int)nDC.Scrambled);
            }

            // The unique keys are compared only after at least one listed column differs; when no
            // column differs, the method returns null before the new key is computed.
            if (string.IsNullOrEmpty(update))
            {
                return null;
            }

            string nUniqueKey = ChannelHelper.GetUniqueKey(nDC);
            // When the key changed, UniqueKey is appended last with no comma, so the list already
            // ends cleanly; otherwise the single trailing comma left by the last entry is trimmed.
            if (oUniqueKey != nUniqueKey)
            {
                update += string.Format("UniqueKey='{0}'",
                  SqlEscape(nUniqueKey));
            }
            else
            {
                update = update.TrimEnd(new char[] {','});
            }

            return string.Format("UPDATE TunerParameter SET {0} WHERE UniqueKey='{1}';",
              update, SqlEscape(oUniqueKey));
        }

        /// <summary>
        /// Same pattern for the map row: only differing State, Quality, Strength, AntennaCfg and
        /// DeviceCfg are set, and the row is chosen by oDC.Id, the map row id that AddDeviceChannel
        /// or ReadDeviceChannel stored.
        /// </summary>
        private string GetVirtualChannelTunerParamMapUpdateQuery(IDeviceChannel oDC, IDeviceChannel nDC)
        {
            string update = string.Empty;

            if (oDC.State != nDC.State)
            {
                update += string.Format("State='{0}',", (int)nDC.State);
            }

            if (oDC.SignalQuality != nDC.SignalQuality)
            {
                update += string.Format("Quality='{0}',", nDC.SignalQuality);
            }

            if (oDC.SignalStrength != nDC.SignalStrength)
            {
                update += string.Format("Strength='{0}',", nDC.SignalStrength);
            }

            if (oDC.Antenna != nDC.Antenna)
            {
                update += string.Format("AntennaCfg='{0}',",
                  SqlEscape(nDC.Antenna));
            }

            if (oDC.Device != nDC.Device)
            {
                update += string.Format("DeviceCfg='{0}',",
                  SqlEscape(nDC.Device));
            }

            if (string.IsNullOrEmpty(update))
            {
                return null;
            }

            update = update.TrimEnd(new char[] {','});

            return string.Format("UPDATE VirtualChannelTunerParamMap SET {0} WHERE Id='{1}';",
              update, oDC.Id);
        }

        /// <summary>
        /// Runs up to two UPDATE statements, the tuner parameters first, then the map row. It
        /// returns true when at least one statement was issued; the affected row count from
        /// ExecuteNonQuery is not consulted.
        /// </summary>
        public bool UpdateDeviceChannel(IDeviceChannel oldDeviceChannel, IDeviceChannel deviceChannel)
        {
            bool result = false;
            string updateQuery = GetTunerParamUpdateQuery(oldDeviceChannel, deviceChannel);
            if (!string.IsNullOrEmpty(updateQuery))
            {
                result = true;
                SqlCeCommand cmd = new SqlCeCommand(updateQuery, Connection);
                cmd.ExecuteNonQuery();
            }

            updateQuery = GetVirtualChannelTunerParamMapUpdateQuery(oldDeviceChannel, deviceChannel);
            if (!string.IsNullOrEmpty(updateQuery))
            {
                result = true;
                SqlCeCommand cmd = new SqlCeCommand(updateQuery, Connection);
                cmd.ExecuteNonQuery();
            }
            return result;
        }

        /// <summary>
        /// Looks up one device channel by its map row id, joined to its tuner parameters, with
        /// columns in SqlFieldsDeviceChannel order so ReadDeviceChannel can read the row. The
        /// reader is returned open; reading and closing it is left to the caller.
        /// </summary>
        public SqlCeDataReader GetDeviceChannel(int deviceChannelId)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = 
              string.Format("SELECT {0}", SqlFieldsDeviceChannel) +
              " FROM TunerParameter INNER JOIN VirtualChannelTunerParamMap ON TunerParameter.Id=VirtualChannelTunerParamMap.TunerParamId" +
              string.Format(" WHERE VirtualChannelTunerParamMap.Id='{0}';",
              deviceChannelId);

            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Lists device channels, optionally limited to one virtual channel and to the filter's SQL
        /// condition. With channelId 7 and condition X the clause is WHERE
        /// VirtualChannelTunerParamMap.VirtualChannelId='7' AND (X) ORDER BY ...; with channelId 0
        /// and no filter only the ORDER BY remains.
        /// </summary>
        public SqlCeDataReader GetDeviceChannels(IChannelFilter filter, int channelId)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            string filterWhereClause = string.Empty;
            if (channelId > 0)
            {
                filterWhereClause = string.Format(
                  "WHERE VirtualChannelTunerParamMap.VirtualChannelId='{0}'",
                  channelId);
            }
            // SqlCondition is placed verbatim inside parentheses, so it must be valid SQL over the
            // two joined tables.
            if ((filter != null) && !string.IsNullOrEmpty(filter.SqlCondition))
            {
                if (string.IsNullOrEmpty(filterWhereClause))
                {
                    filterWhereClause = string.Format("WHERE ({0})", filter.SqlCondition);
                }
                else
                {
                    filterWhereClause += string.Format(" AND ({0})", filter.SqlCondition);
                }
            }
            // The ORDER BY is always appended, even with no WHERE clause: best quality comes
            // first, and strength breaks ties.
            filterWhereClause += " ORDER BY VirtualChannelTunerParamMap.Quality DESC,VirtualChannelTunerParamMap.Strength DESC";

            cmd.CommandText = 
              string.Format("SELECT {0}", SqlFieldsDeviceChannel) +
              " FROM TunerParameter INNER JOIN VirtualChannelTunerParamMap ON TunerParameter.Id=VirtualChannelTunerParamMap.TunerParamId" +
              string.Format(" {0};", filterWhereClause);

            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Returns the map row ids of one virtual channel, which are the device channel ids that
        /// GetDeviceChannel and DeleteDeviceChannels take.
        /// </summary>
        public SqlCeDataReader GetDeviceChannelIds(int channelId)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = string.Format(
              "SELECT Id FROM VirtualChannelTunerParamMap WHERE VirtualChannelId='{0}';",
              channelId);

            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Deletes map rows by id, then removes tuner params and virtual channels that no remaining
        /// map row references. An empty array deletes nothing, because the loop never opens a
        /// statement and both usage dictionaries stay empty.
        /// </summary>
        public void DeleteDeviceChannels(int[] deviceChannelIds)
        {
            Dictionary<int, int> tunerParamIds;
            Dictionary<int, int> virtualChannelIds;
            // Usage has to be read before the delete, because afterwards the map rows that name
            // the tuner params and channels are gone.
            __GetDeviceChannelUsage(deviceChannelIds, out tunerParamIds, out virtualChannelIds);

            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            int block = 0;
            // Ids are batched into DELETE ... IN lists of 11; the final partial batch is closed
            // and run after the loop.
            for (int n=0; n<deviceChannelIds.Length; n++)
            {
                if(block == 0)
                {
                    cmd.CommandText = string.Format(
                        "DELETE FROM VirtualChannelTunerParamMap WHERE (Id IN('{0}'",
                        deviceChannelIds[n]);
                    block = 1;
                }
                else
                {
                    cmd.CommandText += string.Format(",'{0}'", deviceChannelIds[n]);
                    block++;
                    if(block > InsertBlockCount)
                    {
                        cmd.CommandText += string.Format("));");
                        cmd.ExecuteNonQuery();
                        block = 0;
                    }
                }
            }
            if (block > 0)
            {
                cmd.CommandText += string.Format("));");
                cmd.ExecuteNonQuery();
                block = 0;
            }

            // __TagObsoleteIds sets to 0 the count of every tuner param that remaining map rows
            // still use, and __RemoveTagedTunerParamIds deletes the ones left non-zero. If tuner
            // param 4 was used by map rows 10 and 11 and only 10 is deleted, its count of 1 is
            // zeroed because row 11 remains, so it is kept.
            if (tunerParamIds.Count > 0)
            {
                __TagObsoleteIds(tunerParamIds, "TunerParamId");
                __RemoveTagedTunerParamIds(tunerParamIds);
            }

            // Virtual channels left without map rows go through ChannelsDelete, which also removes
            // them from every channel list.
            if (virtualChannelIds.Count > 0)
            {
                __TagObsoleteIds(virtualChannelIds, "VirtualChannelId");
                __RemoveTagedVirtualChannelIds(virtualChannelIds);
            }
        }

        /// <summary>
        /// Copies the reader's current row into deviceChannel using the ordinals from
        /// FieldsDeviceChannel. The reader must come from GetDeviceChannel or GetDeviceChannels and
        /// already be positioned with Read.
        /// </summary>
        public void ReadDeviceChannel(DeviceChannel deviceChannel, SqlCeDataReader reader)
        {
            Dictionary<string, int> indices = FieldsDeviceChannel;
            deviceChannel.Id = reader.GetInt32(indices["VirtualChannelTunerParamMap.Id"]);
            deviceChannel.SignalQuality = reader.GetInt32(indices["VirtualChannelTunerParamMap.Quality"]);
            deviceChannel.SignalStrength = reader.GetInt32(indices["VirtualChannelTunerParamMap.Strength"]);
            deviceChannel.State = (DeviceChannelState)reader.GetInt32(indices["VirtualChannelTunerParamMap.State"]);
            deviceChannel.Device = reader.GetString(indices["VirtualChannelTunerParamMap.DeviceCfg"]);
            deviceChannel.Antenna = reader.GetString(indices["VirtualChannelTunerParamMap.AntennaCfg"]);
            deviceChannel.VirtualChannelId = reader.GetInt32(indices["VirtualChannelTunerParamMap.VirtualChannelId"]);
            deviceChannel.TunerType = (_TunerType)reader.GetInt32(indices["Type"]);
            deviceChannel.Frequency = reader.GetInt32(indices["Frequency"]);
            deviceChannel.VideoStandard = (tagAnalogVideoStandard)reader.GetInt32(indices["VideoStandard"]);
            deviceChannel.Polarisation = (Polarisation)reader.GetInt32(indices["Polarisation"]);
            deviceChannel.SymbolRate = reader.GetInt32(indices["SymbolRate"]);
            deviceChannel.OuterFecRate = (BinaryConvolutionCodeRate)reader.GetInt32(indices["OuterFecRate"]);
            deviceChannel.Modulation = (Modulation)reader.GetInt32(indices["Modulation"]);
            deviceChannel.OuterFecMethod = (FecMethod)reader.GetInt32(indices["OuterFecMethod"]);
            deviceChannel.Bandwidth = reader.GetInt32(indices["Bandwidth"]);
            deviceChannel.ServiceId = reader.GetInt32(indices["ServiceId"]);
            deviceChannel.OriginalNetworkId = reader.GetInt32(indices["NetworkId"]);
            deviceChannel.TransportStreamId = reader.GetInt32(indices["TransportStreamId"]);
            deviceChannel.SourceId = reader.GetInt32(indices["SourceId"]);
            deviceChannel.PmtPid = reader.GetInt32(indices["PmtPid"]);
            deviceChannel.PcrPid = reader.GetInt32(indices["PcrPid"]);
            deviceChannel.ServiceType = (ServiceType)reader.GetInt32(indices["ServiceType"]);
            deviceChannel.TeletextCache = reader.GetString(indices["TeletextCache"]);
            deviceChannel.StreamCount = reader.GetInt32(indices["StreamCount"]);
            deviceChannel.StreamInfo = reader.GetString(indices["StreamInfo"]);
            deviceChannel.CountryCode = reader.GetInt32(indices["CountryCode"]);
            deviceChannel.MajorChannelNo = reader.GetInt32(indices["MajorChannelNo"]);
            deviceChannel.MinorChannelNo = reader.GetInt32(indices["MinorChannelNo"]);
            deviceChannel.DisplayName = reader.GetString(indices["Name"]);
            deviceChannel.Scrambled = (ScrambleMode)reader.GetInt32(indices["Scrambled"]);
        }

        /// <summary>
        /// Writes DisplayName, Rating, Statistics, Type and Available back to VirtualChannels row
        /// channel.Id; VirtualName, channel numbers and parental settings are left as stored. Type
        /// and Available are written unquoted as numbers.
        /// </summary>
        public virtual void ChannelUpdate(IChannel channel)
        {
            string fields =
                "DisplayName='{0}'," +
                "Rating='{1}'," +
                "[Statistics]='{2}'," +
                "Type={3}," +
                "Available={4}";
            string fieldValues = string.Format(fields, 
                    SqlEscape(channel.DisplayName),
                    channel.Rating,
                    SqlEscape(channel.Statistics),
                    (int)channel.ChannelType,
                    channel.Available);
            string commandText = string.Format(
                    "UPDATE VirtualChannels SET {0} WHERE Id={1};",
                    fieldValues,
                    channel.Id);
            SqlCeCommand cmd = new SqlCeCommand(commandText, Connection);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns an open reader over the queryVirtualChannels columns for one id, ready for
        /// ReadChannel.
        /// </summary>
        protected SqlCeDataReader ChannelGet(int channelId)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = queryVirtualChannels +
                string.Format(" WHERE Id='{0}';", channelId);

            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Same as the id overload, but matches the escaped virtual name.
        /// </summary>
        protected SqlCeDataReader ChannelGet(string virtualName)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = queryVirtualChannels +
                string.Format(" WHERE VirtualName='{0}';", SqlEscape(virtualName));

            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Appends one channel per matching row to channelList. whereRange is placed verbatim in
        /// the WHERE clause. channelClass needs a public parameterless constructor for
        /// Activator.CreateInstance and must derive from Channel; otherwise the as cast yields null
        /// and ReadChannel throws a NullReferenceException on its first assignment.
        /// </summary>
        protected void ExecuteChannelsGet(IList<IChannelBase> channelList, Type channelClass, string whereRange)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = queryVirtualChannels +
                string.Format(" WHERE ({0});", whereRange);

            SqlCeDataReader reader = cmd.ExecuteReader();
            if(reader != null)
            {
                while(reader.Read())
                {
                    Channel channel = Activator.CreateInstance(channelClass) as Channel;
                    ReadChannel(channel, reader);
                    channelList.Add(channel);
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Deletes channels in batches of 11 ids, with three statements per batch. The method is
        /// virtual and __RemoveTagedVirtualChannelIds calls it, so an override also runs during
        /// device channel deletes.
        /// </summary>
        public virtual void ChannelsDelete(int[] channelIds)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            int block = 0;
            string q1 = string.Empty;
            string q2 = string.Empty;
            string q3 = string.Empty;
            for (int n = 0; n < channelIds.Length; n++)
            {
                if (block == 0)
                {
                    // Three parallel IN lists are built in lockstep from the same ids, one per
                    // table.
                    q1 = string.Format("DELETE FROM ChannelListVirtualChannelsMap WHERE (VirtualChannelId IN ('{0}'", channelIds[n]);
                    q2 = string.Format("DELETE FROM VirtualChannelTunerParamMap WHERE (VirtualChannelId IN('{0}'", channelIds[n]);
                    q3 = string.Format("DELETE FROM VirtualChannels WHERE (Id IN('{0}'", channelIds[n]);
                    block = 1;
                }
                else
                {
                    q1 += string.Format(",'{0}'", channelIds[n]);
                    q2 += string.Format(",'{0}'", channelIds[n]);
                    q3 += string.Format(",'{0}'", channelIds[n]);
                    block++;
                    if (block > InsertBlockCount)
                    {
                        __DeleteChannelsFlush(cmd, q1, q2, q3);
                        block = 0;
                    }
                }
            }
            if (block > 0)
            {
                __DeleteChannelsFlush(cmd, q1, q2, q3);
            }
        }

        /// <summary>
        /// The list entries and map rows are removed before the channel rows, so no entry is left
        /// pointing at a deleted channel id.
        /// </summary>
        private void __DeleteChannelsFlush(SqlCeCommand cmd, string q1, string q2, string q3)
        {
            cmd.CommandText = q1 + string.Format("));");
            cmd.ExecuteNonQuery();

            cmd.CommandText = q2 + string.Format("));");
            cmd.ExecuteNonQuery();

            cmd.CommandText = q3 + string.Format("));");
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads ordinals in the order of fieldsVirtualChannels; ordinal 2, VirtualName, goes into
        /// channel.Name, and ordinals 5 and 6 together form the parental descriptor.
        /// </summary>
        public void ReadChannel(Channel channel, SqlCeDataReader reader)
        {
            channel.Id = reader.GetInt32(0);
            channel.DisplayName = reader.GetString(1);
            channel.Name = reader.GetString(2);
            channel.MajorChannelNo = reader.GetInt32(3);
            channel.MinorChannelNo = reader.GetInt32(4);
            channel.ParentalControlDescriptor = new ParentalControlDescriptor(
              (ParentalControlType)reader.GetInt32(5),(ParentalControlValue)reader.GetInt32(6));
            channel.Rating = reader.GetInt32(7);
            channel.Statistics = reader.GetString(8);
            channel.ChannelType = (ChannelType)reader.GetInt32(9);
            channel.Available = reader.GetInt32(10);
        }
        
        /// <summary>
        /// Inserts the list row, reads its identity, and writes it into the list's Id, which needs
        /// a ChannelList instance. It then inserts one entry per channel, using the channel's Id as
        /// VirtualChannelId and indices 0 to Count-1 in list order.
        /// </summary>
        public void AddChannelList(IChannelList channelList)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = string.Format(
              "INSERT INTO ChannelLists (DisplayName,Type) VALUES ('{0}','{1}');",
              SqlEscape(channelList.DisplayName), (int)channelList.Type);
            cmd.ExecuteNonQuery();

            cmd.CommandText = "SELECT @@IDENTITY";
            int id = Convert.ToInt32(cmd.ExecuteScalar());
            ((ChannelList)channelList).Id = id;

            for (int n = 0; n < channelList.Count; n++)
            {
                cmd.CommandText = "INSERT INTO ChannelListVirtualChannelsMap (ChannelListId,VirtualChannelId,[Index])"+
                    string.Format(" VALUES ('{0}','{1}','{2}');", id, channelList[n].Id, n);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Changes only the name and type of the list; its entries stay untouched.
        /// </summary>
        public void UpdateChannelList(IChannelList cl)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = string.Format(
              "UPDATE ChannelLists SET DisplayName='{0}',Type='{1}' WHERE Id='{2}';",
              SqlEscape(cl.DisplayName), (int)cl.Type, cl.Id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Entries are deleted before the list row, so none are left referring to the removed list
        /// id.
        /// </summary>
        public void DeleteChannelList(int channelListId)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = string.Format(
              "DELETE FROM ChannelListVirtualChannelsMap WHERE ChannelListId='{0}';",
              channelListId);
            cmd.ExecuteNonQuery();

            cmd.CommandText = string.Format(
              "DELETE FROM ChannelLists WHERE Id='{0}';",
              channelListId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the channels of one list in entry order, selecting the fieldsVirtualChannels
        /// columns so ReadChannel can read each row.
        /// </summary>
        public SqlCeDataReader GetChannelListChannels(int listId)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = "SELECT " + string.Format("{0} ", fieldsVirtualChannels) +
              "FROM VirtualChannels INNER JOIN ChannelListVirtualChannelsMap ON VirtualChannels.Id=ChannelListVirtualChannelsMap.VirtualChannelId " +
              string.Format("WHERE ChannelListVirtualChannelsMap.ChannelListId='{0}' ",
                            listId) + "ORDER BY ChannelListVirtualChannelsMap.[Index];";

            return cmd.ExecuteReader();
        }

        public SqlCeDataReader GetChannelList(int channelListId)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = querySelectChannelLists +
                string.Format(" WHERE Id='{0}';", channelListId);

            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Returns every list, sorted by name, in the column order ReadChannelList expects.
        /// </summary>
        public SqlCeDataReader GetChannelLists()
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = querySelectChannelLists +
                string.Format(" ORDER BY DisplayName;");

            return cmd.ExecuteReader();
        }

        public void ReadChannelList(ChannelList channelList, SqlCeDataReader reader)
        {
            channelList.Id = reader.GetInt32(0);
            channelList.DisplayName = reader.GetString(1);
            channelList.Type = (ChannelType)(reader.GetInt32(2));
        }

        /// <summary>
        /// Adds offset to every entry index of the list from fromIndex up to toIndex inclusive; a
        /// negative toIndex leaves the range open-ended. With fromIndex 3, toIndex -1 and offset 2,
        /// indices 3, 4 and 5 become 5, 6 and 7, which opens a gap at 3 and 4; a negative offset
        /// closes gaps instead.
        /// </summary>
        public void MoveIndex(int listId, int fromIndex, int toIndex, int offset)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = string.Format(
              "UPDATE ChannelListVirtualChannelsMap SET [Index]= {0} + [Index] ",
              offset) + string.Format(
              "WHERE ChannelListId='{0}' AND [Index] >= '{1}'",
              listId, fromIndex);
            cmd.CommandText += (toIndex < 0) ? ";" :
              string.Format(" AND [Index] <= '{0}';", toIndex);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes entries at atIndex, atIndex+1 and so on without shifting existing entries, so
        /// room is made first with MoveIndex. For example, MoveIndex(list, 3, -1, 2) followed by
        /// AddChannels(list, 3, two ids) fills indices 3 and 4.
        /// </summary>
        public void AddChannels(int channelListId, int atIndex, int[] channelIds)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            for (int n = 0; n < channelIds.Length; n++)
            {
                cmd.CommandText = "INSERT INTO ChannelListVirtualChannelsMap (ChannelListId,VirtualChannelId,[Index])" +
                  string.Format(" VALUES ('{0}','{1}','{2}');", channelListId, channelIds[n], (atIndex + n));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Ids are joined with ',' between them so that the quotes around {1} complete the list:
        /// [4, 9, 12] gives IN ('4','9','12'). channelIds must hold at least one id, since
        /// channelIds[0] is read unconditionally. Remaining indices are not renumbered, so removed
        /// entries leave gaps.
        /// </summary>
        public void RemoveEntries(int listId, int[] channelIds)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            string ids = channelIds[0].ToString();
            for (int n = 1; n < channelIds.Length; n++)
            {
                ids += string.Format("','{0}", channelIds[n]);
            }

            cmd.CommandText = "DELETE FROM ChannelListVirtualChannelsMap WHERE" +
                string.Format(" ChannelListId='{0}' AND VirtualChannelId IN ('{1}');",
              listId, ids);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns, in ascending order, the indices of list entries for the given channels;
        /// channels not in the list add nothing, so the result can be shorter than channelIds. The
        /// same non-empty precondition applies as in RemoveEntries.
        /// </summary>
        public List<int> GetIndex(int listId, int[] channelIds)
        {
            List<int> chanIndices = new List<int>();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            string ids = channelIds[0].ToString();
            for (int n = 1; n < channelIds.Length; n++)
            {
                ids += string.Format("','{0}", channelIds[n]);
            }

            cmd.CommandText = "SELECT [Index] FROM ChannelListVirtualChannelsMap WHERE" +
              string.Format(" ChannelListId='{0}' AND VirtualChannelId IN ('{1}') ORDER BY [Index];",
              listId, ids);
            SqlCeDataReader rdr = cmd.ExecuteReader();
            if (rdr != null)
            {
                while (rdr.Read())
                {
                    chanIndices.Add(rdr.GetInt32(0));
                }
                rdr.Close();
            }

            return chanIndices;
        }

        /// <summary>
        /// Maps each index in the inclusive range to the id of its entry row; if two rows share an
        /// index, the one read last wins.
        /// </summary>
        public Dictionary<int, int> GetChannelListEntries(int listId, int minIdx, int maxIdx)
        {
            Dictionary<int, int> entries = new Dictionary<int, int>();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            cmd.CommandText = "SELECT Id,[Index] FROM ChannelListVirtualChannelsMap " +
              string.Format("WHERE (ChannelListId='{0}' AND [Index]>='{1}' AND [Index]<='{2}') ORDER BY [Index];",
              listId, minIdx, maxIdx);
            SqlCeDataReader rdr = cmd.ExecuteReader();
            if (rdr != null)
            {
                while (rdr.Read())
                {
                    int id = rdr.GetInt32(0);
                    int index = rdr.GetInt32(1);
                    entries[index] = id;
                }
                rdr.Close();
            }

            return entries;
        }

        /// <summary>
        /// Assigns consecutive indices from minIdx to the entry row ids in newSorting, such as the
        /// values from GetChannelListEntries. With minIdx 4 and newSorting [12, 9], row 12 gets
        /// index 4 and row 9 gets index 5. minIdx is a copy, so incrementing it does not affect the
        /// caller.
        /// </summary>
        public void SetChannelListEntries(int listId, int minIdx, List<int> newSorting)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;

            // Only the middle piece is formatted here, with the list id; the {0} and {1}
            // placeholders in the outer pieces stay for the per-row Format in the loop.
            string update = "UPDATE ChannelListVirtualChannelsMap SET [Index]={0} WHERE (ChannelListId="+
              string.Format("'{0}'", listId) + " AND Id='{1}');";
            foreach (int id in newSorting)
            {
                cmd.CommandText = string.Format(update, minIdx, id);
                cmd.ExecuteNonQuery();
                minIdx++;
            }
        }

        /// <summary>
        /// Looks up the embedded resource named by the namespace prefix plus dbName;
        /// GetManifestResourceStream returns null when no resource has that name.
        /// </summary>
        protected override Stream GetSourceStream(string dbName)
        {
            string fullName = "WELTETIX.TV.Channels." + dbName;
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(fullName);
        }

        protected override ComponentChanged Component
        {
            get { return ComponentChanged.Channels; }
        }

        /// <summary>
        /// Counts, for each tuner param and each virtual channel, how many of the given map rows
        /// use it. Rows 10 and 11, both on tuner param 4 but on channels 7 and 8, give {4:2} and
        /// {7:1, 8:1}. Ids with no row add nothing; later steps only tell zero from non-zero.
        /// </summary>
        private void __GetDeviceChannelUsage(int[] deviceChannelIds, out Dictionary<int,int> tunerParamIds, out Dictionary<int,int> virtualChannelIds)
        {
            tunerParamIds = new Dictionary<int, int>();
            virtualChannelIds = new Dictionary<int, int>();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            int block = 0;
            for (int n = 0; n < deviceChannelIds.Length; n++)
            {
                if (block == 0)
                {
                    cmd.CommandText = string.Format(
                      "SELECT TunerParamId,VirtualChannelId FROM VirtualChannelTunerParamMap WHERE (Id IN('{0}'",
                      deviceChannelIds[n]);
                    block = 1;
                }
                else
                {
                    cmd.CommandText += string.Format(",'{0}'", deviceChannelIds[n]);
                    block++;
                    if (block > InsertBlockCount)
                    {
                        __GetDeviceChannelUsageFlush(cmd, tunerParamIds, virtualChannelIds);
                        block = 0;
                    }
                }
            }
            if (block > 0)
            {
                __GetDeviceChannelUsageFlush(cmd, tunerParamIds, virtualChannelIds);
            }
        }

        /// <summary>
        /// Closes the IN list opened by the caller, then adds one to the counts for each row
        /// returned.
        /// </summary>
        private void __GetDeviceChannelUsageFlush(SqlCeCommand cmd, Dictionary<int, int> tunerParamIds, Dictionary<int, int> virtualChannelIds)
        {
            cmd.CommandText += string.Format("));");
            SqlCeDataReader reader = cmd.ExecuteReader();
            if (reader != null)
            {
                while (reader.Read())
                {
                    int tpId = reader.GetInt32(0);
                    if (tunerParamIds.ContainsKey(tpId))
                    {
                        tunerParamIds[tpId] = tunerParamIds[tpId]+1;
                    }
                    else
                    {
                        tunerParamIds.Add(tpId, 1);
                    }

                    int vcId = reader.GetInt32(1);
                    if (virtualChannelIds.ContainsKey(vcId))
                    {
                        virtualChannelIds[vcId] = virtualChannelIds[vcId]+1;
                    }
                    else
                    {
                        virtualChannelIds.Add(vcId, 1);
                    }
                }
                reader.Close();
            }
        }

        /// <summary>
        /// uniqueKey is inserted verbatim, so it must already be escaped. Returns -1 when no row
        /// matches, and the first row's id if several match.
        /// </summary>
        private int __GetTunerParamId(string uniqueKey)
        {
            int result = -1;
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = string.Format(
                    "SELECT Id FROM TunerParameter WHERE UniqueKey='{0}';",
                    uniqueKey);

            SqlCeDataReader reader = cmd.ExecuteReader();
            if (reader != null)
            {
                if (reader.Read())
                {
                    result = reader.GetInt32(0);
                }
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Sets to 0 the count of every id that still appears in the given column of
        /// VirtualChannelTunerParamMap; field is a column name inserted as is. The keys are copied
        /// into a list first, because the flush writes into ids while the loop runs.
        /// </summary>
        private void __TagObsoleteIds(Dictionary<int,int> ids, string field)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            int block = 0;
            List<int> keys = new List<int>(ids.Keys);
            foreach (int id in keys)
            {
                if (block == 0)
                {
                    cmd.CommandText = string.Format(
                      "SELECT {0} FROM VirtualChannelTunerParamMap WHERE ({0} IN ('{1}'",
                      field, id);
                    block = 1;
                }
                else
                {
                    cmd.CommandText += string.Format(",'{0}'", id);
                    block++;
                    if (block > InsertBlockCount)
                    {
                        __TagObsoleteIdsFlush(cmd, ids);
                        block = 0;
                    }
                }
            }
            if (block > 0)
            {
                __TagObsoleteIdsFlush(cmd, ids);
            }
        }

        /// <summary>
        /// A 0 marks an id that is still used; after tagging, a non-zero count means no map row
        /// references the id any more.
        /// </summary>
        private void __TagObsoleteIdsFlush(SqlCeCommand cmd, Dictionary<int, int> ids)
        {
            cmd.CommandText += string.Format("));");
            SqlCeDataReader reader = cmd.ExecuteReader();
            if (reader != null)
            {
                while (reader.Read())
                {
                    int usedId = reader.GetInt32(0);
                    if (ids.ContainsKey(usedId))
                    {
                        ids[usedId] = 0;
                    }
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Deletes, in IN lists of 11, the tuner params whose count stayed non-zero. The loop only
        /// reads values, so it can enumerate Keys directly.
        /// </summary>
        private void __RemoveTagedTunerParamIds(Dictionary<int, int> tunerParamIds)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            int block = 0;
            foreach (int tpId in tunerParamIds.Keys)
            {
                int usage = tunerParamIds[tpId];
                if (usage != 0)
                {
                    if (block == 0)
                    {
                        cmd.CommandText = string.Format(
                          "DELETE FROM TunerParameter WHERE (Id IN('{0}'",
                          tpId);
                        block = 1;
                    }
                    else
                    {
                        cmd.CommandText += string.Format(",'{0}'", tpId);
                        block++;
                        if (block > InsertBlockCount)
                        {
                            __RemoveTagedTunerParamIdsFlush(cmd);
                            block = 0;
                        }
                    }
                }
            }
            if (block > 0)
            {
                __RemoveTagedTunerParamIdsFlush(cmd);
            }
        }

        private void __RemoveTagedTunerParamIdsFlush(SqlCeCommand cmd)
        {
            cmd.CommandText += string.Format("));");
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Collects the channel ids whose count stayed non-zero and passes them to ChannelsDelete
        /// in one call, which does its own batching.
        /// </summary>
        private void __RemoveTagedVirtualChannelIds(Dictionary<int, int> virtualChannelIds)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            List<int> orphanedChannelIds = new List<int>();
            foreach (int vcId in virtualChannelIds.Keys)
            {
                if (virtualChannelIds[vcId] != 0)
                {
                    orphanedChannelIds.Add(vcId);
                }
            }
            if (orphanedChannelIds.Count > 0)
            {
                ChannelsDelete(orphanedChannelIds.ToArray());
            }
        }

        /// <summary>
        /// Built on first use and cached. Columns of the map table are table-qualified, and its Id
        /// must be, because both joined tables have an Id column. The unqualified names are
        /// TunerParameter columns.
        /// </summary>
        private Dictionary<string, int> FieldsDeviceChannel
        {
            get
            {
                if (m_FieldsDeviceChannel == null)
                {
                    m_FieldsDeviceChannel = new Dictionary<string, int>();
                    int idx = 0;
                    m_FieldsDeviceChannel.Add("VirtualChannelTunerParamMap.Id", idx++);
                    m_FieldsDeviceChannel.Add("VirtualChannelTunerParamMap.Quality", idx++);
                    m_FieldsDeviceChannel.Add("VirtualChannelTunerParamMap.Strength", idx++);
                    m_FieldsDeviceChannel.Add("VirtualChannelTunerParamMap.State", idx++);
                    m_FieldsDeviceChannel.Add("VirtualChannelTunerParamMap.DeviceCfg", idx++);
                    m_FieldsDeviceChannel.Add("VirtualChannelTunerParamMap.AntennaCfg", idx++);
                    m_FieldsDeviceChannel.Add("VirtualChannelTunerParamMap.VirtualChannelId", idx++);
                    m_FieldsDeviceChannel.Add("Type", idx++);
                    m_FieldsDeviceChannel.Add("Frequency", idx++);
                    m_FieldsDeviceChannel.Add("VideoStandard", idx++);
                    m_FieldsDeviceChannel.Add("Polarisation", idx++);
                    m_FieldsDeviceChannel.Add("SymbolRate", idx++);
                    m_FieldsDeviceChannel.Add("OuterFecRate", idx++);
                    m_FieldsDeviceChannel.Add("Modulation", idx++);
                    m_FieldsDeviceChannel.Add("OuterFecMethod", idx++);
                    m_FieldsDeviceChannel.Add("Bandwidth", idx++);
                    m_FieldsDeviceChannel.Add("ServiceId", idx++);
                    m_FieldsDeviceChannel.Add("NetworkId", idx++);
                    m_FieldsDeviceChannel.Add("TransportStreamId", idx++);
                    m_FieldsDeviceChannel.Add("SourceId", idx++);
                    m_FieldsDeviceChannel.Add("PmtPid", idx++);
                    m_FieldsDeviceChannel.Add("PcrPid", idx++);
                    m_FieldsDeviceChannel.Add("ServiceType", idx++);
                    m_FieldsDeviceChannel.Add("TeletextCache", idx++);
                    m_FieldsDeviceChannel.Add("StreamCount", idx++);
                    m_FieldsDeviceChannel.Add("StreamInfo", idx++);
                    m_FieldsDeviceChannel.Add("CountryCode", idx++);
                    m_FieldsDeviceChannel.Add("MajorChannelNo", idx++);
                    m_FieldsDeviceChannel.Add("MinorChannelNo", idx++);
                    m_FieldsDeviceChannel.Add("Name", idx++);
                    m_FieldsDeviceChannel.Add("Scrambled", idx++);
                }
                return m_FieldsDeviceChannel;
            }
        }

        /// <summary>
        /// Joins the keys of FieldsDeviceChannel into the SELECT list, and ReadDeviceChannel reads
        /// by the indices stored under those keys. Both therefore rely on the keys coming out in
        /// the order they were added, so new columns belong at the end of FieldsDeviceChannel.
        /// </summary>
        private string SqlFieldsDeviceChannel
        {
            get
            {
                if (string.IsNullOrEmpty(m_sqlFieldsDeviceChannel))
                {
                    Dictionary<string, int> indices = FieldsDeviceChannel;
                    List<string> keys = new List<string>(indices.Keys);
                    m_sqlFieldsDeviceChannel = string.Join(",", keys.ToArray());
                }
                return m_sqlFieldsDeviceChannel;
            }
        }
    }
}
