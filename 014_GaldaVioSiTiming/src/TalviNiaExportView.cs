/*
 * Builds a multi-stage results CSV for a combined event: one row per combined result, followed by
 * the entries that have none. ReallyWrite gathers the combined results of every class. For each
 * result it walks the stages up to and including the current event, filling stage start, finish
 * and result cells, summing manual time penalties and deriving a one-letter status.
 * UpdateLineWithEntryDetails fills the person columns shared by both kinds of row. The nested
 * Columns class fixes column order and titles, with one three-column block per stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Constants;
using View = GaldaVio.WinBase.View;
using Button = GaldaVio.WinBase.Button;
using ManualValue = GaldaVio.SiTimingBase.ManualValue;


namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Export of multi-stage results in the TalviNia layout: per stage start, finish and result,
    /// then penalty, overall, status and rank, followed by entries without results marked DNS.
    /// </summary>
    public class TalviNiaExportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {

        /// <summary>
        /// Created in DelayedBuild; ReallyWrite saves through it.
        /// </summary>
        private CsvControl filename;

        public TalviNiaExportView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }
        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, false, null);
            this.filename.Label = "Filename";

            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);

        }


        public override string GetName()
        {
            return "Multi-Stage Race Export";
        }
        /// <summary>
        /// Shown only when the event has the TalviNia results format switched on and combined
        /// results are available.
        /// </summary>
        protected override bool CanShowView()
        {
            // Starts from the base decision and can only turn it off; both checks read the current
            // event from the cache.
            bool ret = base.CanShowView();
            Event eventObj = this.DataTableCacheGet.Event;

            if (!eventObj.CombinedEvent.GetSpecialResultsFormat(SpecialResultsFormats.TalviNia))
            {
                ret = false;
            }
            if (!CombinedEventClass.CombinedResultsAvailable(eventObj))
            {
                ret = false;
            }

            return ret;
        }

        public void WriteFile()
        {
            if (this.ValidateView())
            {
                // ReallyWrite is passed as the confirmation callback, so nothing is exported until
                // the question is answered.
                this.Application.ShowQuestion("Export?", this.ReallyWrite, null);
            }
        }

        private void ReallyWrite()
        {
            // The view is validated again when the confirmation callback runs, not only when
            // WriteFile asked the question.
            if (this.ValidateView())
            {
                Event eventObj = this.DataTableCacheGet.Event;

                // Results of every class of the combined event, up to this event.
                List<CombinedEventResult> allResults = new List<CombinedEventResult>();
                foreach (CombinedEventClass combinedEventClass in CombinedEventClass.GetCoursesClassesForResults(eventObj, false).ReturnValue)
                    allResults.AddRange(CombinedEventResult.CalcResults(combinedEventClass, null, null, false, false, null).ReturnValue);
                CombinedEventResult[] results = allResults.ToArray();
                // One stage per event of the combined event, so with three events the stage block
                // spans nine columns.
                Columns columns = new Columns(eventObj.CombinedEvent.Events.Length);

                CSV csv = new CSV(columns.NumberColumns);
                csv.Titles = columns.Titles;

                // Starts as every entry on the combined event; each entry that has a result is
                // removed below, and the ones left are written as DNS rows.
                List<Entry> entriesWithNoResults = new List<Entry>();
                entriesWithNoResults.AddRange(Entry.GetAllEntriesOnCombinedEvent(eventObj.CombinedEvent));

                foreach (CombinedEventResult result in results)
                {
                    entriesWithNoResults.Remove(result.Entry);

                    string[] line = csv.CreateLineTemplate();
                    this.UpdateLineWithEntryDetails(columns, line, result.Entry);

                    // Per-result flags. canQuery turns false once a processed stage before the
                    // latest lacked an OK result. result_in_any_ce records any OK stage.
                    // result_in_all_ce ends up holding only whether the last processed stage was
                    // OK. signed_in_but_not_ran holds whether that last stage had result data on
                    // an entry with a class.
                    bool canQuery = true;
                    bool result_in_any_ce = false;
                    bool result_in_all_ce = true;
                    bool signed_in_but_not_ran = false;
                    TimeSpan penalty = TimeSpan.Zero;

                    bool hit_current_ce = false;
                    // Stages are read in combined-event order; hit_current_ce is set only after
                    // the current event has been handled, so that stage is included and all later
                    // stages are skipped.
                    for (int i = 0; i < eventObj.CombinedEvent.Events.Length; i++)
                    {
                        if (!hit_current_ce)
                        {
                            signed_in_but_not_ran = false;
                            // Only the first entry-event found for this stage is read.
                            EntryEvent[] eventEntryEvents = EntryEvent.GetForEntryMaster(result.Entry, eventObj.CombinedEvent.Events[i]);
                            if (eventEntryEvents.Length > 0)
                            {
                                // Start and finish cells are filled only when the stage has result
                                // data and a class; they hold times of day from the start and
                                // finish splits.
                                if (eventEntryEvents[0].Class != null && eventEntryEvents[0].GotResultData)
                                {
                                    signed_in_but_not_ran = true;

                                    foreach (StoredSplit split in eventEntryEvents[0].Result.Splits)
                                    {
                                        if (split.CourseControlNumber.HasValue)
                                        {
                                            if (split.CourseControlNumber.Value == CourseControl.StartControlNumber)
                                            {
                                                line[columns.Stages.GetColumn(i, 0).Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, split.TimeOfDay);
                                            }

                                            if (split.CourseControlNumber.Value == CourseControl.FinishControlNumber)
                                            {
                                                line[columns.Stages.GetColumn(i, 1).Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, split.TimeOfDay);
                                            }
                                        }
                                    }
                                    // A TimePenaltyAdjust manual value in seconds form is added to
                                    // the running penalty; 30 seconds in stage 1 and 60 in stage 2
                                    // give a total of 90 seconds.
                                    ManualValue.ManualValueSeconds manPenalty = eventEntryEvents[0].GetManualValue("TimePenaltyAdjust") as ManualValue.ManualValueSeconds;
                                    if (manPenalty != null)
                                    {
                                        penalty += manPenalty.ValueAsTimeSpan;
                                    }
                                }
                            }

                            // The stage result cell is set only for a result that is not
                            // disqualified, independently of the start and finish cells.
                            if (result.GotResultAndNotDisq(i))
                            {
                                line[columns.Stages.GetColumn(i, 2).Number] = result.EventResultDisplay(false, i);
                            }

                            // Order matters: canQuery reads result_in_all_ce from the previous
                            // stage before that flag is overwritten. Example: stage 1 not OK and
                            // stage 2 OK give canQuery false while stage 2 is processed.
                            canQuery = result_in_all_ce ? canQuery : false;
                            result_in_any_ce = result.GotResultAndNotDisq(i) ? true : result_in_any_ce;
                            result_in_all_ce = result.GotResultAndNotDisq(i);
                            if (eventObj.CombinedEvent.Events[i] == eventObj)
                            {
                                hit_current_ce = true;
                            }
                        }
                    }

                    // The overall cell needs OKOverallAllEvents, while the penalty cell is written
                    // for every row, showing zero when no adjustment was found.
                    if (result.OKOverallAllEvents)
                    {
                        line[columns.overall.Number] = result.OverallResultDisplay(false);
                    }
                    line[columns.penalty.Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, penalty);

                    string status;

                    if (!result_in_any_ce)
                    {
                        status = "W";
                    }
                    else if (result.OKOverallAllEvents)
                    {
                        status = "A";
                    }
                    else if (result_in_all_ce)
                    {
                        status = "U";
                    }
                    else if (canQuery && !signed_in_but_not_ran)
                    {
                        status = "I";
                    }
                    else
                    {
                        status = "W";
                    }

                    line[columns.Status.Number] = status;

                    // Rank stays blank unless the combined position exists and has a result.
                    if (result.Position != null && result.Position.GotResult)
                    {
                        line[columns.Rank.Number] = result.Position.PositionOrdinal.ToString();
                    }

                    csv.AddLine(line);
                }

                // The entries left over are sorted by club and get only person details plus DNS,
                // with every stage cell blank.
                Entry[] entriesWithNoResultsArr = entriesWithNoResults.ToArray();
                Array.Sort(entriesWithNoResultsArr,
                    new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.Club));

                foreach (Entry entry in entriesWithNoResultsArr)
                {
                    string[] line = csv.CreateLineTemplate();
                    this.UpdateLineWithEntryDetails(columns, line, entry);
                    line[columns.Status.Number] = "DNS";
                    csv.AddLine(line);
                }

                // Only the save is wrapped in the try; an exception there is logged and the
                // completion message is skipped.
                try
                {
                    this.filename.Save(csv);
                    this.Application.ShowMessage("Export complete.");
                }
                catch (Exception e)
                {
                    this.Application.LogException(e);
                }
            }
        }

        /// <summary>
        /// Fills the person columns for result rows and DNS rows alike; the bib goes into both
        /// Bib_Number and competitor_primary.
        /// </summary>
        private void UpdateLineWithEntryDetails(Columns columns, string[] line, Entry entry)
        {
            line[columns.Bib_Number.Number] = entry.BibNumberForDisplay(true).Number;
            // Names come from the first competitor only, and only when the name style uses
            // competitor names.
            if (entry.CombinedEvent.NameStyleType.UseCompetitorNames && entry.Competitors.Length > 0)
            {
                line[columns.First_Name.Number] = entry.Competitors[0].ForenameSurname.Forename;
                line[columns.Last_Name.Number] = entry.Competitors[0].ForenameSurname.Surname;
            }
            if (entry.CombinedEvent.CategoryType != null && !String.IsNullOrEmpty(entry.Category))
            {
                // Sex and age are derived from the category: sex only when the category maps to
                // exactly one gender, and age from the derived date of birth at the event's age
                // date. Example: a category that yields both genders leaves Sex blank.
                CategoryType.GenderDateOfBirthCalculated categoryPersonData =
                    entry.CombinedEvent.CategoryType.GetGenderDateOfBirthCalculatedFromCategory(entry.CombinedEvent.DateForAge, entry.Category);
                if (categoryPersonData.Genders.Length == 1)
                {
                    line[columns.Sex.Number] = categoryPersonData.Genders[0].ToString();
                }

                if (categoryPersonData.DateOfBirth != null)
                {
                    line[columns.Age.Number] = AgeAtHelper.CalcAgeAt(entry.CombinedEvent.DateForAge, categoryPersonData.DateOfBirth.Value).ToString();
                }
            }
            if (entry.CombinedEvent.UseCountry)
            {
                line[columns.Nationality.Number] = entry.Country;
            }

            line[columns.competitor_primary.Number] = entry.BibNumberForDisplay(true).Number;
        }

        /// <summary>
        /// Column numbers follow construction order, so moving an assignment in the constructor
        /// moves that column in the file; Bib_Number hides the base member of that name.
        /// </summary>
        class Columns : ColumnsBase
        {
            new public Column Bib_Number { get; private set; }
            public Column Last_Name { get; private set; }
            public Column First_Name { get; private set; }
            public Column Sex { get; private set; }
            public Column Age { get; private set; }
            public Column Nationality { get; private set; }

            public RepeatingColumnPattern Stages { get; private set; }

            public Column penalty { get; private set; }
            public Column overall { get; private set; }
            public Column Team_Sponsor { get; private set; }
            public Column Bio { get; private set; }
            public Column Charity { get; private set; }
            public Column competitor_primary { get; private set; }

            public Column Status { get; private set; }
            public Column Rank { get; private set; }

            public Column Tent { get; private set; }

            public Columns(int numStages)
                : base(false)
            {
                this.Bib_Number = new Column(this.columns);
                this.Last_Name = new Column(this.columns);
                this.First_Name = new Column(this.columns);
                this.Sex = new Column(this.columns);
                this.Age = new Column(this.columns);
                this.Nationality = new Column(this.columns);

                // The stage block sits between Nationality and penalty. Each stage has three
                // columns, start, finish and result, which match the pattern indexes 0, 1 and 2
                // that ReallyWrite writes to.
                this.Stages = new RepeatingColumnPattern(this.columns, numStages, 3);

                this.penalty = new Column(this.columns);
                this.overall = new Column(this.columns);
                this.Team_Sponsor = new Column(this.columns);
                this.Bio = new Column(this.columns);
                this.Charity = new Column(this.columns);
                this.competitor_primary = new Column(this.columns);

                this.Status = new Column(this.columns);
                this.Rank = new Column(this.columns);
                this.Tent = new Column(this.columns);

            }

            /// <summary>
            /// Stage columns get generated titles from a zero-based repeat index, so the second
            /// stage's finish is stage2_finish and its result is just stage2; all other columns use
            /// the base title.
            /// </summary>
            protected override string ColumnTitle(Column col)
            {
                if (this.Stages.ContainsColumnNo(col.Number))
                {
                    RepeatingColumnPattern.Pointers ptrs = this.Stages.GetPointersFromColumnNumber(col.Number);
                    string ret = "stage" + (ptrs.RepeatPtr + 1).ToString();

                    switch (ptrs.PatternPtr)
                    {
                        case 0:
                            ret += "_start";
                            break;
                        case 1:
                            ret += "_finish";
                            break;
                        case 2:
                            break;
                    }

                    return ret;
                }
                else
                {
                    return base.ColumnTitle(col);
                }
            }
        }
    }
}
