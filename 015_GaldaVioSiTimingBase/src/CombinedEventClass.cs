/*
 * Builds the list of overall (combined) classes for a multi-event competition and, for each one,
 * finds the course or class it maps to in every counted event. GetCoursesClassesForEntries and
 * GetCoursesClassesForResults both go through GetCoursesClassesInternal. That method calls
 * GetEvents to pick and order the events, derives automatic classes from the first event's courses
 * or classes, merges in OverallClass entries from the combined event's ClassConfig, and then drops
 * any class for which some event has no matching course or class. The private constructor resolves
 * the per-event details and reads the scoring options, and the properties derive display and
 * scoring choices from those details and the special scoring method. Errors are returned as
 * strings beside the result rather than thrown.
 */
namespace GaldaVio.SiTimingBase {
	using System;
	using System.Collections.Generic;
	using GaldaVio.Data;
	using System.Linq;
	using GaldaVio.Base;

    /// <summary>
    /// Reference to an actual class. If config is relevent involves getting the right course.
    /// AKA Category.
    /// </summary>
    public class CombinedEventClass : INamedItem {
	    private CombinedEvent combinedEvent;
	    private string name;
	    private CombinedCourseClassType combinedCourseClassType;
	    private bool forResults;
	    private object specialScoringMethod; // could be null, or CombinedEventClassConfig.OverallClassStandardDeviation
		/// <summary>
		/// Null means every detail counts; EventsToCount caps any set value at EventDetails.Length.
		/// </summary>
		private Nullable<int> eventsToCount = null;
        private bool includeCombinedAfterEveryEvent;
        private string complexScoringTotalFormat;
		/// <summary>
		/// Index into eventDetails, not into the events array; stays null when no detail before the
		/// last one asks to show improvement.
		/// </summary>
		private Nullable<int> showPositionImprovementFromEventPtr = null;
	    /// <summary>
	    /// Holds only the events the constructor kept, so its indexes can differ from event order
	    /// when events are excluded for results.
	    /// </summary>
	    private CombinedEventClassEventDetail[] eventDetails;

		/// <summary>
		/// Chosen in GetCoursesClassesInternal: Course whenever the lists are course based,
		/// otherwise Class when the class has ShouldPrintClassName set and ClassSameAsCourse when
		/// it does not; both class kinds look up their per-event entries with Class.GetByName.
		/// </summary>
		enum CombinedCourseClassType {
            /// <summary>Based on Event.CombinedCourseDistance courses in Event.CombinedCourseGroup</summary>
            Course,
            /// <summary>In Event.CombinedCourseClassLevel it is based on ClassesCombinedCourseDistance, otherwise as CombinedCourseDistance</summary>
            ClassSameAsCourse,
            /// <summary>In Event.CombinedCourseClassLevel</summary>
		Class
	}

	    /// <summary>
	    /// Pairs an event with its position in the list GetEvents builds and an optional title from
	    /// the event config; EventIndex counts only the events kept, starting at zero with no gaps.
	    /// </summary>
	    public class CombinedEventEventForResults {
            public CombinedEventEventForResults(Event eventObj, int eventIndex, string titleOverride) {
                this.Event = eventObj;
                EventIndex = eventIndex;
                TitleOverride = titleOverride;
            }

            public Event Event { get; private set; }
            public int EventIndex { get; private set; }
            public String TitleOverride { get; private set; }
        }

		/// <summary>
		/// One event's entry for an overall class: the course or class found by name in that event,
		/// which may be null until GetCoursesClassesInternal filters such classes out.
		/// </summary>
		public class CombinedEventClassEventDetail {
            public CombinedEventClassEventDetail(CombinedEventEventForResults eventObj, ICourseClass courseClass, bool excludeIfNotCompeted) {
				this.eventObj = eventObj;
				this.courseClass = courseClass;
				this.excludeIfNotCompeted = excludeIfNotCompeted;
			}

            private CombinedEventEventForResults eventObj;
            private ICourseClass courseClass;
            private bool excludeIfNotCompeted;

            public Event Event { get { return eventObj.Event; } }
            public int EventIndex { get { return eventObj.EventIndex; } }
		    public ICourseClass CourseClass { get { return courseClass; } }
		    public bool ExcludeIfNotCompeted { get { return excludeIfNotCompeted; } }

