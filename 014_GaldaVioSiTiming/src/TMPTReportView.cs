/*
 * Builds a CSV report of a team event and saves it through the view's file control, after the user
 * confirms. Each leg of the combined event adds six columns per team, so a three-leg event gives 4
 * + 18 = 22 columns. The view can only be shown when the combined event has the TMPT special
 * results format turned on. WriteFile validates the view, asks the question, then builds the
 * header row, one sorted row per team, and saves the CSV.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using static GaldaVio.Base.LicenceDetails;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming;

/// <summary>
/// View for outputting the TMPT report for an event.
/// </summary>
public class TMPTReportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>,
                              IWriteFileView, ILicenceRestrictedView
{
    /// <summary>
    /// Holds the csv file to write to.
    /// </summary>
    private CsvControl csvFile;

    public TMPTReportView(SiTiming application, View parentView) :
        base(application, parentView, false)
    {
    }

    protected override void DelayedBuild()
    {
        // The filename chosen here is where WriteFile saves the finished CSV.
        this.csvFile = new CsvControl(this, false, null) { Label = "Filename" };
        // The button runs the write-file action, which leads to WriteFile.
        var export = new Button(this);
        export.SetAction(WinAction.WriteFile);
    }

    public override string GetName()
    {
        return "TMPT Report";
    }

    /// <summary>
    /// The view needs a Professional licence.
    /// </summary>
    public Products LicenceProductRequired()
    {
        return Products.Professional;
    }

    protected override bool CanShowView()
    {
        // The base checks still apply, and the format check can only turn the result to false,
        // never back to true.
        var ok = base.CanShowView();

        var evt = this.DataTableCacheGet.Event.CombinedEvent;
        if (!evt.GetSpecialResultsFormat(SpecialResultsFormats.TMPT))
            ok = false;

        return ok;
    }

    public void WriteFile()
    {
        // Nothing is built or asked until the view's inputs pass validation.
        if (ValidateView())
        {
            // The whole export runs inside the delegate, so it only happens if the user answers
            // yes.
            Application.ShowQuestion(
                "Export report?",
                delegate
                {
                    var combinedEvent = DataTableCacheGet.Event.CombinedEvent;
                    // Each event of the combined event is one leg, in array order, and leg N's
                    // columns come from Events[N-1].
                    var eventsToInclude = combinedEvent.Events;

                    // Column count is four team columns plus six per leg, matching the header
                    // built below.
                    var csv = new CSV(4 + 6 * eventsToInclude.Length);

                    var line = new List<string> { "Team No", "Team Name", "Category", "Overall Status" };

                    // Header legs are numbered from 1, while the data loop below indexes legs from
                    // 0.
                    for (var leg = 1; leg <= eventsToInclude.Length; leg++)
                    {
                        line.Add("Status " + leg);
                        line.Add("Finish Time " + leg);
                        line.Add("Penalty Time " + leg);
                        line.Add("Stage Time " + leg);
                        line.Add("Penalty Loops " + leg);
                        line.Add("Sections " + leg);
                    }

                    csv.AddLine(line.ToArray());

                    var entries = Entry.GetAllEntriesOnCombinedEvent(combinedEvent);
                    // Rows are ordered by the organisers' sort order for the combined event.
                    Array.Sort(entries, new Entry.EntrySorter(combinedEvent, Entry.SortOrder.Organisers));

                    foreach (var entry in entries)
                    {
                        var row = csv.CreateLineTemplate();

                        // Columns 0 to 2 hold bib number, name and category; column 3 is filled
                        // only after all legs are seen.
                        row[0] = entry.BibNumberForDisplay(true).Number;
                        row[1] = entry.NameForDisplay;
                        row[2] = entry.Category;

                        // Overall status starts as OK and can only drop to DNF or DSQ as the legs
                        // are checked.
                        var overallStatus = "OK";
                        // Once a DSQ is seen, a later leg with no result no longer turns the
                        // overall status into DNF.
                        var alreadyDsqOrNP = false;

                        for (var leg = 0; leg < eventsToInclude.Length; leg++)
                        {
                            // Only the first entry event found for the team on this leg is used.
                            var ees = EntryEvent.GetForEntryMaster(entry, eventsToInclude[leg]);
                            // A leg counts as having no result when there is no entry event, its
                            // class is null, or it has no result data; its six cells stay as the
                            // row template made them.
                            if ((ees.Length == 0) || !(ees[0].Class != null) || !ees[0].GotResultData)
                            {
                                // no result for this leg
                                if (!alreadyDsqOrNP)
                                    overallStatus = "DNF";
                                // Example: legs OK, missing, DSQ give DNF and then DSQ; legs DSQ,
                                // missing give DSQ.
                                continue;
                            }

                            var result = ees[0].Result;

                            // DSQ?
                            if (result.Disq)
                            {
                                // A leg's columns start at 4 + leg * 6, so leg index 1 uses
                                // columns 10 to 15, with status first.
                                row[4 + leg * 6] = "DSQ";
                                overallStatus = "DSQ";
                                alreadyDsqOrNP = true;
                            }
                            else
                            {
                                // A leg with a result that is not disqualified counts as OK.
                                row[4 + leg * 6] = "OK";
                            }

                            // finish time?
                            if (result.LastSplitCourse.HasValue)
                                if (result.LastSplitCourse.Value.CourseControlNumber.Value == CourseControl.FinishControlNumber)
                                    row[4 + leg * 6 + 1] =
                                        eventsToInclude[leg].FormatTimespanTimeOfDay(TimeFormatType.Display,
                                                                                     result.LastSplitCourse.Value.Elapsed,
                                                                                     true);

                            // The penalty time and the total (stage) time use the leg's own event
                            // time format.
                            row[4 + leg * 6 + 2] =
                                eventsToInclude[leg].FormatTimespanTimeOfDay(TimeFormatType.Display,
                                                                             result.TotalTimePenalty, true);
                            row[4 + leg * 6 + 3] =
                                eventsToInclude[leg].FormatTimespanTimeOfDay(TimeFormatType.Display,
                                                                             result.TotalTime,
                                                                             true);

                            // Loops are the whole part of FinalScore minus any "PenaltyLoopsBF"
                            // manual integer; for example 5.7 and 2 give 3.
                            var lapsCount = (int)Math.Floor(result.FinalScore);
                            // The cast gives null when the manual value is missing or not an
                            // integer, and then no subtraction is made.
                            var mvi =
                                ees[0].GetManualValue("PenaltyLoopsBF") as
                                    ManualValueInteger;
                            if (mvi != null)
                                lapsCount = lapsCount - mvi.Value;

                            // loops
                            row[4 + leg * 6 + 4] = lapsCount.ToString();

                            // sections
                            row[4 + leg * 6 + 5] =
                                ees[0].GetManualValueAsString(TimeFormatType.Display, "Sections");
                        }

                        // Written after the loop so it reflects every leg.
                        row[3] = overallStatus;

                        csv.AddLine(row);
                    }

                    // A failed save is only logged, and the "Exported." message is shown only when
                    // the save succeeds.
                    try
                    {
                        this.csvFile.Save(csv);
                        Application.ShowMessage("Exported.");
                    }
                    catch (Exception ex)
                    {
                        Application.LogException(ex);
                    }
                });
        }
    }
}
