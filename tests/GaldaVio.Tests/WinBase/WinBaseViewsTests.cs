using System;
using GaldaVio.SiTiming;
using GaldaVio.WinBase;
using GaldaVioTests.SiTimingViews;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// SiTiming's SIRAP listener (on WinBase's SirapListenerViewBase) when its listener cannot be made.
    /// </summary>
    [Collection("Database")]
    public class WinBaseSirapListenerTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void AListenerThatCannotBeMadeOnAPortOutOfRangeIsLogged()
        {
            h.WriteLicence("Sirap Club");
            var view = h.Make(() => new SirapListenerView(h.App, h.EventHost(h.CreateEvent("Sirap"))));
            h.Open(view);
            h.Ui(() =>
            {
                ((TextBoxInteger)SiTimingViewHarness.Field(view, "port")).Value = 70000;
                ((DropDownList<string>)SiTimingViewHarness.Field(view, "ipAddress")).Value = "127.0.0.2";
            });

            // Start runs this step on a thread of its own, where an exception that escapes ends the
            // program (the test host only ends the thread): here it runs on the window thread, and
            // returns once the listener cannot be made.
            string log = h.LogWrittenBy(() =>
            {
                h.Call(view, "Listen");
                h.Call(view, "PollForData");
            });
            Assert.Contains("ArgumentOutOfRangeException", log);
        }
    }
}
