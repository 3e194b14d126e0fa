// Stands in for the PCLE EPG decoder the TaldeVel tuner offers as its "EpgDecoder" extension (the decoder reads the DVB event
// tables of the tuned transport stream into a Jet database): the events that TunerGuide.txt (beside this assembly) lists for
// the services on the frequency an input of the device is tuned to are written, at once, into the database at ConnectionString
// (a file path; an SQLite database, which stubs/OleDb reads) with the tables and columns EpgProviderBroadcast (009) reads;
// the status reports the events written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace Interop.TaldeVel
{
    public class EpgDecoder : PcleEpgDecoderLib.IEpgDecoder, PcleEpgDecoderLib.IEpgStatus
    {
        public string ConnectionString { get; set; }
        public PcleEpgDecoderLib.IEpgStatus Status { get { return this; } }
        public bool EpgAvailable { get; private set; }
        public int EventsReceived { get; private set; }
        public int EventsEstimated { get; private set; }

        public void Start(object content, PcleEpgDecoderLib.EpgServices services)
        {
            EventsReceived = 0;
            var tuned = ((DeviceSource)TunerDevice.Global.Sources[1]).All.Select(i => i.GetChannel3() as ParamObject).Where(c => c != null).ToList();
            var events = GuideEvent.All.Where(e => tuned.Any(c => c.Long((int)_ChannelProperty.CHN_TUNER_TYPE) == e.Service.TunerType
                && c.Long((int)_ChannelProperty.TUNING_FREQ) == e.Service.Frequency)).ToList();
            EventsEstimated = events.Count;
            if (events.Count == 0 || string.IsNullOrEmpty(ConnectionString)) return;
            Write(events, DateTime.UtcNow);
            EventsReceived = events.Count;
            EpgAvailable = true;
        }

        public void Stop() { EpgAvailable = false; }

        // A service's events replace those it had; the times are UTC, from the minute the decoder runs.
        void Write(List<GuideEvent> events, DateTime now)
        {
            DateTime minute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
            using (var db = new SqliteConnection("Data Source=" + ConnectionString + ";Version=3"))
            {
                db.Open();
                using (SqliteTransaction t = db.BeginTransaction())
                {
                    Exec(db, "CREATE TABLE IF NOT EXISTS Channel (Id INTEGER PRIMARY KEY AUTOINCREMENT, OriginalNetworkId INTEGER, TransportStreamId INTEGER)");
                    Exec(db, "CREATE TABLE IF NOT EXISTS Service (Id INTEGER PRIMARY KEY AUTOINCREMENT, ChannelKey INTEGER, ServiceId INTEGER)");
                    Exec(db, "CREATE TABLE IF NOT EXISTS Event (EventId INTEGER, ServiceKey INTEGER, TableId INTEGER, StartTime DATETIME, StopTime DATETIME)");
                    Exec(db, "CREATE TABLE IF NOT EXISTS EventLanguage (EventKey INTEGER, ServiceKey INTEGER, Title TEXT, ShortDescription TEXT, ExtendedDescription TEXT)");
                    foreach (var service in events.GroupBy(e => e.Service))
                    {
                        object channelKey = Key(db, "Channel", "OriginalNetworkId", service.Key.Onid, "TransportStreamId", service.Key.TsId);
                        object serviceKey = Key(db, "Service", "ChannelKey", channelKey, "ServiceId", service.Key.ServiceId);
                        Exec(db, "DELETE FROM Event WHERE ServiceKey = @0", serviceKey);
                        Exec(db, "DELETE FROM EventLanguage WHERE ServiceKey = @0", serviceKey);
                        foreach (var e in service)
                        {
                            DateTime start = minute.AddMinutes(e.Start);
                            Exec(db, "INSERT INTO Event VALUES (@0, @1, @2, @3, @4)", e.Id, serviceKey, 0x50, Text(start), Text(start.AddMinutes(e.Duration)));
                            Exec(db, "INSERT INTO EventLanguage VALUES (@0, @1, @2, @3, '')", e.Id, serviceKey, e.Title, e.Description);
                        }
                    }
                    t.Commit();
                }
            }
        }

        static string Text(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

        static object Exec(SqliteConnection db, string sql, params object[] values)
        {
            using (var c = new SqliteCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++) c.Parameters.AddWithValue("@" + i, values[i]);
                return c.ExecuteScalar();
            }
        }

        // The Id of the row holding the two values, added when there is none.
        static object Key(SqliteConnection db, string table, string column1, object value1, string column2, object value2)
        {
            string where = string.Format(" FROM {0} WHERE {1} = @0 AND {2} = @1", table, column1, column2);
            return Exec(db, "SELECT Id" + where, value1, value2)
                ?? Exec(db, string.Format("INSERT INTO {0} ({1}, {2}) VALUES (@0, @1); SELECT last_insert_rowid()", table, column1, column2), value1, value2);
        }
    }

    // One event of TunerGuide.txt: service name;start (minutes from the minute the decoder runs);duration (minutes);title;description.
    // Its event id is its place among the file's events.
    class GuideEvent
    {
        public Service Service;
        public int Id, Start, Duration;
        public string Title, Description;
        static List<GuideEvent> s_All;
        public static List<GuideEvent> All
        {
            get
            {
                if (s_All != null) return s_All;
                return s_All = Service.Rows("TunerGuide.txt").Select((f, i) => new GuideEvent
                {
                    Service = Service.All.First(s => s.Name == f[0]), Id = i + 1, Start = int.Parse(f[1]), Duration = int.Parse(f[2]), Title = f[3], Description = f.Length > 4 ? f[4] : "",
                }).ToList();
            }
        }
    }
}
