// 014 SiTiming: HTML Results "create locally then FTP" to a real FTP server (Debian's python3-pyftpdlib)
// through the view's own FTP boxes, and the TV feed (not its test mode) to a socat TCP listener that records the
// lines it receives, through the view's Server and Port boxes. Both servers are started here on free ports of
// 127.0.0.1 and ended by their process. The views are opened behind the licence check (Harness.cs).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVioTests.SiTimingViews;
using Xunit;

namespace GaldaVioTests.OnlineServices
{
    [Collection("Database")]
    public class OnlineServices_FtpAndTvFeedTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ftptvfeed-" + Guid.NewGuid().ToString("N"));
        private readonly int port = StandIn.FreePort();
        private Process server;

        public OnlineServices_FtpAndTvFeedTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "local"));
            Directory.CreateDirectory(Path.Combine(folder, "server"));
        }

        public void Dispose()
        {
            h.Dispose();
            if (server != null && !server.HasExited) server.Kill();
            Directory.Delete(folder, true);
        }

        /// <summary>Starts a server process and waits until it listens on the port (a LISTEN row of /proc/net/tcp).</summary>
        private void Start(string program, string arguments)
        {
            server = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            server.ErrorDataReceived += (sender, e) => { };
            server.OutputDataReceived += (sender, e) => { };
            server.BeginErrorReadLine();
            server.BeginOutputReadLine();
            string listening = ":" + port.ToString("X4") + " 00000000:0000 0A";
            for (int wait = 0; !File.ReadAllText("/proc/net/tcp").Contains(listening); wait++)
            {
                Assert.True(wait < 100 && !server.HasExited, program + " did not listen on port " + port);
                Thread.Sleep(100);
            }
        }

        private HTMLExportView ExportByFtp(Event eventObj, string password)
        {
            var export = h.Make(() => new HTMLExportView(h.App, h.EventHost(eventObj)));
            h.Open(export);
            h.Ui(() =>
            {
                object uploadType = SiTimingViewHarness.Field(export, "uploadType");
                uploadType.GetType().GetProperty("Value").SetValue(uploadType, Enum.Parse(uploadType.GetType().GetGenericArguments()[0], "CreateLocalThenFTP"));
                ((TextBoxBrowseDirectory)SiTimingViewHarness.Field(export, "folder")).Value = Path.Combine(folder, "local");
                ((TextBoxText)SiTimingViewHarness.Field(export, "ftpServer")).Value = "127.0.0.1:" + port;
                ((TextBoxText)SiTimingViewHarness.Field(export, "ftpUsername")).Value = "results";
                ((TextBoxText)SiTimingViewHarness.Field(export, "ftpPassword")).Value = password;
                ((TextBoxText)SiTimingViewHarness.Field(export, "ftpPath")).Value = "/spring";
                ((CheckBox)SiTimingViewHarness.Field(export, "ftpPassive")).Value = true;
            });
            // Write Now
            h.Call(export, "WriteFiles", false);
            h.WaitForBackground();
            return export;
        }

        [Fact]
        public void HtmlResultsAreCreatedLocallyThenSentToTheFtpServerWhichRefusesAWrongPassword()
        {
            Start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -u results -P secret -d " + Path.Combine(folder, "server"));
            // The view reads the active licence's products.
            h.WriteLicence("Fell Club");
            Event eventObj = h.CreateEvent("Spring Cup");
            h.AddEntry(eventObj, h.AddCourse(eventObj, "Blue"), "Ann", "Lee", 1001);

            HTMLExportView refused = ExportByFtp(eventObj, "wrong");
            Assert.Contains("530", h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(refused, "outputLog")).Value));
            Assert.False(Directory.Exists(Path.Combine(folder, "server", "spring")));

            HTMLExportView export = ExportByFtp(eventObj, "secret");
            Assert.Contains("FTP successful.", h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(export, "outputLog")).Value));
            string[] local = Directory.GetFiles(Path.Combine(folder, "local")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Contains("index.html", local);
            Assert.Equal(local, Directory.GetFiles(Path.Combine(folder, "server", "spring")).Select(Path.GetFileName).OrderBy(f => f).ToArray());
            Assert.Contains("Spring Cup", File.ReadAllText(Path.Combine(folder, "server", "spring", "index.html")));
        }

        [Fact]
        public void TvFeedSendsTheCompetitorsTimeAtTheRadioControlToTheTvServer()
        {
            string received = Path.Combine(folder, "server", "tv.csv");
            Start("socat", "-u TCP-LISTEN:" + port + ",bind=127.0.0.1,reuseaddr OPEN:" + received + ",creat,append");
            Event eventObj = h.CreateEvent("TV");
            // A course with a start (0) and radio control 31 (1).
            Class classObj = h.AddCourse(eventObj, "Blue");
            CourseVariant variant = Course.GetById(eventObj, classObj.Course.ID).Variants[0];
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            ControlMaster radio = h.AddControlMaster(eventObj, 31);
            h.Run(t =>
            {
                radio.InterimResults = true;
                radio.Save(t);
            });
            h.AddCourseControl(variant, radio, 1);
            EntryEvent ann = h.AddEntry(eventObj, Class.GetById(eventObj, classObj.ID), "Ann", "Lee", 1001);
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5));
            var view = h.Make(() => new TvFeedView(h.App, h.EventHost(eventObj), false));
            h.Open(view);
            h.Ui(() =>
            {
                ((TextBoxText)SiTimingViewHarness.Field(view, "server")).Value = "127.0.0.1";
                ((TextBoxInteger)SiTimingViewHarness.Field(view, "port")).Value = port;
            });

            // Start, the poll cycles of one send pass, then Stop, which closes the connection.
            h.Call(view, "StartStop");
            for (int cycle = 0; cycle < 10; cycle++)
            {
                h.Call(view, "PollForData");
            }
            h.Call(view, "StartStop");
            Assert.True(server.WaitForExit(10000));

            // bib (none in this event), no leg, control, time from the start, no position, status
            string[] lines = File.ReadAllLines(received);
            Assert.Single(lines);
            Assert.StartsWith(",,31,00:05:00", lines[0]);
            Assert.EndsWith(",OK", lines[0]);
        }
    }
}
