using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// Config cards' Auto apply on the running ConfigPlus and station stand-in that StationJobsTests
    /// share: the personal data typed in (first and last name, club) goes onto the next cards put on
    /// the station, a Card10 and a SIAC, and reads back from them; a text too long for the cards'
    /// shared area is refused with the program's message.
    /// </summary>
    [Collection("ConfigPlus")]
    public class CardPersonalDataTests : IClassFixture<ConfigPlusHost>
    {
        private static readonly string[] Boxes = { "txtConfigCardFirstName", "txtConfigCardLastName", "txtConfigCardClub" };
        private readonly ConfigPlusHost _host;

        public CardPersonalDataTests(ConfigPlusHost host)
        {
            _host = host;
        }

        [Fact]
        public void AutoApplyWritesThePersonalDataOnTheNextCardsAndRefusesATextTooLong()
        {
            var wordsWritten = 0;
            Action<string> log = line => { if (line.StartsWith("card word")) wordsWritten++; };
            _host.Station.Apply("mode", "ReadSiCards");
            _host.Station.Log += log;
            try
            {
                _host.Driver.CloseProgress();
                _host.WaitIdle();
                _host.RunAndWait("btnConfigCards_Click", () => (bool)_host.Driver.Get("btnViewConfigCards", "Checked") && _host.Driver.ProgressClosed);
                _host.Driver.Set("chkConfigCardPersonalData", "Checked", true);
                _host.Driver.Set("txtConfigCardFirstName", "Text", "Anna");
                _host.Driver.Set("txtConfigCardLastName", "Text", "Berg");
                _host.Driver.Set("txtConfigCardClub", "Text", "OK Linne");
                _host.Driver.SetLater("chkConfigCardAutoApply", "Checked", true);
                _host.WaitIdle();

                foreach (var number in new[] { "7123456", "8123457" })
                {
                    wordsWritten = 0;
                    _host.Station.InsertCard(number);
                    _host.WaitFor(() => wordsWritten > 0, 20000);
                    // The write is done when the program lists the card.
                    _host.WaitFor(() => _host.Driver.Rows("lstVwConfigReadCards").Any(row => row.Contains(number)), 20000);

                    // Read back from the card still in the station.
                    foreach (var box in Boxes)
                        _host.Driver.Set(box, "Text", string.Empty);
                    _host.Driver.Call("btnConfigCardsRead_Click");
                    _host.WaitFor(() => (string)_host.Driver.Get("txtConfigCardClub", "Text") != string.Empty, 20000);
                    _host.WaitIdle();
                    Assert.Equal(new[] { "Anna", "Berg", "OK Linne" }, Boxes.Select(box => (string)_host.Driver.Get(box, "Text")));
                    _host.Station.RemoveCard();
                }

                // Ticking Auto apply with a club name past the shared 115-byte area is refused.
                _host.Driver.Set("txtConfigCardClub", "Text", new string('x', 120));
                var message = _host.Driver.AnswerNextDialog("chkConfigCardAutoApply_CheckedChanged", DialogResult.OK);
                Assert.Contains("exceeds the maximum length", message);
                Assert.Contains("/ 115)", message);
            }
            finally
            {
                _host.Station.Log -= log;
                _host.Station.RemoveCard();
                _host.Driver.CloseProgress();
                _host.Driver.Set("chkConfigCardAutoApply", "Checked", false);
                _host.Driver.Set("chkConfigCardPersonalData", "Checked", false);
                _host.Driver.Call("btnHomeScreen_Click");
                _host.WaitIdle();
            }
        }
    }
}
