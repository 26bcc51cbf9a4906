/*
 * Scores three kinds of complex-scoring course inside ComplexScoringResult's processor container:
 * a disease game (a collection tracker, a test data dump and population export columns), a baton
 * relay split into legs, and a running-out-of-time game where punching controls in time earns more
 * time. Each processor reads its result's course config and keeps per-result state that
 * InitaliseStorage rebuilds. Punches arrive through IsInvalid and ProcessPunch, and a punch
 * flagged invalid changes nothing. The end hooks CalcFinalResult and AfterAllPunches turn that
 * state into a final time or extra bonus lines, and ExportColumns shows the same state as extra
 * output columns.
 */
namespace GaldaVio.NorvoLor
{
    using GaldaVio.Base;
    using GaldaVio.Constants;
    using GaldaVio.Data;
    using GaldaVio.GPS;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class DiseaseResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Tracks one disease collection control for a team: which cards have collected its
                /// item, the earliest collection time, and which cards have delivered it. A
                /// collection is complete when the number of Collect calls equals NumberToCollect.
                /// Collect does not check for duplicates, so the same card collecting twice counts
                /// twice.
                /// </summary>
                private class Carry
                {
                    /// <summary>
                    /// Config of the tracked control; it supplies NumberToCollect, PunchWindow and
                    /// the item that Legend describes.
                    /// </summary>
                    private GaldaVio.NorvoLor.ComplexScoringConfig.DiseaseCollectionControl collectionControl;

                    /// <summary>
                    /// Earliest punch time among the collections so far. It only has meaning after
                    /// the first Collect call, and InTime measures against it.
                    /// </summary>
                    private TimeSpan minTime;

                    /// <summary>
                    /// Cards in collection order, with duplicates kept; SiCardCarrying and
                    /// AllCollected read it.
                    /// </summary>
                    private List<GaldaVio.Base.CardNumber> cardsCollected = new List<GaldaVio.Base.CardNumber>();

                    /// <summary>
                    /// Cards that have delivered the item; only Deliver adds to it and only
                    /// AllDelivered counts it.
                    /// </summary>
                    private List<GaldaVio.Base.CardNumber> cardsDelivered = new List<GaldaVio.Base.CardNumber>();

                    public GaldaVio.NorvoLor.ComplexScoringConfig.DiseaseCollectionControl CollectionControl
                    {
                        get
                        {
                            return this.collectionControl;
                        }
                    }

                    public Carry(GaldaVio.NorvoLor.ComplexScoringConfig.DiseaseCollectionControl collectionControl)
                    {
                        this.collectionControl = collectionControl;
                    }

                    public bool SiCardCarrying(GaldaVio.Base.CardNumber cardNumber)
                    {
                        return cardsCollected.Contains(cardNumber);
                    }

                    /// <summary>
                    /// This is an equality test, not an at-least test: with NumberToCollect 3, a
                    /// fourth collection makes it false again.
                    /// </summary>
                    public bool AllCollected()
                    {
                        return this.cardsCollected.Count == this.collectionControl.NumberToCollect;
                    }

                    /// <summary>
                    /// True when the punch falls within PunchWindow on either side of the earliest
                    /// collection. Example: earliest collection at 10:00 with a 2 minute window
                    /// accepts punches at 08:30 and 11:59 and rejects 12:01. Before any Collect
                    /// call, minTime holds TimeSpan's default of zero, so the check is then
                    /// measured from zero.
                    /// </summary>
                    public bool InTime(TimeSpan punchTime)
                    {
                        return (TimeFunctions.Abs(this.minTime - punchTime) <= this.collectionControl.PunchWindow);
                    }

                    public void Collect(GaldaVio.Base.CardNumber cardNumber, TimeSpan punchTime)
                    {
                        // The first collection sets the reference time outright, and later ones
                        // can only move it earlier, so it stays the minimum over all collections.
                        if (cardsCollected.Count == 0)
                        {
                            this.minTime = punchTime;
                        }
                        else
                        {
                            this.minTime = TimeFunctions.MinTime(this.minTime, punchTime);
                        }
                        this.cardsCollected.Add(cardNumber);
                    }

                    public void Deliver(GaldaVio.Base.CardNumber cardNumber)
                    {
                        this.cardsDelivered.Add(cardNumber);
                    }

                    /// <summary>
                    /// Like AllCollected, this needs an exact count match, and Deliver also keeps
                    /// duplicates.
                    /// </summary>
                    public bool AllDelivered()
                    {
                        return this.cardsDelivered.Count == this.collectionControl.NumberToCollect;
                    }

