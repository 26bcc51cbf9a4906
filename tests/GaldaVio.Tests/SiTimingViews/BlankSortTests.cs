// 014/015 SiTiming: the views whose "Sort by" starts blank (Manual Values for an
// event, the safety check's list of one control) open on several entries, blank sort first, then each
// order chosen. Uses Harness.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    [Collection("Database")]
    public class SiTimingViews_BlankSortTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        /// <summary>
        /// Cat, Ann and Bob (bibs 2, 3, 1), Ann with two runs, the database returning her second first.
        /// A blank sort leaves the entries as the database gives them; Name and Bib Number order them as
        /// named, one entry's runs in run order (the sorter's tie-break).
        /// </summary>
        [Fact]
        public void ManualValuesOpensUnsortedThenSortsByEachChoice()
        {
            Event eventObj = h.CreateEvent("Values", configure: c => c.BibNumberTypeEntry =
                new GaldaVio.SiTimingBase.BibNumberTypeConfig.BibNumberTypeConfig { Label = "Bib Number", ShortLabel = "Bib", Numeric = true });
            // Two runs an entry; the event row is licence-checked, so it is written directly.
            h.Sql("UPDATE Event SET MaximumCoursesPerEntry = 2");
            eventObj = CombinedEvent.GetById(h.Db, eventObj.CombinedEvent.ID).Events[0];
            Class blue = h.AddCourse(eventObj, "Blue");
            Entry ann = null;
            foreach (string[] entrant in new[] { new[] { "Cat", "Clark", "2" }, new[] { "Ann", "Adams", "3" }, new[] { "Bob", "Brown", "1" } })
            {
                Entry entry = h.AddEntry(eventObj, blue, entrant[0], entrant[1]).Entry;
                h.Run(t => { entry.BibNumberAndColour = new BibNumberAndColour(entrant[2], null); entry.Save(t); });
                if (entrant[0] == "Ann") ann = entry;
            }
            h.Run(t => { EntryEvent second = new EntryEvent(ann, new EntryEventKey(eventObj, 2)); second.Class = blue; second.Save(t); });
            // So the sorter's run-order tie-break has work to do: Ann's runs renumbered when the database gives run 1 first.
            Func<EntryEvent[]> stored = () => EntryEvent.GetAllEntriesOnEvent(eventObj);
            if (stored().First(e => e.Entry.ID == ann.ID).EntryOrder == 1)
                h.Sql("UPDATE EntryEvent SET EntryOrder = 3 - EntryOrder WHERE EntryID = '" + ann.ID + "'");

            var view = h.Make(() => new ManualValuesEventView(h.App, h.EventHost(eventObj)));
            h.Open(view);
            var sortBy = (DropDownList<EntryEvent.SortOrder[]>)SiTimingViewHarness.Field(view, "sortOrder");
            Func<List<string[]>> rows = () => h.GridRows((GridNoData)SiTimingViewHarness.Field(view, "manualValues"));
            Func<string> shown = () => string.Join(",", rows().Select(row => row[2] + " " + row[0] + " " + row[1]));

            Assert.False(h.Ui(() => sortBy.ValueSelected));
            Assert.Equal(stored().Select(e => e.Entry.NameForDisplay), rows().Select(row => row[0]));
            Assert.Equal(new[] { "Bib Number", "Name" }, sortBy.Data.Select(d => d.Text));
            h.Ui(() => sortBy.Value = sortBy.Data[1].Data);
            Assert.Equal("3 Ann Adams 1,3 Ann Adams 2,1 Bob Brown 1,2 Cat Clark 1", shown());
            h.Ui(() => sortBy.Value = sortBy.Data[0].Data);
            Assert.Equal("1 Bob Brown 1,2 Cat Clark 1,3 Ann Adams 1,3 Ann Adams 2", shown());
        }

        /// <summary>
        /// Three cards read out with control 31 (Cat 1001 at 10:20, Ann 1003 at 10:30, Bob 1002 at
        /// 10:10): the control's list opens with a blank sort on all three, then orders them as each
        /// choice names (no dates of birth, one course, one control: those fall back to punch time).
        /// </summary>
        [Fact]
        public void SafetyControlListOpensUnsortedThenSortsByEachChoice()
        {
            Event eventObj = h.CreateEvent("Safety");
            Class blue = h.AddCourse(eventObj, "Blue");
            ControlMaster control31 = h.AddControlMaster(eventObj, 31);
            h.AddDownloadControl(eventObj);
            foreach (object[] entrant in new[] { new object[] { "Cat", "Clark", 1001, 20 }, new object[] { "Ann", "Adams", 1003, 30 }, new object[] { "Bob", "Brown", 1002, 10 } })
            {
                int card = (int)entrant[2];
                h.AddReadout(h.AddEntry(eventObj, blue, (string)entrant[0], (string)entrant[1], card),
                    SiTimingViewHarness.Punch(card, 31, StationMode.Control, 10, (int)entrant[3]), SiTimingViewHarness.Punch(card, 10, StationMode.RDO, 11, 0));
            }

            // As Safety Summary's drill-down: the control chosen above the control's view.
            var host = h.EventHost(eventObj);
            var view = h.Make(() => { new DataTableCacheSetControlMaster<DataTableCacheGetEvent>(host, control31); return new SafetyControlView(h.App, host); });
            h.Open(view);
            var sortBy = (DropDownList<SafetyCard.SortOrder[]>)SiTimingViewHarness.Field(view, "sortBy");
            Func<string> shown = () => string.Join(",", h.GridRows((GridNoData)SiTimingViewHarness.Field(view, "grid")).Select(row => row[1]));

            Assert.False(h.Ui(() => sortBy.ValueSelected));
            Assert.Equal(new[] { "1001", "1002", "1003" }, shown().Split(',').OrderBy(card => card));
            var expected = new Dictionary<string, string>
            {
                { "Punch Time", "1002,1001,1003" }, { "SI-Card Number", "1001,1002,1003" }, { "Name", "1003,1002,1001" },
                { "Age", "1002,1001,1003" }, { "Course", "1002,1001,1003" }, { "Control", "1002,1001,1003" },
            };
            Assert.Equal(expected.Keys, sortBy.Data.Select(d => d.Text));
            foreach (var choice in sortBy.Data)
            {
                h.Ui(() => sortBy.Value = choice.Data);
                Assert.Equal(expected[choice.Text], shown());
            }
        }
    }
}
