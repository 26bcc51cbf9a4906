// 014 SiTiming: combined-event replication through the Replicator Web Service view (its Service URL kept
// under the ini key ReplicationServiceUrl), and Backup Event "Online" with Restore Event "WebServiceDownload" (their
// Service URL boxes), against the online services stand-in (stubs/WebServices); and where Copy Event, a backup
// restored at once, is offered. Two databases play two computers:
// the harness's own and a second one that the same program opens in its place. The views are opened behind the
// licence check (Harness.cs); where a choice is offered only with a licensed product (Online, WebServiceDownload),
// the test sets the choice as the view offers it under that product.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVioTests.SiTimingViews;
using Xunit;
using View = GaldaVio.WinBase.View;

namespace GaldaVioTests.OnlineServices
{
    [Collection("Database")]
    public class OnlineServices_ReplicationAndBackupTests : IDisposable
    {
        private const string Club = "Fell Club";
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();
        private readonly StandIn standIn = new StandIn(Club, "NOT-A-VALID-KEY");
        private static readonly string OtherName = "OnlineServices_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly ConnectionString other = new ConnectionString("server=127.0.0.1,5432;database=" + OtherName + ";uid=galdavio;pwd=galdavio");

        public void Dispose()
        {
            h.Dispose();
            try { Database.DropDatabase(other); } catch (Exception) { }
            standIn.Dispose();
        }

        /// <summary>The program closes its database and opens a new one in its place (the second computer's).</summary>
        private void OpenOtherDatabase()
        {
            h.Db.Close();
            Assert.True(h.Db.Open(other).WasDbNotExistException);
            Assert.Null(Database.CreateDatabase(other));
            Assert.True(h.Db.Open(other).HasOpened);
            h.Run(h.Db.MakeDatabaseUpToDate);
        }

        /// <summary>The record chain above a combined event's views: singleton, combined event.</summary>
        private Host<DataTableCacheGetCombinedEvent> CombinedEventHost(CombinedEvent combinedEvent)
        {
            return h.Ui(() =>
            {
                var noDatabase = new Host<DataTableCacheGetNoDatabase>(h.App, null);
                new DataTableCacheSetSingleton(noDatabase, Singleton.GetSingleton(h.Db));
                var singleton = new Host<DataTableCacheGetSingleton>(h.App, noDatabase);
                new DataTableCacheSetCombinedEvent(singleton, combinedEvent);
                return new Host<DataTableCacheGetCombinedEvent>(h.App, singleton);
            });
        }

