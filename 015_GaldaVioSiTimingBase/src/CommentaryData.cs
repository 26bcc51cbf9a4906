/*
 * Builds the rows of a live commentary view: for selected radio controls and for selected course
 * classes or relay classes, it finds entries with a split at the control (optionally only those
 * after a cutoff time), ranks them, and packs time of day, result text, position and time behind
 * into CommentaryData objects. The "Simple" methods read raw punches through PunchBase and carry
 * only control, entry and time of day. The full methods rank entries through EntryEvent.GetResults
 * or RelayTeam.GetResults. For individuals, TickingResult supplies a running time for entries with
 * no split yet, and CombinedEventHelper adds combined-event results for this event and the
 * previous one. The two Simple methods, GetDataCourseClasses and GetDataRelayClasses sort their
 * rows with CompareByTimeOfDay, while GetDataCourseClass keeps ranking order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase {
		public class CommentaryData {
				/// <summary>
				/// Immutable pair passed into the ticking calculation. Time is the clock time a
				/// running time is measured to. The flag makes TickingResult drop entries with no
				/// valid split at the radio control just before the selected one.
				/// GetDataCourseClassInternal builds it from the refresh time.
				/// </summary>
				public struct TickingTime {
						private TimeSpan time;
						private bool onlyIncludeThoseVisitedLastInterim;
						public TickingTime(TimeSpan time, bool onlyIncludeThoseVisitedLastInterim) {
								this.time = time;
								this.onlyIncludeThoseVisitedLastInterim = onlyIncludeThoseVisitedLastInterim;
						}
						public TimeSpan Time { get { return time; } }
						public bool OnlyIncludeThoseVisitedLastInterim { get { return onlyIncludeThoseVisitedLastInterim; } }
				}
				/// <summary>
				/// Flags, so options combine bitwise and are tested with &amp; in
				/// GetDataCourseClassInternal. SortByResults only has an effect together with
				/// CalcResults, since the ordering uses the current combined results, and combining
				/// it with a topN value throws ArgumentException.
				/// </summary>
				[Flags()]
				public enum CombinedEventOptions {
						None = 0,
						CalcResults = 1,
						CalcPreviousResults = 2,
						SortByResults = 4
				}
				/// <summary>
				/// Pairs each combined-event class that ends with this event with the same-named
				/// combined class of the latest previous event, separately for class-based and
				/// course-based grouping. It then computes combined results for both sides, reading
				/// previous-event entries once per course class. When there are no previous events
				/// the lookup stays empty and AreCombinedResultsToShow returns false.
				/// </summary>
				public class CombinedEventHelper {
						/// <summary>
						/// The outer key is courseBased: true for course grouping, false for class
						/// grouping. The inner map goes from this event's combined class to the
						/// previous event's combined class with the same name. Only the constructor
						/// fills it, adding both keys or neither.
						/// </summary>
						private Dictionary<bool, Dictionary<CombinedEventClass, CombinedEventClass>> combinedEventClassLookup = new Dictionary<bool, Dictionary<CombinedEventClass, CombinedEventClass>>();
						/// <summary>
						/// Entries of earlier events, keyed by course class and loaded without a
						/// stored result cache. They are kept for the helper's lifetime, so later
						/// changes to those events are not seen.
						/// </summary>
						private Dictionary<ICourseClass, EntryEvent[]> previousEventsEntryCache = new Dictionary<ICourseClass, EntryEvent[]>();
						public CombinedEventHelper(Event eventObj) {
								// Only the last element of this array is paired with the current
								// event. Both grouping modes are added, so a lookup by Course or
								// by class both find a map.
								Event[] previousEvents = eventObj.CombinedEvent.PreviousEvents(eventObj, false);
								if (previousEvents.Length > 0) {
										Event eventPrevious = previousEvents[previousEvents.Length - 1];
										AddClasses(eventObj, eventPrevious, false);
										AddClasses(eventObj, eventPrevious, true);
								}
						}
						/// <summary>
						/// Builds a name index of the previous event's combined classes. It then
						/// keeps the current event's combined classes whose final event detail is
						/// eventObj and whose name also exists in that index. Dictionary.Add throws
						/// if two previous classes share a name, and the outer Add throws if the
						/// same courseBased key is added twice. Example: a previous "M21" and a
						/// current "M21" ending with this event are paired, while a current "W21"
						/// with no previous match is left out.
						/// </summary>
						private void AddClasses(Event eventObj, Event eventPrevious, bool courseBased) {
								combinedEventClassLookup.Add(courseBased, new Dictionary<CombinedEventClass, CombinedEventClass>());
								Dictionary<string, CombinedEventClass> lookup = new Dictionary<string, CombinedEventClass>();
								foreach (CombinedEventClass combinedEventClass in CombinedEventClass.GetCoursesClassesForResults(eventPrevious, courseBased).ReturnValue) {
										lookup.Add(combinedEventClass.Name, combinedEventClass);
								}
								foreach (CombinedEventClass combinedEventClass in CombinedEventClass.GetCoursesClassesForResults(eventObj, courseBased).ReturnValue) {
										if (combinedEventClass.EventDetails[combinedEventClass.EventDetails.Length - 1].Event == eventObj && lookup.ContainsKey(combinedEventClass.Name)) {
												combinedEventClassLookup[courseBased].Add(combinedEventClass, lookup[combinedEventClass.Name]);
										}
								}
						}
						/// <summary>
						/// Indexing by courseBased needs the key to exist, which holds once the
						/// constructor found a previous event; the Count test covers the empty
						/// case.
						/// </summary>
						public bool AreCombinedResultsToShow(bool courseBased) {
								return combinedEventClassLookup.Count > 0 && combinedEventClassLookup[courseBased].Count > 0;
						}
						/// <summary>
						/// The grouping mode comes from whether courseClass is a Course. The result
						/// is true only when exactly one paired combined class ends with this
						/// course class.
						/// </summary>
						public bool AreCombinedResultsToShow(ICourseClass courseClass) {
								return combinedEventClassLookup.Count > 0 && GetClass(courseClass) != null;
						}
						/// <summary>
						/// Looks only at the map for the matching grouping mode and compares the
						/// course class ID of each combined class's final event detail. Zero
						/// matches and several matches both give null, so an ambiguous course class
						/// gets no combined results.
						/// </summary>
						private CombinedEventClass GetClass(ICourseClass courseClass) {
								List<CombinedEventClass> results = new List<CombinedEventClass>();
								foreach (CombinedEventClass combinedEventClass in combinedEventClassLookup[courseClass is Course].Keys) {
										if (combinedEventClass.EventDetails[combinedEventClass.EventDetails.Length - 1].CourseClass.ID == courseClass.ID) {
												results.Add(combinedEventClass);
										}
								}
								return results.Count == 1 ? results[0] : null;
						}
						/// <summary>
						/// Memoises GetEntries(null) per course class, so later calls return the
						/// same array instance.
						/// </summary>
						private EntryEvent[] GetEntriesPreviousEvent(ICourseClass courseClass) {
								if (!previousEventsEntryCache.ContainsKey(courseClass)) {
										previousEventsEntryCache.Add(courseClass, courseClass.GetEntries(null));
								}
								return previousEventsEntryCache[courseClass];
						}
						/// <summary>
						/// Returns null when courseClass has no paired combined class. Otherwise it
						/// gathers the entries of every event detail of the previous event's
						/// combined class, in EventDetails order so each array lines up with its
						/// event. It then calculates standings with no interim settings and no
						/// ticking time.
						/// </summary>
						public ReturnValueWithErrors<CombinedEventResult> GetPreviousResults(ICourseClass courseClass, CategoryResultsCategories categories, EligibilityFieldResult eligibility, bool isHandicap) {
								CombinedEventClass combinedEventClass = GetClass(courseClass);
								if (combinedEventClass == null) {
										return null;
								}
								CombinedEventClass combinedEventClassPrevious = combinedEventClassLookup[courseClass is Course][combinedEventClass];
								List<EntryEvent[]> entryEventsAll = new List<EntryEvent[]>();
								foreach (CombinedEventClass.CombinedEventClassEventDetail eventDetail in combinedEventClassPrevious.EventDetails) {
										entryEventsAll.Add(GetEntriesPreviousEvent(eventDetail.CourseClass));
								}
								return CombinedEventResult.CalcResults(combinedEventClassPrevious, categories, eligibility, false, isHandicap, null, false, false, null, null, CompetitiveFlags.Results, entryEventsAll.ToArray(), false);
						}
						/// <summary>
						/// Works like GetPreviousResults but for this event's combined class.
						/// Earlier event details use cached entries, and the final slot takes
						/// entriesCurrentEvent from the caller, together with irs and the ticking
						/// time, so this event is scored at the radio control. The order of
						/// entryEventsAll must match EventDetails, with this event last.
						/// </summary>
						public ReturnValueWithErrors<CombinedEventResult> GetResults(ICourseClass courseClass, CategoryResultsCategories categories, EligibilityFieldResult eligibility, bool isHandicap, InterimResultSettings irs, TickingTime? commentaryTickingTime, EntryEvent[] entriesCurrentEvent) {
								CombinedEventClass combinedEventClass = GetClass(courseClass);
								if (combinedEventClass == null) {
										return null;
								}
								List<EntryEvent[]> entryEventsAll = new List<EntryEvent[]>();
								for (int i = 0; i < combinedEventClass.EventDetails.Length - 1; ++i) {
										entryEventsAll.Add(GetEntriesPreviousEvent(combinedEventClass.EventDetails[i].CourseClass));
								}
								entryEventsAll.Add(entriesCurrentEvent);
								return CombinedEventResult.CalcResults(combinedEventClass, categories, eligibility, false, isHandicap, null, false, false, irs, commentaryTickingTime, CompetitiveFlags.Results, entryEventsAll.ToArray(), false);
						}
				}
				private ControlMasterInterimResultVisit control;
				private EntryEvent entry;
				/// <summary>
				/// Time of day of the valid split at the control. It is null when there is none,
				/// and for full rows Ticking is then true.
				/// </summary>
				private TimeSpan? timeOfDay;
				/// <summary>
				/// True when the row's result comes from TickingResult's running time rather than
				/// from a split at the control. The punch and relay constructors always set it to
				/// false.
				/// </summary>
				private bool ticking;
				/// <summary>
				/// Defaults to an empty string, so rows without a result show nothing rather than
				/// null.
				/// </summary>
				private string resultString = string.Empty;
				private TimeSpan? totalTime = null;
				private Position position;
				private TimeBehind timeBehind;
				private CategoryResultsCategories categories;
				/// <summary>
				/// These combined-event fields stay empty or at their defaults unless the full
				/// constructor was given the matching CombinedEventResult.
				/// </summary>
				private string combinedResultPreviousString = string.Empty;
				private Position combinedPositionPrevious;
				private TimeBehind combinedTimeBehindPrevious;
				private string combinedResultString = string.Empty;
				private Position combinedPosition;
				private TimeBehind combinedTimeBehind;
				/// <summary>
				/// Base constructor; the others chain to it and then fill in the result fields.
				/// </summary>
				private CommentaryData(ControlMasterInterimResultVisit control, EntryEvent entry, TimeSpan? timeOfDay, bool ticking) {
						this.control = control;
						this.entry = entry;
						this.timeOfDay = timeOfDay;
						this.ticking = ticking;
				}
				/// <summary>
				/// Used by the Simple methods. Entry and time come straight from the punch, with no
				/// result text or position.
				/// </summary>
				private CommentaryData(ControlMasterInterimResultVisit control, PunchBaseToSiCard punch) :
					this(control, punch.SiCard.EntryEvent, punch.Punch.CalculatedTimeOfDay, false) {
				}
				/// <summary>
				/// Used for relay rows, where result, position and time behind come from the team
				/// rather than from the leg runner.
				/// </summary>
				private CommentaryData(ControlMasterInterimResultVisit control, EntryEvent entry, TimeSpan? timeOfDay, string resultString, Position position, TimeBehind timeBehind)
					: this(control, entry, timeOfDay, false) {
						this.resultString = resultString;
						this.position = position;
						this.timeBehind = timeBehind;
				}
				/// <summary>
				/// Used for individual rows. Combined results are turned into display text here,
				/// with isHandicap choosing the form, so the row keeps only strings, positions and
				/// time-behind values. A null combined result leaves the matching fields at their
				/// defaults.
				/// </summary>
				private CommentaryData(ControlMasterInterimResultVisit control, EntryEvent entry, TimeSpan? timeOfDay, bool ticking, string resultString, TimeSpan? totalTime, Position position, TimeBehind timeBehind, CategoryResultsCategories categories, bool isHandicap, CombinedEventResult combinedResultPrevious, CombinedEventResult combinedResult)
					: this(control, entry, timeOfDay, ticking) {
						this.resultString = resultString;
						this.totalTime = totalTime;
						this.position = position;
						this.timeBehind = timeBehind;
						this.categories = categories;
						if (combinedResultPrevious != null) {
								combinedResultPreviousString = combinedResultPrevious.OverallResultDisplay(isHandicap, null);
								combinedPositionPrevious = combinedResultPrevious.Position;
								combinedTimeBehindPrevious = combinedResultPrevious.TimeBehind;
						}
						if (combinedResult != null) {
								combinedResultString = combinedResult.OverallResultDisplay(isHandicap, null);
								combinedPosition = combinedResult.Position;
								combinedTimeBehind = combinedResult.TimeBehind;
						}
				}
				public ControlMasterInterimResultVisit Control { get { return control; } }
				public EntryEvent EntryEvent { get { return entry; } }
				public TimeSpan? TimeOfDay { get { return timeOfDay; } }
				public bool Ticking { get { return ticking; } }
				public string ResultString { get { return resultString; } }
				public TimeSpan? TotalTime { get { return totalTime; } }
				public Position Position { get { return position; } }
				public TimeBehind TimeBehind { get { return timeBehind; } }
				public CategoryResultsCategories Categories { get { return categories; } }
				public string CombinedResultPreviousString { get { return combinedResultPreviousString; } }
				public Position CombinedPositionPrevious { get { return combinedPositionPrevious; } }
				public TimeBehind CombinedTimeBehindPrevious { get { return combinedTimeBehindPrevious; } }
				public string CombinedResultString { get { return combinedResultString; } }
				public Position CombinedPosition { get { return combinedPosition; } }
				public TimeBehind CombinedTimeBehind { get { return combinedTimeBehind; } }
				/// <summary>
				/// Checks run in priority order: non-competitive green wins over disqualified red,
				/// then black for entries with AllReturnedOrLostBroken set, and blue for the rest.
				/// Example: a non-competitive, disqualified runner is shown green.
				/// </summary>
				public Color ForeColour {
						get {
								if (NonCompetitive) {
										return Color.Green;
								}
								if (Disq) {
										return Color.Red;
								}
								if (EntryEvent.AllReturnedOrLostBroken) {
										return Color.Black;
								} else {
										return Color.Blue;
								}
						}
				}
				/// <summary>
				/// Relay legs take the team's NonCompetitive flag; other entries are
				/// non-competitive when GetCompetitive for Results is false.
				/// </summary>
				public bool NonCompetitive {
						get {
								return entry.Event.IsRelay ? entry.RelayTeam.NonCompetitive : !entry.GetCompetitive(CompetitiveFlags.Results);
						}
				}
				/// <summary>
				/// An entry is disqualified once AllReturnedOrLostBroken is set and it has either
				/// no result data or a disqualified result. For relays, a disqualification on an
				/// earlier leg of the team marks this leg as disqualified too, even before
				/// AllReturnedOrLostBroken is set.
				/// </summary>
				protected bool Disq {
						get {
								bool disq = entry.AllReturnedOrLostBroken && (!entry.GotResultData || entry.Result.Disq);
								if (entry.Event.IsRelay && entry.RelayTeam.DisqPriorLeg(entry.RelayLegAndParallelNumber.LegNumber)) {
										disq = true;
								}
								return disq;
						}
				}
				/// <summary>
				/// Returns the radio controls of the courses used on a leg only if every distinct
				/// course there has an equal set by ArraysEqual. With no teams, no classed entries
				/// or any mismatch it returns an empty array. Example: leg courses A and B with the
				/// same radio controls give that list; if B lacks one, the result is empty.
				/// </summary>
				public static ControlMasterInterimResultVisit[] GetCommonRadioRelayCourse(RelayTeam[] relayTeams, int legNumber) {
						if (relayTeams.Length == 0) {
								return new ControlMasterInterimResultVisit[0];
						}
						List<Course> courses = new List<Course>();
						foreach (RelayTeam relayTeam in relayTeams) {
								foreach (EntryEvent entryEvent in relayTeam.GetAllEntryEventsForLegNumber(legNumber)) {
										// Entries without a class are skipped, and Contains keeps
										// each course only once.
										if (entryEvent.Class != null && !courses.Contains(entryEvent.Class.Course)) {
												courses.Add(entryEvent.Class.Course);
										}
								}
						}
						if (courses.Count == 0) {
								return new ControlMasterInterimResultVisit[0];
						}
						ControlMasterInterimResultVisit[] radioMasters = null;
						foreach (Course course in courses) {
								ControlMasterInterimResultVisit[] radioMastersCourse = course.ControlMasterInterimResultVisits(false);
								if (radioMasters == null) {
										radioMasters = radioMastersCourse;
								} else if (!ControlMasterInterimResultVisit.ArraysEqual(radioMasters, radioMastersCourse)) {
										return new ControlMasterInterimResultVisit[0];
								}
						}
						return radioMasters;
				}
				/// <summary>
				/// Returns the cutoff used as recentIsAfter; IncludeSplitRecent keeps only splits
				/// whose time of day is strictly later. Because mins is subtracted from
				/// refreshTime, a negative value moves the cutoff later.
				/// </summary>
				public static TimeSpan RecentIsAfter(TimeSpan refreshTime, int mins) {
						int minsActual = mins;
						if (minsActual == 0) {
								// Zero minutes: a negative window of one week puts the cutoff a
								// week after the refresh time, so no split counts as recent (a
								// highlight of 0 minutes highlights nothing). Example: refresh
								// 10:00 with mins 0 gives a cutoff of 10:00 plus seven days; with
								// mins 15 it gives 09:45.
								minsActual = -(7 * 24 * 60); // One week
						}
						return refreshTime - TimeSpan.FromMinutes(minsActual);
				}
				/// <summary>
				/// Takes the first source marked Found, so the source order sets the priority. The
				/// result is null when no source is found or no sources are returned.
				/// </summary>
				public static TimeSpan? GetStartTime(EntryEvent entryEvent) {
						StoredTimeSource[] timeSources = GetStartTimeSources(entryEvent);
						if (timeSources != null) {
								foreach (StoredTimeSource timeSource in timeSources) {
										if (timeSource.Found) {
												return timeSource.Time;
										}
								}
						}
						return null;
				}
				/// <summary>
				/// Without result data, the start is estimated by
				/// CalculatedResult.CalculateCommentaryStartTime. With result data, it uses the
				/// time sources of the first split at the start control number that is valid and
				/// has sources. Otherwise it returns an empty array, which GetStartTime turns into
				/// null.
				/// </summary>
				public static StoredTimeSource[] GetStartTimeSources(EntryEvent entryEvent) {
						if (!entryEvent.GotResultData) {
								return CalculatedResult.CalculateCommentaryStartTime(entryEvent);
						}
						foreach (StoredSplit split in entryEvent.Result.Splits) {
								if (split.CourseControlNumber.HasValue && split.CourseControlNumber.Value == CourseControl.StartControlNumber && !split.Invalid && split.TimeSources != null) {
										return split.TimeSources;
								}
						}
						return new StoredTimeSource[0];
				}
				/// <summary>
				/// Returns null unless the entry has result data and its split at the control
				/// exists and is not marked Invalid.
				/// </summary>
				public static StoredSplit? GetValidSplitAt(EntryEvent entryEvent, ControlMasterInterimResultVisit controlMaster) {
						StoredSplit? result = null;
						if (entryEvent.GotResultData) {
								StoredSplit? splitAt = GetSplitAt(entryEvent.Result, controlMaster);
								if (splitAt.HasValue && !splitAt.Value.Invalid) {
										result = splitAt;
								}
						}
						return result;
				}
				/// <summary>
				/// Matches each split's InterimResults text against the control's
				/// StoredResultValue. Splits with null or empty text never match, and the first
				/// match wins.
				/// </summary>
				private static StoredSplit? GetSplitAt(StoredResultAt resultAt, ControlMasterInterimResultVisit at) {
						foreach (StoredSplit split in resultAt.Splits) {
								if (!String.IsNullOrEmpty(split.InterimResults) && split.InterimResults == at.StoredResultValue) {
										return split;
								}
						}
						return null;
				}
				/// <summary>
				/// Works on raw punches from PunchBase.GetTimeBandRecent after recentIsAfter, so
				/// entries without result data can appear. Punches without a calculated time of day
				/// are dropped.
				/// </summary>
				public static CommentaryData[] GetDataCourseClassesSimple(TimeSpan refreshTime, TimeSpan recentIsAfter, ControlMasterInterimResultVisit[] selectedRadioControls, ICourseClass[] selectedCourseClasses) {
						List<CommentaryData> results = new List<CommentaryData>();
						foreach (ControlMasterInterimResultVisit radioControl in selectedRadioControls) {
								PunchBaseToSiCard[] punchItems = PunchBase.GetTimeBandRecent(radioControl.ControlMaster, recentIsAfter, false);
								foreach (PunchBaseToSiCard punch in punchItems) {
										if (punch.Punch.CalculatedTimeOfDay != null) {
												foreach (ICourseClass courseClass in selectedCourseClasses) {
														// The break stops one punch from giving a row for
														// each selected course class when several of them
														// match the same entry.
														if (courseClass.MatchesEntry(punch.SiCard.EntryEvent)) {
																results.Add(new CommentaryData(radioControl, punch));
																break;
														}
												}
										}
								}
						}
						CommentaryData[] arr = results.ToArray();
						Array.Sort(arr, CompareByTimeOfDay);
						return arr;
				}
				/// <summary>
				/// Relay version of GetDataCourseClassesSimple: a punch is kept when its entry's
				/// relay class and leg number are both selected. The selection arrays are copied
				/// into lists to use Contains.
				/// </summary>
				public static CommentaryData[] GetDataRelayClassesSimple(TimeSpan refreshTime, TimeSpan recentIsAfter, ControlMasterInterimResultVisit[] selectedRadioControls, RelayClass[] selectedRelayClasses, int[] selectedLegNumbers) {
						List<RelayClass> selectedRelayClassesList = new List<RelayClass>(selectedRelayClasses);
						List<int> selectedLegNumbersList = new List<int>(selectedLegNumbers);
						List<CommentaryData> results = new List<CommentaryData>();
						foreach (ControlMasterInterimResultVisit radioControl in selectedRadioControls) {
								PunchBaseToSiCard[] punchItems = PunchBase.GetTimeBandRecent(radioControl.ControlMaster, recentIsAfter, false);
								foreach (PunchBaseToSiCard punch in punchItems) {
										if (punch.Punch.CalculatedTimeOfDay != null && selectedRelayClassesList.Contains(punch.SiCard.EntryEvent.RelayTeam.RelayClass) && selectedLegNumbersList.Contains(punch.SiCard.EntryEvent.RelayLegAndParallelNumber.LegNumber)) {
												results.Add(new CommentaryData(radioControl, punch));
										}
								}
						}
						CommentaryData[] arr = results.ToArray();
						Array.Sort(arr, CompareByTimeOfDay);
						return arr;
				}
				/// <summary>
				/// Gives the result used for ranking at a radio control. Entries with
				/// AllReturnedOrLostBroken set that are disqualified get a disqualification result,
				/// and those without result data get null. An entry with a valid split at the
				/// control gets its real result there. Otherwise a running time is made from the
				/// start and the ticking time, provided there is a ticking time, the course allows
				/// ticking and the start is known and not after that time. It stays null if the
				/// entry already has a split at a later control.
				/// </summary>
				internal static ResultForCombination TickingResult(EntryEvent entryEvent, TickingTime? tickingTime, InterimResultSettings interimResultSettings, bool handicap) {
						// Entries that are not disqualified and have data fall through, so an
						// entry that has finished can still be given its split at this control.
						if (entryEvent.AllReturnedOrLostBroken) {
								if (!entryEvent.GotResultData || entryEvent.Result.Disq) {
										return entryEvent.GotResultData ? new ResultForCombination(entryEvent.Result.DisqReason) : null;
								}
						}
						StoredSplit? splitAt = GetValidSplitAt(entryEvent, interimResultSettings.ControlMasterInterimResultVisit);
						if (splitAt.HasValue) {
								return entryEvent.ResultForCombination(handicap, interimResultSettings);
						}
						if (tickingTime == null) {
								return null;
						}
						if (!entryEvent.Class.Course.CanDoCommentaryTicking) {
								return null;
						}
						// A start after the ticking time means the entry has not started yet, so
						// it gets no running time.
						TimeSpan? startTime = GetStartTime(entryEvent);
						if (startTime == null || startTime.Value > tickingTime.Value.Time) {
								return null;
						}
						bool appliesAtAll = true;
						TimeSpan penaltyOwn = TimeSpan.Zero;
						bool at = false;
						// Walks the course's radio controls in order. Before the selected control,
						// appliesAtAll and penaltyOwn are overwritten on each pass, so they end up
						// describing only the last control before it. After the selected control,
						// any valid split means the entry went past without a split here, and no
						// ticking time is given. If the selected control is not in the list, every
						// control counts as coming before it.
						foreach (ControlMasterInterimResultVisit radioControl in entryEvent.Class.Course.ControlMasterInterimResultVisits(false)) {
								if (radioControl == interimResultSettings.ControlMasterInterimResultVisit) {
										at = true;
										continue;
								}
								StoredSplit? splitBefore = GetValidSplitAt(entryEvent, radioControl);
								if (!at) {
										appliesAtAll = splitBefore.HasValue;
										if (splitBefore.HasValue && splitBefore.Value.Total.HasValue && splitBefore.Value.Elapsed.HasValue) {
												// Example: a split with Elapsed 30:00 and Total
												// 28:00 gives penaltyOwn 2:00, which is taken off
												// the running time below.
												penaltyOwn = splitBefore.Value.Elapsed.Value - splitBefore.Value.Total.Value;
										} else {
												penaltyOwn = TimeSpan.Zero;
										}
								} else if (splitBefore != null) {
										return null;
								}
						}
						// With no radio control before the selected one, appliesAtAll stays true
						// and the flag has no effect.
						if (!appliesAtAll) {
								if (tickingTime.Value.OnlyIncludeThoseVisitedLastInterim) {
										return null;
								}
						}
						// Example: start 10:00, ticking time 10:45 and penaltyOwn 2:00 give a time
						// to show of 43:00.
						TimeSpan? timeToShow = tickingTime.Value.Time - startTime.Value - penaltyOwn;
						decimal? scorePoints = null;
						ResultMethod resultMethod = entryEvent.Class.Course.ResultMethod;
						// For a points course timed at the finish, the running score is the sum of
						// the control points of the single variant. Any time-limit penalty at the
						// finish control is then subtracted, worked out from timeToShow and the
						// points summed up to that control.
						if (resultMethod == ResultMethod.Points && interimResultSettings.ControlMasterInterimResultVisit.IsFinish) {
								scorePoints = 0;
								foreach (CourseControl courseControl in entryEvent.Class.Course.OnlyVariant.Controls) {
										scorePoints = scorePoints + courseControl.ScorePoints;
										if (courseControl.Number == CourseControl.FinishControlNumber && courseControl.TimeLimitConfig != null && courseControl.TimeLimitConfig.CourseControlScorePenalty != null) {
												scorePoints = scorePoints - courseControl.CalculateTimeLimitPenalty(timeToShow.Value, scorePoints.Value, scorePoints.Value).PenaltyPoints;
										}
								}
						}
						// Score points stay null except on the points-at-finish path.
						ResultForCombination result = new ResultForCombination(entryEvent.Class.Course, timeToShow, scorePoints, null, null);
						// The handicap is applied only when requested and when the class has a
						// handicap result type other than None.
						if (handicap && HandicapTypeHelper.HandicapResultsApply(entryEvent.Class) != HandicapTypeHelper.HandicapResultType.None) {
								result = HandicapTypeHelper.CalculateHandicapResult(entryEvent, result);
						}
						return result;
				}
				/// <summary>
				/// The comparison is strict, so a split exactly at recentIsAfter is left out; a
				/// missing split or missing time of day also fails.
				/// </summary>
				private static bool IncludeSplitRecent(StoredSplit? splitAt, TimeSpan recentIsAfter) {
						return splitAt != null && splitAt.Value.TimeOfDay != null && splitAt.Value.TimeOfDay.Value > recentIsAfter;
				}
				/// <summary>
				/// Loads each course class's entries once, using storedResultCache, and reuses them
				/// for every selected radio control and category. With categoryResults, each
				/// category from CategoryResultsCategories.GetCategories is ranked on its own. No
				/// ticking flag is passed, so only entries with a recent valid split appear, and an
				/// entry can give one row per selected radio control. The final sort by time of day
				/// replaces the ranking order.
				/// </summary>
				public static ReturnValueWithErrors<CommentaryData> GetDataCourseClasses(TimeSpan refreshTime, TimeSpan recentIsAfter, Dictionary<Guid, StoredResultCacheItem> storedResultCache, CombinedEventHelper combinedEventHelper, CombinedEventOptions combinedEventOptions, ControlMasterInterimResultVisit[] selectedRadioControls, ICourseClass[] selectedCourseClasses, bool categoryResults, bool isHandicap, EligibilityFieldResult eligibility, int? topN) {
						List<CommentaryData> results = new List<CommentaryData>();
						List<string> errors = new List<string>();
						foreach (ICourseClass courseClass in selectedCourseClasses) {
								EntryEvent[] entriesWholeCourseClass = courseClass.GetEntries(storedResultCache);
								foreach (ControlMasterInterimResultVisit radioControl in selectedRadioControls) {
										if (categoryResults == false) {
												ReturnValueWithErrors<CommentaryData> rvwe = GetDataCourseClassInternal(refreshTime, recentIsAfter, combinedEventHelper, combinedEventOptions, radioControl, courseClass, null, isHandicap, eligibility, topN, entriesWholeCourseClass, null);
												results.AddRange(rvwe.ReturnValue);
												errors.AddRange(rvwe.Errors);
										} else {
												CategoryResultsCategories[] allCategories = CategoryResultsCategories.GetCategories(courseClass.Event, entriesWholeCourseClass);
												foreach (CategoryResultsCategories category in allCategories) {
														ReturnValueWithErrors<CommentaryData> rvwe = GetDataCourseClassInternal(refreshTime, recentIsAfter, combinedEventHelper, combinedEventOptions, radioControl, courseClass, category, isHandicap, eligibility, topN, entriesWholeCourseClass, null);
														results.AddRange(rvwe.ReturnValue);
														errors.AddRange(rvwe.Errors);
												}
										}
								}
						}
						CommentaryData[] arr = results.ToArray();
						Array.Sort(arr, CompareByTimeOfDay);
						return new ReturnValueWithErrors<CommentaryData>(arr, errors.ToArray());
				}
				/// <summary>
				/// Handles a single control and class with no recent cutoff and no topN, so every
				/// entry in the category is considered. refreshTime is used as the ticking time, so
				/// entries with no split yet can get running times. Rows keep the ranking order.
				/// </summary>
				public static ReturnValueWithErrors<CommentaryData> GetDataCourseClass(TimeSpan refreshTime, Dictionary<Guid, StoredResultCacheItem> storedResultCache, CombinedEventHelper combinedEventHelper, CombinedEventOptions combinedEventOptions, ControlMasterInterimResultVisit radioControl, ICourseClass courseClass, CategoryResultsCategories categories, bool isHandicap, EligibilityFieldResult eligibility, bool onlyIncludeThoseVisitedLastInterim) {
						return GetDataCourseClassInternal(refreshTime, null, combinedEventHelper, combinedEventOptions, radioControl, courseClass, categories, isHandicap, eligibility, null, courseClass.GetEntries(storedResultCache), onlyIncludeThoseVisitedLastInterim);
				}
				/// <summary>
				/// Shared worker. It filters the category's entries, optionally to those with a
				/// recent valid split, and returns nothing if none remain. Otherwise it ranks the
				/// whole course class with EntryEvent.GetResults at the radio control, optionally
				/// computes combined results, and emits one row per filtered entry found in the
				/// ranked list. A null tickOnlyIncludeThoseVisitedLastInterim means no ticking.
				/// combinedEventHelper is only used when CalcResults or CalcPreviousResults is set.
				/// </summary>
				private static ReturnValueWithErrors<CommentaryData> GetDataCourseClassInternal(TimeSpan refreshTime, TimeSpan? recentIsAfter, CombinedEventHelper combinedEventHelper, CombinedEventOptions combinedEventOptions, ControlMasterInterimResultVisit radioControl, ICourseClass courseClass, CategoryResultsCategories categories, bool isHandicap, EligibilityFieldResult eligibility, int? topN, EntryEvent[] entriesWholeCourseClass, bool? tickOnlyIncludeThoseVisitedLastInterim) {
						if (topN.HasValue && (combinedEventOptions & CombinedEventOptions.SortByResults) > 0) {
								throw new ArgumentException("Cannot sort by Combined Event Results when using TopN!");
						}
						List<CommentaryData> results = new List<CommentaryData>();
						List<string> errors = new List<string>();
						InterimResultSettings irsNoleg = InterimResultSettings.CreateForCommentary(radioControl);
						EntryEvent[] entriesWholeCourseClassFilteredCategroy = Entry.FilterCategories(entriesWholeCourseClass, categories);
						List<EntryEvent> entriesFiltered = new List<EntryEvent>();
						foreach (EntryEvent entryEvent in entriesWholeCourseClassFilteredCategroy) {
								// With no cutoff, every entry in the category is kept, including
								// those with no split yet, which TickingResult may give a running
								// time.
								if (!recentIsAfter.HasValue) {
										entriesFiltered.Add(entryEvent);
								} else {
										StoredSplit? splitAt = GetValidSplitAt(entryEvent, radioControl);
										if (IncludeSplitRecent(splitAt, recentIsAfter.Value)) {
												entriesFiltered.Add(entryEvent);
										}
								}
						}
						if (entriesFiltered.Count > 0) {
								TickingTime? tickingTime = null;
								if (tickOnlyIncludeThoseVisitedLastInterim.HasValue) {
										tickingTime = new TickingTime(refreshTime, tickOnlyIncludeThoseVisitedLastInterim.Value);
								}
								CombinedEventResult[] combinedResultCalcPrevious = null;
								// When the helper finds no paired combined class, the array stays
								// null and FindCombinedResult then gives null for every entry.
								if ((combinedEventOptions & CombinedEventOptions.CalcPreviousResults) > 0) {
										ReturnValueWithErrors<CombinedEventResult> combinedResultsPrevious = combinedEventHelper.GetPreviousResults(courseClass, categories, eligibility, isHandicap);
										if (combinedResultsPrevious != null) {
												combinedResultCalcPrevious = combinedResultsPrevious.ReturnValue;
												errors.AddRange(combinedResultsPrevious.Errors);
										}
								}
								CombinedEventResult[] combinedResultCalc = null;
								if ((combinedEventOptions & CombinedEventOptions.CalcResults) > 0) {
										// Passes the full course-class entries, not the filtered
										// ones, so the combined standings cover every entry while
										// the rows are limited below.
										ReturnValueWithErrors<CombinedEventResult> combinedResults = combinedEventHelper.GetResults(courseClass, categories, eligibility, isHandicap, irsNoleg, tickingTime, entriesWholeCourseClass);
										if (combinedResults != null) {
												combinedResultCalc = combinedResults.ReturnValue;
												errors.AddRange(combinedResults.Errors);
										}
								}
								// The whole course class is ranked, so the Position and TimeBehind
								// on the returned EntryEvents, which the rows copy, are relative
								// to all of its entries in the category.
								ReturnValueWithErrors<EntryEvent> rvwe = EntryEvent.GetResults(courseClass, categories, eligibility, topN, isHandicap, false, false, irsNoleg, CalcLegPositions.No, false, false, null, false, false, null, false, null, tickingTime, CompetitiveFlags.Results, entriesWholeCourseClass);
								errors.AddRange(rvwe.Errors);
								// Falls back to ranking order when SortByResults is set but no
								// current combined results were found. In combined order, filtered
								// entries with no combined result give no row.
								if ((combinedEventOptions & CombinedEventOptions.SortByResults) > 0 && combinedResultCalc != null) {
										// already ordered from previous
										foreach (CombinedEventResult combinedResult in combinedResultCalc) {
												foreach (EntryEvent entryEvent in rvwe.ReturnValue) {
														if (entriesFiltered.Contains(entryEvent) && entryEvent.Entry == combinedResult.Entry) {
																CombinedEventResult combinedResultPrevious = FindCombinedResult(combinedResultCalcPrevious, combinedResult.Entry);
																results.Add(CreateCommentaryDataIndividual(tickingTime, radioControl, entryEvent, categories, isHandicap, combinedResultPrevious, combinedResult));
																break;
														}
												}
										}
								} else {
										// Filtered entries that GetResults leaves out of its
										// returned list give no row.
										foreach (EntryEvent entryEvent in rvwe.ReturnValue) {
												if (entriesFiltered.Contains(entryEvent)) {
														CombinedEventResult combinedResultPrevious = FindCombinedResult(combinedResultCalcPrevious, entryEvent.Entry);
														CombinedEventResult combinedResult = FindCombinedResult(combinedResultCalc, entryEvent.Entry);
														results.Add(CreateCommentaryDataIndividual(tickingTime, radioControl, entryEvent, categories, isHandicap, combinedResultPrevious, combinedResult));
												}
										}
								}
						}
						return new ReturnValueWithErrors<CommentaryData>(results.ToArray(), errors.ToArray());
				}
				/// <summary>
				/// Linear search that compares Entry with ==; a null array or no match gives null.
				/// </summary>
				private static CombinedEventResult FindCombinedResult(CombinedEventResult[] results, Entry entry) {
						if (results != null) {
								foreach (CombinedEventResult result in results) {
										if (result.Entry == entry) {
												return result;
										}
								}
						}
						return null;
				}
				/// <summary>
				/// Builds one full row. The result text comes from TickingResult, Ticking is set
				/// when there is no valid split at the control, and position and time behind are
				/// taken from the EntryEvent as ranked by the caller.
				/// </summary>
				private static CommentaryData CreateCommentaryDataIndividual(TickingTime? tickingTime, ControlMasterInterimResultVisit radioControl, EntryEvent entryEvent, CategoryResultsCategories categories, bool isHandicap, CombinedEventResult combinedResultPrevious, CombinedEventResult combinedResult) {
						// Entries with no result and no ticking time get an empty result string.
						ResultForCombination tickingResult = TickingResult(entryEvent, tickingTime, InterimResultSettings.CreateForCommentary(radioControl), isHandicap);
						string resultString = tickingResult != null ? tickingResult.Representation(false) : string.Empty;
						StoredSplit? splitAt = GetValidSplitAt(entryEvent, radioControl);
						TimeSpan? timeOfDay = null;
						if (splitAt != null) {
								timeOfDay = splitAt.Value.TimeOfDay;
						}
						return new CommentaryData(radioControl, entryEvent, timeOfDay, splitAt == null, resultString, tickingResult != null ? tickingResult.TotalTime : (TimeSpan?)null, entryEvent.Position, entryEvent.TimeBehind, categories, isHandicap, combinedResultPrevious, combinedResult);
				}
				/// <summary>
				/// Relay counterpart of GetDataCourseClasses. For each relay class, optional
				/// category group of teams and selected leg, it handles only the radio controls
				/// common to every course used on that leg and keeps legs with a recent valid split
				/// there. It ranks the teams at that leg and control and builds one row per kept
				/// leg with the team's result time, position and time behind.
				/// </summary>
				public static ReturnValueWithErrors<CommentaryData> GetDataRelayClasses(TimeSpan refreshTime, TimeSpan recentIsAfter, Dictionary<Guid, StoredResultCacheItem> storedResultCache, ControlMasterInterimResultVisit[] selectedRadioControls, RelayClass[] selectedRelayClasses, int[] selectedLegNumbers, bool categoryResults) {
						Course[] courses = null;
						Class[] classes = null;
						List<CommentaryData> results = new List<CommentaryData>();
						List<string> errors = new List<string>();
						foreach (RelayClass relayClass in selectedRelayClasses) {
								// Courses and classes are loaded once, from the first relay
								// class's event, and reused for all selected relay classes.
								if (courses == null) {
										courses = Course.GetCoursesForEvent(relayClass.Event);
										classes = Class.GetClassesForEventFast(relayClass.Event, courses);
								}
								List<RelayTeam[]> currentTeamsAll = new List<RelayTeam[]>();
								RelayTeam[] relayTeams = RelayTeam.GetRelayTeamsWithClassPreloaded(relayClass, classes, storedResultCache);
								if (!categoryResults) {
										currentTeamsAll.Add(relayTeams);
								} else {
										CategoryResultsCategories[] allCategories = CategoryResultsCategories.GetCategories(relayClass.Event, relayTeams);
										foreach (CategoryResultsCategories categories in allCategories) {
												List<RelayTeam> categoryTeams = new List<RelayTeam>();
												foreach (RelayTeam relayTeam in relayTeams) {
														// Category groups are formed by calling
														// IncludeCategory on each team, then handled like
														// whole classes below.
														if (categories.IncludeCategory(relayTeam.Category)) {
																categoryTeams.Add(relayTeam);
														}
												}
												currentTeamsAll.Add(categoryTeams.ToArray());
										}
								}
								foreach (RelayTeam[] currentTeams in currentTeamsAll) {
										foreach (int legNumber in selectedLegNumbers) {
												// Leg numbers above the class's leg count are
												// skipped.
												if (relayClass.NumLegs >= legNumber) {
														ControlMasterInterimResultVisit[] commonRadioRelayCourse = GetCommonRadioRelayCourse(currentTeams, legNumber);
														foreach (ControlMasterInterimResultVisit radioControl in selectedRadioControls) {
																// Controls that differ between the leg's courses are
																// skipped, because GetCommonRadioRelayCourse then
																// returns an empty array.
																if (Array.Exists(commonRadioRelayCourse, findRadioControl => findRadioControl == radioControl)) {
																		List<EntryEvent> entriesFiltered = new List<EntryEvent>();
																		foreach (RelayTeam relayTeam in currentTeams) {
																				EntryEvent entryEvent = relayTeam.GetResultForLegNumber(legNumber);
																				if (entryEvent.Class != null) {
																						StoredSplit? splitAt = GetValidSplitAt(entryEvent, radioControl);
																						if (IncludeSplitRecent(splitAt, recentIsAfter)) {
																								entriesFiltered.Add(entryEvent);
																						}
																				}
																		}
																		if (entriesFiltered.Count > 0) {
																				// Ranking runs over currentTeams only, so with
																				// categoryResults the positions are within the
																				// category group.
																				RelayInterimResultSettings rirs = new RelayInterimResultSettings(legNumber, radioControl, true);
																				ReturnValueWithErrors<RelayTeam> rvwe = RelayTeam.GetResults(relayClass, null, null, rirs, false, false, currentTeams);
																				errors.AddRange(rvwe.Errors);
																				foreach (RelayTeam relayTeam in rvwe.ReturnValue) {
																						EntryEvent entryEvent = relayTeam.GetResultForLegNumber(legNumber);
																						if (entriesFiltered.Contains(entryEvent)) {
																								// Value holds here because entriesFiltered contains
																								// only legs that had a valid recent split at this
																								// control.
																								StoredSplit splitAt = GetValidSplitAt(entryEvent, radioControl).Value;
																								string resultString = string.Empty;
																								// Teams with no result time at the control keep an
																								// empty result string.
																								if (relayTeam.GetResultTime(rirs) != null) {
																										resultString = relayTeam.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, relayTeam.GetResultTime(rirs).Value);
																								}
																								results.Add(new CommentaryData(radioControl, entryEvent, splitAt.TimeOfDay, resultString, relayTeam.Position, relayTeam.TimeBehind));
																						}
																				}
																		}
																}
														}
												}
										}
								}
						}
						CommentaryData[] arr = results.ToArray();
						Array.Sort(arr, CompareByTimeOfDay);
						return new ReturnValueWithErrors<CommentaryData>(arr, errors.ToArray());
				}
				/// <summary>
				/// Negates CommonFunctions.CompareTimes, which reverses its order for Array.Sort.
				/// </summary>
				private static int CompareByTimeOfDay(CommentaryData x, CommentaryData y) {
						return -1 * CommonFunctions.CompareTimes(x.TimeOfDay, y.TimeOfDay, true);
				}
		}
}
