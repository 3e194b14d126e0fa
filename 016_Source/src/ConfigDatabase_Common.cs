/*
 * Stores the TV configuration in a SQL Server Compact file through the connection held by the base
 * helper: antennas with their LNBs, devices, and named profiles. Each profile owns two tables of
 * its own, which map antennas and input sources to devices. Every write builds its SQL by string
 * formatting and runs it at once, and each insert then reads @@IDENTITY on the same command to
 * write the new key back into the passed object. Get methods return an open reader, and the
 * matching Read method maps one row by column position. Adding a profile creates its two map
 * tables before the Profiles row, and deleting one drops them before that row goes.
 */
using System;
using System.IO;
using System.Reflection;
using WELTETIX.QUASL;
using WELTETIX.TV.Helper;
using PvrControl = Interop.TaldeVel;
using System.Data.SqlServerCe;

namespace WELTETIX.TV.Configuration
{
    /// <summary>
    /// Declared abstract, so the protected get/read pairs and the protected deletes can be reached
    /// only from derived classes.
    /// </summary>
    public abstract class ConfigDatabase : DatabaseHelper
    {
        #region constants
        /// <summary>
        /// Value that the update step writes into Antennas.Config for rows whose Config is NULL.
        /// </summary>
        public const string DefaultConfigurationName = "Default";
        /// <summary>
        /// Sets the column order of the Devices INSERT and, after the leading Id, the reader
        /// indexes in ReadDevice: DisplayName at 1, PvrDeviceId at 2, State at 3.
        /// </summary>
        private const string fieldsDevice = "DisplayName,PvrDeviceId,State";
        /// <summary>
        /// With Id first, AntennasGet yields DisplayName, Config and Type at indexes 1 to 3, which
        /// ReadAntenna maps to DisplayName, ConfigurationName and Type. AntennaAdd must list its
        /// values in this same order.
        /// </summary>
        private const string fieldsAntenna = "DisplayName,Config,Type";
        /// <summary>
        /// Selected without an Id, so ReadAntennaLnb starts at index 0 with AntennaId. This is also
        /// the column order of the values in AntennaAddLnb.
        /// </summary>
        private const string fieldsLnb = "AntennaId,DiseqcId,SatelliteId,LowFrequency,HighFrequency,SwitchFrequency";
        /// <summary>
        /// Shared by AntennaConfigAdd and ConfigCopyMaps, and the copy moves exactly these columns
        /// between two map tables. Every name here must therefore exist in each AntennasDevicesMap_
        /// table created below.
        /// </summary>
        private const string fieldsAntennaConfig = "AntennasId,DevicesId,PvrSourceName,PvrConnectorId,PvrConnectorFlags,TunerType";
        /// <summary>
        /// Used for inserts and for profile copies, so it must match the columns that
        /// __CreateInputsDevicesMap creates. The input's DisplayName is stored in InputDisplayName.
        /// </summary>
        private const string fieldsInputConfig = "DevicesId,PvrSourceName,PvrInputName,InputDisplayName,VideoStandard,Brightness,Contrast,Saturation,Hue,AudioInput,AudioLevel";
        #endregion


        /// <summary>
        /// Every instance passes this database file name to the base constructor.
        /// </summary>
        public ConfigDatabase() : base("ConfigDatabase.sdf") { }

        #region abstract interface
        /// <summary>
        /// VersionMajor is also tested inside UpdateDatabase.
        /// </summary>
        protected override int VersionMajor { get { return 15; } }
        protected override int VersionMinor { get { return 2; } }
        #endregion

        #region database update
        /// <summary>
        /// Returns true only when its branch has run the UPDATE; for any other input it returns
        /// false.
        /// </summary>
        protected override bool UpdateDatabase(int fromMinorVersion)
        {
            if (VersionMajor == 14 && fromMinorVersion <= 1)
            {
                // set null as default
                string sql = String.Format("UPDATE Antennas SET Config=N'{0}' WHERE Config IS NULL;", DefaultConfigurationName);
                // Rows that already have a Config keep it, and only NULL values are replaced with
                // the Default name.
                SqlCeCommand cmd = new SqlCeCommand(sql, Connection);
                cmd.ExecuteNonQuery();
                return true; // update ok
            }
            return false;
        }
        #endregion


        #region patchantennas

        #region add, delete, update

