using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ReaderUI's Microsoft Access output (003 DbClient with the access_ SQL of DbQueries.resx) on the
    /// Access stand-in compiled into the reader library (stubs/OleDb, an SQLite file): the tables are
    /// made from the shipped Access script through the stand-in, a card read out at the station
    /// stand-in goes in as one lccards row, and its stamps are linked to it; the table check finds the
    /// script's tables.
    /// </summary>
    public class AccessOutputTests
    {
        private const ulong EventId = 42;

        /// <summary>Runs each statement of sql/access.sql through the stand-in's OleDbConnection and OleDbCommand.</summary>
        private static void CreateTables(string file)
        {
            var assembly = typeof(Reader).Assembly;
            object connection = Activator.CreateInstance(assembly.GetType("System.Data.OleDb.OleDbConnection", true), "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + file);
            connection.GetType().GetMethod("Open").Invoke(connection, null);
            foreach (string statement in ReaderUiStationRun.SqlScript("access.sql").Split(';'))
            {
                if (statement.Contains("CREATE"))
                {
                    object command = Activator.CreateInstance(assembly.GetType("System.Data.OleDb.OleDbCommand", true), statement, connection);
                    command.GetType().GetMethod("ExecuteNonQuery").Invoke(command, null);
                }
            }
            connection.GetType().GetMethod("Close").Invoke(connection, null);
        }

        private static List<object[]> Rows(SQLiteConnection connection, string sql)
        {
            var rows = new List<object[]>();
            SQLiteDataReader reader = new SQLiteCommand(sql, connection).ExecuteReader();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                    row[i] = reader[i];
                rows.Add(row);
            }
            reader.Close();
            return rows;
        }

        [Fact]
        public void ACardReadOutIsWrittenToTheAccessFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "readerui-" + Guid.NewGuid().ToString("N") + ".accdb");
            File.WriteAllBytes(file, new byte[0]);
            try
            {
                CreateTables(file);

                var integrityIssues = new List<string>();
                ReaderUiStationRun.ReadOneCard(new ReaderDeviceInfo(ReaderDeviceType.Database, DatabaseType.MsAccess.ToString())
                {
                    DatabaseType = DatabaseType.MsAccess, Hostname = file, Port = 3306, UserName = "galdavio", Password = "galdavio", SchemaName = "lcgaldavio_events"
                }, EventId, reader => reader.DatabaseIntegrityFailure += (s, e) => integrityIssues.AddRange(e.Items.ConvertAll(i => i.FailureType + " " + i.ItemName)));

                // The connection's table check finds the script's tables.
                Assert.Empty(integrityIssues);

                using (var connection = new SQLiteConnection("Data Source=" + file))
                {
                    connection.Open();
                    var cards = Rows(connection, "SELECT id_card, id_event, card_number, card_params FROM lccards");
                    var stamps = Rows(connection, "SELECT stamp_control_code, stamp_control_mode, id_card, stamp_punch_datetime FROM stamps ORDER BY id_stamp");

                    Assert.Single(cards);
                    Assert.Equal(EventId, Convert.ToUInt64(cards[0][1]));
                    Assert.Equal("2001234", Convert.ToString(cards[0][2]));
                    Assert.Equal("card_complete=1|", Convert.ToString(cards[0][3]));
                    Assert.Equal(new[] { 0, 31, 32, 0 }, stamps.ConvertAll(row => Convert.ToInt32(row[0])));
                    Assert.Equal(new[] { (int)OperatingMode.Start, (int)OperatingMode.Control, (int)OperatingMode.Control, (int)OperatingMode.Finish },
                        stamps.ConvertAll(row => Convert.ToInt32(row[1])));
                    Assert.All(stamps, row => Assert.Equal(Convert.ToInt64(cards[0][0]), Convert.ToInt64(row[2])));
                    Assert.Equal(new TimeSpan(10, 9, 12), Convert.ToDateTime(stamps[2][3]).TimeOfDay);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
