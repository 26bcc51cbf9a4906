// SiTiming's SIRAP listener (SirapListenerView) receiving punches that the online services
// stand-in's "sirap" command sends (stubs/WebServices/SirapCommand.cs), in the OLA, ROC and raw SI record layouts.
// The view is opened behind the licence check (Harness.cs); the licence row holds a key that LicenceDetails refuses,
// so each punch is shown in the view's log and its save is then refused by the licence check.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVioTests.SiTimingViews;
using WebServices;
using Xunit;

namespace GaldaVioTests.OnlineServices
{
    [Collection("Database")]
    public class OnlineServices_SirapTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly string state = Path.Combine(Path.GetTempPath(), "sirap_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            h.Dispose();
            Directory.Delete(state, true);
        }

        [Fact]
        public void SirapListenerShowsThePunchesSentInEachLayoutAndTheLicenceRefusesTheirSave()
        {
            h.WriteLicence("Sirap Club");
            Event eventObj = h.CreateEvent("Sirap");
            Class classObj = h.AddCourse(eventObj, "Blue");
            h.AddCourseControl(Course.GetById(eventObj, classObj.Course.ID).Variants[0], h.AddControlMaster(eventObj, 31), 1);
            h.AddEntry(eventObj, classObj, "Ann", "Lee", 5001);
            var view = h.Make(() => new SirapListenerView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            // The listener offers the up interfaces' addresses other than 127.0.0.1: .ci/start-servers puts 127.0.0.2 on a
            // veth pair, so the punches stay on loopback. The port is a free one.
            int port = StandIn.FreePort();
            string address = h.Ui(() =>
            {
                var ipAddress = (DropDownList<string>)SiTimingViewHarness.Field(view, "ipAddress");
                ((TextBoxInteger)SiTimingViewHarness.Field(view, "port")).Value = port;
                ipAddress.Value = "127.0.0.2";
                return ipAddress.Value;
            });
            Assert.Equal("127.0.0.2", address);
            h.Call(view, "StartStop");

            State senderState = new State(state);
            string log = h.LogWrittenBy(() =>
            {
                foreach (string[] punch in new[] { new[] { "ola", "5001", "31", "10:15:30" }, new[] { "roc", "5001", "32", "10:20:00.250" }, new[] { "raw", "5001", "33", "14:05:10" } })
                {
                    StandIn.WaitFor(() => { try { new SirapCommand().Run(new[] { address, port.ToString() }.Concat(punch).ToArray(), senderState); return true; } catch (SocketException) { return false; } });
                }
                Assert.True(StandIn.WaitFor(() => { h.Call(view, "PollForData"); return Lines(view).Length == 3; }), "punches not shown");
            });
            h.Call(view, "StartStop");

            // Newest first: card, code and time as sent (OLA in tenths, ROC in milliseconds, the SI record's weekday).
            string[] lines = Lines(view);
            Assert.Equal("5001 33 " + DateTime.Today.DayOfWeek + " 14:05:10.000", lines[0]);
            Assert.StartsWith("5001 32 ", lines[1]);
            Assert.EndsWith(" 10:20:00.250", lines[1]);
            Assert.StartsWith("5001 31 ", lines[2]);
            Assert.EndsWith(" 10:15:30.000", lines[2]);
            Assert.Equal(3, log.Split(new[] { "Cannot save NonDownloadPunch as no licence expiry." }, StringSplitOptions.None).Length - 1);
            Assert.Equal(3, File.ReadAllLines(Path.Combine(state, "sirap", "sent.csv")).Length);
        }

        [Fact]
        public void SirapListenerStillShowsAPunchSentAfterASenderResetTheConnection()
        {
            h.WriteLicence("Sirap Club");
            var view = h.Make(() => new SirapListenerView(h.App, h.EventHost(h.CreateEvent("Sirap"))));
            h.Open(view);
            int port = StandIn.FreePort();
            h.Ui(() => { ((TextBoxInteger)SiTimingViewHarness.Field(view, "port")).Value = port; return ((DropDownList<string>)SiTimingViewHarness.Field(view, "ipAddress")).Value = "127.0.0.2"; });
            h.Call(view, "StartStop");

            // A sender that resets the connection (linger 0) after part of a message, then a good punch.
            Assert.True(StandIn.WaitFor(() => { try { using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) { socket.Connect("127.0.0.2", port); socket.Send(new byte[] { 0, 31 }); socket.LingerState = new LingerOption(true, 0); } return true; } catch (SocketException) { return false; } }));
            new SirapCommand().Run(new[] { "127.0.0.2", port.ToString(), "ola", "5001", "31", "10:15:30" }, new State(state));
            Assert.True(StandIn.WaitFor(() => { h.Call(view, "PollForData"); return Lines(view).Length == 1; }), "punch not shown");
            h.Call(view, "StartStop");
        }

        private string[] Lines(SirapListenerView view)
        {
            return h.Ui(() => ((LogWindow)SiTimingViewHarness.Field(view, "log")).Value)
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