                    /// <summary>
                    /// Text naming the carried item. A blood sample gives its label, and a drug
                    /// ingredient gives its type and amount joined by a space, so type X with
                    /// amount 5 gives "X 5". Any other item type gives an empty string.
                    /// </summary>
                    public string Legend
                    {
                        get
                        {
                            if (collectionControl.Item is GaldaVio.NorvoLor.ComplexScoringConfig.DiseaseCollectionControlBloodSample)
                            {
                                return ((GaldaVio.NorvoLor.ComplexScoringConfig.DiseaseCollectionControlBloodSample)collectionControl.Item).Label;
                            }
                            if (collectionControl.Item is GaldaVio.NorvoLor.ComplexScoringConfig.DiseaseDrugIngredient)
                            {
                                GaldaVio.NorvoLor.ComplexScoringConfig.DiseaseDrugIngredient drugIngredient = collectionControl.Item as GaldaVio.NorvoLor.ComplexScoringConfig.DiseaseDrugIngredient;
                                return drugIngredient.Type + " " + drugIngredient.Amount.ToString();
                            }
                            return string.Empty;
                        }
                    }
                }

                /// <summary>
                /// Builds a time-series CSV of the disease simulation log. It has a Time column,
                /// then four columns per region, and one row per logged sample.
                /// </summary>
                public override GaldaVio.Base.CSV TestingDataDump()
                {
                    // The column count comes from the configured Region array (four per region,
                    // plus Time), while the titles come from the regions held in the log.
                    CSV cSV = new CSV(1 + base.Result.course.ComplexScoringConfig.DiseaseSettings.Region.Length * 4);
                    List<string> list = new List<string>();
                    int num = 0;
                    list.Add("Time");
                    foreach (string current in this.regionToPopulationInfectedLog.Keys)
                    {
                        list.Add(current + " Infected");
                        list.Add(current + " Rate");
                        list.Add(current + " Batches");
                        list.Add(current + " Number Cured");
                        // Each pass overwrites num, so the row count is the sample count of the
                        // last region enumerated. With no regions in the log, no rows are written.
                        num = this.regionToPopulationInfectedLog[current].Count;
                    }
                    cSV.Titles = list.ToArray();
                    // Row i holds the i-th sample of every region.
                    for (int i = 0; i < num; i++)
                    {
                        List<string> list2 = new List<string>();
                        // Sample times are rebuilt from the sampling interval: with
                        // PopulationInfectionTakenEvery of 5 minutes, row 3 is labelled 00:15:00.
                        list2.Add(TimeSpan.FromSeconds((double)i * base.Result.course.ComplexScoringConfig.DiseaseSettings.PopulationInfectionTakenEvery.TotalSeconds).ToString());
                        foreach (string current2 in this.regionToPopulationInfectedLog.Keys)
                        {
                            // Each log entry holds the strings for that region's columns, appended
                            // in the same region order as the titles.
                            list2.AddRange(this.regionToPopulationInfectedLog[current2][i]);
                        }
                        cSV.AddLine(list2.ToArray());
                    }
                    return cSV;
                }

