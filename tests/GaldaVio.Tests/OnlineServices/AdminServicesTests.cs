// 014 SiTiming: the admin services under the admin base URL (version check, online results loader) run
// against the online services stand-in (stubs/WebServices), reached through the development build's admin URL
// override (ini AdminBaseUrlOverride, as LocalOptionsView writes it). The licence row is written with a key that
// LicenceDetails refuses and the views are opened behind the licence check (Harness.cs); the stand-in's clubs list
// holds that club and key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVioTests.SiTimingViews;
using Xunit;

namespace GaldaVioTests.OnlineServices
{
    [Collection("Database")]
    public class OnlineServices_AdminServicesTests : IDisposable
    {
        private const string Club = "Fell Club";
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly StandIn standIn = new StandIn(Club, "NOT-A-VALID-KEY");

        public OnlineServices_AdminServicesTests()
        {
            h.Ui(() => h.App.WriteIniSetting(SiTiming.AdminBaseUrlOverrideIniFileSetting, standIn.Url));
        }

        public void Dispose()
        {
            h.Dispose();
            standIn.Dispose();
        }

        private VersionCheckView OpenVersionCheck(Event eventObj)
        {
            var view = h.Make(() => new VersionCheckView(h.App, h.EventHost(eventObj)));
            // The view needs no licence: the program opens it itself.
            h.Ui(() => h.App.OpenView(view));
            return view;
        }

