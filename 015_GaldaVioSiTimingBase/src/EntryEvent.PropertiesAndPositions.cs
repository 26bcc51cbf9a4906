/*
 * Supplies the per-entry, per-event side of the timing record: it loads the stored result (reusing
 * a shared cache when the result ID still matches), re-runs the calculation after restore, and
 * lazily resolves the entry, class, relay team and SI cards from stored IDs. Display helpers build
 * bib numbers, card number lists and a readable result line from those objects. Positions and
 * time-behind values are kept in several slots (overall, category, handicap, activity, stage,
 * discipline total), and an EntryEventResultsOptions value picks the slot for both writing and
 * reading, so SetPosition and GetPosition must branch the same way. GetResultAt and
 * GetCurrentPosition cache their outputs in fields that this code never clears.
 */
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.GPS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
	public partial class EntryEvent : ManualValueTable, IResultWithTimeBehind<EntryEvent.EntryEventResultsOptions>, IResultWithTopN<EntryEvent.EntryEventResultsOptions>, IResult<EntryEvent.EntryEventResultsOptions>, IGotEntry, IEntryEventForCalculatedResult
	{
		/// <summary>
		/// Reuses a cached deserialised result only when the cache holds this record's ID under the
		/// same result ID; otherwise it deserialises the stored text. Example: cache maps ID 5 to
		/// result ID G1 and the record carries G1, so the cached result is used; if the record
		/// carries G2, the stale entry is removed and the result is deserialised and re-added under
		/// G2.
		/// </summary>
		protected override void AfterLoadRecord()
		{
			base.AfterLoadRecord();
			bool useCache = false;
			if (storedResultCache != null)
			{
				if (storedResultCache.ContainsKey(ID))
				{
					// A record without a result ID never matches, so its cache entry is removed.
					if (resultId.Value.HasValue && resultId.Value.Value == storedResultCache[ID].ResultId)
					{
						result = storedResultCache[ID].StoredResult;
						useCache = true;
					}
					else
					{
						// Cached result is out of date
						storedResultCache.Remove(ID);
					}
				}
			}
			if (!useCache)
			{
				if (GotResultData)
				{
					try
					{
						// A deserialisation failure is swallowed: result stays null and the flag
						// that ValidateResultSerialisation reports is set, so GetResultAt later
						// throws for this record if it has result data.
						result = StoredResultHelper.Deserialise(resultSerialised.Value);
					}
					catch (Exception)
					{
						result = null;
						resultDeserialisationError = true;
					}
				}
				else
				{
					result = null;
				}
				// Only a successfully deserialised result that has a result ID is cached, so
				// failures are retried on the next load.
				if (storedResultCache != null && resultId.Value != null && result != null)
				{
					storedResultCache.Add(ID, new StoredResultCacheItem(resultId.Value.Value, result.Value));
				}
			}
			// The cache reference is dropped after every load, so a cache assigned beforehand
			// serves only this one record.
			storedResultCache = null;
		}
		protected override void AfterRestoredCollectionsReplication(DataTransaction transaction, string action)
		{
			base.AfterRestoredCollectionsReplication(transaction, action);
			AfterRestoredCollections(transaction);
		}
		/// <summary>
		/// Unlike the replication path, which reuses the caller's transaction, restore opens its
		/// own transaction so the changes Recalc makes are saved.
		/// </summary>
		protected override void AfterRestoredCollectionsRestore(Database.TransactionFailDelegate transactionFail, string action)
		{
			base.AfterRestoredCollectionsRestore(transactionFail, action);
			// Pass in a data transaction change thing so the Recalc munged changes actually get saved
			Database.RunTransaction(AfterRestoredCollections, null, transactionFail);
		}
		/// <summary>
		/// After recalculating, a class that needs complex scoring coordination is registered with
		/// the event so it can be handled once the restore finishes.
		/// </summary>
		private void AfterRestoredCollections(DataTransaction transaction)
		{
			Recalc(transaction);
			if (ResultCalculationError == ResultCalculationErrorType.ComplexScoringCoordinationRequired)
			{
				Event.AddClassNeedsComplexScoringCoordinationOnRestore(Class);
			}
		}
		protected override DataTable ParentObject
		{
			get
			{
				return eventObj;
			}
		}
		public Event Event
		{
			get
			{
				return eventObj;
			}
		}
		/// <summary>
		/// Looked up once from the stored entry ID within the combined event, then held in the
		/// field; SetEntry replaces both together.
		/// </summary>
		public Entry Entry
		{
			get
			{
				if (entry == null)
				{
					entry = GaldaVio.SiTimingBase.Entry.GetByIdFast(Event.CombinedEvent, entryId.Value);
				}
				return entry;
			}
		}
		public int EntryOrder
		{
			get
			{
				return entryOrder.Value;
			}
		}
		public EntryEventKey EntryEventKey
		{
			get
			{
				// Built fresh on every call from the event and the entry order.
				return new EntryEventKey(Event, EntryOrder);
			}
		}
		/// <summary>
		/// Keeps the cached entry object, the stored entry ID and the order in step.
		/// </summary>
		private void SetEntry(Entry value, int entryOrder)
		{
			entry = value;
			entryId.Value = value.ID;
			this.entryOrder.Value = entryOrder;
		}
		/// <summary>
		/// Moves this entry event onto another entry that has the same number of competitors. When
		/// cards belong to specific competitors, the competitor at each index of the old entry is
		/// replaced by the competitor at the same index of the new entry. Example: old [A, B], new
		/// [C, D], and a card held by B ends up held by D.
		/// </summary>
		public void CombineIntoEntry(DataTransaction transaction, Entry newEntry, int newEntryOrder)
		{
			if (Entry.Competitors.Length != newEntry.Competitors.Length)
			{
				throw new ApplicationException("Cannot combine entries if the number of competitors is dissimilar.");
			}
			// Filled in SiCards order; the restore loop below indexes it by card position, so it
			// relies on SiCards sorting the same way both times and on every card's competitor
			// being found in the old entry.
			List<Competitor> allocatedCompetitors = new List<Competitor>();
			if (Event.CombinedEvent.CardAllocation.SpecificCompetitor)
			{
				// we store the competitor in SiCards.
				// So store the competitor.
				foreach (SiCard siCard in SiCards)
				{
					for (int competitor = 0; competitor < Entry.Competitors.Length; ++competitor)
					{
						if (Entry.Competitors[competitor] == siCard.Competitor)
						{
							allocatedCompetitors.Add(newEntry.Competitors[competitor]);
							break;
						}
					}
				}
			}
			// Must come after the mapping above, because Entry returns the new entry from here on.
			SetEntry(newEntry, newEntryOrder);
			if (Event.CombinedEvent.CardAllocation.SpecificCompetitor)
			{
				// Restore the competitor in the SiCard
				for (int siCardIndex = 0; siCardIndex < SiCards.Length; ++siCardIndex)
				{
					SiCards[siCardIndex].Competitor = allocatedCompetitors[siCardIndex];
				}
			}
			// The entry event and then each of its cards are saved in the caller's transaction.
			Save(transaction, false, false);
			foreach (SiCard siCard in SiCards)
			{
				siCard.Save(transaction, false, false);
			}
			return;
		}
		internal void RelayAssignEntry(Entry entryMaster, int entryOrder)
		{
			SetEntry(entryMaster, entryOrder);
		}
		/// <summary>
		/// Loads the class from its stored ID only once; with no class ID the field stays null and
		/// Class returns null.
		/// </summary>
		private void LazyLoadClass()
		{
			if (classObj == null)
			{
				if (classId.Value != null)
				{
					classObj = GaldaVio.SiTimingBase.Class.GetById(eventObj, classId.Value.Value);
					// Note that we don't set the ResultId here to null - otherwise you'd
					// no longer be able to work out what container to get the result from!
				}
			}
		}
		/// <summary>
		/// The setter keeps the stored class ID in step with the object, and setting null clears
		/// both.
		/// </summary>
		public Class Class
		{
			get
			{
				LazyLoadClass();
				return classObj;
			}
			set
			{
				classObj = value;
				if (value == null)
				{
					classId.Value = null;
				}
				else
				{
					classId.Value = value.ID;
				}
			}
		}
		public RelayTeam RelayTeam
		{
			get
			{
				if (relayTeam == null)
				{
					// Reads the stored relay team ID with .Value, so that ID must be set; an empty
					// nullable throws.
					relayTeam = GaldaVio.SiTimingBase.RelayTeam.GetFromEntryEvent(relayTeamId.Value.Value, this);
				}
				return relayTeam;
			}
		}
		public RelayClass.LegAndParallelNumber RelayLegAndParallelNumber
		{
			get
			{
				// Both the leg number and the parallel number must be stored, or .Value throws.
				return new RelayClass.LegAndParallelNumber(relayLegNumber.Value.Value, relayParallelNumber.Value.Value);
			}
		}
		/// <summary>
		/// For relays the leg bib is used. Otherwise bibs from three levels are combined in this
		/// order: this entry event, its entry, then the entry's competitors, which are added only
		/// when there is at least one.
		/// </summary>
		public BibNumberAndColour BibNumberForDisplay(bool forPublic)
		{
			// Key bit of logic in this method is whether the Event is a
			// Relay or not, although there are extra subtleties...
			if (Event.IsRelay)
			{
				return BibNumberRelay;
			}
			List<BibNumberTable[]> bibNumberTableList = new List<BibNumberTable[]>();
			bibNumberTableList.Add(new BibNumberTable[] { this });
			bibNumberTableList.Add(new BibNumberTable[] { Entry });
			if (Entry.Competitors.Length > 0)
			{
				bibNumberTableList.Add(Entry.Competitors);
			}
			return BibNumberTableBase.BibNumberForDisplayConcatenate(bibNumberTableList.ToArray(), forPublic);
		}
		// This property is useful for e.g. Event Editing
		public BibNumberAndColour BibNumberEntryEventOnly
		{
			// Shows only this level's bib: the relay leg bib, this record's own bib when the event
			// defines an entry-event bib type, or no bib.
			get
			{
				if (Event.IsRelay)
				{
					return BibNumberRelay;
				}
				if (Event.BibNumberTypeEntryEvent != null)
				{
					return BibNumberAndColour;
				}
				return GaldaVio.SiTimingBase.BibNumberAndColour.NoBib;
			}
		}
		private BibNumberAndColour BibNumberRelay
		{
			get
			{
				// The leg's colour is stored as an ARGB integer; a missing colour gives a bib with
				// no colour.
				int? colourArgb = RelayTeam.RelayClass.GetLegConfig(RelayLegAndParallelNumber.LegNumber).Colour;
				string value = RelayTeam.RelayClass.BibNumber(RelayTeam.TeamNumber, RelayLegAndParallelNumber);
				return new BibNumberAndColour(value,
					colourArgb.HasValue
					? (Color?)Color.FromArgb(colourArgb.Value)
					: (Color?)null);
			}
		}
		/// <summary>
		/// Checks run in a fixed order. A manual disqualification always counts as no result. With
		/// no interim, activity or stage options, the final result's Disq decides. Interim settings
		/// use the result at that interim, and a commentary ticking view with no result data counts
		/// as no result. Stage options use the stage's Disq. A discipline total never counts as no
		/// result. Otherwise there is no result when GetResultTime returns null.
		/// </summary>
		public bool NoResult(EntryEventResultsOptions resultsOptions)
		{
			// Hack - should really be thinking just about "No result" stuff, but no one ever uses Disq Manual on its own...
			if (DisqManual)
			{
				return true;
			}
			if (resultsOptions.InterimResultSettings == null && resultsOptions.ActivityOptions == null && resultsOptions.StageOptions == null)
			{
				return Result.Disq;
			}
			if (resultsOptions.InterimResultSettings != null)
			{
				if (resultsOptions.CommentaryTickingTime.HasValue && !GotResultData)
				{
					// Hack...
					return true;
				}
				return GetResultAt(resultsOptions.InterimResultSettings).Disq;
			}
			if (resultsOptions.StageOptions != null)
			{
				return StageTimes.Disq(resultsOptions.StageOptions.Key);
			}
			if (!string.IsNullOrEmpty(resultsOptions.DiscipineToTotal))
			{
				// Need to always show disciplines in case of activities
				return false;
			}
			return (GetResultTime(resultsOptions) == null);
		}
		public bool DisqManual
		{
			get
			{
				return disqManual.Value;
			}
			set
			{
				disqManual.Value = value;
			}
		}
		/// <summary>
		/// Holds a set of CompetitiveFlags bits.
		/// </summary>
		public ushort Competitive
		{
			get
			{
				return (ushort)competitive.Value;
			}
			set
			{
				competitive.Value = value;
			}
		}
		public bool GetCompetitive(CompetitiveFlags flag)
		{
			// True when any bit of the flag is set. Example: stored 0b0101 with flag 0b0100 gives
			// true, and flag 0b0110 also gives true, because one shared bit is enough.
			return ((competitive.Value & (ushort)flag) > 0);
		}
		/// <summary>
		/// An entry counts as non-competitive if it fails the requested eligibility field or lacks
		/// the requested competitive flag.
		/// </summary>
		public bool AreNonCompetitive(EntryEventResultsOptions resultsOptions)
		{
			if (resultsOptions.Eligibility != null && !Entry.GetEligibility(resultsOptions.Eligibility.Field))
			{
				return true;
			}
			if (!GetCompetitive(resultsOptions.CompetitiveFlags))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns null if noResult.
		/// </summary>
		public TimeSpan? GetResultTime(EntryEventResultsOptions resultsOptions)
		{
			// Picks the source by options: a live ticking time for commentary at an interim, the
			// activity total, the stage time, or the stored result for the handicap and interim
			// combination. A null from any source means no result.
			ResultForCombination returnValue;
			if (resultsOptions.InterimResultSettings != null && resultsOptions.CommentaryTickingTime != null)
			{
				returnValue = CommentaryData.TickingResult(this, resultsOptions.CommentaryTickingTime, resultsOptions.InterimResultSettings, resultsOptions.IsHandicap);
				if (returnValue == null)
				{
					// Can happen prior to start time.
					return null;
				}
			}
			else if (resultsOptions.ActivityOptions != null)
			{
				return GetActivityTime(resultsOptions.ActivityOptions.Activity).TotalTime;
			}
			else if (resultsOptions.StageOptions != null)
			{
				return StageTimes.TimeTaken(resultsOptions.StageOptions.Key);
			}
			else
			{
				returnValue = ResultForCombination(resultsOptions.IsHandicap, resultsOptions.InterimResultSettings);
				if (returnValue == null)
				{
					return null;
				}
			}
			return returnValue.TotalTime;
		}
		// Allocated as opposed to what the competitor should've actually punched.
		public TimeSpan? AllocatedStartTime
		{
			get
			{
				return allocatedStartTime.Value;
			}
			set
			{
				allocatedStartTime.Value = value;
			}
		}
		public TimeSpan? StartListTime
		{
			get
			{
				// Returns just the time of StartListTimeSource, or null when no source qualifies.
				StoredTimeSource? result = StartListTimeSource;
				if (result != null)
				{
					return result.Value.Time;
				}
				return null;
			}
		}
		public StoredTimeSource? StartListTimeSource
		{
			get
			{
				// With allocated start times, the allocated time is used as is, floored to the
				// display precision and marked as a Punching source. Otherwise the first found
				// source that qualifies for the start list is taken, in the order
				// CalculateCommentaryStartTime returns them. With neither, the result is null.
				StoredTimeSource? result = null;
				// In a sense this a punchless event even if the punching stuff is using "other" database,
				// because it's supposed to be the same as for the Start List.
				// Re NOT using the events precedence here:
				// e.g. MTBO.  If the running out time chosen results is competitors who have punched out to have
				// a different start time to people who havn't
				// (thus more confusion when speaking between people on commentary and the actual event, whether on
				// phone, SMS or whatever.
				if (Event.UseAllocatedStartTimes)
				{
					// We just don't try to calculate anything.
					if (AllocatedStartTime != null)
					{
						result = new StoredTimeSource
						{
							Source = TimePrecedence.Punching,
							Time = TimeFunctions.FloorToLevelRequired(AllocatedStartTime.Value, Event.CombinedEvent.TimeFormat(TimeFormatType.Display)),
							Found = true
						};
					}
				}
				else
				{
					StoredTimeSource[] sts = CalculatedResult.CalculateCommentaryStartTime(this);
					if (sts != null)
					{
						foreach (StoredTimeSource myST in sts)
						{
							if (myST.Found && TimePrecedenceHelper.SourceForStartList(myST.Source))
							{
								result = myST;
								break;
							}
						}
					}
				}
				return result;
			}
		}
		public StartTimePreference? StartTimePref
		{
			get
			{
				// The preference is stored as an integer and cast back to the enum.
				int? pref = startTimePref.Value;
				if (pref != null)
				{
					return (StartTimePreference)startTimePref.Value.Value;
				}
				return null;
			}
			set
			{
				if (value == null)
				{
					startTimePref.Value = null;
				}
				else
				{
					startTimePref.Value = (int)value.Value;
				}
			}
		}
		/// <summary>
		/// Same as StartTimePref, except a missing value is reported as Any.
		/// </summary>
		public StartTimePreference StartTimePrefAssumed
		{
			get
			{
				int? pref = startTimePref.Value;
				if (pref != null)
				{
					return (StartTimePreference)startTimePref.Value.Value;
				}
				return StartTimePreference.Any;
			}
		}
		public bool Seeded
		{
			get
			{
				return seeded.Value;
			}
			set
			{
				seeded.Value = value;
			}
		}
		public string SafetyComment
		{
			get
			{
				return safetyComment.Value;
			}
			set
			{
				safetyComment.Value = value;
			}
		}
		public int? SMSSentUpToControl
		{
			get
			{
				return smsSentUpToControl.Value;
			}
			set
			{
				smsSentUpToControl.Value = value;
			}
		}
		public string Club
		{
			get
			{
				// Relay entries take the club from the team, others from the entry.
				if (Event.IsRelay)
				{
					return RelayTeam.Club;
				}
				return Entry.Club;
			}
		}
		public string Country
		{
			get
			{
				if (Event.IsRelay)
				{
					// Country is always set at the TeamLeader level for relays
					return RelayTeam.Country;
				}
				return Entry.Country;
			}
		}
		/// <summary>
		/// The list is created before the load call, so AddSiCard and RemoveSiCard, which also call
		/// this method, find it non-null and do not start a second load if they run during loading.
		/// </summary>
		private void LazyLoadSiCards()
		{
			if (siCards == null)
			{
				siCards = new List<SiCard>();
				SiCard.GetSiCardsForEntryEvent(this);
			}
		}
		public SiCard[] SiCards
		{
			// Returns a newly sorted copy on every access, so changing the array does not change
			// the stored list.
			get
			{
				LazyLoadSiCards();
				SiCard[] siCardsSorted = siCards.ToArray();
				Array.Sort(siCardsSorted, (x, y) => (CompareSiCards(x, y)));
				return siCardsSorted;
			}
		}
		internal void AddSiCard(SiCard siCard)
		{
			LazyLoadSiCards();
			siCards.Add(siCard);
		}
		internal void RemoveSiCard(SiCard siCard)
		{
			LazyLoadSiCards();
			siCards.Remove(siCard);
		}
		/// <summary>
		/// Gives one display string per card, using "Hire" where no card is known. With per-entry
		/// allocation or more than one card allowed, every card is listed, or a single "Hire" if
		/// there are none. With one card each but not tied to competitors, cards are padded with
		/// "Hire" up to the competitor count: 3 competitors and 1 card give [card, "Hire", "Hire"].
		/// Otherwise there is one entry per competitor, in competitor order.
		/// </summary>
		public string[] CardNumbersForDisplay
		{
			get
			{
				List<string> cardNumbers = new List<string>();
				// Get list of card numbers to show.
				if (Event.CombinedEvent.CardAllocation.PerEntry ||
					!Event.CombinedEvent.CardAllocation.OneOnly)
				{
					// No need to look at Competitors, if not a SpecificCompetitor we know we don't want to show, as
					// also a competitor will only have SiCards if he is a SpecificCompetitor...
					if (SiCards.Length == 0)
					{
						cardNumbers.Add("Hire");
					}
					else
					{
						foreach (SiCard siCard in SiCards)
						{
							cardNumbers.Add(siCard.CardNumber.ToString());
						}
					}
				}
				else if (!Event.CombinedEvent.CardAllocation.SpecificCompetitor)
				{
					foreach (SiCard siCard in SiCards)
					{
						cardNumbers.Add(siCard.CardNumber.ToString());
					}
					while (cardNumbers.Count < Entry.Competitors.Length)
					{
						cardNumbers.Add("Hire");
					}
				}
				else
				{
					foreach (Competitor competitor in Entry.Competitors)
					{
						bool found = false;
						foreach (SiCard siCard in SiCards)
						{
							if (siCard.Competitor == competitor)
							{
								cardNumbers.Add(siCard.CardNumber.ToString());
								found = true;
								break;
							}
						}
						if (!found)
						{
							cardNumbers.Add("Hire");
						}
					}
				}
				return cardNumbers.ToArray();
			}
		}
		/// <summary>
		/// Gives one punch competitor per competitor when cards are tied to specific competitors,
		/// and otherwise one per card.
		/// </summary>
		public PunchCompetitor[] PunchCompetitors
		{
			get
			{
				List<PunchCompetitor> result = new List<PunchCompetitor>();
				if (Event.CombinedEvent.CardAllocation.SpecificCompetitor)
				{
					foreach (Competitor competitor in Entry.Competitors)
					{

						result.Add(new PunchCompetitor(this, competitor));
					}
				}
				else
				{

					foreach (SiCard siCard in SiCards)
					{
						result.Add(new PunchCompetitor(siCard));
					}
				}
				return result.ToArray();
			}
		}
		public bool PartDownloaded
		{
			get
			{
				// True when a download has happened but some cards are still not downloaded.
				return (LastDownload != null && NotDownloadedCount > 0);
			}
		}
		/// <summary>
		/// Does nothing when the combined event has a non-competitive sort order, which matches
		/// GetPosition returning null in that case. The branches must mirror GetPosition:
		/// individual activity and stage results share the main position field, and category takes
		/// precedence over handicap.
		/// </summary>
		public void SetPosition(Position position, EntryEventResultsOptions resultsOptions)
		{
			if (Event.CombinedEvent.NonCompetitiveEventSortOrder == null)
			{
				if (resultsOptions.ActivityOptions != null)
				{
					if (resultsOptions.ActivityOptions.IsIndividualActivityResult)
					{
						this.position = position;
					}
					else
					{
						activityTimes[resultsOptions.ActivityOptions.Activity].Position = position;
					}
				}
				else if (resultsOptions.StageOptions != null)
				{
					if (resultsOptions.StageOptions.IndividualStageResults)
					{
						this.position = position;
					}
					else
					{
						StageTimes.SetPosition(resultsOptions.StageOptions.Key, position);
					}
				}
				else if (!string.IsNullOrEmpty(resultsOptions.DiscipineToTotal))
				{
					GetDisciplineTotal(resultsOptions.DiscipineToTotal).Position = position;
				}
				else
				{
					if (resultsOptions.CategoryIncluded)
					{
						categoryPosition = position;
					}
					else if (resultsOptions.HandicapIncluded)
					{
						handicapPosition = position;
					}
					else
					{
						this.position = position;
					}
				}
			}
		}
		public Position GetPosition(EntryEventResultsOptions resultsOptions)
		{
			if (Event.CombinedEvent.NonCompetitiveEventSortOrder != null)
			{
				// We dont let you request a position on Com Event, since we can have mutliple
				return null;
			}
			if (resultsOptions.ActivityOptions != null)
			{
				if (resultsOptions.ActivityOptions.IsIndividualActivityResult)
				{
					return position;
				}
				// Indexes activityTimes directly, so the activity must already have an entry
				// there.
				return activityTimes[resultsOptions.ActivityOptions.Activity].Position;
			}
			if (resultsOptions.StageOptions != null)
			{
				if (resultsOptions.StageOptions.IndividualStageResults)
				{
					return position;
				}
				return StageTimes.GetPosition(resultsOptions.StageOptions.Key);
			}
			if (!string.IsNullOrEmpty(resultsOptions.DiscipineToTotal))
			{
				return GetDisciplineTotal(resultsOptions.DiscipineToTotal).Position;
			}
			if (resultsOptions.CategoryIncluded)
			{
				return categoryPosition;
			}
			if (resultsOptions.HandicapIncluded)
			{
				return handicapPosition;
			}
			return position;
		}
		public Position Position
		{
			get
			{
				return position;
			}
		}
		public Position CategoryPosition
		{
			get
			{
				return categoryPosition;
			}
		}
		public Position HandicapPosition
		{
			get
			{
				return handicapPosition;
			}
		}
		/// <summary>
		/// Looks in the linear leg times first, then the free-order ones, and returns null if the
		/// split is in neither.
		/// </summary>
		public LegTimeHelper.LegTimeBase GetLegTime(StoredSplit split)
		{
			if (legTimesLinear.ContainsKey(split))
			{
				return legTimesLinear[split];
			}
			if (legTimesFreeOrder.ContainsKey(split))
			{
				return legTimesFreeOrder[split];
			}
			return null;
		}
		public SplitTotalTime GetSplitTotalTime(StoredSplit split)
		{
			if (splitTotalTimes.ContainsKey(split))
			{
				return splitTotalTimes[split];
			}
			return null;
		}
		public Position LapPosition(StoredSplit lapSplit)
		{
			// Indexes the dictionary directly, so a split without a lap entry throws
			// KeyNotFoundException.
			return lapsForPositions[lapSplit].Position;
		}
		/// <summary>
		/// Returns null when there is no class, no result data, or no positions requested by the
		/// print options. Otherwise it fills a CurrentPositionDetails for each requested position
		/// kind, in the event's standard order, and stores it for reuse.
		/// </summary>
		public CurrentPositionDetails GetCurrentPosition(InterimResultSettings irs, bool happyWithCached, SplitsPrintOptions splitsPrintOptionsToUse)
		{
			if (irs != null && irs.IsLatest)
			{
				throw new ArgumentException("Cannot use Latest for Current Position.");
			}
			if (Class == null)
			{
				return null;
			}
			if (!GotResultData)
			{
				return null;
			}
			List<SplitsPrintOptionPosition> positions = new List<SplitsPrintOptionPosition>(SplitsPrintOptionPosition.FromSplitsPrintOptions(Event, splitsPrintOptionsToUse));
			if (positions.Count == 0)
			{
				return null;
			}
			// The stored details are reused only when the caller accepts cached data and they were
			// built for the same interim settings, compared with !=.
			bool useCache = happyWithCached;
			if (currentPosition == null)
			{
				useCache = false;
			}
			else if (currentPosition.InterimResultSettings != irs)
			{
				useCache = false;
			}
			if (!useCache)
			{
				currentPosition = new CurrentPositionDetails(irs);
				// Shared across the loop, so each class's entries are fetched at most once per
				// rebuild.
				EntryEvent[] entrysByClass = null;
				EntryEvent[] entrysInOurCourseClasses = null;
				foreach (SplitsPrintOptionPosition position in SplitsPrintOptionPosition.StandardOrder(Event))
				{
					// Only do all this work if it needs doing.
					if (positions.Contains(position))
					{
						if (!position.IsCombinedEvent)
						{
							if (!position.IsCourse)
							{
								// A class position is added only for classes whose name is
								// printed.
								if (Class.ShouldPrintClassName)
								{
									if (entrysByClass == null)
									{
										entrysByClass = GetEntriesByClass(Class, null);
									}
									currentPosition.AddCurrentPositionEvent(this, Class, position.IsCategory, position.IsHandicap, entrysByClass);
								}
							}
							else
							{
								// Lazy loading optimisation for this whole thing - so we only load all entries for classes if someones
								// actually asking about a position on course which we expect to happen...
								if (entrysInOurCourseClasses == null)
								{
									List<EntryEvent> entrysInOurCourseClassesList = new List<EntryEvent>();
									if (entrysByClass == null)
									{
										// We can still share this.
										entrysByClass = GetEntriesByClass(Class, null);
									}
									entrysInOurCourseClassesList.AddRange(entrysByClass);
									// Course positions compare against every class on the same
									// course; the current class's entries are reused rather than
									// fetched again.
									foreach (Class otherClass in GaldaVio.SiTimingBase.Class.GetClassesForCourse(Class.Course))
									{
										if (otherClass != Class)
										{
											entrysInOurCourseClassesList.AddRange(GetEntriesByClass(otherClass, null));
										}
									}
									entrysInOurCourseClasses = entrysInOurCourseClassesList.ToArray();
								}
								currentPosition.AddCurrentPositionEvent(this, Class.Course, position.IsCategory, position.IsHandicap, entrysInOurCourseClasses);
							}
						}
						else
						{
							// Combined-event positions are calculated only when exactly one class
							// applies.
							CombinedEventClass[] combinedEventClasses = Entry.PossibleClassesForResults(Event, position.IsCourse);
							if (combinedEventClasses.Length == 1)
							{
								CombinedEventResult[] results = currentPosition.AddCurrentPositionCombinedEvent(Entry, combinedEventClasses[0], position.IsCategory, position.IsHandicap, true);
								// The plain class result, with no course, category or handicap, is
								// kept for CombinedEventResultClass, so it is not recalculated
								// there.
								if (!position.IsCourse && !position.IsCategory && !position.IsHandicap && results.Length == 1)
								{
									combinedEventResultClass = results[0];
								}
								// If we need the combinedEventResult object, well, it might be cached...
							}
						}
					}
				}
			}
			return currentPosition;
		}
		public CombinedEventResult CombinedEventResultClass
		{
			get
			{
				// Reuses the result stored by GetCurrentPosition when there is one. Otherwise it
				// calculates every result for the single applicable class and keeps this entry's
				// result. If there is not exactly one class or no match is found, the field stays
				// null and the work is repeated on the next access.
				if (combinedEventResultClass == null)
				{
					CombinedEventClass[] combinedEventClasses = Entry.PossibleClassesForResults(Event, false);
					if (combinedEventClasses.Length == 1)
					{
						foreach (CombinedEventResult combinedEventResult in CombinedEventResult.CalcResults(combinedEventClasses[0], null, null, true, false, null, false, false, null, null, CompetitiveFlags.Results, null, false).ReturnValue)
						{
							if (combinedEventResult.Entry == Entry)
							{
								combinedEventResultClass = combinedEventResult;
								break;
							}
						}
					}
				}
				return combinedEventResultClass;
			}
		}
		/// <summary>
		/// Chooses the slot the same way as SetPosition for activity and stage results, but skips
		/// the non-competitive check; every other case writes the main time-behind field.
		/// </summary>
		public void SetTimeBehind(TimeBehind timeBehind, EntryEventResultsOptions resultsOptions)
		{
			if (resultsOptions.ActivityOptions != null)
			{
				if (resultsOptions.ActivityOptions.IsIndividualActivityResult)
				{
					this.timeBehind = timeBehind;
				}
				else
				{
					activityTimes[resultsOptions.ActivityOptions.Activity].TimeBehind = timeBehind;
				}
			}
			else if (resultsOptions.StageOptions != null)
			{
				if (resultsOptions.StageOptions.IndividualStageResults)
				{
					this.timeBehind = timeBehind;
				}
				else
				{
					StageTimes.SetTimeBehind(resultsOptions.StageOptions.Key, timeBehind);
				}
			}
			else
			{
				this.timeBehind = timeBehind;
			}
		}
		public TimeBehind TimeBehind
		{
			get
			{
				return timeBehind;
			}
		}
		public bool GotResultData
		{
			get
			{
				// Result data counts as present whenever the stored count is above zero.
				return gotResult.Value > 0;
			}
		}
		public Guid? ResultId
		{
			get
			{
				return resultId.Value;
			}
		}
		public bool CanPrintSplits()
		{
			// Splits can be printed either from stored result data or, for complex-scoring
			// courses, from a result that can still be calculated.
			return (GotResultData ||
				(Class != null && Class.Course.ComplexScoring && CanCalcResult(true)));
		}
		/// <summary>
		/// Without result data it builds a no-result entry whose reason follows this precedence:
		/// manual disqualification, then did not finish if there is any data, then did not start;
		/// this requires a class. With data but no deserialised result it throws. Final results are
		/// stored in one field and interim results per settings key.
		/// </summary>
		public StoredResultAt GetResultAt(InterimResultSettings interimResultSettings = null)
		{
			if (!GotResultData)
			{
				if (Class == null)
				{
					throw new InvalidOperationException("Cannot generate result for no result because no class is set.");
				}
				else
				{
					DisqReasonConfig.StandardCode standardCode;
					if (DisqManual)
					{
						standardCode = DisqReasonConfig.StandardCode.ManualDisqualify;
					}
					else if (AnyData)
					{
						standardCode = DisqReasonConfig.StandardCode.DidNotFinish;
					}
					else
					{
						standardCode = DisqReasonConfig.StandardCode.DidNotStart;
					}
					return StoredResultHelper.ResultForNoResult(Class, standardCode);
				}
			}
			if (!result.HasValue)
			{
				throw new InvalidOperationException(@"The result is invalid because it was calculated in an older version of the software. You should recalculate the results.");
			}
			if (interimResultSettings == null)
			{
				if (!resultFinalCached.HasValue)
				{
					resultFinalCached = StoredResultHelper.GetResultAt(this, result.Value, interimResultSettings);
				}
				return resultFinalCached.Value;
			}
			else
			{
				if (!resultAtCached.ContainsKey(interimResultSettings))
				{
					resultAtCached.Add(interimResultSettings, StoredResultHelper.GetResultAt(this, result.Value, interimResultSettings));
				}
				return resultAtCached[interimResultSettings];
			}
		}
		/// <summary>
		/// Walks the final result's splits in order. From the split whose interim tag matches the
		/// visit onwards, any split with a course control number and a found, punch-requiring time
		/// source counts as reached. Example: with splits [tag X] then [control 3, punch found], a
		/// visit for X returns true at the second split.
		/// </summary>
		public bool ReachedInterim(ControlMasterInterimResultVisit interimResultVisit)
		{
			bool gotResultStr1 = false;
			foreach (StoredSplit split in Result.Splits)
			{
				if (!string.IsNullOrEmpty(split.InterimResults) && split.InterimResults == interimResultVisit.StoredResultValue)
				{
					gotResultStr1 = true;
				}
				if (gotResultStr1 && split.CourseControlNumber != null)
				{
					foreach (StoredTimeSource myST in split.TimeSources)
					{
						if (myST.Found && TimePrecedenceHelper.SourceRequiringPunch(myST.Source))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		public StoredResultAt Result
		{
			get
			{
				return GetResultAt();
			}
		}
		public bool ValidateResultSerialisation()
		{
			// Reflects only the flag set when the stored result last failed to deserialise.
			if (resultDeserialisationError)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Joins its parts with spaces. It adds an Active marker when there is result data but not
		/// all cards are returned, lost or broken, then the last location, a part that depends on
		/// the result method, and the time, followed by the long-form extras. With no class the
		/// result is an empty string.
		/// </summary>
		public string ResultValue(bool shortVersion, InterimResultSettings interimResultSettings = null, bool showActive = true)
		{
			List<string> result = new List<string>();
			if (Class != null)
			{
				if (GotResultData && !AllReturnedOrLostBroken)
				{
					if (showActive)
					{
						if (!shortVersion)
						{
							result.Add("Active (result shown is if stopped now)");
						}
						else
						{
							result.Add("Active");
						}
					}
				}
				StoredResultAt storedResultAt = GetResultAt(interimResultSettings);
				if (InterimResultSettings.ShowLastLocation(interimResultSettings, Class.Course.ResultMethod) && storedResultAt.LastSplitInterimResults != null)
				{
					if (shortVersion)
					{
						result.Add(storedResultAt.LastSplitInterimResults.Value.ControlNameShort);
					}
					else
					{
						result.Add(storedResultAt.LastSplitInterimResults.Value.ControlNameLong);
					}
				}
				switch (Class.Course.ResultMethod)
				{
					case ResultMethod.Time:
						if (interimResultSettings != null && storedResultAt.LastSplitInterimResults != null && storedResultAt.LastSplitInterimResults.Value.Laps != null)
						{
							// Example: lap count 3 with section name "B" gives "3 B".
							string lapNr = storedResultAt.LastSplitInterimResults.Value.Laps.Value.ToString();
							if (!string.IsNullOrEmpty(storedResultAt.LastSplitInterimResults.Value.LapSectionName))
							{
								lapNr += " " + storedResultAt.LastSplitInterimResults.Value.LapSectionName;
							}
							result.Add(lapNr);
						}
						break;
					case ResultMethod.Points:
						string resultTmp = Class.Course.FormatPoints(storedResultAt.FinalScore, true);
						if (!shortVersion)
						{
							if (storedResultAt.Penalty > 0)
							{
								// Example: score 50 with penalty 10 appends "(50 - 10)", and a
								// penalty of -5 appends "(50 + 5)".
								resultTmp += " (" + storedResultAt.Score + " - " + storedResultAt.Penalty + ")";
							}
							if (storedResultAt.Penalty < 0)
							{
								resultTmp += " (" + storedResultAt.Score + " + " + (-storedResultAt.Penalty) + ")";
							}
						}
						result.Add(resultTmp);
						break;
					case ResultMethod.Laps:
						string lapsTmp = Class.Course.FormatLaps(storedResultAt.LapsScore);
						if (!shortVersion)
						{
							if (storedResultAt.LapsScore == 1)
							{
								lapsTmp += " Lap in";
							}
							else
							{
								lapsTmp += " Laps in";
							}
						}
						result.Add(lapsTmp);
						break;
					case ResultMethod.LiveEventMonitor:
						break;
				}
				result.Add(ResultTime(interimResultSettings, storedResultAt).FormatString);
				if (!shortVersion)
				{
					if (storedResultAt.TotalTimePenalty != new TimeSpan(0))
					{
						result.Add(" incl. Penalty +" + Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, storedResultAt.TotalTimePenalty));
					}
					if (storedResultAt.TotalTimeBonus != new TimeSpan(0))
					{
						result.Add(" incl. Bonus -" + Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, storedResultAt.TotalTimeBonus));
					}
					if (!GetCompetitive(CompetitiveFlags.Results))
					{
						result.Add("n/c");
					}
					if (storedResultAt.TimeToExclude != new TimeSpan(0))
					{
						result.Add(" excl. " + Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, storedResultAt.TimeToExclude));
					}
				}
			}
			return string.Join(" ", result.ToArray());
		}
		public bool ShouldShowDisqReason
		{
			get
			{
				// A manual disqualification always shows its reason; otherwise the reason appears
				// only once the event is final for results or all cards are returned, lost or
				// broken.
				if (DisqManual)
				{
					return true;
				}
				return Event.FinalForResults || AllReturnedOrLostBroken;
			}
		}
	}
}
