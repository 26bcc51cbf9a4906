/*
 * Scoring processors for three complex-scoring formats, fed one punch at a time. IsInvalid judges
 * a punch against the processor's running state, ProcessPunch then updates that state and adds
 * notes, points or bonuses to the result line, and ExportColumns or AfterAllPunches report the
 * outcome. The visit-bonus processor counts valid visits per control and awards the range bonus
 * set for that visit number. The consultancy processor keeps at most one challenge open, charges
 * points at its start and pays a level-dependent bonus at its finish. The disease processor tracks
 * loads carried by team cards, delivered blood samples and stored ingredients, and simulates
 * per-region infection growth that vaccine punches cut back.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Data;


namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {

        private static partial class ResultProcessorContainer
        {

            private partial class BonusPerVisitPerPointsProcessor : ResultProcessorBaseNew
            {

                /// <summary>
                /// Only valid punches at controls with a per-visit bonus count. The count after
                /// incrementing is the visit number, so the second valid punch at a control looks
                /// for the Visit entry numbered 2, and a visit number with no entry gets no bonus.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if ((!invalid)
                        && (punch.Control.ComplexScoringConfig.BonusPerVisitPerPointsControl != null))
                    {
                        // Read before the bonus is added, so the range is judged on the points
                        // total as it stood before this punch; a null total counts as 0.
                        decimal pointsFrom = Result.ResultDetailTotals.GetPointsTotal(
                            punch.Control.ComplexScoringConfig.BonusPerVisitPerPointsControl.PointsSetNumber).GetValueOrDefault();
                        visitsPerControl[punch.Control]++;
                        foreach (ComplexScoringConfig.BonusPerVisitPerPointsControlVisit visit in
                             punch.Control.ComplexScoringConfig.BonusPerVisitPerPointsControl.Visit)
                        {
                            if (visit.VisitNumber == visitsPerControl[punch.Control])
                            {
                                bonusPenaltyRangeResultComponent.AddRangeResultToCurrentLine(
                                    Result, line,
                                    visit.BonusPenaltyRange, pointsFrom);
                                // The first Visit entry with a matching number wins if several
                                // share it.
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Adds one string column per bonus-per-visit control, headed with the control's
                /// long name. It holds the label of the Visit entry matching the control's final
                /// visit count, e.g. three visits shows visit 3's label; a count with no entry
                /// leaves the column empty.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns);
                        foreach (CourseControl courseControl in Result.course.OnlyVariant.Controls)
                        {
                            if (courseControl.ComplexScoringConfig.BonusPerVisitPerPointsControl != null)
                            {
                                string visitLabel = string.Empty;
                                foreach (ComplexScoringConfig.BonusPerVisitPerPointsControlVisit visit in
                                     courseControl.ComplexScoringConfig.BonusPerVisitPerPointsControl.Visit)
                                {
                                    if (visit.VisitNumber == visitsPerControl[courseControl])
                                    {
                                        visitLabel = visit.PrintOnResultsLabel;
                                        break;
                                    }
                                }
                                exportColumns.Add(
                                    new ExportColumnString(
                                        Result.entryConcrete,
                                        visitLabel,
                                        Result.course.Event.ControlNamingModel.CourseControlNameLong(courseControl)));
                            }
                        }
                        return exportColumns.ToArray();
                    }
                }

            }




            /// <summary>
            /// Scores challenges that are started and finished at paired controls: the points
            /// needed for the selected level are charged at the start, and that level's bonus is
            /// paid at the finish.
            /// </summary>
            private class ConsultancyChallengeResultProcessor : ResultProcessorBaseNew
            {

                /// <summary>
                /// Turns a finish bonus into a result detail total, which is kept per challenge for
                /// export.
                /// </summary>
                private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;

                /// <summary>
                /// Level chosen at the most recent valid level-selection punch; starts as Analyst
                /// and is copied into a challenge only when that challenge is started.
                /// </summary>
                private ComplexScoringConfig.ConsultancyChallengeLevel currentSelectedLevel;

                /// <summary>
                /// Number of the challenge currently open, or null when none is open.
                /// </summary>
                private int? currentChallenge;

                /// <summary>
                /// Level the open challenge was started at: the selected level if the points were
                /// there, otherwise Analyst; null with no challenge open.
                /// </summary>
                private ComplexScoringConfig.ConsultancyChallengeLevel? currentChallengeLevel;

                /// <summary>
                /// Set when the open challenge's start control is punched again; it suppresses the
                /// bonus at the finish.
                /// </summary>
                private bool currentChallengeDoubleStarted;

                /// <summary>
                /// Challenge number to earned bonus. The key is added at the first start punch with
                /// a null value, so a present key means attempted and a non-null value means a
                /// bonus was paid.
                /// </summary>
                private Dictionary<int, ResultDetailTotal> challengesAttemptedWithBonus;

                public ConsultancyChallengeResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.ConsultancyChallengeSettings != null; }
                }

                /// <summary>
                /// Resets state before punches are processed: no challenge open, Analyst selected,
                /// nothing attempted.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();
                    currentSelectedLevel = ComplexScoringConfig.ConsultancyChallengeLevel.Analyst;
                    currentChallenge = null;
                    currentChallengeLevel = null;
                    currentChallengeDoubleStarted = false;
                    challengesAttemptedWithBonus = new Dictionary<int, ResultDetailTotal>();
                }

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool overallInvalid = false;
                    if (punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl != null)
                    {
                        // Any start punch while a challenge is open is invalid; the same number is
                        // reported as a restart, a different number as leaving the previous one
                        // unfinished.
                        if (currentChallenge != null)
                        {
                            if (currentChallenge.Value == punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber)
                            {
                                line.AddNote("Already started");
                            }
                            else
                            {
                                line.AddNote("Not finished previous");
                            }
                            overallInvalid = true;
                        }
                        else if (challengesAttemptedWithBonus.ContainsKey(punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber))
                        {
                            line.AddNote("Already attempted");
                            overallInvalid = true;
                        }
                    }
                    // A finish punch is checked only on controls that are not also start controls,
                    // and it must match the challenge currently open.
                    if ((punch.Control.ComplexScoringConfig.ConsultancyChallengeFinishControl != null)
                        && (punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl == null))
                    {
                        if ((currentChallenge == null)
                            || (currentChallenge.Value != punch.Control.ComplexScoringConfig.ConsultancyChallengeFinishControl.ChallengeNumber))
                        {
                            line.AddNote("Not started");
                            overallInvalid = true;
                        }
                    }
                    return overallInvalid;
                }

                /// <summary>
                /// Handled in order: level selection, then start, then finish, so a control
                /// carrying several roles sees the updated level.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if ((punch.Control.ComplexScoringConfig.ConsultancyChallengeLevelSelectionControl != null)
                        && !invalid)
                    {
                        currentSelectedLevel = punch.Control.ComplexScoringConfig.ConsultancyChallengeLevelSelectionControl.Level;
                    }
                    // Start punches are handled even when invalid, because a repeat start of the
                    // open challenge is flagged invalid by IsInvalid yet must still mark the
                    // double start here.
                    if (punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl != null)
                    {
                        if ((currentChallenge != null)
                            && (currentChallenge.Value == punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber))
                        {
                            currentChallengeDoubleStarted = true;
                        }
                        // Only the first start punch of a challenge number records it and charges
                        // points; later starts skip this because the key already exists.
                        if (!challengesAttemptedWithBonus.ContainsKey(punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber))
                        {
                            challengesAttemptedWithBonus.Add(punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber, null);

                            // If no PointsRequired entry matches the selected level, the
                            // requirement stays 0, which any total meets.
                            decimal pointsRequired = 0;
                            foreach (ComplexScoringConfig.ConsultancyChallengeStartControlPointsRequired pointsRequiredDefn in
                                punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl.PointsRequired)
                            {
                                if (pointsRequiredDefn.Level == currentSelectedLevel)
                                {
                                    pointsRequired = pointsRequiredDefn.Points;
                                    break;
                                }
                            }
                            bool haveEnoughPoints = (Result.ResultDetailTotals.GetPointsTotal(
                                Result.course.ComplexScoringConfig.ConsultancyChallengeSettings.PointsSetNumber).GetValueOrDefault() >= pointsRequired);

                            // Example: the selected level needs 20 points and the set total is 35,
                            // so 20 penalty points are taken off the set and the challenge runs at
                            // that level; with a total of 15 nothing is charged and the challenge
                            // falls back to Analyst.
                            if (haveEnoughPoints)
                            {
                                new ResultDetail(Result, line).AddPenaltyPoints(
                                    Result.course.ComplexScoringConfig.ConsultancyChallengeSettings.PointsSetNumber,
                                    pointsRequired);
                            }
                            // The challenge is opened only for a valid start. An invalid start of
                            // a different challenge, while another is open, is still recorded as
                            // attempted above but does not replace the open one.
                            if (!invalid)
                            {
                                currentChallenge = punch.Control.ComplexScoringConfig.ConsultancyChallengeStartControl.ChallengeNumber;
                                currentChallengeDoubleStarted = false;
                                currentChallengeLevel = (haveEnoughPoints ? currentSelectedLevel : ComplexScoringConfig.ConsultancyChallengeLevel.Analyst);
                                line.AddNote(GaldaVio.Base.CommonFunctions.FormatEnumName(currentChallengeLevel.Value.ToString()));
                            }
                        }
                    }
                    if ((punch.Control.ComplexScoringConfig.ConsultancyChallengeFinishControl != null)
                        && !invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.ConsultancyChallengeFinishControl.Bonus != null)
                        {
                            if (currentChallengeDoubleStarted)
                            {
                                line.AddNote("No Bonus - Double Started");
                            }
                            else
                            {
                                foreach (ComplexScoringConfig.ConsultancyChallengeFinishControlBonus bonus in punch.Control.ComplexScoringConfig.ConsultancyChallengeFinishControl.Bonus)
                                {
                                    // Pays the bonus set for the level the challenge was started
                                    // at. A valid finish has passed IsInvalid's check that this
                                    // challenge is open, so currentChallenge and
                                    // currentChallengeLevel hold values. The bonus total replaces
                                    // the null placed at the start.
                                    if (bonus.Level == currentChallengeLevel.Value)
                                    {
                                        challengesAttemptedWithBonus[currentChallenge.Value] = bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(Result, line, punch.Control, bonus.BonusPenaltyTimeOrPoints, null);
                                        break;
                                    }
                                }
                            }
                        }
                        // The challenge is closed after any valid finish, with or without a bonus,
                        // so a new one can be started.
                        currentChallenge = null;
                        currentChallengeLevel = null;
                        currentChallengeDoubleStarted = false;
                    }
                }

                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns);
                        List<ResultDetailTotal> allChallengesBonuses = new List<ResultDetailTotal>();
                        foreach (CourseControl courseControl in Result.course.OnlyVariant.Controls)
                        {
                            if ((courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl != null)
                                && (courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.Bonus != null))
                            {
                                // Stays null for a challenge never started or finished without a
                                // bonus; this gives an empty column and is not counted below.
                                ResultDetailTotal challengeBonus = null;
                                if (challengesAttemptedWithBonus.ContainsKey(
                                    courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.ChallengeNumber))
                                {
                                    challengeBonus = challengesAttemptedWithBonus[
                                        courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.ChallengeNumber];
                                }
                                exportColumns.Add(
                                    new ExportColumnResultDetail(
                                        Result.course, Result.entryConcrete, challengeBonus,
                                        "Challenge " + courseControl.ComplexScoringConfig.ConsultancyChallengeFinishControl.ChallengeNumber,
                                        false));
                                if (challengeBonus != null)
                                {
                                    allChallengesBonuses.Add(challengeBonus);
                                }
                            }
                        }
                        // Challenges Complete counts only the challenges that earned a bonus, and
                        // Challenges Bonus sums those same totals.
                        exportColumns.Add(
                            new ExportColumnInt(
                                Result.entryConcrete,
                                allChallengesBonuses.Count,
                                "Challenges Complete"));
                        exportColumns.Add(
                            new ExportColumnResultDetail(
                                Result.course, Result.entryConcrete,
                                new ResultDetailTotal(Result, allChallengesBonuses.ToArray()),
                                "Challenges Bonus",
                                false));
                        return exportColumns.ToArray();
                    }
                }

            }




            private partial class DiseaseResultProcessor : ResultProcessorBaseNew
            {

                /// <summary>
                /// Set only in AfterAllPunches, when the grand total infected is handed to the
                /// ranking coordinator.
                /// </summary>
                private RankingPointsResultComponent rankingComponent = null;

                /// <summary>
                /// Loads in transit. Each Carry belongs to one collection control and tracks which
                /// team cards collected and delivered it; it stays here until delivered in full or
                /// dropped at a laboratory or warehouse.
                /// </summary>
                private List<Carry> currentCarries;

                /// <summary>
                /// Collection controls whose blood sample has been fully delivered, one entry per
                /// control. Its count gates ingredient collection, selects the drug effectiveness
                /// and decides the final fail.
                /// </summary>
                private List<ComplexScoringConfig.DiseaseCollectionControl> bloodSamplesDelivered;

                /// <summary>
                /// Ingredient type to amount in store; raised by warehouse deliveries and lowered
                /// by every vaccine.
                /// </summary>
                private Dictionary<string, decimal> ingredientsStored;

                private Dictionary<string, ComplexScoringConfig.DiseaseSettingsRegion> regionLoookup;

                /// <summary>
                /// Per-region simulation state, all keyed by region name.
                /// </summary>
                private Dictionary<string, int> regionToPopulationInfected;

                /// <summary>
                /// Time up to which the region's infection has been grown.
                /// </summary>
                private Dictionary<string, TimeSpan> regionToLastTimeChanged;

                /// <summary>
                /// Percentage growth applied per round; each vaccine in the region lowers it by
                /// VaccineReduceInfectionRateBy.
                /// </summary>
                private Dictionary<string, decimal> regionToInfectionRate;

                /// <summary>
                /// One row per dump: infected, rate, vaccine batches and people cured since the
                /// previous row.
                /// </summary>
                private Dictionary<string, List<string[]>> regionToPopulationInfectedLog;

                /// <summary>
                /// Vaccine batches given since the last dump row; AddLineToTestingDataDump resets
                /// it and the cured-this-band count.
                /// </summary>
                private Dictionary<string, int> regionToBatchesThisTimeBand;

                private Dictionary<string, int> regionToNumberCuredThisTimeBand;

                /// <summary>
                /// Running total cured, used to cap infection when cured people cannot be
                /// reinfected.
                /// </summary>
                private Dictionary<string, int> regionToTotalCured;

                public DiseaseResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                }

                public override bool ProcessorApplies
                {
                    get { return Result.course.ComplexScoringConfig.DiseaseSettings != null; }
                }

                /// <summary>
                /// Rebuilds all state from the course settings: empty store, initial infection per
                /// region, time zero, and a first dump row holding the starting figures.
                /// </summary>
                public override void InitaliseStorage()
                {
                    rankingComponent = null;
                    currentCarries = new List<Carry>();
                    bloodSamplesDelivered = new List<ComplexScoringConfig.DiseaseCollectionControl>();
                    ingredientsStored = new Dictionary<string, decimal>();
                    foreach (var ingredient in Result.course.ComplexScoringConfig.DiseaseSettings.DiseaseDrugIngredient)
                    {
                        ingredientsStored.Add(ingredient.Type, 0);
                    }
                    regionLoookup = new Dictionary<string, ComplexScoringConfig.DiseaseSettingsRegion>();
                    regionToPopulationInfected = new Dictionary<string, int>();
                    regionToLastTimeChanged = new Dictionary<string, TimeSpan>();
                    regionToInfectionRate = new Dictionary<string, decimal>();
                    regionToPopulationInfectedLog = new Dictionary<string, List<string[]>>();
                    regionToBatchesThisTimeBand = new Dictionary<string, int>();
                    regionToNumberCuredThisTimeBand = new Dictionary<string, int>();
                    regionToTotalCured = new Dictionary<string, int>();
                    foreach (var region in Result.course.ComplexScoringConfig.DiseaseSettings.Region)
                    {
                        regionLoookup.Add(region.Name, region);
                        regionToPopulationInfected.Add(region.Name, region.InitialPopulationInfected);
                        regionToLastTimeChanged.Add(region.Name, TimeSpan.Zero);
                        regionToInfectionRate.Add(region.Name, region.InitialInfectionRate);
                        regionToPopulationInfectedLog.Add(region.Name, new List<string[]>());
                        regionToBatchesThisTimeBand.Add(region.Name, 0);
                        regionToNumberCuredThisTimeBand.Add(region.Name, 0);
                        regionToTotalCured.Add(region.Name, 0);
                        AddLineToTestingDataDump(region.Name);
                    }
                }

                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool invalid = false;

                    // Blood from a control already delivered cannot be collected again, and no
                    // ingredient can be collected until the required number of blood samples is
                    // delivered.
                    if (punch.Control.ComplexScoringConfig.DiseaseCollectionControl != null)
                    {

                        // already delivered
                        if ((punch.Control.ComplexScoringConfig.DiseaseCollectionControl.Item is ComplexScoringConfig.DiseaseCollectionControlBloodSample)
                            && (bloodSamplesDelivered.Contains(punch.Control.ComplexScoringConfig.DiseaseCollectionControl)))
                        {
                            line.AddNote("Already delivered");
                            invalid = true;
                        }

                        // not shown blood up to now
                        if ((punch.Control.ComplexScoringConfig.DiseaseCollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient)
                            && (bloodSamplesDelivered.Count < Result.course.ComplexScoringConfig.DiseaseSettings.NumberBloodSamplesDeliveredBeforeCollectIngredients))
                        {
                            line.AddNote("Not delivered " + Result.course.ComplexScoringConfig.DiseaseSettings.NumberBloodSamplesDeliveredBeforeCollectIngredients.ToString() + " blood samples");
                            invalid = true;
                        }

                        // Every team card that punched is checked against each carry it already
                        // holds. It may not collect twice from the same control, mix blood with
                        // ingredients, or hold two loads of one ingredient type.
                        foreach (var si in punch.CardNumbersPunched)
                        {
                            foreach (var carry in currentCarries)
                            {
                                if (carry.SiCardCarrying(si))
                                {
                                    if (carry.CollectionControl == punch.Control.ComplexScoringConfig.DiseaseCollectionControl)
                                    {
                                        // collecting again
                                        line.AddNote("Already collected");
                                        invalid = true;
                                    }
                                    if (carry.CollectionControl.Item.GetType() != punch.Control.ComplexScoringConfig.DiseaseCollectionControl.Item.GetType())
                                    {
                                        // mixing
                                        line.AddNote("Cannot mix blood/ingredients");
                                        invalid = true;
                                    }
                                    if ((carry.CollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient)
                                        && (punch.Control.ComplexScoringConfig.DiseaseCollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient)
                                        && ((carry.CollectionControl.Item as ComplexScoringConfig.DiseaseDrugIngredient).Type
                                            == (punch.Control.ComplexScoringConfig.DiseaseCollectionControl.Item as ComplexScoringConfig.DiseaseDrugIngredient).Type))
                                    {
                                        // already got this ingredient
                                        line.AddNote("Already carrying " + (punch.Control.ComplexScoringConfig.DiseaseCollectionControl.Item as ComplexScoringConfig.DiseaseDrugIngredient).Type);
                                        invalid = true;
                                    }
                                }
                            }
                        }
                    }

                    // A vaccine needs each ingredient's configured Amount in store; with 2 stored
                    // where 3 are needed the note reads "Only 2" and the type, and the punch is
                    // invalid. This keeps the store from going negative when ProcessPunch
                    // subtracts.
                    if (punch.Control.ComplexScoringConfig.DiseaseVaccineControl != null)
                    {
                        foreach (var ingredient in Result.course.ComplexScoringConfig.DiseaseSettings.DiseaseDrugIngredient)
                        {
                            if (ingredientsStored[ingredient.Type] < ingredient.Amount)
                            {
                                line.AddNote("Only " + ingredientsStored[ingredient.Type].ToString() + " " + ingredient.Type);
                                invalid = true;
                            }
                        }
                    }

                    return invalid;
                }

                /// <summary>
                /// Acts only on valid punches; collection, delivery and vaccine sections are
                /// independent, so a control with several roles runs each one.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {

                        if (punch.Control.ComplexScoringConfig.DiseaseCollectionControl != null)
                        {
                            List<Carry> collectedForThis = new List<Carry>();
                            foreach (var si in punch.CardNumbersPunched)
                            {
                                // Each card is handled at its own punch time; a card without one
                                // is skipped with a note.
                                TimeSpan? siPunchTime = punch.PunchTimeForCard(si);
                                if (siPunchTime == null)
                                {
                                    line.AddNote("Null punch time");
                                    continue;
                                }
                                Carry carryToCollect = null;
                                // Joins the first carry from this control that is not fully
                                // collected and accepts this card's time. A carry whose time this
                                // card misses is passed over with a note, and if none fits a new
                                // carry is started.
                                foreach (var carry in currentCarries)
                                {
                                    if ((carry.CollectionControl == punch.Control.ComplexScoringConfig.DiseaseCollectionControl)
                                        && !carry.AllCollected())
                                    {
                                        if (!carry.InTime(siPunchTime.Value))
                                        {
                                            line.AddNote("Not in time");
                                            continue;
                                        }
                                        carryToCollect = carry;
                                        break;
                                    }
                                }
                                if (carryToCollect == null)
                                {
                                    carryToCollect = new Carry(punch.Control.ComplexScoringConfig.DiseaseCollectionControl);
                                    currentCarries.Add(carryToCollect);
                                }
                                carryToCollect.Collect(si, siPunchTime.Value);
                                collectedForThis.Add(carryToCollect);
                                if (carryToCollect.AllCollected())
                                {
                                    line.AddNote("Collected " + carryToCollect.Legend);
                                }
                            }
                            // After all cards are processed, the carries still short of full
                            // collection are reported as part collected.
                            foreach (var carry in collectedForThis)
                            {
                                if (!carry.AllCollected())
                                {
                                    line.AddNote("Part Collected " + carry.Legend);
                                }
                            }
                        }

                        if ((punch.Control.ComplexScoringConfig.DiseaseLaboratoryControl != null)
                            || (punch.Control.ComplexScoringConfig.DiseaseWarehouseControl != null))
                        {
                            List<string> collectedNow = new List<string>();
                            List<string> collectedBefore = new List<string>();
                            List<string> partDeliveredCarryingMore = new List<string>();
                            List<string> didNotCollect = new List<string>();
                            foreach (var si in punch.CardNumbersPunched)
                            {
                                // Loops over a copy because carries are removed from
                                // currentCarries inside the loop, which would break enumeration of
                                // the list itself.
                                foreach (var carry in new List<Carry>(currentCarries))
                                {
                                    bool forThis = false;
                                    // Blood carries are delivered only at a laboratory and
                                    // ingredient carries only at a warehouse.
                                    if (carry.CollectionControl.Item is ComplexScoringConfig.DiseaseCollectionControlBloodSample)
                                    {
                                        forThis = (punch.Control.ComplexScoringConfig.DiseaseLaboratoryControl != null);
                                    }
                                    if (carry.CollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient)
                                    {
                                        forThis = (punch.Control.ComplexScoringConfig.DiseaseWarehouseControl != null);
                                    }
                                    if (forThis && carry.SiCardCarrying(si))
                                    {
                                        // A carry not fully collected cannot be delivered; it is
                                        // dropped, so the load is lost and has to be collected
                                        // again.
                                        if (!carry.AllCollected())
                                        {
                                            didNotCollect.Add(carry.Legend);
                                            currentCarries.Remove(carry);
                                            continue;
                                        }

                                        // Delivery may need several cards; until Carry reports all
                                        // delivered, the carry stays in transit and is listed as
                                        // part delivered.
                                        carry.Deliver(si);
                                        if (!carry.AllDelivered())
                                        {
                                            partDeliveredCarryingMore.Add(carry.Legend);
                                            continue;
                                        }

                                        currentCarries.Remove(carry);
                                        // An earlier card in this same punch may have listed the
                                        // carry as part delivered before this card completed it.
                                        if (partDeliveredCarryingMore.Contains(carry.Legend))
                                        {
                                            partDeliveredCarryingMore.Remove(carry.Legend);
                                        }
                                        if (carry.CollectionControl.Item is ComplexScoringConfig.DiseaseCollectionControlBloodSample)
                                        {
                                            // A second full delivery of a sample from the same
                                            // collection control does not raise the count.
                                            if (bloodSamplesDelivered.Contains(carry.CollectionControl))
                                            {
                                                collectedBefore.Add(carry.Legend);
                                            }
                                            else
                                            {
                                                collectedNow.Add(carry.Legend);
                                                bloodSamplesDelivered.Add(carry.CollectionControl);
                                            }
                                        }
                                        if (carry.CollectionControl.Item is ComplexScoringConfig.DiseaseDrugIngredient)
                                        {
                                            collectedNow.Add(carry.Legend);
                                            ComplexScoringConfig.DiseaseDrugIngredient ingredient = carry.CollectionControl.Item as ComplexScoringConfig.DiseaseDrugIngredient;
                                            ingredientsStored[ingredient.Type] += ingredient.Amount;
                                        }
                                    }
                                }
                            }
                            // The four outcome lists become one note, with sections joined by "/"
                            // in a fixed order.
                            List<string> notesList = new List<string>();
                            if (collectedNow.Count > 0)
                            {
                                notesList.Add("Delivered " + string.Join(", ", collectedNow.ToArray()));
                            }
                            if (partDeliveredCarryingMore.Count > 0)
                            {
                                notesList.Add("Part Delivered " + string.Join(", ", partDeliveredCarryingMore.ToArray()));
                            }
                            if (collectedBefore.Count > 0)
                            {
                                notesList.Add("Already Delivered " + string.Join(", ", collectedBefore.ToArray()));
                            }
                            if (didNotCollect.Count > 0)
                            {
                                notesList.Add("Not Collected Fully " + string.Join(", ", didNotCollect.ToArray()));
                            }
                            if (notesList.Count > 0)
                            {
                                line.AddNote(string.Join("/", notesList.ToArray()));
                            }
                            if (punch.Control.ComplexScoringConfig.DiseaseLaboratoryControl != null)
                            {
                                line.AddNote("Total " + bloodSamplesDelivered.Count.ToString());
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.DiseaseVaccineControl != null)
                        {
                            // The vaccine takes effect at the time MinPunchTime gives; with no
                            // time, the whole vaccine section is skipped and no ingredients are
                            // used.
                            TimeSpan? minPunchTime = MinPunchTime(punch, false);
                            if (minPunchTime == null)
                            {
                                line.AddNote("Null time");
                                return;
                            }
                            // Infection is grown up to the vaccine time first, so rounds before
                            // the vaccine use the uncured count.
                            SpreadDisease(punch.Control.ComplexScoringConfig.DiseaseVaccineControl.Region, minPunchTime.Value);
                            foreach (var drugEffectiveness in Result.course.ComplexScoringConfig.DiseaseSettings.DrugEffectiveness)
                            {
                                // Effectiveness is looked up by the exact number of blood samples
                                // delivered so far. With no entry for that count no one is cured,
                                // though the rate cut and the ingredient use below still happen.
                                if (drugEffectiveness.NumberBloodSamples == bloodSamplesDelivered.Count)
                                {
                                    int cured = drugEffectiveness.PopulationCured;
                                    bool allCured = false;
                                    // Cures are capped at the number infected: curing 500 with 300
                                    // infected cures 300 and adds "All Cured", though the Cured
                                    // note shows the configured 500.
                                    if (cured > regionToPopulationInfected[punch.Control.ComplexScoringConfig.DiseaseVaccineControl.Region])
                                    {
                                        cured = regionToPopulationInfected[punch.Control.ComplexScoringConfig.DiseaseVaccineControl.Region];
                                        allCured = true;
                                    }
                                    regionToPopulationInfected[punch.Control.ComplexScoringConfig.DiseaseVaccineControl.Region] -= cured;
                                    regionToTotalCured[punch.Control.ComplexScoringConfig.DiseaseVaccineControl.Region] += cured;
                                    line.AddNote("Cured " + FormatPopulation(drugEffectiveness.PopulationCured, false));
                                    if (allCured)
                                    {
                                        line.AddNote("All Cured");
                                    }
                                    regionToBatchesThisTimeBand[punch.Control.ComplexScoringConfig.DiseaseVaccineControl.Region]++;
                                    regionToNumberCuredThisTimeBand[punch.Control.ComplexScoringConfig.DiseaseVaccineControl.Region] += cured;
                                    break;
                                }
                            }
                            regionToInfectionRate[punch.Control.ComplexScoringConfig.DiseaseVaccineControl.Region]
                                -= regionLoookup[punch.Control.ComplexScoringConfig.DiseaseVaccineControl.Region].VaccineReduceInfectionRateBy;

                            List<string> remainingIngredients = new List<string>();
                            foreach (var ingredient in Result.course.ComplexScoringConfig.DiseaseSettings.DiseaseDrugIngredient)
                            {
                                // Each vaccine uses the configured Amount of every ingredient
                                // type; only types with stock left are listed.
                                ingredientsStored[ingredient.Type] -= ingredient.Amount;
                                if (ingredientsStored[ingredient.Type] > 0)
                                {
                                    remainingIngredients.Add(ingredientsStored[ingredient.Type].ToString() + " " + ingredient.Type);
                                }
                            } // foreach stored ingredient
                            if (remainingIngredients.Count > 0)
                            {
                                line.AddNote("Remaining " + string.Join(", ", remainingIngredients.ToArray()));
                            }
                        }
                    }
                }

                /// <summary>
                /// Infection is taken at fixed multiples of PopulationInfectionTakenEvery counted
                /// from time zero. The rounds run are those whose boundary falls after the last
                /// update and at or before timeAt. Example: a 600 s interval, last update 1500 s
                /// and timeAt 1900 s give floor(2.5)=2 and floor(3.17)=3, so one round runs; 1000
                /// infected at rate 10 grow by 100 to 1100.
                /// </summary>
                private void SpreadDisease(string region, TimeSpan timeAt)
                {
                    int roundsThatHappenedBefore = (int)Math.Floor(regionToLastTimeChanged[region].TotalSeconds / Result.course.ComplexScoringConfig.DiseaseSettings.PopulationInfectionTakenEvery.TotalSeconds);
                    int roundsThatNowHap = (int)Math.Floor(timeAt.TotalSeconds / Result.course.ComplexScoringConfig.DiseaseSettings.PopulationInfectionTakenEvery.TotalSeconds);
                    for (int index = roundsThatHappenedBefore; index < roundsThatNowHap; index++)
                    {
                        // Growth rounds half away from zero: 15 infected at rate 10 gives 1.5,
                        // which adds 2.
                        int popInf = (int)Math.Round(regionToPopulationInfected[region] * regionToInfectionRate[region] / 100, MidpointRounding.AwayFromZero);
                        regionToPopulationInfected[region] += popInf;
                        int regionPopulation = regionLoookup[region].Population;
                        // Infection is capped at the region population, minus everyone cured so
                        // far when cured people cannot be reinfected.
                        if (Result.course.ComplexScoringConfig.DiseaseSettings.OnceCuredNoReinfection)
                        {
                            regionPopulation -= regionToTotalCured[region];
                        }
                        if (regionToPopulationInfected[region] > regionPopulation)
                        {
                            regionToPopulationInfected[region] = regionPopulation;
                        }
                        // One dump row per round, which also resets the batch and cured counts for
                        // the next band.
                        AddLineToTestingDataDump(region);
                    }
                    // Stored even when it falls mid-round; because round boundaries are absolute,
                    // the next call still resumes from the right round.
                    regionToLastTimeChanged[region] = timeAt;
                }

                /// <summary>
                /// Grows every region up to FinalPopulationTakenAt, then adds one line per region
                /// and a total line. The total fails the result if too few blood samples were
                /// delivered; otherwise, when ranking points are configured, it registers the grand
                /// total infected for ranking.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    int grandTotalInfected = 0;
                    foreach (string region in regionLoookup.Keys)
                    {
                        SpreadDisease(region, Result.course.ComplexScoringConfig.DiseaseSettings.FinalPopulationTakenAt);
                        ResultLine regionLine = new ResultLine(Result, null, false);
                        regionLine.DescriptionForNoPunch = region;
                        regionLine.AddNote("Infected " + FormatPopulation(regionToPopulationInfected[region], false));
                        Result.AddLine(regionLine);
                        grandTotalInfected += regionToPopulationInfected[region];
                        AddLineToTestingDataDump(region);
                    }
                    ResultLine totalLine = new ResultLine(Result, null, false);
                    totalLine.DescriptionForNoPunch = "Total";
                    totalLine.AddNote("Infected " + FormatPopulation(grandTotalInfected, false));
                    if (bloodSamplesDelivered.Count < Result.course.ComplexScoringConfig.DiseaseSettings.NumberBloodSamplesDeliveredToNotFail)
                    {
                        totalLine.AddNote("Not delivered " + Result.course.ComplexScoringConfig.DiseaseSettings.NumberBloodSamplesDeliveredToNotFail.ToString() + " blood samples");
                        new ResultDetail(Result, totalLine).Fail();
                    }
                    else if (Result.course.ComplexScoringConfig.DiseaseSettings.RankingPoints != null)
                    {
                        rankingComponent = RankingPointsResultComponent.AddToRankingCoordinator(Result, "Total Infected", Result.course.ComplexScoringConfig.DiseaseSettings.RankingPoints, grandTotalInfected);
                        totalLine.AddNote("Ranked later");
                    }
                    Result.AddLine(totalLine);
                }
                /// <summary>
                /// Appends the region's current infected, rate, batches and cured figures, then
                /// zeroes the two per-band counters so that each row covers only the period since
                /// the previous one.
                /// </summary>
                private void AddLineToTestingDataDump(string region)
                {
                    regionToPopulationInfectedLog[region].Add(new string[] { FormatPopulation(regionToPopulationInfected[region], true), regionToInfectionRate[region].ToString(), regionToBatchesThisTimeBand[region].ToString(), FormatPopulation(regionToNumberCuredThisTimeBand[region], true) });
                    regionToBatchesThisTimeBand[region] = 0;
                    regionToNumberCuredThisTimeBand[region] = 0;
                }

            }
        }
    }
}
