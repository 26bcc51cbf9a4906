using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GaldaVio.Communication;
using GaldaVio.Communication.UsbDevice;
using Xunit;
using Comm = GaldaVio.Communication.Communication;

namespace GaldaVio.Tests
{
    /// <summary>
    /// The station commands of the communication library against the station stand-in
    /// (stubs/StationSimulator) on a pseudo-terminal: system data read and write, clock, backup
    /// memory, card read-out, and a station that does not answer.
    /// Under Mono the port opens only with MONO_CONFIG pointing at the stand-in's mono-pty.config
    /// (see stubs/StationSimulator/README.md).
    /// </summary>
    public class StationTests
    {
        /// <summary>
        /// Opens a direct serial connection at 38400 baud to the given pseudo-terminal. The caller
        /// owns the returned connection and must Close it.
        /// </summary>
        private static Comm Connect(string portName)
        {
            var comm = new Comm
            {
                DeviceConnection = new DeviceInfo(DeviceType.Serial, portName),
                TargetDevice = TargetDevice.Direct,
                BaudRate = 38400,
            };
            comm.Open();
            return comm;
        }

        private static void ReadSystemData(Comm comm)
        {
            // The handler is taken off again before the event is disposed, so a later read never
            // sets a disposed event.
            using (var read = new ManualResetEventSlim())
            {
                StationConfigurationEventHandler handler = (s, e) => read.Set();
                comm.StationConfigRead += handler;
                comm.GetSystemData();
                // Ten seconds covers the whole request and reply over the pseudo-terminal.
                Assert.True(read.Wait(10000), "no StationConfigRead");
                comm.StationConfigRead -= handler;
            }
        }

        [Fact]
        public void GetSystemDataReadsTheStationSettings()
        {
            using (var station = new StationSimulator.Station())
            {
                station.Apply("serial", "512345");
                station.Apply("product", "BSM8");
                station.Apply("firmware", "656");
                station.Apply("mode", "Control");
                station.Apply("code", "47");
                station.Apply("autosend", "true");
                station.Apply("battery-date", "2021-03-04");
                station.Start();
                var comm = Connect(station.PortName);
                try
                {
                    ReadSystemData(comm);

                    var device = comm.Device;
                    Assert.Equal("512345", device.SerialNumber);
                    Assert.Equal(ProductType.Bsm8, device.Product.ProductType);
                    Assert.Equal(ProductFamily.Bsx8, device.Product.ProductFamily);
                    Assert.Equal(656, device.FirmwareVersionValue);
                    Assert.Equal(OperatingMode.Control, device.OperatingMode);
                    Assert.Equal(47, device.CodeNumber);
                    Assert.True(device.AutoSendMode);
                    Assert.False(device.LegacyProtocolMode);
                    Assert.Equal(new DateTime(2021, 3, 4), device.BatteryDate);
                    Assert.Equal(256, device.BackupMemoryPointer);
                    Assert.Equal(TimeSpan.FromMinutes(120), device.OperatingTime);
                    Assert.Equal(128, device.CurrentSystemData.Length);
                }
                finally
                {
                    comm.Close();
                }
            }
        }

        [Fact]
        public void SetSystemDataIsSeenByTheNextRead()
        {
            using (var station = new StationSimulator.Station())
            {
                station.Apply("mode", "Control");
                station.Apply("code", "31");
                station.Start();
                var comm = Connect(station.PortName);
                try
                {
                    // The read comes first, so comm.Device holds the station's settings that the
                    // new configuration is built on.
                    ReadSystemData(comm);
                    var configuration = new GaldavioDevice(comm.Device)
                    {
                        OperatingMode = OperatingMode.Finish,
                        CodeNumber = 12,
                        AutoSendMode = true,
                        OperatingTime = TimeSpan.FromHours(6),
                    };

                    using (var written = new ManualResetEventSlim())
                    {
                        comm.StationConfigWritten += (s, e) => written.Set();
                        comm.SetSystemData(configuration, false, false, true);
                        Assert.True(written.Wait(10000), "no StationConfigWritten");
                    }

                    // the station itself holds the new settings
                    Assert.Equal(12, station.CodeNumber);
                    Assert.Equal(4, station.Mode);
                    Assert.True(station.AutoSend);

                    ReadSystemData(comm);
                    Assert.Equal(OperatingMode.Finish, comm.Device.OperatingMode);
                    Assert.Equal(12, comm.Device.CodeNumber);
                    Assert.True(comm.Device.AutoSendMode);
                    Assert.Equal(TimeSpan.FromHours(6), comm.Device.OperatingTime);
                    // Only the date is compared, so the time taken by the write does not matter.
                    Assert.Equal(DateTime.Today, comm.Device.LastConfigModification.Date);
                }
                finally
                {
                    comm.Close();
                }
            }
        }

