/*
 * Builds inter-club trophy standings for one event from the results of its courses and classes.
 * The constructor runs a validation-only pass and keeps its errors, and RefreshResults runs the
 * same pipeline again with results loaded. Each pass clears and rebuilds three calculator lookups
 * (course/class by name, cached results by name, and stage keys for staged courses); every trophy
 * in that pass shares them. Each trophy then checks its config, loads each course/class's results
 * at most once, scores individual competitors per inter-club class into a per-club map, forms one
 * or more teams per club from scorers, and ranks the teams with a comparer that applies the
 * configured draw rules in order.
 */
using static GaldaVio.SiTimingBase.CommentaryData;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.CustomFieldsConfig;
using GaldaVio.SiTimingBase.EligibilityConfig;
using GaldaVio.SiTimingBase.InterClubConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Holds the event and the outcome of the latest pass. The nested InterClubTrophyResult does
    /// the work through static methods that read and write the private fields here directly.
    /// </summary>
    public class InterClubCalculator
    {
        private Event eventObj;
        /// <summary>
        /// Set only from the constructor's validation pass. RefreshResults drops the errors its
        /// full pass returns, so this array never changes after construction.
        /// </summary>
        private string[] configErrors;
        /// <summary>
        /// Replaced on every pass, including the validation pass, whose trophies hold empty team
        /// lists because no competitors were scored.
        /// </summary>
        private InterClubTrophyResult[] results;
        /// <summary>
        /// Becomes true after the first full pass and is never set back to false.
        /// </summary>
        private bool resultsCalculated;

        /// <summary>
        /// Maps a name to a class or a course. Classes are registered first, so a course whose name
        /// matches a class is hidden behind that class.
        /// </summary>
        private Dictionary<string, ICourseClass> courseClassNameToCourseClass = new Dictionary<string, ICourseClass>();
        /// <summary>
        /// Null for a name means its results are not loaded yet in this pass. They are filled on
        /// first use, so trophies sharing a course/class reuse one load.
        /// </summary>
        private Dictionary<string, EntryEventResults> courseClassNameToResults = new Dictionary<string, EntryEventResults>();
        /// <summary>
        /// Built only for staged courses that are registered under their own name. Maps each stage
        /// name to the key used to read stage times.
        /// </summary>
        private Dictionary<Course, Dictionary<string, StageTimeKey>> courseToStageAndKey = new Dictionary<Course, Dictionary<string, StageTimeKey>>();

        /// <summary>
        /// Runs the validation-only pass straight away. eventObj must not be null, since its config
        /// is read at once. With no config, only one error is recorded, no trophy is built, and
        /// Results stays null.
        /// </summary>
        public InterClubCalculator(Event eventObj)
        {
            this.eventObj = eventObj;

            List<string> configErrors = new List<string>();

            if (eventObj.InterClubConfig == null)
            {
                configErrors.Add("Cannot deserialise config.");
            }
            else
            {
                // The validation pass loads no results and scores nobody. It still builds trophy
                // objects, so Results is filled but ResultsCalculated stays false.
                configErrors.AddRange(InterClubTrophyResult.ValidateTrophyResults(this));
            }

            this.configErrors = configErrors.ToArray();
        }

        public Event Event { get { return eventObj; } }

        /// <summary>
        /// Because of short-circuit evaluation, the inter-club config is read only when the event
        /// has a category type.
        /// </summary>
        public bool ShowCategory { get { return eventObj.CombinedEvent.CategoryType != null && eventObj.InterClubConfig.ShowCategory; } }

        /// <summary>
        /// Iterates the config's trophies, so InterClubConfig must be set. Errors found in this
        /// pass are not stored anywhere; ConfigErrors still shows the constructor's errors.
        /// </summary>
        public void RefreshResults(TickingTime? commentaryTickingTime = null)
        {
            InterClubTrophyResult.CalculateTrophyResults(this, commentaryTickingTime);
        }

        public bool ResultsCalculated { get { return resultsCalculated; } }
        public InterClubTrophyResult[] Results { get { return results; } }

        public string[] ConfigErrors { get { return configErrors; } }

        /// <summary>
        /// Puts each error on its own line under a fixed heading, with a blank line between the
        /// heading and the list.
        /// </summary>
        public string ConfigErrorsMessage { get { return "The following errors prevented inter-club result calculation:\r\n\r\n" + string.Join("\r\n", ConfigErrors); } }

        /// <summary>
        /// Returns true for an empty array, since no item fails the check.
        /// </summary>
        public static bool ClassesAreAllStages(InterClubClass[] classes)
        {
            foreach (InterClubClass classObj in classes)
            {
                if (!(classObj.Item is InterClubStageTime))
                {
                    return false;
                }
            }

            return true;
        }







        /// <summary>
        /// One trophy's standings. It is passed to the result helper as the options for ranking
        /// teams, and equality and hashing go by trophy Name only.
        /// </summary>
        public class InterClubTrophyResult : IResultsOptions, INamedItem
        {
            /// <summary>
            /// When config.Scorers is above this value, NumberScorersLabel reads "Members" instead
            /// of "Scorers".
            /// </summary>
            private const int NumScorersConsideredAll = 99;
            private InterClubCalculator calculator;
            private InterClubTrophy config;
            /// <summary>
            /// A club's team is listed only when it has at least this many scorers. Calculate sets
            /// it before any team is formed.
            /// </summary>
            private int minScorersToUse;
            /// <summary>
            /// Set only when the classes use a result or stage-time item and every class resolves
            /// to exactly one course. It picks the comparison mode and the display flags.
            /// </summary>
            private Course singleCourse;
            /// <summary>
            /// Number of scorer slots defined in the classes beyond config.Scorers. It bounds how
            /// many extra competitors the NextScorer draw rule may add.
            /// </summary>
            private int drawResolvingScorers;
            private InterClubTeam[] results;

            /// <summary>
            /// Filled by ScoreInterClubClass across all classes of this trophy. Club names that
            /// differ only in letter case share one list.
            /// </summary>
            private Dictionary<CaseInsensitiveString, List<InterClubCompetitor>> clubs = new Dictionary<CaseInsensitiveString, List<InterClubCompetitor>>();
            /// <summary>
            /// Holds one entry per scored inter-club class, with its competitors in scoring order.
            /// Classes that were skipped or not scored have no entry.
            /// </summary>
            private Dictionary<InterClubClass, InterClubCompetitor[]> classes = new Dictionary<InterClubClass, InterClubCompetitor[]>();
            /// <summary>
            /// Records the first container class that lists each inter-club class. A second
            /// container listing the same class is reported as an error and not recorded.
            /// </summary>
            private Dictionary<InterClubClass, InterClubContainerClass> classesWithContainerClasses = new Dictionary<InterClubClass, InterClubContainerClass>();
            private ResultHelperWithTimeBehind<InterClubTeam, InterClubTrophyResult> resultHelper;

            private InterClubTrophyResult(InterClubCalculator calculator, InterClubTrophy config)
            {
                this.calculator = calculator;
                this.config = config;
            }

            internal static string[] ValidateTrophyResults(InterClubCalculator calculator)
            {
                // Runs the shared pipeline without loading results, so only config errors are
                // produced and every trophy ends up with no teams.
                return CalculateTrophyResultsInternal(calculator, true, null);
            }

            internal static void CalculateTrophyResults(InterClubCalculator calculator, TickingTime? commentaryTickingTime)
            {
                CalculateTrophyResultsInternal(calculator, false, commentaryTickingTime);
            }

            /// <summary>
            /// Clears and rebuilds the shared lookups first, because each trophy's Calculate reads
            /// them and fills the results cache. Errors from all trophies are concatenated in
            /// config order.
            /// </summary>
            private static string[] CalculateTrophyResultsInternal(InterClubCalculator calculator, bool validateOnly, TickingTime? commentaryTickingTime)
            {
                calculator.courseClassNameToCourseClass.Clear();
                calculator.courseClassNameToResults.Clear();
                calculator.courseToStageAndKey.Clear();

                Course[] allCourses = Course.GetCoursesForEvent(calculator.eventObj);
                // Classes are loaded with the course array already fetched, so both views come
                // from the same set of courses.
                Class[] allClasses = Class.GetClassesForEventFast(calculator.eventObj, allCourses);

                foreach (Class classObj in allClasses)
                {
                    // Class names must be distinct, because Dictionary.Add throws on a repeated
                    // key. A null entry marks the results as not loaded.
                    calculator.courseClassNameToCourseClass.Add(classObj.Name, classObj);
                    calculator.courseClassNameToResults.Add(classObj.Name, null);
                }

                foreach (Course course in allCourses)
                {
                    // A course named like an existing class is skipped entirely, including its
                    // stage keys. A stage-time class on such a course then reports "Cannot find
                    // stage".
                    if (!calculator.courseClassNameToCourseClass.ContainsKey(course.Name))
                    {
                        calculator.courseClassNameToCourseClass.Add(course.Name, course);
                        calculator.courseClassNameToResults.Add(course.Name, null);

                        if (course.UseStages)
                        {
                            calculator.courseToStageAndKey.Add(course, new Dictionary<string, StageTimeKey>());

                            foreach (StageTimeKey stageAndKey in StageTimeKey.GetKeysSpecialResultsFormats(course, null, false, false))
                            {
                                // Stage names must be unique per course, since Add throws on a
                                // repeated key.
                                calculator.courseToStageAndKey[course].Add(stageAndKey.StageName, stageAndKey);
                            }
                        }
                    }
                }

                List<InterClubTrophyResult> trophyResults = new List<InterClubTrophyResult>();
                List<string> configErrors = new List<string>();

                // A new trophy object is built for each config entry on every pass, so no scoring
                // state carries over between passes.
                foreach (InterClubTrophy trophyConfig in calculator.eventObj.InterClubConfig.InterClubTrophy)
                {
                    InterClubTrophyResult trophyResult = new InterClubTrophyResult(calculator, trophyConfig);
                    trophyResults.Add(trophyResult);
                    configErrors.AddRange(trophyResult.Calculate(validateOnly, commentaryTickingTime));
                }

                calculator.results = trophyResults.ToArray();

                // Only a full pass marks results as calculated. The validation pass still replaces
                // the results array with its unscored trophies.
                if (!validateOnly)
                {
                    calculator.resultsCalculated = true;
                }

                return configErrors.ToArray();
            }

            /// <summary>
            /// Works in three phases: config checks that need no results, per-class lookups with
            /// results loading and scoring, then team building and ranking. The last phase runs
            /// even when validateOnly is true; there the club map is empty, so results becomes an
            /// empty array and the result helper is still created.
            /// </summary>
            private string[] Calculate(bool validateOnly, TickingTime? commentaryTickingTime)
            {
                List<string> configErrors = new List<string>();

                // First do the things which require no results obtaining

                if (config.MinScorers != null)
                {
                    // Precedence: an explicit MinScorers, then 1 when HighestWins, else the full
                    // Scorers count. For example, with Scorers 4 and no MinScorers or HighestWins,
                    // a team needs all 4 scorers to appear.
                    minScorersToUse = config.MinScorers.Value;
                }
                else if (config.HighestWins)
                {
                    minScorersToUse = 1;
                }
                else
                {
                    minScorersToUse = config.Scorers;
                }

                // Collects the distinct courses behind the classes. Names that do not resolve are
                // skipped here and reported later when each class is processed.
                List<Course> allCoursesUsed = new List<Course>();
                bool usesInterClubUseResult = false;

                foreach (InterClubClass interClubClass in config.InterClubClass)
                {
                    if (calculator.courseClassNameToCourseClass.ContainsKey(interClubClass.CourseClassName))
                    {
                        ICourseClass courseClass = calculator.courseClassNameToCourseClass[interClubClass.CourseClassName];

                        if (!allCoursesUsed.Contains(courseClass.CourseDetails))
                        {
                            allCoursesUsed.Add(courseClass.CourseDetails);
                        }
                    }

                    // Stage-time items count as result items too, so they also need a single
                    // course.
                    if (interClubClass.Item is InterClubUseResult || interClubClass.Item is InterClubStageTime)
                    {
                        usesInterClubUseResult = true;
                    }
                }

                if (usesInterClubUseResult)
                {
                    // With two or more courses an error is raised and singleCourse stays null.
                    // With no resolvable course it also stays null, and comparisons fall back to
                    // ranking scores.
                    if (allCoursesUsed.Count > 1)
                    {
                        configErrors.Add("Bad config, you should not use " + typeof(InterClubUseResult).Name + " when there is more than one course involved.");
                    }
                    else if (allCoursesUsed.Count == 1)
                    {
                        singleCourse = allCoursesUsed[0];
                    }
                }

                if (config.InterClubLiveEventMonitorOptions != null)
                {
                    if (!usesInterClubUseResult)
                    {
                        configErrors.Add("Bad config, you MUST use " + typeof(InterClubUseResult).Name + " when using " + typeof(InterClubLiveEventMonitorOptions).Name + ".");
                    }
                    else if (singleCourse != null && singleCourse.ResultMethod != ResultMethod.LiveEventMonitor)
                    {
                        configErrors.Add("When using " + typeof(InterClubLiveEventMonitorOptions).Name + " the course involved must be a " + CommonFunctions.FormatEnumName(ResultMethod.LiveEventMonitor.ToString()) + " course.");
                    }

                    // The trophy-level team-size sort already runs before any score comparison, so
                    // the monitor-level one has nothing left to decide.
                    if (config.InterClubLiveEventMonitorOptions.SortByTeamSizeBeforeTime && config.SortByTeamSizeBeforeScore)
                    {
                        configErrors.Add("Bad config, " + typeof(InterClubLiveEventMonitorOptions).Name + " SortByTeamSize does not do anything if SortByTeamSize set at Trophy level.");
                    }
                }

                // HighestWins would reverse the order only for ranking-score comparisons. With a
                // single time course, comparisons go through the course's standard result.
                if (singleCourse != null && singleCourse.ResultMethod == ResultMethod.Time && config.HighestWins)
                {
                    configErrors.Add("Bad config, you should not use HighestWins when using a time result.");
                }

                if (config.InterClubResolveDraw != null)
                {
                    foreach (InterClubResolveDraw thisResolveDraw in config.InterClubResolveDraw)
                    {
                        switch (thisResolveDraw.Type)
                        {
                            case InterClubResolveDrawType.NextScorer:
                                // In multiple-team mode, surplus competitors stay available for
                                // further teams and are never marked as draw resolvers.
                                if (config.MultipleTeamsPerClub)
                                {
                                    configErrors.Add("Bad config, you cannot resolve draws with the next scorer while using multiple teams per club.");
                                }
                                break;
                            case InterClubResolveDrawType.NextNonScorerPosition:
                                // In multiple-team mode each team gets an empty non-scorer list,
                                // so this rule could never separate two teams.
                                if (config.MultipleTeamsPerClub)
                                {
                                    configErrors.Add("Bad config, you cannot resolve draws with the next non-scorer's position while using multiple teams per club.");
                                }

                                // Non-scorer positions are compared as course/class positions,
                                // which only line up when every competitor comes from one class.
                                if (config.InterClubClass.Length != 1)
                                {
                                    configErrors.Add("Bad config, you cannot resolve draws with the next non-scorer's position if there is more than one Inter-Club Class within the Trophy.");
                                }
                                break;
                        }
                    }
                }

                if (config.MultipleTeamsPerClub)
                {
                    foreach (InterClubClass classObj in config.InterClubClass)
                    {
                        // In multiple-team mode, ScoreClub applies MinResults to the whole club
                        // before any team is split off, not to each team.
                        if (classObj.MinResults != null)
                        {
                            configErrors.Add("Bad config, you cannot specify a minimum number of results in each class while using multiple teams per club.");
                        }
                    }
                }

                if (config.MinInterClubClasses > 0 && config.MinInterClubContainerClasses > 0)
                {
                    configErrors.Add("Bad config, you cannot specify a minimum number of classes AND a minimum number of container classes.");
                }

                if (config.InterClubContainerClass != null)
                {
                    foreach (InterClubContainerClass containerClass in config.InterClubContainerClass)
                    {
                        foreach (string className in containerClass.InterClubClassName)
                        {
                            // Names are matched exactly, with letter case significant.
                            if (!Array.Exists<InterClubClass>(config.InterClubClass, findInterClubClass => findInterClubClass.Name == className))
                            {
                                configErrors.Add("Container class includes class " + className + " which does not exist.");
                            }
                        }
                    }
                }

                // Now obtain the results from each class

                foreach (InterClubClass interClubClass in config.InterClubClass)
                {
                    // A class that cannot be resolved skips every later check and is never scored,
                    // so it has no entry in the per-class results.
                    if (!calculator.courseClassNameToCourseClass.ContainsKey(interClubClass.CourseClassName))
                    {
                        configErrors.Add("Cannot find course/class " + interClubClass.CourseClassName + " for " + interClubClass.Name + ".");
                        continue;
                    }

                    if (config.InterClubContainerClass != null)
                    {
                        foreach (InterClubContainerClass containerClass in config.InterClubContainerClass)
                        {
                            foreach (string thisClassName in containerClass.InterClubClassName)
                            {
                                // The break leaves only the innermost loop, so the class is still
                                // checked against every other container. A match in a second
                                // container is then reported as an error.
                                if (thisClassName == interClubClass.Name)
                                {
                                    if (classesWithContainerClasses.ContainsKey(interClubClass))
                                    {
                                        configErrors.Add("Inter-Club Class " + interClubClass.Name + " is in two or more container classes.");
                                        break;
                                    }
                                    else
                                    {
                                        classesWithContainerClasses.Add(interClubClass, containerClass);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (interClubClass.InterClubCategory != null)
                    {
                        if (calculator.eventObj.CombinedEvent.CategoryType == null)
                        {
                            configErrors.Add("Cannot have category filters without categories on the event.");
                        }
                        else
                        {
                            foreach (string category in interClubClass.InterClubCategory)
                            {
                                // Each listed category is checked on its own, so every invalid one
                                // gets its own message.
                                if (!calculator.eventObj.CombinedEvent.CategoryType.ValidCategory(category))
                                {
                                    configErrors.Add("Invalid category: " + category);
                                }
                            }
                        }
                    }

                    EligibilityField eligibilityField = null;

                    if (interClubClass.InterClubEligibility != null)
                    {
                        if (calculator.eventObj.CombinedEvent.Eligibility.Length == 0)
                        {
                            configErrors.Add("Cannot have eligibility filter without eligibility on the event.");
                        }
                        else
                        {
                            foreach (EligibilityField fieldToCheck in calculator.eventObj.CombinedEvent.Eligibility)
                            {
                                // The first event eligibility field with the same letter is used.
                                if (fieldToCheck.Letter == interClubClass.InterClubEligibility.Letter)
                                {
                                    eligibilityField = fieldToCheck;
                                    break;
                                }
                            }

                            if (eligibilityField == null)
                            {
                                configErrors.Add("Invalid eligibility: " + interClubClass.InterClubEligibility.Letter);
                            }
                        }
                    }

                    InterimResultSettings commentaryIrSettings = null;

                    // In commentary mode, results are loaded against the course's finish interim
                    // control. The results cache keeps the settings from whichever class loaded
                    // the course/class first in this pass.
                    if (commentaryTickingTime != null)
                    {
                        ControlMasterInterimResultVisit finishVisit = null;

                        foreach (ControlMasterInterimResultVisit visit in calculator.courseClassNameToCourseClass[interClubClass.CourseClassName].CourseDetails.ControlMasterInterimResultVisits(false))
                        {
                            if (visit.IsFinish)
                            {
                                finishVisit = visit;
                                break;
                            }
                        }

                        if (finishVisit == null)
                        {
                            configErrors.Add("Cannot find a finish interim results control for " + interClubClass.CourseClassName + ".");
                        }
                        else
                        {
                            commentaryIrSettings = InterimResultSettings.CreateForCommentary(finishVisit);
                        }
                    }

                    StageTimeKey stageTimeKey = null;

                    if (interClubClass.Item is InterClubStageTime)
                    {
                        // Looked up through the course behind the course/class, so classes that
                        // share a course share its stage map.
                        if (calculator.courseToStageAndKey.ContainsKey(calculator.courseClassNameToCourseClass[interClubClass.CourseClassName].CourseDetails)
                                && calculator.courseToStageAndKey[calculator.courseClassNameToCourseClass[interClubClass.CourseClassName].CourseDetails].ContainsKey((interClubClass.Item as InterClubStageTime).StageName))
                        {
                            stageTimeKey = calculator.courseToStageAndKey[calculator.courseClassNameToCourseClass[interClubClass.CourseClassName].CourseDetails][(interClubClass.Item as InterClubStageTime).StageName];
                        }
                        else
                        {
                            configErrors.Add("Cannot find stage " + (interClubClass.Item as InterClubStageTime).StageName + " on course " + calculator.courseClassNameToCourseClass[interClubClass.CourseClassName].CourseDetails.Name + ".");
                        }
                    }

                    // Only a full pass loads results and scores competitors. Validation stops
                    // after the checks above.
                    if (!validateOnly)
                    {
                        // Loads each course/class at most once per pass, so trophies and classes
                        // that share a name reuse the same results.
                        if (calculator.courseClassNameToResults[interClubClass.CourseClassName] == null)
                        {
                            EntryEventResults entryEventResults = EntryEvent.GetResults(calculator.courseClassNameToCourseClass[interClubClass.CourseClassName]
                                /*classObj*/, null /*dateFrom*/, null /*dateTo*/, null /*resultRank*/, false /*onlyIfPlacesPaid*/, false /*joiningResults*/, false /*allocatePositions*/,
                                commentaryIrSettings /*resultsOptions*/, CalcLegPositions.No, false /*includeNonCompetitive*/, false /*includeInOptions*/, null /*orderByResult*/,
                                false /*resultOnly*/, false /*commentary*/, null /*adjustedResultOptions*/, false /*forOnCourse*/, null /*onCourseResultFormat*/, commentaryTickingTime, CompetitiveFlags.InterClub, null);

                            // Errors from loading results are reported alongside config errors.
                            configErrors.AddRange(entryEventResults.Errors);

                            calculator.courseClassNameToResults[interClubClass.CourseClassName] = entryEventResults;
                        }

                        // Adds the class's competitors to this trophy's club map and per-class
                        // table, which the team-building step below reads.
                        InterClubCompetitor.ScoreInterClubClass(this, config.InterClubClubs, interClubClass, calculator.courseClassNameToCourseClass[interClubClass.CourseClassName], commentaryTickingTime, eligibilityField, stageTimeKey, calculator.courseClassNameToResults[interClubClass.CourseClassName]);
                    }
                }

                // Classes inside a container contribute that container's cap instead of their own.
                // For example, class A (max 2) alone plus container C (max 2) holding B and D
                // gives 4; with Scorers 3, one draw-resolving slot remains.
                int maxPossibleScorers = 0;

                foreach (InterClubClass interClubClass in config.InterClubClass)
                {
                    if (!classesWithContainerClasses.ContainsKey(interClubClass))
                    {
                        maxPossibleScorers += interClubClass.MaxScorers;
                    }
                }

                if (config.InterClubContainerClass != null)
                {
                    foreach (InterClubContainerClass containerClass in config.InterClubContainerClass)
                    {
                        maxPossibleScorers += containerClass.MaxScorers;
                    }
                }

                // A negative value means Scorers asks for more than the classes allow. It is
                // reported, and the NextScorer loop then never runs.
                drawResolvingScorers = maxPossibleScorers - config.Scorers;

                if (drawResolvingScorers < 0)
                {
                    configErrors.Add("Bad config, the number of scorers specified (" + config.Scorers.ToString() + ") is higher than the number of possible scorers defined in the classes (" + maxPossibleScorers.ToString() + ").");
                }

                List<InterClubTeam> teams = new List<InterClubTeam>();

                foreach (CaseInsensitiveString club in clubs.Keys)
                {
                    // A club may yield no team (too few results or scorers), one team, or several
                    // teams in multiple-team mode.
                    teams.AddRange(ScoreClub(club.Value, clubs[club].ToArray()));
                }

                results = teams.ToArray();

                resultHelper = new ResultHelperWithTimeBehind<InterClubTeam, InterClubTrophyResult>(CompareTeams, this);

                // Time-based scores also get a time-behind value. Points and laps get positions
                // only.
                if (ScoreIsTime)
                {
                    resultHelper.SortAndSetPositionsAndTimeBehind(results);
                }
                else
                {
                    resultHelper.SortAndSetPositions(results);
                }

                return configErrors.ToArray();
            }

            /// <summary>
            /// Adapts the comparer to the result helper's signature and ignores the options and the
            /// equality flag. InterClubTeam does not override Equals, so only the same team object
            /// compares as 0 here.
            /// </summary>
            private int CompareTeams(InterClubTeam x, InterClubTeam y, InterClubTrophyResult options, bool compareForEquals)
            {
                if (x.Equals(y))
                {
                    return 0;
                }
                else
                {
                    return CompareTeams(x, y);
                }
            }

            /// <summary>
            /// Negative means xTeam ranks ahead. The order is team size (when configured), then the
            /// base scorers' combined score, then each draw rule in config order until one gives a
            /// non-zero result. For example, with team-size sorting on, 5 scorers against 4 gives
            /// -(5.CompareTo(4)) = -1, so the larger team leads.
            /// </summary>
            internal int CompareTeams(InterClubTeam xTeam, InterClubTeam yTeam)
            {
                int comparison = 0;

                if (config.SortByTeamSizeBeforeScore)
                {
                    int xScorers = xTeam.Scorers.Length;
                    comparison = -xScorers.CompareTo(yTeam.Scorers.Length);
                }

                if (comparison == 0)
                {
                    comparison = CompareTeams(xTeam, yTeam, 0);
                }



                if (comparison == 0 && config.InterClubResolveDraw != null)
                {
                    foreach (InterClubResolveDraw thisResolveDraw in config.InterClubResolveDraw)
                    {
                        switch (thisResolveDraw.Type)
                        {
                            case InterClubResolveDrawType.NextScorer:
                                // The iterator compares with the current count, then increments
                                // it. With drawResolvingScorers 2, it compares with 1 extra and
                                // then, if still level, with 2 extra, then stops at 3. The first
                                // non-zero result ends the loop.
                                for (int extraScorers = 1; comparison == 0 && extraScorers <= drawResolvingScorers; comparison = CompareTeams(xTeam, yTeam, extraScorers), extraScorers++) { }
                                break;
                            case InterClubResolveDrawType.NextNonScorerPosition:
                                // Compares non-scorers one at a time by course/class position,
                                // 1-based. A team that still has a non-scorer beats one that has
                                // run out, and when both run out the teams stay level.
                                int position = 1;
                                bool foundWinner = false;

                                while (comparison == 0 && !foundWinner)
                                {
                                    Position xNonScorerPosition = xTeam.PositionNonScorer(position);
                                    Position yNonScorerPosition = yTeam.PositionNonScorer(position);

                                    if (xNonScorerPosition == null && yNonScorerPosition == null)
                                    {
                                        foundWinner = true;
                                    }
                                    else if (xNonScorerPosition != null && yNonScorerPosition == null)
                                    {
                                        comparison = -1;
                                    }
                                    else if (xNonScorerPosition == null && yNonScorerPosition != null)
                                    {
                                        comparison = 1;
                                    }
                                    else
                                    {
                                        // Lower position ordinals rank ahead. On a tie, the next
                                        // non-scorer of each team is compared.
                                        comparison = xNonScorerPosition.PositionOrdinal.CompareTo(yNonScorerPosition.PositionOrdinal);

                                        if (comparison == 0)
                                        {
                                            position++;
                                        }
                                    }
                                }
                                break;
                            case InterClubResolveDrawType.LastScorer:
                                // Starts at the last counting slot and moves toward the best.
                                // Scorers are sorted best first when the team is built, so this
                                // compares the weakest counting scorers first. A team missing a
                                // scorer in that slot ranks behind.
                                for (int pos = config.Scorers - 1; comparison == 0 && pos >= 0; pos--)
                                {
                                    InterClubCompetitor x = null;

                                    if (xTeam.Scorers.Length > pos)
                                    {
                                        x = xTeam.Scorers[pos];
                                    }

                                    InterClubCompetitor y = null;

                                    if (yTeam.Scorers.Length > pos)
                                    {
                                        y = yTeam.Scorers[pos];
                                    }

                                    if (x == null && y == null)
                                    {
                                        // Neither team has a scorer in this slot, so the loop
                                        // moves on to a better slot.
                                        comparison = 0;
                                    }
                                    else if (x != null && y == null)
                                    {
                                        comparison = -1;
                                    }
                                    else if (x == null && y != null)
                                    {
                                        comparison = 1;
                                    }
                                    else
                                    {
                                        comparison = CompareCompetitorsScoreOnly(x, y);
                                    }
                                }
                                break;
                        }

                        // The first rule that separates the teams decides. Later rules are not
                        // tried.
                        if (comparison != 0)
                        {
                            break;
                        }
                    }
                }

                return comparison;
            }

            /// <summary>
            /// Compares the scores made from base scorers plus extraScorers draw resolvers. With
            /// the monitor's team-size-before-time option, a missing score ranks last. Then a
            /// higher last location control number ranks ahead, then more scorers, then the shorter
            /// total time. For example, last locations 7 and 5 give -(7.CompareTo(5)) = -1, so x
            /// leads.
            /// </summary>
            private int CompareTeams(InterClubTeam xTeam, InterClubTeam yTeam, int extraScorers)
            {
                int comparison = 0;

                ResultForCombination xResult = xTeam.ScoreForNumScorers(extraScorers);
                ResultForCombination yResult = yTeam.ScoreForNumScorers(extraScorers);

                if (config.InterClubLiveEventMonitorOptions == null || !config.InterClubLiveEventMonitorOptions.SortByTeamSizeBeforeTime)
                {
                    comparison = CompareResultForCombination(xResult, yResult);
                }
                else
                {
                    if (xResult == null && yResult == null)
                    {
                        comparison = 0;
                    }
                    else if (xResult == null && yResult != null)
                    {
                        comparison = 1;
                    }
                    else if (xResult != null && yResult == null)
                    {
                        comparison = -1;
                    }
                    else if (xResult.LastLocationControlNumber == null && yResult.LastLocationControlNumber == null)
                    {
                        comparison = 0;
                    }
                    else if (xResult.LastLocationControlNumber == null && yResult.LastLocationControlNumber != null)
                    {
                        comparison = 1;
                    }
                    else if (xResult.LastLocationControlNumber != null && yResult.LastLocationControlNumber == null)
                    {
                        comparison = -1;
                    }
                    else
                    {
                        comparison = -xResult.LastLocationControlNumber.Value.CompareTo(yResult.LastLocationControlNumber.Value);

                        if (comparison == 0)
                        {
                            comparison = -xTeam.Scorers.Length.CompareTo(yTeam.Scorers.Length);

                            if (comparison == 0)
                            {
                                comparison = CommonFunctions.CompareTimes(xResult.TotalTime, yResult.TotalTime, false);
                            }
                        }
                    }
                }

                return comparison;
            }

            private int CompareCompetitorsScoreOnly(InterClubCompetitor x, InterClubCompetitor y)
            {
                return CompareResultForCombination(x.Score, y.Score);
            }

            /// <summary>
            /// Ties in score fall back to the order of the classes in the config, so sorting within
            /// a club gives the same order each time.
            /// </summary>
            private int CompareCompetitorsWithinClub(InterClubCompetitor x, InterClubCompetitor y)
            {
                int comparison = CompareCompetitorsScoreOnly(x, y);

                if (comparison == 0)
                {
                    comparison = Array.IndexOf(config.InterClubClass, x.Class).CompareTo(Array.IndexOf(config.InterClubClass, y.Class));
                }

                return comparison;
            }

            /// <summary>
            /// With a single course, scores are compared as that course's standard results.
            /// Otherwise ranking scores are compared, with the negation of HighestWins passed to
            /// set the direction.
            /// </summary>
            private int CompareResultForCombination(ResultForCombination x, ResultForCombination y)
            {
                int comparison;

                if (singleCourse != null)
                {
                    comparison = ResultForCombination.CompareByStandardResult(x, y, singleCourse);
                }
                else
                {
                    comparison = ResultForCombination.CompareByRankingScore(x, y, !config.HighestWins);
                }

                return comparison;
            }

            /// <summary>
            /// Turns one club's competitors into teams. It checks each class's MinResults, sorts
            /// the competitors, then repeatedly picks scorers under the per-class, per-container
            /// and Scorers limits. A team is kept only when it reaches minScorersToUse.
            /// </summary>
            private InterClubTeam[] ScoreClub(string name, InterClubCompetitor[] competitors)
            {
                List<InterClubTeam> thisClubTrophyResults = new List<InterClubTeam>();

                bool meetsMinResults = true;
                // Counts every competitor in the class, even those with no score. For example,
                // with MinResults 2 and one club member in that class, the club gets no team at
                // all.
                foreach (InterClubClass classObj in config.InterClubClass)
                {
                    if (classObj.MinResults != null)
                    {
                        int countResults = 0;
                        foreach (InterClubCompetitor competitor in competitors)
                        {
                            if (competitor.Class == classObj)
                            {
                                countResults++;
                            }
                        }
                        if (countResults < classObj.MinResults.Value)
                        {
                            meetsMinResults = false;
                            break;
                        }
                    }
                }

                if (meetsMinResults)
                {
                    // Surplus competitors are tagged as draw resolvers only when a NextScorer rule
                    // appears anywhere in the list.
                    bool usesNextScorerResolveDraw = false;
                    if (config.InterClubResolveDraw != null)
                    {
                        foreach (InterClubResolveDraw resolveDrawThis in config.InterClubResolveDraw)
                        {
                            switch (resolveDrawThis.Type)
                            {
                                case InterClubResolveDrawType.NextScorer:
                                    usesNextScorerResolveDraw = true;
                                    break;
                            }
                        }
                    }

                    // Best first, so picking takes the best results. Without UseBestScores the
                    // order is reversed and the worst results are picked first.
                    Array.Sort<InterClubCompetitor>(competitors, CompareCompetitorsWithinClub);

                    if (!config.UseBestScores)
                    {
                        Array.Reverse(competitors);
                    }

                    // Picked competitors are removed from this list. In multiple-team mode the
                    // loop builds further teams from what is left.
                    List<InterClubCompetitor> competitorsLeft = new List<InterClubCompetitor>(competitors);

                    do
                    {
                        int scorersFound = 0;
                        int drawResolvingScorersFound = 0;
                        List<InterClubCompetitor> scorers = new List<InterClubCompetitor>();
                        List<InterClubCompetitor> classScorers = new List<InterClubCompetitor>();
                        // Caps are counted afresh for each team, so every team in multiple-team
                        // mode gets the full per-class and per-container allowance.
                        Dictionary<InterClubClass, int> scorersPerClass = new Dictionary<InterClubClass, int>();
                        foreach (InterClubClass interClubClass in config.InterClubClass)
                        {
                            scorersPerClass.Add(interClubClass, 0);
                        }
                        Dictionary<InterClubContainerClass, int> scorersPerContainerClass = new Dictionary<InterClubContainerClass, int>();
                        if (config.InterClubContainerClass != null)
                        {
                            foreach (InterClubContainerClass containerClass in config.InterClubContainerClass)
                            {
                                scorersPerContainerClass.Add(containerClass, 0);
                            }
                        }
                        // Pass 1 runs only when a minimum number of classes or container classes
                        // is set. It takes at most one competitor from each class (or container)
                        // until that minimum is reached. Pass 2 then fills the remaining slots up
                        // to Scorers. For example, with MinInterClubClasses 2, pass 1 picks the
                        // first available competitor from each of two different classes.
                        int totalForIterations = config.MinInterClubClasses + config.MinInterClubContainerClasses;
                        for (int iteration = totalForIterations > 0 ? 1 : 2; iteration <= 2; iteration++)
                        {
                            if (iteration == 2)
                            {
                                // Pass 2 starts its counter at the pass-1 quota, whatever pass 1
                                // actually picked. With no quota it starts at 0.
                                drawResolvingScorersFound = totalForIterations;
                            }

                            // Iterates a copy because picked competitors are removed from the list
                            // inside the loop.
                            foreach (InterClubCompetitor competitor in competitorsLeft.ToArray())
                            {
                                TypeOfScorer typeOfScorer = TypeOfScorer.NonScorer;
                                if (iteration == 1)
                                {
                                    // A class outside any container, or any class when no
                                    // container minimum is set, is limited to one pick in pass 1.
                                    // A contained class is limited by its container instead.
                                    if (!classesWithContainerClasses.ContainsKey(competitor.Class) || config.MinInterClubContainerClasses == 0)
                                    {
                                        if (scorersPerClass[competitor.Class] == 0)
                                        {
                                            typeOfScorer = TypeOfScorer.Scorer;
                                        }
                                    }
                                    else
                                    {
                                        if (scorersPerContainerClass[classesWithContainerClasses[competitor.Class]] == 0)
                                        {
                                            typeOfScorer = TypeOfScorer.Scorer;
                                        }
                                    }
                                }
                                else
                                {
                                    // A competitor must fit under the class cap and, if contained,
                                    // under the container cap. Within both caps, the first Scorers
                                    // picks count and later ones become draw resolvers only if
                                    // NextScorer is in use; otherwise they stay non-scorers.
                                    if (competitor.Class.MaxScorers > scorersPerClass[competitor.Class])
                                    {
                                        if (!classesWithContainerClasses.ContainsKey(competitor.Class) || classesWithContainerClasses[competitor.Class].MaxScorers > scorersPerContainerClass[classesWithContainerClasses[competitor.Class]])
                                        {
                                            if (drawResolvingScorersFound < config.Scorers)
                                            {
                                                typeOfScorer = TypeOfScorer.Scorer;
                                            }
                                            else if (usesNextScorerResolveDraw)
                                            {
                                                typeOfScorer = TypeOfScorer.ResolveDraw;
                                            }
                                        }
                                    }
                                }

                                if (typeOfScorer != TypeOfScorer.NonScorer)
                                {
                                    switch (typeOfScorer)
                                    {
                                        case TypeOfScorer.Scorer:
                                            scorersFound++;
                                            drawResolvingScorersFound++;
                                            scorers.Add(competitor);
                                            break;
                                        case TypeOfScorer.ResolveDraw:
                                            classScorers.Add(competitor);
                                            break;
                                    }

                                    // Draw resolvers also use up class and container caps and
                                    // leave the pool, so they never appear as non-scorers.
                                    competitorsLeft.Remove(competitor);
                                    scorersPerClass[competitor.Class]++;
                                    if (classesWithContainerClasses.ContainsKey(competitor.Class))
                                    {
                                        scorersPerContainerClass[classesWithContainerClasses[competitor.Class]]++;
                                    }
                                }

                                // Pass 1 stops as soon as its quota is reached, so later classes
                                // are left for pass 2.
                                if (iteration == 1 && drawResolvingScorersFound == totalForIterations)
                                {
                                    break;
                                }
                            }
                        }

                        // In multiple-team mode a team carries no non-scorers, because the
                        // leftover competitors form the next team.
                        if (scorersFound >= minScorersToUse)
                        {
                            InterClubCompetitor[] nonScorers;

                            if (config.MultipleTeamsPerClub)
                            {
                                nonScorers = new InterClubCompetitor[0];
                            }
                            else
                            {
                                nonScorers = competitorsLeft.ToArray();
                            }

                            InterClubCompetitor[] scorersArray = scorers.ToArray();
                            // Re-sorted best first even when picking used the reversed order, so
                            // the LastScorer rule and the display see scorers from best to worst.
                            Array.Sort<InterClubCompetitor>(scorersArray, CompareCompetitorsWithinClub);

                            // The whole-team list is the club's full sorted list, which in
                            // multiple-team mode includes members of the club's other teams.
                            thisClubTrophyResults.Add(new InterClubTeam(this, name, scorersArray, classScorers.ToArray(), nonScorers, competitors));
                        }
                    }
                    while (config.MultipleTeamsPerClub && competitorsLeft.Count > 0);
                }

                return thisClubTrophyResults.ToArray();
            }

            public InterClubCalculator Calculator { get { return calculator; } }

            public string Name { get { return config.Name; } }

            public bool MultipleTeamsPerClub { get { return config.MultipleTeamsPerClub; } }

            public bool HighestWins { get { return config.HighestWins; } }

            /// <summary>
            /// Null when a team always needs its full Scorers count. For example, Scorers 4 with
            /// MinScorers 2 gives "Scorers".
            /// </summary>
            public string NumberScorersLabel
            {
                get
                {
                    if (config.Scorers == minScorersToUse)
                    {
                        return null;
                    }
                    else
                    {
                        if (config.Scorers > NumScorersConsideredAll)
                        {
                            return "Members";
                        }
                        else
                        {
                            return "Scorers";
                        }
                    }
                }
            }

            /// <summary>
            /// Depends on singleCourse, so it gives a correct answer only after Calculate has run.
            /// </summary>
            public bool ShouldShowLastLocation
            {
                get
                {
                    return singleCourse != null && singleCourse.ResultMethod == ResultMethod.LiveEventMonitor;
                }
            }

            public bool ShouldShowTimeOfDay
            {
                get
                {
                    return singleCourse != null && singleCourse.ResultMethod == ResultMethod.LiveEventMonitor;
                }
            }

            public bool ShouldShowClasses
            {
                get
                {
                    return Classes.Length > 1;
                }
            }

            /// <summary>
            /// True when any class allows other than one scorer, or the class count differs from
            /// Scorers. For example, three classes with MaxScorers 1 and Scorers 3 give false.
            /// </summary>
            public bool ShouldShowScorersPerClass
            {
                get
                {
                    foreach (InterClubClass interClubClass in config.InterClubClass)
                    {
                        if (interClubClass.MaxScorers != 1)
                        {
                            return true;
                        }
                    }

                    return !(config.InterClubClass.Length == config.Scorers);
                }
            }

            /// <summary>
            /// Relies on the result helper created in Calculate, which every pass creates, so it is
            /// set once construction finishes.
            /// </summary>
            public InterClubTeam[] Results(int? topN = null)
            {
                return resultHelper.ReturnTopN(results, topN);
            }

            public InterClubClass[] Classes { get { return config.InterClubClass; } }

            /// <summary>
            /// The indexer throws for a class that was not scored, which includes every class after
            /// the validation pass.
            /// </summary>
            public InterClubCompetitor[] GetClassResults(InterClubClass classObj)
            {
                return classes[classObj];
            }

            public bool ScoreIsTime
            {
                get
                {
                    if (singleCourse == null)
                    {
                        return false;
                    }
                    else
                    {
                        switch (singleCourse.ResultMethod)
                        {
                            // The default label shares the Time branch, so any other result method
                            // is treated as a time score.
                            default:
                            case ResultMethod.Time:
                            case ResultMethod.LiveEventMonitor:
                                return true;
                            case ResultMethod.Points:
                            case ResultMethod.Laps:
                                return false;
                        }
                    }
                }
            }

            /// <summary>
            /// Points and laps courses also show each team's total time. Time courses show it as
            /// the result itself instead.
            /// </summary>
            public bool ShouldShowTime
            {
                get
                {
                    if (singleCourse == null)
                    {
                        return false;
                    }
                    else
                    {
                        switch (singleCourse.ResultMethod)
                        {
                            default:
                            case ResultMethod.Time:
                            case ResultMethod.LiveEventMonitor:
                                return false;
                            case ResultMethod.Points:
                            case ResultMethod.Laps:
                                return true;
                        }
                    }
                }
            }

            public override string ToString()
            {
                return Name;
            }

            public override bool Equals(object obj)
            {
                if (obj is InterClubTrophyResult)
                {
                    return Equals(obj as InterClubTrophyResult);
                }
                else
                {
                    return base.Equals(obj);
                }
            }

            public bool Equals(InterClubTrophyResult other)
            {
                // Trophies with the same Name are equal, in line with GetHashCode.
                return this.Name == other.Name;
            }

            public override int GetHashCode()
            {
                return Name.GetHashCode();
            }

            public static bool operator ==(InterClubTrophyResult x, InterClubTrophyResult y)
            {
                // If both are null, or both are same instance, return true.
                if (object.ReferenceEquals(x, y))
                {
                    return true;
                }

                // If one is null, but not both, return false.
                if (((object)x == null) || ((object)y == null))
                {
                    return false;
                }

                // Return true if the fields match:
                return x.Equals(y);
            }

            public static bool operator !=(InterClubTrophyResult x, InterClubTrophyResult y)
            {
                return !(x == y);
            }

            /// <summary>
            /// One team's members in their roles (scorers, draw resolvers, non-scorers, whole club
            /// list). Position and time behind are set by the trophy's result helper during
            /// ranking.
            /// </summary>
            public class InterClubTeam : IResultWithTimeBehind<InterClubTrophyResult>
            {
                private InterClubTrophyResult trophy;
                private string club;
                private InterClubCompetitor[] scorers;
                private InterClubCompetitor[] drawResolvingScorers;
                private InterClubCompetitor[] nonScorers;
                private InterClubCompetitor[] wholeTeam;
                private Position position;
                private TimeBehind timeBehind;

                internal InterClubTeam(InterClubTrophyResult trophy, string club, InterClubCompetitor[] scorers, InterClubCompetitor[] drawResolvingScorers, InterClubCompetitor[] nonScorers, InterClubCompetitor[] wholeTeam)
                {
                    this.trophy = trophy;
                    this.club = club;
                    this.scorers = scorers;
                    this.drawResolvingScorers = drawResolvingScorers;
                    this.nonScorers = nonScorers;
                    this.wholeTeam = wholeTeam;
                }

                public InterClubTrophyResult Trophy { get { return trophy; } }

                public string Name { get { return club; } }

                public Position Position { get { return position; } }

                public TimeBehind TimeBehind { get { return timeBehind; } }

                public void SetPosition(Position position, InterClubTrophyResult resultsOptions)
                {
                    this.position = position;
                }

                public Position GetPosition(InterClubTrophyResult resultsOptions)
                {
                    return position;
                }

                public bool AreNonCompetitive(InterClubTrophyResult resultsOptions)
                {
                    return false;
                }

                /// <summary>
                /// A team has no result if any scorer is flagged as having none, or if its combined
                /// score comes out null.
                /// </summary>
                public bool NoResult(InterClubTrophyResult resultsOptions)
                {
                    foreach (InterClubCompetitor competitor in scorers)
                    {
                        if (competitor.NoResult)
                        {
                            return true;
                        }
                    }

                    return CalcScore(scorers) == null;
                }

                public TimeSpan? GetResultTime(InterClubTrophyResult resultsOptions)
                {
                    return ScoreAsTime;
                }

                public void SetTimeBehind(TimeBehind timeBehind, InterClubTrophyResult resultsOptions)
                {
                    this.timeBehind = timeBehind;
                }

                public InterClubCompetitor[] Scorers { get { return scorers; } }

                /// <summary>
                /// The arrays are in display order: scorers, then draw resolvers, then non-scorers.
                /// </summary>
                public InterClubCompetitor[][] CompetitorsForDisplay { get { return new InterClubCompetitor[][] { scorers, drawResolvingScorers, nonScorers }; } }

                /// <summary>
                /// Only scorers are checked, so an active draw resolver or non-scorer does not make
                /// the team active.
                /// </summary>
                public bool AnyActive
                {
                    get
                    {
                        foreach (InterClubCompetitor competitor in scorers)
                        {
                            if (competitor.Active)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                public string[] NamesForDisplay
                {
                    get
                    {
                        // Scorers only when configured, or in multiple-team mode, where the
                        // whole-team list would also name the club's other teams. Otherwise the
                        // whole club is listed, sorted by name.
                        if (trophy.calculator.eventObj.InterClubConfig.ShowScorersNamesOnly || trophy.config.MultipleTeamsPerClub)
                        {
                            return InterClubCompetitor.GetNamesForDisplay(this.Trophy.calculator.eventObj, scorers, false);
                        }
                        else
                        {
                            return InterClubCompetitor.GetNamesForDisplay(this.Trophy.calculator.eventObj, wholeTeam, true);
                        }
                    }
                }

                /// <summary>
                /// When the trophy shows last locations and the score has one, the result is shown
                /// as elapsed total time. The time of day is the latest one any scorer recorded at
                /// that control. For example, scorers at the control at 10:05 and 10:12 show 10:12.
                /// </summary>
                public InterClubScore ScoreForDisplay(bool forCsv = false)
                {
                    ResultForCombination score = CalcScore(scorers);

                    InterClubScore interClubScoreStruct;

                    if (score == null)
                    {
                        interClubScoreStruct.LastLocationName = string.Empty;
                        interClubScoreStruct.Result = string.Empty;
                        interClubScoreStruct.Time = null;
                        interClubScoreStruct.LastLocationTimeOfDay = null;
                    }
                    else
                    {
                        if (trophy.ShouldShowLastLocation && !string.IsNullOrEmpty(score.LastLocationName))
                        {
                            interClubScoreStruct.LastLocationName = score.LastLocationName;
                            interClubScoreStruct.Result = trophy.calculator.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, score.TotalTime);
                        }
                        else
                        {
                            interClubScoreStruct.LastLocationName = string.Empty;
                            interClubScoreStruct.Result = score.Representation(forCsv);
                        }

                        if (!trophy.ShouldShowTime)
                        {
                            interClubScoreStruct.Time = null;
                        }
                        else
                        {
                            interClubScoreStruct.Time = score.TotalTime;
                        }

                        if (!trophy.ShouldShowTimeOfDay || score.LastLocationControlNumber == null)
                        {
                            interClubScoreStruct.LastLocationTimeOfDay = null;
                        }
                        else
                        {
                            TimeSpan? bestTime = null;

                            foreach (InterClubCompetitor competitor in scorers)
                            {
                                TimeSpan? timeOfDay = competitor.LastLocationTimeOfDay(score.LastLocationControlNumber.Value);

                                if (timeOfDay != null)
                                {

                                    // The later time is kept.
                                    if (bestTime == null || timeOfDay.Value > bestTime.Value)
                                    {
                                        bestTime = timeOfDay.Value;
                                    }
                                }
                            }

                            interClubScoreStruct.LastLocationTimeOfDay = bestTime;
                        }
                    }

                    return interClubScoreStruct;
                }

                internal TimeSpan? ScoreAsTime
                {
                    get
                    {
                        ResultForCombination score = CalcScore(scorers);

                        if (score == null)
                        {
                            return null;
                        }
                        else
                        {
                            return score.TotalTime;
                        }
                    }
                }

                /// <summary>
                /// Adds the first extraScorers draw resolvers, limited to the number available. For
                /// example, 3 scorers and 2 resolvers with extraScorers 5 give 5 competitors; with
                /// 0 the base scorers alone are scored.
                /// </summary>
                internal ResultForCombination ScoreForNumScorers(int extraScorers)
                {
                    List<InterClubCompetitor> scorersThis = new List<InterClubCompetitor>();
                    scorersThis.AddRange(scorers);

                    for (int i = 0; i < Math.Min(drawResolvingScorers.Length, extraScorers); i++)
                    {
                        scorersThis.Add(drawResolvingScorers[i]);
                    }

                    return CalcScore(scorersThis.ToArray());
                }

                /// <summary>
                /// Combines member scores according to the trophy's total type, using the single
                /// course when there is one. Max keeps the score that sorts last under the trophy
                /// comparer; of equal scores the first is kept, and an empty list gives null.
                /// </summary>
                private ResultForCombination CalcScore(InterClubCompetitor[] competitors)
                {
                    List<ResultForCombination> allResults = new List<ResultForCombination>();

                    foreach (InterClubCompetitor competitor in competitors)
                    {
                        allResults.Add(competitor.Score);
                    }

                    switch (trophy.config.TotalType)
                    {
                        case InterClubTeamTotalType.Total:
                            return ResultForCombination.Total(allResults.ToArray(), trophy.singleCourse);
                        case InterClubTeamTotalType.Max:
                            ResultForCombination max = null;

                            foreach (ResultForCombination score in allResults)
                            {
                                if (max == null)
                                {
                                    max = score;
                                }
                                else
                                {
                                    if (trophy.CompareResultForCombination(score, max) > 0)
                                    {
                                        max = score;
                                    }
                                }
                            }

                            return max;
                        case InterClubTeamTotalType.Average:
                            return ResultForCombination.Average(allResults.ToArray(), trophy.singleCourse);
                        default:
                            // Any total type not handled above throws rather than producing a
                            // score.
                            throw new NotSupportedException("Unknown total type: " + trophy.config.TotalType.ToString());
                    }
                }

                private InterClubCompetitor[] GetScorersPerClass(InterClubClass classObj)
                {
                    List<InterClubCompetitor> scorersPerClass = new List<InterClubCompetitor>();

                    foreach (InterClubCompetitor competitor in scorers)
                    {
                        if (competitor.Class == classObj)
                        {
                            scorersPerClass.Add(competitor);
                        }
                    }

                    return scorersPerClass.ToArray();
                }

                /// <summary>
                /// Returns the score text and the scorer count in parentheses. For example, two
                /// scorers give "(2)" as the second part, and the first part is empty when there is
                /// no score.
                /// </summary>
                public string[] GetScorePerClassForDisplayTwoPart(InterClubClass classObj, bool forCsv = false)
                {
                    string[] displayPerClass = new string[2];

                    InterClubCompetitor[] scorersThisClass = GetScorersPerClass(classObj);
                    displayPerClass[1] = "(" + scorersThisClass.Length.ToString() + ")";

                    ResultForCombination scorePerClass = CalcScore(scorersThisClass);

                    if (scorePerClass == null)
                    {
                        displayPerClass[0] = string.Empty;
                    }
                    else
                    {
                        displayPerClass[0] = scorePerClass.Representation(forCsv);
                    }

                    return displayPerClass;
                }

                internal TimeSpan? GetScorePerClassAsTime(InterClubClass classObj)
                {
                    ResultForCombination scorePerClass = CalcScore(GetScorersPerClass(classObj));

                    if (scorePerClass == null)
                    {
                        return null;
                    }
                    else
                    {
                        return scorePerClass.TotalTime;
                    }
                }

                public string Category
                {
                    get
                    {
                        return InterClubCompetitor.TeamCategory(trophy.calculator.eventObj, scorers);
                    }
                }

                /// <summary>
                /// Scorers without a result ID are skipped, so the array may be shorter than the
                /// scorer list.
                /// </summary>
                internal Guid[] ResultIdsForTeam
                {
                    get
                    {
                        List<Guid> resultIds = new List<Guid>();

                        foreach (InterClubCompetitor scorer in scorers)
                        {
                            if (scorer.ResultId != null)
                            {
                                resultIds.Add(scorer.ResultId.Value);
                            }
                        }

                        return resultIds.ToArray();
                    }
                }

                /// <summary>
                /// The index is 1-based. For example, with 2 non-scorers, index 3 returns null,
                /// which the draw rule treats as having run out.
                /// </summary>
                internal Position PositionNonScorer(int extraScorers)
                {
                    if (nonScorers.Length >= extraScorers)
                    {
                        return nonScorers[extraScorers - 1].CourseClassPosition;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Assigned to each competitor while picking. Scorer and ResolveDraw remove the
            /// competitor from the pool, and NonScorer leaves it there.
            /// </summary>
            private enum TypeOfScorer
            {
                Scorer,
                ResolveDraw,
                NonScorer
            }

            /// <summary>
            /// Display values. Empty strings and nulls mean there is nothing to show.
            /// </summary>
            public struct InterClubScore
            {
                public string LastLocationName;
                public string Result;
                public TimeSpan? Time;
                public TimeSpan? LastLocationTimeOfDay;
            }

            /// <summary>
            /// One entry's scored result in one inter-club class of one trophy. The same entry can
            /// have one of these in several classes.
            /// </summary>
            public class InterClubCompetitor
            {
                private InterClubTrophyResult trophy;
                private string club;
                private InterClubClass classObj;
                private EntryEvent result;
                private ResultForCombination interClubScore;
                private bool noResult;

                /// <summary>
                /// Wraps each loaded entry, removes non-competitive and not-yet-countable entries,
                /// applies the category and eligibility filters, the club filter, and the monitor's
                /// exclude-stopped rule, then scores what remains in result order. Every scored
                /// competitor is added to the trophy's club map and per-class table.
                /// </summary>
                public static void ScoreInterClubClass(InterClubTrophyResult trophyResult, InterClubClubs clubConfig, InterClubClass classConfig, ICourseClass courseClass, TickingTime? commentaryTickingTime, EligibilityField eligibilityFilter, StageTimeKey stageTimeKey, EntryEventResults resultsCourseClass)
                {
                    // Uses the inter-club competitive flag and the interim settings the results
                    // were loaded with, so the filters judge entries the same way the load did.
                    EntryEvent.EntryEventResultsOptions interClubResultOptions = new EntryEvent.EntryEventResultsOptions(CompetitiveFlags.InterClub, resultsCourseClass.InterimResultSettings, commentaryTickingTime);

                    List<InterClubCompetitorTemp> tempResults = new List<InterClubCompetitorTemp>();

                    foreach (EntryEvent entryEvent in resultsCourseClass.ReturnValue)
                    {
                        tempResults.Add(new InterClubCompetitorTemp(classConfig, entryEvent));
                    }

                    // First filter out non-competitive, inc. those generating a position on courses with the IC competitive settings and not 100% results obtained if commentary ticking, then filter by category and eligibility

                    {
                        InterClubCompetitorTemp[] tempResults2 = tempResults.ToArray();

                        // In commentary mode, temporary positions are set across all loaded
                        // entries before filtering, so PositionToUse follows the live order.
                        if (commentaryTickingTime != null)
                        {
                            InterClubCompetitorTemp.AssignTempPositions(tempResults2, interClubResultOptions);
                        }

                        tempResults.Clear();

                        foreach (InterClubCompetitorTemp tempResult in tempResults2)
                        {
                            if (!tempResult.AreNonCompetitive(interClubResultOptions) && tempResult.IncludeAllowingForTicking(interClubResultOptions))
                            {
                                bool includeThisResult = true;

                                // A null or empty filter array keeps everyone. With a filter,
                                // entries without a category are dropped, and matching ignores
                                // letter case.
                                if (classConfig.InterClubCategory != null && classConfig.InterClubCategory.Length > 0)
                                {
                                    if (string.IsNullOrEmpty(tempResult.EntryEvent.Entry.Category))
                                    {
                                        includeThisResult = false;
                                    }
                                    else
                                    {
                                        bool categoryFound = false;

                                        foreach (string category in classConfig.InterClubCategory)
                                        {
                                            if (tempResult.EntryEvent.Entry.Category.ToUpper() == category.ToUpper())
                                            {
                                                categoryFound = true;
                                                break;
                                            }
                                        }

                                        if (!categoryFound)
                                        {
                                            includeThisResult = false;
                                        }
                                    }
                                }

                                if (eligibilityFilter != null && !tempResult.EntryEvent.Entry.GetEligibility(eligibilityFilter))
                                {
                                    includeThisResult = false;
                                }

                                if (includeThisResult)
                                {
                                    tempResults.Add(tempResult);
                                }
                            }
                        }
                    }

                    // Now filter by club

                    {
                        InterClubCompetitorTemp[] tempResults2 = tempResults.ToArray();

                        // Positions are renumbered among the entries still left after the category
                        // and eligibility filters but before the club filter. This replaces any
                        // commentary positions set earlier.
                        if (classConfig.Item is InterClubUsePosition && (classConfig.Item as InterClubUsePosition).PositionType == PositionType.PositionWithinSelection)
                        {
                            InterClubCompetitorTemp.AssignTempPositions(tempResults2, interClubResultOptions);
                        }

                        tempResults.Clear();

                        foreach (InterClubCompetitorTemp tempResult in tempResults2)
                        {
                            // Entries without a club are always dropped, whatever the club
                            // settings.
                            if (!string.IsNullOrEmpty(tempResult.EntryEvent.Club))
                            {
                                bool includeThisResult = true;

                                if (clubConfig != null)
                                {
                                    // With Exclude true, everyone starts included and listed clubs
                                    // are dropped. With Exclude false, only listed clubs are kept.
                                    // Letter case is ignored, and with no club config every club
                                    // is kept.
                                    includeThisResult = clubConfig.Exclude;

                                    if (clubConfig.InterClubClub != null)
                                    {
                                        foreach (string thisClub in clubConfig.InterClubClub)
                                        {
                                            if (thisClub.ToUpper() == tempResult.EntryEvent.Club.ToUpper())
                                            {
                                                includeThisResult = !clubConfig.Exclude;
                                            }
                                        }
                                    }
                                }

                                if (includeThisResult)
                                {
                                    tempResults.Add(tempResult);
                                }
                            }
                        }
                    }

                    {
                        InterClubCompetitorTemp[] tempResults2 = tempResults.ToArray();

                        // Without ExcludeStopped the list from the club filter is used unchanged.
                        if (trophyResult.config.InterClubLiveEventMonitorOptions != null && trophyResult.config.InterClubLiveEventMonitorOptions.ExcludeStopped)
                        {
                            tempResults.Clear();

                            // Team members last value counts
                            Dictionary<string, int?> dictTeamWasIn = new Dictionary<string, int?>();
                            Dictionary<string, int?> dictTeamNowIn = new Dictionary<string, int?>();

                            foreach (InterClubCompetitorTemp tempResult in tempResults2)
                            {
                                if (!dictTeamWasIn.ContainsKey(tempResult.EntryEvent.Entry.Club))
                                {
                                    dictTeamWasIn.Add(tempResult.EntryEvent.Entry.Club, null);
                                    dictTeamNowIn.Add(tempResult.EntryEvent.Entry.Club, null);
                                }

                                // The number of the course control of the last interim split, or 0
                                // when there is none.
                                int lastLocation = tempResult.LastLocationInterimForExcludeStopped;

                                // For members who are finished or out, the highest location is
                                // kept. For members still out, the lowest is kept. The skip below
                                // only leaves the stored value as it is.
                                if (tempResult.EntryEvent.AllReturnedOrLostBroken)
                                {
                                    if (dictTeamWasIn[tempResult.EntryEvent.Entry.Club] != null && lastLocation <= dictTeamWasIn[tempResult.EntryEvent.Entry.Club] && dictTeamWasIn[tempResult.EntryEvent.Entry.Club] != null)
                                    {
                                        continue;
                                    }

                                    dictTeamWasIn[tempResult.EntryEvent.Entry.Club] = lastLocation;
                                }
                                else
                                {
                                    if (dictTeamNowIn[tempResult.EntryEvent.Entry.Club] != null && lastLocation >= dictTeamNowIn[tempResult.EntryEvent.Entry.Club] && dictTeamNowIn[tempResult.EntryEvent.Entry.Club] != null)
                                    {
                                        continue;
                                    }

                                    dictTeamNowIn[tempResult.EntryEvent.Entry.Club] = lastLocation;
                                }
                            }

                            Dictionary<string, int> dictTeamsUsed = new Dictionary<string, int>();

                            foreach (string club in dictTeamWasIn.Keys)  // Gets all same as keys in dictTeamNowIn because through looping all tempResults above
                            {
                                // The threshold is the lowest location of members still out; if
                                // none is out, it is the highest location reached by a stopped
                                // member. For example, active members at 5 and 8 and stopped
                                // members at 3 and 10 give 5, which keeps 5, 8 and 10 and drops 3.
                                if (dictTeamNowIn[club] != null)
                                {
                                    dictTeamsUsed.Add(club, dictTeamNowIn[club].Value);
                                }
                                else if (dictTeamWasIn[club] != null)
                                {
                                    dictTeamsUsed.Add(club, dictTeamWasIn[club].Value);
                                }
                            }

                            foreach (InterClubCompetitorTemp tempResult in tempResults2)
                            {
                                // Clubs are keyed here by the entry's club string with letter case
                                // significant, unlike the case-insensitive club keys used
                                // elsewhere.
                                if (dictTeamsUsed.ContainsKey(tempResult.EntryEvent.Entry.Club) && tempResult.LastLocationInterimForExcludeStopped >= dictTeamsUsed[tempResult.EntryEvent.Entry.Club])
                                {
                                    tempResults.Add(tempResult);
                                }
                            }
                        }
                    }

                    // Now do the scoring

                    InterClubCompetitorTemp[] tempResults3 = tempResults.ToArray();

                    // Score for the next new position in score-per-position mode. It starts at
                    // ScoreFirst and moves one step for each counted result.
                    decimal descendingScore = 0;
                    if (classConfig.Item is InterClubScorePerPosition)
                    {
                        descendingScore = (classConfig.Item as InterClubScorePerPosition).ScoreFirst;
                    }

                    {
                        // Ordinal of the current tie group, 0 before any group exists. From here
                        // on, tempResults holds the members of that tie group.
                        int correctPosition = 0;

                        tempResults.Clear();

                        // Counted only in score-per-position mode, where a member is counted once
                        // it gets a non-null score.
                        Dictionary<CaseInsensitiveString, int> clubScorers = new Dictionary<CaseInsensitiveString, int>();
                        Dictionary<InterClubCompetitorTemp, ResultForCombination> scoreForEachPerson = new Dictionary<InterClubCompetitorTemp, ResultForCombination>();

                        foreach (InterClubCompetitorTemp tempResult in tempResults3)
                        {
                            if (!clubScorers.ContainsKey(tempResult.ClubNameCaseInsensitive))
                            {
                                clubScorers.Add(tempResult.ClubNameCaseInsensitive, 0);
                            }

                            ResultForCombination score;

                            if (classConfig.Item is InterClubUseResult)
                            {
                                score = tempResult.EntryEvent.ResultForCombination(false, null);
                            }
                            else if (classConfig.Item is InterClubStageTime)
                            {
                                // A missing stage time gives no score, not an error.
                                TimeSpan? originalTime = tempResult.EntryEvent.StageTimes.TimeTaken(stageTimeKey);

                                if (originalTime == null)
                                {
                                    score = null;
                                }
                                else
                                {
                                    // The stage time is scored as a time result on the class's
                                    // course.
                                    score = new ResultForCombination(courseClass.CourseDetails, originalTime, null, null, null);
                                }
                            }
                            else if (classConfig.Item is InterClubUsePosition)
                            {
                                if (!tempResult.PositionToUse.GotResult)
                                {
                                    score = null;
                                }
                                else
                                {
                                    // The position ordinal itself is the score, so the direction
                                    // of the ranking comparison decides whether low ranks ahead.
                                    score = new ResultForCombination(tempResult.PositionToUse.PositionOrdinal);
                                }
                            }
                            else if (classConfig.Item is InterClubScoreForPosition)
                            {
                                if (!tempResult.PositionToUse.GotResult)
                                {
                                    score = null;
                                }
                                else
                                {
                                    InterClubScoreForPosition scoreForPosition = (classConfig.Item as InterClubScoreForPosition);

                                    decimal scoreForThisPosition = 0;

                                    foreach (InterClubScoreForPositionPosition position in scoreForPosition.Position)
                                    {
                                        // Uses PositionToUse here, as the result check above does.
                                        // A position missing from the table scores
                                        // 0.
                                        if (position.Position == tempResult.PositionToUse.PositionOrdinal)
                                        {
                                            scoreForThisPosition = position.Value;
                                            break;
                                        }
                                    }

                                    score = new ResultForCombination(scoreForThisPosition);
                                }
                            }
                            else if (classConfig.Item is InterClubScorePerPosition)
                            {
                                InterClubScorePerPosition scorePerPosition = (classConfig.Item as InterClubScorePerPosition);

                                // Once a club has MaxScorers scored members in this class, its
                                // later members get no score and use no position score unless
                                // ScoreNonCounters is set. For example, with MaxScorers 2,
                                // ScoreFirst 10 and step 1 descending, club A at 1st, 2nd and 3rd
                                // gets 10 and 9, A's third gets nothing, and club B at 4th gets 8.
                                if (!scorePerPosition.ScoreNonCounters && clubScorers[tempResult.ClubNameCaseInsensitive] >= classConfig.MaxScorers)
                                {
                                    score = null;
                                }
                                else if (!tempResult.PositionToUse.GotResult)
                                {
                                    // A missing result scores DNFScore when it is set. It uses no
                                    // step, so the next counted position still gets the current
                                    // score.
                                    if (scorePerPosition.DNFScore == null)
                                    {
                                        score = null;
                                    }
                                    else
                                    {
                                        score = new ResultForCombination(scorePerPosition.DNFScore.Value);
                                    }
                                }
                                else
                                {
                                    // A new ordinal starts a new tie group scored at the current
                                    // running score.
                                    if (tempResult.PositionToUse.PositionOrdinal != correctPosition)
                                    {
                                        score = new ResultForCombination(descendingScore);
                                        correctPosition = tempResult.PositionToUse.PositionOrdinal;
                                        tempResults.Clear();
                                    }
                                    else
                                    {
                                        // On a tie, Highest copies the group's first score.
                                        // Average averages the group's scores with the current
                                        // running score and rewrites every member. For example,
                                        // two tied at 1st with ScoreFirst 10 and step 1
                                        // descending: the first gets 10, then (9 + 10) / 2 = 9.5
                                        // for both. Lowest gives all members the current running
                                        // score, here 9.
                                        switch (scorePerPosition.EqualPlace)
                                        {
                                            case InterClubScorePerPositionEqualPlace.Highest:
                                                score = new ResultForCombination(scoreForEachPerson[tempResults[0]].RankingScore.Value);     // Already sorted so first is highest
                                                break;
                                            case InterClubScorePerPositionEqualPlace.Average:
                                                decimal total = descendingScore;

                                                foreach (InterClubCompetitorTemp temp in tempResults)
                                                {
                                                    total += scoreForEachPerson[temp].RankingScore.Value;
                                                }

                                                total = total / (tempResults.Count + 1);
                                                score = new ResultForCombination(total);

                                                foreach (InterClubCompetitorTemp temp in tempResults)
                                                {
                                                    scoreForEachPerson[temp] = new ResultForCombination(total);
                                                }

                                                break;
                                            case InterClubScorePerPositionEqualPlace.Lowest:
                                                score = new ResultForCombination(descendingScore);

                                                foreach (InterClubCompetitorTemp temp in tempResults)
                                                {
                                                    scoreForEachPerson[temp] = new ResultForCombination(descendingScore);
                                                }

                                                break;
                                            default:
                                                score = new ResultForCombination(scoreForEachPerson[tempResults[0]].RankingScore.Value);
                                                break;
                                        }
                                    }

                                    // The member joins the group after scoring, so a later tie
                                    // averages over it too.
                                    tempResults.Add(tempResult);

                                    // The running score moves one step for every counted result,
                                    // ties included, and is clamped at WorstScore. For example,
                                    // ascending from 1 by 1 with WorstScore 5 gives 1, 2, 3, 4, 5,
                                    // 5.
                                    if (scorePerPosition.Descending)
                                    {
                                        descendingScore -= scorePerPosition.ScorePerPosition;

                                        if (descendingScore < scorePerPosition.WorstScore)
                                        {
                                            descendingScore = scorePerPosition.WorstScore;
                                        }
                                    }
                                    else
                                    {
                                        descendingScore += scorePerPosition.ScorePerPosition;

                                        if (descendingScore > scorePerPosition.WorstScore)
                                        {
                                            descendingScore = scorePerPosition.WorstScore;
                                        }
                                    }
                                }

                                // A null score does not count toward the club's MaxScorers limit,
                                // so a later member of that club can still score.
                                if (score != null)
                                {
                                    clubScorers[tempResult.ClubNameCaseInsensitive]++;
                                }
                            }
                            else
                            {
                                throw new NotSupportedException("Unknown inter-club scoring: " + classConfig.Item.GetType().ToString());
                            }

                            // Add means each wrapped entry is scored once. Average ties may later
                            // replace earlier members' scores in this map.
                            scoreForEachPerson.Add(tempResult, score);
                        }

                        {
                            List<InterClubCompetitor> competitors = new List<InterClubCompetitor>();

                            foreach (InterClubCompetitorTemp thisCompetitor in scoreForEachPerson.Keys)
                            {
                                bool noResult = thisCompetitor.EntryEvent.NoResult(interClubResultOptions);

                                // When DNFScore is set, members are never flagged as having no
                                // result, so their DNF score counts in team totals and NoResult
                                // checks.
                                if (classConfig.Item is InterClubScorePerPosition && (classConfig.Item as InterClubScorePerPosition).DNFScore != null)
                                {
                                    noResult = false;
                                }

                                InterClubCompetitor competitor = new InterClubCompetitor(trophyResult, thisCompetitor.EntryEvent.Entry.Club, classConfig, thisCompetitor.EntryEvent, scoreForEachPerson[thisCompetitor], noResult);

                                if (!trophyResult.clubs.ContainsKey(thisCompetitor.ClubNameCaseInsensitive))
                                {
                                    trophyResult.clubs.Add(thisCompetitor.ClubNameCaseInsensitive, new List<InterClubCompetitor>());
                                }

                                trophyResult.clubs[thisCompetitor.ClubNameCaseInsensitive].Add(competitor);

                                competitors.Add(competitor);
                            }

                            // Records the class's competitors for per-class display. A class can
                            // be added only once per trophy, since Add throws on a repeated key.
                            trophyResult.classes.Add(classConfig, competitors.ToArray());
                        }
                    }
                }

                /// <summary>
                /// Takes the category from the gender and date of birth of all members combined. If
                /// that gives nothing, it uses the entries' own category when every member has
                /// exactly the same one, compared with letter case significant. Without a category
                /// type on the event, the result is empty.
                /// </summary>
                public static string TeamCategory(Event eventObj, InterClubCompetitor[] competitors)
                {
                    if (eventObj.CombinedEvent.CategoryType == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        List<string> providedCategories = new List<string>();
                        List<GenderDateOfBirth> allGenderDOBs = new List<GenderDateOfBirth>();

                        foreach (InterClubCompetitor competitor in competitors)
                        {
                            providedCategories.Add(competitor.result.Entry.Category);
                            allGenderDOBs.AddRange(competitor.result.Entry.CompetitorGenderDOBs);
                        }

                        string categoryFromGenderDOBs = eventObj.CombinedEvent.CategoryType.CategoryFromGenderDateOfBirths(eventObj.CombinedEvent.DateForAge, allGenderDOBs.ToArray());

                        if (string.IsNullOrEmpty(categoryFromGenderDOBs) && providedCategories.Count > 0)
                        {
                            // Check all the provided categories are the same

                            bool allEqual = true;

                            for (int i = 1; i < providedCategories.Count; i++)
                            {
                                if (providedCategories[i] != providedCategories[0])
                                {
                                    allEqual = false;
                                    break;
                                }
                            }

                            if (allEqual)
                            {
                                categoryFromGenderDOBs = providedCategories[0];
                            }
                        }

                        return categoryFromGenderDOBs;
                    }
                }

                /// <summary>
                /// Lists each entry once even if it has competitors in several classes. First-seen
                /// order is kept unless sortByName is set.
                /// </summary>
                public static string[] GetNamesForDisplay(Event eventObj, InterClubCompetitor[] competitors, bool sortByName)
                {
                    List<Entry> entriesList = new List<Entry>();

                    foreach (InterClubCompetitor competitor in competitors)
                    {
                        if (!entriesList.Contains(competitor.result.Entry))
                        {
                            entriesList.Add(competitor.result.Entry);
                        }
                    }

                    Entry[] entries = entriesList.ToArray();

                    if (sortByName)
                    {
                        Array.Sort<Entry>(entries, new Entry.EntrySorter(eventObj.CombinedEvent, new Entry.SortOrder[] { Entry.SortOrder.Name }));
                    }

                    string[] names = new string[entries.Length];

                    for (int i = 0; i < entries.Length; i++)
                    {
                        names[i] = entries[i].NameForDisplay;
                    }

                    return names;
                }

                private InterClubCompetitor(InterClubTrophyResult trophy, string club, InterClubClass classObj, EntryEvent result, ResultForCombination interClubScore, bool noResult)
                {
                    this.trophy = trophy;
                    this.club = club;
                    this.classObj = classObj;
                    this.result = result;
                    this.interClubScore = interClubScore;
                    this.noResult = noResult;
                }

                public string Club { get { return club; } }

                public InterClubClass Class { get { return classObj; } }

                public BibNumberAndColour BibNumberForDisplay(bool forPublic)
                {
                    return result.BibNumberForDisplay(forPublic);
                }

                public string NameForDisplay
                {
                    get
                    {
                        return result.Entry.NameForDisplay;
                    }
                }

                public string GetManualValueAsString(CustomFieldEvent customField)
                {
                    return result.Entry.GetManualValueAsString(customField);
                }

                /// <summary>
                /// Returns the time of day of the first split recorded at that course control
                /// number, or null if there is none.
                /// </summary>
                internal TimeSpan? LastLocationTimeOfDay(int lastLocationControlNumber)
                {
                    TimeSpan? timeOfDay;

                    foreach (StoredSplit split in result.Result.Splits)
                    {
                        int? courseControlNumber = split.CourseControlNumber;

                        if (courseControlNumber != null)
                        {
                            if (courseControlNumber.Value == lastLocationControlNumber)
                            {
                                timeOfDay = split.TimeOfDay;
                                return timeOfDay;
                            }
                        }
                    }

                    return null;
                }

                internal ResultForCombination Score
                {
                    get
                    {
                        return interClubScore;
                    }
                }

                /// <summary>
                /// Works like the team version, but the time of day comes from this competitor's
                /// own split at the last location.
                /// </summary>
                public InterClubScore ScoreForDisplay(bool forCsv = false)
                {
                    InterClubScore interClubScoreStruct;

                    if (interClubScore == null)
                    {
                        interClubScoreStruct.LastLocationName = string.Empty;
                        interClubScoreStruct.Result = string.Empty;
                        interClubScoreStruct.Time = null;
                        interClubScoreStruct.LastLocationTimeOfDay = null;
                    }
                    else
                    {
                        if (trophy.ShouldShowLastLocation && !string.IsNullOrEmpty(interClubScore.LastLocationName))
                        {
                            interClubScoreStruct.LastLocationName = interClubScore.LastLocationName;
                            interClubScoreStruct.Result = trophy.calculator.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, interClubScore.TotalTime);
                        }
                        else
                        {
                            interClubScoreStruct.LastLocationName = string.Empty;
                            interClubScoreStruct.Result = interClubScore.Representation(forCsv);
                        }

                        if (!trophy.ShouldShowTime)
                        {
                            interClubScoreStruct.Time = null;
                        }
                        else
                        {
                            interClubScoreStruct.Time = interClubScore.TotalTime;
                        }

                        if (trophy.ShouldShowTimeOfDay && interClubScore.LastLocationControlNumber != null)
                        {
                            interClubScoreStruct.LastLocationTimeOfDay = LastLocationTimeOfDay(interClubScore.LastLocationControlNumber.Value);
                        }
                        else
                        {
                            interClubScoreStruct.LastLocationTimeOfDay = null;
                        }
                    }

                    return interClubScoreStruct;
                }

                internal Guid? ResultId
                {
                    get
                    {
                        return result.ResultId;
                    }
                }

                internal Position CourseClassPosition
                {
                    get
                    {
                        return result.Position;
                    }
                }

                internal bool Active
                {
                    get
                    {
                        // Active means the entry has some data and is not finished or out.
                        return !result.AllReturnedOrLostBroken && result.AnyData;
                    }
                }

                internal bool NoResult
                {
                    get
                    {
                        return noResult;
                    }
                }

                /// <summary>
                /// Temporary wrapper used only while filtering and scoring. It implements the
                /// result interface so ResultHelper can give it positions without changing the
                /// entry's own position.
                /// </summary>
                private class InterClubCompetitorTemp : IResult<EntryEvent.EntryEventResultsOptions>
                {
                    private InterClubClass classConfig;
                    private EntryEvent entryEvent;
                    private CaseInsensitiveString clubNameCaseInsensitive;
                    private Position position;

                    /// <summary>
                    /// Ranks the wrappers by the entries' position order and stores each new
                    /// position on the wrapper.
                    /// </summary>
                    public static void AssignTempPositions(InterClubCompetitorTemp[] results, EntryEvent.EntryEventResultsOptions resultsOptions)
                    {
                        ResultHelper<InterClubCompetitorTemp, EntryEvent.EntryEventResultsOptions> rh = new ResultHelper<InterClubCompetitorTemp, EntryEvent.EntryEventResultsOptions>(Compare, resultsOptions);
                        rh.SortAndSetPositions(results);
                    }

                    private static int Compare(InterClubCompetitorTemp x, InterClubCompetitorTemp y, EntryEvent.EntryEventResultsOptions resultsOptions, bool compareForEquals)
                    {
                        return EntryEvent.CompareByPosition(x.EntryEvent, y.entryEvent, resultsOptions, compareForEquals);
                    }

                    public InterClubCompetitorTemp(InterClubClass classConfig, EntryEvent entryEvent)
                    {
                        this.classConfig = classConfig;
                        this.entryEvent = entryEvent;
                        this.clubNameCaseInsensitive = new CaseInsensitiveString(entryEvent.Entry.Club);
                    }

                    public void SetPosition(Position position, EntryEvent.EntryEventResultsOptions resultsOptions)
                    {
                        this.position = position;
                    }

                    public bool AreNonCompetitive(EntryEvent.EntryEventResultsOptions resultsOptions)
                    {
                        return entryEvent.AreNonCompetitive(resultsOptions);
                    }

                    /// <summary>
                    /// An entry that the ticking rules include is never reported as having no
                    /// result.
                    /// </summary>
                    public bool NoResult(EntryEvent.EntryEventResultsOptions resultsOptions)
                    {
                        bool result = entryEvent.NoResult(resultsOptions);

                        if (IncludeAllowingForTicking(resultsOptions))
                        {
                            result = false;
                        }

                        return result;
                    }

                    /// <summary>
                    /// Rules in order: no data excludes; a real position includes; in commentary,
                    /// an entry still out includes; stage-time classes include the rest;
                    /// score-per-position classes include them only when DNFScore is set; anything
                    /// else is excluded.
                    /// </summary>
                    public bool IncludeAllowingForTicking(EntryEvent.EntryEventResultsOptions resultsOptions)
                    {
                        if (!this.EntryEvent.AnyData)
                        {
                            return false;
                        }

                        if (this.EntryEvent.Position != null && this.EntryEvent.Position.GotResult)
                        {
                            return true;
                        }

                        if (resultsOptions.CommentaryTickingTime != null && !this.EntryEvent.AllReturnedOrLostBroken)
                        {
                            return true;
                        }

                        if (classConfig.Item is InterClubStageTime)
                        {
                            return true;
                        }

                        if (classConfig.Item is InterClubScorePerPosition)
                        {
                            return (classConfig.Item as InterClubScorePerPosition).DNFScore != null;
                        }

                        return false;
                    }

                    public EntryEvent EntryEvent { get { return entryEvent; } }

                    public CaseInsensitiveString ClubNameCaseInsensitive { get { return clubNameCaseInsensitive; } }

                    /// <summary>
                    /// Prefers the temporary position from filtering or commentary and falls back
                    /// to the entry's own position.
                    /// </summary>
                    public Position PositionToUse
                    {
                        get
                        {
                            if (position != null)
                            {
                                return position;
                            }
                            else
                            {
                                return entryEvent.Position;
                            }
                        }
                    }

                    /// <summary>
                    /// Uses 0 when there is no interim split or it has no course control number, so
                    /// such members sort below any real location in the exclude-stopped rule.
                    /// </summary>
                    public int LastLocationInterimForExcludeStopped
                    {
                        get
                        {
                            int lastLocationInterimForExcludeStopped = 0;

                            StoredSplit? lastSplitInterimResults = this.EntryEvent.Result.LastSplitInterimResults;

                            if (lastSplitInterimResults != null)
                            {
                                int? courseControlNumber = lastSplitInterimResults.Value.CourseControlNumber;

                                if (courseControlNumber != null)
                                {
                                    int courseControlNumberValue = courseControlNumber.Value;

                                    lastLocationInterimForExcludeStopped = courseControlNumberValue;
                                }
                            }

                            return lastLocationInterimForExcludeStopped;
                        }
                    }
                }
            }
        }
    }
}
