/*
 * Builds a results scoreboard for a combined event, where each panel shows the results for the
 * combined-event classes or courses picked in that panel's selector. CreateSelectionControls must
 * run before OpenViewShowData, because OpenViewShowData loads courses through the selection helper
 * and configures the multi-select control that CreateSelectionControls creates. OpenViewShowData
 * also rebuilds the column layout for the current event, and every title, width, alignment and
 * cell lookup then goes through that layout. RefreshResults splits each panel's selection into
 * results sets, builds titles with GetTitleInternal and cells with GetResultValue, and blanks any
 * column that is not enabled for the set's class. A results set selected in more than one panel is
 * calculated only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Scoreboard depicting combined event results.
    /// </summary>
    public class CombinedEventScoreboardView : SiTimingScoreboard
    {
        /// <summary>
        /// Column layout for the current event's combined event, rebuilt on each OpenViewShowData;
        /// every column-number lookup in this class reads it, so none of them can run before data
        /// has been shown.
        /// </summary>
        private Columns columns;
        /// <summary>
        /// Holds the course and class lists for the combined event; RefreshResults reads its
        /// AllCourses or AllClasses to decide whether the result category is hidden.
        /// </summary>
        private CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper;
        /// <summary>
        /// Multi-select control holding one class selection per panel (Values), shared selection
        /// flags (Selections), course/class mode and the all-selected state.
        /// </summary>
        private CombinedEventClassResultsMultiSelectControl courseClasses;

        /// <summary>
        /// Initialise new instance.
        /// </summary>
        /// <param name="application">Application class.</param>
        /// <param name="parentView">The view designated as the Parent View.</param>
        public CombinedEventScoreboardView(SiTiming application, View parentView) : base(application, parentView, 1)
        {
        }

        /// <summary>
        /// Create selection controls.
        /// </summary>
        /// <param name="scoreboardControl">Scoreboard control.</param>
        /// <returns>Spacer label controls.</returns>
        protected override Label[] CreateSelectionControls(ScoreboardControl scoreboardControl)
        {
            // The helper is created first because the multi-select control is given it in its
            // constructor.
            this.combinedEventClassSelectionHelper = new CombinedEventClassSelectionHelper<DataTableCacheGetEvent>(this);
            this.courseClasses = new CombinedEventClassResultsMultiSelectControl(this, this.combinedEventClassSelectionHelper);
            // Both callbacks end in AdjustDisabledColumns, so switching between course and class
            // mode or changing a selection recalculates the enabled columns through
            // EnabledColumns.
            this.courseClasses.ChangeCourseBased = ChangeCourseBased;
            this.courseClasses.ChangeCourseClasses = ChangeCourseClasses;
            return this.courseClasses.PanelSpacerLabels;
        }

        /// <summary>
        /// Get view name.
        /// </summary>
        /// <returns>The view name as a string.</returns>
        public override string GetName()
        {
            return "Combined Event Scoreboard";
        }

        /// <summary>
        /// Can show this view?
        /// </summary>
        /// <returns>True = yes.</returns>
        protected override bool CanShowView()
        {
            bool can = base.CanShowView();
            if (!CombinedEventClass.CombinedResultsAvailable(this.DataTableCacheGet.Event))
            {
                can = false;
            }
            return can;
        }

        /// <summary>
        /// Show the data for when a view's database PK changes without opening a new view.
        /// </summary>
        protected override void OpenViewShowData()
        {
            Event thisEvent = this.DataTableCacheGet.Event;
            // The number of event and custom-field columns depends on the event, so the layout is
            // rebuilt here and the scoreboard is redimensioned to the new column count before
            // anything reads columns by number.
            this.columns = new Columns(thisEvent.CombinedEvent);
            Redimension(this.columns.NumberColumns);
            // Courses are loaded before Configure so that the control has the course and class
            // lists to offer; the base display runs last, once columns and selections are ready.
            this.combinedEventClassSelectionHelper.GetCourses();
            this.courseClasses.Configure();
            base.OpenViewShowData();
        }

        private void ChangeCourseBased()
        {
            AdjustDisabledColumns();
        }

        private void ChangeCourseClasses()
        {
            AdjustDisabledColumns();
        }

        /// <summary>
        /// Changed the panel count.
        /// </summary>
        protected override void ChangedPanelCount()
        {
            // Grows the selector control by at most one panel per pass, and only when its panel
            // count equals the current index. For example, with 2 existing selectors and
            // PanelCount 4, passes 2 and 3 each create one selector and all four are made visible.
            for (int panelNo = 0; panelNo < PanelCount; panelNo++)
            {
                if (this.courseClasses.PanelCount == panelNo)
                {
                    this.courseClasses.CreatePanel();
                }
                this.courseClasses.SetCourseClassSelectorVisible(panelNo, true);
            }
            // Selectors beyond the view's panel count are hidden, not removed, so the control's
            // PanelCount can stay larger than the view's.
            for (int panelNo = PanelCount; panelNo < this.courseClasses.PanelCount; panelNo++)
            {
                this.courseClasses.SetCourseClassSelectorVisible(panelNo, false);
            }
        }

        /// <summary>
        /// Get column name for column selector.
        /// </summary>
        /// <param name="columnNo">Column number.</param>
        /// <returns>The name.</returns>
        protected override string GetColumnNameForColumnSelector(int columnNo)
        {
            // The column selector passes no class, so it gets the generic titles ("Country",
            // "Total", "Handicap" and so on) rather than class-specific labels or blanks.
            return GetTitleInternal(columnNo);
        }

        /// <summary>
        /// Checks custom-field columns first, then event columns, then each fixed column in turn; a
        /// column matching none of them gets an empty title. With a class given, some titles become
        /// class-specific labels and some become blank.
        /// </summary>
        private string GetTitleInternal(int columnNo, CombinedEventClass combinedEventClass = null)
        {
            if (this.columns.CustomFields.ContainsColumnNo(columnNo))
            {
                // The repeat pointer of a custom-field column indexes VisibleCustomFields, because
                // Columns creates one custom-field column for each visible field.
                return this.DataTableCacheGet.Event.CombinedEvent.VisibleCustomFields[this.columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)].CustomFieldName;
            }

            if (this.columns.Events.ContainsColumnNo(columnNo))
            {
                // RepeatPtr is the event's index in the combined event; PatternPtr 0 is that
                // event's result column and 1 is its position column.
                RepeatingColumnPattern.Pointers pointers = this.columns.Events.GetPointersFromColumnNumber(columnNo);
                if (pointers.PatternPtr == 0)
                {
                    Event thisEvent = this.DataTableCacheGet.Event.CombinedEvent.Events[pointers.RepeatPtr];
                    // An event's short combined-results title is preferred, and its full name is
                    // used only when that title is null or empty.
                    if (!String.IsNullOrEmpty(thisEvent.Config.EventTitleShortForCombinedResults))
                    {
                        return thisEvent.Config.EventTitleShortForCombinedResults;
                    }
                    else
                    {
                        return thisEvent.Name;
                    }
                }
                else if (combinedEventClass == null || ColumnOnScoreboard(this.columns.Events.GetColumn(pointers.RepeatPtr, 0).Number))
                {
                    // The position column is titled "Pos." when no class is given or when the same
                    // event's result column is on the scoreboard; otherwise it takes the event
                    // name, so that the event is still labelled when only its position column
                    // shows.
                    return "Pos.";
                }
                else
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.Events[pointers.RepeatPtr].Name;
                }
            }

            if (columnNo == this.columns.Position.Number)
            {
                return "Pos.";
            }
            if (columnNo == this.columns.BibNumber.Number)
            {
                // The bib label comes from the combined event, so its wording follows that event's
                // bib number type.
                return Entry.BibNumberTypeLabel(this.DataTableCacheGet.Event.CombinedEvent, true);
            }
            if (columnNo == this.columns.Name.Number)
            {
                return "Name";
            }
            if (columnNo == this.columns.Club.Number)
            {
                if (this.DataTableCacheGet.Event.CombinedEvent.ClubType != null)
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
                }
                else
                {
                    // With no club type set the title is blank, which matches
                    // EnabledColumnsPerClass leaving the club column disabled.
                    return String.Empty;
                }
            }
            if (columnNo == this.columns.Country.Number)
            {
                // The country column shows flag images (see GetParameters), so only the column
                // selector gets a text title for it.
                if (combinedEventClass == null)
                {
                    return "Country";
                }
                else
                {
                    return String.Empty;
                }
            }
            if (columnNo == this.columns.Eligibility.Number)
            {
                // When there is exactly one eligibility, its name is used as the column title;
                // zero or several give the generic "Eligibility".
                if (this.DataTableCacheGet.Event.CombinedEvent.Eligibility.Length == 1)
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.Eligibility[0].Name;
                }
                else
                {
                    return "Eligibility";
                }
            }
            if (columnNo == this.columns.Category.Number)
            {
                if (this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null)
                {
                    return this.DataTableCacheGet.Event.CombinedEvent.CategoryType.Label;
                }
                else
                {
                    return String.Empty;
                }
            }
            if (columnNo == this.columns.Total.Number)
            {
                if (combinedEventClass == null)
                {
                    return "Total";
                }
                else
                {
                    // Per class, the total column uses the class's own label for its total.
                    return combinedEventClass.LabelForTotal;
                }
            }
            if (columnNo == this.columns.TotalTime.Number)
            {
                return "Total Time";
            }
            if (columnNo == this.columns.Handicap.Number)
            {
                if (combinedEventClass == null)
                {
                    return "Handicap";
                }
                else if (HandicapTypeHelper.HandicapResultsApply(combinedEventClass) == HandicapTypeHelper.HandicapResultType.None)
                {
                    // A class whose handicap results type is None gets a blank handicap title,
                    // matching EnabledColumnsPerClass, which then disables both handicap columns.
                    return String.Empty;
                }
                else
                {
                    return HandicapTypeHelper.HandicapName(combinedEventClass);
                }
            }
            if (columnNo == this.columns.HandicapTotal.Number)
            {
                if (combinedEventClass == null)
                {
                    return "Handicap Total";
                }
                else if (HandicapTypeHelper.HandicapResultsApply(combinedEventClass) == HandicapTypeHelper.HandicapResultType.None)
                {
                    return String.Empty;
                }
                else
                {
                    // Joins the handicap name and the class's total label with a space; for
                    // example, a handicap name "H" and a total label "Points" give "H Points".
                    return HandicapTypeHelper.HandicapName(combinedEventClass) + " " + combinedEventClass.LabelForTotal;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// The default width of a column.
        /// </summary>
        /// <param name="columnNo">Column number</param>
        /// <returns>The default number of characters to take up.</returns>
        protected override int GetDefaultWidth(int columnNo)
        {
            // Widths are default character counts; custom-field columns take 12 each.
            if (this.columns.CustomFields.ContainsColumnNo(columnNo))
            {
                return 12;
            }

            if (this.columns.Events.ContainsColumnNo(columnNo))
            {
                // An event's result column (pattern 0) gets 10 characters and its position column
                // (pattern 1) gets 5.
                if (this.columns.Events.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
                {
                    return 10;
                }
                else
                {
                    return 5;
                }
            }

            if (columnNo == this.columns.Position.Number)
            {
                return 5;
            }
            if (columnNo == this.columns.BibNumber.Number)
            {
                return 8;
            }
            if (columnNo == this.columns.Name.Number)
            {
                return 19;
            }
            if (columnNo == this.columns.Category.Number)
            {
                return 6;
            }
            if (columnNo == this.columns.Eligibility.Number)
            {
                return 6;
            }
            if (columnNo == this.columns.Club.Number)
            {
                // The club width is worked out from the combined event rather than being a fixed
                // number.
                return DefaultClubWidth(this.DataTableCacheGet.Event.CombinedEvent);
            }
            if (columnNo == this.columns.Country.Number)
            {
                return 3;
            }
            if (columnNo == this.columns.Total.Number)
            {
                return 10;
            }
            if (columnNo == this.columns.TotalTime.Number)
            {
                return 10;
            }
            if (columnNo == this.columns.Handicap.Number)
            {
                return 6;
            }
            if (columnNo == this.columns.HandicapTotal.Number)
            {
                return 10;
            }

            // A column number that matches no known column falls through to 100.
            return 100;
        }

        /// <summary>
        /// Get whether a column is right aligned.
        /// </summary>
        /// <param name="columnNo">The column.</param>
        /// <returns>True = right aligned.</returns>
        protected override bool GetRightAlign(int columnNo)
        {
            // Event result columns are right aligned, but their position columns are not.
            if (this.columns.Events.ContainsColumnNo(columnNo) && this.columns.Events.GetPointersFromColumnNumber(columnNo).PatternPtr == 0)
            {
                return true;
            }
            // Numeric summary columns (total, total time, handicap and handicap total) are right
            // aligned; every other column is left aligned.
            if (columnNo == this.columns.Total.Number || columnNo == this.columns.Total.Number || columnNo == this.columns.TotalTime.Number || columnNo == this.columns.Handicap.Number || columnNo == this.columns.HandicapTotal.Number)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get parameters object.
        /// </summary>
        protected override ScoreboardParameters GetParameters
        {
            get
            {
                ScoreboardParameters scoreboardParameters = base.GetParameters;
                // Marks the country column as an image column; its cell text is a flag file name
                // taken from GetResultValueString.
                scoreboardParameters.ImageColumns = new int[] { this.columns.Country.Number };
                return scoreboardParameters;
            }
        }

        /// <summary>
        /// Refresh results.
        /// </summary>
        /// <param name="topN">Optional format limited to top N</param>
        /// <returns>Results object.</returns>
        protected override ScoreboardResultsSetsTransfer RefreshResults(int? topN)
        {
            // Collects one ScoreboardResultSet per results set per panel, each tagged with the
            // number of the panel it belongs to.
            List<ScoreboardResultSet> scoreboardResultSets = new List<ScoreboardResultSet>();

            // see if we have already calculated results for this set
            Dictionary<CombinedEventClassResultsSet, ScoreboardResultSet> previouslyCalculatedResultSets = new Dictionary<CombinedEventClassResultsSet, ScoreboardResultSet>();

            // Holds exactly one title per panel, in panel order, with an empty string when the
            // panel gets no joined title.
            List<string> resultTitles = new List<string>();
            int panelNo = 0;
            // Each element of Values is one panel's selected classes; panelNo moves in step with
            // this loop.
            foreach (CombinedEventClass[] combinedEventClasses in this.courseClasses.Values)
            {
                List<string> titles = new List<string>();
                // GetResultsSets turns the selected classes into results sets, split by category
                // when category results are switched on; each set's title is recorded for the
                // panel title.
                foreach (CombinedEventClassResultsSet combinedEventClassResultsSet in CombinedEventClassResultsSet.GetResultsSets(combinedEventClasses, this.courseClasses.Selections.CategoryResults))
                {
                    titles.Add(combinedEventClassResultsSet.Title);
                    // A set already calculated for an earlier panel is matched by dictionary key
                    // equality, and its titles and results arrays are reused under this panel's
                    // number instead of calculating the results again.
                    if (previouslyCalculatedResultSets.ContainsKey(combinedEventClassResultsSet))
                    {
                        scoreboardResultSets.Add(new ScoreboardResultSet(panelNo, combinedEventClassResultsSet.Title, previouslyCalculatedResultSets[combinedEventClassResultsSet].Titles, previouslyCalculatedResultSets[combinedEventClassResultsSet].Results));
                    }
                    else
                    {
                        List<string> scoreboardColumnTitles = new List<string>();
                        // Titles are built for every column, including disabled ones, with the
                        // set's class as context, so the title array lines up with each row's
                        // cells by column number.
                        for (int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++)
                        {
                            scoreboardColumnTitles.Add(GetTitleInternal(columnNo, combinedEventClassResultsSet.CombinedEventClass));
                        }
                        // Columns not enabled for this set's class still get an empty cell with no
                        // font style, so every row has exactly NumberColumns cells.
                        List<int> enabledColumnNos = new List<int>(EnabledColumnsPerClass(combinedEventClassResultsSet.CombinedEventClass));
                        List<ScoreboardResult[]> scoreboardResults = new List<ScoreboardResult[]>();
                        // CalcResults takes the set's class and categories, the eligibility
                        // selection, the only-competed-all-events flag, the handicap selection and
                        // the optional top-N limit; each returned result becomes one row.
                        foreach (CombinedEventResult result in CombinedEventResult.CalcResults(combinedEventClassResultsSet.CombinedEventClass, combinedEventClassResultsSet.Categories, this.courseClasses.Selections.Eligibility, this.courseClasses.OnlyCompetedAllEvents, this.courseClasses.Selections.HandicapResults, topN).ReturnValue)
                        {
                            List<ScoreboardResult> scoreboardResult = new List<ScoreboardResult>();
                            for (int columnNo = 0; columnNo < this.columns.NumberColumns; columnNo++)
                            {
                                if (!enabledColumnNos.Contains(columnNo))
                                {
                                    scoreboardResult.Add(new ScoreboardResult(String.Empty, null));
                                }
                                else
                                {
                                    scoreboardResult.Add(GetResultValue(result, columnNo));
                                }
                            }
                            scoreboardResults.Add(scoreboardResult.ToArray());
                        }
                        ScoreboardResultSet scoreboardResultSet = new ScoreboardResultSet(panelNo, combinedEventClassResultsSet.Title, scoreboardColumnTitles.ToArray(), scoreboardResults.ToArray());
                        scoreboardResultSets.Add(scoreboardResultSet);
                        // The finished set is stored so that later panels selecting an equal set
                        // reuse it.
                        previouslyCalculatedResultSets.Add(combinedEventClassResultsSet, scoreboardResultSet);
                    }
                }

                // A panel's title joins its set titles only when there is more than one set and
                // not everything is selected; for example, sets "M21" and "W21" give "M21, W21".
                // Otherwise the title is empty.
                if (titles.Count > 1 && !this.courseClasses.AllSelected)
                {
                    resultTitles.Add(String.Join(", ", titles.ToArray()));
                }
                else
                {
                    resultTitles.Add(String.Empty);
                }
                // Incremented once per panel even when a panel produced no results sets, so panel
                // numbers stay aligned with Values.
                panelNo++;
            }

            // Ends up false only when exactly one course (in course mode) or one class (in class
            // mode) exists, and either category results are off or that class has at most one
            // category; in every other case it is true.
            bool hideSingleResultCategory;
            CombinedEventClass firstCombinedEventClass = null;
            if (this.courseClasses.CourseBased)
            {
                if (this.combinedEventClassSelectionHelper.AllCourses.Length == 1)
                {
                    firstCombinedEventClass = this.combinedEventClassSelectionHelper.AllCourses[0];
                }
            }
            else
            {
                if (this.combinedEventClassSelectionHelper.AllClasses.Length == 1)
                {
                    firstCombinedEventClass = this.combinedEventClassSelectionHelper.AllClasses[0];
                }
            }
            if (firstCombinedEventClass == null)
            {
                hideSingleResultCategory = true;
            }
            else if (!this.courseClasses.Selections.CategoryResults)
            {
                hideSingleResultCategory = false;
            }
            else
            {
                hideSingleResultCategory = CategoryResultsCategories.GetCategories(firstCombinedEventClass).Length > 1;
            }

            return new ScoreboardResultsSetsTransfer(scoreboardResultSets.ToArray(), hideSingleResultCategory, resultTitles.ToArray());
        }

        /// <summary>
        /// Event columns return a styled cell and all other columns return plain text. The loop
        /// looks for the class's event detail whose event is the combined event's event at
        /// RepeatPtr, because eventDetailNo indexes the class's details rather than the combined
        /// event's events.
        /// </summary>
        private ScoreboardResult GetResultValue(CombinedEventResult result, int columnNo)
        {
            if (this.columns.Events.ContainsColumnNo(columnNo))
            {
                RepeatingColumnPattern.Pointers pointers = this.columns.Events.GetPointersFromColumnNumber(columnNo);
                for (int eventDetailNo = 0; eventDetailNo < result.CombinedEventClass.EventDetails.Length; eventDetailNo++)
                {
                    if (result.CombinedEventClass.EventDetails[eventDetailNo].Event == result.CombinedEventClass.CombinedEvent.Events[pointers.RepeatPtr])
                    {
                        FontStyle? fontStyle = null;
                        // A discarded event result is struck through in both its result column and
                        // its position column.
                        if (result.Discarded(eventDetailNo))
                        {
                            fontStyle = FontStyle.Strikeout;
                        }
                        if (pointers.PatternPtr == 0)
                        {
                            return new ScoreboardResult(result.EventResultDisplay(false, eventDetailNo), fontStyle);
                        }
                        else if (result.EventPosition(eventDetailNo) != null && result.EventPosition(eventDetailNo).GotResult)
                        {
                            // The position is shown in brackets, and only when an event position
                            // exists and has a result.
                            return new ScoreboardResult("(" + result.EventPosition(eventDetailNo).PositionOrdinal.ToString() + ")", fontStyle);
                        }
                        else
                        {
                            return new ScoreboardResult(String.Empty, null);
                        }
                    }
                }
                // An event that the result's class does not include gives a blank cell.
                return new ScoreboardResult(String.Empty, null);
            }

            return new ScoreboardResult(GetResultValueString(result, columnNo), null);
        }

        private string GetResultValueString(CombinedEventResult result, int columnNo)
        {
            if (this.columns.CustomFields.ContainsColumnNo(columnNo))
            {
                return result.Entry.GetManualValueAsString(result.CombinedEventClass.CombinedEvent.VisibleCustomFields[this.columns.CustomFields.GetRepeatPtrFromColumnNumber(columnNo)]);
            }
            if (columnNo == this.columns.Position.Number)
            {
                // A result with no position, for example when no overall position was given, shows
                // blank.
                if (result.Position == null)
                {
                    return String.Empty;
                }
                else
                {
                    return result.Position.ToString();
                }
            }
            if (columnNo == this.columns.BibNumber.Number)
            {
                return result.Entry.BibNumberForDisplay(true).Number;
            }
            if (columnNo == this.columns.Name.Number)
            {
                return result.Entry.NameForDisplay;
            }
            if (columnNo == this.columns.Club.Number)
            {
                return result.Entry.Club;
            }
            if (columnNo == this.columns.Country.Number)
            {
                // Returns a flag file name rather than text; the cell is drawn as an image because
                // the country column is listed in ImageColumns.
                return FlagsHelper.GetFlagFilename(result.Entry.Country);
            }
            if (columnNo == this.columns.Eligibility.Number)
            {
                return result.Entry.EligibilityString;
            }
            if (columnNo == this.columns.Category.Number)
            {
                return result.Entry.Category;
            }
            if (columnNo == this.columns.Total.Number)
            {
                // The total column calls OverallResultDisplay with false, and the handicap total
                // column below calls the same method with true.
                return result.OverallResultDisplay(false);
            }
            if (columnNo == this.columns.TotalTime.Number)
            {
                // The total elapsed time is formatted with the combined event's display time
                // format.
                return result.CombinedEventClass.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, result.TotalTime());
            }
            if (columnNo == this.columns.Handicap.Number)
            {
                if (result.Entry.Handicap == null)
                {
                    return String.Empty;
                }
                else
                {
                    return result.Entry.Handicap.Value.ToString();
                }
            }
            if (columnNo == this.columns.HandicapTotal.Number)
            {
                return result.OverallResultDisplay(true);
            }
            return String.Empty;
        }

        /// <summary>
        /// Get enabled columns based on contents of event.
        /// </summary>
        /// <returns>Array of enabled columns.</returns>
        protected override int[] EnabledColumns()
        {
            // Returns the union of the enabled columns of every distinct selected class, without
            // duplicates and in the order each column is first met.
            List<int> enabledColumns = new List<int>();

            foreach (CombinedEventClass combinedEventClass in this.courseClasses.UniqueValues)
            {
                foreach (int columnNo in EnabledColumnsPerClass(combinedEventClass))
                {
                    if (!enabledColumns.Contains(columnNo))
                    {
                        enabledColumns.Add(columnNo);
                    }
                }
            }

            return enabledColumns.ToArray();
        }

        private int[] EnabledColumnsPerClass(CombinedEventClass combinedEventClass)
        {
            List<int> enabledColumns = new List<int>();

            // Name and total are enabled for every class; every other column depends on the
            // combined event or on the class.
            enabledColumns.Add(this.columns.Name.Number);
            enabledColumns.Add(this.columns.Total.Number);

            // The position column is enabled only when the combined event has no non-competitive
            // sort order.
            if (combinedEventClass.CombinedEvent.NonCompetitiveEventSortOrder == null)
            {
                enabledColumns.Add(this.columns.Position.Number);
            }
            if (combinedEventClass.CombinedEvent.BibNumberApplies(true))
            {
                enabledColumns.Add(this.columns.BibNumber.Number);
            }
            if (combinedEventClass.CombinedEvent.Eligibility.Length > 0)
            {
                enabledColumns.Add(this.columns.Eligibility.Number);
            }
            if (combinedEventClass.CombinedEvent.CategoryType != null)
            {
                enabledColumns.Add(this.columns.Category.Number);
            }
            if (combinedEventClass.CombinedEvent.ClubType != null)
            {
                enabledColumns.Add(this.columns.Club.Number);
            }
            if (combinedEventClass.CombinedEvent.UseCountry)
            {
                enabledColumns.Add(this.columns.Country.Number);
            }
            // The handicap and handicap total columns are enabled together, only when some
            // handicap result type applies to the class.
            if (HandicapTypeHelper.HandicapResultsApply(combinedEventClass) != HandicapTypeHelper.HandicapResultType.None)
            {
                enabledColumns.Add(this.columns.Handicap.Number);
                enabledColumns.Add(this.columns.HandicapTotal.Number);
            }
            // The custom-field columns line up one-to-one with VisibleCustomFields, which has the
            // same length they were created with.
            for (int customFieldNo = 0; customFieldNo < combinedEventClass.CombinedEvent.VisibleCustomFields.Length; customFieldNo++)
            {
                enabledColumns.Add(this.columns.CustomFields.Columns[customFieldNo].Number);
            }
            if (combinedEventClass.TotalTimeColumnApplies)
            {
                enabledColumns.Add(this.columns.TotalTime.Number);
            }
            // For each event that the class has a detail for, its result column is enabled, and
            // its position column too when the class shows positions; events the class lacks stay
            // disabled.
            for (int eventNo = 0; eventNo < combinedEventClass.CombinedEvent.Events.Length; eventNo++)
            {
                bool got = false;
                foreach (CombinedEventClass.CombinedEventClassEventDetail eventDetail in combinedEventClass.EventDetails)
                {
                    if (eventDetail.Event == combinedEventClass.CombinedEvent.Events[eventNo])
                    {
                        got = true;
                        break;
                    }
                }
                if (got)
                {
                    enabledColumns.Add(this.columns.Events.GetColumn(eventNo, 0).Number);
                    if (combinedEventClass.ShowPosition)
                    {
                        enabledColumns.Add(this.columns.Events.GetColumn(eventNo, 1).Number);
                    }
                }
            }

            return enabledColumns.ToArray();
        }

        /// <summary>
        /// Logo specific use (applies to scoreboard views only), null = no logo.
        /// </summary>
        protected override EventLogo.LogoSpecificUse? SpecificUseForLogo
        {
            get
            {
                return EventLogo.LogoSpecificUse.CombinedEvent;
            }
        }

        /// <summary>
        /// Repeating groups take one column per visible custom field and two columns per event
        /// (result, then position); for example, 3 events give 6 event columns.
        /// </summary>
        private class Columns : ColumnsBase
        {
            public Columns(CombinedEvent combinedEvent) : base(false)
            {
                this.Position = new Column(this.columns);
                this.BibNumber = new Column(this.columns);
                this.Name = new Column(this.columns);
                this.Club = new Column(this.columns);
                this.Country = new Column(this.columns);
                this.Eligibility = new Column(this.columns);
                this.CustomFields = new RepeatingColumn(this.columns, combinedEvent.VisibleCustomFields.Length);
                this.Category = new Column(this.columns);
                this.Events = new RepeatingColumnPattern(this.columns, combinedEvent.Events.Length, 2);
                this.Total = new Column(this.columns);
                this.TotalTime = new Column(this.columns);
                this.Handicap = new Column(this.columns);
                this.HandicapTotal = new Column(this.columns);
            }
            public Column Position { get; private set; }
            public Column BibNumber { get; private set; }
            public Column Name { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public Column Eligibility { get; private set; }
            public RepeatingColumn CustomFields { get; private set; }
            public Column Category { get; private set; }
            public RepeatingColumnPattern Events { get; private set; }
            public Column Total { get; private set; }
            public Column TotalTime { get; private set; }
            public Column Handicap { get; private set; }
            public Column HandicapTotal { get; private set; }
        }

    }
}