        [Fact]
        public void GetTimeAndSetTimeUseTheStationClock()
        {
            using (var station = new StationSimulator.Station())
            {
                station.Apply("clock-offset", "3600");
                station.Start();
                var comm = Connect(station.PortName);
                try
                {
                    DeviceTime? got = null, set = null;
                    using (var received = new ManualResetEventSlim())
                    using (var done = new ManualResetEventSlim())
                    {
                        comm.DeviceTimeReceived += (s, e) => { got = e.DeviceTime; received.Set(); };
                        comm.DeviceTimeSet += (s, e) => { set = e.DeviceTime; done.Set(); };

                        comm.GetTime();
                        Assert.True(received.Wait(10000), "no DeviceTimeReceived");
                        // The ±2 s around 3600 allow for the time the request and reply take on
                        // the line.
                        Assert.InRange(got.Value.StationToPcTimeDiff.TotalSeconds, 3598, 3602);
                        // The received station time is the PC time plus the hour, so it lands
                        // about 3600 s after now.
                        Assert.InRange((got.Value.StationGetTimeReceived - DateTime.Now).TotalSeconds, 3595, 3605);

                        comm.SetTime();
                        Assert.True(done.Wait(10000), "no DeviceTimeSet");
                    }

                    // After SetTime, the station clock and the PC agree to within a second on both
                    // sides.
                    Assert.InRange(set.Value.StationToPcTimeDiff.TotalSeconds, -1.0, 1.0);
                    Assert.InRange((station.Clock - DateTime.Now).TotalSeconds, -1.0, 1.0);
                }
                finally
                {
                    comm.Close();
                }
            }
        }

        [Fact]
        public void GetBackupMemoryReadsThePunchRecords()
        {
            using (var station = new StationSimulator.Station())
            {
                station.Apply("mode", "Control");
                station.Apply("code", "55");
                // Each backup line is a card number and a time of day. The code number 55 comes
                // from the station, not from the record.
                station.Apply("backup", "500123 10:00:05");
                station.Apply("backup", "2001234 10:01:30");
                station.Apply("backup", "8004321 14:30:00");
                station.Start();
                var comm = Connect(station.PortName);
                try
                {
                    GaldavioDataEventArgs result = null;
                    using (var done = new ManualResetEventSlim())
                    {
                        comm.BackupMemoryReadCompleted += (s, e) => { result = e; done.Set(); };
                        comm.GetBackupMemory();
                        Assert.True(done.Wait(10000), "no BackupMemoryReadCompleted");
                    }

                    Assert.True(result.HasPunchData);
                    Assert.Equal(new[] { "500123", "2001234", "8004321" }, result.PunchData.Select(p => p.Siid).ToArray());
                    Assert.All(result.PunchData, p => Assert.Equal(55u, p.CodeNumber));
                    Assert.All(result.PunchData, p => Assert.Equal(StampSource.Backup, p.Source));
                    // Records hold only a time of day, so the expected date is taken from the
                    // station clock.
                    Assert.Equal(station.Clock.Date.AddHours(10).AddSeconds(5), result.PunchData[0].PunchDateTime);
                    Assert.Equal(station.Clock.Date.AddHours(14).AddMinutes(30), result.PunchData[2].PunchDateTime);
                    // The test expects the second record at 256 + 8 = 264.
                    Assert.Equal(256u + 8, result.PunchData[1].MemoryPointer);
                }
                finally
                {
                    comm.Close();
                }
            }
        }

        [Fact]
        public void GetBackupMemoryOfAReadoutStationRebuildsTheCards()
        {
            using (var station = new StationSimulator.Station())
            {
                station.Apply("mode", "ReadSiCards");
                // A readout station keeps whole card records in backup. Here one card has start,
                // two controls and finish, and it must come back as one card, not as punches.
                station.Apply("backup-card", "500123 S,10:00:00;31,10:05:00;32,10:09:12;F,10:20:00");
                station.Start();
                var comm = Connect(station.PortName);
                try
                {
                    GaldavioDataEventArgs result = null;
                    using (var done = new ManualResetEventSlim())
                    {
                        comm.BackupMemoryReadCompleted += (s, e) => { result = e; done.Set(); };
                        comm.GetBackupMemory();
                        Assert.True(done.Wait(10000), "no BackupMemoryReadCompleted");
                    }

                    var card = Assert.Single(result.Cards);
                    Assert.Equal("500123", card.Siid);
                    Assert.Equal(CardType.Card6, card.CardType);
                    Assert.Equal(new uint[] { 31, 32 }, card.ControlPunchList.Select(p => p.CodeNumber).ToArray());
                    Assert.Equal(new TimeSpan(10, 9, 12), card.ControlPunchList[1].PunchDateTime.TimeOfDay);
                    Assert.Equal(new TimeSpan(10, 20, 0), card.FinishPunch.PunchDateTime.TimeOfDay);
                }
                finally
                {
                    comm.Close();
                }
            }
        }

