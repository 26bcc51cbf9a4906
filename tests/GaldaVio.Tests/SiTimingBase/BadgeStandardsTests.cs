// 015 SiTimingBase: result jobs of the 015 model that were put right, on a database set up as the
// views' harness does.
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVioTests.SiTimingViews;
using Xunit;

namespace GaldaVio.Tests.SiTimingBase
{
    [Collection("Database")]
    public class BadgeStandardsTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        /// <summary>
        /// Badge standards for a British Orienteering event whose courses have no length: M21L borrows the
        /// M21E times, the scaling by course length cannot be made, so M21L is reported and left out
        /// and M21E still gets its standards (the print and HTML results jobs call this).
        /// </summary>
        [Fact]
        public void BadgeStandardsLeaveOutAClassWhoseCourseLengthIsMissing()
        {
            Event eventObj = h.CreateEvent("Badge", configure: combinedEvent =>
                combinedEvent.MembershipTypes = new[] { MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.BritishOrienteering) });
            h.AddDownloadControl(eventObj);
            ControlMaster[] masters = { h.AddControlMaster(eventObj, 1, StationMode.Start), h.AddControlMaster(eventObj, 31), h.AddControlMaster(eventObj, 2, StationMode.Finish) };
            int card = 1001;
            foreach (string name in new[] { "M21E", "M21L" })
            {
                Class classObj = h.AddCourse(eventObj, name);
                CourseVariant variant = Course.GetById(eventObj, classObj.Course.ID).Variants[0];
                h.AddCourseControl(variant, masters[0], 0);
                h.AddCourseControl(variant, masters[1], 1);
                h.AddCourseControl(variant, masters[2], 1000);
                EntryEvent runner = h.AddEntry(eventObj, Class.GetById(eventObj, classObj.ID), "Ann", name, card);
                h.Run(t =>
                {
                    Competitor competitor = runner.Entry.Competitors[0];
                    competitor.SetMembershipNumber(eventObj.CombinedEvent.MembershipTypes[0], card.ToString());
                    competitor.Save(t);
                });
                h.AddReadout(runner, SiTimingViewHarness.Punch(card, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(card, 31, StationMode.Control, 10, 5),
                    SiTimingViewHarness.Punch(card, 2, StationMode.Finish, 10, 30), SiTimingViewHarness.Punch(card, 10, StationMode.RDO, 10, 40));
                card++;
            }

            List<string> errors = new List<string>();
            BadgeCalcHelper.BadgeStandardClass[] standards = BadgeCalcHelper.GetBadgeStandards(eventObj, false, errors.Add);

            Assert.Equal(new[] { "M21E" }, standards.Select(standard => standard.Class.Name).ToArray());
            Assert.Contains("No course length M21L.", errors);
        }
    }
}
