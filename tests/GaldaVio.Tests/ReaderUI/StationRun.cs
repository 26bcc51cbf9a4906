using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GaldaVio.Communication.UsbDevice;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ReaderUI's reader (003 Reader) on the station stand-in (stubs/StationSimulator, a read-out
    /// station on a pseudo-terminal): the reader opens the station as its input and the given output,
    /// a card goes into the station, and the run returns once the reader reported the read-out.
    /// Under Mono the port opens only with MONO_CONFIG pointing at the stand-in's mono-pty.config.
    /// </summary>
    internal static class ReaderUiStationRun
    {
        /// <summary>A Card8 with start, two controls and finish.</summary>
        internal const string Card = "2001234 S,10:00:00;31,10:05:00;32,10:09:12;F,10:20:00";

        /// <summary>The table scripts shipped beside the reader library (003 sql/).</summary>
        internal static string SqlScript(string name)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", name));
        }

        internal static Reader ReadOneCard(ReaderDeviceInfo output, ulong eventId, Action<Reader> beforeOpen = null)
        {
            using (var station = new StationSimulator.Station())
            {
                station.Apply("mode", "ReadSiCards");
                station.Start();

                var reader = new Reader { CurrentEventId = eventId };
                var errors = new List<string>();
                reader.ErrorOccured += (s, e) => errors.Add(e.Message + " " + e.ThrownException);
                reader.InputDevice = new ReaderDeviceInfo(new DeviceInfo(DeviceType.Serial, station.PortName), ReaderDeviceType.SiDevice);
                reader.OutputDevice = output;
                beforeOpen?.Invoke(reader);

                using (var configRead = new ManualResetEventSlim())
                using (var cardRead = new ManualResetEventSlim())
                {
                    reader.DeviceConfigurationRead += (s, e) => configRead.Set();
                    reader.SiCardReadCompleted += (s, e) => cardRead.Set();
                    try
                    {
                        Assert.True(reader.OpenInputDevice(), string.Join("\n", errors));
                        Assert.True(reader.OpenOutputDevice(), string.Join("\n", errors));
                        Assert.True(configRead.Wait(10000), "the station's settings were not read; " + string.Join("\n", errors));

                        station.InsertCard(Card);
                        Assert.True(cardRead.Wait(20000), "no card read-out; " + string.Join("\n", errors));
                    }
                    finally
                    {
                        reader.CloseDevices(true);
                    }
                }

                Assert.Empty(errors);
                return reader;
            }
        }
    }
}