                /// <summary>
                /// After the base columns, adds one column per region with its current infected
                /// population, then a Total column summing them, then the population bonus from the
                /// ranking component.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
                        int num = 0;
                        foreach (string current in this.regionLoookup.Keys)
                        {
                            // The population is copied into each column as it is built, so later
                            // changes to the dictionary do not reach a column already made.
                            int population = this.regionToPopulationInfected[current];
                            list.Add(new DiseaseResultProcessor.ExportColumnPopulation(this, population, current));
                            // Example: regions with 120 and 80 infected give a Total column of
                            // 200.
                            num += population;
                        }
                        list.Add(new DiseaseResultProcessor.ExportColumnPopulation(this, num, "Total"));
                        // When there is no ranking component, the bonus column is given null.
                        list.Add(new ExportColumnResultDetail(base.Result.course, base.Result.entryConcrete, (this.rankingComponent != null) ? this.rankingComponent.Bonus : null, "Pop. Bonus", false));
                        return list.ToArray();
                    }
                }

                /// <summary>
                /// Formats a population for display with the configured PopulationFormat when one
                /// is set. CSV output always uses the plain integer so the file stays numeric.
                /// Example: format "N0" shows 12345 as 12,345 under an English culture but writes
                /// 12345 to the CSV.
                /// </summary>
                private string FormatPopulation(int population, bool forCSV = false)
                {
                    if (!forCSV && !string.IsNullOrEmpty(base.Result.course.ComplexScoringConfig.DiseaseSettings.PopulationFormat))
                    {
                        return population.ToString(base.Result.course.ComplexScoringConfig.DiseaseSettings.PopulationFormat);
                    }
                    return population.ToString();
                }

                /// <summary>
                /// Export column that shows one fixed population number through the owning
                /// processor's formatter, right-aligned.
                /// </summary>
                private class ExportColumnPopulation : ExportColumn
                {
                    private DiseaseResultProcessor processor;

                    private int population;

                    public ExportColumnPopulation(DiseaseResultProcessor processor, int population, string title) : base(processor.Result.entryConcrete, title, null)
                    {
                        this.processor = processor;
                        this.population = population;
                    }

                    /// <summary>
                    /// The forCsv flag chooses between the configured format and the plain number.
                    /// </summary>
                    public override string Value(bool forCsv)
                    {
                        return this.processor.FormatPopulation(this.population, forCsv);
                    }

                    /// <summary>
                    /// Population columns cannot take part in combined totals; asking for one
                    /// throws instead of returning a value.
                    /// </summary>
                    public override decimal? ValueForCombinedResultComplexScoringTotal()
                    {
                        throw new InvalidOperationException("Cannot total population column.");
                    }

                    public override bool RightAlign
                    {
                        get
                        {
                            return true;
                        }
                    }
                }
            }

            /// <summary>
            /// Times a relay course cut into legs, each named by the leg number on its start or
            /// finish controls. A leg time runs from the leg's start to its finish-control punch.
            /// The start is either a start-control punch or, when automatic start is allowed, the
            /// previous leg's finish. The final time is the sum of all leg times, and split times
            /// between punches at compulsory numbered controls are kept for export.
            /// </summary>
            private class BatonRelayResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Flags repeat visits; IsInvalid rejects a punch at a control this component
                /// reports as visited before.
                /// </summary>
                private ResultProcessorContainer.VisitedBeforeComponent visitedBeforeComponent;

                /// <summary>
                /// Leg index to the first start-control punch time for that leg.
                /// </summary>
                private Dictionary<int, TimeSpan> legStartTimes;

                /// <summary>
                /// Leg index to the first finish-control punch time. It also serves as the
                /// "previous leg finished" test for automatic starts.
                /// </summary>
                private Dictionary<int, TimeSpan> legFinishTimes;

                /// <summary>
                /// Leg index to the computed leg time; a leg missing here makes the final time
                /// null.
                /// </summary>
                private Dictionary<int, TimeSpan> legTimes;

                /// <summary>
                /// Leg number text to a zero-based leg index, assigned in the order the leg numbers
                /// first appear in the course's controls.
                /// </summary>
                private Dictionary<string, int> legNumberLookup;

                /// <summary>
                /// Per leg, the time of the last processed punch in that leg. It is null until a
                /// punch arrives, and also null when that punch had no time.
                /// </summary>
                private Dictionary<int, TimeSpan?> lastTimeLeg;

                /// <summary>
                /// Per leg, the number of the last processed control. It is used for the order
                /// check and to tell whether a split has an earlier punch in the same leg.
                /// </summary>
                private Dictionary<int, int?> lastControlLeg;

                /// <summary>
                /// Per leg, whether its start may be taken from the previous leg's finish. It
                /// defaults to the course setting, and a start control's override replaces that.
                /// </summary>
                private Dictionary<int, bool> legAutoStartAllowed;

                /// <summary>
                /// Control number to the index of the leg it belongs to.
                /// </summary>
                private Dictionary<int, int> controlNumberToLegLookup;

                /// <summary>
                /// Split time per compulsory control with a positive number; null until measured.
                /// </summary>
                private Dictionary<CourseControl, TimeSpan?> splitTimes;

                public BatonRelayResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                /// <summary>
                /// Active only when the course has baton relay settings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return base.Result.course.ComplexScoringConfig.BatonRelaySettings != null;
                    }
                }

                /// <summary>
                /// Rebuilds every lookup from the course controls in order, so the leg indices and
                /// the control-to-leg mapping depend on control order.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.visitedBeforeComponent = new ResultProcessorContainer.VisitedBeforeComponent();
                    this.legStartTimes = new Dictionary<int, TimeSpan>();
                    this.legFinishTimes = new Dictionary<int, TimeSpan>();
                    this.legTimes = new Dictionary<int, TimeSpan>();
                    this.legNumberLookup = new Dictionary<string, int>();
                    this.lastTimeLeg = new Dictionary<int, TimeSpan?>();
                    this.lastControlLeg = new Dictionary<int, int?>();
                    this.legAutoStartAllowed = new Dictionary<int, bool>();
                    this.controlNumberToLegLookup = new Dictionary<int, int>();
                    this.splitTimes = new Dictionary<CourseControl, TimeSpan?>();
                    foreach (CourseControl courseControl in base.Result.course.OnlyVariant.Controls)
                    {
                        string text = null;
                        // A control can carry both a start and a finish marker; the finish leg
                        // number wins because it is assigned last.
                        if (courseControl.ComplexScoringConfig.BatonRelayLegStartControl != null)
                        {
                            text = courseControl.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber;
                        }
                        if (courseControl.ComplexScoringConfig.BatonRelayLegFinishControl != null)
                        {
                            text = courseControl.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber;
                        }
                        // A new leg number gets the next index, so legs "A" then "B" become 0 and
                        // 1. Repeats of a known leg number add nothing.
                        if (!string.IsNullOrEmpty(text) && !this.legNumberLookup.ContainsKey(text))
                        {
                            int count = this.legNumberLookup.Count;
                            this.legNumberLookup.Add(text, count);
                            this.lastTimeLeg.Add(count, null);
                            this.lastControlLeg.Add(count, null);
                            this.legAutoStartAllowed.Add(count, base.Result.course.ComplexScoringConfig.BatonRelaySettings.AutomaticStartNextLeg);
                        }
                        // The override is applied after the leg is registered, and a later start
                        // control for the same leg overwrites an earlier override.
                        if (courseControl.ComplexScoringConfig.BatonRelayLegStartControl != null && courseControl.ComplexScoringConfig.BatonRelayLegStartControl.AutomaticStartOverride.HasValue)
                        {
                            this.legAutoStartAllowed[this.legNumberLookup[courseControl.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber]] = courseControl.ComplexScoringConfig.BatonRelayLegStartControl.AutomaticStartOverride.Value;
                        }
                        // Each control belongs to the most recently registered leg: controls after
                        // leg A's first marker and before leg B's first marker count as leg A, and
                        // controls before any marker map to -1. Control numbers must be unique,
                        // since Dictionary.Add throws on a repeated key.
                        this.controlNumberToLegLookup.Add(courseControl.Number, this.legNumberLookup.Count - 1);
                        // Split slots are created in course order, which is also the order of the
                        // split columns in the export.
                        if (this.IsSplitTimeControl(courseControl))
                        {
                            this.splitTimes.Add(courseControl, null);
                        }
                    }
                }

                /// <summary>
                /// Splits are measured only at compulsory controls with a positive number; control
                /// 0 and optional controls are skipped.
                /// </summary>
                private bool IsSplitTimeControl(CourseControl courseControl)
                {
                    return !courseControl.ControlType.HasFlag(ControlType.Optional) && courseControl.Number > 0;
                }

                /// <summary>
                /// Both checks always run, so one punch can collect both notes, and either check
                /// alone makes the punch invalid.
                /// </summary>
                public override bool IsInvalid(ComplexScoringResult.ResultLine line, ComplexScoringResult.TeamPunch punch)
                {
                    bool result = false;
                    if (this.visitedBeforeComponent.VisitedBefore(punch.Control))
                    {
                        line.AddNote("Visited before");
                        result = true;
                    }
                    // With automatic start, a leg's start comes from the previous leg's finish, so
                    // punching its start control after that finish is rejected. The first leg
                    // looks up index -1, which is never finished, so it is never rejected here.
                    if (punch.Control.ComplexScoringConfig.BatonRelayLegStartControl != null && this.legAutoStartAllowed[this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber]] && this.legFinishTimes.ContainsKey(this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber] - 1))
                    {
                        line.AddNote("Prior leg finished!");
                        result = true;
                    }
                    return result;
                }

                /// <summary>
                /// Updates per-leg state for one valid punch in this order: the order check and
                /// split time, then start handling, then finish handling. Because start handling
                /// comes first, a start punch for a leg is in place before any finish handling in
                /// the same call reads legStartTimes.
                /// </summary>
                public override void ProcessPunch(ComplexScoringResult.ResultLine line, ComplexScoringResult.TeamPunch punch, bool invalid)
                {
                    // Invalid punches leave no trace, not even a visit record.
                    if (invalid)
                    {
                        return;
                    }
                    this.visitedBeforeComponent.AddControlVisit(punch.Control);
                    TimeSpan? punchTime = this.DefaultPunchTime(punch, false);
                    // A missing time at control 0 is taken as zero, so later punches in that leg
                    // have a base time for their splits.
                    if (!punchTime.HasValue && punch.Control.Number == 0)
                    {
                        punchTime = new TimeSpan?(TimeSpan.Zero);
                    }
                    // key is the leg this control belongs to, and num is the last control number
                    // seen in that leg.
                    int key = this.controlNumberToLegLookup[punch.Control.Number];
                    int? num = this.lastControlLeg[key];
                    // With order checking on, going back to a lower control number in the same leg
                    // disqualifies the result, as with 35 then 32. No split is taken for that
                    // punch, but the leg's last control and time below still move to it.
                    if (base.Result.course.ComplexScoringConfig.BatonRelaySettings.ValidateSequenceOtherControls && num.HasValue && num.Value > punch.Control.Number)
                    {
                        line.AddNote("Already visited later control!");
                        new ComplexScoringResult.ResultDetail(base.Result, line).Disqualify("Wrong order");
                    }
                    else if (this.IsSplitTimeControl(punch.Control) && punchTime.HasValue)
                    {
                        // The split base is the previous punch in the same leg or, for the first
                        // punch of a leg, the previous leg's finish. Example: previous leg
                        // finished at 40:00 and this control is punched at 47:30, giving a split
                        // of 7:30.
                        TimeSpan? timeSpan = null;
                        if (this.lastControlLeg[key].HasValue)
                        {
                            timeSpan = this.lastTimeLeg[key];
                        }
                        else
                        {
                            if (this.legFinishTimes.ContainsKey(key - 1))
                            {
                                timeSpan = new TimeSpan?(this.legFinishTimes[key - 1]);
                            }
                        }
                        // There is no base when the previous punch in the leg had no time, or when
                        // the leg's first punch has no finished leg before it; the split then
                        // stays null.
                        if (timeSpan.HasValue)
                        {
                            this.splitTimes[punch.Control] = new TimeSpan?(punchTime.Value - timeSpan.Value);
                        }
                    }
                    // These are updated even after a wrong-order disqualification or when the time
                    // is null.
                    this.lastTimeLeg[key] = punchTime;
                    this.lastControlLeg[key] = new int?(punch.Control.Number);
                    // Start handling: a null time disqualifies, and a second start punch for a leg
                    // is only noted, so the first time stays.
                    if (punch.Control.ComplexScoringConfig.BatonRelayLegStartControl != null)
                    {
                        if (!punchTime.HasValue)
                        {
                            line.AddNote("Null time!");
                            new ComplexScoringResult.ResultDetail(base.Result, line).Disqualify("Time error");
                        }
                        else
                        {
                            if (this.legStartTimes.ContainsKey(this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber]))
                            {
                                line.AddNote("Already started");
                            }
                            else
                            {
                                this.legStartTimes.Add(this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegStartControl.LegNumber], punchTime.Value);
                            }
                        }
                    }
                    // Finish handling: the first finish punch of a leg fixes its finish time. A
                    // null time disqualifies and a repeat finish is only noted; both end
                    // processing of the punch.
                    if (punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl != null)
                    {
                        if (!punchTime.HasValue)
                        {
                            line.AddNote("Null time!");
                            new ComplexScoringResult.ResultDetail(base.Result, line).Disqualify("Time error");
                            return;
                        }
                        if (this.legFinishTimes.ContainsKey(this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]))
                        {
                            line.AddNote("Already finished");
                            return;
                        }
                        this.legFinishTimes.Add(this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber], punchTime.Value);
                        TimeSpan? timeSpan2 = null;
                        // The candidate start is the previous leg's finish, used only when this
                        // leg allows automatic start.
                        if (this.legAutoStartAllowed[this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]] && this.legFinishTimes.ContainsKey(this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber] - 1))
                        {
                            timeSpan2 = new TimeSpan?(this.legFinishTimes[this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber] - 1]);
                        }
                        if (this.legStartTimes.ContainsKey(this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]))
                        {
                            // An explicit start punch replaces the candidate when automatic start
                            // is off, when there is no previous finish, or when it is earlier than
                            // that finish. So with automatic start the earlier of the two wins: a
                            // previous finish at 1:00:00 with a start punch at 0:58:00 gives
                            // 0:58:00, while a start punch at 1:02:00 gives 1:00:00.
                            if (!this.legAutoStartAllowed[this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]] || !timeSpan2.HasValue || this.legStartTimes[this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]] < timeSpan2.Value)
                            {
                                timeSpan2 = new TimeSpan?(this.legStartTimes[this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber]]);
                            }
                        }
                        // No start of either kind means no leg time, which later makes the final
                        // time null. Example: start 0:58:00 and finish 1:31:15 give a leg time of
                        // 33:15.
                        if (timeSpan2.HasValue)
                        {
                            TimeSpan timeSpan3 = punchTime.Value - timeSpan2.Value;
                            this.legTimes.Add(this.legNumberLookup[punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber], timeSpan3);
                            line.AddNote("Leg " + punch.Control.ComplexScoringConfig.BatonRelayLegFinishControl.LegNumber + ": " + base.Result.course.Event.CombinedEvent.FormatTimespanElapsed(new TimeSpan?(timeSpan3)));
                        }
                    }
                }

                /// <summary>
                /// The final time is the sum of every leg time, and one missing leg makes it null.
                /// Example: legs of 30:00 and 42:15 give 1:12:15. A course with no legs gets zero.
                /// </summary>
                public override void CalcFinalResult()
                {
                    base.CalcFinalResult();
                    bool flag = false;
                    TimeSpan timeSpan = TimeSpan.Zero;
                    foreach (int current in this.legNumberLookup.Values)
                    {
                        if (!this.legTimes.ContainsKey(current))
                        {
                            flag = true;
                        }
                        else
                        {
                            timeSpan += this.legTimes[current];
                        }
                    }
                    if (flag)
                    {
                        base.Result.timeResult = null;
                        return;
                    }
                    base.Result.timeResult = new TimeSpan?(timeSpan);
                }

                /// <summary>
                /// Adds a leg column and a cumulative column for each leg, then a split column and
                /// a cumulative column for each split control.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> list = new List<ExportColumn>(base.ExportColumns);
                        TimeSpan? rollingTime = new TimeSpan?(TimeSpan.Zero);
                        foreach (string current in this.legNumberLookup.Keys)
                        {
                            int key = this.legNumberLookup[current];
                            TimeSpan? thisLegTime = null;
                            if (this.legTimes.ContainsKey(key))
                            {
                                thisLegTime = new TimeSpan?(this.legTimes[key]);
                            }
                            // Once a leg time is missing, the cumulative stays null for every
                            // later leg, because null never turns back into a value. Example: legs
                            // of 30:00, missing and 20:00 give cumulatives of 30:00, null and
                            // null.
                            if (rollingTime.HasValue && thisLegTime.HasValue)
                            {
                                rollingTime = rollingTime + thisLegTime;
                            }
                            else
                            {
                                rollingTime = null;
                            }
                            list.Add(new ExportColumnElapsedTime(base.Result.course, base.Result.entryConcrete, thisLegTime, "Leg " + current.ToString(), "Leg"));
                            list.Add(new ExportColumnElapsedTime(base.Result.course, base.Result.entryConcrete, rollingTime, "Leg " + current.ToString() + " Cum", "Total"));
                        }
                        // Split cumulatives restart from zero and run across all legs in course
                        // order.
                        rollingTime = new TimeSpan?(TimeSpan.Zero);
                        foreach (CourseControl current2 in this.splitTimes.Keys)
                        {
                            TimeSpan? thisLegTime = this.splitTimes[current2];
                            if (rollingTime.HasValue && thisLegTime.HasValue)
                            {
                                rollingTime = rollingTime + thisLegTime;
                            }
                            else
                            {
                                rollingTime = null;
                            }
                            // Split columns are titled with the control's short name.
                            list.Add(new ExportColumnElapsedTime(base.Result.course, base.Result.entryConcrete, thisLegTime, base.Result.course.Event.ControlNamingModel.CourseControlNameShort(current2), "Leg"));
                            list.Add(new ExportColumnElapsedTime(base.Result.course, base.Result.entryConcrete, rollingTime, base.Result.course.Event.ControlNamingModel.CourseControlNameShort(current2) + " Cum", "Total"));
                        }
                        return list.ToArray();
                    }
                }
            }

            private partial class RunningOutOfTimeResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Applies the bonus or penalty attached to a points level when that level is
                /// reached.
                /// </summary>
                private ResultProcessorContainer.BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                /// <summary>
                /// The time budget so far: the opening time plus time earned at controls and points
                /// levels. A control punch counts as in time while its punch time does not exceed
                /// this total.
                /// </summary>
                private TimeSpan timeGainedTotal;

                /// <summary>
                /// Distinct controls reached in time; only its count is used, by the zero-bonus
                /// rule.
                /// </summary>
                private List<CourseControl> controlsGained;

                /// <summary>
                /// Index of the next points level to reach, which is also the number of levels
                /// already reached.
                /// </summary>
                private int currentLevelPtr;

                /// <summary>
                /// Per reached level, the result detail of its bonus. It is set from the level's
                /// bonus or penalty when the level is reached, then replaced by the declining time
                /// bonus if the level has one.
                /// </summary>
                private ComplexScoringResult.ResultDetailBase[] levelBonusesGained;

                public RunningOutOfTimeResultProcessor(ComplexScoringResult result) : base(result)
                {
                }

                /// <summary>
                /// Active only when running-out-of-time settings exist.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings != null;
                    }
                }

                public override void InitaliseStorage()
                {
                    this.bonusPenaltyTimeOrPointsResultComponent = new ResultProcessorContainer.BonusPenaltyTimeOrPointsResultComponent();
                    this.controlsGained = new List<CourseControl>();
                    this.timeGainedTotal = TimeSpan.Zero;
                    this.currentLevelPtr = 0;
                    // The level array is allocated only when points levels are configured, and the
                    // punch and end handlers use it only in that case.
                    if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null)
                    {
                        this.levelBonusesGained = new ComplexScoringResult.ResultDetailBase[base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level.Length];
                    }
                }

                /// <summary>
                /// This processor never rejects a punch; late punches are handled in ProcessPunch
                /// by removing their points instead.
                /// </summary>
                public override bool IsInvalid(ComplexScoringResult.ResultLine line, ComplexScoringResult.TeamPunch punch)
                {
                    return false;
                }

                public override void ProcessPunch(ComplexScoringResult.ResultLine line, ComplexScoringResult.TeamPunch punch, bool invalid)
                {
                    if (invalid)
                    {
                        return;
                    }
                    // The start control opens the budget with the course's default opening time.
                    // That is replaced by the entry's manual seconds value when a field is named
                    // and holds one. If neither gives a time, the budget does not change.
                    if (punch.Control.ComplexScoringConfig.StartControl != null)
                    {
                        TimeSpan? timeSpan = null;
                        if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.DefaultOpeningTime.HasValue)
                        {
                            timeSpan = new TimeSpan?(base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.DefaultOpeningTime.Value);
                        }
                        if (!string.IsNullOrEmpty(base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.ManualValueFieldForOpeningTime))
                        {
                            GaldaVio.NorvoLor.ManualValue.ManualValueSeconds manualValueSeconds = base.Result.entry.GetManualValue(base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.ManualValueFieldForOpeningTime) as GaldaVio.NorvoLor.ManualValue.ManualValueSeconds;
                            if (manualValueSeconds != null)
                            {
                                timeSpan = new TimeSpan?(manualValueSeconds.ValueAsTimeSpan);
                            }
                        }
                        if (timeSpan.HasValue)
                        {
                            this.timeGainedTotal += timeSpan.Value;
                            line.AddNote(base.Result.course.Event.CombinedEvent.FormatTimespanElapsed(new TimeSpan?(this.timeGainedTotal)));
                        }
                    }
                    if (punch.Control.ComplexScoringConfig.RunningOutOfTimeControl != null)
                    {
                        TimeSpan value = this.timeGainedTotal;
                        TimeSpan? timeSpan = this.MinPunchTime(punch, false);
                        // A punch is in time when its time is not later than the budget, such as a
                        // 30:00 budget and a punch at 29:45. A punch with no time counts as out of
                        // time.
                        if (timeSpan.HasValue && value >= timeSpan.GetValueOrDefault())
                        {
                            // Each control is listed once even if reached again, though a repeat
                            // in-time punch still adds its time below.
                            if (!this.controlsGained.Contains(punch.Control))
                            {
                                this.controlsGained.Add(punch.Control);
                            }
                            // The control's extra time is added after the check, so it only helps
                            // later punches.
                            if (punch.Control.ComplexScoringConfig.RunningOutOfTimeControl.Time.HasValue)
                            {
                                this.timeGainedTotal += punch.Control.ComplexScoringConfig.RunningOutOfTimeControl.Time.Value;
                                line.AddNote(base.Result.course.Event.CombinedEvent.FormatTimespanElapsed(new TimeSpan?(this.timeGainedTotal)));
                            }
                            if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null && this.currentLevelPtr < base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level.Length)
                            {
                                // Points so far in the level's points set: the result's running
                                // totals plus this line's own points, with null taken as zero.
                                decimal num = base.Result.ResultDetailTotals.GetPointsTotal(base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.PointsSetNumber).GetValueOrDefault() + line.ResultDetail.GetPointsTotal(base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.PointsSetNumber).GetValueOrDefault();
                                // Only the next level is checked, so at most one level is reached
                                // per punch. Example: levels at 50 and 100 points with 120 points
                                // now held: level 0 is granted here, and level 1 waits for the
                                // next in-time control punch.
                                if ((decimal)base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[this.currentLevelPtr].AccumPoints <= num)
                                {
                                    this.timeGainedTotal += base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[this.currentLevelPtr].TimeExtend;
                                    line.AddNote(base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[this.currentLevelPtr].Name + " Points Reached");
                                    line.AddNote("Time Extended " + base.Result.course.Event.CombinedEvent.FormatTimespanElapsed(new TimeSpan?(this.timeGainedTotal)));
                                    if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[this.currentLevelPtr].BonusPenaltyTimeOrPoints != null)
                                    {
                                        // The bonus or penalty detail is kept so the level keeps a
                                        // record of what it gave.
                                        this.levelBonusesGained[this.currentLevelPtr] = this.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(base.Result, line, null, base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[this.currentLevelPtr].BonusPenaltyTimeOrPoints, null);
                                    }
                                    this.currentLevelPtr++;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // For a late punch, when points levels are configured, this line's
                            // points in the level's points set are cancelled by subtracting them,
                            // so a control worth 20 gets minus 20. Lines with no points or zero
                            // points are left alone.
                            line.AddNote("Out of time");
                            if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null)
                            {
                                decimal? pointsTotal = line.ResultDetail.GetPointsTotal(base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.PointsSetNumber);
                                if (pointsTotal.HasValue && pointsTotal.Value != decimal.Zero)
                                {
                                    new ComplexScoringResult.ResultDetail(base.Result, line).SubtractPoints(base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.PointsSetNumber, pointsTotal.Value);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// End-of-punches bonuses: a time-survived bonus line, and a bonus line for reached
                /// levels that have a declining bonus time.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    // The bonus equals the final budget. When MaxBonusIsTimeLimit is set, it is
                    // capped by the course time limit or, failing that, the RalriTroSettings close
                    // time. Example: a 75:00 budget with a 60:00 limit gives 60:00.
                    if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.BonusIsTimeSurvived != null)
                    {
                        TimeSpan timeSpan = this.timeGainedTotal;
                        if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.BonusIsTimeSurvived.MaxBonusIsTimeLimit)
                        {
                            TimeSpan? timeSpan2 = null;
                            if (base.Result.course.ComplexScoringConfig.CourseTimeLimitSettings != null)
                            {
                                timeSpan2 = new TimeSpan?(base.Result.course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit);
                            }
                            else
                            {
                                if (base.Result.course.ComplexScoringConfig.RalriTroSettings != null)
                                {
                                    timeSpan2 = new TimeSpan?(base.Result.course.ComplexScoringConfig.RalriTroSettings.Close);
                                }
                            }
                            if (timeSpan2.HasValue && timeSpan2.Value < timeSpan)
                            {
                                timeSpan = timeSpan2.Value;
                            }
                        }
                        // With ZeroBonusForNonScore, a team that reached no control in time gets
                        // zero.
                        if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.BonusIsTimeSurvived.ZeroBonusForNonScore && this.controlsGained.Count == 0)
                        {
                            timeSpan = TimeSpan.Zero;
                        }
                        ComplexScoringResult.ResultLine resultLine = new ComplexScoringResult.ResultLine(base.Result, null, false);
                        resultLine.DescriptionForNoPunch = "Bonus";
                        new ComplexScoringResult.ResultDetail(base.Result, resultLine).AddBonusTime(timeSpan);
                        base.Result.AddLine(resultLine);
                    }
                    if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels != null && this.currentLevelPtr > 0)
                    {
                        ComplexScoringResult.ResultLine resultLine = null;
                        // Only reached levels, those with an index below currentLevelPtr, are
                        // considered. The line is created at the first such level with a declining
                        // bonus and is named after the highest level reached.
                        for (int i = 0; i < this.currentLevelPtr; i++)
                        {
                            if (base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[i].DecliningBonusTime != null)
                            {
                                if (resultLine == null)
                                {
                                    resultLine = new ComplexScoringResult.ResultLine(base.Result, null, false);
                                    resultLine.DescriptionForNoPunch = "Levels Complete Bonus";
                                    resultLine.AddNote(base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[this.currentLevelPtr - 1].Name);
                                }
                                // Earlier reached levels get their full bonus; only the highest
                                // reached level declines.
                                TimeSpan timeSpan = base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[i].DecliningBonusTime.FullBonus;
                                // The highest reached level gets no bonus when the result has no
                                // finish time.
                                if (i == this.currentLevelPtr - 1)
                                {
                                    if (!base.Result.finishTime.HasValue)
                                    {
                                        resultLine.AddNote("No finish");
                                        timeSpan = TimeSpan.Zero;
                                    }
                                    else
                                    {
                                        // The decline is how far the finish is past FullBonusAt;
                                        // it is taken off the full bonus and floored at zero.
                                        // Example: full bonus 10:00 and FullBonusAt 45:00 with a
                                        // finish at 48:30 give 6:30, while finishing before 45:00
                                        // keeps 10:00.
                                        TimeSpan timeSpan2 = base.Result.finishTime.Value - base.Result.course.ComplexScoringConfig.RunningOutOfTimeSettings.RunningOutOfTimePointsLevels.Level[i].DecliningBonusTime.FullBonusAt;
                                        if (timeSpan2 >= TimeSpan.Zero)
                                        {
                                            resultLine.AddNote("Declined " + base.Result.course.Event.CombinedEvent.FormatTimespanElapsed(new TimeSpan?(timeSpan2)));
                                            timeSpan -= timeSpan2;
                                            if (timeSpan < TimeSpan.Zero)
                                            {
                                                timeSpan = TimeSpan.Zero;
                                            }
                                        }
                                    }
                                }
                                ComplexScoringResult.ResultDetail resultDetail = new ComplexScoringResult.ResultDetail(base.Result, resultLine);
                                resultDetail.AddBonusTime(timeSpan);
                                // This replaces any detail stored when the level was reached.
                                this.levelBonusesGained[i] = resultDetail;
                            }
                        }
                        // The line is added only when at least one reached level had a declining
                        // bonus.
                        if (resultLine != null)
                        {
                            base.Result.AddLine(resultLine);
                        }
                    }
                }
            }
        }
    }
}
