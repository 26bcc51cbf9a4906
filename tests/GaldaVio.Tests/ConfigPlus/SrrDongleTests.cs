using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// An SRR dongle (product 0x21, firmware 656) on the running ConfigPlus and station stand-in that
    /// StationJobsTests share: the SRR panel writes the dongle's own settings (channel at 52, Air+
    /// protocol at 63, handshake mode at 62) and leaves the base-station block (mode, code number,
    /// protocol flags at 113-116) as it is; View punch's fix then sets Air+ and the view shows the
    /// punches the dongle sends.
    /// </summary>
    [Collection("ConfigPlus")]
    public class SrrDongleTests : IClassFixture<ConfigPlusHost>
    {
        private readonly ConfigPlusHost _host;

        public SrrDongleTests(ConfigPlusHost host)
        {
            _host = host;
        }

        [Fact]
        public void TheSrrPanelAndViewPunchsFixWriteTheDonglesOwnSettings()
        {
            try
            {
                _host.Station.Apply("product", "0x0021");
                _host.Station.Apply("firmware", "656");
                _host.Station.Apply("autosend", "true");
                var stationBlock = _host.Station.SystemData.Skip(113).Take(4).ToArray();
                _host.ReadSettings();

                // Channel 1 (blue) and the basic protocol from the SRR panel; a new read shows the channel.
                _host.Driver.Set("cmbConfigSrrChannel", "SelectedIndex", 1);
                _host.Driver.Set("cmbConfigSrrProtocol", "SelectedIndex", 0);
                _host.RunAndWait("btnConfigApply_Click", () => _host.Station.SystemData[63] == 0);
                _host.Driver.Set("cmbConfigSrrChannel", "SelectedIndex", 0);
                _host.ReadSettings();
                Assert.Equal(1, _host.Driver.Get("cmbConfigSrrChannel", "SelectedIndex"));

                // Not on Air+: View punch offers its fix, then opens and shows a punch sent.
                _host.Driver.Call("btnHomeScreen_Click");
                _host.WaitIdle();
                Assert.Contains("Air+", _host.Driver.AnswerNextDialog("btnViewPunches_Click", DialogResult.OK));
                _host.WaitFor(() => (bool)_host.Driver.Get("btnViewPunches", "Checked"));
                _host.Station.PunchCard(StationSimulator.Card.Parse("8123456"), DateTime.Today.AddHours(11));
                _host.WaitFor(() => _host.Driver.Rows("lstVwViewPunch").Any(row => row.Contains("8123456")), 20000);

                var written = _host.Station.SystemData;
                Assert.Equal(new byte[] { 1, 1, 1 }, new[] { written[52], written[62], written[63] });
                Assert.Equal(stationBlock, written.Skip(113).Take(4).ToArray());
            }
            finally
            {
                _host.Driver.CloseProgress();
                _host.Driver.Call("btnHomeScreen_Click");
                _host.WaitIdle();
                _host.Station.Apply("product", "BSF8");
                _host.Station.Apply("autosend", "false");
            }
        }
    }
}
