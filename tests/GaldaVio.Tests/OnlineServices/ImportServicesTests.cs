// 014 SiTiming: the imports that read from an online service, run against the online services stand-in
// (stubs/WebServices) started in-process on 127.0.0.1, each view pointed at it by its own Service URL setting: the
// card archive download, the SiEntries entries import and the MapRun API reader. The views are opened behind the
// licence check (SiTimingViews/Harness.cs).
using System;
using System.Collections.Generic;
using System.IO;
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
    /// <summary>The online services stand-in on a free port of 127.0.0.1, with a state folder of the test's own.</summary>
    [Collection("Database")]
    public class OnlineServices_ImportServicesTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly StandIn web = new StandIn();

        public void Dispose()
        {
            web.Dispose();
            h.Dispose();
        }

        private const string ArchiveTitles = "CardNumber,CardLabel,CardStatus,Name,Gender,DateOfBirth,MemberNo,Club,Country,Forename,Surname\r\n";

        /// <summary>
        /// The archive of the licence's club is downloaded with the password given: a wrong password is refused and
        /// nothing is imported; the right one imports that club's cards (another club's archive stays where it is).
        /// </summary>
        [Fact]
        public void CardArchiveDownloadImportsTheLicencesClubArchiveAndRefusesAWrongPassword()
        {
            h.WriteLicence("Example OC");
            web.State.Write("secret", "archive", "Example%20OC", "password.txt");
            web.State.Write(ArchiveTitles + "2001234,17,Hired,Example OC,,,,,,,\r\n2005678,,,,F,1980,,EXOC,GBR,Ann,Lee\r\n", "archive", "Example%20OC", "archive.csv");
            web.State.Write("secret", "archive", "Other%20Club", "password.txt");
            web.State.Write(ArchiveTitles + "2009999,,,,M,1975,,OTH,GBR,Bob,Hay\r\n", "archive", "Other%20Club", "archive.csv");
            h.App.WriteIniSetting("SiUKArchiveServiceUrl", web.Server.Url + "sicard_archive/clubs/p_download_archive_sitiming.php");
            var view = h.Make(() => new ImportArchiveView(h.App, h.SingletonHost()));
            h.Open(view);
            var password = (TextBoxText)SiTimingViewHarness.Field(view, "password");
            h.Ui(() =>
            {
                ((DropDownList<bool>)SiTimingViewHarness.Field(view, "download")).Value = true;
                password.Value = "wrong";
            });

            // The refusal stops the download (CommonFunctions.GetWebResponse then reads the status of the reply it
            // has closed, so the message shown is not yet the service's).
            Assert.ThrowsAny<Exception>(() => h.Call(view, "rf"));
            Assert.True(SpinWait.SpinUntil(() => web.Requests.Count > 0, 5000));
            Assert.Contains("organisation=Example+OC&password=wrong -> 403", Assert.Single(web.Requests));
            Assert.Equal(0, CardArchive.RecordsInArchive(h.Db, null));

            h.Ui(() => password.Value = "secret");
            h.Call(view, "rf");

            Assert.Equal(2, CardArchive.RecordsInArchive(h.Db, null));
            CardArchive hired = CardArchive.FindByCardNumber(h.Db, 2001234);
            Assert.Equal(CardArchiveStatus.Hire, hired.Status);
            Assert.Equal("Example OC", hired.OrganisationName);
            Assert.Equal(17, hired.CardLabel);
            Assert.Equal(new ForenameSurname("Ann", "Lee"), CardArchive.FindByCardNumber(h.Db, 2005678).ForenameSurname);
            Assert.Null(CardArchive.FindByCardNumber(h.Db, 2009999));
        }

        private const string EntriesTitles = "Bib,Competitors,Cards,Membership,Forenames,Surnames,Name,Category,Club,Country,Class,Start,Preference,Envelope,NonCompetitive,Seeded,,Handicap,Notes,EntrySystemIDs,Eligibility,SocialMedia,GenderDOB\r\n";

        /// <summary>
        /// The entries of the report asked for are added to the event; a wrong API key is answered 401, and the
        /// service's message is what the log shows.
        /// </summary>
        [Fact]
        public void SiEntriesImportAddsTheReportsEntriesAndShowsTheRefusalOfAWrongApiKey()
        {
            Event eventObj = h.CreateEvent("Spring Cup");
            h.AddCourse(eventObj, "Long");
            web.State.Write("KEY-123\n", "sientries", "apikeys.txt");
            web.State.Write(EntriesTitles + "101,,2001234,,Anna,Berg,,W21,OK Nord,,Long,,,,,,,,,,,,\r\n102,,2005678,,Carl,Dahl,,M21,SK Syd,,Long,,,,,,,,,,,,\r\n",
                "sientries", "42", "REP1.csv");
            web.State.Write(EntriesTitles + "201,,2009999,,Eva,Falk,,W35,OK Nord,,Long,,,,,,,,,,,,\r\n", "sientries", "43", "REP1.csv");
            h.App.WriteIniSetting("SiEntriesServiceUrl", web.Server.Url + "api/v1/sitiming/export_to_csv.php");
            h.App.WriteIniSetting("SiEntriesApiKey", "WRONG");
            var view = h.Make(() => new ImportFromSiEntriesView(h.App, h.EventHost(eventObj)));
            h.Open(view);
            var log = (LogWindow)SiTimingViewHarness.Field(view, "logWindow");
            h.Ui(() =>
            {
                ((TextBoxInteger)SiTimingViewHarness.Field(view, "siEntriesEventId")).Value = 42;
                ((TextBoxText)SiTimingViewHarness.Field(view, "reportKey")).Value = "REP1";
            });

            h.Call(view, "ImportEntries", false);
            h.WaitForText(() => log.Value, "Invalid API key.");
            Assert.Empty(EntryEvent.GetAllEntriesOnEvent(eventObj));

            h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(view, "apiKey")).Value = "KEY-123");
            h.Call(view, "ImportEntries", false);
            h.WaitForText(() => log.Value, "Added: 2");

            string[] names = Array.ConvertAll(EntryEvent.GetAllEntriesOnEvent(eventObj), e => e.Entry.Competitors[0].ForenameSurname.Surname);
            Array.Sort(names);
            Assert.Equal(new[] { "Berg", "Dahl" }, names);
        }

        /// <summary>
        /// The MapRun results of the event named are matched to the entries by name, and their punches are saved on
        /// the entry's card; saving a punch asks for a licence, so behind the licence check the save of the matched
        /// entry's punches is refused, and a runner with no entry is reported as not found.
        /// </summary>
        [Fact]
        public void MapRunReaderMatchesTheEventsResultsToTheEntriesAndSavesTheirPunchesOnlyBehindTheLicenceCheck()
        {
            Event eventObj = h.CreateEvent("Park Run");
            h.Sql("UPDATE Event SET UseNonDownloadData = " + (int)UseNonDownloadData.Yes + " WHERE ID = '" + eventObj.ID + "'");
            eventObj = CombinedEvent.GetById(h.Db, eventObj.CombinedEvent.ID).Events[0];
            Class classObj = h.AddCourse(eventObj, "Score");
            EntryEvent ann = h.AddEntry(eventObj, classObj, "Ann", "Lee", 2001234);
            web.State.Write("[{\"Firstname\":\"Ann\",\"Surname\":\"Lee\",\"StartPunchTimeLocal\":\"10:15:00\",\"FinishPunchTimeLocal\":\"10:55:00\","
                + "\"TotalTimeSecs\":2400,\"punchControlIds\":[\"31\",\"32 (Extra)\"],\"punchTimeAfterStartSecs\":[754,1500]},"
                + "{\"Firstname\":\"Zed\",\"Surname\":\"Nobody\",\"StartPunchTimeLocal\":\"10:20:00\",\"FinishPunchTimeLocal\":\"10:40:00\","
                + "\"TotalTimeSecs\":1200,\"punchControlIds\":[\"31\"],\"punchTimeAfterStartSecs\":[600]}]", "maprun", "Park%20Run%202026.json");
            h.App.WriteIniSetting("MapRunApiUrl", web.Server.Url + "resultsGetPublicForEventv2");
            var view = h.Make(() => new MapRunApiReaderView(h.App, h.EventHost(eventObj)));
            Assert.True((bool)h.Call(view, "CanShowView"));
            h.Open(view);
            var log = (LogWindow)SiTimingViewHarness.Field(view, "logWindow");
            h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(view, "mapRunEventName")).Value = "Park Run 2026");

            h.Call(view, "Refresh", false);

            string shown = h.WaitForText(() => log.Value, "Ann Lee FAILED: Cannot save NonDownloadPunch as no licence.");
            Assert.Contains("Zed Nobody not found", shown);
            Assert.Empty(EntryEvent.GetById(eventObj, ann.ID).SiCards[0].PunchesNonDownload(true));
        }
    }
}
