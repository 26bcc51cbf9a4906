/*
 * Works out where one entry currently stands at the interim point given by the stored settings,
 * and builds the text that reports it. The public Add methods pick which rankings apply: overall
 * or each category grouping, standard or handicap. Each private overload works out one ranking,
 * finds the entry's position and the current leader, and appends a PositionDetail. The details
 * pile up in a shared list, so calls made one after another add to each other, and the properties
 * at the end join them into text.
 */
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
	public class CurrentPositionDetails
	{
		/// <summary>
		/// Interim settings passed to every results calculation; PositionAt gives an empty string
		/// when they are null.
		/// </summary>
		InterimResultSettings irs;
		/// <summary>
		/// Grows with each qualifying ranking and is never cleared, so a second call for the same
		/// ranking adds a second entry.
		/// </summary>
		List<PositionDetail> positionDetails = new List<PositionDetail>();

		public CurrentPositionDetails(InterimResultSettings irs)
		{
			this.irs = irs;
		}

		string PositionAt
		{
			get
			{
				if (irs == null) return string.Empty;
				return "at " + irs.ControlMasterInterimResultVisit.Legend;
			}
		}

		/// <summary>
		/// With isHandicap false, a class whose type is HandicapOnly is ranked by handicap anyway.
		/// With isHandicap true, a ranking is added only when the type is Standard; for
		/// HandicapOnly the first call has already given the handicap positions.
		/// </summary>
		public void AddCurrentPositionEvent(EntryEvent entryEvent, ICourseClass courseClass, bool isCategory, bool isHandicap, EntryEvent[] entriesCourseClass)
		{
			HandicapTypeHelper.HandicapResultType HaveHandicapResults = HandicapTypeHelper.HandicapResultsApply(courseClass);
			if (!isCategory)
			{
				if (!isHandicap)
				{
					AddCurrentPositionEvent(entryEvent, courseClass, null, (HaveHandicapResults == HandicapTypeHelper.HandicapResultType.HandicapOnly),entriesCourseClass);
				}
				else if (HaveHandicapResults == HandicapTypeHelper.HandicapResultType.Standard)
				{
					AddCurrentPositionEvent(entryEvent, courseClass, null, true,entriesCourseClass);
				}
			}
			else if(entryEvent.Event.CombinedEvent.CategoryResultsType.HasValue && !string.IsNullOrEmpty(entryEvent.Entry.Category))
			{
				// Reached only when category results are set up and the entry has a category; each
				// grouping that includes that category gives its own ranking, so one entry can get
				// several details.
				foreach (CategoryResultsCategories categories in CategoryResultsCategories.GetCategories(entryEvent.Event, entriesCourseClass))
				{
					if (categories.IncludeCategory(entryEvent.Entry.Category))
					{
						if (!isHandicap)
						{
							AddCurrentPositionEvent(entryEvent, courseClass, categories, (HaveHandicapResults == HandicapTypeHelper.HandicapResultType.HandicapOnly),entriesCourseClass);
						}
						else if (HaveHandicapResults == HandicapTypeHelper.HandicapResultType.Standard)
						{
							AddCurrentPositionEvent(entryEvent, courseClass, categories, true,entriesCourseClass);
						}
					}
				}
			}
		}

		/// <summary>
		/// Computes the full ranking for one class or category slice and adds a detail only if the
		/// entry has a classified position in it.
		/// </summary>
		void AddCurrentPositionEvent(EntryEvent entryEvent, ICourseClass courseClass, CategoryResultsCategories categories, bool isHandicap, EntryEvent[] entriesWholeCourseClass)
		{
			Position position = null;
			string currentLeader = null;
			EntryEventResults entryEventResults = EntryEvent.GetResults(courseClass, categories, null, null, isHandicap, false,false, irs, CalcLegPositions.No, false, false, null,false,false,null,false,null, null, CompetitiveFlags.Results, entriesWholeCourseClass);
			StoredResultAt thisStoredResultAt = entryEvent.GetResultAt(entryEventResults.InterimResultSettings);
			// A disqualified or non-competitive entry keeps a null position, so the guard at the
			// end adds nothing for it.
			if (!thisStoredResultAt.Disq && entryEvent.GetCompetitive(CompetitiveFlags.Results))
			{
				foreach (EntryEvent thisEntryEvent in entryEventResults.ReturnValue)
				{
					if (thisEntryEvent == entryEvent)
					{
						position = thisEntryEvent.Position;
						break;
					}
				}
			}

			// The leader is the first entry in the returned order with a result; the break after
			// the switch stops at that one entry.
			foreach (EntryEvent thisEntryEvent in entryEventResults.ReturnValue)
			{
				if (thisEntryEvent.Position != null && thisEntryEvent.Position.GotResult)
				{
					StoredResultAt thisStoredResultAtLeader = thisEntryEvent.GetResultAt(entryEventResults.InterimResultSettings);
					//get winning result
					ResultMethod resultMethod = courseClass.CourseDetails.ResultMethod;
					// For a result method other than these four, currentLeader stays null and the
					// leader text has nothing between its words.
					switch (resultMethod)
					{
						case ResultMethod.Time:
						case ResultMethod.LiveEventMonitor:
							currentLeader = thisEntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, thisStoredResultAtLeader.TotalTime);
							// Live monitoring adds the short control name of the leader's last
							// split, e.g. "1:02:15 at CP5".
							if (resultMethod == ResultMethod.LiveEventMonitor && thisStoredResultAtLeader.LastSplitInterimResults.HasValue)
							{
								currentLeader += " at " + thisStoredResultAtLeader.LastSplitInterimResults.Value.ControlNameShort;
							}
							break;
						case ResultMethod.Points:
							currentLeader = courseClass.CourseDetails.FormatPoints(thisStoredResultAtLeader.FinalScore, true).ToString();
							break;
						case ResultMethod.Laps:
							currentLeader = courseClass.CourseDetails.FormatLaps(thisStoredResultAtLeader.LapsScore) + " laps in " + thisEntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, thisStoredResultAtLeader.TotalTime);
							break;
					}
					break;
				}
			}

			// A zero classified count would print "out of 0", so such rankings are skipped.
			if(position != null && position.GotResult && position.ClassifiedCount > 0)
			{
				// A Course gives courseBased true, which makes the label read "on" the course
				// instead of "in" the class.
				positionDetails.Add(new PositionDetail(courseClass is Course, courseClass.Name, categories, false, isHandicap ? HandicapTypeHelper.HandicapName(courseClass) : null, position, currentLeader));
			}
		}

		/// <summary>
		/// Uses the same choice of rankings as the single-event version and also returns each found
		/// combined result; rankings where the entry has no row are left out of the array.
		/// </summary>
		public CombinedEventResult[] AddCurrentPositionCombinedEvent(Entry entry, CombinedEventClass classObj, bool isCategory, bool isHandicap, bool onlyCompetedAllEvents)
		{
			List<CombinedEventResult> allResults = new List<CombinedEventResult>();

			HandicapTypeHelper.HandicapResultType HaveHandicapResults = HandicapTypeHelper.HandicapResultsApply(classObj);
			if (!isCategory)
			{
				if (!isHandicap)
				{
					CommonFunctions.AddToListIfNotNull(allResults, AddCurrentPositionCombinedEvent(entry, classObj, null, (HaveHandicapResults == HandicapTypeHelper.HandicapResultType.HandicapOnly), onlyCompetedAllEvents));
				}
				else if (HaveHandicapResults == HandicapTypeHelper.HandicapResultType.Standard)
				{
					CommonFunctions.AddToListIfNotNull(allResults, AddCurrentPositionCombinedEvent(entry, classObj, null, true, onlyCompetedAllEvents));
				}
			}
			else if(entry.CombinedEvent.CategoryResultsType.HasValue && !string.IsNullOrEmpty(entry.Category))
			{
				foreach (CategoryResultsCategories categories in CategoryResultsCategories.GetCategories(classObj))
				{
					if (categories.IncludeCategory(entry.Category))
					{
						if (!isHandicap)
						{
							CommonFunctions.AddToListIfNotNull(allResults, AddCurrentPositionCombinedEvent(entry, classObj, categories, (HaveHandicapResults == HandicapTypeHelper.HandicapResultType.HandicapOnly), onlyCompetedAllEvents));
						}
						else if (HaveHandicapResults == HandicapTypeHelper.HandicapResultType.Standard)
						{
							CommonFunctions.AddToListIfNotNull(allResults, AddCurrentPositionCombinedEvent(entry, classObj, categories, true, onlyCompetedAllEvents));
						}
					}
				}
			}

			return allResults.ToArray();
		}

		CombinedEventResult AddCurrentPositionCombinedEvent(Entry entry, CombinedEventClass classObj, CategoryResultsCategories categories, bool isHandicap, bool onlyCompetedAllEvents)
		{
			CombinedEventResult result = null;
			Position position = null;
			string currentLeader = null;
			// The combined results come from all events of the combined class, limited to
			// completers only when onlyCompetedAllEvents is set.
			CombinedEventResult[] allCombinedEventResults = CombinedEventResult.CalcResults(classObj, categories, null, onlyCompetedAllEvents, isHandicap, null, false, false, irs, null, CompetitiveFlags.Results, null, false).ReturnValue;
			foreach (CombinedEventResult combinedEventResult in allCombinedEventResults)
			{
				if (combinedEventResult.Entry == entry)
				{
					result = combinedEventResult;
					position = combinedEventResult.Position;
					break;
				}
			}

			foreach (CombinedEventResult combinedEventResult in allCombinedEventResults)
			{
				if (combinedEventResult.Position != null && combinedEventResult.Position.GotResult)
				{
					//get winning result
					currentLeader = combinedEventResult.OverallResultDisplay(false, null);
					break;
				}
			}

			// The result is returned even when no detail is added, for example when the entry has
			// a position but no classified result.
			if(position != null && position.GotResult && position.ClassifiedCount > 0)
			{
				positionDetails.Add(new PositionDetail(classObj.CourseBased, classObj.Name, categories, true, isHandicap ? HandicapTypeHelper.HandicapName(classObj) : null, position, currentLeader));
			}

			return result;
		}

		/// <summary>
		/// Fixed snapshot of one ranking, used only to build display text.
		/// </summary>
		public class PositionDetail
		{
			bool courseBased;
			string courseClassName;
			CategoryResultsCategories categories;
			bool isCombinedEvent;
			string handicapName;
			Position position;
			string currentLeader;

			public PositionDetail(bool courseBased, string courseClassName, CategoryResultsCategories categories, bool isCombinedEvent, string handicapName, Position position, string currentLeader)
			{
				this.courseBased = courseBased;
				this.courseClassName = courseClassName;
				this.categories = categories;
				this.isCombinedEvent = isCombinedEvent;
				this.handicapName = handicapName;
				this.position = position;
				this.currentLeader = currentLeader;
			}

			/// <summary>
			/// Example: combined, handicap "Handicap", course-based "Blue", categories labelled
			/// "M40" gives "overall Handicap on Blue in M40"; with shortVersion set it gives
			/// "overall Handicap  in M40".
			/// </summary>
			public string PositionTypeLabel(bool shortVersion)
			{
				string result = string.Empty;
				if (isCombinedEvent) result += "overall ";
				if (!string.IsNullOrEmpty(handicapName)) result += handicapName + " ";
				if (!shortVersion)
				{
					if (courseBased) result += "on ";
					else result += "in ";
					result += courseClassName;
				}
				// A grouping with no categories adds no suffix.
				if (categories != null && categories.Categories.Length > 0)
				{
					result += " in " + categories.Label;
				}

				return result;
			}

			/// <summary>
			/// Takes the owning object to read its interim location, e.g. "You are currently 3rd
			/// out of 12 in M21E at Control 5", where the position text is whatever Position's
			/// ToString gives.
			/// </summary>
			public string PositionString(CurrentPositionDetails currentPositionDetails, bool shortVersion)
			{
				string result = string.Empty;
				if (!shortVersion) result += "You are currently ";
				result += position + " out of " + position.ClassifiedCount + " " + PositionTypeLabel(false);
				if (!shortVersion && !string.IsNullOrEmpty(currentPositionDetails.PositionAt)) result += " " + currentPositionDetails.PositionAt;
				return result;
			}

			public string LeaderString
			{
				get
				{
					return "Current leader " + currentLeader + " " + PositionTypeLabel(false);
				}
			}

			public Position Position
			{
				get
				{
					return position;
				}
			}
		}

		/// <summary>
		/// Returns a fresh array, so callers cannot change the stored list.
		/// </summary>
		public PositionDetail[] AllPositionDetails
		{
			get
			{
				return positionDetails.ToArray();
			}
		}

		public InterimResultSettings InterimResultSettings
		{
			get
			{
				return irs;
			}
		}

		public string PositionStringBasic
		{
			get
			{
				// Joins the short form of each detail with "; ", which is empty when no detail was
				// added.
				return CommonFunctions.GenericJoin("; ", AllPositionDetails, positionDetail => positionDetail.PositionString(this, true));
			}
		}
	}
}
