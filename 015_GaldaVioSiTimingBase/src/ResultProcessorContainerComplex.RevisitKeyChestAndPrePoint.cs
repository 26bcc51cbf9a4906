/*
 * Implements several scoring-rule processors, each keeping per-result state while a competitor's
 * punches are fed through it. Star controls time legs between star punches and reset or finish
 * punches. Revisit controls apply band-based notes, invalidity, time and points on repeat visits.
 * Other processors check key-and-chest sequences, handle pre-point registration, requirement,
 * prohibition and limits with an early-finish bonus, and enforce pending-points limits at
 * collection controls. Each processor says whether it applies to the course, builds fresh state in
 * InitaliseStorage, judges a split in IsInvalid, updates state in ProcessPunch and appends its own
 * columns after the base ones in ExportColumns. For revisit controls, IsInvalid reads the visit
 * count before ProcessPunch increments it, so IsInvalid is expected to see a split before
 * ProcessPunch does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {

        private static partial class ResultProcessorContainerComplex
        {

            private partial class StarControlResultProcessor : ResultProcessorBase
            {

                /// <summary>
                /// Updates the per-setting counters and split-time state for each star entry
                /// attached to this control, then, at a finish control, closes off timing for every
                /// star setting. A control can carry several star entries, each with its own
                /// StarSettingsNumber. A control that is both a star reset and a finish calls
                /// StoreSplitTime twice for that setting.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {

                    //loop any star related controls
                    if (split.CourseControl.ComplexScoringConfig.StarControl != null)
                    {

                        //split could have more than one star attached, so loop
                        foreach (ComplexScoringConfig.StarControl starControl in split.CourseControl.ComplexScoringConfig.StarControl)
                        {

                            // A reset entry zeroes the counts and any other entry counts the
                            // visit. Both counters are keyed by StarSettingsNumber, so separate
                            // star settings keep independent counts.
                            if (starControl.IsReset)
                            {

                                // Only a valid punch resets. An invalid reset punch leaves the
                                // counts and split-time state untouched, whereas the non-reset
                                // branch below counts visits whether or not the split is valid.
                                if (!split.Invalid)
                                {
                                    //reset

                                    //clear the count
                                    entryCountSinceLastReset[starControl.StarSettingsNumber] = 0;

                                    //foreach competitor, clear the count
                                    foreach (PunchCompetitor competitor in split.PunchCompetitors)
                                    {
                                        // Only the competitors on this punch are cleared. Other
                                        // competitors in the result keep their count for this
                                        // setting.
                                        compCountSinceLastReset[starControl.StarSettingsNumber][competitor] = 0;
                                    }

                                    // A null control makes StoreSplitTime treat this as a reset,
                                    // recording the time from the last star control punched up to
                                    // this punch.
                                    StoreSplitTime(starControl.StarSettingsNumber, null, split.PunchTime());
                                }

                            }
                            else
                            {

                                //inc the count of entries
                                entryCountSinceLastReset[starControl.StarSettingsNumber]++;

                                //foreach competitor, inc the count
                                foreach (PunchCompetitor competitor in split.PunchCompetitors)
                                {
                                    // Each competitor on the punch is counted separately, so
                                    // per-competitor counts can differ from the entry count when
                                    // punches carry different competitors.
                                    compCountSinceLastReset[starControl.StarSettingsNumber][competitor]++;
                                }

                            }

                        }

                    }

                    // At a finish control every configured star setting is closed off like a
                    // reset, not only the settings attached to this control. StoreSplitTime does
                    // nothing for settings that do not export split times.
                    if (split.CourseControl.ComplexScoringConfig.FinishControl != null)
                    {

                        //handle finishes
                        foreach (ComplexScoringConfig.StarSettings setting in starSettings.Values)
                        {

                            StoreSplitTime(setting.StarSettingsNumber, null, split.PunchTime());

                        }

                    }

                }

                /// <summary>
                /// For each star setting, keeps the last star control punched and the last punch
                /// time, and turns consecutive punches into elapsed times stored as
                /// timesTakenControls[setting][isReset][control] for export. A null nonResetControl
                /// marks a reset or finish, while a non-null one is the star control just punched.
                /// </summary>
                private void StoreSplitTime(int starSettingsNumber, CourseControl nonResetControl, TimeSpan? punchTime)
                {

                    // Settings with ExportSplitTimes off keep no timing state at all, so their
                    // lastPunchAt and lastPunchTime are never touched here.
                    if (starSettings[starSettingsNumber].ExportSplitTimes)
                    {

                        //reset times should work in exactly the same way as normal star controls, for the purposes of export so determine the control
                        bool isReset = nonResetControl == null;

                        //store times in form required for export

                        //store time to
                        if ((lastPunchAt[starSettingsNumber] != null) == isReset && punchTime != null && lastPunchTime[starSettingsNumber] != null)
                        {

                            //reset uses the last star control punched, otherwise the given control
                            CourseControl tempLastPunchAt = (isReset) ? lastPunchAt[starSettingsNumber] : nonResetControl;

                            // A time is stored only when the recorded last control matches the
                            // kind of punch: a reset needs a star control recorded since the last
                            // reset, a non-reset needs none, and both times must be known.
                            // Example: star X punched at 0:20:00 and a reset at 0:23:30 store
                            // 0:03:30 under [setting][true][X]. A later value for the same control
                            // overwrites the earlier one.
                            timesTakenControls[starSettingsNumber][isReset][tempLastPunchAt] = punchTime.Value - lastPunchTime[starSettingsNumber].Value;

                        }

                        // The last punch time is replaced on every call, including with null, so
                        // the next stored elapsed time measures from this punch.
                        lastPunchTime[starSettingsNumber] = punchTime;

                        //store time from

                        if (isReset)
                        {

                            //reset last punch
                            lastPunchAt[starSettingsNumber] = null;

                        }
                        else
                        {

                            //save last punch for calculate time to 

                            lastPunchAt[starSettingsNumber] = nonResetControl;

                        }

                    }

                }

                /// <summary>
                /// Appends, after the base columns, a To and a From elapsed-time column for each
                /// non-reset star entry of every setting that exports split times, in course
                /// control order. To reads the non-reset times and From reads the reset times
                /// stored for that control by StoreSplitTime. A control with no stored time gives a
                /// null value rather than a missing column.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {

                    List<ExportColumn> exportColumn = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    //get the export columns for all the settings that export split times
                    foreach (ComplexScoringConfig.StarSettings setting in starSettings.Values)
                    {

                        if (setting.ExportSplitTimes)
                        {

                            //loop all controls and find those that have this setting number assigned for star
                            foreach (CourseControl courseControl in Result.CourseVariant.Controls)
                            {

                                //is there a star control, as this is a star + finish control
                                if (courseControl.ComplexScoringConfig.StarControl != null)
                                {

                                    // A control can hold entries for several settings, so each
                                    // entry is matched by number. Reset entries get no columns
                                    // because no elapsed time is stored under a reset control.
                                    foreach (ComplexScoringConfig.StarControl starControl in courseControl.ComplexScoringConfig.StarControl)
                                    {

                                        //matching and the not the reset control, as there are no times for this
                                        if (starControl.StarSettingsNumber == setting.StarSettingsNumber && starControl.IsReset == false)
                                        {

                                            //to time
                                            exportColumn.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course,
                                                                                   entry,
                                                                                   timesTakenControls[setting.StarSettingsNumber][false].ContainsKey(courseControl) == false ? default(TimeSpan?) : timesTakenControls[setting.StarSettingsNumber][false][courseControl],
                                                                                    "To " + Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(courseControl)));

                                            //from time
                                            exportColumn.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course,
                                                                                    entry,
                                                                                    timesTakenControls[setting.StarSettingsNumber][true].ContainsKey(courseControl) == false ? default(TimeSpan?) : timesTakenControls[setting.StarSettingsNumber][true][courseControl],
                                                                                    "From " + Result.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameShort(courseControl)));

                                        }
                                    }

                                }

                            }

                        }

                    }

                    return exportColumn.ToArray();

                }

            }
            

            /// <summary>
            /// Revisit Control Components
            /// </summary>
            private class RevisitControlResultProcessor : ResultProcessorBase
            {

                /// <summary>
                /// Applies the time settings of any matching band. One instance serves every
                /// revisit control of this result.
                /// </summary>
                private TimeControlResultComponent timeControlComponent;

                /// <summary>
                /// Applies the points settings of any matching band, shared across all revisit
                /// controls of this result in the same way.
                /// </summary>
                private PointsControlResultComponent pointsControlComponent;

                /// <summary>
                /// Count of visit to this control
                /// </summary>
                private Dictionary<CourseControl, int> visitCount;

                public RevisitControlResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                /// <summary>
                /// True when at least one control of the course variant has a revisit
                /// configuration. The scan stops at the first match.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get 
                    { 
                        foreach (CourseControl c in Result.CourseVariant.Controls)
                        {
                            if (c.ComplexScoringConfig.RevisitControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Starts every control of the course variant at zero visits. The indexers in
                /// IsInvalid and ProcessPunch need each split's control to be one of these keys, or
                /// the dictionary lookup throws KeyNotFoundException.
                /// </summary>
                public override void InitaliseStorage()
                {
                    timeControlComponent = new TimeControlResultComponent();
                    pointsControlComponent = new PointsControlResultComponent();

                    visitCount = new Dictionary<CourseControl, int>();
                    foreach (CourseControl c in Result.CourseVariant.Controls)
                    {
                        visitCount.Add(c, 0);
                    }

                }

                /// <summary>
                /// Decides whether this visit falls in a band flagged PunchInvalid, using the visit
                /// number the punch would have without changing visitCount; ProcessPunch makes the
                /// increment afterwards. Every matching band is checked, not only the first, so
                /// overlapping bands can each mark the punch and add a note.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool isInvalid = false;

                    if (split.CourseControl.ComplexScoringConfig.RevisitControl != null)
                    {

                        //delay incrimenting the visit count, because the note used depends upon current visit count

                        int visitsAfterIncriment = visitCount[split.CourseControl] + 1;

                        //loop all bands, check for match, making sure of the order of banding descriptions
                        foreach (ComplexScoringConfig.RevisitControlBand band in split.CourseControl.ComplexScoringConfig.RevisitControl.RevisitControlBand)
                        {

                            //if visit number from is equal or less, and either has null visit number to or the visit count less or equal to visit number to then must be band

                            if (band.VisitNumberFrom <= visitsAfterIncriment)
                            {
                                // The upper bound is optional. With visitCount 1 this is visit 2,
                                // so a band From 2 with no To matches, while a band From 1 To 1 is
                                // skipped because 1 < 2.
                                if (band.VisitNumberTo != null)
                                {
                                    if (band.VisitNumberTo.Value < visitsAfterIncriment)
                                    {
                                        continue;
                                    }
                                }

                                //invalid punch?
                                if (band.PunchInvalid)
                                {

                                    isInvalid = true;

                                    // When CountInvalidVisits is set, ProcessPunch still handles a
                                    // split marked invalid and adds the band note itself. The note
                                    // is therefore added here only when that flag is off, which is
                                    // when ProcessPunch skips invalid splits.
                                    if (!split.CourseControl.ComplexScoringConfig.RevisitControl.CountInvalidVisits)
                                    {
                                        if (!string.IsNullOrEmpty(band.Note))
                                        {
                                            split.AddNote(band.Note);
                                        }
                                        else
                                        {
                                            // Revisit is the fallback note when the band has none,
                                            // the same fallback ProcessPunch uses.
                                            split.AddNote("Revisit");
                                        }
                                    }
                                }
                            }

                        }

                    }

                    return isInvalid;

                }

                /// <summary>
                /// Counts the visit and applies every band matching the new count: a note, plus any
                /// time and points adjustments. Invalid visits are neither counted nor applied
                /// unless CountInvalidVisits is set, so with it off an invalid punch does not move
                /// later visits into higher bands.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {

                    if (split.CourseControl.ComplexScoringConfig.RevisitControl != null)
                    {

                        if (!split.Invalid || split.CourseControl.ComplexScoringConfig.RevisitControl.CountInvalidVisits)
                        {

                            //have to delay until here due to needing the visit count to check when this is resulting in a penalty
                            visitCount[split.CourseControl]++;

                            // Uses the same band test as IsInvalid, but against the count just
                            // incremented, so both see the same visit number. Example: a third
                            // counted visit gives count 3, so a band From 2 To 3 applies and a
                            // band From 4 does not.
                            foreach (ComplexScoringConfig.RevisitControlBand band in split.CourseControl.ComplexScoringConfig.RevisitControl.RevisitControlBand)
                            {

                                if (band.VisitNumberFrom <= visitCount[split.CourseControl])
                                {
                                    if (band.VisitNumberTo != null)
                                    {

                                        if (band.VisitNumberTo.Value < visitCount[split.CourseControl])
                                        {
                                            continue;
                                        }
                                    }

                                    //add the note, no matter what type of band it is

                                    if (!string.IsNullOrEmpty(band.Note))
                                    {
                                        split.AddNote(band.Note);
                                    }
                                    else
                                    {
                                        split.AddNote("Revisit");
                                    }

                                    //handle the time control

                                    if (band.TimeControl != null)
                                    {

                                        // A band can carry both a time and a points adjustment,
                                        // and each is applied independently of the other.
                                        timeControlComponent.ProcessPunch(split, split.CourseControl, band.TimeControl);

                                    }

                                    //handle points control

                                    if (band.PointsControl != null)
                                    {

                                        pointsControlComponent.ProcessPunch(split, band.PointsControl);

                                    }
                                }
                            }

                        }
                    
                    }

                }
            }



            /// <summary>
            /// Key and Chest Components
            /// </summary>
            private class KeyChestResultProcessor : ResultProcessorBase
            {

                /// <summary>
                /// Holds key values from valid key-control punches in punch order. It is reset only
                /// by InitaliseStorage, so the chest check looks at the most recent keys.
                /// </summary>
                private List<int> keyPoints;

                /// <summary>
                /// Set once a chest punch had the right key sequence. Later controls that require
                /// an unlock are judged against it, and it is exported.
                /// </summary>
                private bool chestOpened;

                public KeyChestResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                public override bool ProcessorApplies
                {
                    // Applies only when the course itself has key-chest settings, whichever
                    // controls carry keys or chests.
                    get { return Result.CourseVariant.Course.ComplexScoringConfig.KeyChestSettings != null; }
                }

                public override void InitaliseStorage()
                {
                    keyPoints = new List<int>();
                    chestOpened = false;
                }

                /// <summary>
                /// Marks a punch at a control requiring an unlock invalid, with the control's label
                /// as a note, until a valid chest punch has set chestOpened. Once opened it stays
                /// opened for the rest of the result.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool hasInvalid = false;
                    
                    //if needed to open chest and not opened, set not-complete and note
                    if (split.CourseControl.ComplexScoringConfig.KeyChestUnlockRequired != null && !chestOpened)
                    {
                        split.AddNote(split.CourseControl.ComplexScoringConfig.KeyChestUnlockRequired.LabelForNotUnlocked);
                        hasInvalid = true;
                    }

                    return hasInvalid;

                }

                /// <summary>
                /// Only valid punches collect keys or try the chest. A control holding both a key
                /// and a chest adds its key before the chest check, so that key counts toward the
                /// sequence.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {

                    if (!split.Invalid)
                    {

                        //process key
                        if (split.CourseControl.ComplexScoringConfig.KeyChestKey != null)
                        {
                            keyPoints.Add(split.CourseControl.ComplexScoringConfig.KeyChestKey.Key);
                        }

                        //process chest
                        if (split.CourseControl.ComplexScoringConfig.KeyChestChest != null)
                        {

                            bool hasCorrectKeys = false;

                            // The last N keys collected, N being the number of configured key
                            // settings, must equal the configured keys in order, and fewer than N
                            // keys fails. Example: configured keys 3,1,4 and collected 2,3,1,4
                            // give first = 1, and comparing 3=3, 1=1, 4=4 opens the chest.
                            // Collected 3,4,1 fails on the second comparison.
                            if (keyPoints.Count >= Result.CourseVariant.Course.ComplexScoringConfig.KeyChestSettings.Length)
                            {

                                hasCorrectKeys = true;

                                //start from the end and work backwards checking the keys
                                int first = keyPoints.Count - Result.CourseVariant.Course.ComplexScoringConfig.KeyChestSettings.Length;

                                for (int i = 0; i < Result.CourseVariant.Course.ComplexScoringConfig.KeyChestSettings.Length; i++)
                                {

                                    if (Result.CourseVariant.Course.ComplexScoringConfig.KeyChestSettings[i].Key != keyPoints[i + first])
                                    {
                                        hasCorrectKeys = false;
                                    }

                                }
                            }

                            if (hasCorrectKeys)
                            {
                                split.AddNote("Chest unlocked");
                                chestOpened = true;
                            }
                            else
                            {
                                // A failed attempt leaves chestOpened as it was and notes every
                                // key collected so far, joined with an empty separator, not only
                                // the last N.
                                split.AddNote("Incorrect Keys: " + CommonFunctions.IntJoin("", keyPoints.ToArray()));
                            }

                        }

                    }

                }

                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {

                    List<ExportColumn> exportColumn = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    // A single Chest column holds the text of chestOpened, so True or False
                    // depending on whether any chest punch succeeded.
                    exportColumn.Add(new ExportColumnString(entry, chestOpened.ToString(), "Chest"));

                    return exportColumn.ToArray();

                }

            }

    


            /// <summary>
            /// Pre Point Components, also manages automatic pre-points added in consequence of, for instance, Manual Start recording manual values
            /// </summary>
            private class PrePointResultProcessor : ResultProcessorBase
            {

                //instance of pre-point component, for tracking visits to pre-point controls
                private PrePointResultComponent prePointComponent;

                //instance of bonus penalty time or points component, for tracking penalties for exceeding limits
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                //storage for pre point penalties
                private List<ResultDetailBase> limitPenalties;

                //storage for early finish
                private TimeSpan? earlyFinishBonus;

                public PrePointResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                /// <summary>
                /// Applies when the course presets pre-points, or when any control registers,
                /// requires or prohibits them.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {

                        if (Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues != null)
                        {
                            return true;
                        }

                        foreach (CourseControl c in Result.CourseVariant.Controls)
                        {
                            if (c.ComplexScoringConfig.PrePointRegister != null ||
                                c.ComplexScoringConfig.PrePointRequired != null ||
                                c.ComplexScoringConfig.PrePointProhibited != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Rebuilds all state for a new result and registers the pre-points counted as held
                /// from the start. This happens before any punch is processed, so required checks
                /// at the first controls can already see them.
                /// </summary>
                public override void InitaliseStorage()
                {
                    prePointComponent = new PrePointResultComponent(Result.PunchCompetitors);
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

                    limitPenalties = new List<ResultDetailBase>();

                    earlyFinishBonus = null;

                    //pre load pre-point controls that are flagged as being set at the start
                    if (Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues != null)
                    {

                        //pre-points directly flagged 
                        if (Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.PrePointControl != null)
                        {
                            foreach (ComplexScoringConfig.PrePointControl prePointControl in Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.PrePointControl)
                            {
                                // Directly configured pre-points are registered for every
                                // competitor of the result, with their PerCard flag.
                                prePointComponent.RegsiterPrePoint(prePointControl.PrePointName, prePointControl.PerCard, Result.PunchCompetitors); 
                            }
                        }

                        //as manualvalue.value are events that happen just before start, they can be pre-points if setup for it

                        //straight copy of pre-point values to pre-point text if flagged in manual values
                        if (Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.ManualValueFieldName != null)
                        {
                            foreach (string fieldName in Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.ManualValueFieldName)
                            {
                                // Each listed manual value field holding a string is registered
                                // with its text as the pre-point name. A missing or non-string
                                // value is skipped because the as cast yields null.
                                ManualValue.ManualValueString manualValue = Result.Entry.GetManualValue(fieldName) as ManualValue.ManualValueString;
                                if (manualValue != null)
                                {
                                    prePointComponent.RegsiterPrePoint(manualValue.Value, false, null); 
                                }
                            }
                        }

                        //each element of the manual value string could be a seperate pre-point, split by the configured delimiter
                        if (Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited != null)
                        {

                            foreach (ComplexScoringConfig.PrePointPreSetValuesAutomaticPrePointProhibited automaticPrePointProhibited in Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited)
                            {
                                //is there a manual value
                                ManualValue.ManualValueString manualValue = Result.Entry.GetManualValue(automaticPrePointProhibited.ManualValueFieldName) as ManualValue.ManualValueString;
                                if (manualValue != null)
                                {
                                    // The delimiter string is treated as a set of separator
                                    // characters, and empty pieces are dropped. Example: field
                                    // Skip with value 31,,45 and a comma delimiter registers
                                    // Skip31 and Skip45.
                                    foreach (string publishedCode in manualValue.Value.Split(automaticPrePointProhibited.Delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        prePointComponent.RegsiterPrePoint(AutomaticPrePointProhibitedPrePointName(automaticPrePointProhibited, publishedCode), false, null);
                                    }
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Builds the pre-point name shared by registration in InitaliseStorage and by the
                /// automatic prohibited check in IsInvalid: the field name followed by a code.
                /// Because IsInvalid passes the punched control's PublishedCode, a punch at control
                /// 31 looks for Skip31, matching what was registered from a manual value containing
                /// 31.
                /// </summary>
                private string AutomaticPrePointProhibitedPrePointName(ComplexScoringConfig.PrePointPreSetValuesAutomaticPrePointProhibited autoPrePointProhib, string publishedCode)
                {

                    //it might not be a control, and the config could have the control numbering different
                    return autoPrePointProhib.ManualValueFieldName + publishedCode;

                }

                /// <summary>
                /// Checks in turn the pre-points required at this control, those required for an
                /// early finish, prohibited pre-points and the registration limit. Every check
                /// runs, and any failing one makes the split invalid.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {

                    bool isInvalid = false;

                    //validate required, at a specific control

                    if (split.CourseControl.ComplexScoringConfig.PrePointRequired != null)
                    {
                        if (prePointComponent.InvalidPrePointRequired(split, split.CourseControl.ComplexScoringConfig.PrePointRequired, split.PunchCompetitors, split.PunchTime()))
                        {
                            isInvalid = true;
                        }
                    }

                    //validate required to finish early

                    if (split.CourseControl.ComplexScoringConfig.FinishControl != null && split.CourseControl.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly != null)
                    {
                        if (prePointComponent.InvalidPrePointRequired(split, split.CourseControl.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly.PrePointRequired, split.PunchCompetitors, split.PunchTime()))
                        {
                            isInvalid = true;
                        }
                    }

                    //validate not held, during course at a specific control, first create a store correct for the data scope and then validate

                    ComplexScoringConfig.PrePointProhibited[] prohibited = null;
                    // Defaults to the competitors on this punch. Only the finish fallback below
                    // widens it to every competitor of the result.
                    PunchCompetitor[] punchCompetitors = split.PunchCompetitors;

                    //pick a valid enumerable from control, overall or finish config
                    if (split.CourseControl.ComplexScoringConfig.PrePointProhibited != null && split.CourseControl.ComplexScoringConfig.PrePointProhibited.Length > 0)
                    {
                        // A control's own non-empty prohibited list takes priority over both the
                        // automatic and the finish-level lists.
                        prohibited = split.CourseControl.ComplexScoringConfig.PrePointProhibited;

                    }
                    else if (Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues != null && Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited != null)
                    {

                        //if there are no prohibited PrePoints but there are automatic one(s) then build one based on the list

                        prohibited = new ComplexScoringConfig.PrePointProhibited[Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited.Length];

                        // Builds one prohibited rule per automatic entry, each with a single
                        // pre-point named from that entry's field and the code of the control now
                        // punched. This branch runs for every control without its own prohibited
                        // list, so each such punch is checked against the codes the entry
                        // supplied.
                        for (int i = 0; i < Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited.Length; i++)
                        {

                            prohibited[i] = new ComplexScoringConfig.PrePointProhibited();
                            prohibited[i].LabelForProhibited = Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited[i].LabelForProhibited;
                            prohibited[i].PunchInvalid = Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited[i].PunchInvalid;

                            prohibited[i].PrePointSet = new ComplexScoringConfig.PrePointSet[1];
                            prohibited[i].PrePointSet[0] = new ComplexScoringConfig.PrePointSet();
                            prohibited[i].PrePointSet[0].PrePointControl = new ComplexScoringConfig.PrePointControl[1];
                            prohibited[i].PrePointSet[0].PrePointControl[0] = new ComplexScoringConfig.PrePointControl();
                            prohibited[i].PrePointSet[0].PrePointControl[0].PrePointName =  AutomaticPrePointProhibitedPrePointName(Result.CourseVariant.Course.ComplexScoringConfig.PrePointPreSetValues.AutomaticPrePointProhibited[i],split.CourseControl.ControlMaster.PublishedCode);

                        }

                    }
                    else if (split.CourseControl.ComplexScoringConfig.FinishControl != null && Result.CourseVariant.Course.ComplexScoringConfig.PrePointFinish != null)
                    {

                        // Course-level finish prohibitions are used only at a finish control, and
                        // only when neither earlier source applied.
                        prohibited = Result.CourseVariant.Course.ComplexScoringConfig.PrePointFinish;

                        punchCompetitors = Result.PunchCompetitors;
                    }

                    //validate against the prohibited pre-points
                    if (prohibited != null && prohibited.Length > 0)
                    {
                        // Prohibitions are checked across the split's earliest to latest punch
                        // time, passed as Min and Max.
                        if (prePointComponent.InvalidPrePointProhibited(split, prohibited, punchCompetitors, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max)))
                        {
                            isInvalid = true;
                        }

                    }

                    //check limit (which would be number of times something would be prohibited, without having visited all the other prohibits first)

                    if (split.CourseControl.ComplexScoringConfig.PrePointRegister != null &&
                        Result.CourseVariant.Course.ComplexScoringConfig.PrePointLimit != null &&
                        prePointComponent.WouldBeOverLimits(Result.CourseVariant.Course.ComplexScoringConfig.PrePointLimit, split.CourseControl.ComplexScoringConfig.PrePointRegister, split.PunchCompetitors))
                    {
                        // Runs only at registering controls, when a course limit exists and
                        // registering here would exceed it. The note is always added, while
                        // invalidity and a bonus-or-penalty entry depend on the limit's own
                        // settings.
                        split.AddNote("Too many");

                        if (Result.CourseVariant.Course.ComplexScoringConfig.PrePointLimit.PunchInvalid)
                        {
                            isInvalid = true;
                        }

                        if (Result.CourseVariant.Course.ComplexScoringConfig.PrePointLimit.BonusPenaltyTimeOrPoints != null)
                        {
                            // The resulting detail is collected in limitPenalties and exported as
                            // its own total, separate from the component's pre-point penalties.
                            limitPenalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(
                                split,
                                null,
                                Result.CourseVariant.Course.ComplexScoringConfig.PrePointLimit.BonusPenaltyTimeOrPoints));
                        }
                    }

                    return isInvalid;

                }

                /// <summary>
                /// Applies this punch's pre-point effects in a fixed order: required checks,
                /// early-finish bonus, specific clears, clear-all, then registrations. Registering
                /// last means a pre-point that this control both clears and registers is registered
                /// after the clear rather than removed by it.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {

                    if (split.CourseControl.ComplexScoringConfig.PrePointRequired != null)
                    {

                        //processs required before clearing, because required and clear can be at the same control
                        prePointComponent.ProcessPrePointRequired(split, split.Invalid, split.CourseControl.ComplexScoringConfig.PrePointRequired, split.PunchCompetitors, split.PunchTime());
                    }


                    // Early-finish handling needs a valid split at a finish control configured for
                    // it.
                    if (!split.Invalid && split.CourseControl.ComplexScoringConfig.FinishControl != null && split.CourseControl.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly != null)
                    {

                        //processs pre-point requied early as this could also be pre-point required at the same control - so this function is non-destructive
                        prePointComponent.ProcessPrePointRequired(split, split.Invalid, split.CourseControl.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly.PrePointRequired, split.PunchCompetitors, split.PunchTime());

                        if (split.FinishTime != null)
                        {

                            // Seconds between the configured FinishBefore and the split's finish
                            // time; a positive value means finishing early. Example: FinishBefore
                            // 1:00:00 and a finish at 0:55:00 give 300 seconds, and a multiplier
                            // of 0.5 gives a 150-second bonus, which a BonusCap of 2:00 cuts to
                            // 2:00.
                            double finishEarlySeconds = (split.CourseControl.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly.FinishBefore - split.FinishTime.Value).TotalSeconds;

                            // A late or exactly-on-time finish gives no bonus and leaves
                            // earlyFinishBonus as it was.
                            if (finishEarlySeconds > 0)
                            {
                                earlyFinishBonus = TimeSpan.FromSeconds(finishEarlySeconds * split.CourseControl.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly.FinishEarlyTimeBonusMultiplier);

                                //set bonus cap if exceeded
                                if (split.CourseControl.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly.BonusCap != null)
                                {
                                    if (earlyFinishBonus > split.CourseControl.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly.BonusCap.Value)
                                    {
                                        earlyFinishBonus = split.CourseControl.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly.BonusCap.Value;
                                    }
                                }

                                // The capped bonus is recorded against this split and also kept in
                                // earlyFinishBonus for export.
                                new ResultDetail(split).AddBonusTime(earlyFinishBonus.Value);

                            }
                        }

                    }

                    if (split.CourseControl.ComplexScoringConfig.PrePointClear != null)
                    {
                        foreach (ComplexScoringConfig.PrePointClear clearControl in split.CourseControl.ComplexScoringConfig.PrePointClear)
                        {
                            // Each clear entry decides separately whether an invalid punch still
                            // clears its pre-points.
                            if (!split.Invalid || clearControl.StillClearIfInvalid)
                            {
                                foreach (ComplexScoringConfig.PrePointControl prePointControl in clearControl.PrePointControl)
                                {
                                    prePointComponent.ClearPrePoint(prePointControl, split.PunchCompetitors);

                                }
                            }
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.PrePointClearAll != null)
                    {
                        if (!split.Invalid || split.CourseControl.ComplexScoringConfig.PrePointClearAll.StillClearIfInvalid)
                        {
                            prePointComponent.ClearAll();
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.PrePointRegister != null)
                    {

                        //for all the visits, unless it's an invalid visit that is not to be registered

                        foreach (ComplexScoringConfig.PrePointRegister reg in split.CourseControl.ComplexScoringConfig.PrePointRegister)
                        {
                            // Each registration entry has its own RegisterInvalidVisits flag. The
                            // registration carries the split's earliest and latest punch times.
                            if (!split.Invalid || reg.RegisterInvalidVisits)
                            {
                                //register the pre-point
                                prePointComponent.RegsiterPrePoint(reg, split.PunchCompetitors, split.PunchTime(MinOrMax.Min), split.PunchTime(MinOrMax.Max));
                            }
                        }
                    }

                }

                /// <summary>
                /// Handle pre point finish time
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    // Base handling runs first. The finish-time pre-point checks below run only
                    // when the course configures them and the result has a finish time.
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    if(Result.CourseVariant.Course.ComplexScoringConfig.PrePointFinishTime != null)
                    {
                        TimeSpan? finishTime = getSplitTotal().FinishTime;

                        if (finishTime.HasValue)
                        {
                            foreach (ComplexScoringConfig.PrePointFinishTime finishTimeConfig in Result.CourseVariant.Course.ComplexScoringConfig.PrePointFinishTime)
                            {
                                    // Each configured check gets its own adjustment split carrying
                                    // the config's description. That split checks the required
                                    // pre-points for all competitors of the result against the
                                    // overall finish time rather than a punch time. The lambda
                                    // captures the loop's finishTimeConfig, which is a fresh
                                    // variable on each iteration.
                                    createSplitForAdjustment(Result,
                                                           finishTimeConfig.Description,
                                                           false,
                                                           (split) =>
                                                           {
                                                               prePointComponent.ProcessPrePointRequired(split, false, finishTimeConfig.PrePointRequired,Result.PunchCompetitors,finishTime);
                                                           }
                                                           );
                            }
                        }
                    }


                }

                /// <summary>
                /// Exports the component's pre-point penalty total, the limit penalties when a
                /// limit is configured, and at most one Early Finish Bonus column.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entry, SplitTotal splitTotal)
                {

                    List<ExportColumn> exportColumn = new List<ExportColumn>(base.ExportColumns(entry, splitTotal));

                    exportColumn.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, prePointComponent.TotalPenalties(Result), "PrePoint Penalties", false));
                    if (Result.CourseVariant.Course.ComplexScoringConfig.PrePointLimit != null)
                    {
                        exportColumn.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entry, new ResultDetailTotal(Result, limitPenalties.ToArray()), "PrePoint Limit Penalties", false));
                    }

                    //export early finish bonus for any controls (pre-point required only has one set)
                    foreach (CourseControl c in Result.CourseVariant.Controls)
                    {
                        if (c.ComplexScoringConfig.FinishControl != null && c.ComplexScoringConfig.FinishControl.PrePointRequiredFinishEarly != null)
                        {
                            exportColumn.Add(new ExportColumnElapsedTime(Result.CourseVariant.Course, entry, earlyFinishBonus, "Early Finish Bonus"));
                            // Stops after the first finish control with an early-finish
                            // configuration, because earlyFinishBonus is a single value for the
                            // result. The column is null when no bonus was earned.
                            break;
                        }
                    }

                    return exportColumn.ToArray();

                }
            }



            /// <summary>
            /// Pending Points Components, created by carders, collected and banked by a different controls, (often at opposite ends of course)
            /// </summary>
            private partial class PendingPointsResultProcessor : ResultProcessorBase
            {

                //store for pending points, by name of pending point
                private Dictionary<string, PunchCompetitor[]> pendingPunchCompetitors;
                /// <summary>
                /// Pending points are stored by pending-point name, and IsInvalid sums all values
                /// whatever their name.
                /// </summary>
                private Dictionary<string, decimal> pendingPoints;

                private List<string> collectionsMadePreviously;

                public PendingPointsResultProcessor(SplitWorking.ResultWorking result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get
                    {
                        // Applies when any control collects or delivers pending points.
                        foreach (CourseControl c in Result.CourseVariant.Controls)
                        {
                            if (c.ComplexScoringConfig.PendingPointsCollectionControl != null || c.ComplexScoringConfig.PendingPointsDeliveryControl != null)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                public override void InitaliseStorage()
                {
                    pendingPunchCompetitors = new Dictionary<string, PunchCompetitor[]>();
                    pendingPoints = new Dictionary<string, decimal>();

                    collectionsMadePreviously = new List<string>();
                }

                /// <summary>
                /// At a collection control, compares the total of all pending points held against
                /// the smallest team maximum among the control's collection entries. Exceeding it
                /// makes the punch invalid and adds an Over limit note.
                /// </summary>
                public override bool IsInvalid(SplitWorking split)
                {
                    bool isInvalid = false;

                    if (split.CourseControl.ComplexScoringConfig.PendingPointsCollectionControl != null)
                    {

                        //determine maximum allowable points
                        decimal maximumPoints = decimal.MaxValue;
                        // With no maximum configured, decimal.MaxValue leaves the total unable to
                        // exceed the limit.
                        foreach (ComplexScoringConfig.PendingPointsCollectionControl p in split.CourseControl.ComplexScoringConfig.PendingPointsCollectionControl)
                        {
                            if (p.MaxPendingPointsTeam != null)
                            {
                                //find the smallest pending points maximum, as ALL collection control must be under limit
                                maximumPoints = Math.Min(maximumPoints, p.MaxPendingPointsTeam.Value);
                            }
                        }

                        //work out the competitors current count
                        decimal competitorsPendingPoints = 0;
                        foreach (decimal p in pendingPoints.Values)
                        {
                            competitorsPendingPoints += p;
                        }

                        // The comparison is strictly greater. Example: limits 10 and 6 give 6, so
                        // held points of 4 and 3 total 7 and fail, while a total of exactly 6
                        // passes.
                        if (competitorsPendingPoints > maximumPoints)
                        {
                            split.AddNote("Over limit");
                            isInvalid = true;
                        }

                    }

                    return isInvalid;

                }
            }

            


        }

    }
}
