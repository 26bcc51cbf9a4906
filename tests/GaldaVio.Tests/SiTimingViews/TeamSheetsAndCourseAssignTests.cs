// 014 SiTiming: views that failed on plain input (PDF All Team Sheets Event, Autosend/SRR
// Course Assign). Uses Harness.cs.
using System;
using System.IO;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    /// <summary>
    /// This class shares the "Database" collection, so it does not run in parallel with the report
    /// tests.
    /// </summary>
    [Collection("Database")]
    public class SiTimingViews_TeamSheetsAndCourseAssignTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        /// <summary>With no team sheet to print, the PDF file is still written.</summary>
        [Fact]
        public void PdfAllTeamSheetsEventWritesTheFileWhenNoSheetIsDue()
        {
            // A freshly created event has no entries, so no team sheet is due.
            var view = h.Make(() => new PdfAllTeamResultSheetsEventView(h.App, h.EventHost(h.CreateEvent("Sheets"))));
            h.Open(view);
            // A new GUID for each run keeps the output file apart from any other file in the temp
            // folder.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            h.Ui(() => ((TextBoxBrowseFile)SiTimingViewHarness.Field(view, "file")).Value = file);
            // The log written during the action is kept as the assertion message. The file is
            // checked only after background work has ended.
            string log = h.LogWrittenBy(() => { h.Ui(() => h.App.DoAction(WinAction.WriteFile)); h.WaitForBackground(); });
            // Checking the file's header, and not only that it exists, shows a PDF was written.
            Assert.True(File.Exists(file) && File.ReadAllText(file).StartsWith("%PDF"), log);
            File.Delete(file);
        }

        /// <summary>A course whose two variants share the identifier control still assigns that course.</summary>
        [Fact]
        public void AutosendCourseAssignTakesAnIdentifierControlSharedByACoursesVariants()
        {
            Event eventObj = h.CreateEvent("Autosend");
            Course course = h.AddCourse(eventObj, "Blue").Course;
            ControlMaster identifier = h.AddControlMaster(eventObj, 31);
            // The course keeps its first variant as "A" and gains a second, "B".
            h.Run(t =>
            {
                course.Variants[0].VariantName = "A";
                new CourseVariant(course).VariantName = "B";
                course.SaveAndVariants(t);
                // Both variants get the same control 31 at number 1, marked as the identifier
                // control.
                foreach (CourseVariant variant in course.Variants)
                {
                    CourseControl control = new CourseControl(variant, false);
                    control.ControlMaster = identifier;
                    control.Number = 1;
                    control.IdentifierControl = true;
                    control.Save(t);
                }
            });
            var view = h.Make(() => new ReadAutoSendCourseAssignView(h.App, h.EventHost(eventObj)));
            // A null error means the view accepts the shared identifier and can open.
            Assert.Null(h.Call(view, "CanOpenViewError"));
        }
    }
}
