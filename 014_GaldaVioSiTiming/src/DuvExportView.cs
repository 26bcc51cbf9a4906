/*
 * Writes the results of the current event to a new Excel file built from the bundled
 * DUV_Results_Template.xlsx. WriteFile validates the view and runs WriteExcelFile as a background
 * process. When it finishes, ExportFinished shows a message, and any exception goes to
 * Application.LogException. The header cells describe the event. Below them, one row per result
 * entry is filled course by course, and each field's worksheet column comes from the nested
 * Columns class. The view is only offered for events whose combined event uses the DUV special
 * results format.
 */
using OfficeOpenXml;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.IO;

namespace GaldaVio.SiTiming
{
    public class DuvExportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        private TextBoxBrowseFile file;

        public DuvExportView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            file = new TextBoxBrowseFile(this, false);
            file.Label = "File";
            file.SetFileExtension(".xlsx");

            Button write = new Button(this);
            write.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "DUV Export";
        }

        protected override bool CanShowView()
        {
            // Hidden unless the combined event has the DUV special results format turned on.
            bool canShow = base.CanShowView();

            // not if it's not combined with DUV
            if (!DataTableCacheGet.Event.CombinedEvent.GetSpecialResultsFormat(SpecialResultsFormats.DUV))
                canShow = false;

            return canShow;
        }

        /// <summary>
        /// Used for the header course cell and for every row's length or duration cell; the
        /// distance text takes priority and the course name is only a fallback.
        /// </summary>
        private string CourseName(Course course)
        {
            if (course.Distance != null)
                return MeasurementsHelper.MeasurementToString(course.Distance);
            else
                return course.Name;
        }

        /// <summary>
        /// Runs on a background process, so any exception here is handed to the error callback
        /// given in WriteFile rather than caught here.
        /// </summary>
        private void WriteExcelFile()
        {
            Event eventNow = DataTableCacheGet.Event;
            Columns cols = new Columns();

            // File.Create replaces any existing file at that path, and the workbook starts from
            // the template read from the application's resources.
            using (FileStream newFile = File.Create(file.Value))
            using (ExcelPackage excelFile = new ExcelPackage(newFile, GaldaVio.Base.Application.GetResourceStream("DUV_Results_Template.xlsx")))
            {
                ExcelWorksheet worksheet = excelFile.Workbook.Worksheets[1];

                // event data
                if (eventNow.CombinedEvent.IsSingleEvent)
                    worksheet.Cells[2, 3].Value = eventNow.CombinedEvent.Name;
                else
                    worksheet.Cells[2, 3].Value = eventNow.Name;
                worksheet.Cells[3, 3].Value = eventNow.Date;
                Course[] courses = Course.GetCoursesForEvent(eventNow);
                // The course cell is only filled when there is exactly one course; with several,
                // each row carries its own course instead.
                if (courses.Length == 1)
                    worksheet.Cells[4, 3].Value = CourseName(courses[0]);
                worksheet.Cells[5, 3].Value = Application.Name + " v" + Application.Version.ToString();

                // courses
                int rowNow = 9;
                foreach (Course course in courses)
                {
                    // entry event
                    foreach (EntryEvent entryEvent in EntryEvent.GetResults(course).ReturnValue)
                    {
                        for (int i = 0; i < cols.NumberColumns; i++)
                        {
                            // The position is written only when a position exists and has a
                            // result, so entries without one leave the cell empty.
                            if (entryEvent.Position != null && entryEvent.Position.GotResult)
                                worksheet.Cells[rowNow, cols.Position.Number].Value = entryEvent.Position.PositionOrdinal;

                            // A disqualification shows its reason instead of a time; with neither
                            // a disqualification nor a total time, the cell stays empty.
                            if (entryEvent.Result.Disq)
                                worksheet.Cells[rowNow, cols.Performance.Number].Value = entryEvent.Result.DisqReason;
                            else if (entryEvent.Result.TotalTime != null)
                            {
                                worksheet.Cells[rowNow, cols.Performance.Number].Value = entryEvent.Result.TotalTime.Value;
                                // The [h] format keeps counting hours past 24, so a total time of
                                // 26 hours 5 minutes 10 seconds shows as 26:05:10 rather than
                                // 02:05:10.
                                worksheet.Cells[rowNow, cols.Performance.Number].Style.Numberformat.Format = "[h]:mm:ss";
                            }

                            // entry
                            if (entryEvent.Entry.Competitors.Length > 0)
                            {
                                // first competitor
                                if (entryEvent.Entry.Competitors[0].Gender != null)
                                    switch (entryEvent.Entry.Competitors[0].Gender.Value)
                                    {
                                        // Only Male and Female are written, as "M" and "F"; any
                                        // other value leaves the gender cell empty.
                                        case Gender.Male:
                                            worksheet.Cells[rowNow, cols.Gender.Number].Value = "M";
                                            break;

                                        case Gender.Female:
                                            worksheet.Cells[rowNow, cols.Gender.Number].Value = "F";
                                            break;
                                    }

                                if (entryEvent.Entry.Competitors[0].DateOfBirth != null)
                                {
                                    worksheet.Cells[rowNow, cols.YearOfBirth.Number].Value = entryEvent.Entry.Competitors[0].DateOfBirth.Value.Year;
                                    worksheet.Cells[rowNow, cols.DateOfBirth.Number].Value = entryEvent.Entry.Competitors[0].DateOfBirth.Value;
                                    // Age is worked out at the combined event's date for age, not
                                    // at today's date.
                                    worksheet.Cells[rowNow, cols.Age.Number].Value = AgeAtHelper.CalcAgeAt(eventNow.CombinedEvent.DateForAge, entryEvent.Entry.Competitors[0].DateOfBirth.Value);
                                }

                                // Names are only written when the event's name style uses
                                // competitor names.
                                if (eventNow.CombinedEvent.NameStyleType.UseCompetitorNames)
                                {
                                    worksheet.Cells[rowNow, cols.Surname.Number].Value = entryEvent.Entry.Competitors[0].ForenameSurname.Surname;
                                    worksheet.Cells[rowNow, cols.FirstName.Number].Value = entryEvent.Entry.Competitors[0].ForenameSurname.Forename;
                                }
                            }

                            // Country, category and club are each written only when the combined
                            // event uses that field.
                            if (eventNow.CombinedEvent.UseCountry)
                                worksheet.Cells[rowNow, cols.Nationality.Number].Value = entryEvent.Entry.Country;

                            if (eventNow.CombinedEvent.CategoryType != null)
                                worksheet.Cells[rowNow, cols.AgeCategory.Number].Value = entryEvent.Entry.Category;

                            if (eventNow.CombinedEvent.ClubType != null)
                                worksheet.Cells[rowNow, cols.Club.Number].Value = entryEvent.Entry.Club;

                            // Residence is read from the custom manual value named "City",
                            // formatted for display.
                            worksheet.Cells[rowNow, cols.Residence.Number].Value = entryEvent.Entry.GetManualValueAsString(TimeFormatType.Display, ManualValuePrototype.CustomFieldName("City"));

                            worksheet.Cells[rowNow, cols.LengthDuration.Number].Value = CourseName(course);
                        }

                        // The row counter carries on across courses. For example, a first course
                        // with three entries fills rows 9 to 11, and the next course starts at row
                        // 12.
                        rowNow++;
                    }
                }

                excelFile.Save();
            }
        }

        public void WriteFile()
        {
            if (ValidateView())
            {
                // ExportFinished runs once the background work completes, and
                // Application.LogException receives any failure.
                Application.BackgroundProcess("Exporting", WriteExcelFile, ExportFinished, Application.LogException);
            }
        }

        private void ExportFinished()
        {
            Application.ShowMessage("File exported.");
        }

        #region Columns
        /// <summary>
        /// Each Column is created against the base class's columns collection in a fixed order, and
        /// the Number of each Column gives the worksheet column that its field is written to.
        /// </summary>
        private class Columns : ColumnsBase
        {
            public Columns()
                : base(true)
            {
                Position = new Column(columns);
                Surname = new Column(columns);
                FirstName = new Column(columns);
                Gender = new Column(columns);
                YearOfBirth = new Column(columns);
                Nationality = new Column(columns);
                Performance = new Column(columns);
                DateOfBirth = new Column(columns);
                Age = new Column(columns);
                AgeCategory = new Column(columns);
                Club = new Column(columns);
                Residence = new Column(columns);
                LengthDuration = new Column(columns);
                PerfInMiles = new Column(columns);
                NameInNonLatinCharacters = new Column(columns);
                Comment = new Column(columns);
            }

            public Column Position
            {
                get;
                private set;
            }

            public Column Surname
            {
                get;
                private set;
            }

            public Column FirstName
            {
                get;
                private set;
            }

            public Column Gender
            {
                get;
                private set;
            }

            public Column YearOfBirth
            {
                get;
                private set;
            }

            public Column Nationality
            {
                get;
                private set;
            }

            public Column Performance
            {
                get;
                private set;
            }

            public Column DateOfBirth
            {
                get;
                private set;
            }

            public Column Age
            {
                get;
                private set;
            }

            public Column AgeCategory
            {
                get;
                private set;
            }

            public Column Club
            {
                get;
                private set;
            }

            public Column Residence
            {
                get;
                private set;
            }

            public Column LengthDuration
            {
                get;
                private set;
            }

            public Column PerfInMiles
            {
                get;
                private set;
            }

            public Column NameInNonLatinCharacters
            {
                get;
                private set;
            }

            public Column Comment
            {
                get;
                private set;
            }
        }
        #endregion
    }
}
