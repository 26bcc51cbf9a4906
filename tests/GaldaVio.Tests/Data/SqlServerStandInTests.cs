using System;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using Xunit;

namespace GaldaVioTests
{
    /// <summary>
    /// SiTiming's data layer (009 Database, DataTable, DataTransaction, ReplicationQueue) on the SQL Server
    /// stand-in (stubs/SqlServer), which hands it on to the PostgreSQL server on this machine
    /// (role galdavio / galdavio with CREATEDB, as .ci/start-servers makes it). ReplicationQueue's table
    /// information is static, so tests that set it share the collection "Database" and run one after another.
    /// </summary>
    [Collection("Database")]
    public class SqlServerStandInTests : IDisposable
    {
        /// <summary>
        /// A random 8-character suffix gives each test instance its own database, which Dispose
        /// drops.
        /// </summary>
        private readonly ConnectionString connectionString = new ConnectionString(
            "server=127.0.0.1,5432;database=GaldaVioTest_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ";uid=galdavio;pwd=galdavio");

        private readonly MeetDatabase database = new MeetDatabase();

        public SqlServerStandInTests()
        {
            // the queue's rows belong to the meet they were written for
            ReplicationQueue.DataInformation = new ReplicationQueue.ReplicationQueueDataInformation(true, new Meet(database));
        }

        public void Dispose()
        {
            // The database may still be open when an assertion failed, and it must be closed
            // before it can be dropped.
            if (database.IsOpen)
                database.Close();
            Database.DropDatabase(connectionString);
        }

        [Fact]
        public void ANewEventDatabaseIsCreatedFilledReadUpdatedAndRolledBack()
        {
            // The start view's path: the database is missing (4060), so it is created and built.
            Database.OpenDatabaseReturnValue missing = database.Open(connectionString);
            Assert.False(missing.HasOpened);
            Assert.True(missing.WasDbNotExistException);
            // Null means the database was created without an error.
            Assert.Null(Database.CreateDatabase(connectionString));
            Assert.True(database.Open(connectionString).HasOpened);
            Assert.True(database.DatabaseNeedsUpdating());
            Exception failure = null;
            // Errors reach the third argument, so a null failure means the transaction committed.
            database.RunTransaction(database.MakeDatabaseUpToDate, null, e => failure = e);
            Assert.Null(failure);
            Assert.False(database.DatabaseNeedsUpdating());

            // Reopened, the tables are found (sys.objects, matched without regard to case).
            database.Close();
            Assert.True(database.Open(connectionString).HasOpened);
            Assert.False(database.DatabaseNeedsUpdating());
            Assert.StartsWith("Version: ", database.DatabaseInformation.VersionText);

            Meet meet = new Meet(database);
            meet.Name.Value = "Spring Relays";
            Sample sample = new Sample(meet);
            // The milliseconds check that the round trip keeps sub-second precision.
            DateTime at = new DateTime(2025, 4, 5, 10, 11, 12, 345);
            Guid token = Guid.NewGuid();
            sample.Name.Value = "Alpha Runner";
            sample.Flag.Value = true;
            sample.At.Value = at;
            sample.Token.Value = token;
            sample.Ratio.Value = 1.25;
            sample.Blob.Value = new byte[] { 0, 1, 254, 255 };
            sample.Laps.Value = 7;
            // The value is above the int range, so the long field is actually needed.
            sample.Total.Value = 12345678901L;
            // Meet and sample go in one transaction, and the meet comes first because MeetId
            // refers to it.
            database.RunTransaction(t => { meet.Save(t); sample.Save(t); }, null, e => failure = e);
            Assert.Null(failure);

            // Read back through the fields' own casts: Guid, string, bool, DateTime, double, byte[], int, long.
            Sample read = Sample.GetById(meet, sample.ID);
            Assert.Equal("Alpha Runner", read.Name.Value);
            Assert.True(read.Flag.Value);
            Assert.Equal(at, read.At.Value);
            Assert.Equal(token, read.Token.Value);
            Assert.Equal(1.25, read.Ratio.Value);
            Assert.Equal(new byte[] { 0, 1, 254, 255 }, read.Blob.Value);
            Assert.Equal(7, read.Laps.Value);
            Assert.Equal(12345678901L, read.Total.Value);
            Assert.Equal(meet.ID, read.MeetId.Value);
            // An unknown id gives null, not an exception.
            Assert.Null(Sample.GetById(meet, Guid.NewGuid()));

            // The same through DataRow, which reads through the database's provider-neutral DataClient.
            DataRow[] rows = DataRow.GetDataSet(database, "SELECT Name, Flag, At, Laps, Blob FROM Sample WHERE Token = @token", new DataParameter("token", token));
            Assert.Single(rows);
            // "NAME" in upper case checks that column lookup ignores case.
            Assert.Equal("Alpha Runner", rows[0].GetString("NAME"));
            Assert.True(rows[0].GetBoolean("Flag"));
            Assert.Equal(at, rows[0].GetDateTime("At"));
            Assert.Equal(7, rows[0].GetInteger("Laps"));
            Assert.Equal(4, rows[0].GetByteArray("Blob").Length);

            // Text compares as SQL Server's default collation does: without regard to case, LIKE with [..].
            Assert.Single(Sample.FindByName(meet, "ALPHA runner", "="));
            Assert.Single(Sample.FindByName(meet, "%RUN%", "LIKE"));
            // "[a-c]%" matches "Alpha Runner" only because comparison ignores case. "[^a]%"
            // excludes it for the same reason.
            Assert.Single(Sample.FindByName(meet, "[a-c]%", "LIKE"));
            Assert.Empty(Sample.FindByName(meet, "[^a]%", "LIKE"));
            Assert.Equal(1, Sample.CountFlagged(meet, true));

            // The commit queued the changes for replication: an int identity, a bit, a Guid and the XML.
            ReplicationQueue queued = ReplicationQueue.GetNextRecordToPushUp(meet);
            Assert.NotNull(queued);
            // Both inserts of the single commit travel in one message, the first in the queue.
            Assert.Equal(1, queued.MessageToSend.QueueOrder);
            Assert.Equal(new[] { "Insert Meet", "Insert Sample" }, queued.MessageToSend.ReplicationCollection.ReplicationRecord.SelectMany(ReplicationHelper.ReplicationRecordToStrings).ToArray());
            Assert.Equal(1, ReplicationQueue.GetStatistic(meet, ReplicationQueue.Statistic.Unsent));
            database.RunTransaction(t => queued.MarkAsSent(t, 41), null, e => failure = e);
            Assert.Null(failure);
            Assert.Null(ReplicationQueue.GetNextRecordToPushUp(meet));
            Assert.Equal(1, ReplicationQueue.GetStatistic(meet, ReplicationQueue.Statistic.Sent));
            database.RunTransaction(t => ReplicationQueue.ResetQueue(meet, t), null, e => failure = e);
            Assert.Null(failure);
            // The reset puts the sent message back to unsent.
            Assert.Equal(1, ReplicationQueue.GetStatistic(meet, ReplicationQueue.Statistic.Unsent));

            // Update: only the changed fields are written, and exactly one row must be found.
            read.Name.Value = "Alpha Walker";
            read.Flag.Value = false;
            read.Ratio.Value = 2.5;
            database.RunTransaction(t => read.Save(t), null, e => failure = e);
            Assert.Null(failure);
            Sample updated = Sample.GetById(meet, sample.ID);
            Assert.Equal("Alpha Walker", updated.Name.Value);
            Assert.False(updated.Flag.Value);
            Assert.Equal(2.5, updated.Ratio.Value);
            Assert.Equal(0, Sample.CountFlagged(meet, true));
            // Two unsent: the reset message and the update's message.
            Assert.Equal(2, ReplicationQueue.GetStatistic(meet, ReplicationQueue.Statistic.Unsent));

            // A failed transaction is rolled back whole: the change made before the failure is not kept.
            Exception failed = null;
            database.RunTransaction(t =>
            {
                updated.Name.Value = "Changed Then Lost";
                updated.Save(t);
                // The new row reuses sample.ID, so its insert fails on the existing row after the
                // update has run.
                Sample duplicate = new Sample(meet, sample.ID);
                duplicate.Name.Value = "Duplicate";
                duplicate.Flag.Value = true;
                duplicate.At.Value = at;
                duplicate.Token.Value = token;
                duplicate.Ratio.Value = 0;
                duplicate.Laps.Value = 1;
                duplicate.Total.Value = 1;
                duplicate.Save(t);
            }, null, e => failed = e);
            Assert.IsAssignableFrom<System.Data.Common.DbException>(failed);
            Assert.Equal("Alpha Walker", Sample.GetById(meet, sample.ID).Name.Value);
            // Still exactly one row: the failed insert left nothing behind either.
            Assert.Equal(1, Sample.FindByName(meet, "%", "LIKE").Length);

            // Delete.
            database.RunTransaction(t => updated.Delete(t), null, e => failure = e);
            Assert.Null(failure);
            Assert.Null(Sample.GetById(meet, sample.ID));
            Assert.Empty(Sample.FindByName(meet, "%", "LIKE"));

            database.Close();
            Assert.Null(Database.DropDatabase(connectionString));
            // After the drop, opening reports the database as missing again.
            Assert.True(database.Open(connectionString).WasDbNotExistException);
        }

        private class MeetDatabase : Database
        {
            /// <summary>
            /// One id for all instances of this test class.
            /// </summary>
            private static readonly Guid databaseId = Guid.NewGuid();

            public override DataTable.DataCollection[] Collections => new[]
            {
                new DataTable.DataCollection(() => new Meet(this), () => new DataTable[0], id => null),
                new DataTable.DataCollection(() => new ReplicationQueue(new Meet(this)), () => new DataTable[0], id => null),
            };

            public override int Version => 0;

            public override Guid DatabaseId => databaseId;
        }

        private class Meet : DataTable
        {
            public readonly DataFieldString Name;

            public Meet(Database database) : base(database, "Meet", true)
            {
                Name = new DataFieldString(this, "Name", 50);
            }

            public override DataCollection[] Collections => new[]
            {
                new DataCollection(() => new Sample(this), () => new DataTable[0], id => Sample.GetById(this, id)),
            };

            /// <summary>
            /// Meet is the top of the tree and has no parent.
            /// </summary>
            protected override DataTable ParentObject => null;

            public override string RecordRepresentation => Name.Value;

            /// <summary>
            /// Saves of a meet are written to the replication queue, which the queue statistics
            /// above rely on.
            /// </summary>
            protected override bool? ShouldReplicate => true;
        }

        private class Sample : DataTable
        {
            private readonly Meet meet;
            public readonly DataFieldGuid MeetId;
            public readonly DataFieldString Name;
            public readonly DataFieldBoolean Flag;
            public readonly DataFieldDateTime At;
            public readonly DataFieldGuid Token;
            public readonly DataFieldDouble Ratio;
            public readonly DataFieldImageNullable Blob;
            public readonly DataFieldInt Laps;
            public readonly DataFieldLong Total;

            public Sample(Meet meet) : base(meet.Database, "Sample", true)
            {
                this.meet = meet;
                MeetId = new DataFieldGuid(this, "MeetId", meet);
                // Every sample is tied to the meet it was built for, including the prototypes used
                // for queries.
                MeetId.Value = meet.ID;
                Name = new DataFieldString(this, "Name", 50);
                Flag = new DataFieldBoolean(this, "Flag");
                At = new DataFieldDateTime(this, "At");
                Token = new DataFieldGuid(this, "Token");
                Ratio = new DataFieldDouble(this, "Ratio");
                Blob = new DataFieldImageNullable(this, "Blob");
                Laps = new DataFieldInt(this, "Laps");
                Total = new DataFieldLong(this, "Total");
                new DataIndex(this, 1, true, MeetId, Name);
            }

            /// <summary>
            /// Used to build a second row with an id that already exists.
            /// </summary>
            public Sample(Meet meet, Guid id) : this(meet)
            {
                IDField.Value = id;
            }

            public static Sample GetById(Meet meet, Guid id) => GetRowById(meet.Database, id, () => new Sample(meet));

            /// <summary>
            /// The comparison is the SQL operator text, e.g. "=" or "LIKE". Results are ordered by
            /// name.
            /// </summary>
            public static Sample[] FindByName(Meet meet, string name, string comparison)
            {
                SqlBuilder sql = new SqlBuilder();
                Sample prototype = new Sample(meet);
                sql.AddSimpleSelect(prototype);
                sql.Append(" WHERE ");
                sql.AddWhere(prototype.Name, name, comparison);
                sql.Append(" ORDER BY " + prototype.Name.SqlName);
                return GetDataSet(meet.Database, sql, () => new Sample(meet));
            }

            public static int CountFlagged(Meet meet, bool flag)
            {
                SqlBuilder sql = new SqlBuilder();
                Sample prototype = new Sample(meet);
                sql.AddCount(prototype);
                sql.Append(" WHERE ");
                sql.AddWhereEquals(prototype.Flag, flag);
                return CountQuery(meet.Database, sql);
            }

            /// <summary>
            /// Samples have no child tables.
            /// </summary>
            public override DataCollection[] Collections => null;

            protected override DataTable ParentObject => meet;

            public override string RecordRepresentation => Name.Value;
        }
    }
}
