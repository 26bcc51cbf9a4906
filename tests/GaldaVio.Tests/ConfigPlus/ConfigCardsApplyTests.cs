using System.Text;
using System.Threading;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ConfigPlus's Config cards without Auto apply: the card stays in the station (held in the
    /// station stand-in) while the names are typed, and Apply writes them to it.
    /// </summary>
    [Collection("ConfigPlus")]
    public class ConfigCardsApplyTests : IClassFixture<ConfigPlusHost>
    {
        private readonly ConfigPlusHost _host;

        public ConfigCardsApplyTests(ConfigPlusHost host)
        {
            _host = host;
        }

        [Fact]
        public void ApplyWritesTheNamesToTheHeldCard()
        {
            _host.Station.Apply("mode", "ReadSiCards");
            _host.ReadSettings();
            _host.RunAndWait("btnConfigCards_Click", () => (bool)_host.Driver.Get("btnViewConfigCards", "Checked") && _host.Driver.ProgressClosed);
            _host.Driver.Set("chkConfigCardAutoApply", "Checked", false);
            _host.Driver.Set("chkConfigCardPersonalData", "Checked", true);

            _host.Station.InsertCard("7001234", hold: true);
            _host.WaitFor(() => (bool)_host.Driver.Get("btnConfigCardApply", "Enabled"));
            _host.WaitIdle();
            Thread.Sleep(1000); // the names are typed while the card stays in
            _host.Driver.Set("txtConfigCardFirstName", "Text", "Anna");
            _host.Driver.Set("txtConfigCardLastName", "Text", "Berg");
            _host.RunAndWait("btnConfigCardsApply_Click", () => Encoding.ASCII.GetString(_host.Station.CardMemory ?? new byte[0]).Contains("Anna;Berg;"));

            _host.Station.RemoveCard();
        }
    }
}
