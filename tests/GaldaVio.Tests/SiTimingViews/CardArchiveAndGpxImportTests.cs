// 014 SiTiming: the card archive and control master jobs whose faults a run showed: a lost card
// is archived with its number, a folded membership type keeps its records, and a GPX waypoint without a
// name does not stop the import. Uses Harness.cs.
using System;
using System.IO;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    /// <summary>
    /// Tests in the "Database" collection never run in parallel with each other, because they share
    /// one database.
    /// </summary>
    [Collection("Database")]
    public class SiTimingViews_CardArchiveAndGpxImportTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void AddCardArchiveSavesALostCardWithTheNumberEntered()
        {
            var view = h.Make(() => new AddCardArchiveView(h.App, h.SingletonHost()));
            h.Open(view);

            h.Ui(() =>
            {
                ((DropDownList<CardArchiveStatus>)SiTimingViewHarness.Field(view, "status")).Value = CardArchiveStatus.LostOwned;
                // The status is set first, and the test relies on the card number box being
                // visible with LostOwned.
                var number = (TextBoxCardNumber)SiTimingViewHarness.Field(view, "cardNumber");
                Assert.True(number.Visible);
                number.Value = 2001234;
                ((ForenameSurnameControl)SiTimingViewHarness.Field(view, "forenameSurname")).Value = new ForenameSurname("Ann", "Lee");
                h.App.DoAction(WinAction.Save);
            });

            // The card is looked up in the database by the number typed, so a save that never
            // reached the database fails here.
            CardArchive saved = CardArchive.FindByCardNumber(h.Db, 2001234);
            Assert.True(saved != null, string.Join(" | ", h.Messages()));
            Assert.Equal(CardArchiveStatus.LostOwned, saved.Status);
        }

        [Fact]
        public void MembershipTypesSavedWithACustomTypeFoldedKeepItsRecords()
        {
            // The same config object is saved as the custom type and later used to find its
            // records.
            MembershipTypeConfig club = new MembershipTypeConfig { Name = "Club" };
            h.Run(t =>
            {
                Singleton singleton = Singleton.GetSingleton(h.Db);
                singleton.CardArchiveMembershipTypesCustom = new[] { club };
                singleton.Save(t);
                CardArchive card = new CardArchive(h.Db, 2001234);
                card.Status = CardArchiveStatus.Owned;
                card.ForenameSurname = new ForenameSurname("Ann", "Lee");
                card.Save(t);
                // The membership names its type by the string "Club", matching the custom type's
                // Name.
                new CardArchiveMembership(card, "Club") { MembershipNumber = "42" }.Save(t);
            });
            var view = h.Make(() => new CardArchiveMembershipTypesView(h.App, h.SingletonHost()));
            h.Open(view);

            // The custom type comes after the standard ones; Hide only folds it away.
            object row = h.Ui(() => ((System.Collections.IList)SiTimingViewHarness.Field(view, "membershipTypes")).Cast<object>().Last(r => SiTimingViewHarness.Field(r, "visible").Equals(true)));
            h.Call(row, "HideShow");
            // Save runs after the row is folded, so what is saved is the folded state.
            h.Ui(() => view.Save());

            // A folded type stays in the custom list under its name, and its one record stays with
            // it.
            Assert.Equal(new[] { "Club" }, Singleton.GetSingleton(h.Db).CardArchiveMembershipTypesCustom.Select(t => t.Name));
            Assert.Single(CardArchive.FindAllByMembershipType(h.Db, club));
        }

        [Fact]
        public void ImportGpxWaypointsSkipsAWaypointWithoutANameAndImportsTheRest()
        {
            Event eventObj = h.CreateEvent("Waypoints");
            // A fresh GUID file name keeps runs apart, and the finally block removes the file even
            // when the import throws.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".gpx");
            // The first waypoint has a desc but no name; only the second, named 31, should become
            // a control.
            File.WriteAllText(file, "<gpx xmlns=\"http://www.topografix.com/GPX/1/1\" version=\"1.1\" creator=\"test\">" +
                "<wpt lat=\"54.5\" lon=\"-3.1\"><desc>Unnamed</desc></wpt><wpt lat=\"54.6\" lon=\"-3.2\"><name>31</name></wpt></gpx>");
            try
            {
                var view = h.Make(() => new ImportGPXControlMastersView(h.App, h.EventHost(eventObj)));
                h.Open(view);
                h.Ui(() => ((TextBoxBrowseFile)SiTimingViewHarness.Field(view, "filename")).Value = file);
                // The read is called directly, after the file name is set on the UI thread.
                h.Call(view, "OutputReadFile");
            }
            finally
            {
                File.Delete(file);
            }

            // The event is re-read through its combined event, so the check sees what was saved
            // rather than the object in memory.
            Assert.NotNull(CombinedEvent.GetById(h.Db, eventObj.CombinedEvent.ID).Events[0].GetControlMasterByPublishedCode("31"));
        }
    }
}
