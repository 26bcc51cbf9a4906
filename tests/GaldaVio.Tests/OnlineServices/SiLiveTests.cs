using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GaldaVioTests.OnlineServices;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ReaderUI's SI Live input and output (003 Reader on SoapDownloader and SoapUploader) against the
    /// online services stand-in (stubs/WebServices, its SI Live stamps service at /stamps/soap, as
    /// Settings.SiLiveSoapUrl names it): the stamps of an event go into the chosen text file output and
    /// a wrong API key is refused; a card read from the station stand-in with the SI Live upload output
    /// is downloaded again.
    /// </summary>
    public class SiLiveTests : IDisposable
    {
        private const string ApiKey = "3f2504e0-4f89-41d3-9a0c-0305e82c3301";
        private readonly StandIn _server = new StandIn();

        public SiLiveTests()
        {
            _server.Write(ApiKey + "\n", "silive", "apikey.txt");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private string Url => _server.Url + "stamps/soap";

        [Fact]
        public void TheStampsOfAnEventGoIntoTheOutputAndAWrongKeyIsRefused()
        {
            const string header = "id_stamp;id_event;stamp_card_id;stamp_control_code;stamp_control_mode;stamp_station_serial;stamp_pointer;stamp_type;stamp_readout_datetime;stamp_punch_timesi;stamp_punch_datetime;stamp_punch_ms;stamp_punch_wday;last_modification\n";
            _server.State.Write(header +
                "1;4711;8123456;31;2;512031;12;1;2026-12-13 10:05:02;9292800;2026-12-13 10:05:00;0;0;2026-12-13 10:05:03\n" +
                "2;4711;8123457;31;2;512031;13;1;2026-12-13 10:06:31;9308160;2026-12-13 10:06:30;0;0;2026-12-13 10:06:32\n",
                "silive", "events", "4711.csv");
            _server.State.Write(header +
                "1;4712;8123458;31;2;512031;14;1;2026-12-13 10:07:31;9323520;2026-12-13 10:07:30;0;0;2026-12-13 10:07:32\n",
                "silive", "events", "4712.csv");

            var rows = Download(ApiKey, 4711, 2, out var errors, out var errorCodes);

            Assert.Equal(new[] { "8123456", "8123457" }, rows.Select(r => r[2]));
            Assert.All(rows, r => Assert.Equal("31", r[3]));
            Assert.Equal(new[] { "10:05:00", "10:06:30" }, rows.Select(r => r[5]));
            Assert.Empty(errors);

            // Another key for the same event: the service answers "no rights" and nothing is output.
            rows = Download("00000000-0000-0000-0000-000000000000", 4711, 0, out errors, out errorCodes);

            Assert.Empty(rows);
            Assert.Contains(10, errorCodes);
            Assert.Contains(errors, e => e.Contains("ErrorNotEnoughRights"));
        }

        [Fact]
        public void ACardUploadedFromTheStationIsDownloadedAgain()
        {
            string stamps = Path.Combine(_server.State.Folder, "silive", "events", "4713.csv");
            var upload = new ReaderDeviceInfo(ReaderDeviceType.SiLiveSoapService, "SiLiveSoapService") { SiLiveSoapUrl = Url, SiLiveSoapApiKey = ApiKey, SiLiveSoapEventId = 4713 };

            // The uploader sends its queue about a second after the read-out: the reader is closed
            // only once the service holds the card's four punches.
            ReaderUiStationRun.ReadOneCard(upload, 4713, reader => reader.SiCardReadCompleted += (s, e) =>
                Wait(() => File.Exists(stamps) && File.ReadAllLines(stamps).Length == 5, 15000));

            var rows = Download(ApiKey, 4713, 4, out var errors, out _);

            Assert.Empty(errors);
            Assert.All(rows, r => Assert.Equal("2001234", r[2]));
            Assert.Equal(new[] { "", "31", "32", "" }, rows.Select(r => r[3]));
            Assert.Equal(new[] { "10:00:00", "10:05:00", "10:09:12", "10:20:00" }, rows.Select(r => r[5]));
            Assert.Equal(new[] { "Start", "Control", "Control", "Finish" }, rows.Select(r => r[6]));
        }

        [Fact]
        public void PunchesWhoseUploadFailedAreSentWithTheNextCard()
        {
            // The upload goes to a port where nothing answers yet: the first card's upload fails.
            int port = StandIn.FreePort();
            string stamps = Path.Combine(_server.State.Folder, "silive", "events", "4714.csv");
            var failures = new List<string>();
            WebServices.Server late = null;
            using (var station = new StationSimulator.Station())
            {
                station.Apply("mode", "ReadSiCards");
                station.Start();
                var reader = new Reader
                {
                    CurrentEventId = 4714,
                    InputDevice = new ReaderDeviceInfo(new GaldaVio.Communication.UsbDevice.DeviceInfo(GaldaVio.Communication.UsbDevice.DeviceType.Serial, station.PortName), ReaderDeviceType.SiDevice),
                    OutputDevice = new ReaderDeviceInfo(ReaderDeviceType.SiLiveSoapService, "SiLiveSoapService") { SiLiveSoapUrl = $"http://127.0.0.1:{port}/stamps/soap", SiLiveSoapApiKey = ApiKey, SiLiveSoapEventId = 4714 }
                };
                reader.ErrorOccured += (s, e) => { lock (failures) failures.Add(e.Message); };
                int cards = 0, configRead = 0;
                reader.SiCardReadCompleted += (s, e) => Interlocked.Increment(ref cards);
                reader.DeviceConfigurationRead += (s, e) => Interlocked.Increment(ref configRead);
                try
                {
                    Assert.True(reader.OpenInputDevice());
                    Assert.True(reader.OpenOutputDevice());
                    Wait(() => configRead > 0, 10000);
                    station.InsertCard(ReaderUiStationRun.Card);
                    Wait(() => { lock (failures) return failures.Contains("Upload failed"); }, 15000);
                    Assert.Contains("Upload failed", failures);

                    // The service comes up on that port; a second card is read.
                    late = new WebServices.Server(_server.Folder, port);
                    late.Start();
                    Wait(() => cards == 1, 5000);
                    station.InsertCard("2001235 S,11:00:00;31,11:05:00;F,11:20:00");
                    Wait(() => File.Exists(stamps) && File.ReadAllLines(stamps).Length == 8, 15000);
                }
                finally
                {
                    reader.CloseDevices(true);
                    late?.Stop();
                }
            }

            // Both cards: the first card's four punches were kept and sent before the second card's three.
            var rows = File.ReadAllLines(stamps).Skip(1).Select(line => line.Split(';')).ToList();
            Assert.Equal(new[] { "2001234", "2001234", "2001234", "2001234", "2001235", "2001235", "2001235" }, rows.Select(r => r[2]));
        }

        [Fact]
        public void AnInputClosedWhileItWaitsToReconnectStaysClosed()
        {
            // A server that drops every connection: each query fails, and the downloader waits 5 s to reconnect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int connections = 0;
            new Thread(() => { try { while (true) { listener.AcceptSocket().Close(); Interlocked.Increment(ref connections); } } catch (Exception) { } }) { IsBackground = true }.Start();
            var reader = new Reader
            {
                InputDevice = new ReaderDeviceInfo(ReaderDeviceType.SiLiveSoapService, "SiLiveSoapService") { SiLiveSoapUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/stamps/soap", SiLiveSoapApiKey = ApiKey, SiLiveSoapEventId = 4711 }
            };
            try
            {
                Assert.True(reader.OpenInputDevice());
                Wait(() => connections > 0, 15000);
                Thread.Sleep(2000);
                reader.CloseInputDevice(true);
                int closed = connections;
                Thread.Sleep(6000);

                Assert.Equal(closed, connections);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>Runs the reader with the SI Live download as its input and a text file (one line a punch) as
        /// its output until the file holds the expected punches (or a few polls went by), and returns them.</summary>
        private List<string[]> Download(string apiKey, long eventId, int expected, out List<string> errors, out List<int> errorCodes)
        {
            string file = Path.Combine(_server.Folder, "download-" + Guid.NewGuid().ToString("N") + ".csv");
            var reader = new Reader
            {
                InputDevice = new ReaderDeviceInfo(ReaderDeviceType.SiLiveSoapService, "SiLiveSoapService") { SiLiveSoapUrl = Url, SiLiveSoapApiKey = apiKey, SiLiveSoapEventId = eventId },
                OutputDevice = new ReaderDeviceInfo(ReaderDeviceType.Textfile, string.Empty) { FilePath = file, ListFormat = ListFormat.SiConfigControl }
            };
            var failures = new List<string>();
            var codes = new List<int>();
            reader.ErrorOccured += (s, e) => { lock (failures) failures.Add(e.Message + " " + e.ThrownException); };
            reader.SiLiveSoapQueryComplete += (s, e) => { lock (codes) codes.Add(e.ErrorCode); };
            Func<List<string[]>> rows = () => File.Exists(file)
                ? File.ReadAllLines(file).Skip(1).Where(line => line.Length > 0).Select(line => line.Split(';')).ToList()
                : new List<string[]>();
            try
            {
                Assert.True(reader.OpenOutputDevice());
                Assert.True(reader.OpenInputDevice());
                if (expected > 0) Wait(() => rows().Count >= expected, 15000);
                else Wait(() => { lock (failures) return failures.Count > 0; }, 15000);
            }
            finally
            {
                reader.CloseDevices(true);
            }
            errors = failures;
            errorCodes = codes;
            return rows();
        }

        private static void Wait(Func<bool> condition, int timeoutMs)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(100);
        }
    }
}
