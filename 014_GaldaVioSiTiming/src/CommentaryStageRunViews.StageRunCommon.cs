using System;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public static partial class CommentaryStageRunViews
    {
        /// <summary>
        /// The other half of what the stage run monitor and scoreboard share: the selectors they
        /// show (course/class, combined course and class results, stage) and the text, title,
        /// width and use of each column. Each timing point of a stage has five columns: the
        /// running time, the best time there, the gap to the best, the leader's time and the gap to
        /// the leader.
        /// </summary>
        private partial class StageRunCommon<T>
        {
            public StageRunCommon(T view, ConfigureSelectorsDelegate configureSelectors)
            {
                this.view = view;
                this.configureSelectors = configureSelectors;

                CourseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(view);
                CourseClassSelectionHelper.AppliesDelegate = view.CourseAllowed;
                CourseClassSelector = new CourseClassSelectionControl(view, CourseClassSelectionHelper);
                CourseClassSelector.ChangeCourseClass = ChangeCourseClass;

                CourseAndClassResults = new CheckBox(view);
                CourseAndClassResults.Text = "Course and Class Positions?";
                CourseAndClassResults.ChangeDelegate = ChangeCourseAndClassResults;

                Stage = new DropDownList<string>(view);
                Stage.Label = "Stage";
                Stage.ChangeDelegate = ChangeStage;
            }

            private Event Event
            {
                get { return view.DataTableCacheGet.Event; }
            }

            private string FormatTime(TimeSpan? time)
            {
                return Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, time);
            }

            private string FormatTimeBehind(TimeBehind timeBehind)
            {
                if (timeBehind == null)
                {
                    return string.Empty;
                }
                TimeSpan? time = timeBehind.Time(TimeBehindSettings.CommentarySpLeg);
                if (!time.HasValue)
                {
                    return string.Empty;
                }
                if (time.Value < TimeSpan.Zero)
                {
                    return "-" + FormatTime(time.Value.Negate());
                }
                return "+" + FormatTime(time.Value);
            }

            private static string FormatPosition(Position position)
            {
                if (position == null || !position.GotResult)
                {
                    return string.Empty;
                }
                return position.ToString();
            }

            /// <summary>
            /// The time the run has been going at the refresh time, for a timing point not yet
            /// reached.
            /// </summary>
            public string TickingTime(TimeSpan refreshTime, CommentaryStageRun stageRun)
            {
                if (!stageRun.StartTime.HasValue)
                {
                    return string.Empty;
                }
                return FormatTime(refreshTime - stageRun.StartTime.Value);
            }

            public string CellValue(TimeSpan refreshTime, CommentaryStageRun stageRun, int columnNo)
            {
                EntryEvent entryEvent = stageRun.EntryEvent;
                if (columnNo == Columns.Start.Number)
                {
                    return Event.FormatTimespanTimeOfDay(TimeFormatType.Display, stageRun.StartTime);
                }
                if (columnNo == Columns.BibNumber.Number)
                {
                    return entryEvent.BibNumberForDisplay(true).Number;
                }
                if (columnNo == Columns.Name.Number)
                {
                    return entryEvent.Entry.NameForDisplay;
                }
                if (columnNo == Columns.Club.Number)
                {
                    return entryEvent.Club;
                }
                if (columnNo == Columns.Country.Number)
                {
                    return entryEvent.Country;
                }
                if (columnNo == Columns.Category.Number)
                {
                    return entryEvent.Entry.Category;
                }
                if (columnNo == Columns.Class.Number)
                {
                    return entryEvent.Class != null ? entryEvent.Class.Name : string.Empty;
                }
                if (Columns.StageTimes.ContainsColumnNo(columnNo))
                {
                    RepeatingColumnPattern.Pointers pointers = Columns.StageTimes.GetPointersFromColumnNumber(columnNo);
                    if (pointers.RepeatPtr >= stageRun.NumberOfTimes)
                    {
                        return string.Empty;
                    }
                    switch (pointers.PatternPtr)
                    {
                        case 0:
                            return FormatTime(stageRun.TimeTakenAt(pointers.RepeatPtr));
                        case 1:
                            return FormatTime(stageRun.BestTime(pointers.RepeatPtr));
                        case 2:
                            return FormatTimeBehind(stageRun.TimeBehindBest(pointers.RepeatPtr));
                        case 3:
                            return FormatTime(stageRun.LeaderTime(pointers.RepeatPtr));
                        case 4:
                            return FormatTimeBehind(stageRun.TimeBehindLeader(pointers.RepeatPtr));
                    }
                    return string.Empty;
                }
                if (columnNo == Columns.PositionClass.Number)
                {
                    return FormatPosition(stageRun.ClassPosition);
                }
                if (columnNo == Columns.PositionCourse.Number)
                {
                    return FormatPosition(stageRun.CoursePosition);
                }
                return string.Empty;
            }

            public string ColumnTitle(int columnNo)
            {
                if (columnNo == Columns.Start.Number)
                {
                    return "Start";
                }
                if (columnNo == Columns.BibNumber.Number)
                {
                    return EntryEvent.BibNumberTypeLabel(Event, true);
                }
                if (columnNo == Columns.Name.Number)
                {
                    return "Name";
                }
                if (columnNo == Columns.Club.Number)
                {
                    return Event.CombinedEvent.ClubType != null ? Event.CombinedEvent.ClubType.Label : "Club";
                }
                if (columnNo == Columns.Country.Number)
                {
                    return "Country";
                }
                if (columnNo == Columns.Category.Number)
                {
                    return Event.CombinedEvent.CategoryType != null ? Event.CombinedEvent.CategoryType.Label : "Category";
                }
                if (columnNo == Columns.Class.Number)
                {
                    return "Class";
                }
                if (Columns.StageTimes.ContainsColumnNo(columnNo))
                {
                    RepeatingColumnPattern.Pointers pointers = Columns.StageTimes.GetPointersFromColumnNumber(columnNo);
                    string point = (pointers.RepeatPtr + 1).ToString();
                    switch (pointers.PatternPtr)
                    {
                        case 0:
                            return "Time " + point;
                        case 1:
                            return "Best " + point;
                        case 2:
                            return "+Best " + point;
                        case 3:
                            return "Leader " + point;
                        case 4:
                            return "+Leader " + point;
                    }
                }
                if (columnNo == Columns.PositionClass.Number)
                {
                    return "Class Pos";
                }
                if (columnNo == Columns.PositionCourse.Number)
                {
                    return "Course Pos";
                }
                return string.Empty;
            }

            public int ColumnWidth(int columnNo)
            {
                if (columnNo == Columns.Name.Number)
                {
                    return 200;
                }
                if (columnNo == Columns.Club.Number || columnNo == Columns.Class.Number || columnNo == Columns.Category.Number)
                {
                    return 100;
                }
                if (columnNo == Columns.BibNumber.Number || columnNo == Columns.Country.Number
                    || columnNo == Columns.PositionClass.Number || columnNo == Columns.PositionCourse.Number)
                {
                    return 50;
                }
                return 70;
            }

            public bool ColumnApplies(int columnNo)
            {
                if (columnNo == Columns.BibNumber.Number)
                {
                    return Event.BibNumberApplies(true);
                }
                if (columnNo == Columns.Club.Number)
                {
                    return Event.CombinedEvent.ClubType != null;
                }
                if (columnNo == Columns.Country.Number)
                {
                    return Event.CombinedEvent.UseCountry;
                }
                if (columnNo == Columns.Category.Number)
                {
                    return Event.CombinedEvent.CategoryType != null;
                }
                if (columnNo == Columns.Class.Number || columnNo == Columns.PositionClass.Number)
                {
                    return DoClassPosition();
                }
                if (columnNo == Columns.PositionCourse.Number)
                {
                    return DoCoursePosition();
                }
                return true;
            }
        }
    }
}
