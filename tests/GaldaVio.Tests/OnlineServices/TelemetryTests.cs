// SiTiming's telemetry receivers (TelemetryReceiverPullView, TelemetryReceiverPushView and the
// decoders of TelemetryReceipt) against the online services stand-in (stubs/WebServices), reached through the Service
// URL and API key the views keep in the ini. The views are opened behind the licence check (Harness.cs); the
// database's licence row holds a key that LicenceDetails refuses, so each punch a pull brings is decoded and then
// refused by the punch save's licence check (CheckDateForSave), as the program does without a licence.
using System;
using System.Collections.Generic;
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
    public class OnlineServices_TelemetryTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly StandIn web = new StandIn();

        public void Dispose()
        {
            web.Server.RunCommand("telemetry", new[] { "push", "stop" });
            web.Dispose();
            h.Dispose();
        }

        /// <summary>
        /// An event with control 31 on a course, Ann on card 5001, and a device of this type and serial that collects
        /// from 10:00 today, or from the time given.
        /// </summary>
        private TelemetryDevice Fixture(TelemetryDevice.DeviceType type, string serial, bool push = false, DateTime? from = null)
        {
            h.WriteLicence("Telemetry Club");
            Event eventObj = h.CreateEvent("Telemetry");
            Class classObj = h.AddCourse(eventObj, "Blue");
            h.AddCourseControl(Course.GetById(eventObj, classObj.Course.ID).Variants[0], h.AddControlMaster(eventObj, 31), 1);
            h.AddEntry(eventObj, classObj, "Ann", "Lee", 5001);
            TelemetryDevice device = null;
            h.Run(t =>
            {
                device = new TelemetryDevice(eventObj);
                device.Type = type;
                device.SerialNumber = serial;
                device.Description = "Radio 31";
                device.FromDateTime = from ?? DateTime.Today.AddHours(10);
                device.Push = push;
                device.Save(t);
            });
            return device;
        }

        private void Send(params string[] args)
        {
            Assert.True(web.Server.RunCommand("telemetry", args));
        }

        /// <summary>Opens the pull view of the type, as Data Collection lists it, and refreshes it once by hand.</summary>
        private TelemetryReceiverPullView Pull(TelemetryDevice device)
        {
            var view = h.Make(() => new TelemetryReceiverPullView(h.App, h.EventHost(device.Event), device.Type));
            h.Open(view);
            h.Call(view, "CheckForMessages", false);
            return view;
        }

        private string Log(View view, string name)
        {
            object receiver = SiTimingViewHarness.Field(view, "telemetryDeviceReceiver");
            return h.Ui(() => ((LogWindow)SiTimingViewHarness.Field(receiver, name)).Value);
        }

        /// <summary>The errors a pull logged, without their times: one line each.</summary>
        private string[] Errors(View view)
        {
            return Log(view, "errorWindow").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Substring(line.IndexOf(": ") + 2)).ToArray();
        }

        private string[] Requests(string path)
        {
            lock (web.Requests) return web.Requests.Where(r => r.StartsWith("GET " + path)).ToArray();
        }

        /// <summary>
        /// Each punch the service holds after the last one kept is decoded into a punch for the event, whose save the
        /// licence check refuses (no receipt is kept either, so the next pull asks from the same id).
        /// </summary>
        private static void AssertPunchesRefused(string serial, int count, string[] errors)
        {
            Assert.Equal(Enumerable.Repeat(serial + ": Cannot save NonDownloadPunch as no licence expiry.", count), errors);
        }

        [Fact]
        public void EiderNewServerPullDecodesThePunchesHeldForTheSerialAndRefusesAWrongKey()
        {
            const string Serial = "356938035643809";
            // The Eider server keeps the punches received since the device's from-time, and the stand-in receives them now.
            DateTime from = DateTime.Now.AddHours(-1);
            from = from.AddTicks(-(from.Ticks % TimeSpan.TicksPerSecond));
            TelemetryDevice device = Fixture(TelemetryDevice.DeviceType.EiderNewServer, Serial, from: from);
            Send("key", "eider", "secret");
            Send("eider", Serial, "5001", "31", "Control", "10:15:30.500");
            Send("eider", Serial, "5002", "31", "Control", "14:16:00");
            Send("eider", "356938035643810", "5003", "31", "Control", "10:17:00");
            h.App.WriteIniSetting("EiderPullServiceUrl", web.Url);

            // The refusal reaches the error log as one error, and nothing is decoded.
            h.App.WriteIniSetting("EiderApiKey", "wrong");
            string refused = Log(Pull(device), "errorWindow");
            Assert.NotEmpty(refused);
            Assert.DoesNotContain("NonDownloadPunch", refused);
            Assert.EndsWith("-> 401", Requests("/?").Single());

            h.App.WriteIniSetting("EiderApiKey", "secret");
            var view = Pull(device);

            AssertPunchesRefused(Serial, 2, Errors(view));
            Assert.Equal(0, TelemetryReceipt.ReceiptCount(device, false));
            string request = Requests("/?")[1];
            Assert.Contains("serial=" + Serial + "&startid=1&starttime=" + Uri.EscapeDataString(from.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss")), request);
            Assert.EndsWith("-> 200", request);
        }

        /// <summary>
        /// ROC family (o-Results BlueBox): the punches since the device's from-time, their BlueBox receive time in
        /// Swedish time converted by the W. Europe zone, which Mono knows only by its IANA id.
        /// </summary>
        [Fact]
        public void BlueBoxPullDecodesThePunchesSinceTheFromTimeWithTheirSwedishReceiveTime()
        {
            const string Serial = "4711";
            TelemetryDevice device = Fixture(TelemetryDevice.DeviceType.OResultsBlueBox, Serial);
            Send("bluebox", Serial, "5001", "31", "Control", "09:30:00");
            Send("bluebox", Serial, "5001", "31", "Control", "10:15:30");
            Send("bluebox", Serial, "5002", "100", "Finish", "10:45:00");
            h.App.WriteIniSetting("OResultsBlueBoxServiceUrl", web.Url + "roc");

            var view = Pull(device);

            AssertPunchesRefused(Serial, 2, Errors(view));
            Assert.Contains("/roc?unitId=4711&lastId=0&date=" + DateTime.Today.ToString("yyyy-MM-dd") + "&time=10:00:00&rawpunchdata=1", Requests("/roc").Single());
        }

        /// <summary>
        /// SI Center LTE modem: the punches held for the modem since the from-time, and the modem's status, kept as a
        /// status receipt whose battery and signal the device grid shows.
        /// </summary>
        [Fact]
        public void SiCenterLteModemPullDecodesThePunchesAndKeepsTheModemStatus()
        {
            const string Serial = "9123456";
            TelemetryDevice device = Fixture(TelemetryDevice.DeviceType.SiCenterLteModem, Serial);
            Send("sicenter", Serial, "5001", "31", "Control", "09:59:59");
            Send("sicenter", Serial, "5001", "31", "Control", "10:15:30");
            Send("modem", Serial, "80", "65", "Telia");
            h.App.WriteIniSetting("LTEModemServiceUrl", web.Url + "api/rest/v1/punches");

            var view = Pull(device);

            AssertPunchesRefused(Serial, 1, Errors(view));
            Assert.Equal(1, TelemetryReceipt.ReceiptCount(device, true));
            Assert.Equal("80% Signal:65% Telia", TelemetryReceipt.GetReceiptInfo(device).BatteryInfo);
            string[] row = h.GridRows((GridNoData)SiTimingViewHarness.Field(SiTimingViewHarness.Field(view, "devices"), "devices")).Single();
            Assert.Contains("80% Signal:65% Telia", row);
            Assert.Contains("?modem=" + Serial + "&afterId=0&after=", Requests("/api/rest/v1/punches").Single());
        }

        /// <summary>Zhanlong Sports: the punches held for the event id, asked with the API key; a wrong key is refused.</summary>
        [Fact]
        public void ZhanlongSportsPullDecodesThePunchesOfTheEventAndRefusesAWrongKey()
        {
            const string Serial = "2024";
            TelemetryDevice device = Fixture(TelemetryDevice.DeviceType.ZhanlongSports, Serial);
            Send("key", "zhanlong", "zl-key");
            Send("zhanlong", Serial, "5001", "31", "Control", "10:15:30");
            Send("zhanlong", Serial, "5001", "100", "Finish", "10:45:00");
            h.App.WriteIniSetting("ZhanlongSportsServiceUrl", web.Url + "api/match/raw");

            h.App.WriteIniSetting("ZhanlongSportsApiKey", "wrong");
            Assert.Equal(new[] { "Error received from remote service: Invalid API key" }, Errors(Pull(device)));

            h.App.WriteIniSetting("ZhanlongSportsApiKey", "zl-key");
            AssertPunchesRefused(Serial, 2, Errors(Pull(device)));
            Assert.Contains("?EventId=" + Serial + "&LastId=0", Requests("/api/match/raw").Last());
        }

        /// <summary>
        /// Eider new server push: the view's WebSocket gets the punches held after the last one kept, and those sent
        /// while it is connected; a wrong key is refused at the handshake, and collecting stops with the error logged.
        /// </summary>
        [Fact]
        public void EiderNewServerPushReceivesThePunchesAsTheyComeAndStopsOnAWrongKey()
        {
            const string Serial = "356938035643809";
            TelemetryDevice device = Fixture(TelemetryDevice.DeviceType.EiderNewServer, Serial, true, DateTime.Now.AddHours(-1));
            Send("key", "eider", "secret");
            Send("eider", Serial, "5001", "31", "Control", "10:15:30");
            int port = StandIn.FreePort();
            Send("push", port.ToString());
            h.App.WriteIniSetting("EiderPushServiceUrl", "ws://127.0.0.1:" + port + "/");
            Host<DataTableCacheGetTelemetryDevice> host = h.Ui(() =>
            {
                Host<DataTableCacheGetEvent> eventHost = h.EventHost(device.Event);
                new DataTableCacheSetTelemetryDevice(eventHost, device);
                return new Host<DataTableCacheGetTelemetryDevice>(h.App, eventHost);
            });
            var view = h.Make(() => new TelemetryReceiverPushView(h.App, host, TelemetryDevice.DeviceType.EiderNewServer));
            h.Open(view);
            object receiver = SiTimingViewHarness.Field(view, "telemetryDeviceReceiver");
            Func<bool> running = () => h.Ui(() => (bool)SiTimingViewHarness.Field(view, "running"));

            // Start, answering Yes to the question about the Service URL that is not the default.
            Action start = () =>
            {
                h.Call(view, "StartStop");
                h.Call(SiTimingViewHarness.Field(h.App, "toolbar"), "Yes");
            };
            h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(receiver, "apiKey")).Value = "wrong");
            string log = h.LogWrittenBy(() =>
            {
                start();
                Assert.True(StandIn.WaitFor(() => !running()), "collecting did not stop");
            });
            Assert.Contains("WebSocketException", log);

            h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(receiver, "apiKey")).Value = "secret");
            start();
            Assert.True(StandIn.WaitFor(() => { h.Call(view, "PollForData"); return Errors(view).Length == 1; }), "no punch pushed");
            Send("eider", Serial, "5001", "100", "Finish", "10:45:00");
            Assert.True(StandIn.WaitFor(() => { h.Call(view, "PollForData"); return Errors(view).Length == 2; }), "no punch pushed while connected");
            h.Call(view, "StartStop");

            AssertPunchesRefused(Serial, 2, Errors(view));
            Assert.False(running());
        }
    }
}