            /// <summary>
            /// A TitleOverride wins outright. Otherwise the short combined-results title or the
            /// event name is used, with the course or class name appended when the event uses more
            /// than one course per entry: event Day 2 on course Long gives Day 2 Long, or just Long
            /// for a single event.
            /// </summary>
            public string EventTitle { get {
				if (!string.IsNullOrEmpty(eventObj.TitleOverride)) return eventObj.TitleOverride;

				string rVal;
				if (!string.IsNullOrEmpty(Event.Config.EventTitleShortForCombinedResults)) rVal = Event.Config.EventTitleShortForCombinedResults;
				else rVal = Event.Name;

				
				if (Event.MaximumCoursesPerEntryToUse > 1 && this.CourseClass != null) {
					if (Event.CombinedEvent.IsSingleEvent) rVal = this.CourseClass.Name;
					else rVal += " " + this.CourseClass.Name;
				}

				return rVal;
			} }
		}

        /// <summary>
        /// Equality goes through Equals, so two instances with the same Name and CourseBased
        /// compare equal even if they were built from different configs or event lists.
        /// </summary>
        public static bool operator ==(CombinedEventClass x, CombinedEventClass y) {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(x, y))
                return true;

            // If one is null, but not both, return false.
            if (((object)x == null) || ((object)y == null))
                return false;


            return x.Equals(y);
        }

        public static bool operator !=(CombinedEventClass x, CombinedEventClass y) {
            return !(x == y);
        }

        public CombinedEvent CombinedEvent {
		    get {
			    return this.combinedEvent;
		    }
	    }

	    public string Name {
		    get {
			    return name;
		    }
	    }

	    /// <summary>
	    /// True only for the Course type; ClassSameAsCourse and Class both read as not course
	    /// based, and this value is what Equals and GetHashCode compare.
	    /// </summary>
	    public bool CourseBased {
		    get {
			    return combinedCourseClassType == CombinedCourseClassType.Course;
		    }
	    }

	    public bool TrueClass {
		    get {
			    return combinedCourseClassType == CombinedCourseClassType.Class;
		    }
	    }

	    public bool ForResults { get { return forResults; } } // False for ordering id cards and CombinedReport

	    public object SpecialScoringMethod {
		    get {
			    return specialScoringMethod;
		    }
	    }

	    /// <summary>
	    /// Follows CourseForRepresentation, so any special scoring method makes this false.
	    /// </summary>
	    public bool CanDoCommentaryTicking {
            get { // only on the last event, assuming a standard event
                if (CourseForRepresentation == null) return false;

                switch (CourseForRepresentation.ResultMethod) {
				case ResultMethod.Time:
                case ResultMethod.Points:
                    return true; //standard Score-O event
				default:
                    return false; // too complicated (needs to be configured)
                }
            }
        }

	    /// <summary>
	    /// Falls back to Total when CourseForRepresentation is null, as happens with any special
	    /// scoring method or when there are no details.
	    /// </summary>
	    public string LabelForTotal {
		    get {
                if (CourseForRepresentation == null) return "Total";
                return ResultMethodHelper.ResultTitle(CourseForRepresentation.ResultMethod);
            }
        }

	    public CombinedEventClassEventDetail[] EventDetails {
		    get {
			    return eventDetails;
		    }
	    }

	    /// <summary>
	    /// Clamps the configured count to the number of details: with 5 details, a setting of 3
	    /// gives 3 and EventsCanDrop 2, while a setting of 7 or no setting gives 5 and 0.
	    /// </summary>
	    public int EventsToCount {
		    get {
			    int totalEvents = this.EventDetails.Length;
                if (this.eventsToCount.HasValue
                    && this.eventsToCount.Value < totalEvents) {
                    return this.eventsToCount.Value;
                }

                return totalEvents;
            }
        }

	    public int EventsCanDrop {
		    get {
			    return (this.EventDetails.Length - this.EventsToCount);
            }
        }