        private string Log(View view, string field)
        {
            return h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(view, field)).Value);
        }

        private void AddCompetitor(CombinedEvent combinedEvent, string forename, string surname)
        {
            h.Run(t =>
            {
                Entry entry = new Entry(combinedEvent);
                entry.Save(t);
                Competitor competitor = new Competitor(entry, 1);
                competitor.ForenameSurname = new ForenameSurname(forename, surname);
                competitor.Save(t);
            });
        }

        private ReplicationViewWebService OpenReplication(CombinedEvent combinedEvent)
        {
            var view = h.Make(() => new ReplicationViewWebService(h.App, CombinedEventHost(combinedEvent), true));
            h.Open(view);
            return view;
        }

        /// <summary>Replication runs (as the timer's) until the last one did nothing more.</summary>
        private void Replicate(ReplicationViewWebService view, string until)
        {
            for (int run = 0; run < 10 && !Log(view, "logWindow").Contains(until); run++)
            {
                h.Call(view, "Replicate", false);
                h.WaitForBackground();
            }
            Assert.Contains(until, Log(view, "logWindow"));
        }

        [Fact]
        public void ChangePushedUpFromOneDatabaseIsPulledDownIntoTheOther()
        {
            h.Ui(() => h.App.WriteIniSetting("ReplicationServiceUrl", standIn.Url + "home/combinedevent/replication.service"));
            CombinedEvent here = h.CreateEvent("Relay Cup", configure: c => c.ReplicationMode = ReplicationMode.AllTwoWay).CombinedEvent;
            // The other computer holds the same combined event, restored from this one's backup (its events are rows
            // whose save is licence-checked: left out).
            ReplicationRecord backup = here.Backup();
            backup.ReplicationRecord1 = null;
            AddCompetitor(here, "Ann", "Lee");

            ReplicationViewWebService push = OpenReplication(here);
            Replicate(push, "Nothing to pull down.");
            int pushed = ReplicationQueue.GetStatistic(here, ReplicationQueue.Statistic.Sent);
            Assert.True(pushed > 0);
            Assert.Equal(pushed, standIn.Files("replication", here.ID.ToString()).Length);

            OpenOtherDatabase();
            DataTable.Restore(h.Db, h.Db.GetCollections(CombinedEvent.RestoreType.WholeEvent), new[] { backup }, e => throw e);
            CombinedEvent there = CombinedEvent.GetById(h.Db, here.ID);
            Assert.Empty(Entry.GetByCompetitorNameExact(there, new ForenameSurname("Ann", "Lee")));

            ReplicationViewWebService pull = OpenReplication(there);
            Replicate(pull, "Nothing to pull down.");

            Assert.Single(Entry.GetByCompetitorNameExact(there, new ForenameSurname("Ann", "Lee")));
            Assert.Equal(pushed, ReplicationQueue.GetStatistic(there, ReplicationQueue.Statistic.Received));
            Assert.Equal(pushed, ReplicationQueue.GetLastQueueOrder(there));
        }

        /// <summary>Copy Event (a backup restored as a new combined event): a combined event is copied whole from its overview, not from one of its events.</summary>
        [Fact]
        public void CombinedEventIsCopiedFromItsOverviewNotFromItsEvents()
        {
            h.WriteLicence(Club);
            Event eventObj = h.CreateEvent("Spring Cup", configure: c => c.IsSingleEvent = false);
            Func<View, string[]> actions = view => h.Ui(() => Array.ConvertAll((View.Action[])typeof(View).GetProperty("Actions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view), a => a.Name));
            var overview = h.Make(() => new CombinedEventView(h.App, CombinedEventHost(eventObj.CombinedEvent), null));
            h.Ui(() => new DataTableCacheSetEvent<DataTableCacheGetCombinedEvent>(overview, eventObj));
            Assert.Contains("Copy Combined Event", actions(overview));
            Assert.DoesNotContain("Copy Combined Event", actions((View)SiTimingViewHarness.Field(overview, "eventView")));
        }

        [Fact]
        public void BackupLoadedOnlineIsRestoredInTheOtherDatabaseFromTheDownload()
        {
            h.WriteLicence(Club);
            Event eventObj = h.CreateEvent("Spring Cup");
            CombinedEvent combinedEvent = eventObj.CombinedEvent;
            AddCompetitor(combinedEvent, "Ann", "Lee");

            var backup = h.Make(() => new BackupCombinedEventView(h.App, CombinedEventHost(combinedEvent), true));
            h.Open(backup);
            Action write = () =>
            {
                h.Call(backup, "WriteFile");
                h.WaitForBackground();
            };
            h.Ui(() =>
            {
                var destination = (DropDownList<bool>)SiTimingViewHarness.Field(backup, "loadOnline");
                destination.Data = new[] { new DropDownList<bool>.DropDownListData("Local", false), new DropDownList<bool>.DropDownListData("Online", true) };
                destination.Value = true;
                ((TextBoxText)SiTimingViewHarness.Field(backup, "serviceURL")).Value = standIn.Url + "home/backupload.service";
            });
            write();
            Assert.Contains("Backup complete.", Log(backup, "log"));
            Assert.Contains("Ann", standIn.Read("backup", Club, combinedEvent.ID + ".xml"));

            // Once loaded the event is replaced by a new backup only when the replacement box stays ticked.
            h.Ui(() => ((CheckBox)SiTimingViewHarness.Field(backup, "replacement")).Value = false);
            write();
            Assert.Contains("Event " + combinedEvent.ID + " is already held online: tick the replacement box to replace it.", Log(backup, "log"));

            OpenOtherDatabase();
            // Its licence row, written as the harness writes it, with a key that LicenceDetails refuses.
            LicenceCheckedRows.Insert(OtherName, "Licence", "ID", Guid.NewGuid(), "Club", Club, "LicenceKey", "NOT-A-VALID-KEY", "Active", (short)1);
            h.Db.Close();
            Assert.True(h.Db.Open(other).HasOpened);
            DataTable[] restoredRecords = null;
            var restore = h.Make(() => new RestoreEventView(h.App, CombinedEventHost(combinedEvent), records => restoredRecords = records));
            h.Open(restore);
            h.Ui(() =>
            {
                object source = SiTimingViewHarness.Field(restore, "source");
                Type sourceType = source.GetType().GetGenericArguments()[0];
                Array sources = Array.CreateInstance(sourceType, 1);
                sources.SetValue(Enum.Parse(sourceType, "WebServiceDownload"), 0);
                source.GetType().GetMethod("SetDataDirect").Invoke(source, new object[] { sources });
                source.GetType().GetProperty("Value").SetValue(source, sources.GetValue(0));
                ((TextBoxText)SiTimingViewHarness.Field(restore, "serviceURL")).Value = standIn.Url + "home/combinedevent/backupdownload.service";
                ((TextBoxText)SiTimingViewHarness.Field(restore, "combinedEventId")).Value = combinedEvent.ID.ToString();
                ((CheckBox)SiTimingViewHarness.Field(restore, "wholeEvent")).Value = true;
                ((DropDownList<DeleteHelper.RestoreType>)SiTimingViewHarness.Field(restore, "restoreType")).Value = DeleteHelper.RestoreType.DeleteThenInsertLazy;
            });
            h.Call(restore, "ReadFile");
            h.AnswerYes();
            h.WaitForBackground();

            // The combined event and its entries are restored; the event's own row is refused, as its save is licence-checked.
            Assert.Single(restoredRecords);
            CombinedEvent restored = CombinedEvent.GetById(h.Db, combinedEvent.ID);
            Assert.Equal("Spring Cup", restored.Name);
            Assert.Single(Entry.GetByCompetitorNameExact(restored, new ForenameSurname("Ann", "Lee")));
            Assert.Contains("1 " + restored.ReadableTableName + " restored.", Log(restore, "logWindow"));
            Assert.Contains("Cannot save Event as no licence expiry.", Log(restore, "logWindow"));
        }
    }
}
