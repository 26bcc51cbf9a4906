// 014 SiTiming: the entry views that View Entry opens, on an entry the test writes into
// the stand-in database. Uses Harness.cs.
using System;
using System.Collections.Generic;
using System.IO;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    [Collection("Database")]
    public class SiTimingViews_EntryTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void LostCardMarksTheEntrysCardLostSoTheSafetyCheckListsIt()
        {
            Event eventObj = h.CreateEvent("Lost Cards");
            Class classObj = h.AddCourse(eventObj, "Blue");
            EntryEvent entry = h.AddEntry(eventObj, classObj, "Ann", "Lee", 5001);
            h.AddEntry(eventObj, classObj, "Bob", "Hay", 5002);
            var view = h.Make(() => new LostCardView(h.App, h.EntryHost(entry)));
            h.Open(view);

            h.Ui(() => ((List<CheckBox>)SiTimingViewHarness.Field(view, "lostBroken"))[0].Value = true);
            h.Ui(() => view.Save());

            SiCard[] lost = EntryEvent.GetLostCardEntries(eventObj);
            Assert.Single(lost);
            Assert.Equal(5001, lost[0].CardNumber);
        }

        /// <summary>
        /// Adding a split saves a download punch, which asks for a licence: with none, the punch and
        /// the manual download made for it are refused together, and the refusal is what the log shows.
        /// </summary>
        [Fact]
        public void EditSplitsAddsAPunchOnlyBehindTheLicenceCheck()
        {
            Event eventObj = h.CreateEvent("Splits");
            Class classObj = h.AddCourse(eventObj, "Blue");
            ControlMaster control31 = h.AddControlMaster(eventObj, 31);
            EntryEvent entry = h.AddEntry(eventObj, classObj, "Ann", "Lee", 5001);
            var view = h.Make(() => new EditSplitsView(h.App, h.EntryHost(entry)));
            h.Open(view);

            h.Ui(() =>
            {
                ((DropDownList<ControlMaster>)SiTimingViewHarness.Field(view, "control")).Value = control31;
                ((TextBoxTime)SiTimingViewHarness.Field(view, "timeOfDay")).Value = new TimeSpan(10, 15, 0);
            });
            string log = h.LogWrittenBy(() => h.Call(view, "AddSplit"));

            Assert.Empty(Download.GetForCard(eventObj, 5001));
            Assert.Contains("Cannot save DownloadPunch as no licence.", log);
        }
    }
}
