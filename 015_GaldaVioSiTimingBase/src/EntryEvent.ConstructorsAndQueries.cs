/*
 * Builds the per-event entry record and holds the static queries that load, count and filter these
 * records. The internal constructor that takes only an event declares every column field and
 * index. The other constructors chain to it and then attach either an entry or a relay team
 * position. Most queries create a throwaway prototype instance only to get table and column names
 * for SqlBuilder, then load rows through GetDataSet, CountQuery or single-field queries. Several
 * loaders stamp each loaded record with objects the caller already holds, such as the class, relay
 * team or stored-result cache, through factory lambdas or a post-load delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.Base;
using System.Web;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase.EligibilityConfig;

namespace GaldaVio.SiTimingBase
{
	public partial class EntryEvent : ManualValueTable, IResultWithTimeBehind<EntryEvent.EntryEventResultsOptions>, IResultWithTopN<EntryEvent.EntryEventResultsOptions>, IResult<EntryEvent.EntryEventResultsOptions>, IGotEntry, IEntryEventForCalculatedResult
	{
		private Dictionary<StoredSplit, LegTimeHelper.LegTimeBase> legTimesLinear = new Dictionary<StoredSplit, LegTimeHelper.LegTimeBase>();

		private Dictionary<StoredSplit, LegTimeHelper.LegTime> legTimesFreeOrder = new Dictionary<StoredSplit, LegTimeHelper.LegTime>();

		private Dictionary<StoredSplit, SplitTotalTime> splitTotalTimes = new Dictionary<StoredSplit, SplitTotalTime>();

		private Dictionary<StoredSplit, Lap> lapsForPositions = new Dictionary<StoredSplit, Lap>();

		private StoredResult3? result = null;

		private Dictionary<string, DisciplineTotal> disciplineTotals = new Dictionary<string, DisciplineTotal>();

		private StoredResult3? coordinatedResultToSave = null;

		private StoredResultAt? resultFinalCached = null;

		/// <summary>
		/// Interim results are cached separately for each InterimResultSettings value, and the key
		/// type's equality decides whether two settings values share an entry.
		/// </summary>
		private Dictionary<InterimResultSettings, StoredResultAt> resultAtCached = new Dictionary<InterimResultSettings, StoredResultAt>();

		/// <summary>
		/// Every other constructor and every query prototype goes through here, so each instance
		/// has the full field set and its eventId already set to this event's ID. Old names and
		/// PatchNumberCreated values are passed to the data layer alongside the current names, so
		/// changing them changes how existing columns are matched.
		/// </summary>
		internal EntryEvent(Event eventObj) : base(eventObj.Database, eventObj, "EntryEvent")
		{
			this.eventObj = eventObj;
			SetOldTableName("EntryStage", 163);
			retiredFields = new RetiredFields(this);

			eventId = new DataFieldGuid(this, "EventID", eventObj);
			eventId.SetOldName("StageID", 165);
			eventId.Value = eventObj.ID;
			entryId = new DataFieldGuid(this, "EntryID", new Entry(eventObj.CombinedEvent));
			classId = new DataFieldGuidNullable(this, "ClassID", new Class(eventObj), false);
			relayTeamId = new DataFieldGuidNullable(this, "RelayTeamID", new RelayTeam(eventObj), false);
			relayLegNumber = new DataFieldIntNullable(this, "RelayLegNumber", false);
			relayLegNumber.SetOldName("LapNumber", 367);
			disqManual = new DataFieldBoolean(this, "DisqManual", false, false);
			startTimePref = new DataFieldIntNullable(this, "StartTimePref", false);
			seeded = new DataFieldBoolean(this, "Seeded", false, false);
			CreateBibNumberFields();
			bibNumberColour.PatchNumberCreated = 360;
			safetyComment = new DataFieldStringNullable(this, "SafetyComment", SafetyCommentLength, false);
			smsSentUpToControl = new DataFieldIntNullable(this, "SMSSentUpToControl", false);
			gotResult = new DataFieldInt(this, "GotResult", 0, true);
			resultSerialised = new DataFieldImageNullable(this, "ResultSerialised", true);
			relayParallelNumber = new DataFieldIntNullable(this, "RelayParallelNumber", false);
			relayParallelNumber.SetOldName("MemberNoOnLap", 368);
			resultId = new DataFieldGuidNullable(this, "ResultId", null, true);
			competitive = new DataFieldInt(this, "Competitive", CompetitiveHelper.CompetitiveAll, false);
			CreateManualValuesField();
			allReturnedOrLostBroken = new DataFieldBoolean(this, "AllReturnedOrLostBroken", false, true);
			resultCalculationError = new DataFieldInt(this, "ResultCalculationError", 0, true);
			notDownloadedCount = new DataFieldInt(this, "NotDownloadedCount", -1, true);
			notDownloadedCount.PatchNumberCreated = 238;
			allocatedStartTime = new DataFieldTimeNullable(this, "AllocatedStartTime", false);
			allocatedStartTime.PatchNumberCreated = 329;
			lastDownload = new DataFieldTimeNullable(this, "LastDownload", true);
			lastDownload.PatchNumberCreated = 329;
			entryOrder = new DataFieldInt(this, "EntryOrder", 1, false);
			entryOrder.PatchNumberCreated = 384;
			anyData = new DataFieldBoolean(this, "AnyData", false, true);
			anyData.PatchNumberCreated = 391;

			// index4 spans relay team, leg number and parallel number together, covering one
			// position within a team.
			index1 = new DataIndex(this, 1, true, new DataField[] { eventId });
			index2 = new DataIndex(this, 2, true, new DataField[] { entryId });
			index3 = new DataIndex(this, 3, true, new DataField[] { classId });
			index4 = new DataIndex(this, 4, true, new DataField[] { relayTeamId, relayLegNumber, relayParallelNumber });
		}

		/// <summary>
		/// Chains to the event constructor for the fields, then links the entry using the order
		/// carried in the key.
		/// </summary>
		public EntryEvent(Entry entry, EntryEventKey key) : this(key.Event)
		{
			SetEntry(entry, key.EntryOrder);
		}

		/// <summary>
		/// Stores both the team's ID in the column and the object itself in relayTeam, then the leg
		/// and parallel numbers; no entry is linked here.
		/// </summary>
		internal EntryEvent(RelayTeam relayTeam, RelayClass.LegAndParallelNumber legAndParallelNumber) : this(relayTeam.Event)
		{
			relayTeamId.Value = relayTeam.ID;
			this.relayTeam = relayTeam;
			relayLegNumber.Value = legAndParallelNumber.LegNumber;
			relayParallelNumber.Value = legAndParallelNumber.ParallelNumber;
		}

		protected override bool ShouldRestoreRecord()
		{
			// A skeleton restore of the combined event skips every entry-event record, whatever
			// the base class would decide.
			if (this.Event.CombinedEvent.SkeletonRestore) return false;
			return base.ShouldRestoreRecord();
		}

		public override DataCollection[] Collections
		{
			get
			{
				// A fresh list is built on each read. The SiCard collection gets a factory that
				// parents new cards to this record, the current card list, and an ID lookup that
				// scans linearly and returns null when nothing matches. Retired-field collections
				// follow it.
				List<DataCollection> collectionsList = new List<DataCollection>();
				collectionsList.Add(new DataCollection(
					() => new SiCard(this),
					() => SiCards,
					(Guid id) =>
					{
						foreach (SiCard card in SiCards)
						{
							if (card.ID == id) return card;
						}
						return null;
					}));
				collectionsList.AddRange(retiredFields.Collections);
				return collectionsList.ToArray();
			}
		}

		/// <summary>
		/// Keeps input order. With disq null only ShouldAppearInResults decides. With disq true
		/// only disqualified results are kept, and with false only non-disqualified ones.
		/// </summary>
		public static EntryEvent[] FilterThoseWithResult(EntryEvent[] input, bool isInterim, bool? disq = null)
		{
			List<EntryEvent> entriesList = new List<EntryEvent>();
			foreach (EntryEvent entryEvent in input)
			{
				if (entryEvent.ShouldAppearInResults(isInterim))
				{
					if (!disq.HasValue || entryEvent.Result.Disq == disq.Value)
					{
						entriesList.Add(entryEvent);
					}
				}
			}

			return entriesList.ToArray();
		}

		/// <summary>
		/// Keeps, in input order, exactly the entries whose Entry.GetEligibility(field) returns
		/// true.
		/// </summary>
		public static EntryEvent[] FilterEntriesForNonEligible(EntryEvent[] input, EligibilityConfig.EligibilityField field)
		{
			List<EntryEvent> entryEventsList = new List<EntryEvent>();
			foreach (EntryEvent entryEvent in input)
			{
				if (entryEvent.Entry.GetEligibility(field)) entryEventsList.Add(entryEvent);
			}
			return entryEventsList.ToArray();
		}

		/// <summary>
		/// Picks entries with result data whose last split update carries a time of day. An entry
		/// is skipped when its messages already reached that split's control. The list is sorted
		/// earliest time first.
		/// </summary>
		public static EntryEvent[] GetLiveEventUpdatesToSend(Event eventObj)
		{
			List<EntryEvent> entriesList = new List<EntryEvent>();
			foreach (EntryEvent entryEvent in GetAllEntriesOnEvent(eventObj))
			{
				if (entryEvent.GotResultData)
				{
					StoredSplit? lastSplitUpdate = entryEvent.Result.LastSplitUpdate;
					if (lastSplitUpdate.HasValue)
					{
						TimeSpan? timeOfDay = lastSplitUpdate.Value.TimeOfDay;
						if (timeOfDay.HasValue)
						{
							int? sMSSentUpToControl = entryEvent.SMSSentUpToControl;
							if (sMSSentUpToControl.HasValue)
							{
								int? courseControlNumber = lastSplitUpdate.Value.CourseControlNumber;
								// The non-short-circuit & still gives false when the control
								// number is null, so a split with no control number is always
								// sent. For example, with messages sent up to 5, a last split at
								// control 5 is skipped, while one at 6 is kept.
								if (courseControlNumber.GetValueOrDefault() <= entryEvent.SMSSentUpToControl.Value & courseControlNumber.HasValue)
								{
									continue;
								}
							}
							entriesList.Add(entryEvent);
						}
					}
				}
			}
			EntryEvent[] array = entriesList.ToArray();
			// Reading .Value directly relies on the filter above having admitted only entries
			// whose last split update and time of day were both present.
			Array.Sort(array, (EntryEvent x, EntryEvent y) => x.Result.LastSplitUpdate.Value.TimeOfDay.Value.CompareTo(y.Result.LastSplitUpdate.Value.TimeOfDay.Value));
			return array;
		}

		/// <summary>
		/// The SQL join narrows the load to entries in this event that have a lost or broken card.
		/// Each loaded entry's cards are then checked again in memory, and only cards still flagged
		/// lost or broken with no returned time are kept.
		/// </summary>
		public static SiCard[] GetLostCardEntries(Event eventObj)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent eventEventPrototype = new EntryEvent(eventObj);
			SiCard.SiCardPrototype siCardPrototype = new SiCard.SiCardPrototype(eventEventPrototype);

			sqlQuery.Append("SELECT " +
				SqlFieldList(new DataTable[] { eventEventPrototype, siCardPrototype.Prototype }) +
				" FROM " + eventEventPrototype.TableName);
			sqlQuery.Append(" INNER JOIN " + siCardPrototype.Prototype.TableName +
				" ON " + siCardPrototype.EntryEventId.SqlJoinOn);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(eventEventPrototype.eventId, eventObj.ID);
			sqlQuery.Append(" AND ");
			sqlQuery.AddWhereEquals(siCardPrototype.CardLostOrBroken, true);

			EntryEvent[] entryEvents = GetDataSet(eventObj.Database, sqlQuery, () => new EntryEvent(eventObj));
			List<SiCard> cardsList = new List<SiCard>();

			foreach (EntryEvent entryEvent in entryEvents)
			{
				foreach (SiCard card in entryEvent.SiCards)
				{
					if (card.CardLostBroken)
					{
						if (!card.ReturnedTime.HasValue)
						{
							cardsList.Add(card);
						}
					}
				}
			}

			return cardsList.ToArray();
		}

		//If events have competitors added in, check the start time that they've added isn't already allocated to a competitor
		public static bool ValidateStartTimeUniqueCourse(Class classObj, TimeSpan? startTime, EntryEvent existingEntry)
		{
			// No class means no course to clash on, so the time is accepted.
			if (classObj == null) return true;
			return ValidateStartTimeUniqueCourse(classObj.Course, startTime, existingEntry);
		}

		public static bool ValidateStartTimeUniqueCourse(Course course, TimeSpan? startTime, EntryEvent existingEntry)
		{
			// Passes without a query when there is no course, no start time, or no start control
			// requiring unique allocated times. It also passes when the entry being edited has all
			// cards returned or lost/broken, or is being restored.
			if (course == null) return true;
			if (!startTime.HasValue) return true;
			if (!course.GotStartControlWithAllocatedUnique) return true;
			if (existingEntry != null && (existingEntry.AllReturnedOrLostBroken || existingEntry.IsRestoring)) return true;

			// Finds entries in this event whose class uses this course and whose allocated start
			// time equals the one proposed.
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent eventEventPrototype = new EntryEvent(course.Event);
			Class.ClassPrototype classPrototype = new Class.ClassPrototype(course.Event);

			sqlQuery.AddSimpleSelect(eventEventPrototype);
			sqlQuery.Append(" INNER JOIN " + classPrototype.Prototype.TableName +
				" ON " + eventEventPrototype.classId.SqlJoinOn);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(eventEventPrototype.eventId, course.Event.ID);
			sqlQuery.Append(" AND ");
			sqlQuery.AddWhereEquals(classPrototype.CourseId, course.ID);
			sqlQuery.Append(" AND ");
			sqlQuery.AddWhereEquals(eventEventPrototype.allocatedStartTime, startTime);

			bool existingAtThatStartTime = false;
			// Starts true so the result stays true unless some other entry at that time still has
			// a card out.
			bool existingReturnedOrLostBroken = true;
			foreach (EntryEvent entryEvent in GetDataSet(course.Database, sqlQuery, () => new EntryEvent(course.Event)))
			{
				// The entry being edited is compared with != and ignored, so re-saving its own
				// time is not a clash.
				if (entryEvent != existingEntry)
				{
					existingAtThatStartTime = true;
					if (!entryEvent.AllReturnedOrLostBroken)
					{
						existingReturnedOrLostBroken = false;
					}
				}
			}

			// A clash at the same start time is accepted only if every other entry at that time has
			// all cards returned or lost/broken.
			if (existingAtThatStartTime) return existingReturnedOrLostBroken;
			return true;
		}

		/// <summary>
		/// Combines per-event limits into the earliest first start or the latest last start, and
		/// skips events with no limit. For example, with firstStart and limits 09:00, none and
		/// 08:30, the result is 08:30. No limits at all gives null.
		/// </summary>
		public static TimeSpan? GetStartTimeLimit(Event[] events, bool firstStart)
		{
			TimeSpan? result = null;
			foreach (Event eventObj in events)
			{
				TimeSpan? limit = GetStartTimeLimit(eventObj, firstStart);
				if (limit.HasValue)
				{
					if (!result.HasValue)
					{
						result = limit;
					}
					else
					{
						if (firstStart)
						{
							if (limit.Value < result.Value) result = limit;
						}
						else
						{
							if (limit.Value > result.Value) result = limit;
						}
					}
				}
			}
			return result;
		}

		//Add functionality used in conjunction with above
		public static TimeSpan? GetStartTimeLimit(Event eventObj, bool firstStart)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent eventEventPrototype = new EntryEvent(eventObj);

			// MIN or MAX is aliased to the field's own name so the single-row reader can load it
			// into the allocatedStartTime field. SQL aggregates ignore NULLs, so an event with no
			// allocated times yields null.
			sqlQuery.Append("SELECT " +
				(firstStart ? "MIN" : "MAX") +
				"(" + eventEventPrototype.allocatedStartTime.SqlName +
				") AS " + eventEventPrototype.allocatedStartTime.Name +
				" FROM " + eventEventPrototype.TableName);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(eventEventPrototype.eventId, eventObj.ID);

			return SingleRowSingleFieldQuery<DataFieldTimeNullable, TimeSpan?>(
				eventObj.Database, sqlQuery, eventEventPrototype.allocatedStartTime,
				(DataFieldTimeNullable field) => field.Value);
		}

		/// <summary>
		/// Runs one class query per class on the course and concatenates the results in class
		/// order, passing the same cache to each.
		/// </summary>
		public static EntryEvent[] GetEntriesByCourse(Course course, Dictionary<Guid, StoredResultCacheItem> storedResultCache = null)
		{
			List<EntryEvent> entryEventsList = new List<EntryEvent>();
			foreach (Class classObj in Class.GetClassesForCourse(course))
			{
				entryEventsList.AddRange(GetEntriesByClass(classObj, storedResultCache));
			}
			return entryEventsList.ToArray();
		}

		public static EntryEvent[] GetEntriesByClass(Class classObj, Dictionary<Guid, StoredResultCacheItem> storedResultCache = null)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent entryEventPrototype = new EntryEvent(classObj.Event);

			sqlQuery.AddSimpleSelect(entryEventPrototype);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(entryEventPrototype.classId, classObj.ID);

			// Every loaded record receives this class object and the same cache dictionary
			// reference.
			return GetDataSet(classObj.Database, sqlQuery,
				() => new EntryEvent(classObj.Event) { classObj = classObj, storedResultCache = storedResultCache });
		}

		public static EntryEvent[] GetEntriesNoClass(Event eventObj)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent entryEventPrototype = new EntryEvent(eventObj);

			sqlQuery.AddSimpleSelect(entryEventPrototype);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(entryEventPrototype.eventId, eventObj.ID);
			sqlQuery.Append(" AND ");
			sqlQuery.AddWhereEquals(entryEventPrototype.classId, null);

			// Matches entries in this event whose class ID is null.
			return GetDataSet(eventObj.Database, sqlQuery,
				() => new EntryEvent(eventObj));
		}

		internal static EntryEvent[] GetForRelayTeam(RelayTeam relayTeam, Class[] possibleClasses, Dictionary<Guid, StoredResultCacheItem> storedResultCache)
		{
			// Dictionary.Add throws if possibleClasses contains two classes with the same ID. A
			// null array leaves the lookup empty.
			Dictionary<Guid, Class> classLookup = new Dictionary<Guid, Class>();
			if (possibleClasses != null)
			{
				foreach (Class classObj in possibleClasses)
				{
					classLookup.Add(classObj.ID, classObj);
				}
			}

			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent entryEventPrototype = new EntryEvent(relayTeam.Event);

			sqlQuery.AddSimpleSelect(entryEventPrototype);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(entryEventPrototype.relayTeamId, relayTeam.ID);

			return GetDataSet(relayTeam.Database, sqlQuery,
				() => new EntryEvent(relayTeam.Event) { relayTeam = relayTeam, storedResultCache = storedResultCache },
				null,
				delegate(EntryEvent entryEvent)
				{
					// Only classes found in the lookup are attached. A loaded entry whose class is
					// absent keeps classObj unset.
					if (entryEvent.classId.Value != null)
					{
						if (classLookup.ContainsKey(entryEvent.classId.Value.Value))
						{
							entryEvent.classObj = classLookup[entryEvent.classId.Value.Value];
						}
					}
				});
		}

		/// <summary>
		/// Returns at the first class with any entry at Data level or above, issuing one count
		/// query per class until then.
		/// </summary>
		public static bool GotResultDataCourse(Course course)
		{
			foreach (Class classObj in Class.GetClassesForCourse(course))
			{
				if (EntryCount(course.Event, classObj, ResultLevel.Data) > 0) return true;
			}
			return false;
		}

		public static int EntryCount(Event eventObj, Class classObj = null, ResultLevel minResultLevel = ResultLevel.NoData)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent entryEventPrototype = new EntryEvent(eventObj);

			sqlQuery.AddCount(entryEventPrototype);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(entryEventPrototype.eventId, eventObj.ID);
			if (classObj != null)
			{
				sqlQuery.Append(" AND ");
				sqlQuery.AddWhereEquals(entryEventPrototype.classId, classObj.ID);
			}
			// NoData adds no condition. Any other level counts rows whose stored gotResult is at
			// least that level, so the filter depends on ResultLevel values rising with
			// completeness.
			if (minResultLevel != ResultLevel.NoData)
			{
				sqlQuery.Append(" AND ");
				sqlQuery.AddWhere(entryEventPrototype.gotResult, minResultLevel, ">=");
			}

			return CountQuery(eventObj.Database, sqlQuery);
		}

		/// <summary>
		/// Returns each distinct non-null category among this event's entries, read through the
		/// join to the entry table.
		/// </summary>
		public static string[] GetCategories(Event eventObj)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent entryEventPrototype = new EntryEvent(eventObj);
			Entry.EntryPrototype entryPrototype = new Entry.EntryPrototype(eventObj.CombinedEvent);

			sqlQuery.Append("SELECT " + entryPrototype.Category.SqlName + " FROM " + entryEventPrototype.TableName);
			sqlQuery.Append(" INNER JOIN " + entryPrototype.Prototype.TableName +
				" ON " + entryEventPrototype.entryId.SqlJoinOn);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(entryEventPrototype.eventId, eventObj.ID);
			sqlQuery.Append(" AND ");
			sqlQuery.AddWhere(entryPrototype.Category, null, "<>");

			sqlQuery.Append(" GROUP BY " + entryPrototype.Category.SqlName); //Improves performance

			return SingleFieldQuery(eventObj.Database, sqlQuery, entryPrototype.Category,
				(DataFieldStringNullable field) => field.Value);
		}

		/// <summary>
		/// Same as the event version, but scoped by class ID instead of event ID.
		/// </summary>
		public static string[] GetCategories(Class classObj)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent entryEventPrototype = new EntryEvent(classObj.Event);
			Entry.EntryPrototype entryPrototype = new Entry.EntryPrototype(classObj.Event.CombinedEvent);

			sqlQuery.Append("SELECT " + entryPrototype.Category.SqlName + " FROM " + entryEventPrototype.TableName);
			sqlQuery.Append(" INNER JOIN " + entryPrototype.Prototype.TableName +
				" ON " + entryEventPrototype.entryId.SqlJoinOn);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(entryEventPrototype.classId, classObj.ID);
			sqlQuery.Append(" AND ");
			sqlQuery.AddWhere(entryPrototype.Category, null, "<>");

			sqlQuery.Append(" GROUP BY " + entryPrototype.Category.SqlName); //Improves performance

			return SingleFieldQuery(classObj.Database, sqlQuery, entryPrototype.Category,
				(DataFieldStringNullable field) => field.Value);
		}

		private static int CompareSiCards(SiCard x, SiCard y)
		{
			// Competitor order decides only when both cards have a competitor. If either lacks
			// one, card numbers decide.
			if (x.Competitor != null && y.Competitor != null)
			{
				int xOrder = x.Competitor.CompetitorOrder;
				return xOrder.CompareTo(y.Competitor.CompetitorOrder);
			}
			else
			{
				return x.CardNumber.CompareTo(y.CardNumber);
			}
		}

		/// <summary>
		/// Checks the serialised result of a single entry with result data. TOP(1) has no ORDER BY,
		/// so which row is checked is not fixed. An event with no such entry passes.
		/// </summary>
		public static bool ValidateResultSerialisation(Event eventObj)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent eventEventPrototype = new EntryEvent(eventObj);

			sqlQuery.Append("SELECT TOP(1) " + SqlFieldList(new DataTable[] { eventEventPrototype }) + " FROM " + eventEventPrototype.TableName);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(eventEventPrototype.eventId, eventObj.ID);
			sqlQuery.Append(" AND ");
			sqlQuery.AddWhere(eventEventPrototype.gotResult, ResultLevel.Data, ">=");

			EntryEvent[] entryEvents = GetDataSet(eventObj.Database, sqlQuery, () => new EntryEvent(eventObj));
			if (entryEvents.Length > 0 && !entryEvents[0].ValidateResultSerialisation())
			{
				return false;
			}

			return true;
		}

		public static bool GotAnyManualValues(Event eventObj)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent entryEventPrototype = new EntryEvent(eventObj);

			// True when at least one entry in the event has a non-null manual values field.
			sqlQuery.AddCount(entryEventPrototype);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(entryEventPrototype.eventId, eventObj.ID);
			sqlQuery.Append(" AND ");
			sqlQuery.AddWhere(entryEventPrototype.manualValues, null, "<>");

			return CountQuery(eventObj.Database, sqlQuery) > 0;
		}

		public static int MaxNumberCoursePerEntry(Event eventObj)
		{
			SqlBuilder sqlQuery = new SqlBuilder();
			EntryEvent entryEventPrototype = new EntryEvent(eventObj);

			//NB Used to work out Number of Courses? and max so can add a course to a modern Entry event, but no entry details entered
			sqlQuery.Append("SELECT MAX(" + entryEventPrototype.entryOrder.SqlName +
				") AS Count FROM " + entryEventPrototype.TableName);
			sqlQuery.Append(" WHERE ");
			sqlQuery.AddWhereEquals(entryEventPrototype.eventId, eventObj.ID);

			// The maximum is read back through CountQuery under the alias Count. entryOrder
			// defaults to 1 for new records.
			return CountQuery(eventObj.Database, sqlQuery);
		}

		public static string BibNumberTypeLabel(Event eventObj, bool forPublic)
		{
			// Relays use a fixed label. Otherwise the event-level, entry and competitor bib types
			// are concatenated in that order.
			if (eventObj.IsRelay) return BibNumberTypeLabelRelay;

			return BibNumberTableBase.BibNumberTypeLabelConcatenate(
				new BibNumberTypeConfig.BibNumberTypeConfig[]
				{
					eventObj.BibNumberTypeEntryEvent,
					eventObj.CombinedEvent.BibNumberTypeEntry,
					eventObj.CombinedEvent.BibNumberTypeCompetitor
				},
				forPublic);
		}

		private static void WipeStoredResults(Event eventObj, DataTransaction transaction)
		{
			// Clears the serialised result on every entry of the event and saves each record
			// inside the caller's transaction.
			foreach (EntryEvent entryEvent in GetAllEntriesOnEvent(eventObj))
			{
				entryEvent.resultSerialised.Value = null;
				entryEvent.Save(transaction, true, false);
			}
		}
	}
}
