// 014 SiTiming: the event and course settings views that the menus open (Modify Event,
// Courses, a course variant), each opened on an event the test writes into the stand-in database, and its
// one job checked in the database. Uses Harness.cs.
using System;
using System.Collections;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    /// <summary>
    /// Tests in the "Database" collection never run in parallel with each other, because they share
    /// one database.
    /// </summary>
    [Collection("Database")]
    public class SiTimingViews_EventSettingsTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        [Fact]
        public void SetReplicationSavesTheChosenModeOnTheCombinedEvent()
        {
            Event eventObj = h.CreateEvent("Replicated");
            var view = h.Make(() => new SetReplicationView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            // The mode is set in its own UI call before Save, so Save reads the chosen value.
            h.Ui(() => ((DropDownList<ReplicationMode>)SiTimingViewHarness.Field(view, "replicationMode")).Value = ReplicationMode.AllTwoWay);
            h.Ui(() => view.Save());

            // The combined event is re-read by ID, so the mode checked is the one in the database.
            CombinedEvent saved = CombinedEvent.GetById(h.Db, eventObj.CombinedEvent.ID);
            Assert.Equal(ReplicationMode.AllTwoWay, saved.ReplicationMode);
            // AllTwoWay is expected to count as pull-down replication as well.
            Assert.True(saved.IsPullDownReplication);
        }

        /// <summary>
        /// The layout is saved on the event, and saving an event asks for a licence: with none the
        /// layout is refused, and the refusal is what the log shows.
        /// </summary>
        [Fact]
        public void SetCertificateSavesTheLayoutOnlyBehindTheLicenceCheck()
        {
            Event eventObj = h.CreateEvent("Certificates");
            var view = h.Make(() => new SetCertificateView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            var layout = (XmlEditor<GaldaVio.SiTimingBase.CertificateLayout.CertificateLayout>)SiTimingViewHarness.Field(view, "certificateLayout");
            h.Ui(() => layout.Value = "<CertificateLayout Landscape=\"true\" />");
            // Only the log written during Save is captured, so the refusal message comes from this
            // save.
            string log = h.LogWrittenBy(() => h.Ui(() => view.Save()));

            Assert.Contains("Cannot save Event as no licence.", log);
            // With the save refused, the raw layout on the re-read event is null or empty.
            Assert.True(string.IsNullOrEmpty(CombinedEvent.GetById(h.Db, eventObj.CombinedEvent.ID).Events[0].CertificateLayoutRaw));
        }

        [Fact]
        public void UKOLOverridePutsTheRankingClassOnTheChosenCourse()
        {
            // The event takes the British Orienteering standard membership type, and the rows
            // below are expected to include M21.
            Event eventObj = h.CreateEvent("Ranking", configure: combinedEvent =>
                combinedEvent.MembershipTypes = new[] { MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.BritishOrienteering) });
            Course blue = h.AddCourse(eventObj, "Blue").Course;
            Course brown = h.AddCourse(eventObj, "Brown").Course;
            var view = h.Make(() => new UKOLOverrideView(h.App, h.EventHost(eventObj)));
            h.Open(view);

            h.Ui(() =>
            {
                // If no row has ukolClassName M21, nothing is changed and the first check after
                // Save fails.
                foreach (object row in (IList)SiTimingViewHarness.Field(view, "rows"))
                {
                    if ((string)SiTimingViewHarness.Field(row, "ukolClassName") == "M21")
                    {
                        ((DropDownList<Course>)SiTimingViewHarness.Field(row, "overrideCourse")).Value = brown;
                    }
                }
            });
            h.Ui(() => view.Save());

            Assert.True(Course.GetById(eventObj, brown.ID).ContainsUKOLClass("M21"));
            Assert.False(Course.GetById(eventObj, blue.ID).ContainsUKOLClass("M21"));
            // The helper must resolve M21 to Brown, the course chosen over the one that had no
            // override.
            Assert.Equal("Brown", new UKOLHelper(eventObj).GetCourseToUse("M21").Name);
        }

        [Fact]
        public void ScorePointsSavesThePointsOfEachControl()
        {
            Event eventObj = h.CreateEvent("Score");
            // The course is scored by points, so its controls take score points.
            Course course = h.AddCourse(eventObj, "Score 60", ResultMethod.Points).Course;
            ControlMaster control31 = h.AddControlMaster(eventObj, 31);
            h.AddCourseControl(Course.GetById(eventObj, course.ID).Variants[0], control31, 1);
            // The variant is re-read after the control is added, so the view gets a row for
            // control 31.
            CourseVariant variant = Course.GetById(eventObj, course.ID).Variants[0];
            var view = h.Make(() => new ScorePointsView(h.App, h.CourseVariantHost(variant)));
            h.Open(view);

            h.Ui(() =>
            {
                // The variant has one control, so row 0 is control 31.
                object row = ((IList)SiTimingViewHarness.Field(view, "rows"))[0];
                ((TextBoxInteger)SiTimingViewHarness.Field(row, "scorePoints")).Value = 30;
            });
            h.Ui(() => view.Save());

            // The course is re-read by ID, so the points checked are the saved ones.
            CourseControl saved = Course.GetById(eventObj, course.ID).Variants[0].Controls[0];
            Assert.Equal("31", saved.ControlMaster.PublishedCode);
            Assert.Equal(30, saved.ScorePoints);
        }
    }
}
