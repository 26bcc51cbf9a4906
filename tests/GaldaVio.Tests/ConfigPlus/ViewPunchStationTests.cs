using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ConfigPlus's View punch on a base station, on the running ConfigPlus and station stand-in
    /// that StationJobsTests share: the stand-in as a BSF8 (family Bsx7) in Start mode, and then
    /// set up by the program's own SIAC battery test (DControl, code 123), opens the punch view and
    /// shows the punches it sends, the battery test's with its voltage.
    /// </summary>
    [Collection("ConfigPlus")]
    public class ViewPunchStationTests : IClassFixture<ConfigPlusHost>
    {
        private readonly ConfigPlusHost _host;

        public ViewPunchStationTests(ConfigPlusHost host)
        {
            _host = host;
        }

        /// <summary>Clicks View punch from the home screen, waits for the punch view, and returns the row the card's punch shows in.</summary>
        private string PunchShown(string card, DateTime at)
        {
            Assert.True(_host.ViewPunchesOpens(), "the punch view did not open");
            _host.WaitIdle();
            _host.Station.PunchCard(StationSimulator.Card.Parse(card), at);
            _host.WaitFor(() => _host.Driver.Rows("lstVwViewPunch").Any(row => row.Split(';').Contains(card)), 20000);
            return _host.Driver.Rows("lstVwViewPunch").Last(row => row.Split(';').Contains(card));
        }

        [Fact]
        public void ABaseStationInStartModeAndOneSetUpByTheSiacBatteryTestShowTheirPunches()
        {
            try
            {
                _host.Station.Apply("autosend", "true");
                _host.Station.Apply("mode", "Start");
                _host.Station.Apply("code", "1");
                Assert.Contains("10:20:05", PunchShown("8123457", DateTime.Today.AddHours(10).AddMinutes(20).AddSeconds(5)));

                // The program's own SIAC battery test; the punch's sub-second byte carries the
                // voltage (10: 1.90 + 0.9 V).
                _host.Driver.Call("btnHomeScreen_Click");
                _host.ReadSettings();
                _host.Driver.Set("cmbConfigOpMode", "Text", "SIAC battery test");
                _host.RunAndWait("btnConfigApply_Click", () => _host.Station.Mode == 1 && _host.Station.CodeNumber == 123);
                Assert.Contains("2.80 V", PunchShown("8123458", DateTime.Today.AddHours(10).AddMinutes(21).AddMilliseconds(40)).Split(';'));
            }
            finally
            {
                // The punch list is left empty, as the other View punch test finds it.
                _host.Driver.AnswerNextDialog("btnViewPunchClear_Click", DialogResult.Yes);
                _host.WaitIdle();
                _host.Driver.Call("btnHomeScreen_Click");
                _host.WaitIdle();
                _host.Station.Apply("autosend", "false");
                _host.Station.Apply("mode", "Control");
                _host.Station.Apply("code", "47");
            }
        }
    }
}
