using System;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using Xunit;

namespace GaldaVio.Tests.SiTimingBase
{
    /// <summary>
    /// SiTimingDatabase sets ReplicationQueue's static table information, so these tests share the
    /// collection "Database" with the other database tests and run one after another.
    /// </summary>
    [Collection("Database")]
    public class DatabaseLicenceTests : IDisposable
    {
        private readonly ConnectionString connectionString = new ConnectionString(
            "server=127.0.0.1,5432;database=SiTimingTest_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ";uid=galdavio;pwd=galdavio");

        private readonly SiTimingDatabase database = new SiTimingDatabase(false);

        public void Dispose()
        {
            if (database.IsOpen)
                database.Close();
            Database.DropDatabase(connectionString);
        }

        private void CreateAndOpen()
        {
            // The start view's path: missing (4060), created, opened and brought up to date.
            Database.OpenDatabaseReturnValue missing = database.Open(connectionString);
            Assert.False(missing.HasOpened);
            Assert.True(missing.WasDbNotExistException);
            Assert.Null(Database.CreateDatabase(connectionString));
            Assert.True(database.Open(connectionString).HasOpened);
            Assert.True(database.DatabaseNeedsUpdating());
            Exception failure = null;
            database.RunTransaction(database.MakeDatabaseUpToDate, null, e => failure = e);
            Assert.Null(failure);
            Assert.False(database.DatabaseNeedsUpdating());
        }

        [Fact]
        public void ANewSiTimingDatabaseIsBuiltAndReopensWithNoLicence()
        {
            CreateAndOpen();

            // Reopened, the tables are found and the (absent) active licence is read from the Licence table.
            database.Close();
            Assert.True(database.Open(connectionString).HasOpened);
            Assert.False(database.DatabaseNeedsUpdating());
            Assert.Null(database.ActiveLicence);
            Assert.Null(database.LicenseeText);
            Assert.Empty(CombinedEvent.GetAll(database));
        }

        [Fact]
        public void WithNoLicenceEverySaveThatChecksTheDateIsRefused()
        {
            CreateAndOpen();

            ApplicationException refused = Assert.Throws<ApplicationException>(() => database.CheckDateForSave(Date.Today, "Event"));
            Assert.Equal("Cannot save Event as no licence.", refused.Message);
        }
    }
}
