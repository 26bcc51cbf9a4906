/*
 * Two scoreboard controls share one set of grouping rules. RecentScoreboardControl adds a
 * course-only checkbox and a category checkbox to the event scoreboard, and uses them to decide
 * how finishers are grouped into result sets: by class or course, optionally split by category.
 * LastFinisherControl builds on it with a highlight panel of six text rows for the most recent
 * finisher, plus a top-N result table. The checkboxes and field selectors are created in
 * CreateControls, so that must run before OpenControl, which resets cached state and visibility
 * for the current event. Results then turns computed results into transfer objects and reports
 * whether the highlighted finisher changed since the previous call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Image = System.Drawing.Image;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Adds course and category grouping choices to the event scoreboard, and supplies the result
    /// set, result query and ordering helper that derived scoreboards use.
    /// </summary>
    public class RecentScoreboardControl : EventScoreboardControl
    {
        public RecentScoreboardControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view) : base(view)
        {
        }

        /// <summary>
        /// Only shown when the event has true classes; otherwise results are grouped by course
        /// regardless (see CourseBased).
        /// </summary>
        private CheckBox courseBased;

        /// <summary>
        /// Its caption is set in OpenControl from the event's category type label, because the
        /// label is event-specific.
        /// </summary>
        private CheckBox categoryResults;

        /// <summary>
        /// Passed to every EntryEvent.GetResults call so stored results can be reused between
        /// refreshes; emptied in OpenControl so entries from a previously opened event are not
        /// reused.
        /// </summary>
        private Dictionary<Guid, StoredResultCacheItem> storedResultCache = new Dictionary<Guid, StoredResultCacheItem>();

        public override SerialPortConnectionControl[] CreateControls(InterimResultsControl.ChangeInterimResultsDelegate changeResultsAt)
        {
            // Starts from the base controls so the extra checkboxes are appended after them.
            List<SerialPortConnectionControl> controls = new List<SerialPortConnectionControl>(base.CreateControls(changeResultsAt));
            this.courseBased = new CheckBox(view);
            this.courseBased.Text = "Only show course results?";
            // The visibility delegate is re-evaluated by the connection control, so the checkbox
            // appears or hides as classes change.
            controls.Add(new SerialPortConnectionControl(courseBased, SerialPortConnectionControlEnabledType.AlwaysEnabled, CourseBasedVisible));
            this.categoryResults = new CheckBox(view);
            controls.Add(new SerialPortConnectionControl(categoryResults, SerialPortConnectionControlEnabledType.AlwaysEnabled, CategoryResultsVisible));
            return controls.ToArray();
        }

        public override void OpenControl(ColumnsBasic columns)
        {
            base.OpenControl(columns);
            Event evt = view.DataTableCacheGet.Event;
            this.storedResultCache.Clear();
            // Visibility is refreshed here because the event, and so its classes and category
            // settings, may differ from when the controls were created.
            this.courseBased.Visible = CourseBasedVisible();
            this.categoryResults.Visible = CategoryResultsVisible();
            if (evt.CombinedEvent.CategoryType != null)
            {
                this.categoryResults.Text = evt.CombinedEvent.CategoryType.Label + " Results";
            }
        }

        /// <summary>
        /// True only when at least one true class exists among all selectable classes; with none,
        /// offering a course-only choice would change nothing.
        /// </summary>
        private bool CourseBasedVisible()
        {
            return Class.AreAnyTrueClasses(this.CourseClassSelectionHelper.AllClasses);
        }

        private bool CategoryResultsVisible()
        {
            CombinedEvent combinedEvent = view.DataTableCacheGet.Event.CombinedEvent;
            // Category results are offered only when the event has a category type and its
            // category results type is explicitly Strict; a null type or any other value hides the
            // option.
            if (combinedEvent.CategoryType != null && combinedEvent.CategoryResultsType.HasValue)
            {
                return combinedEvent.CategoryResultsType.Value == CategoryResultsType.Strict;
            }
            return false;
        }

        public bool AnyTrueClasses => this.CourseBasedVisible();

        /// <summary>
        /// Grouping falls back to course whenever the checkbox is hidden, so a stale tick from an
        /// earlier event cannot take effect.
        /// </summary>
        protected bool CourseBased => !this.CourseBasedVisible() || this.courseBased.Value;

        /// <summary>
        /// Both conditions are required, so a ticked but hidden checkbox is ignored.
        /// </summary>
        protected bool CategoryResults => this.CategoryResultsVisible() && this.categoryResults.Value;

        /// <summary>
        /// Builds the union of enabled column indices across every course the interim results apply
        /// to, deduplicated and kept in first-seen order. Example: course A yields [1, 3] and
        /// course B yields [3, 4], giving [1, 3, 4]. Returns an empty array when no course applies.
        /// </summary>
        public int[] EnabledColumns()
        {
            List<int> enabledColumns = new List<int>();
            foreach (Course course in this.CourseClassSelectionHelper.AllCourses)
            {
                if (this.InterimResults.CourseApplies(course))
                {
                    foreach (int ec in this.EnabledColumnsPerCourse(course, this.CourseBased))
                    {
                        if (!enabledColumns.Contains(ec))
                        {
                            enabledColumns.Add(ec);
                        }
                    }
                }
            }

            return enabledColumns.ToArray();
        }

        public CourseClassResultsSet GetResultsSet(EntryEvent entryEvent)
        {
            // An entry gets no result set if it has no class, if its course is outside the interim
            // results, or if category results are on and the entry has no category. Callers must
            // handle the null.
            if (entryEvent.Class == null ||
                !this.InterimResults.CourseApplies(entryEvent.Class.Course) ||
                (this.CategoryResults && string.IsNullOrEmpty(entryEvent.Entry.Category)))
            {
                return null;
            }

            ICourseClass courseClass;
            // With course grouping, all classes sharing a course land in one set; otherwise each
            // class is its own set.
            if (this.CourseBased)
            {
                courseClass = entryEvent.Class.Course;
            }
            else
            {
                courseClass = entryEvent.Class;
            }

            CategoryResultsCategories categories;
            if (this.CategoryResults)
            {
                // Categories are built from the entry's single category, so each category forms a
                // separate set within the course or class.
                categories = new CategoryResultsCategories(entryEvent.Entry.Category);
            }
            else
            {
                categories = null;
            }

            return new CourseClassResultsSet(courseClass, categories);
        }

        /// <summary>
        /// Runs the shared result query for one set with fixed options: no leg positions and no
        /// extra filters. It always supplies the control's stored result cache.
        /// </summary>
        public EntryEventResults GetResults(CourseClassResultsSet resultsSet, InterimResultSettings irs)
        {
            return EntryEvent.GetResults(
                resultsSet.CourseClass,
                resultsSet.Categories,
                null,
                null, false, false, false,
                irs,
                CalcLegPositions.No,
                false, false, null, false, false, null, false,
                this.storedResultCache);
        }

        /// <summary>
        /// Orders results by position, using options derived from the interim settings, for use
        /// when trimming to the top N.
        /// </summary>
        public ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions> GetResultHelper(InterimResultSettings irs)
        {
            return new ResultHelperWithTimeBehind<EntryEvent, EntryEvent.EntryEventResultsOptions>(
                EntryEvent.CompareByPosition,
                new EntryEvent.EntryEventResultsOptions(irs));
        }
    }

    /// <summary>
    /// Shows the most recent finisher in a highlight panel above a short result table, with
    /// user-chosen detail fields and an optional display time limit.
    /// </summary>
    public class LastFinisherControl : RecentScoreboardControl
    {
        /// <summary>
        /// Serializable snapshot of the user's choices, written by UiToConfig and applied by
        /// ConfigToUi.
        /// </summary>
        [Serializable]
        public class LastFinisherConfig
        {
            public ShowFields ShowFields;
            public int? TimeLimitForDisplay;
        }

        /// <summary>
        /// One entry per highlight row, in the order of the text array built by
        /// GetLastFinisherTexts and of the row numbers tested in ShowLastFinisherRow; the array
        /// length fixes how many text rows exist.
        /// </summary>
        private static readonly KeyValuePair<string, int>[] HighlightResultRows = new KeyValuePair<string, int>[]
        {
            new KeyValuePair<string,int>("No/Name", 16),
            new KeyValuePair<string,int>("Club/Country", 16),
            new KeyValuePair<string,int>("Course/Class", 12),
            new KeyValuePair<string,int>("Position", 24),
            new KeyValuePair<string,int>("Result", 12),
            new KeyValuePair<string,int>("Stages/Sectors", 12),
        };

        public LastFinisherControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view) : base(view)
        {
        }

        private ScoreboardControl scoreboardControl;

        /// <summary>
        /// Kept from OpenControl so Results knows how many columns each row and header has.
        /// </summary>
        private ColumnsBasic columns;

        /// <summary>
        /// The finisher passed to the previous Results call, used only to detect a change.
        /// </summary>
        private EntryEvent lastFinisher;

        /// <summary>
        /// Each value is a distinct bit, so any combination of fields fits in one value, e.g. Club
        /// | Country = 0b1100.
        /// </summary>
        [Flags]
        public enum ShowFields
        {
            BibNumber = 0b1,
            Class = 0b10,
            Club = 0b100,
            Country = 0b1000,
            StageTimes = 0b1_0000,
            SectorTimes = 0b10_0000,
        }

        private CheckBoxList<ShowFields> showFields;

        private TextBoxInteger timeLimitForDisplay;

        /// <summary>
        /// Also creates the base checkboxes, and wires the highlight panel to this control's row
        /// visibility and logo callbacks; showFields does not exist until this runs.
        /// </summary>
        public void CreateControls(ScoreboardControl scoreboardControl, InterimResultsControl.ChangeInterimResultsDelegate changeResultsAt)
        {
            base.CreateControls(changeResultsAt);
            this.scoreboardControl = scoreboardControl;
            this.scoreboardControl.ResultHighlightSettings = new ScoreboardResultHighlightSettings(
                "Last Finisher",
                LastFinisherControl.HighlightResultRows,
                this.ShowLastFinisherRow,
                this.GetLogo);

            this.showFields = new CheckBoxList<ShowFields>(view, CheckBoxListStyle.Vertical);
            this.showFields.Label = "Show";
            // Any tick change re-filters the list, because whether Sector Times applies depends on
            // whether Stage Times is ticked.
            this.showFields.ChangeDelegate = this.ChangeShowFields;

            this.timeLimitForDisplay = new TextBoxInteger(view);
            this.timeLimitForDisplay.Label = "Show Last Finisher for (s)";
            this.timeLimitForDisplay.Required = false;
        }

        public override void OpenControl(ColumnsBasic columns)
        {
            this.columns = columns;
            // Clearing the previous finisher means the first Results call after opening reports a
            // change whenever a finisher exists.
            this.lastFinisher = null;
            this.RefreshShowFields();
            base.OpenControl(columns);
        }

        /// <summary>
        /// Rebuilds the checkbox list so it contains only fields that apply to the current event,
        /// and keeps ticks only on fields that were ticked and still apply. Example: if Stage Times
        /// is unticked, the old flags no longer contain it, so Sector Times stops applying and is
        /// removed along with its tick.
        /// </summary>
        private void RefreshShowFields()
        {
            ShowFields originalFlags = this.showFields.ValueFlags;
            ShowFields flags = 0;
            List<CheckBoxList<ShowFields>.CheckBoxListData> checkBoxListData = new List<CheckBoxList<ShowFields>.CheckBoxListData>();
            // Enum.GetValues returns the values in ascending numeric order, so the list always
            // reads Bib Number, Class, Club, Country, Stage Times, Sector Times when all apply.
            foreach (ShowFields showField in Enum.GetValues(typeof(ShowFields)))
            {
                if (this.ShowFieldsApplies(showField))
                {
                    string title;
                    switch (showField)
                    {
                        case ShowFields.BibNumber:
                            title = EntryEvent.BibNumberTypeLabel(this.view.DataTableCacheGet.Event, true);
                            break;

                        case ShowFields.Club:
                            title = this.view.DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
                            break;

                        default:
                            title = CommonFunctions.FormatEnumName(showField.ToString());
                            break;
                    }

                    checkBoxListData.Add(new CheckBoxList<ShowFields>.CheckBoxListData(title, showField, false));
                    // Tests against the flags read before the list was replaced, because assigning
                    // Data may reset the current ticks.
                    if ((originalFlags & showField) > 0)
                    {
                        flags = flags | showField;
                    }
                }
            }
            this.showFields.Data = checkBoxListData.ToArray();
            // The ticks are written after the data, so they apply to the new list.
            this.showFields.ValueFlags = flags;
        }

        /// <summary>
        /// Class, and any field not named below, always applies.
        /// </summary>
        private bool ShowFieldsApplies(ShowFields field)
        {
            switch (field)
            {
                case ShowFields.BibNumber:
                    return this.view.DataTableCacheGet.Event.BibNumberApplies(true);

                case ShowFields.Club:
                    return this.view.DataTableCacheGet.Event.CombinedEvent.ClubType != null;

                case ShowFields.Country:
                    return this.view.DataTableCacheGet.Event.CombinedEvent.UseCountry;

                case ShowFields.StageTimes:
                    foreach (Course course in this.CourseClassSelectionHelper.AllCourses)
                    {
                        if (course.UseStages)
                        {
                            return true;
                        }
                    }
                    return false;

                case ShowFields.SectorTimes:
                    // Reads the current ticks rather than the new flags, so during
                    // RefreshShowFields this sees the ticks as they were before the rebuild.
                    if ((this.showFields.ValueFlags & ShowFields.StageTimes) > 0)
                    {
                        foreach (Course course in this.CourseClassSelectionHelper.AllCourses)
                        {
                            if (course.GotStageSectorControls)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
            }
            return true;
        }

        private void ChangeShowFields()
        {
            // The field list is rebuilt first so that font sizing works on the final set of
            // visible rows.
            this.RefreshShowFields();
            this.scoreboardControl.ResultHighlightConfigureFontSizes();
        }

        /// <summary>
        /// Row numbers index HighlightResultRows: row 1 needs Club or Country, row 2 needs Class,
        /// and row 5 needs Stage Times. Rows 0, 3 and 4 (name, position, result) always show.
        /// </summary>
        private bool ShowLastFinisherRow(int rowNo)
        {
            switch (rowNo)
            {
                case 1:
                    return (this.showFields.ValueFlags & (ShowFields.Club | ShowFields.Country)) > 0;

                case 2:
                    return (this.showFields.ValueFlags & ShowFields.Class) > 0;

                case 5:
                    return (this.showFields.ValueFlags & (ShowFields.StageTimes)) > 0;

                default:
                    return true;
            }
        }

        private Image GetLogo()
        {
            return EventLogo.GetLogoImage(view.DataTableCacheGet.Event, EventLogo.LogoType.HtmlSkin);
        }

        /// <summary>
        /// Produces at most one result set. If either results or lastFinisher is null, the set list
        /// is empty and only the change flag is reported. Highlight texts default to empty strings
        /// so every row has a value.
        /// </summary>
        public ScoreboardResultsSetsTransfer Results(CourseClassResultsSet resultsSet, InterimResultSettings irs, EntryEvent[] results, EntryEvent lastFinisher, int? topN)
        {
            bool gotResult = false;
            List<ScoreboardResultSet> resultSets = new List<ScoreboardResultSet>();
            string[] lastFinisherTexts = new string[LastFinisherControl.HighlightResultRows.Length];
            for (int txt = 0; txt < lastFinisherTexts.Length; txt++)
            {
                lastFinisherTexts[txt] = string.Empty;
            }
            if (results != null && lastFinisher != null)
            {
                // Need to get last finisher texts from last finisher results
                // to capture retiring or missed-out controls
                foreach (EntryEvent result in results)
                {
                    // The finisher is looked up before the top-N trim, so its texts come from the
                    // full query even if the trim later drops it from the table.
                    if (result == lastFinisher)
                    {
                        lastFinisherTexts = this.GetLastFinisherTexts(result, irs);
                        gotResult = true;
                    }
                }

                List<string> headers = new List<string>();
                for (int i = 0; i < this.columns.NumberColumns; i++)
                {
                    headers.Add(this.GetTitle(i, resultsSet.CourseClass));
                }
                if (topN != null)
                {
                    // Trimming uses position order, e.g. topN 5 keeps the five best-placed
                    // entries.
                    results = this.GetResultHelper(irs).ReturnTopN(results, topN);
                }
                List<ScoreboardResult[]> scoreboardResults = new List<ScoreboardResult[]>();
                foreach (EntryEvent result in results)
                {
                    ScoreboardResult[] scoreboardResult = new ScoreboardResult[this.columns.NumberColumns];
                    this.FillResultRow(scoreboardResult, result, irs, false);
                    scoreboardResults.Add(scoreboardResult);
                }
                // A finisher outside the queried results still gets its texts built from the
                // object passed in.
                if (!gotResult)
                {
                    // Result for the last finisher that is not in query range
                    lastFinisherTexts = this.GetLastFinisherTexts(lastFinisher, irs);
                }
                resultSets.Add(new ScoreboardResultSet(0, string.Empty, headers.ToArray(), scoreboardResults.ToArray(), lastFinisherTexts));
            }
            // Compared with == against the previous call, so a different object for the same
            // finisher also counts as a change.
            bool lastFinisherChanged = lastFinisher != this.lastFinisher;
            this.lastFinisher = lastFinisher;
            return new ScoreboardResultsSetsTransfer(resultSets.ToArray(), false, null, lastFinisherChanged);
        }

        /// <summary>
        /// Builds the six highlight strings in HighlightResultRows order. Fields that are unticked,
        /// or unavailable such as a missing class or position, yield empty text rather than being
        /// omitted.
        /// </summary>
        private string[] GetLastFinisherTexts(EntryEvent lastFinisher, InterimResultSettings irs)
        {
            string[] lastFinisherTexts = new string[LastFinisherControl.HighlightResultRows.Length];
            ShowFields showFields = this.showFields.ValueFlags;
            lastFinisherTexts[0] = SiTimingScoreboard.ResultHighlightEntryNameRow(lastFinisher, showFields.HasFlag(ShowFields.BibNumber));
            lastFinisherTexts[1] = SiTimingScoreboard.ResultHighlightClubCountryRow(
                lastFinisher,
                showFields.HasFlag(ShowFields.Club),
                showFields.HasFlag(ShowFields.Country));
            string classCourseText = string.Empty;
            if ((showFields & ShowFields.Class) > 0 &&
                lastFinisher.Class != null)
            {
                // Follows the same course or class choice as the result grouping, so the label
                // matches the table.
                if (this.CourseBased)
                {
                    classCourseText = lastFinisher.Class.Course.Name;
                }
                else
                {
                    classCourseText = lastFinisher.Class.Name;
                }
                // Appends the category, e.g. "M21" becomes "M21 - " followed by the category
                // label.
                if (this.CategoryResults)
                {
                    CategoryResultsCategories categories = new CategoryResultsCategories(lastFinisher.Entry.Category);
                    classCourseText += " - " + categories.Label;
                }
            }
            lastFinisherTexts[2] = classCourseText;
            string position = string.Empty;
            if (lastFinisher.Position != null)
            {
                position = lastFinisher.Position.ToString();
            }
            lastFinisherTexts[3] = position;
            string result = lastFinisher.ResultValue(false, irs, false);
            string timeBehind = lastFinisher.Event.CombinedEvent.FormatTimeBehind(lastFinisher.TimeBehind, TimeBehindSettings.Always);
            // Time behind is appended only when formatting produced text, e.g. "35:12  (+1:04)"
            // with two spaces before the bracket.
            if (!string.IsNullOrEmpty(timeBehind))
            {
                result += "  (" + timeBehind + ")";
            }
            lastFinisherTexts[4] = result;
            List<string> stages = new List<string>();
            if ((showFields & ShowFields.StageTimes) > 0 &&
                lastFinisher.Class != null)
            {
                List<StageTimeKey> stageTimeKeys = new List<StageTimeKey>(StageTimeKey.GetKeysDetail(lastFinisher, irs));
                foreach (StageTimeKey stageTimeKey in stageTimeKeys)
                {
                    // Non-sector keys are always listed; sector keys only when Sector Times is
                    // ticked as well.
                    if (stageTimeKey.KeyType != StageTimeKeyType.Sector ||
                        (showFields & ShowFields.SectorTimes) > 0)
                    {
                        stages.Add(stageTimeKey.Title + ": " + lastFinisher.StageTimes.ResultForDisplay(stageTimeKey));
                    }
                }
            }
            // Each stage goes on its own line within the single Stages/Sectors row.
            lastFinisherTexts[5] = string.Join("\r\n", stages.ToArray());

            return lastFinisherTexts;
        }

        public ScoreboardParameters GetParameters()
        {
            ScoreboardParameters parameters = new ScoreboardParameters();
            Event evt = view.DataTableCacheGet.Event;

            // The default logo is offered only when the event has no HTML skin logo, since the
            // highlight panel already shows that logo.
            parameters.DefaultShowLogo = this.GetLogo() == null;
            parameters.CustomLogo = EventLogo.GetLogoImage(evt, EventLogo.LogoType.Scoreboard);
            parameters.AllowMultiPanel = false;
            parameters.AllowRepeatsOfColumns = false;
            parameters.DefaultPodiumPlaces = 0;
            // Defaults to a single panel without podium places, showing the top 5 and never
            // repeating columns.
            parameters.DefaultTopN = 5;
            parameters.ImageColumns = this.ImageColumns;
            return parameters;
        }

        /// <summary>
        /// Null when the field is left empty, as it is not required.
        /// </summary>
        public int? TimeLimitForDisplay => this.timeLimitForDisplay.Value;

        public LastFinisherConfig UiToConfig()
        {
            return new LastFinisherConfig
            {
                ShowFields = this.showFields.ValueFlags,
                TimeLimitForDisplay = this.timeLimitForDisplay.Value,
            };
        }

        /// <summary>
        /// The saved flags are applied before RefreshShowFields, which treats them as the original
        /// ticks and drops any that no longer apply to the current event; font sizes are then
        /// recalculated for the resulting rows.
        /// </summary>
        public void ConfigToUi(LastFinisherConfig config)
        {
            this.showFields.ValueFlags = config.ShowFields;
            this.RefreshShowFields();
            this.scoreboardControl.ResultHighlightConfigureFontSizes();
            this.timeLimitForDisplay.Value = config.TimeLimitForDisplay;
        }
    }
}