        [Theory]
        [InlineData("500123", CardType.Card6)]
        [InlineData("12345", CardType.Card5)]
        [InlineData("1234567", CardType.Card9)]
        [InlineData("7654321", CardType.Card10)]
        public void CardReadOutIsParsedIntoCardPunchData(string number, CardType cardType)
        {
            using (var station = new StationSimulator.Station())
            {
                station.Apply("mode", "ReadSiCards");
                station.Start();
                var comm = Connect(station.PortName);
                try
                {
                    // The read mode is set before the card goes in, so the insertion is already
                    // read as a card.
                    comm.CardsReadMode = CardsReadMode.ReadCards;
                    GaldavioCard card = null;
                    using (var read = new ManualResetEventSlim())
                    using (var removed = new ManualResetEventSlim())
                    {
                        comm.SiCardReadCompleted += (s, e) => { card = e.Cards[0]; read.Set(); };
                        comm.SiCardOut += (s, e) => removed.Set();

                        station.InsertCard(number + " S,10:00:00;31,10:05:00;32,10:09:12;45,13:15:30;F,14:20:00");
                        Assert.True(read.Wait(10000), "no SiCardReadCompleted");
                        // the read card is acknowledged, and the station lets it go
                        Assert.True(removed.Wait(5000), "card not acknowledged");
                    }

                    Assert.Equal(number, card.Siid);
                    Assert.Equal(cardType, card.CardType);
                    // The pointer counts the three control punches only. Start and finish are not
                    // in it.
                    Assert.Equal(3, card.ControlPunchPointer);
                    Assert.Equal(new uint[] { 31, 32, 45 }, card.ControlPunchList.Select(p => p.CodeNumber).ToArray());
                    // card 5 keeps times of a half day only
                    Func<TimeSpan, TimeSpan> expected = t => cardType == CardType.Card5 ? TimeSpan.FromSeconds(t.TotalSeconds % 43200) : t;
                    Assert.Equal(new[] { new TimeSpan(10, 5, 0), new TimeSpan(10, 9, 12), new TimeSpan(13, 15, 30) }.Select(expected).ToArray(),
                        card.ControlPunchList.Select(p => p.PunchDateTime.TimeOfDay).ToArray());
                    Assert.All(card.ControlPunchList, p => Assert.Equal(OperatingMode.Control, p.OperatingMode));
                    Assert.Equal(expected(new TimeSpan(10, 0, 0)), card.StartPunch.PunchDateTime.TimeOfDay);
                    Assert.Equal(expected(new TimeSpan(14, 20, 0)), card.FinishPunch.PunchDateTime.TimeOfDay);
                    // No check punch is in the inserted card.
                    Assert.True(card.CheckPunch.IsMissingOrEmpty);
                }
                finally
                {
                    comm.Close();
                }
            }
        }

        [Fact]
        public void AStationThatDoesNotAnswerGivesTheCommunicationFailure()
        {
            using (var pty = new CommTestPty())
            {
                // Only a bare pseudo-terminal is opened. Nothing ever answers, so every try runs
                // into its timeout.
                var comm = Connect(pty.PortName);
                try
                {
                    var log = new List<string>();
                    InstructionEventArgs failure = null;
                    var configRead = false;
                    // LogOutput is raised off the test thread, so the list is locked both where it
                    // is written and where it is read.
                    comm.LogOutput += (s, e) => { lock (log) log.Add(e.Message); };
                    comm.StationConfigRead += (s, e) => configRead = true;
                    using (var failed = new ManualResetEventSlim())
                    {
                        comm.CommunicationFailed += (s, e) => { failure = e; failed.Set(); };
                        comm.GetSystemData();
                        // Fifteen seconds leaves room for all three tries and their timeouts.
                        Assert.True(failed.Wait(15000), "no CommunicationFailed");
                    }

                    // the master/slave command went out three times (its try count) and got no reply
                    var sent = pty.Read(500);
                    Assert.Equal(0xF0, failure.Instruction.CommandByte);
                    // Worked value: three STX bytes each followed by 0xF0 in what was sent.
                    Assert.Equal(3, Enumerable.Range(0, sent.Length - 1).Count(i => sent[i] == 0x02 && sent[i + 1] == 0xF0));
                    // The log line can come after CommunicationFailed, so it is polled for up to
                    // two seconds.
                    Assert.True(CommTestPty.WaitFor(() => { lock (log) return log.Any(m => m != null && m.StartsWith("Communication failed after 3 tries")); }, 2000));
                    Assert.False(configRead);
                    // A failed command leaves the connection in the online state. It is not
                    // closed.
                    Assert.Equal(GaldaVio.Communication.UsbDevice.DeviceState.D0Online, comm.DeviceState);
                }
                finally
                {
                    comm.Close();
                }
            }
        }
    }
}
