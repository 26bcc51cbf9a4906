/*
 * Scores a stage-race game from a competitor's punches: controls recruit riders into configured
 * slots, record stages (etapes) where recruited riders score points, mark sponsorship points that
 * later boost riders' points, and mark recovery points that restart a stage counter which sets a
 * points reduction. ProcessPunch runs once per split and builds up state the processor owns: the
 * riders list, the shrinking ridersRequired list, the sponsorships, the etape-name-to-choice map
 * and the stage counter. AfterAllPunches then turns each configured competition's points into an
 * adjustment split and a ranking entry, and ExportColumns and GetProcessedData read the same state
 * to report it. The nested Rider and Sponsorship types add themselves to the processor's lists
 * when constructed. A second processor for a sandwich game only decides here whether it applies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Xml.Serialization;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public static partial class CalculatedResult
    {
        private static partial class ResultProcessorContainerComplex
        {
            private partial class TourDeFranceResultProcessor : ResultProcessorBase
            {
                /// <summary>
                /// Handles one punch; the checks run in a fixed order, so a control carrying
                /// several roles recruits before it scores, scores before it visits a sponsorship
                /// point, and resets recovery last.
                /// </summary>
                public override void ProcessPunch(SplitWorking split)
                {
                    // Invalid splits change no state and get no notes.
                    if (split.Invalid)
                    {
                        return;
                    }

                    // Recruiting a rider fills the first still-open required slot of that type, so
                    // the nth rider of a type recruited always takes the nth slot of that type in
                    // configuration order, which is what GetRider relies on.
                    if (split.CourseControl.ComplexScoringConfig.TourDeFranceRiderControl != null)
                    {
                        // The new Rider adds itself to riders and removes its slot from
                        // ridersRequired, so the object needs no variable here.
                        new Rider(this, GetNextRiderRequired(split.CourseControl.ComplexScoringConfig.TourDeFranceRiderControl.RiderType), split.CourseControl.ComplexScoringConfig.TourDeFranceRiderControl.RiderName, split.CourseControl.ComplexScoringConfig.TourDeFranceRiderControl.Skill);
                        split.AddNote(split.CourseControl.ComplexScoringConfig.TourDeFranceRiderControl.RiderName);
                        split.AddNote(split.CourseControl.ComplexScoringConfig.TourDeFranceRiderControl.RiderType);
                    }

                    // An etape control records the stage, advances every counter that depends on
                    // stage visits, then scores the riders listed for that stage.
                    if (split.CourseControl.ComplexScoringConfig.TourDeFranceEtapeControl != null)
                    {
                        split.AddNote(split.CourseControl.ComplexScoringConfig.TourDeFranceEtapeControl.EtapeName);
                        split.AddNote(split.CourseControl.ComplexScoringConfig.TourDeFranceEtapeControl.EtapeChoice);
                        // The etape is added before riders score so that Rider.AddEtape can use
                        // the map's count to place this stage's entry at the last index.
                        etapeNamesToChoice.Add(split.CourseControl.ComplexScoringConfig.TourDeFranceEtapeControl.EtapeName, split.CourseControl.ComplexScoringConfig.TourDeFranceEtapeControl.EtapeChoice);
                        // Counted before the recovery band lookup, so the first etape after a
                        // recovery point uses visit number 1.
                        etapeVisitsSinceRecovery++;

                        // Each sponsorship's counter is advanced before GetSponsorshipPercentage
                        // is read, so the first etape after a sponsorship visit matches that
                        // sponsorship's VisitNumber 1 entry.
                        foreach (Sponsorship oneSponsorship in sponsorship) {
                            oneSponsorship.AddEtapeVisit();
                        }

                        // Only riders already recruited score at this stage. A rider recruited
                        // later gets no entry for it; its per-stage lists are padded with empty
                        // entries to stay aligned with etapeNamesToChoice.
                        foreach (TourDeFranceEtapeControlRider oneRider in split.CourseControl.ComplexScoringConfig.TourDeFranceEtapeControl.Rider)
                        {
                            // Null when fewer riders of that type have been recruited than the
                            // identifier's number.
                            Rider rider = GetRider(oneRider.TourDeFranceRiderIdentfier);
                            if (rider != null)
                            {
                                // Bonuses from all sponsorships visited so far add together; for
                                // example 10 from one and 5 from another give 15.
                                decimal sponsorPercentage = 0;
                                foreach (Sponsorship oneSponsorship in sponsorship) {
                                    sponsorPercentage += oneSponsorship.GetSponsorshipPercentage(oneRider.TourDeFranceRiderIdentfier);
                                }

                                // Stays 0 when no recovery settings are configured, which leaves
                                // the stage's points unreduced.
                                decimal recoveryPercentage = 0;
                                if (Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.Recovery != null)
                                {
                                    // Picks the first band whose inclusive From..To range holds
                                    // the current count; with bands 1–2 at 0 and 3–5 at 20, a
                                    // third etape since the last recovery uses 20.
                                    recoveryPercentage = Array.Find(Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.Recovery.Etape,
                                        findRecoveryEtape => findRecoveryEtape.VisitNumberFrom <= etapeVisitsSinceRecovery && !(findRecoveryEtape.VisitNumberTo < etapeVisitsSinceRecovery)).Percentage;
                                }

                                // The sponsor and recovery values are stored per stage, while the
                                // rider's own lead and skill bonus is worked out later from the
                                // settings.
                                rider.AddEtape(oneRider.Score, sponsorPercentage, recoveryPercentage);
                            }
                        }
                    }

                    if (split.CourseControl.ComplexScoringConfig.TourDeFranceSponsorshipControl != null)
                    {
                        // Visiting a point again resets that sponsorship's stage counter, so its
                        // bonus schedule starts over from the next etape.
                        Sponsorship.FindOrCreateSponsorship(this, split.CourseControl.ComplexScoringConfig.TourDeFranceSponsorshipControl.SponsorshipPointName).VisitSponsorshipPoint(split, split.CourseControl.ComplexScoringConfig.TourDeFranceSponsorshipControl.IsPenalty);
                    }

                    // Runs after any etape on the same control has scored, so that control's etape
                    // still uses the count from before the reset.
                    if (split.CourseControl.ComplexScoringConfig.TourDeFranceRecoveryControl != null)
                    {
                        etapeVisitsSinceRecovery = 0;
                    }
                }

                /// <summary>
                /// Runs once all punches are processed; the base step comes first and then one
                /// adjustment split is created for each configured competition, named after it.
                /// </summary>
                public override void AfterAllPunches(GetSplitTotalDelegate getSplitTotal, CreateSplitForAdjustmentDelegate createSplitForAdjustment)
                {
                    base.AfterAllPunches(getSplitTotal, createSplitForAdjustment);

                    foreach (TourDeFranceSettingsCompetition competition in Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.Competition)
                    {
                        // The callback fills in the adjustment split: it notes the points, applies
                        // the lose-all rule, then registers for ranking.
                        createSplitForAdjustment(Result, competition.CompetitionName, false, delegate(SplitWorking split)
                        {
                            // Null for an individual competition whose rider slot is unfilled or
                            // auto-assigned, and then the split gets no points note and is not
                            // ranked.
                            decimal? pointsToRank = PointsToRank(competition);
                            if (pointsToRank != null)
                            {
                                split.AddNote(FormatPoints(pointsToRank.Value));

                                // When LoseAllAt is set and the finish time is at or past it, the
                                // points are dropped and a lose-all bonus detail is recorded
                                // instead of a ranking entry.
                                if (Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.LoseAllAt != null && getSplitTotal().FinishTime != null && getSplitTotal().FinishTime >= Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.LoseAllAt.Value)
                                {
                                    split.AddNote("Lose all");
                                    pointsToRank = null;
                                    new ResultDetail(split, null).LoseAllBonus();
                                }
                            }

                            // Only competitions with ranking-points settings and points still held
                            // get a ranking component; its position and bonus are filled in by the
                            // ranking coordinator and read in ExportColumns.
                            if (pointsToRank != null && competition.RankingPoints != null)
                            {
                                competitionToRankingPointsComponents[competition.CompetitionName] = RankingPointsResultComponent.AddToRankingCoordinator(Result, competition.CompetitionName, competition.RankingPoints, pointsToRank.Value);
                                split.AddNote("Ranked later");
                            }
                        });
                    }
                }

                /// <summary>
                /// Adds columns after the base columns in this order: etape choices,
                /// per-competition points, position and bonus, rider names by slot, then
                /// auto-assigned penalty totals.
                /// </summary>
                public override ExportColumn[] ExportColumns(EntryEvent entryEvent, SplitTotal splitTotal)
                {
                    List<ExportColumn> ret = new List<ExportColumn>(base.ExportColumns(entryEvent, splitTotal));

                    // Distinct etape names in course control order, so every competitor gets the
                    // same columns even if they skipped a stage; a skipped stage exports an empty
                    // string.
                    List<string> foundEtapeNames = new List<string>();
                    foreach (CourseControl courseControl in Result.CourseVariant.Controls) {
                        if (courseControl.ComplexScoringConfig.TourDeFranceEtapeControl != null && !foundEtapeNames.Contains(courseControl.ComplexScoringConfig.TourDeFranceEtapeControl.EtapeName)) {
                            foundEtapeNames.Add(courseControl.ComplexScoringConfig.TourDeFranceEtapeControl.EtapeName);
                        }
                    }

                    foreach (string etapeName in foundEtapeNames)
                    {
                        ret.Add(new ExportColumnString(entryEvent, etapeNamesToChoice.ContainsKey(etapeName) ? etapeNamesToChoice[etapeName] : string.Empty, etapeName));
                    }

                    foreach (TourDeFranceSettingsCompetition competition in Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.Competition)
                    {
                        decimal? points = PointsToRank(competition);
                        // Points are recomputed here from PointsToRank, so this column does not
                        // show the lose-all rule applied in AfterAllPunches.
                        ret.Add(new ExportColumnString(entryEvent, points != null ? points.Value.ToString(Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.PointsFormat) : string.Empty, competition.CompetitionName));
                        // The position and bonus columns are null-valued for competitions that got
                        // no ranking component; headers are the competition name plus the suffix
                        // as written.
                        ret.Add(new ExportColumnPosition(entryEvent, competitionToRankingPointsComponents[competition.CompetitionName] != null ? competitionToRankingPointsComponents[competition.CompetitionName].Position : null, competition.CompetitionName + "Postion"));
                        ret.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, competitionToRankingPointsComponents[competition.CompetitionName] != null ? competitionToRankingPointsComponents[competition.CompetitionName].Bonus : null, competition.CompetitionName + "Bonus", false));
                    }

                    // One column per configured slot, headed by type and number within type (for
                    // example Sprinter2), empty when that slot was never filled.
                    foreach (TourDeFranceRiderIdentfier riderIdentfier in GetRidersIdentifiersFromRiderRequired()) {
                        Rider rider = GetRider(riderIdentfier);
                        ret.Add(new ExportColumnString(entryEvent, rider != null ? rider.RiderName : string.Empty, riderIdentfier.RiderType + riderIdentfier.RiderNumberWithinType.ToString()));
                    }

                    // Totals every penalty added while auto-assigning riders into one
                    // result-detail column set.
                    ret.AddRange(ExportColumnResultDetail.CreateExportColumns(Result.CourseVariant.Course, entryEvent, new ResultDetailTotal(Result, autoAssignRiderPenalties.ToArray()), "AutoAssignRiderPenalties", false));

                    return ret.ToArray();
                }

                /// <summary>
                /// Builds one CSV block per recorded etape: a header part-line with the etape name
                /// and choice, one row per recruited rider in slot order, then an empty part-line.
                /// </summary>
                public override ComplexScoringProcessedDataFile[] GetProcessedData()
                {
                    List<string> titles = new List<string>();
                    titles.Add("Rider Type");
                    titles.Add("Rider Name");
                    titles.Add("Team Lead?");
                    titles.Add("Sponsorship");
                    titles.Add("Recovery");
                    foreach (string pointsType in AllPointsTypes)
                    {
                        titles.Add(pointsType + " for Etape");
                        titles.Add(pointsType + " Multiplier");
                        titles.Add(pointsType + " Total");
                    }

                    // Column count matches titles: five fixed columns plus three for each distinct
                    // points type.
                    CSV etapeData = new CSV(titles.Count);
                    int etapePtr = 0;
                    // etapePtr indexes each rider's per-stage lists, so the keys must enumerate in
                    // the order etapes were added during ProcessPunch.
                    foreach (string etapeName in etapeNamesToChoice.Keys)
                    {
                        etapeData.AddPartLine(new string[] { etapeName, etapeNamesToChoice[etapeName] });
                        // Titles are assigned inside the loop, so a competitor with no etapes gets
                        // a CSV whose Titles are never set.
                        etapeData.Titles = titles.ToArray();
                        foreach (TourDeFranceRiderIdentfier riderIdentfier in GetRidersIdentifiersFromRiderRequired())
                        {
                            Rider rider = GetRider(riderIdentfier);
                            if (rider != null) {
                                // Unfilled slots are skipped rather than written as blank rows.
                                etapeData.AddLine(rider.GetProcessedData(etapePtr));
                            }
                        }

                        etapeData.AddPartLine(new string[0]);
                        etapePtr++;
                    }
                    
                    return new List<ComplexScoringProcessedDataFile>(base.GetProcessedData()) { new ComplexScoringProcessedDataFile(etapeData, this, Result.Entry) }.ToArray();
                }

                /// <summary>
                /// Distinct points types across competitions, in first-seen order; used for both
                /// the CSV titles and each rider's row, so the two stay aligned.
                /// </summary>
                private string[] AllPointsTypes
                {
                    get
                    {
                        List<string> ret = new List<string>();

                        foreach (TourDeFranceSettingsCompetition competition in Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.Competition)
                        {
                            if (!ret.Contains(competition.PointsType))
                            {
                                ret.Add(competition.PointsType);
                            }
                        }

                        return ret.ToArray();
                    }
                }

                /// <summary>
                /// Returns the first open slot of the type, or null when every slot of that type is
                /// already filled.
                /// </summary>
                private TourDeFranceSettingsRiderRequired GetNextRiderRequired(string riderType)
                {
                    return ridersRequired.Find(findRider => findRider.RiderType == riderType);
                }

                /// <summary>
                /// Fills every open slot with a placeholder rider and adds that slot's configured
                /// penalties to autoAssignRiderPenalties.
                /// </summary>
                private void AutoAssignRiders(SplitWorking split)
                {
                    bool autoAssignedAtLeastOneRider = false;

                    // Iterates over a copy because each new Rider removes its slot from
                    // ridersRequired, which would otherwise change the list during the loop.
                    foreach (TourDeFranceSettingsRiderRequired rider in ridersRequired.ToArray()) {
                        if (rider.Penalty != null) {
                            foreach (TourDeFranceSettingsRiderRequiredPenalty penalty in rider.Penalty) {
                                bool addPenalty;

                                // Per-rider penalties are added for each slot; the first
                                // non-per-rider penalty met is added and any later non-per-rider
                                // penalty is skipped, so slots A(X once) and B(Y per rider, Z
                                // once) add X and Y but not Z.
                                if (penalty.PerRider) {
                                    addPenalty = true;
                                } else if (autoAssignedAtLeastOneRider) {
                                    addPenalty = false;
                                } else {
                                    addPenalty = true;
                                    autoAssignedAtLeastOneRider = true;
                                }

                                if (addPenalty)
                                {
                                    autoAssignRiderPenalties.Add(bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, penalty.BonusPenaltyTimeOrPoints, null));
                                }
                            }
                        }

                        // Placeholder riders have no skills and are marked by their name, which
                        // excludes them from individual competitions in PointsToRank.
                        new Rider(this, rider, AutoAssignedRiderName, null);
                        split.AddNote(rider.RiderType);
                    }
                }

                /// <summary>
                /// Builds identifiers from the full configured slot list, not the shrinking
                /// ridersRequired list, so the result does not depend on which slots are filled.
                /// </summary>
                public TourDeFranceRiderIdentfier[] GetRidersIdentifiersFromRiderRequired()
                {
                    TourDeFranceRiderIdentfier[] ret = new TourDeFranceRiderIdentfier[Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderRequired.Length];
                    Dictionary<string, int> riderTypeCounters = new Dictionary<string, int>();
                    // Numbers are 1-based within each type in configuration order; slots Sprinter,
                    // Climber, Sprinter give Sprinter1, Climber1, Sprinter2.
                    for (int ptr = 0; ptr < ret.Length; ptr++) {
                        if (!riderTypeCounters.ContainsKey(Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderRequired[ptr].RiderType)) {
                            riderTypeCounters.Add(Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderRequired[ptr].RiderType, 0);
                        }

                        riderTypeCounters[Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderRequired[ptr].RiderType]++;

                        ret[ptr] = new TourDeFranceRiderIdentfier();
                        ret[ptr].RiderType = Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderRequired[ptr].RiderType;
                        ret[ptr].RiderNumberWithinType = riderTypeCounters[Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.RiderRequired[ptr].RiderType];
                    }

                    return ret;
                }

                /// <summary>
                /// Finds the nth recruited rider of a type, n being the identifier's 1-based
                /// number, in recruitment order.
                /// </summary>
                private Rider GetRider(TourDeFranceRiderIdentfier identifier)
                {
                    Rider[] riderSubset = riders.FindAll(findRider => findRider.RiderType == identifier.RiderType).ToArray();
                    // With two Sprinters recruited, Sprinter2 returns the second and Sprinter3
                    // returns null.
                    if (riderSubset.Length >= identifier.RiderNumberWithinType) {
                        return riderSubset[identifier.RiderNumberWithinType - 1];
                    } else {
                        return null;
                    }
                }

                /// <summary>
                /// Returns null for an individual competition with no usable rider and for any Item
                /// that is neither individual nor team.
                /// </summary>
                private decimal? PointsToRank(TourDeFranceSettingsCompetition competition)
                {
                    decimal? ret = null;

                    // An individual competition scores one slot's rider and yields null, not zero,
                    // when the slot is empty or auto-assigned.
                    if (competition.Item is TourDeFranceSettingsCompetitionIndividual)
                    {
                        Rider rider = GetRider((competition.Item as TourDeFranceSettingsCompetitionIndividual).TourDeFranceRiderIdentfier);
                        if (rider != null && !rider.AutoAssigned)
                        {
                            ret = rider.GetPointsTotal(competition.PointsType);
                        }
                    }
                    else if (competition.Item is TourDeFranceSettingsCompetitionTeam)
                    {
                        // A team competition sums every recruited rider, placeholders included,
                        // and gives 0 when there are none.
                        decimal teamPoints = 0;
                        foreach (Rider rider in riders)
                        {
                            teamPoints += rider.GetPointsTotal(competition.PointsType);
                        }

                        ret = teamPoints;
                    }

                    return ret;
                }

                /// <summary>
                /// Uses the course's PointsFormat, the same format the export's points column uses.
                /// </summary>
                private string FormatPoints(decimal points)
                {
                    return points.ToString(Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.PointsFormat);
                }

                /// <summary>
                /// Holds one recruited rider's configuration and per-stage history; the three lists
                /// are kept the same length and indexed by stage position in etapeNamesToChoice.
                /// </summary>
                private class Rider
                {
                    private TourDeFranceResultProcessor processor;
                    private string riderType;
                    private string riderName;
                    private TourDeFranceRiderControlSkill[] skills;
                    private bool leadRider;
                    private List<TourDeFranceEtapeControlRiderScore[]> etapeRiderScores = new List<TourDeFranceEtapeControlRiderScore[]>();
                    private List<decimal> sponsorPercentages = new List<decimal>();
                    private List<decimal> recoveryPercentages = new List<decimal>();

                    /// <summary>
                    /// Registers itself with the processor and takes its slot out of
                    /// ridersRequired, so constructing one is what recruits the rider.
                    /// </summary>
                    public Rider(TourDeFranceResultProcessor processor, TourDeFranceSettingsRiderRequired riderRequired, string riderName, TourDeFranceRiderControlSkill[] skills)
                    {
                        this.processor = processor;
                        this.riderType = riderRequired.RiderType;
                        this.riderName = riderName;
                        this.skills = skills;

                        // Lead status is given to the first rider created whose slot allows it;
                        // every later rider sees an existing lead and is not lead.
                        if (riderRequired.CanBeLeadRider) {
                            bool foundLeadRider = false;
                            foreach (Rider rider in processor.riders) {
                                if (rider.leadRider) {
                                    foundLeadRider = true;
                                }
                            }

                            if (!foundLeadRider) {
                                leadRider = true;
                            }
                        }

                        processor.riders.Add(this);
                        processor.ridersRequired.Remove(riderRequired);
                    }

                    public string RiderType { get { return riderType; } }

                    public string RiderName { get { return riderName; } }

                    /// <summary>
                    /// Decided by name alone, so any rider whose name equals AutoAssignedRiderName
                    /// counts as auto-assigned.
                    /// </summary>
                    public bool AutoAssigned { get { return RiderName == AutoAssignedRiderName; } }

                    /// <summary>
                    /// Adds stages with no scores and zero sponsor and recovery percentages until
                    /// the lists reach the given length, so stages missed before recruitment score
                    /// nothing.
                    /// </summary>
                    private void PadEtapes(int etapeCount)
                    {
                        while (this.etapeRiderScores.Count < etapeCount)
                        {
                            this.etapeRiderScores.Add(new TourDeFranceEtapeControlRiderScore[0]);
                            sponsorPercentages.Add(0);
                            recoveryPercentages.Add(0);
                        }
                    }

                    /// <summary>
                    /// Padding to one less than the current stage count places this entry at the
                    /// current stage's index; a rider recruited after two etapes is padded to 2
                    /// entries and the third etape lands at index 2.
                    /// </summary>
                    public void AddEtape(TourDeFranceEtapeControlRiderScore[] etapeRiderScores, decimal sponsorPercentage, decimal recoveryPercentage)
                    {
                        PadEtapes(processor.etapeNamesToChoice.Count - 1);
                        this.etapeRiderScores.Add(etapeRiderScores);
                        sponsorPercentages.Add(sponsorPercentage);
                        recoveryPercentages.Add(recoveryPercentage);
                    }

                    /// <summary>
                    /// Sums the adjusted points for every recorded stage for one points type.
                    /// </summary>
                    public decimal GetPointsTotal(string pointsType)
                    {
                        decimal ret = 0;
                        // Padding to the full count lets stages after the rider's last listed one
                        // be read as zero instead of going out of range.
                        PadEtapes(processor.etapeNamesToChoice.Count);

                        for (int etapePtr = 0; etapePtr < processor.etapeNamesToChoice.Count; etapePtr++)
                        {
                            ret += GetPointsTotalEtape(pointsType, etapePtr);
                        }

                        return ret;
                    }

                    /// <summary>
                    /// Multiplies the raw points by three factors; 10 points with 25 rider percent,
                    /// 10 sponsor percent and 20 recovery percent gives 10 × 1.25 × 1.1 × 0.8 = 11.
                    /// </summary>
                    private decimal GetPointsTotalEtape(string pointsType, int etapePtr)
                    {
                        return GetPointsEtape(pointsType, etapePtr) * (1 + (RiderPercentage(pointsType) / 100)) * (1 + (sponsorPercentages[etapePtr] / 100)) * (1 - (recoveryPercentages[etapePtr] / 100));
                    }

                    /// <summary>
                    /// Takes the first score entry of the points type for that stage, or 0 when
                    /// none is listed.
                    /// </summary>
                    private decimal GetPointsEtape(string pointsType, int etapePtr)
                    {
                        TourDeFranceEtapeControlRiderScore score = Array.Find(etapeRiderScores[etapePtr], findEtapeRiderScore => findEtapeRiderScore.PointsType == pointsType);
                        if (score == null) {
                            return 0;
                        } else {
                            return score.Points;
                        }
                    }

                    /// <summary>
                    /// The lead bonus and the first matching skill's percentage add together and
                    /// apply the same way to every stage; a lead rider at 20 with a 5 skill gets
                    /// 25.
                    /// </summary>
                    private decimal RiderPercentage(string pointsType) {
                        decimal ret = 0;

                        if (leadRider) {
                            if (processor.Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.LeadRiderPercentage != null)
                            {
                                ret += processor.Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.LeadRiderPercentage.Value;
                            }
                        }

                        // Skills are null for auto-assigned riders, which then get only the lead
                        // bonus if they hold it.
                        if (skills != null) {
                            TourDeFranceRiderControlSkill skill = Array.Find(skills, findSkill => findSkill.PointsType == pointsType);
                            if (skill != null) {
                                ret += skill.Percentage;
                            }
                        }

                        return ret;
                    }

                    /// <summary>
                    /// Builds one CSV row for a stage in the same column order as the titles in the
                    /// processor's GetProcessedData.
                    /// </summary>
                    public string[] GetProcessedData(int etapePtr)
                    {
                        // Padding first keeps etapePtr valid for riders who were not listed at
                        // later stages.
                        PadEtapes(processor.etapeNamesToChoice.Count);
                        List<string> ret = new List<string>();
                        ret.Add(riderType);
                        ret.Add(riderName);
                        ret.Add(leadRider ? "Y" : string.Empty);
                        ret.Add(sponsorPercentages[etapePtr].ToString());
                        ret.Add(recoveryPercentages[etapePtr].ToString());

                        foreach (string pointsType in processor.AllPointsTypes)
                        {
                            ret.Add(GetPointsEtape(pointsType, etapePtr).ToString());
                            ret.Add(RiderPercentage(pointsType).ToString());
                            ret.Add(GetPointsTotalEtape(pointsType, etapePtr).ToString());
                        }

                        return ret.ToArray();
                    }
                }

                /// <summary>
                /// Tracks one sponsorship point: whether it has been visited yet and how many
                /// etapes have passed since the latest visit, which selects its bonus percentages.
                /// </summary>
                private class Sponsorship
                {
                    private TourDeFranceResultProcessor processor;
                    private TourDeFranceSettingsSponsorshipPoint sponsorshipPointConfig;
                    private bool firstVisitDone;
                    private int etapeVisits;

                    /// <summary>
                    /// Reuses the processor's existing sponsorship for this name, otherwise creates
                    /// one from the course configuration entry with that name.
                    /// </summary>
                    public static Sponsorship FindOrCreateSponsorship(TourDeFranceResultProcessor processor, string sponsorshipPointName) {
                        Sponsorship sponsorship = processor.sponsorship.Find(findSponsorship => findSponsorship.sponsorshipPointConfig.SponsorshipPointName == sponsorshipPointName);

                        if (sponsorship != null) {
                            return sponsorship;
                        } else {
                            return new Sponsorship(processor, Array.Find(processor.Result.CourseVariant.Course.ComplexScoringConfig.TourDeFranceSettings.SponsorshipPoint, findSponsorshipPoint => findSponsorshipPoint.SponsorshipPointName == sponsorshipPointName));
                        }
                    }

                    /// <summary>
                    /// Private, so sponsorships are only made through FindOrCreateSponsorship, and
                    /// each adds itself to the processor's list.
                    /// </summary>
                    private Sponsorship(TourDeFranceResultProcessor processor, TourDeFranceSettingsSponsorshipPoint sponsorshipPointConfig) {
                        this.processor = processor;
                        this.processor.sponsorship.Add(this);
                        this.sponsorshipPointConfig = sponsorshipPointConfig;
                    }

                    /// <summary>
                    /// Every visit restarts the stage counter and adds the description note, but
                    /// the penalty is applied at most once, on the first visit.
                    /// </summary>
                    public void VisitSponsorshipPoint(SplitWorking split, bool isPenalty)
                    {
                        etapeVisits = 0;
                        if (!firstVisitDone) {
                            // The penalty needs both the control to be marked as a penalty and the
                            // sponsorship point to have a penalty configured.
                            if (isPenalty && sponsorshipPointConfig.Penalty != null) {
                                processor.bonusPenaltyTimeOrPointsResultComponent.ProcessPunch(split, null, sponsorshipPointConfig.Penalty.BonusPenaltyTimeOrPoints, null);
                            }

                            firstVisitDone = true;
                        }
                        split.AddNote(sponsorshipPointConfig.Description);
                    }

                    /// <summary>
                    /// Called from ProcessPunch for every sponsorship on each etape, before rider
                    /// percentages are read.
                    /// </summary>
                    public void AddEtapeVisit() {
                        etapeVisits++;
                    }

                    /// <summary>
                    /// Sums the percentages of every entry for this exact rider type and number in
                    /// the stage entry whose VisitNumber equals the current counter, or returns 0
                    /// if there is no such stage entry.
                    /// </summary>
                    public decimal GetSponsorshipPercentage(TourDeFranceRiderIdentfier riderIdentifier) {
                        decimal ret = 0;

                        TourDeFranceSettingsSponsorshipPointEtape foundEtape = Array.Find(sponsorshipPointConfig.Etape, findEtape => findEtape.VisitNumber == etapeVisits);
                        if (foundEtape != null) {
                            // With etapeVisits 1 and an entry at VisitNumber 1 listing Sprinter1
                            // at 10, Sprinter1 gets 10 and Sprinter2 gets 0.
                            foreach (TourDeFranceSettingsSponsorshipPointEtapeRider rider in Array.FindAll(foundEtape.Rider, findSponsorshipPointEtapeRider => findSponsorshipPointEtapeRider.TourDeFranceRiderIdentfier.RiderType == riderIdentifier.RiderType && findSponsorshipPointEtapeRider.TourDeFranceRiderIdentfier.RiderNumberWithinType == riderIdentifier.RiderNumberWithinType))
                            {
                                ret += rider.Percentage;
                            }
                        }

                        return ret;
                    }
                }
            }
            
            private partial class SandwichResultProcessor : ResultProcessorBase
            {
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                private Dictionary<string, CourseControl> supplierControlLetterToLastControlVisited;
                private List<string> supplierControlLettersVisitedInOrder;
                private List<string> proteinsCollected;
                private List<string> fillingsCollected;
                private List<string> proteinsUsed;
                private List<string> fillingsUsed;
                private SandwichProductionControl productionProteinSelected;
                private List<string> typesMade;
                private decimal costPerSet;
                private decimal profitPerSet;
                private int? numberSetsMade;
                private int numberSetsSold;
                private decimal profitLossPercentage;

                /// <summary>
                /// Hands the result to the base processor and does no setup of its own.
                /// </summary>
                public SandwichResultProcessor(SplitWorking.ResultWorking result)
                    : base(result)
                {
                    
                }
                
                /// <summary>
                /// The processor runs for a result only when its course has sandwich settings
                /// configured.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.CourseVariant.Course.ComplexScoringConfig.SandwichSettings != null;
                    }
                }
            }
        }
    }
}