        /// <summary>
        /// Inserts one Antennas row, then reads the identity on the same command and connection.
        /// The antenna must really be an Antenna, or the cast before the write-back throws
        /// InvalidCastException after the row is already stored.
        /// </summary>
        public virtual void AntennaAdd(IAntenna antenna)
        {
            String sql;
            // The format starts and ends inside quotes because the INSERT template supplies the
            // outer quotes. For example, name Sat, config Default and type 1 give VALUES
            // ('Sat','Default','1').
            String parms = String.Format("{0}','{1}','{2}",
                DatabaseHelper.SqlEscape(antenna.DisplayName),
                DatabaseHelper.SqlEscape(antenna.ConfigurationName),
                (int)antenna.Type);
            sql = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}');", "Antennas", fieldsAntenna, parms);
            SqlCeCommand cmd = new SqlCeCommand(sql, Connection);
            cmd.ExecuteNonQuery();
            // get new id
            cmd.CommandText = "SELECT @@IDENTITY";
            // Convert.ToInt32 accepts whatever numeric type the scalar comes back as.
            int iNewId = Convert.ToInt32(cmd.ExecuteScalar());
            // save new id
            ((Antenna)antenna).Id = iNewId;
        }

        /// <summary>
        /// Writes one Lnbs row for the antenna, and no id is read back. AntennaId together with
        /// DiseqcId is what AntennaUpdateLnb and AntennaDeleteLnb match on.
        /// </summary>
        public virtual void AntennaAddLnb(int antennaId, ILnb lnb)
        {
            String sql;
            String parms = String.Format("{0}','{1}','{2}",
                antennaId,
                lnb.DiseqcId,
                lnb.SatelliteId);
            // Appends the second three values after a quote-comma-quote joiner, so all six follow
            // the fieldsLnb order.
            parms += String.Format("','{0}','{1}','{2}",
                lnb.LowFrequency,
                lnb.HighFrequency,
                lnb.SwitchFrequency);
            sql = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}');", 
                               "Lnbs", 
                               fieldsLnb, 
                               parms);
            SqlCeCommand cmd = new SqlCeCommand(sql, Connection);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Rewrites the name, type and configuration of the row with antenna.Id. If no row has that
        /// Id, nothing is updated and no error is raised.
        /// </summary>
        public virtual void AntennaUpdate(IAntenna antenna)
        {
            String parms = String.Format("DisplayName='{0}',Type='{1}',Config='{2}'",
                                         DatabaseHelper.SqlEscape(antenna.DisplayName),
                                         (int)antenna.Type,
                                         DatabaseHelper.SqlEscape(antenna.ConfigurationName));
            String sql = String.Format("UPDATE {0} SET {1} WHERE (Id={2});",
                                       "Antennas", parms, antenna.Id);
            SqlCeCommand cmd = new SqlCeCommand(sql, Connection);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Matches on antenna and DiseqcId, so the port itself cannot be changed here. To move an
        /// LNB to another port, delete it and add it again.
        /// </summary>
        public virtual void AntennaUpdateLnb(int antennaId, ILnb lnb)
        {
            String parms = String.Format("SatelliteId='{0}',LowFrequency='{1}',HighFrequency='{2}',SwitchFrequency='{3}'",
                                         lnb.SatelliteId,
                                         lnb.LowFrequency,
                                         lnb.HighFrequency,
                                         lnb.SwitchFrequency);
            String sql = String.Format("UPDATE {0} SET {1} WHERE (AntennaId={2} AND DiseqcId={3});",
                                       "Lnbs", parms, antennaId, lnb.DiseqcId);
            SqlCeCommand cmd = new SqlCeCommand(sql, Connection);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs two separate statements on one command. If the second throws, the Antennas row is
        /// already gone. Map-table rows that refer to the antenna are not touched.
        /// </summary>
        public virtual void AntennaDelete(int antennaId)
        {
            // delete antenna
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = String.Format("DELETE FROM Antennas WHERE Id={0};", antennaId);
            cmd.ExecuteNonQuery();
            // delete lnbs
            cmd.CommandText = String.Format("DELETE FROM Lnbs WHERE AntennaId={0};", antennaId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A negative diseqcId removes every LNB of the antenna, and zero or a positive value
        /// removes only that port. For example, (5,-1) gives WHERE AntennaId=5; and (5,2) appends
        /// AND DiseqcId=2.
        /// </summary>
        protected void AntennaDeleteLnb(int antennaId, int diseqcId)
        {
            string sql = String.Format("DELETE FROM Lnbs WHERE AntennaId={0}", antennaId);
            sql += diseqcId < 0 ? ";" : String.Format(" AND DiseqcId={0};", diseqcId);
            SqlCeCommand cmd = new SqlCeCommand(sql, Connection);
            cmd.ExecuteNonQuery();
        }
        #endregion


        #region get
        /// <summary>
        /// A zero antennaId or an empty or null configName means no filter on that column. With
        /// both set the query ends WHERE Id=3 AND Config='Default'; with neither set, all antennas
        /// are returned. The caller must close the returned reader.
        /// </summary>
        protected SqlCeDataReader AntennasGet(int antennaId, string configName)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = String.Format("SELECT Id,{0} FROM Antennas", fieldsAntenna);
            string filter = String.Empty;
            if (antennaId != 0)
            {
                filter = String.Format("Id={0}", antennaId);
            }
            if (!string.IsNullOrEmpty(configName))
            {
                // The AND joiner is added only when the Id condition is already present.
                if (!string.IsNullOrEmpty(filter))
                {
                    filter += " AND ";
                }
                filter += String.Format("Config='{0}'", DatabaseHelper.SqlEscape(configName));
            }
            cmd.CommandText += string.IsNullOrEmpty(filter) ? ";" : String.Format(" WHERE {0};", filter);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Indexes follow the AntennasGet SELECT: Id, then fieldsAntenna. GetString fails on a NULL
        /// DisplayName or Config, so those columns need values.
        /// </summary>
        protected void ReadAntenna(Antenna antenna, SqlCeDataReader reader)
        {
            antenna.Id = reader.GetInt32(0);
            antenna.DisplayName = reader.GetString(1);
            antenna.ConfigurationName = reader.GetString(2);
            antenna.Type = (PvrControl._AntennaType)reader.GetInt32(3);
        }


        /// <summary>
        /// Rows come back ordered by DiseqcId, so callers see the ports in ascending order.
        /// </summary>
        protected SqlCeDataReader AntennasGetLnbs(int antennaId)
        {
            String sql = String.Format("SELECT {0} FROM Lnbs WHERE AntennaId={1} ORDER BY DiseqcId;", fieldsLnb, antennaId);
            SqlCeCommand cmd = new SqlCeCommand(sql, Connection);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Expects the AntennasGetLnbs column order, which has no Id column.
        /// </summary>
        protected void ReadAntennaLnb(Lnb lnb, SqlCeDataReader reader)
        {
            lnb.AntennaId = reader.GetInt32(0);
            lnb.DiseqcId = reader.GetInt32(1);
            lnb.SatelliteId = reader.GetInt32(2);
            lnb.LowFrequency = reader.GetInt32(3);
            lnb.HighFrequency = reader.GetInt32(4);
            lnb.SwitchFrequency = reader.GetInt32(5);
        }
        #endregion

        #endregion


        #region dev antenna config

        // add antennaconfig
        public void AntennaConfigAdd(string antennasDevicesMap, IAntennaConfig ac)
        {
            // The table name is a parameter, so the same code serves each profile's
            // AntennasDevicesMap_ table. AntennaId goes into AntennasId and DeviceConfigId into
            // DevicesId, and the flags and tuner type are stored as integers.
            string fieldValues = String.Format("{0}','{1}','{2}','{3}','{4}','{5}",
                ac.AntennaId,
                ac.DeviceConfigId,
                SqlEscape(ac.PvrSourceName),
                SqlEscape(ac.PvrConnectorId),
                (int)ac.PvrConnectorFlags,
                (int)ac.TunerType);
            var sql = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}');", antennasDevicesMap, fieldsAntennaConfig, fieldValues);
            var cmd = new SqlCeCommand(sql, Connection);
            cmd.ExecuteNonQuery();
            // get new id
            cmd.CommandText = "SELECT @@IDENTITY";
            // This is the identity of the row just inserted. The write-back below requires ac to
            // be an AntennaConfig.
            var iNewId = Convert.ToInt32(cmd.ExecuteScalar());
            // save new id
            ((AntennaConfig)ac).Id = iNewId;
        }


        // update antennaconfig
        public void AntennaConfigUpdate(string antennasDevicesMap, IAntennaConfig ac)
        {
            // Rewrites every column of fieldsAntennaConfig, including the antenna and device
            // links, for the row with ac.Id.
            var fieldValues = String.Format("AntennasId='{0}', DevicesId='{1}', PvrSourceName='{2}', PvrConnectorId='{3}', PvrConnectorFlags='{4}', TunerType='{5}'",
                ac.AntennaId,
                ac.DeviceConfigId,
                SqlEscape(ac.PvrSourceName),
                SqlEscape(ac.PvrConnectorId),
                (int)ac.PvrConnectorFlags,
                (int)ac.TunerType);
            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = String.Format("UPDATE {0} SET {1} WHERE (Id={2});", antennasDevicesMap, fieldValues, ac.Id);
            cmd.ExecuteNonQuery();
        }


        // delete antennaconfig
        public void AntennaConfigDelete(string antennasDevicesMap, int acId)
        {
            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            // Removes one map row only; the antenna and device rows it points to remain.
            cmd.CommandText = String.Format("DELETE FROM {0} WHERE Id='{1}';", antennasDevicesMap, acId);
            cmd.ExecuteNonQuery();
        }

        // gets all antenna configs, returns new object each time!
        public SqlCeDataReader AntennaConfigsGet(string antennasDevicesMap, int configId)
        {
            // Antennas.Type is appended so the reader carries the antenna type without a second
            // query. With the leading map Id, each row has eight columns for AntennaConfigRead.
            var fields = "AntennasId,DevicesId,PvrSourceName,PvrConnectorId,PvrConnectorFlags,TunerType, Antennas.Type";
            // The LEFT JOIN keeps map rows whose antenna no longer exists. Their Antennas.Type
            // comes back as NULL.
            var from = string.Format("{0} LEFT JOIN Antennas ON Antennas.Id={0}.AntennasId", antennasDevicesMap);

            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = String.Format("SELECT {0}.Id,{1} FROM {2}", antennasDevicesMap, fields, from);
            // A configId of 0 returns every row of the map; any other value returns only the row
            // with that Id.
            cmd.CommandText += (configId == 0) ? ";" : String.Format(" WHERE {0}.Id='{1}';", antennasDevicesMap, configId);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Indexes 0 to 6 follow the SELECT order, and index 7 is Antennas.Type from the join.
        /// </summary>
        public void AntennaConfigRead(AntennaConfig ac, SqlCeDataReader reader)
        {
            ac.Id = reader.GetInt32(0);
            ac.AntennaId = reader.GetInt32(1);
            ac.DeviceConfigId = reader.GetInt32(2);
            ac.PvrSourceName = reader.GetString(3);
            ac.PvrConnectorId = reader.GetString(4);
            ac.PvrConnectorFlags = (DeviceFlags)reader.GetInt32(5);
            ac.TunerType = (PvrControl._TunerType)reader.GetInt32(6);
            // GetValue is read instead of GetInt32 because a missing antenna yields DBNull, which
            // then becomes the enum's default value.
            var value = reader.GetValue(7);
            if (value is DBNull)
            {
                ac.AntennaType = default(PvrControl._AntennaType);
            }
            else
            {
                ac.AntennaType = (PvrControl._AntennaType)Convert.ToInt32(value);
            }
        }
        #endregion


        #region patchdevices

        #region add, delete, update
        /// <summary>
        /// Inserts the name, the PVR id and the state as an integer. The identity is then read back
        /// into the DeviceConfig behind the interface, so the cast fails for any other
        /// implementation.
        /// </summary>
        public virtual void DeviceAdd(IDeviceConfig device)
        {
            var parms = String.Format("{0}','{1}','{2}",
                SqlEscape(device.DisplayName), SqlEscape(device.PvrId), (int)device.State);
            var sql = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}');", "Devices", fieldsDevice, parms);
            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
            // get new id
            cmd.CommandText = "SELECT @@IDENTITY";
            var iNewId = Convert.ToInt32(cmd.ExecuteScalar());
            // save new id
            ((DeviceConfig)device).Id = iNewId;
        }

        /// <summary>
        /// Rewrites all three device columns for the row with device.Id.
        /// </summary>
        public virtual void DeviceUpdate(IDeviceConfig device)
        {
            var parms = String.Format("DisplayName='{0}', PvrDeviceId='{1}',State='{2}'", 
                SqlEscape(device.DisplayName), SqlEscape(device.PvrId), (int)device.State);
            var sql = String.Format("UPDATE {0} SET {1} WHERE (Id={2});", "Devices", parms, device.Id);
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Only the Devices row is deleted. Input map rows that point to it stay in place, and the
        /// inner join in InputConfigsGet will then leave them out.
        /// </summary>
        public virtual void DeviceDelete(int deviceId)
        {
            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = String.Format("DELETE FROM Devices WHERE Id='{0}';", deviceId);
            cmd.ExecuteNonQuery();
        }

        #endregion


        #region get
        /// <summary>
        /// A deviceId of 0 lists all devices; any other value returns at most the row with that Id.
        /// </summary>
        protected SqlCeDataReader DevicesGet(int deviceId)
        {
            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = String.Format("SELECT Id,{0} FROM Devices", fieldsDevice);
            cmd.CommandText += deviceId == 0 ? ";" : String.Format(" WHERE Id='{0}';", deviceId);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Looks up devices by the PVR-side identifier rather than the table key. Every row with
        /// that PvrDeviceId is returned.
        /// </summary>
        protected SqlCeDataReader DevicesGet(string pvrDeviceId)
        {
            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = String.Format("SELECT Id,{0} FROM Devices WHERE PvrDeviceId='{1}';", 
                fieldsDevice, SqlEscape(pvrDeviceId));
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Both DevicesGet overloads select Id and then fieldsDevice, so a reader from either one
        /// fits these indexes.
        /// </summary>
        protected void ReadDevice(DeviceConfig device, SqlCeDataReader reader)
        {
            device.Id = reader.GetInt32(0);
            device.DisplayName = reader.GetString(1);
            device.PvrId = reader.GetString(2);
            device.State = (DeviceState)reader.GetInt32(3);
        }
        #endregion

        #endregion
        

        #region devinputsignalsource

        // add inputconfig
        public void InputConfigAdd(string inputsDevicesMap, IInputConfig ic)
        {
            // Eleven values in fieldsInputConfig order. The picture settings and AudioLevel go in
            // as plain numbers, and VideoStandard as its integer value.
            var fieldValues = String.Format("{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}",
                ic.DeviceConfigId,
                SqlEscape(ic.PvrSourceName),
                SqlEscape(ic.PvrInputName),
                SqlEscape(ic.DisplayName),
                (int)ic.VideoStandard,
                ic.Brightness,
                ic.Contrast,
                ic.Saturation,
                ic.Hue,
                SqlEscape(ic.AudioInput),
                ic.AudioLevel);
            var sql = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}');", inputsDevicesMap, fieldsInputConfig, fieldValues);
            var cmd = new SqlCeCommand(sql, Connection);
            cmd.ExecuteNonQuery();
            // get new id
            cmd.CommandText = "SELECT @@IDENTITY";
            // Identity of the new input row. ic must be an InputConfig for the write-back below.
            int iNewId = Convert.ToInt32(cmd.ExecuteScalar());
            // save new id
            ((InputConfig)ic).Id = iNewId;
        }

        // update inputconfig
        // SourceType can not be changed, generates error on duplicate key !
        public void InputConfigUpdate(string inputsDevicesMap, IInputConfig ic)
        {
            // Changes only the display name, video standard, picture values and audio settings.
            // DevicesId, PvrSourceName and PvrInputName keep the values they were inserted with.
            String fieldValues = String.Format("InputDisplayName='{0}', VideoStandard='{1}', Brightness='{2}', Contrast='{3}', Saturation='{4}', Hue='{5}', AudioInput='{6}', AudioLevel='{7}'",
                                               SqlEscape(ic.DisplayName),
                                               (int)ic.VideoStandard,
                                               ic.Brightness,
                                               ic.Contrast,
                                               ic.Saturation,
                                               ic.Hue,
                                               SqlEscape(ic.AudioInput),
                                               ic.AudioLevel);
            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = String.Format("UPDATE {0} SET {1} WHERE (Id={2});", inputsDevicesMap, fieldValues, ic.Id);
            cmd.ExecuteNonQuery();
        }


        // delete inputconfig
        public void InputConfigDelete(string inputsDevicesMap, int icId)
        {
            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            // Deletes one input row by Id in the given map table.
            cmd.CommandText = String.Format("DELETE FROM {0} WHERE Id='{1}';", inputsDevicesMap, icId);
            cmd.ExecuteNonQuery();
        }

        // gets all input configs, returns new object each time!
        public SqlCeDataReader InputConfigsGet(string inputsDevicesMap, int configId)
        {
            // The three Devices columns let InputConfigRead fill in the device name, PVR id and
            // state without a separate lookup.
            var fields = "DevicesId,PvrSourceName,PvrInputName,InputDisplayName,VideoStandard,Brightness,Contrast,Saturation,Hue,AudioInput,AudioLevel,Devices.DisplayName,Devices.PvrDeviceId,Devices.State";
            // The INNER JOIN leaves out input rows whose device is gone from Devices, unlike the
            // LEFT JOIN in AntennaConfigsGet.
            var from = string.Format("{0} INNER JOIN Devices ON Devices.Id={0}.DevicesId", inputsDevicesMap);

            var cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = String.Format("SELECT {0}.Id,{1} FROM {2}", inputsDevicesMap, fields, from);
            if (configId != 0)
            {
                cmd.CommandText += String.Format(" WHERE {0}.Id='{1}'", inputsDevicesMap, configId);
            }
            // Ordering applies in both cases and is appended after the optional WHERE, so rows
            // come back grouped by source and then by input.
            cmd.CommandText += " ORDER BY PvrSourceName,PvrInputName;";
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// A running index walks the fifteen columns in SELECT order. Adding a field to the query
        /// means adding a read at the same position.
        /// </summary>
        public void InputConfigRead(InputConfig ic, SqlCeDataReader reader)
        {
            var idx = 0;
            ic.Id = reader.GetInt32(idx++);
            ic.DeviceConfigId = reader.GetInt32(idx++);
            ic.PvrSourceName = reader.GetString(idx++);
            ic.PvrInputName = reader.GetString(idx++);
            ic.DisplayName = reader.GetString(idx++);
            ic.VideoStandard = (PvrControl.tagAnalogVideoStandard)reader.GetInt32(idx++);
            ic.Brightness = reader.GetInt32(idx++);
            ic.Contrast = reader.GetInt32(idx++);
            ic.Saturation = reader.GetInt32(idx++);
            ic.Hue = reader.GetInt32(idx++);
            ic.AudioInput = reader.GetString(idx++);
            ic.AudioLevel = reader.GetInt32(idx++);
            ic.DeviceName = reader.GetString(idx++);
            ic.DevicePvrId = reader.GetString(idx++);
            ic.DeviceState = (DeviceState)reader.GetInt32(idx++);
        }
        #endregion


        #region patchprofiles

        #region add, delete, update
        /// <summary>
        /// The &amp;&amp; only tries the inputs table when the antennas table was created, and the
        /// Profiles row is inserted only if both succeed. If the second table fails, the first one
        /// remains and no profile row exists. No identity is read back here.
        /// </summary>
        public virtual void ConfigAdd(IConfiguration cfg)
        {
            if (__CreateAntennasDevicesMap(cfg.Name) &&
                __CreateInputsDevicesMap(cfg.Name))
            {
                var cmd = new SqlCeCommand();
                cmd.Connection = Connection;
                cmd.CommandText = String.Format("INSERT INTO Profiles (Name,DisplayName) VALUES ('{0}','{1}');",
                                                SqlEscape(cfg.Name), SqlEscape(cfg.DisplayName));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only DisplayName changes. Name stays fixed because it forms part of the map table names.
        /// </summary>
        public virtual void ConfigUpdate(IConfiguration Configuration)
        {
            new SqlCeCommand(String.Format("UPDATE Profiles SET DisplayName='{0}' WHERE Id={1};",
                SqlEscape(Configuration.DisplayName), Configuration.Id), Connection).ExecuteNonQuery();
        }

        // copies the antenna and input maps of one profile into another's
        protected void ConfigCopyMaps(string fromName, string toName)
        {
            // Runs two passes, one per table prefix and its column list. For fromName A and toName
            // B, the first pass runs INSERT INTO AntennasDevicesMap_B (cols) SELECT cols FROM
            // AntennasDevicesMap_A. Id is not in the lists, so copied rows get new identities, and
            // both tables must already exist.
            foreach (var t in new[] { new[] { "AntennasDevicesMap_", fieldsAntennaConfig }, new[] { "InputsDevicesMap_", fieldsInputConfig } })
                new SqlCeCommand(String.Format("INSERT INTO {0}{1} ({3}) SELECT {3} FROM {0}{2};", t[0], toName, fromName, t[1]), Connection).ExecuteNonQuery();
        }

        /// <summary>
        /// Needs the Id for the Profiles row and the name for the table names. The tables are
        /// dropped first, and if a DROP throws, the later statements do not run and the Profiles
        /// row stays.
        /// </summary>
        protected void ConfigDelete(int configId, string configName)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            // delete join tables
            cmd.CommandText = String.Format("DROP TABLE AntennasDevicesMap_{0};", configName);
            cmd.ExecuteNonQuery();
            cmd.CommandText = String.Format("DROP TABLE InputsDevicesMap_{0};", configName);
            cmd.ExecuteNonQuery();
            // delete tv config table
            cmd.CommandText = String.Format("DELETE FROM Profiles WHERE {0}={1};", "Id", configId);
            cmd.ExecuteNonQuery();
        }
        #endregion


        #region get
        /// <summary>
        /// A configId of 0 returns all profiles; otherwise only the one with that Id. The columns
        /// match ReadConfig.
        /// </summary>
        protected SqlCeDataReader ConfigsGet(int configId)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = Connection;
            cmd.CommandText = "SELECT Id,Name,DisplayName FROM Profiles";
            cmd.CommandText += (configId == 0) ? ";" : String.Format(" WHERE Id='{0}';", configId);
            return cmd.ExecuteReader();
        }

        protected void ReadConfig(Configuration cfg, SqlCeDataReader reader)
        {
            cfg.Id = reader.GetInt32(0);
            cfg.Name = reader.GetString(1);
            cfg.DisplayName = reader.GetString(2);
        }
        #endregion

        #endregion

        /// <summary>
        /// Version Auto Update Goodies
        /// </summary>
        protected override Stream GetSourceStream(String dbName)
        {
            // The resource name is the namespace prefix plus dbName. GetManifestResourceStream
            // returns null when no embedded resource has that name.
            var s = "WELTETIX.TV.Configuration." + dbName;
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
        }
        protected override TV.ComponentChanged Component
        {
            // Reports eConfig as this database's component.
            get { return ComponentChanged.eConfig; }
        }

        // create antennadeviceconfigs table for given configuration 
        private bool __CreateAntennasDevicesMap(string config)
        {
            // The table name is AntennasDevicesMap_ plus the profile name, so the name must be
            // valid inside a table identifier. The columns are fieldsAntennaConfig plus the
            // identity Id. Any exception, such as the table already existing, is logged and
            // returned as false.
            try
            {
                // create antennadevice map tables which link antennaconfigs to devices
                String sql = String.Format("CREATE TABLE {0} ", "AntennasDevicesMap_" + config) +
                             "(Id int IDENTITY PRIMARY KEY NOT NULL, AntennasId int, DevicesId  int, TunerType  int, PvrSourceName nvarchar(255) NULL, PvrConnectorId nvarchar(255) NULL, PvrConnectorFlags int);";
                SqlCeCommand cmd = new SqlCeCommand(sql, Connection);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                PTrace.DERR("Unable to create table {0} in {1}=> do db update!(Err={2})",
                            "AntennasDevicesMap_" + config, DbPath, ex.Message);
                return false; // fail
            }
            return true; // ok
        }

        // create inputsdeviceconfigs table for given configuration
        private bool __CreateInputsDevicesMap(string config)
        {
            // The columns match fieldsInputConfig plus the identity Id, which InputConfigsGet
            // reads at index 0. A failure is logged and returns false, so ConfigAdd writes no
            // Profiles row.
            try
            {
                // devicemap holds inputsignalsource info, one table for each configuration
                String sql = String.Format("CREATE TABLE {0} ", "InputsDevicesMap_" + config) +
                             "(Id int IDENTITY PRIMARY KEY NOT NULL, DevicesId int, PvrSourceName nvarchar(255) NULL" +
                             ", PvrInputName nvarchar(255) NULL, InputDisplayName nvarchar(255) NULL, VideoStandard int" +
                             ", Brightness int, Contrast int, Saturation int, Hue int, AudioInput nvarchar(255) NULL" +
                             ", AudioLevel int);";
                SqlCeCommand cmd = new SqlCeCommand(sql, Connection);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                PTrace.DERR("Unable to create table {0} in {1}=> do db update!(Err={2})",
                            "InputsDevicesMap_" + config, DbPath, ex.Message);
                return false; // fail
            }
            return true; // ok
        }
    }
}
