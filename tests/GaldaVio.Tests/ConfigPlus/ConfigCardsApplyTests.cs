using System.Text;
using System.Threading;
using System.Windows.Forms;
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

        [Fact]
        public void ACardKeepsItsNumberOnASecondReadAndTheNextCardIsListed()
        {
            _host.Station.Apply("mode", "ReadSiCards");
            _host.ReadSettings();
            _host.RunAndWait("btnConfigCards_Click", () => (bool)_host.Driver.Get("btnViewConfigCards", "Checked") && _host.Driver.ProgressClosed);
            // An empty list, Auto apply and Auto read off (Auto read is ticked first, so that
            // unticking it sets the read mode whatever an earlier test left).
            _host.Driver.AnswerNextDialog("btnConfigReadCardsClear_Click", DialogResult.Yes);
            _host.WaitIdle();
            _host.Driver.Set("chkConfigCardAutoApply", "Checked", false);
            _host.Driver.Set("chkConfigCardAutoRead", "Checked", true);
            _host.Driver.Set("chkConfigCardAutoRead", "Checked", false);

            _host.Station.InsertCard("7001234", hold: true);
            _host.WaitFor(() => ((string)_host.Driver.Get("lblConfigCardSiid", "Text")).Contains("7001234"));
            _host.WaitIdle();
            _host.RunAndWait("btnConfigCardsRead_Click", () => _host.Driver.Rows("lstVwConfigReadCards").Length > 0);
            _host.Driver.Call("btnConfigCardsRead_Click");
            _host.Driver.DoEvents(); // after the click, whose progress dialog stays open until the read is done
            _host.WaitIdle();
            Assert.Collection(_host.Driver.Rows("lstVwConfigReadCards"), row => Assert.Matches("^1;[^;]*;7001234;", row));

            // Taken out, the next card is read as it goes in.
            _host.Station.RemoveCard();
            _host.Station.InsertCard("7001235", hold: true);
            _host.WaitFor(() => ((string)_host.Driver.Get("rtfConfigReadCardsDetail", "Text")).Contains("7001235"));
            _host.WaitIdle();
            Assert.Collection(_host.Driver.Rows("lstVwConfigReadCards"),
                row => Assert.Matches("^1;[^;]*;7001234;", row),
                row => Assert.Matches("^2;[^;]*;7001235;", row));

            _host.Station.RemoveCard();
            _host.Driver.Set("chkConfigCardAutoRead", "Checked", true); // as the program starts
        }
    }
}
