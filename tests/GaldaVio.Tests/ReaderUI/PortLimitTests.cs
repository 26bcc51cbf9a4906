using System;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// A harmless mistake the database output checks: a server port above 32768 is refused before
    /// any connection is tried, and the output stays closed (ReaderUI then logs that the output
    /// device could not be opened).
    /// </summary>
    public class PortLimitTests
    {
        [Fact]
        public void ADatabasePortAboveTheLimitIsRefusedAndTheOutputStaysClosed()
        {
            var reader = new Reader
            {
                OutputDevice = new ReaderDeviceInfo(ReaderDeviceType.Database, "MySql")
                {
                    DatabaseType = DatabaseType.MySql, Hostname = "127.0.0.1", Port = 40000, UserName = "galdavio", Password = "galdavio", SchemaName = "lcgaldavio_events"
                }
            };

            var refused = Assert.Throws<ArgumentOutOfRangeException>(() => reader.OpenOutputDevice());

            Assert.Contains("[1, 32768]", refused.Message);
            Assert.False(reader.OutputDeviceIsOpen);
            Assert.Equal(DeviceState.Closed, reader.OutputDeviceState);
        }
    }
}
