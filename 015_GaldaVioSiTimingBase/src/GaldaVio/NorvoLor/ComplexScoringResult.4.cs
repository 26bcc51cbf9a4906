/*
 * Scores teams for several game formats with processors that receive a result line and a team
 * punch. Each processor checks the punched control's scoring configuration against state kept from
 * the team's earlier punches, writes notes onto the line, adds bonus time details and offers
 * export columns for what was earned. A golf-ranking team result reports per-round times and
 * bonuses, and its coordinator ranks the collected teams round by round and then overall. The
 * construction processor tracks one project per economic area and pays a bonus when the project's
 * required control groups are finished in stage order. The project-development processor gathers
 * value and compulsory visits until a completion control pays out by points band. The
 * commodity-collection processor builds its state in InitaliseStorage and flags collection punches
 * that repeat a checkpoint or a commodity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.Base;

namespace GaldaVio.NorvoLor
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private partial class GolfRankingProcessor : ResultProcessorBaseNew
            {
                private partial class TeamResult : IResult<TeamResultsOptions>
                {
                    /// <summary>
                    /// Teams are never treated as non-competitive, whatever the round in the
                    /// options.
                    /// </summary>
                    public bool AreNonCompetitive(TeamResultsOptions resultsOptions)
                    {
                        return false;
                    }

                    /// <summary>
                    /// The ContainsKey test runs first, so the indexer is never reached for a round
                    /// the team has no entry for.
                    /// </summary>
                    public bool NoResult(TeamResultsOptions resultsOptions)
                    {
                        // With no round given, this means the overall ranking, and a team always
                        // has a result there. For a round, only teams with a recorded time for it,
                        // other than the incomplete placeholder, have a result.
                        return resultsOptions.Round != null && (!this.roundTimeTakens.ContainsKey(resultsOptions.Round.RoundNumber) || this.roundTimeTakens[resultsOptions.Round.RoundNumber] >= IncompleteTime);
                    }

                    /// <summary>
                    /// Gives two columns for one round, its elapsed time and its bonus detail,
                    /// titled by appending the number directly, so round 2 gives "Round Time2" and
                    /// "Round Bonus2". The round must have an entry in roundTimeTakens, because the
                    /// time lookup uses the indexer without a ContainsKey test.
                    /// </summary>
                    public ExportColumn[] ExportColumns(int roundNumber)
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>();
                        // A time at or above IncompleteTime is the incomplete placeholder and is
                        // passed as null rather than as a duration, so a placeholder in round 3
                        // gives a null value for Round Time3.
                        exportColumns.Add(new ExportColumnElapsedTime(
                            this.result.course,
                            this.result.entryConcrete,
                            this.roundTimeTakens[roundNumber] < IncompleteTime ? this.roundTimeTakens[roundNumber] : (TimeSpan?)null,
                            "Round Time" + roundNumber.ToString(),
                            null));
                        // A round with no bonus entry passes null, so the bonus column is still
                        // produced for that round.
                        exportColumns.Add(new ExportColumnResultDetail(
                            this.result.course,
                            this.result.entryConcrete,
                            this.roundBonuses.ContainsKey(roundNumber) ? this.roundBonuses[roundNumber] : null,
                            "Round Bonus" + roundNumber.ToString(),
                            false));
                        return exportColumns.ToArray();
                    }

                    /// <summary>
                    /// Gathers the team results of one ranking and, when coordinated, assigns
                    /// positions for each configured round and then for the overall ranking.
                    /// </summary>
                    private class GolfRankingCoordinatorItem : ResultCoordinator.ResultCoordinatorItemBase
                    {
                        /// <summary>
                        /// Round settings in the order they are ranked; each one becomes the Round
                        /// of a TeamResultsOptions.
                        /// </summary>
                        private NorvoLor.ComplexScoringConfig.GolfRankingSettingsRound[] rounds;

                        /// <summary>
                        /// Filled by AddTeam, so Coordinate ranks only the teams added before it
                        /// runs.
                        /// </summary>
                        private List<TeamResult> results = new List<TeamResult>();

                        public GolfRankingCoordinatorItem(NorvoLor.ComplexScoringConfig.GolfRankingSettingsRound[] rounds)
                            : base(0)
                        {
                            this.rounds = rounds;
                        }

                        public void AddTeam(TeamResult result)
                        {
                            this.results.Add(result);
                        }

                        public override void Coordinate()
                        {
                            // One array is shared by every pass, so all the rankings cover the
                            // same set of teams.
                            TeamResult[] teams = this.results.ToArray();
                            // Per-round options make CompareTeams and NoResult judge each team on
                            // that round alone.
                            foreach (NorvoLor.ComplexScoringConfig.GolfRankingSettingsRound round in this.rounds)
                            {
                                new GaldaVio.Base.ResultHelper<TeamResult, TeamResultsOptions>(TeamResult.CompareTeams, new TeamResultsOptions(round)).SortAndSetPositions(teams);
                            }
                            // A null round means the overall ranking, where NoResult is false for
                            // every team; it runs after all the round passes.
                            new GaldaVio.Base.ResultHelper<TeamResult, TeamResultsOptions>(TeamResult.CompareTeams, new TeamResultsOptions(null)).SortAndSetPositions(teams);
                        }
                    }
                }
            }

            /// <summary>
            /// Handles the construction format: a project control starts or restarts a project in
            /// its economic area, construction controls of that area gather the required types to
            /// complete it, and an award control gives a one-off bonus once any project is
            /// complete.
            /// </summary>
            private class ConstructionResultProcessor : ResultProcessorBaseOld
            {
                private PointsBandControlResultComponent pointsBandComponent = 
                    new PointsBandControlResultComponent();
                
                /// <summary>
                /// Economic factors keyed by area; a completed project's points are read from its
                /// own area's factor.
                /// </summary>
                private Dictionary<string, NorvoLor.ComplexScoringConfig.ConstructionEconomicFactor> economicFactors = 
                    new Dictionary<string, NorvoLor.ComplexScoringConfig.ConstructionEconomicFactor>();

                /// <summary>
                /// The project in progress for each area, or null when there is none. A new start
                /// replaces the tracker and drops any construction controls it had gathered.
                /// </summary>
                private Dictionary<string, ConstructionProjectTracker> currentProjects = 
                    new Dictionary<string, ConstructionProjectTracker>();

                /// <summary>
                /// Keyed by project name and null until that project completes, then its tracker,
                /// whose bonusAwarded feeds the export. Export columns follow this key set, so each
                /// project on the course gets a column.
                /// </summary>
                private Dictionary<string, ConstructionProjectTracker> completedProjects = 
                    new Dictionary<string, ConstructionProjectTracker>();

                /// <summary>
                /// Set by the first successful award punch; later award punches only get a note.
                /// </summary>
                private bool awardAwarded;
                private TimeSpan awardBonus = TimeSpan.Zero;

                public ConstructionResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    // Keys are added up front so the indexers in ProcessPunch find each configured
                    // area and project. Dictionary.Add throws if two factors share an area or two
                    // controls carry the same project name.
                    if (this.ProcessorApplies)
                    {
                        foreach (NorvoLor.ComplexScoringConfig.ConstructionEconomicFactor economicFactor in base.Result.course.ComplexScoringConfig.ConstructionSettings.ConstructionEconomicFactor)
                        {
                            this.economicFactors.Add(economicFactor.Area, economicFactor);
                            this.currentProjects.Add(economicFactor.Area, null);
                        }

                        foreach (CourseControl control in base.Result.course.OnlyVariant.Controls)
                        {
                            if (control.ComplexScoringConfig.ConstructionProject != null)
                            {
                                this.completedProjects.Add(control.ComplexScoringConfig.ConstructionProject.Name, null);
                            }
                        }
                    }
                }

                /// <summary>
                /// Construction applies only when the course has construction settings; otherwise
                /// the constructor registers nothing.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return base.Result.course.ComplexScoringConfig.ConstructionSettings != null;
                    }
                }

                /// <summary>
                /// Works through the three construction roles a control may carry, in a fixed
                /// order, and always returns false. A punch that is already invalid changes
                /// nothing.
                /// </summary>
                public override bool ProcessPunch(ComplexScoringResult.ResultLine line, ComplexScoringResult.TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        // The project step comes before the construction-control step, so a
                        // control configured as both starts the project and then counts toward it
                        // in the same punch.
                        if (punch.Control.ComplexScoringConfig.ConstructionProject != null)
                        {
                            // A completed project cannot be started again.
                            if (this.completedProjects[punch.Control.ComplexScoringConfig.ConstructionProject.Name] != null)
                            {
                                line.AddNote("Already complete");
                            }
                            else
                            {
                                // The project's area must be one of the economic factor areas, or
                                // the indexer below throws.
                                string area = punch.Control.ComplexScoringConfig.ConstructionProject.Area;
                                if (this.currentProjects[area] != null)
                                {
                                    line.AddNote("Restart: " + area);
                                }
                                else
                                {
                                    line.AddNote("Start: " + area);
                                }
                                // A second project start in an area that already has one notes
                                // Restart and replaces the tracker, so the controls gathered
                                // toward the earlier project are lost.
                                this.currentProjects[area] = new ConstructionProjectTracker(this, punch.Control.ComplexScoringConfig.ConstructionProject);
                            }
                        }

                        // A construction control counts only toward the project currently open in
                        // its own area.
                        if (punch.Control.ComplexScoringConfig.ConstructionControl != null)
                        {
                            string area = punch.Control.ComplexScoringConfig.ConstructionControl.Area;
                            if (this.currentProjects[area] != null)
                            {
                                this.currentProjects[area].CheckAndAddControl(line, punch, punch.Control.ComplexScoringConfig.ConstructionControl.ConstructionControlType);
                            }
                            else
                            {
                                line.AddNote("No project in " + punch.Control.ComplexScoringConfig.ConstructionControl.Area);
                            }
                        }

                        // Only one award is given per team, and only after at least one project
                        // has completed.
                        if (punch.Control.ComplexScoringConfig.ConstructionAward != null)
                        {
                            if (!this.awardAwarded)
                            {
                                bool anyFilledIn = false;
                                // A non-null value means some tracker reached completion.
                                foreach (ConstructionProjectTracker tracker in this.completedProjects.Values)
                                {
                                    if (tracker != null)
                                    {
                                        anyFilledIn = true;
                                        break;
                                    }
                                }
                                if (anyFilledIn)
                                {
                                    this.awardAwarded = true;
                                    // The bonus is the award's configured time, and it is kept for
                                    // the Award export column.
                                    this.awardBonus = punch.Control.ComplexScoringConfig.ConstructionAward.TimeControl.Time;
                                    new ResultDetail(Result, line).AddBonusTime(this.awardBonus);
                                }
                                else
                                {
                                    line.AddNote("No complete project");
                                }
                            }
                            else
                            {
                                line.AddNote("Already awarded");
                            }
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Adds one column per project and one Award column after the base columns; a
                /// project that was not completed, or an award that was not claimed, exports "0".
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns);
                        foreach (string projectName in this.completedProjects.Keys)
                        {
                            exportColumns.Add(new ExportColumnString(
                                Result.entryConcrete,
                                this.completedProjects[projectName] != null ? this.completedProjects[projectName].bonusAwarded.Minutes.ToString() : "0",
                                projectName));
                        }
                        exportColumns.Add(new ExportColumnString(
                            Result.entryConcrete,
                            this.awardAwarded ? this.awardBonus.Minutes.ToString() : "0", 
                            "Award"));
                        return exportColumns.ToArray();
                    }
                }

                /// <summary>
                /// Tracks the construction control types gathered toward one started project and,
                /// once every required group is satisfied, works out and books the project's bonus.
                /// </summary>
                private class ConstructionProjectTracker
                {
                    private ConstructionResultProcessor processor;
                    private NorvoLor.ComplexScoringConfig.ConstructionProject project;
                    /// <summary>
                    /// Types gathered so far; a type is added only while its group is no later than
                    /// the earliest incomplete group.
                    /// </summary>
                    private List<string> constructionControlTypes = new List<string>();
                    /// <summary>
                    /// Stays zero until completion; the processor's export reads it.
                    /// </summary>
                    public TimeSpan bonusAwarded = TimeSpan.FromMinutes(0);

                    public ConstructionProjectTracker(ConstructionResultProcessor processor, NorvoLor.ComplexScoringConfig.ConstructionProject project)
                    {
                        this.processor = processor;
                        this.project = project;
                    }

                    public NorvoLor.ComplexScoringConfig.ConstructionProject Project
                    {
                        get
                        {
                            return this.project;
                        }
                    }

                    /// <summary>
                    /// Walks the required groups in order as stages: a punched type counts only if
                    /// it belongs to a group no later than the first group still incomplete. With
                    /// groups [A] then [B, C], punching B first leaves group one missing A, so it
                    /// notes "No A" and B is not recorded. After A, then C, then B, every group is
                    /// satisfied and the project completes.
                    /// </summary>
                    public void CheckAndAddControl(ResultLine line, TeamPunch punch, string constructionControlTypePunched)
                    {
                        // A repeat of a type already gathered earns nothing.
                        if (this.constructionControlTypes.Contains(constructionControlTypePunched))
                        {
                            line.AddNote("Already visited");
                            return;
                        }
                        // returned stays true while every group checked so far is complete; found
                        // records whether the punched type was accepted.
                        bool returned = true;
                        bool found = false;
                        foreach (NorvoLor.ComplexScoringConfig.ConstructionControlsRequired reqs in this.processor.Result.course.ComplexScoringConfig.ConstructionSettings.ConstructionControlsRequired)
                        {
                            // Once one group is incomplete, later groups are not examined.
                            if (returned)
                            {
                                List<string> current = new List<string>(reqs.ConstructionControlType);
                                if (current.Contains(constructionControlTypePunched))
                                {
                                    found = true;
                                    this.constructionControlTypes.Add(constructionControlTypePunched);
                                }
                                // Removing each gathered type leaves only what this group still
                                // needs.
                                foreach (string control in this.constructionControlTypes)
                                {
                                    if (current.Contains(control))
                                    {
                                        current.Remove(control);
                                    }
                                }
                                if (current.Count > 0)
                                {
                                    returned = false;
                                    // The note is given only when the punch was not accepted; an
                                    // accepted punch that leaves a group incomplete adds no note.
                                    if (!found)
                                    {
                                        line.AddNote("No " + String.Join(", ", current.ToArray()));
                                    }
                                }
                            }
                        }
                        // All groups are complete. This includes the case of no required groups,
                        // where the first construction control punched completes the project.
                        if (returned)
                        {
                            // Points come from the punch's earliest time, checked against the
                            // points bands of the economic factor for the project's area.
                            decimal pointsValue = this.processor.pointsBandComponent.PointsValue(
                                this.processor.Result,
                                this.processor.MinPunchTime(punch, false),
                                this.processor.economicFactors[this.project.Area].PointsBandControls,
                                this.processor.Result.course.ComplexScoringConfig.ConstructionSettings.PointsSetNumberForEconomicFactors);
                            // Bonus minutes are the points value times the project's time-control
                            // minutes, rounded down, so 0.75 points on a 10 minute project gives 7
                            // minutes. The whole time counts, so a time of 1 hour 5 minutes counts
                            // as 65.
                            int minutes = (int)Math.Floor(pointsValue * (decimal)this.project.TimeControl.Time.TotalMinutes);
                            this.bonusAwarded = TimeSpan.FromMinutes(minutes);
                            // Marking the project complete blocks any restart of it and lets the
                            // award control pay out.
                            this.processor.completedProjects[this.project.Name] = this;
                            new ResultDetail(this.processor.Result, line).AddBonusTime(this.bonusAwarded);
                            line.AddNote("Complete: (" + pointsValue.ToString() + ") " + this.project.Name);
                            // Clearing the area lets a new project start there without a Restart
                            // note, and further construction controls in that area get "No project
                            // in".
                            this.processor.currentProjects[this.project.Area] = null;
                        }
                    }
                }
            }

            /// <summary>
            /// Handles the project-development format. Compulsory controls fix and fill the current
            /// project, and value controls add value unless the visit is consecutive. A completion
            /// control checks both and books the project's bonus, after which progress starts over.
            /// </summary>
            private class ProjectDevelopmentResultProcessor : ResultProcessorBaseOld
            {
                private PointsBandControlResultComponent pointsBandComponent = 
                    new PointsBandControlResultComponent();

                private TimeControlResultComponent timeControlResultComponent = 
                    new TimeControlResultComponent();

                /// <summary>
                /// Projects keyed by name, so a control's project name finds its configuration.
                /// </summary>
                private Dictionary<string, NorvoLor.ComplexScoringConfig.ProjectDevelopmentProject> projectsByName = 
                    new Dictionary<string, NorvoLor.ComplexScoringConfig.ProjectDevelopmentProject>();

                /// <summary>
                /// Null until a project is completed; each key gets one export column.
                /// </summary>
                private Dictionary<string, ComplexScoringResult.ResultDetailTotal> projectBonuses = 
                    new Dictionary<string, ComplexScoringResult.ResultDetailTotal>();

                /// <summary>
                /// The last control punched by each card, used together with controlLastVisitedTeam
                /// to spot consecutive visits.
                /// </summary>
                private Dictionary<CardNumber, CourseControl> controlLastVisitedCard = 
                    new Dictionary<CardNumber, CourseControl>();

                /// <summary>
                /// Distinct compulsory controls of the current project; their count is compared
                /// with CompulsoryControlsNumber.
                /// </summary>
                private List<CourseControl> compulsoryControlsVisitedThisProject =
                    new List<CourseControl>();

                private NorvoLor.ComplexScoringConfig.ProjectDevelopmentProject currentProject;
                /// <summary>
                /// Value gathered since the last completion control, whether or not a project was
                /// open.
                /// </summary>
                private int valueObtainedThisProject;

                private CourseControl controlLastVisitedTeam;
        
                public ProjectDevelopmentResultProcessor(ComplexScoringResult result)
                    : base(result)
                {
                    if (this.ProcessorApplies)
                    {
                        // Each card of the team gets a key so the reads in ProcessPunch find it; a
                        // punch by any other card would throw there.
                        foreach (CardNumber cardNumber in result.cardNumbers)
                        {
                            this.controlLastVisitedCard.Add(cardNumber, null);
                        }
                        foreach(NorvoLor.ComplexScoringConfig.ProjectDevelopmentProject project in base.Result.course.ComplexScoringConfig.ProjectDevelopmentSettings.ProjectDevelopmentProject)
                        {
                            this.projectsByName.Add(project.ProjectName, project);
                            this.projectBonuses.Add(project.ProjectName, null);
                        }
                    }
                }


                /// <summary>
                /// Project development applies only when the course has its settings; otherwise the
                /// constructor registers nothing.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return base.Result.course.ComplexScoringConfig.ProjectDevelopmentSettings != null;
                    }
                }

                /// <summary>
                /// Applies the compulsory, value and completion roles in that order. It then
                /// records the punched control as the last one visited by the team and by each
                /// punching card, even when the punch was already invalid. Always returns false.
                /// </summary>
                public override bool ProcessPunch(ComplexScoringResult.ResultLine line, ComplexScoringResult.TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        if (punch.Control.ComplexScoringConfig.ProjectDevelopmentCompulsoryControl != null)
                        {
                            // The first compulsory control after a reset chooses the project;
                            // later compulsory controls must belong to that same project.
                            if (this.currentProject == null)
                            {
                                this.currentProject = this.projectsByName[punch.Control.ComplexScoringConfig.ProjectDevelopmentCompulsoryControl.ProjectName];
                            }
                            // Compares the configured project objects by reference.
                            if (this.currentProject != this.projectsByName[punch.Control.ComplexScoringConfig.ProjectDevelopmentCompulsoryControl.ProjectName])
                            {
                                line.AddNote("Incorrect " + Result.course.ComplexScoringConfig.ProjectDevelopmentSettings.ProjectName);
                            }
                            else if (this.compulsoryControlsVisitedThisProject.Contains(punch.Control))
                            {
                                line.AddNote("Already visited");
                            }
                            else
                            {
                                this.compulsoryControlsVisitedThisProject.Add(punch.Control);
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.ProjectDevelopmentValueControl != null)
                        {
                            bool valueAlreadyObtained = false;
                            // A value control counts only if it is not the last control visited by
                            // the team or by any card punching now. For example, card 1 punches V,
                            // card 2 punches W, then card 1 punches V again: the team's last
                            // control is W, but card 1's is V, so the second V earns nothing.
                            if (this.controlLastVisitedTeam != null && this.controlLastVisitedTeam == punch.Control)
                            {
                                valueAlreadyObtained = true;
                            }
                            else
                            {
                                foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                                {
                                    if (this.controlLastVisitedCard[cardNumber] != null && this.controlLastVisitedCard[cardNumber] == punch.Control)
                                    {
                                        valueAlreadyObtained = true;
                                        break;
                                    }
                                }
                            }
                            if (valueAlreadyObtained)
                            {
                                line.AddNote("Consecutive visit");
                            }
                            else
                            {
                                // Value adds up even when no project is open, and it is kept until
                                // the next completion control.
                                this.valueObtainedThisProject += punch.Control.ComplexScoringConfig.ProjectDevelopmentValueControl.Value;
                                line.AddNote("Cumulative " +Result.course.ComplexScoringConfig.ProjectDevelopmentSettings.ValueName +": " + this.valueObtainedThisProject.ToString());
                            }
                        }

                        // Checks run in a fixed order (no project, already complete, compulsory
                        // count, value), and only the first failure is noted.
                        if (punch.Control.ComplexScoringConfig.ProjectDevelopmentCompleteControl != null)
                        {
                            if (this.currentProject == null)
                            {
                                line.AddNote("No " + Result.course.ComplexScoringConfig.ProjectDevelopmentSettings.ProjectName);
                            }
                            else if (this.projectBonuses[this.currentProject.ProjectName] != null)
                            {
                                line.AddNote("Already complete");
                            }
                            else if (this.compulsoryControlsVisitedThisProject.Count < this.currentProject.CompulsoryControlsNumber)
                            {
                                line.AddNote("Not visited all");
                            }
                            else if (this.valueObtainedThisProject < this.currentProject.ValueRequired)
                            {
                                line.AddNote("Not enough " + Result.course.ComplexScoringConfig.ProjectDevelopmentSettings.ValueName);
                            }
                            else
                            {
                                // Points come from the punch's earliest time, checked against the
                                // project-development points bands and points set.
                                decimal points = this.pointsBandComponent.PointsValue(
                                    this.Result, 
                                    this.MinPunchTime(punch, false), 
                                    Result.course.ComplexScoringConfig.ProjectDevelopmentSettings.PointsBandControls, 
                                    Result.course.ComplexScoringConfig.ProjectDevelopmentSettings.PointsSetNumberForProjectValues);
                                line.AddNote(this.currentProject.ProjectName + " - " + points.ToString() + " " + Result.course.ComplexScoringConfig.ProjectDevelopmentSettings.ScoreName);
                                List<ComplexScoringResult.ResultDetailBase> details = new List<ComplexScoringResult.ResultDetailBase>();
                                // A bonus applies only when its Points equals the computed points
                                // exactly. Several matching bonuses each add a detail, and a total
                                // with no matches is empty.
                                foreach (NorvoLor.ComplexScoringConfig.ProjectDevelopmentProjectBonus bonus in this.currentProject.ProjectDevelopmentProjectBonus)
                                {
                                    if (bonus.Points == points)
                                    {
                                        details.Add(this.timeControlResultComponent.ProcessPunch(this.Result, line, null, bonus.TimeControl));
                                    }
                                }
                                // Storing even an empty total marks the project complete, so a
                                // later completion control for it notes Already complete.
                                this.projectBonuses[this.currentProject.ProjectName] = new ComplexScoringResult.ResultDetailTotal(this.Result, details.ToArray());
                            }

                            // The reset follows every completion attempt, failed ones included, so
                            // a failed attempt throws away the visits and value gathered. For
                            // example, with 2 of 3 compulsory controls visited the completion
                            // control notes Not visited all, and the team starts again from zero.
                            this.currentProject = null;
                            this.compulsoryControlsVisitedThisProject.Clear();
                            this.valueObtainedThisProject = 0;
                        }
                    }

                    // Runs for invalid punches too, so an invalid punch still breaks or sets up a
                    // consecutive visit.
                    this.controlLastVisitedTeam = punch.Control;
                    foreach (CardNumber cardNumber in punch.CardNumbersPunched)
                    {
                        this.controlLastVisitedCard[cardNumber] = punch.Control;
                    }
                    return false;
                }

                /// <summary>
                /// Adds one ResultDetailTotal column per project after the base columns; the value
                /// is null for projects that were not completed.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> exportColumns = new List<ExportColumn>(base.ExportColumns);
                        foreach (string projectName in this.projectBonuses.Keys)
                        {
                            exportColumns.Add(new ExportColumnResultDetail(
                                Result.course,
                                Result.entryConcrete,
                                this.projectBonuses[projectName],
                                projectName,
                                false));
                        }
                        return exportColumns.ToArray();
                    }
                }
            }

            private partial class CommodityCollectionResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Both components are created by InitaliseStorage, not by the constructor.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent;
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;

                /// <summary>
                /// Distinct commodity names and distinct open-band start times across all
                /// collection controls, filled by InitaliseStorage; the band starts are sorted
                /// ascending.
                /// </summary>
                private string[] allCommodities;
                private TimeSpan[] allBandStarts;

                /// <summary>
                /// Controls visited since the last delivery; the rule against revisiting a
                /// checkpoint is checked against this list.
                /// </summary>
                private List<CourseControl> controlsVisitedSinceLastDelivery;
                /// <summary>
                /// Commodities held by each card of the team; the per-card rules and per-card
                /// holding read these lists.
                /// </summary>
                private Dictionary<CardNumber, List<NorvoLor.ComplexScoringConfig.CommodityCollectionControl>> commoditiesHeldPerCard;
                private List<NorvoLor.ComplexScoringConfig.CommodityCollectionControl> commoditiesHeldPerTeam;
                private List<NorvoLor.ComplexScoringConfig.CommodityCollectionControl> commoditiesDelivered;
                /// <summary>
                /// Delivery counts for each delivery control and band, with a null band standing
                /// for a control that has no bands; every entry starts at zero.
                /// </summary>
                private Dictionary<CommodityDeliveryControlRepresentation, int> countCommoditiesDeliveredPerCDCBand;

                /// <summary>
                /// A missing band or a band without From counts as starting at zero, the same
                /// default InitaliseStorage uses for band starts.
                /// </summary>
                private static TimeSpan OpenBandTimeFrom(NorvoLor.ComplexScoringConfig.OpenBand band)
                {
                    if (band == null || !band.From.HasValue)
                    {
                        return TimeSpan.Zero;
                    }
                    return band.From.Value;
                }

                /// <summary>
                /// The state is left for InitaliseStorage to create, so the storage fields stay
                /// null until it runs.
                /// </summary>
                public CommodityCollectionResultProcessor(ComplexScoringResult result)
                    : base(result)
                {

                }

                /// <summary>
                /// Commodity collection applies only when the course has commodity collection
                /// settings.
                /// </summary>
                public override bool ProcessorApplies
                {
                    get
                    {
                        return base.Result.course.ComplexScoringConfig.CommodityCollectionSettings != null;
                    }
                }

                /// <summary>
                /// Builds all per-team state from the course; it must run before punches are
                /// checked.
                /// </summary>
                public override void InitaliseStorage()
                {
                    this.openBandResultComponent = new OpenBandResultComponent();
                    this.bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    
                    this.controlsVisitedSinceLastDelivery = new List<CourseControl>();
                    this.commoditiesHeldPerCard = new Dictionary<CardNumber, List<NorvoLor.ComplexScoringConfig.CommodityCollectionControl>>();
                    // Each team card gets an empty list, so per-card lookups find a key.
                    foreach (CardNumber cardNumber in base.Result.cardNumbers)
                    {
                        this.commoditiesHeldPerCard.Add(cardNumber, new List<NorvoLor.ComplexScoringConfig.CommodityCollectionControl>());
                    }
                    this.commoditiesHeldPerTeam = new List<NorvoLor.ComplexScoringConfig.CommodityCollectionControl>();
                    this.commoditiesDelivered = new List<NorvoLor.ComplexScoringConfig.CommodityCollectionControl>();
                    this.countCommoditiesDeliveredPerCDCBand = new Dictionary<CommodityDeliveryControlRepresentation, int>();

                    List<string> allCommodities = new List<string>();
                    List<TimeSpan> allBandStarts = new List<TimeSpan>();
                    foreach (CourseControl control in base.Result.course.OnlyVariant.Controls)
                    {
                        if (control.ComplexScoringConfig.CommodityCollectionControl != null)
                        {
                            foreach (NorvoLor.ComplexScoringConfig.CommodityCollectionControl ccc in control.ComplexScoringConfig.CommodityCollectionControl)
                            {
                                if (!allCommodities.Contains(ccc.CommodityName))
                                {
                                    allCommodities.Add(ccc.CommodityName);
                                }
                                // Collection controls with a band from 0:30 and with no band give
                                // starts 0:30 and 0:00, each stored once and then sorted to 0:00,
                                // 0:30.
                                TimeSpan bandFrom = TimeSpan.Zero;
                                if (ccc.OpenBand != null)
                                {
                                    if (ccc.OpenBand.From != null)
                                    {
                                        bandFrom = ccc.OpenBand.From.Value;
                                    }
                                }
                                if (!allBandStarts.Contains(bandFrom))
                                {
                                    allBandStarts.Add(bandFrom);
                                }
                            }
                        }
                        if (control.ComplexScoringConfig.CommodityDeliveryControl != null)
                        {
                            // A delivery control without bands gets a single entry with a null
                            // band; otherwise it gets one entry per band.
                            if (control.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand == null)
                            {
                                this.countCommoditiesDeliveredPerCDCBand.Add(new CommodityDeliveryControlRepresentation(control, null), 0);
                            }
                            else
                            {
                                foreach (NorvoLor.ComplexScoringConfig.CommodityDeliveryControlBand band in control.ComplexScoringConfig.CommodityDeliveryControl.CommodityDeliveryControlBand)
                                {
                                    this.countCommoditiesDeliveredPerCDCBand.Add(new CommodityDeliveryControlRepresentation(control, band), 0);
                                }
                            }
                        }
                    }
                    this.allCommodities = allCommodities.ToArray();
                    this.allBandStarts = allBandStarts.ToArray();
                    Array.Sort<TimeSpan>(this.allBandStarts);
                }

                /// <summary>
                /// Uses the earliest and latest times of the team punch, so a team punch with no
                /// times cannot open a control that has a band.
                /// </summary>
                private bool CommodityCollectionControlOpen(NorvoLor.ComplexScoringConfig.CommodityCollectionControl ccc, TeamPunch punch)
                {
                    if (ccc.OpenBand == null)
                    {
                        return true;
                    }
                    else if (!punch.AnyNonNullPunchTimes)
                    {
                        return false;
                    }
                    else
                    {
                        return openBandResultComponent.IsOpen(ccc.OpenBand, this.MinPunchTime(punch, false).Value, this.MaxPunchTime(punch, false).Value);
                    }
                }

                /// <summary>
                /// Returns the team-held commodities, or the joined lists of the cards that
                /// punched; a commodity held by two of those cards appears twice.
                /// </summary>
                private NorvoLor.ComplexScoringConfig.CommodityCollectionControl[] CommodityCollectionControlsHeld(bool perCard, CardNumber[] cardNumbersPunched)
                {
                    if (!perCard)
                    {
                        return this.commoditiesHeldPerTeam.ToArray();
                    }
                    List<NorvoLor.ComplexScoringConfig.CommodityCollectionControl> controlsHeld = new List<NorvoLor.ComplexScoringConfig.CommodityCollectionControl>();
                    foreach (CardNumber cardNumber in cardNumbersPunched)
                    {
                        controlsHeld.AddRange(this.commoditiesHeldPerCard[cardNumber]);
                    }
                    return controlsHeld.ToArray();
                }

                /// <summary>
                /// Always empties the visited-since-delivery list. With per-card holding only the
                /// punching cards' lists are cleared, and other cards keep theirs.
                /// </summary>
                private void ClearDownCommoditiesHeld(bool perCard, CardNumber[] cardNumbersPunched)
                {
                    this.controlsVisitedSinceLastDelivery.Clear();
                    if (!perCard)
                    {
                        this.commoditiesHeldPerTeam.Clear();
                        return;
                    }
                    foreach (CardNumber cardNumber in cardNumbersPunched)
                    {
                        this.commoditiesHeldPerCard[cardNumber].Clear();
                    }
                }

                /// <summary>
                /// Reports the punch invalid when a commodity open at that time breaks a collection
                /// rule, and adds a note for each breach; it changes no state. Commodities that are
                /// closed at the punch are not checked.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    bool returned = false;
                    if (punch.Control.ComplexScoringConfig.CommodityCollectionControl != null)
                    {
                        foreach (NorvoLor.ComplexScoringConfig.CommodityCollectionControl control in punch.Control.ComplexScoringConfig.CommodityCollectionControl)
                        {
                            if (this.CommodityCollectionControlOpen(control, punch))
                            {
                                // This runs for each open commodity on the control, so a control
                                // with two open commodities gets the note twice.
                                if (base.Result.course.ComplexScoringConfig.CommodityCollectionSettings.TeamCannotVisitSameCheckpointTwiceBetweenDeliveres &&
                                    this.controlsVisitedSinceLastDelivery.Contains(punch.Control))
                                {
                                    line.AddNote("Already visited " + base.Result.course.Event.ControlNamingModel.CourseControlNameLong(punch.Control));
                                    returned = true;
                                }
                                if (base.Result.course.ComplexScoringConfig.CommodityCollectionSettings.OnlyOneOfEachCommodityPerCard)
                                {
                                    // If card 1 already holds commodity C and punches another
                                    // control offering C, the names match, so the punch is invalid
                                    // with the note "Already got C".
                                    foreach (CardNumber punchedCard in punch.CardNumbersPunched)
                                    {
                                        foreach (NorvoLor.ComplexScoringConfig.CommodityCollectionControl commodityCard in this.commoditiesHeldPerCard[punchedCard])
                                        {
                                            if (commodityCard.CommodityName == control.CommodityName)
                                            {
                                                line.AddNote("Already got " + control.CommodityName);
                                                returned = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return returned;
                }
            }
        }
    }
}
