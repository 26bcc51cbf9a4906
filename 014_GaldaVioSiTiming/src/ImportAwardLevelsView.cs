/*
 * Imports award levels from a CSV file and creates AwardLevel records on the event's courses. Each
 * row gives a course, gender, age from and age to, followed by up to ten award columns whose
 * titles are standard names and whose cells are HH:MM:SS times. If the user chooses, all existing
 * award levels on the event's courses are first deleted in one transaction, and a failure there
 * stops the import. Each non-empty row then yields one award level per award column, each saved in
 * its own transaction and counted as Added or Failed. The summary appears in the log window.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ImportAwardLevelsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
    {
        /// <summary>
        /// The count of these fixed leading columns is the offset of the first award column, so
        /// their order must match the file's first four columns.
        /// </summary>
        private enum NonAwardTitles
        {
            Course,
            Gender,
            AgeFrom,
            AgeTo
        }

        /// <summary>
        /// Upper bound on award columns; the file is read with 4 + 10 = 14 columns.
        /// </summary>
        private const int MaxAwardLevels = 10;

        private CsvControl csvFile;
        private CheckBox deleteAll;
        private LogWindowReportable logWindow;

        public ImportAwardLevelsView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.csvFile = new CsvControl(this, true, null);
            this.csvFile.Label = "Filename";

            this.deleteAll = new CheckBox(this);
            this.deleteAll.Text = "Delete all existing awards first?";

            Button okButton = new Button(this);
            okButton.SetAction(WinAction.ReadFile);
            this.logWindow = new LogWindowReportable(this);
        }

        protected override View.Action[] Actions
        {
            get
            {
                List<View.Action> actions = new List<View.Action>(base.Actions);
                // Adds an action that shows a sample AwardLevels.csv alongside the inherited
                // actions.
                actions.Add(this.Application.ShowSampleFile("AwardLevels.csv", "Sample File"));
                return actions.ToArray();
            }
        }

        public override string GetName()
        {
            return "Import Award Levels";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Resets the checkbox to ticked every time the view opens.
            this.deleteAll.Value = true;
        }

        public void ReadFile()
        {
            if (this.ValidateView())
            {
                int numNonAwardTitles = System.Enum.GetValues(typeof(NonAwardTitles)).Length;
                CSV csv = null;
                try
                {
                    // A read failure is logged and csv stays null, so nothing is imported or
                    // reported.
                    csv = this.csvFile.Read(numNonAwardTitles + MaxAwardLevels, true);
                }
                catch (System.Exception e)
                {
                    this.Application.LogException(e);
                }

                if (csv != null)
                {
                    // Tracks Added and Failed counts that the log window reports at the end.
                    ProcessingResultWithCount result = new ProcessingResultWithCount(this.Application, this.GetName(), new ProcessingResultWithCount.CountType[] { ProcessingResultWithCount.CountType.Added, ProcessingResultWithCount.CountType.Failed });
                    bool deletedOk = true;

                    if (this.deleteAll.Value)
                    {
                        // Removes every award level on every course of the event inside one
                        // transaction; the error callback records the exception and clears
                        // deletedOk so the import below is skipped.
                        this.Application.Database.RunTransaction(delegate (DataTransaction transaction)
                        {
                            foreach (Course course in Course.GetCoursesForEvent(this.DataTableCacheGet.Event))
                            {
                                foreach (AwardLevel awardLevel in AwardLevel.GetAwardLevelsForCourse(course))
                                {
                                    awardLevel.Delete(transaction, false);
                                }
                            }
                        }, null, delegate (System.Exception ex)
                        {
                            result.AddError(ex);
                            deletedOk = false;
                        });
                    }

                    if (deletedOk)
                    {
                        // The first blank title among the award columns ends them; for example,
                        // titles Course, Gender, AgeFrom, AgeTo, Gold, Silver, "" give 2. With all
                        // ten titled it stays 10.
                        int numAwardLevels = MaxAwardLevels;
                        for (int levelPtr = 0; levelPtr < MaxAwardLevels; levelPtr++)
                        {
                            if (string.IsNullOrEmpty(csv.Titles[numNonAwardTitles + levelPtr]))
                            {
                                numAwardLevels = levelPtr;
                                break;
                            }
                        }

                        foreach (CSV.Row row in csv.Rows)
                        {
                            // Blank lines produce neither errors nor counts.
                            if (!CSV.IsLineEmpty(row))
                            {
                                for (int levelPtr = 0; levelPtr < numAwardLevels; levelPtr++)
                                {
                                    // The course is looked up once per award column, so an unknown
                                    // course with three award columns adds three errors and three
                                    // failures.
                                    Course course = Course.GetByName(this.DataTableCacheGet.Event, row.Contents[0]);
                                    if (course == null)
                                    {
                                        result.AddError("Cannot find course: " + row.Contents[0], row);
                                        result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                                    }
                                    else if (course.ResultMethod != ResultMethod.Time)
                                    {
                                        // Award levels are created only for time-based courses.
                                        result.AddError("Course is not time based: " + course.Name);
                                        result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                                    }
                                    else
                                    {
                                        // A blank gender leaves null. A value that does not
                                        // convert is reported, but the level is still created with
                                        // a null gender.
                                        Gender? gender = null;
                                        if (!string.IsNullOrEmpty(row.Contents[1]))
                                        {
                                            gender = ImportExportCSVMiscellaneous.GenderFromString(row.Contents[1]);
                                            if (!gender.HasValue)
                                            {
                                                result.AddError("Cannot convert gender: " + row.Contents[1], row);
                                            }
                                        }

                                        // Ages follow the same rule: blank gives null, and a
                                        // non-numeric value is reported and treated as null
                                        // without failing the level.
                                        int? ageFrom = null;
                                        if (!string.IsNullOrEmpty(row.Contents[2]))
                                        {
                                            int ageFromValue;
                                            if (int.TryParse(row.Contents[2], out ageFromValue))
                                            {
                                                ageFrom = ageFromValue;
                                            }
                                            else
                                            {
                                                result.AddError("Non-numeric age from found", row);
                                            }
                                        }

                                        int? ageTo = null;
                                        if (!string.IsNullOrEmpty(row.Contents[3]))
                                        {
                                            int ageToValue;
                                            if (int.TryParse(row.Contents[3], out ageToValue))
                                            {
                                                ageTo = ageToValue;
                                            }
                                            else
                                            {
                                                result.AddError("Non-numeric age to found", row);
                                            }
                                        }

                                        // Each award column's cell must parse as HH:MM:SS; when it
                                        // does not, only that column's level fails and the other
                                        // columns are still tried.
                                        System.TimeSpan? time = TimeFunctions.ParseTimeSpan(row.Contents[numNonAwardTitles + levelPtr], "HH:MM:SS");
                                        if (!time.HasValue)
                                        {
                                            result.AddError("Time is not valid for award: " + csv.Titles[numNonAwardTitles + levelPtr], row);
                                            result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                                        }
                                        else
                                        {
                                            // Each level is saved in its own transaction, so one
                                            // failure does not undo the others; the success
                                            // callback counts Added and the error callback counts
                                            // Failed.
                                            this.Application.Database.RunTransaction(delegate (DataTransaction transaction)
                                            {
                                                AwardLevel awardLevel = new AwardLevel(course);
                                                awardLevel.AgeFrom = ageFrom;
                                                awardLevel.AgeTo = ageTo;
                                                awardLevel.Gender = gender;
                                                awardLevel.Time = time.Value;
                                                // The column title becomes the standard name, so the
                                                // file's header row names the awards.
                                                awardLevel.Standard = csv.Titles[numNonAwardTitles + levelPtr];
                                                awardLevel.Save(transaction, false, false);
                                            }, delegate ()
                                            {
                                                result.AddProcessed(ProcessingResultWithCount.CountType.Added);
                                            }, delegate (System.Exception ex)
                                            {
                                                result.AddError(ex);
                                                result.AddProcessed(ProcessingResultWithCount.CountType.Failed);
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Shown even when the delete step failed, so that error reaches the user.
                    this.logWindow.ShowReport(result);
                }
            }
        }
    }
}