        /// <summary>
        /// Positions are hidden for TotalPosition and ComplexScoringTotal scoring; every other
        /// case, including no special method, shows them.
        /// </summary>
        public bool ShowPosition {
            get {
                if (this.specialScoringMethod is CombinedEventClassConfig.OverallClassTotalPosition) {
                    return false;
                }

                if (specialScoringMethod is CombinedEventClassConfig.OverallClassComplexScoringTotal) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True for TotalPosition and StandardDeviation scoring; false for ComplexScoringTotal and
        /// for plain scoring.
        /// </summary>
        public bool OKOverallAlways {
            get {
                if (this.specialScoringMethod is CombinedEventClassConfig.OverallClassTotalPosition) {
                    // A lot might not have finished, but the first the OverallClassTotalPosition.PositionForNoResult+ 
                    // could still have a legitimate place
                    return true;
                }

                if (this.specialScoringMethod is CombinedEventClassConfig.OverallClassStandardDeviation) {
                    return true; // percentage can be OK
                }

                return false;
            }
        }

        public bool IncludeCombinedAfterEveryEvent {
            get {
                return this.includeCombinedAfterEveryEvent;
            }
        }

        public string ComplexScoringTotalFormat {
            get {
                return this.complexScoringTotalFormat;
            }
        }

		public Nullable<int> ShowPositionImprovementFromEventPtr {
			get {
				return this.showPositionImprovementFromEventPtr;
			}
		}

		/// <summary>
		/// Empty when no improvement event is set; otherwise built from that detail's EventTitle,
		/// so a TitleOverride applies here too.
		/// </summary>
		public string ShowPositionImprovementFromLabel {
			get {
				if (!this.showPositionImprovementFromEventPtr.HasValue) return string.Empty;

				return "Improvement Since " + this.eventDetails[this.showPositionImprovementFromEventPtr.Value].EventTitle;
			}
		}

		/// <summary>
		/// True only for plain scoring; any special scoring method allows an overall result for
		/// someone who competed in no event.
		/// </summary>
		public bool NoOverallResultIfNotCompetedAnyEvent {
            get {
                if (this.specialScoringMethod == null) {
                    return true;
                }

                return false;
            }
        }

		/// <summary>
		/// True only for standard deviation scoring with UseCourseResults set; false for every
		/// other method and when none is set.
		/// </summary>
		internal bool ProcessAllResultsOnCourse {
			get {
                CombinedEventClassConfig.OverallClassStandardDeviation osd = this.specialScoringMethod as CombinedEventClassConfig.OverallClassStandardDeviation;
				return osd != null && osd.UseCourseResults;
			}
		}

		/// <summary>
		/// Needs a representative course; the decision for its result method is left to
		/// ResultMethodHelper.
		/// </summary>
		public bool CanDoTimeBehind {
		    get {
			    return CourseForRepresentation != null && ResultMethodHelper.CanDoTimeBehind(CourseForRepresentation.ResultMethod);
		    }
	    }

		/// <summary>
		/// Like the properties above, this is false whenever CourseForRepresentation is null.
		/// </summary>
		public bool TotalTimeColumnApplies {
		    get {
			    if (CourseForRepresentation == null) return false;
                // even if can't do time behind (in Points)

                switch (CourseForRepresentation.ResultMethod) {
                    case ResultMethod.Time:
                        return false; // this functionality should be incorporated in the scoring with comment of initial (not Marshall started) time
                                      // e.g. "last but 1"
                    case ResultMethod.Points:
					    // Seems to work OK either way, but might as well show time if possible
					    return CourseForRepresentation.PointsOptions.DrawResolution == CourseConfig.PointsDrawResolution.Time;
				    default:
                        return true; // Score-O
                }
            }
        }

	    /// <summary>
	    /// The last detail's course stands for the whole class, and only under plain scoring. Any
	    /// special scoring method, no details, or a last detail without a course class gives null,
	    /// which the display properties above treat as their fallback.
	    /// </summary>
	    public Course CourseForRepresentation {
		    get {
			    if (this.specialScoringMethod == null && this.EventDetails.Length > 0 && this.EventDetails[this.EventDetails.Length - 1].CourseClass != null) {
                    return this.EventDetails[this.EventDetails.Length - 1].CourseClass.CourseDetails;
                }
                return null;
            }
        }

        /// <summary>
        /// With no event list in the config, results exist for any combined event that is not a
        /// single event. Otherwise eventNumber is the length of the array PreviousEvents returns
        /// for this event, and results are available only when some configured Event has that
        /// EventNumber. A config with an Events element but no Event entries gives false.
        /// </summary>
        public static bool CombinedResultsAvailable(Event eventObj) {
            if (eventObj.CombinedEvent.ClassConfig == null
                || eventObj.CombinedEvent.ClassConfig.Events == null) {
                return (!eventObj.CombinedEvent.IsSingleEvent);
            }

            int eventNumber = eventObj.CombinedEvent.PreviousEvents(eventObj, true).Length;

            if (eventObj.CombinedEvent.ClassConfig.Events.Event == null) {
                return false; // the single event event
            }

            foreach (CombinedEventClassConfig.CombinedEventClassConfigEventsEvent config in eventObj.CombinedEvent.ClassConfig.Events.Event) {
                if (config.EventNumber == eventNumber) return true;
            }

            return false;
        }

        /// <summary>
        /// Runs GetEvents in results mode, so config entries whose event cannot be found are
        /// skipped without error, and any warnings GetEvents collects are discarded.
        /// </summary>
        public static CombinedEventEventForResults[] GetEventsForResults(Event eventUpTo) {
            return CombinedEventClass.GetEvents(eventUpTo, true).ReturnValue;
        }
        
        /// <summary>
        /// Without an event list in the config, every event PreviousEvents returns is used in that
        /// order, with a warning for each non-relay event that uses more than one course per entry.
        /// With a list, the config's order wins and events are matched on CombinedEventOrder.
        /// eventIndex grows only for matches, so if configured numbers 1, 3 and 4 find events 1 and
        /// 4, those get indexes 0 and 1. Unmatched numbers become errors only when not building
        /// results.
        /// </summary>
        static ReturnValueWithErrors<CombinedEventEventForResults> GetEvents(Event eventUpTo, bool forResults) {
            // If config is present it will be very similar to GetCoursesClassesInternal

            List<CombinedEventEventForResults> combinedEventClasses = new List<CombinedEventEventForResults>();
            
            var errors = new List<string>();

            Event[] e = eventUpTo.CombinedEvent.PreviousEvents(eventUpTo, true);

            int eventIndex = 0;

            if (eventUpTo.CombinedEvent.ClassConfig == null
                || eventUpTo.CombinedEvent.ClassConfig.Events == null) {
                foreach (Event eventObj in e) {
                    if (eventObj.MaximumCoursesPerEntryToUse > 1 && !eventObj.IsRelay) errors.Add(eventObj.Name + " has multiple courses per entry - config is advised.");
                    combinedEventClasses.Add(new CombinedEventEventForResults(eventObj, eventIndex++, null));
                }
            } else {
                if (eventUpTo.CombinedEvent.ClassConfig.Events.Event != null) {
                    // If the config exists then there is no inferred multiple access
                    foreach (CombinedEventClassConfig.CombinedEventClassConfigEventsEvent configEvent in eventUpTo.CombinedEvent.ClassConfig.Events.Event) {
                        Event foundEvent = Array.Find(e, (Event eventObj) => {
                            return eventObj.CombinedEventOrder == configEvent.EventNumber;
                        });
                        if (foundEvent != null) {
                            combinedEventClasses.Add(new CombinedEventEventForResults(foundEvent, eventIndex++, configEvent.TitleOverride));
                        } else {
                            if (!forResults) { // If only getting results up to an event, we wn't have the final export, so we don't know every event id
                                errors.Add("Cannot find event number " + configEvent.EventNumber.ToString());
                            }
                        }
                    }
                }
            }
            
            return new ReturnValueWithErrors<CombinedEventEventForResults>(combinedEventClasses.ToArray(), errors.ToArray());
        }

        /// <summary>
        /// Entries use the last event of the combined event as the upper bound, in non-results
        /// mode, so config classes marked NoResults and events with IncludeEvent off are still
        /// kept.
        /// </summary>
        public static ReturnValueWithErrors<CombinedEventClass> GetCoursesClassesForEntries(CombinedEvent combinedEvent, bool courseBased) {
            // We could do different ones for different events (sorted from the end (i.e. longest)
            return GetCoursesClassesInternal(combinedEvent.Events[combinedEvent.Events.Length - 1], courseBased, false);
		}

        /// <summary>
        /// Results run up to the given event; classes marked NoResults and events with IncludeEvent
        /// off are left out.
        /// </summary>
        public static ReturnValueWithErrors<CombinedEventClass> GetCoursesClassesForResults(Event eventUpTo, bool courseBased) {
			return GetCoursesClassesInternal(eventUpTo, courseBased, true);
		}

        /// <summary>
        /// Errors start with the config's own errors, then those from GetEvents, then one for each
        /// missing course or class.
        /// </summary>
        private static ReturnValueWithErrors<CombinedEventClass> GetCoursesClassesInternal(Event eventUpTo, bool courseBased, bool forResults) {
            List<CombinedEventClass> combinedEventClasses = new List<CombinedEventClass>();

            List<string> errors = new List<string>();
			errors.AddRange(eventUpTo.CombinedEvent.ClassConfigErrors);

			ReturnValueWithErrors<CombinedEventEventForResults> eventsPromise = GetEvents(eventUpTo, forResults);
			errors.AddRange(eventsPromise.Errors);

            // Code to work out which classes show in the lists
			List<string> classesNotDoneYet = new List<string>();
			// Automatic classes are built when there is no config, no OverallClass list, or
			// AddAutomaticOverallClasses is set; when there are no events at all, none are built.
			if (eventUpTo.CombinedEvent.ClassConfig == null || eventUpTo.CombinedEvent.ClassConfig.OverallClass == null || eventUpTo.CombinedEvent.ClassConfig.AddAutomaticOverallClasses) {
		        if (eventsPromise.ReturnValue.Length > 0) {
					// Use the first event (because it should have most courses/classes) to deduce the ones that should be used
			        var courses = Course.GetCoursesForEvent(eventsPromise.ReturnValue[0].Event);

					ICourseClass[] courseClasses;
					if (courseBased) {
						courseClasses = courses;
					}
					else {
						courseClasses = Class.GetClassesForEventFast(eventsPromise.ReturnValue[0].Event, courses);
					}

					// The first event's courses or classes seed the list. An OverallClass with the
					// same name and CourseBased setting takes the place of the plain entry, and
					// when building results a NoResults one leaves nothing in its place.
					foreach (ICourseClass courseClass in courseClasses) {
						CombinedCourseClassType combinedCourseClassType;
						if (courseBased) {
							combinedCourseClassType = CombinedCourseClassType.Course;
						} else if ((courseClass as Class).ShouldPrintClassName) {
							combinedCourseClassType = CombinedCourseClassType.Class;
						} else {
							combinedCourseClassType = CombinedCourseClassType.ClassSameAsCourse;
						}

						// Check to see whether this class/course based should have a special overall class, i.e. Marks5ToGoEasyRules
						bool plainStandard = true;

						if (eventUpTo.CombinedEvent.ClassConfig != null && eventUpTo.CombinedEvent.ClassConfig.OverallClass != null) {
							foreach (CombinedEventClassConfig.OverallClass overallClass in eventUpTo.CombinedEvent.ClassConfig.OverallClass) {
								if (overallClass.Name == courseClass.Name && overallClass.CourseBased == courseBased) {
                                    // plainStandard is cleared even when a NoResults class is
                                    // skipped, so no plain fallback appears in its place.
                                    if (!overallClass.NoResults || !forResults) {
                                        combinedEventClasses.Add(new CombinedEventClass(eventUpTo.CombinedEvent, eventsPromise.ReturnValue, overallClass.Name, combinedCourseClassType, forResults, overallClass));
                                    }
                                    plainStandard = false;
								}
							}
						}

						if (plainStandard) {
							combinedEventClasses.Add(new CombinedEventClass(eventUpTo.CombinedEvent, eventsPromise.ReturnValue, courseClass.Name, combinedCourseClassType, forResults, null));
						}

						// Recorded whether or not a config entry matched, so the next pass does
						// not add the same name again.
						classesNotDoneYet.Add(courseClass.Name);
					}
				}
			}

			// Are there any combined classes that don't exist that are specified in the config (e.g. made up overall class)
			if (eventUpTo.CombinedEvent.ClassConfig != null && eventUpTo.CombinedEvent.ClassConfig.OverallClass != null) {
				foreach (CombinedEventClassConfig.OverallClass overallClass in eventUpTo.CombinedEvent.ClassConfig.OverallClass) {
					// Config-only classes get the Course or Class type from courseBased, never
					// ClassSameAsCourse.
					if (overallClass.CourseBased == courseBased && !classesNotDoneYet.Contains(overallClass.Name)) {
                        if (!overallClass.NoResults || !forResults) {
                            combinedEventClasses.Add(new CombinedEventClass(eventUpTo.CombinedEvent, eventsPromise.ReturnValue, overallClass.Name, courseBased ? CombinedCourseClassType.Course : CombinedCourseClassType.Class, forResults, overallClass));
                        }
                    }
                }
			}

			// Remove any combined classes that have incomplete events (e.g. results are not yet available)
			foreach (CombinedEventClass combinedEventClass in combinedEventClasses.ToArray()) {
				// The loop runs over a copy, so the list can be changed inside it. Every missing
				// event is reported, not only the first: a class absent from two events gives two
				// errors and is then removed.
				bool allFine = true;
				foreach (CombinedEventClass.CombinedEventClassEventDetail eventDetail in combinedEventClass.EventDetails) {
					if (eventDetail.CourseClass == null) {
						errors.Add("Cannot find course/class for " + combinedEventClass.Name + " " + eventDetail.EventTitle);
						allFine = false;
					}
				}
				if (!allFine) {
					// Remove each event where there is no class
					combinedEventClasses.Remove(combinedEventClass);
				}
			}

			return new ReturnValueWithErrors<CombinedEventClass>(combinedEventClasses.ToArray(), errors.ToArray());
		}

		/// <summary>
		/// True if any class has the Class type; ClassSameAsCourse entries do not count.
		/// </summary>
		public static bool AnyTrueClasses(CombinedEventClass[] classes) {
			foreach (CombinedEventClass clss in classes) {
				if (clss.TrueClass) return true;
			}
			return false;
		}

        /// <summary>
        /// Copies the scoring options from config when one is given; without config the class uses
        /// plain scoring and counts every detail.
        /// </summary>
        private CombinedEventClass(CombinedEvent combinedEvent, CombinedEventEventForResults[] events, string name, CombinedCourseClassType combinedCourseClassType, bool forResults, CombinedEventClassConfig.OverallClass config) {
            this.combinedEvent = combinedEvent;
            this.name = name;
            this.combinedCourseClassType = combinedCourseClassType;
            this.forResults = forResults;
            if (config != null) {
                this.specialScoringMethod = config.Item;
                this.eventsToCount = config.EventsToCount;
                this.includeCombinedAfterEveryEvent = config.IncludeCombinedAfterEveryEvent;
                if (config.Item is CombinedEventClassConfig.OverallClassComplexScoringTotal) {
                    this.complexScoringTotalFormat = (config.Item as CombinedEventClassConfig.OverallClassComplexScoringTotal).Format;
                }
            }
            // Now work out the best event and course/class for each event
            var details = new List<CombinedEventClassEventDetail>();
			var includeShowImprovement = new List<bool>();
            for (int i = 0; i < events.Length; i++) {
				string eventColumnName = name; // Default to the class name
                bool includeEvent = true;
                bool doNotDisplayIfDropped = false;
                bool showPositionImprovementFrom = false;

                // EventCourseClass entries apply by position, and events beyond the list use the
                // class's own name and are included. For example, with three events and two
                // entries, the third event is looked up by the class name.
                if (config != null && config.EventCourseClass != null && config.EventCourseClass.Length > i) {
					eventColumnName = config.EventCourseClass[i].Name;
					includeEvent = config.EventCourseClass[i].IncludeEvent;
					doNotDisplayIfDropped = config.EventCourseClass[i].ExcludeIfNotCompeted;
					showPositionImprovementFrom = config.EventCourseClass[i].ShowPositionImprovementFrom;
                }

				if (!forResults || includeEvent) { // If not for results then we can't getCoursesClasses as all courses/classes don't exist
					ICourseClass courseClass;
					if (combinedCourseClassType == CombinedCourseClassType.Course) {
						courseClass = Course.GetByName(events[i].Event, eventColumnName);
					}
					else {
						courseClass = Class.GetByName(events[i].Event, eventColumnName);
					}

					// A name that is not found leaves courseClass null; the detail is still added,
					// and GetCoursesClassesInternal later removes the class.
					details.Add(new CombinedEventClassEventDetail(events[i], courseClass, doNotDisplayIfDropped));
					// Kept in step with details so each flag shares its detail's index.
					includeShowImprovement.Add(showPositionImprovementFrom);
				}
            }
            this.eventDetails = details.ToArray();

			// From end for preference, pick out the later one
			for (int i = details.Count - 2; i >= 0; i--) {
				// The search starts one before the last detail, so the last detail is never the
				// reference. With flags on details 0 and 2 of four, the pointer becomes 2, and a
				// flag only on detail 3 leaves it null.
				if (includeShowImprovement[i]) {
					this.showPositionImprovementFromEventPtr = i;
					break;
				}
			}
        }

		/// <summary>
		/// Any CombinedEventClass goes to the typed Equals; other objects fall back to
		/// object.Equals.
		/// </summary>
		public override bool Equals(object obj) {
            if (obj is CombinedEventClass) {
                return this.Equals(obj as CombinedEventClass);
            }
            return base.Equals(obj);
        }

        public bool Equals(CombinedEventClass other) {
            return other.Name == this.Name && other.CourseBased == this.CourseBased;
        }

        /// <summary>
        /// Built from the same two values Equals compares, so equal classes hash alike.
        /// </summary>
        public override int GetHashCode() {
            return this.Name.GetHashCode() ^ this.CourseBased.GetHashCode();
        }

        public override string ToString() {
            return this.Name;
        }
    }
}
