using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ReaderUI's database output (003 DbClient with the SQL of DbQueries.resx): a card read out at
    /// the station stand-in goes into a fresh database made from the shipped table script, as one
    /// lccards row with its stamps linked to it, on MariaDB (MySQL output; role galdavio/galdavio on
    /// 127.0.0.1 with rights on the schemas lcgaldavio%), on SQLite (stubs/SQLite over Mono.Data.Sqlite)
    /// and on the SQL Server stand-in (stubs/SqlServer over PostgreSQL, role galdavio/galdavio).
    /// </summary>
    public class DatabaseOutputTests
    {
        /// <summary>
        /// Expected back in every lccards row's id_event.
        /// </summary>
        private const ulong EventId = 42;

        private static ReaderDeviceInfo Output(DatabaseType type, string host, string schema)
        {
            // The port is set for every type. For SQLite, Hostname carries the database file path.
            return new ReaderDeviceInfo(ReaderDeviceType.Database, type.ToString())
            {
                DatabaseType = type, Hostname = host, Port = 3306, UserName = "galdavio", Password = "galdavio", SchemaName = schema
            };
        }

        /// <summary>The stamps in the order they were written: control code, operating mode, linked card id.</summary>
        private static void AssertCardAndStamps(List<object[]> cards, List<object[]> stamps)
        {
            Assert.Single(cards);
            Assert.Equal(EventId, Convert.ToUInt64(cards[0][1]));
            Assert.Equal("2001234", Convert.ToString(cards[0][2]));
            Assert.Equal("card_complete=1|", Convert.ToString(cards[0][3]));
            Assert.Equal(4, stamps.Count);
            // Start and finish stamps carry control code 0 and differ only in operating mode.
            Assert.Equal(new[] { 0, 31, 32, 0 }, stamps.ConvertAll(row => Convert.ToInt32(row[0])));
            Assert.Equal(new[] { (int)OperatingMode.Start, (int)OperatingMode.Control, (int)OperatingMode.Control, (int)OperatingMode.Finish },
                stamps.ConvertAll(row => Convert.ToInt32(row[1])));
            // Every stamp must point at the one card's id_card.
            Assert.All(stamps, row => Assert.Equal(Convert.ToInt64(cards[0][0]), Convert.ToInt64(row[2])));
            // Only the time of day is compared, so the stored date part does not matter.
            Assert.Equal(new DateTime(1, 1, 1, 10, 9, 12).TimeOfDay, Convert.ToDateTime(stamps[2][3]).TimeOfDay);
        }

        /// <summary>
        /// The column order matches the indexes read in AssertCardAndStamps.
        /// </summary>
        private const string CardsQuery = "SELECT id_card, id_event, card_number, card_params FROM lccards";
        /// <summary>
        /// Ordered by id_stamp to get the stamps in the order they were written.
        /// </summary>
        private const string StampsQuery = "SELECT stamp_control_code, stamp_control_mode, id_card, stamp_punch_datetime FROM stamps ORDER BY id_stamp";

        private static List<object[]> Rows(DbConnection connection, string sql)
        {
            var rows = new List<object[]>();
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        private static void Execute(DbConnection connection, string sql)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void ACardReadOutIsWrittenToMariaDb()
        {
            // An 8-character random suffix keeps the name under lcgaldavio% and unique per run.
            string schema = "lcgaldavio_t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            const string server = "Server=127.0.0.1;Port=3306;Uid=galdavio;Pwd=galdavio;";
            using (var connection = new MySqlConnection(server))
            {
                connection.Open();
                // The script's schema name is replaced so the tables go into this test's own
                // schema.
                Execute(connection, ReaderUiStationRun.SqlScript("mysql.sql").Replace("lcgaldavio_events", schema));
            }
            try
            {
                ReaderUiStationRun.ReadOneCard(Output(DatabaseType.MySql, "127.0.0.1", schema), EventId);

                using (var connection = new MySqlConnection(server + "Database=" + schema))
                {
                    connection.Open();
                    AssertCardAndStamps(Rows(connection, CardsQuery), Rows(connection, StampsQuery));
                }
            }
            finally
            {
                using (var connection = new MySqlConnection(server))
                {
                    connection.Open();
                    // Dropped in finally, so a failed run leaves no schema behind.
                    Execute(connection, "DROP DATABASE " + schema);
                }
            }
        }

        [Fact]
        public void ACardReadOutIsWrittenToSqlite()
        {
            string file = Path.Combine(Path.GetTempPath(), "readerui-" + Guid.NewGuid().ToString("N") + ".db");
            // The file exists, empty, before the script builds the tables in it.
            File.WriteAllBytes(file, new byte[0]);
            try
            {
                using (var connection = new SQLiteConnection("Data Source=" + file))
                {
                    connection.Open();
                    new SQLiteCommand(ReaderUiStationRun.SqlScript("sqlite.sql"), connection).ExecuteNonQuery();
                }

                ReaderUiStationRun.ReadOneCard(Output(DatabaseType.SqLite, file, "lcgaldavio_events"), EventId);

                using (var connection = new SQLiteConnection("Data Source=" + file))
                {
                    connection.Open();
                    AssertCardAndStamps(SqliteRows(connection, CardsQuery), SqliteRows(connection, StampsQuery));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static List<object[]> SqliteRows(SQLiteConnection connection, string sql)
        {
            var rows = new List<object[]>();
            // Read value by value by index. The reader is closed before the next query runs on the
            // same connection.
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

        /// <summary>A connection of the SQL Server stand-in compiled into the reader library.</summary>
        private static DbConnection SqlServerConnection(string database)
        {
            // Found by name in the reader library. true makes a missing type throw at once.
            Type type = typeof(Reader).Assembly.GetType("System.Data.SqlClient.SqlConnection", true);
            // With a null database there is no Initial Catalog, which is needed for CREATE and
            // DROP DATABASE.
            var connection = (DbConnection)Activator.CreateInstance(type, "Data Source=localhost;User ID=galdavio;Password=galdavio;" + (database == null ? string.Empty : "Initial Catalog=" + database));
            connection.Open();
            return connection;
        }

        [Fact]
        public void ACardReadOutIsWrittenToTheSqlServerStandIn()
        {
            string database = "lcgaldavio_t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (DbConnection connection = SqlServerConnection(null))
                Execute(connection, "CREATE DATABASE " + database);
            try
            {
                using (DbConnection connection = SqlServerConnection(database))
                    Execute(connection, ReaderUiStationRun.SqlScript("mssql.sql"));

                ReaderUiStationRun.ReadOneCard(Output(DatabaseType.MsSql, "localhost", database), EventId);

                using (DbConnection connection = SqlServerConnection(database))
                    AssertCardAndStamps(Rows(connection, CardsQuery), Rows(connection, StampsQuery));
            }
            finally
            {
                using (DbConnection connection = SqlServerConnection(null))
                    Execute(connection, "DROP DATABASE " + database);
            }
        }

        /// <summary>
        /// Connecting the SQL Server output checks the tables' columns against mssql_*_rows_result, with
        /// the SQL Server type names that INFORMATION_SCHEMA.COLUMNS answers; ReaderUI logs each issue the check raises.
        /// </summary>
        [Fact]
        public void TheSqlServerOutputsIntegrityCheckPassesOnADatabaseMadeFromTheScript()
        {
            string database = "lcgaldavio_t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (DbConnection connection = SqlServerConnection(null))
                Execute(connection, "CREATE DATABASE " + database);
            try
            {
                using (DbConnection connection = SqlServerConnection(database))
                    Execute(connection, ReaderUiStationRun.SqlScript("mssql.sql"));

                var issues = new List<string>();
                var reader = new Reader { OutputDevice = Output(DatabaseType.MsSql, "localhost", database) };
                // Every issue raised is kept, so the Empty check below names any mismatch.
                reader.DatabaseIntegrityFailure += (s, e) => issues.AddRange(e.Items.ConvertAll(item => item.ToString()));
                // Opening the output runs the column check that raises DatabaseIntegrityFailure.
                Assert.True(reader.OpenOutputDevice());
                Assert.True(reader.CloseOutputDevice());

                Assert.Empty(issues);
            }
            finally
            {
                using (DbConnection connection = SqlServerConnection(null))
                    Execute(connection, "DROP DATABASE " + database);
            }
        }
    }
}
