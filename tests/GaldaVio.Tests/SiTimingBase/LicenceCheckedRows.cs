// The rows whose save the licence check guards (CheckDateForSave: the event, download punches). No licence can be
// had, so the database tests write these rows straight into the stand-in's PostgreSQL database (Npgsql, values as
// parameters) with the values the model's Save writes, and load them back through the model.
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using Npgsql;
using Xunit;

namespace GaldaVioTests
{
    internal static class LicenceCheckedRows
    {
        public static void Insert(string databaseName, string table, params object[] columnsAndValues)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(
                "Host=127.0.0.1;Port=5432;Pooling=false;Username=galdavio;Password=galdavio;Database=" + databaseName))
            using (NpgsqlCommand command = connection.CreateCommand())
            {
                List<string> columns = new List<string>();
                for (int i = 0; i < columnsAndValues.Length; i += 2)
                {
                    if (columnsAndValues[i + 1] == null)
                        continue;
                    columns.Add((string)columnsAndValues[i]);
                    command.Parameters.AddWithValue("p" + i, columnsAndValues[i + 1]);
                }
                command.CommandText = "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" +
                    string.Join(", ", command.Parameters.Cast<NpgsqlParameter>().Select(parameter => "@" + parameter.ParameterName)) + ")";
                connection.Open();
                Assert.Equal(1, command.ExecuteNonQuery());
            }
        }

        /// <summary>
        /// An event of the combined event with the settings a new event is left with: one download per card, all card
        /// types, one course per entry.
        /// </summary>
        public static void InsertEvent(string databaseName, Guid combinedEventId, string name, DateTime date, MaxDuration maxDuration,
            bool isRelay = false, bool useAllocatedStartTimes = false)
        {
            Insert(databaseName, "Event", "ID", Guid.NewGuid(), "CombinedEventID", combinedEventId, "CombinedEventOrder", 1, "Name", name,
                "Date", date, "FinalForResults", 0, "ControlNamingModel", 0, "LazyPunching", 0, "AutoDownloadCourseMatch", 1,
                "AutoDownloadCardMatch", 1, "IsRelay", isRelay ? 1 : 0, "RelayResultsSortOrder", 0, "UseAllocatedStartTimes", useAllocatedStartTimes ? 1 : 0,
                "MaxDuration", (int)maxDuration, "ActivityOptions", 0, "SplitsPrintOptions", 0, "EnableForceValidResult", 0, "NumberDownloads", 1,
                "UseNonDownloadData", 0, "AllowCardReuse", 0, "ClosedOnline", 0, "IgnorePunchesNotFromThisEvent", 0, "ExternalSourceTimes", 0,
                "LiveEventSms", 0, "PunchWindow", 0, "MaximumCoursesPerEntry", 1, "CardTypesAllowed", AllCardTypes, "ResultsInclude", 0, "EarliestPunchTime", 0);
        }

        public static int AllCardTypes
        {
            get { return Enum.GetValues(typeof(CardType)).Cast<int>().Aggregate(0, (a, b) => a | b); }
        }

        /// <summary>The punches of a download saved without them, as its SaveAndPunches writes them.</summary>
        public static void InsertPunches(string databaseName, Download download)
        {
            foreach (DownloadPunch punch in download.AllPunchesAsPunch)
                Insert(databaseName, "DownloadPunch", "ID", punch.ID, "DownloadID", download.ID, "CardNumber", punch.CardNumber, "ControlCode", punch.ControlCode,
                    "Date", punch.PunchDateTime.Date.Value.ToDateTime(), "Time", (int)punch.PunchDateTime.TimeOfDay.TotalMilliseconds,
                    "CalculatedTime", (int)PunchDataHelper.ResolvedPunchTimeSpan(punch, download.Event).Value.TotalMilliseconds,
                    "StationMode", (int?)punch.PunchStationMode, "Status", (int)punch.PunchStatus, "Reserve", 0, "SiacLowBattery", 0);
        }
    }
}