        private string Shown(object view, string field)
        {
            return h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(view, field)).Value);
        }

        [Fact]
        public void VersionCheckShowsTheLatestVersionHeldAndTheAutomaticCheckPostsTheUsageReport()
        {
            standIn.Write("12.3.4.5\n", "newversioncheck", "SiTiming.txt");
            h.WriteLicence(Club);
            Event eventObj = h.CreateEvent("Spring Cup");
            VersionCheckView view = OpenVersionCheck(eventObj);

            h.Call(view, "CheckForNewVersion");
            h.WaitForBackground();

            Assert.Equal("12.3.4.5", Shown(view, "versionLatest"));
            Assert.Equal("There is a new version available", h.Ui(() => ((DataLabel)SiTimingViewHarness.Field(view, "versionLatestMessage")).Text));
            Assert.Equal(new Version(12, 3, 4, 5), Singleton.GetSingleton(h.Db).LatestVersion);

            // The automatic check on opening a database, made every time by the development build's ini setting.
            h.Ui(() => h.App.WriteIniSetting(SiTiming.DoNewVersionCheckAlwaysIniFileSetting, "true"));
            h.Ui(() => h.App.CheckForUpdates(view, false));
            h.WaitForBackground();

            string[] reports = standIn.Files("newversioncheck", "reports", Club);
            Assert.Single(reports);
            Assert.EndsWith("-UsageReport.txt", reports[0]);
            Assert.Contains("Spring Cup - ", standIn.Read("newversioncheck", "reports", Club, reports[0]));
        }

        [Fact]
        public void VersionCheckWithAKeyTheServiceDoesNotKnowShowsItsRefusal()
        {
            standIn.Write("12.3.4.5\n", "newversioncheck", "SiTiming.txt");
            h.WriteLicence(Club, "WRONG-KEY");
            VersionCheckView view = OpenVersionCheck(h.CreateEvent("Spring Cup"));

            h.Call(view, "CheckForNewVersion");
            h.WaitForBackground();

            Assert.Contains(h.Messages(), message => message.EndsWith("ERROR: Club 'Fell Club' with this key is not known to this service."));
            Assert.Equal(string.Empty, Shown(view, "versionLatest"));
        }

        [Fact]
        public void OnlineResultsFolderGetsItsHoldingPageThenTheEventsResultsAndIsListedAndDeleted()
        {
            h.WriteLicence(Club);
            Event eventObj = h.CreateEvent("Spring Cup");
            h.AddEntry(eventObj, h.AddCourse(eventObj, "Blue"), "Ann", "Lee", 1001);
            string year = Date.Today.Year.ToString();

            // Add New Folder in Online Results Maintenance: the holding page.
            var maintenance = h.Make(() => new OnlineResultsMaintenanceView(h.App, h.EventHost(eventObj)));
            h.Open(maintenance);
            var addFolder = (GaldaVio.WinBase.View)((System.Collections.IList)SiTimingViewHarness.Field(maintenance, "navigationItems"))[0];
            h.Open(addFolder);
            h.Ui(() =>
            {
                ((TextBoxText)SiTimingViewHarness.Field(addFolder, "folderName")).Value = "spring-cup";
                ((TextBoxText)SiTimingViewHarness.Field(addFolder, "firstTitle")).Value = "Spring Cup";
            });
            h.Call(addFolder, "WriteFile");
            h.AnswerYes();
            Assert.Contains("<title>Spring Cup - Results</title>", standIn.Read("resultsloader", Club, year, "spring-cup", "index.html"));

            // HTML Results, loaded online to that folder: the listing gives the folder and the page it holds.
            var export = h.Make(() => new HTMLExportView(h.App, h.EventHost(eventObj)));
            h.Open(export);
            object control = SiTimingViewHarness.Field(export, "loadOnlineControl");
            Func<LoadOnlineControl<DataTableCacheGetEvent>.FolderData[]> list = () =>
            {
                List<string> lines = new List<string>();
                Assert.True(h.Ui(() => ((LoadOnlineControl<DataTableCacheGetEvent>)control).CallWebService(OnlineResultsCommand.ListFolders, null, null, null, reader =>
                {
                    while (!reader.EndOfStream) lines.Add(reader.ReadLine());
                })));
                Assert.Equal(4, lines.Count);
                return new[] { new LoadOnlineControl<DataTableCacheGetEvent>.FolderData(lines[0], lines[1], lines[2], new ConnectionString(lines[3])) };
            };
            var holding = list();
            Assert.Equal("Spring Cup - Results", holding[0].Title);
            Assert.Equal(OnlineResultsPageStatus.Holding.ToString(), holding[0].GetMetaTag(OnlineResultsMetaTag.PageStatus));
            Assert.Equal(standIn.Url + "results/Fell%20Club/" + year + "/spring-cup/", holding[0].FullUrl);

            // Choosing "load online" lists the folders, which a licence without online downloading leaves empty; the
            // listing is then shown for choice (the page holds no event id yet, so none is picked) and the folder chosen.
            h.Ui(() =>
            {
                object uploadType = SiTimingViewHarness.Field(export, "uploadType");
                uploadType.GetType().GetProperty("Value").SetValue(uploadType, Enum.Parse(uploadType.GetType().GetGenericArguments()[0], "LoadOnline"));
            });
            h.Call(export, "LoadOnlineShowFoldersYears", new object[] { holding });
            h.Ui(() => ((DropDownList<LoadOnlineControl<DataTableCacheGetEvent>.FolderData>)SiTimingViewHarness.Field(export, "onlineFoldersYear")).Value = holding[0]);
            h.Call(export, "DoExport");

            Assert.Contains("index.html", standIn.Files("resultsloader", Club, year, "spring-cup"));
            var loaded = list();
            Assert.Equal(eventObj.CombinedEvent.ID.ToString(), loaded[0].GetMetaTag(OnlineResultsMetaTag.EventID));
            Assert.Equal("Spring Cup", loaded[0].GetMetaTag(OnlineResultsMetaTag.EventName));
            // The export picks the folder of its own event from the listing.
            h.Call(export, "LoadOnlineShowFoldersYears", new object[] { loaded });
            Assert.Equal("spring-cup", h.Ui(() => ((DropDownList<LoadOnlineControl<DataTableCacheGetEvent>.FolderData>)SiTimingViewHarness.Field(export, "onlineFoldersYear")).Value.Folder));

            // Delete Folder in the folder's view.
            h.Open(maintenance);
            object folderView = SiTimingViewHarness.Field(maintenance, "drillDownView");
            h.Ui(() => folderView.GetType().GetProperty("Folder").SetValue(folderView, new LoadOnlineControl<DataTableCacheGetSingleton>.FolderData(loaded[0].Folder, loaded[0].FullUrl, loaded[0].Title, new ConnectionString())));
            h.Call(folderView, "Delete");
            h.AnswerYes();
            Assert.False(Directory.Exists(Path.Combine(standIn.Folder, "resultsloader", Club, year, "spring-cup")));
        }
    }
}
