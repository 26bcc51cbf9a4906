using System;
using System.Collections.Generic;
using System.IO;
using GaldaVio.Base;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace GaldaVioTests
{
    public class PrintPdfTests
    {
        private class TestApplication : Application
        {
            public override string Name { get { return "PrintTest"; } }
            protected override void LogException(Exception e, bool vocal) { throw e; }
        }

        /// <summary>
        /// A result-list style job: one group per course, one row per runner.
        /// </summary>
        private class CoursesPrint : StandardFormatPrintJob
        {
            private int[] runnersPerCourse;
            private bool newPagePerCourse;

            /// <summary>
            /// newPagePerCourse is what NewPageAfterEachGroup returns.
            /// </summary>
            public CoursesPrint(Application application, PrintJobParameters parameters, int[] runnersPerCourse, bool newPagePerCourse)
                : base(application, parameters)
            {
                this.runnersPerCourse = runnersPerCourse;
                this.newPagePerCourse = newPagePerCourse;
            }

            protected override string[] Titles { get { return new[] { "Test Event", "Results" }; } }
            protected override bool NewPageAfterEachGroup { get { return newPagePerCourse; } }

            protected override Group[] Groups
            {
                get
                {
                    List<Group> groups = new List<Group>();
                    for (int i = 0; i < runnersPerCourse.Length; i++)
                        groups.Add(new CourseGroup(this, "Course " + (i + 1), runnersPerCourse[i]));
                    return groups.ToArray();
                }
            }

            private class CourseGroup : StandardFormatGroup<CoursesPrint>
            {
                private int runners;
                /// <summary>
                /// The columns take positions 0, 1 and 2 in construction order. ColumnTitle,
                /// ColumnAlign and ColumnValue compare against those numbers.
                /// </summary>
                private Column Position, Name, Time;

                public CourseGroup(CoursesPrint printJob, string title, int runners) : base(printJob, title)
                {
                    this.runners = runners;
                    Position = new Column(columns);
                    Name = new Column(columns);
                    Time = new Column(columns);
                }

                protected override string ColumnTitle(int columnNo)
                {
                    // Any column that is neither Position nor Name is treated as Time.
                    return columnNo == Position.Number ? "Pos" : columnNo == Name.Number ? "Name" : "Time";
                }

                protected override Alignment ColumnAlign(int columnNo)
                {
                    return columnNo == Time.Number ? Alignment.Right : Alignment.Left;
                }

                protected override GroupRow[] Rows
                {
                    get
                    {
                        List<GroupRow> rows = new List<GroupRow>();
                        for (int i = 1; i <= runners; i++)
                            rows.Add(new RunnerRow(this, i));
                        return rows.ToArray();
                    }
                }

                private class RunnerRow : GroupRow<CourseGroup>
                {
                    private int position;

                    public RunnerRow(CourseGroup group, int position) : base(group) { this.position = position; }

                    public override string ColumnValue(int colNo)
                    {
                        if (colNo == Group.Position.Number) return position.ToString();
                        if (colNo == Group.Name.Number) return "Runner " + position;
                        // Each place adds 7 seconds to 30 minutes, so position 3 shows 00:30:21
                        // and times rise with position.
                        return TimeSpan.FromSeconds(1800 + 7 * position).ToString();
                    }
                }
            }
        }

        private static int PdfPageCount(int[] runnersPerCourse, bool newPagePerCourse)
        {
            using (MemoryStream pdf = new MemoryStream())
            {
                // The false argument keeps the stream open after printing, which is checked just
                // below.
                CoursesPrint job = new CoursesPrint(new TestApplication(), PrintJobParameters.CreateForPdfStream(new TestApplication(), pdf, false), runnersPerCourse, newPagePerCourse);
                job.Print();
                Assert.Empty(job.Errors);
                Assert.True(pdf.CanRead, "The PDF stream is left open for the caller.");
                // The stream is rewound so the reader starts at the first byte.
                pdf.Position = 0;
                // Import mode is enough to count pages.
                using (PdfDocument document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                    return document.PageCount;
            }
        }

        [Fact]
        public void ReportToPdfStreamBreaksPagesByGroupAndByLength()
        {
            // Three short courses share a page, or take one page each when asked.
            Assert.Equal(1, PdfPageCount(new[] { 5, 5, 5 }, false));
            Assert.Equal(3, PdfPageCount(new[] { 5, 5, 5 }, true));
            // A course too long for an A4 page goes on over as many pages as its rows need.
            int pages = PdfPageCount(new[] { 400 }, false);
            // Rows per page depend on fonts and margins, so only a range is asserted: 400 rows
            // over 4 to 8 pages is 50 to 100 rows a page.
            Assert.InRange(pages, 4, 8);
        }
    }
}
