using System;
using System.Linq;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ConfigPlus's View punch and File > Exit, on the running ConfigPlus and station stand-in that
    /// StationJobsTests share: an SRR dongle (family Sim, which the view's switch names SiSrr)
    /// opens the punch view and shows the punches it sends, a base station in Control mode is
    /// still refused, and closing the window after reading a station closes its connection (left
    /// open, its read thread kept Environment.Exit waiting and the process running).
    /// </summary>
    [Collection("ConfigPlus")]
    public class ViewPunchAndExitTests : IClassFixture<ConfigPlusHost>
    {
        private readonly ConfigPlusHost _host;

        public ViewPunchAndExitTests(ConfigPlusHost host)
        {
            _host = host;
        }

        [Fact]
        public void AnSrrDongleShowsItsPunchesAndAStationInControlModeIsStillRefused()
        {
            try
            {
                // Below firmware 312 the dongle needs no reconfiguring to send its punches.
                _host.Station.Apply("product", "0x0021");
                _host.Station.Apply("firmware", "099");
                _host.Station.Apply("autosend", "true");
                Assert.True(_host.ViewPunchesOpens(), "the punch view did not open");

                _host.Station.PunchCard(StationSimulator.Card.Parse("8123456"), DateTime.Today.AddHours(10).AddSeconds(5));
                _host.WaitFor(() => _host.Driver.Rows("lstVwViewPunch").Length > 0, 20000);
                Assert.Contains(_host.Driver.Rows("lstVwViewPunch").Last().Split(';'), cell => cell.Contains("10:00:05"));
                Assert.Contains("8123456", _host.Driver.Rows("lstVwViewPunch").Last().Split(';'));
            }
            finally
            {
                _host.Driver.Call("btnHomeScreen_Click");
                _host.WaitIdle();
                _host.Station.Apply("product", "BSF8");
                _host.Station.Apply("firmware", "656");
                _host.Station.Apply("autosend", "false");
            }

            _host.Station.Apply("mode", "Control");
            _host.Station.Apply("code", "47");
            Assert.False(_host.ViewPunchesOpens(), "the punch view opened for a station in Control mode");
            _host.Driver.CloseProgress();
            _host.WaitIdle();
        }

        [Fact]
        public void ClosingTheWindowAfterReadingAStationClosesItsConnection()
        {
            _host.ReadSettings();

            Assert.False(_host.Driver.DeviceOpenAfterClosing(), "the station's connection stayed open");
        }
    }
}
