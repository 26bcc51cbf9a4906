/*
 * Holds one relay team row for an event and relay class: team number, name, club, country,
 * category, entry-system id and the non-competitive flag, plus the entry events that fill each leg
 * and parallel slot. Loading a row fills the entry event list, using a class list and result cache
 * handed over just for that load and cleared afterwards. Result methods walk legs 1 up to a
 * cut-off leg, pick one entry event per leg from its parallels and add up their last split totals.
 * GetResults filters a class's teams, sets leg and cumulative positions, then sorts with
 * RelayResultCompare and sets time behind. CreateOrRemoveEntriesForNumLegs reshapes entries and
 * entry events to fit the class's leg layout inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using System.Data.Common;
using GaldaVio.Base;
using Date = GaldaVio.Constants.Date;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Implements the time-behind results interface with RelayTeamResultsOptions, so the generic
	/// result helpers in GetResults can sort teams and store positions and time behind on them.
	/// </summary>
	public class RelayTeam : DataTable<SiTimingDatabase>, IResultWithTimeBehind<RelayTeam.RelayTeamResultsOptions>
	{
		/// <summary>
		/// Sets the column size of both the team name and the club fields.
		/// </summary>
		public const int TeamNameSize = 50;

		public const int CategorySize = 50;

		#region Properties

		/// <summary>
		/// Always set by the constructors; it is the parent object and the source of the database.
		/// </summary>
		Event eventObj;

		/// <summary>
		/// Cache for the RelayClass property: the class constructor sets it directly, otherwise the
		/// first read loads it by relayClassId.
		/// </summary>
		RelayClass relayClass;

		DataFieldGuid eventId;

		DataFieldGuid relayClassId;

		DataFieldInt teamNumber;

		DataFieldStringNullable teamName;

		DataFieldStringNullable club;

		DataFieldBoolean nonCompetitive;

		DataFieldStringNullable country;

		DataFieldStringNullable category;

		DataFieldIntNullable entrySystemId;

		/// <summary>
		/// Covers event, relay class and team number; patches 361 to 363 drop it and create it
		/// again around the team number column rename.
		/// </summary>
		DataIndex index1;

		/// <summary>
		/// Set only through GetFromEntryEvent; during load, the loaded entry event that compares
		/// equal to it is replaced in the list by this given instance, then the field is cleared.
		/// </summary>
		EntryEvent existingEntryEvent;

		#endregion

		#region Construction

		/// <summary>
		/// Builds every field and fixes the event id; relayClassId stays unset until the class
		/// constructor or a record load fills it.
		/// </summary>
		internal RelayTeam(Event eventObj) : base(eventObj.Database, "RelayTeam", true)
		{
			this.eventObj = eventObj;
			eventId = new DataFieldGuid(this, "EventID", eventObj);
			eventId.SetOldName("StageID", 182);
			eventId.Value = eventObj.ID;
			relayClassId = new DataFieldGuid(this, "RelayClassID", new RelayClass(eventObj));
			// The old name is registered against patch 362, the same number as the patch that
			// renames this column.
			teamNumber = new DataFieldInt(this, "TeamNumber", null, false);
			teamNumber.SetOldName("RaceNumber", 362);
			teamName = new DataFieldStringNullable(this, "TeamName", TeamNameSize, false);
			club = new DataFieldStringNullable(this, "Club", TeamNameSize, false);
			nonCompetitive = new DataFieldBoolean(this, "NonCompetitive", false, false);
			country = new DataFieldStringNullable(this, "Country", 3, false);
			category = new DataFieldStringNullable(this, "Category", CategorySize, false);
			entrySystemId = new DataFieldIntNullable(this, "EntrySystemID", false);
			// Pairs with patch 287 in GetPatches, which creates this column on databases that lack
			// it.
			entrySystemId.PatchNumberCreated = 287;
			index1 = new DataTable.DataIndex(this, 1, true, eventId, relayClassId, teamNumber);
		}

		/// <summary>
		/// Setting relayClass here means the RelayClass property never has to query for it.
		/// </summary>
		public RelayTeam(RelayClass relayClass) : this(relayClass.Event)
		{
			this.relayClass = relayClass;
			relayClassId.Value = relayClass.ID;
		}

		/// <summary>
		/// During a skeleton restore of the combined event, team records are not restored;
		/// otherwise the base rule decides.
		/// </summary>
		protected override bool ShouldRestoreRecord()
		{
			if (Event.CombinedEvent.SkeletonRestore)
			{
				return false;
			}
			return base.ShouldRestoreRecord();
		}

		/// <summary>
		/// Unsorted backing list of this team's entry events; AllEntryEvents hands out sorted
		/// copies, and load, CreateOrRemoveEntriesForNumLegs and DeleteAndEntries change it.
		/// </summary>
		List<EntryEvent> entryEvents = new List<EntryEvent>();

		/// <summary>
		/// After the base load, fetches this team's entry events with the class list and result
		/// cache from the factory lambda, which are null unless GetRelayTeamsWithClassPreloaded set
		/// them. All three handover fields are then cleared, so they are neither kept alive nor
		/// reused by a later load of the same object.
		/// </summary>
		protected override void AfterLoadRecord()
		{
			base.AfterLoadRecord();
			foreach (EntryEvent ee in EntryEvent.GetForRelayTeam(this, possibleClasses, storedResultCache))
			{
				if (existingEntryEvent != null && existingEntryEvent == ee)
				{
					entryEvents.Add(existingEntryEvent);
				}
				else
				{
					entryEvents.Add(ee);
				}
			}
			existingEntryEvent = null;
			possibleClasses = null;
			storedResultCache = null;
		}

		#endregion

		#region Interface to DataTable

		public override DataCollection[] Collections => null;

		/// <summary>
		/// The event is the parent row of every team.
		/// </summary>
		protected override DataTable ParentObject => eventObj;

		#endregion

		#region Access

		public Event Event => eventObj;

		public RelayClass RelayClass
		{
			get
			{
				if (relayClass == null)
				{
					// Lazily loads the class once, by the stored id, when no class was given at
					// construction.
					relayClass = RelayClass.GetById(eventObj, relayClassId.Value);
				}
				return relayClass;
			}
		}

		/// <summary>
		/// Team 12 named Blue gives "12 - Blue"; a null name gives "12 - ", since concatenating
		/// null adds nothing.
		/// </summary>
		public override string RecordRepresentation => TeamNumber.ToString() + " - " + TeamName;

		#endregion

		#region Other Fields

		public int TeamNumber
		{
			get
			{
				return teamNumber.Value;
			}
			set
			{
				teamNumber.Value = value;
			}
		}

		public string TeamName
		{
			get
			{
				return teamName.Value;
			}
			set
			{
				teamName.Value = value;
			}
		}

		public string Category
		{
			get
			{
				return category.Value;
			}
			set
			{
				category.Value = value;
			}
		}

		public string Club
		{
			get
			{
				return club.Value;
			}
			set
			{
				club.Value = value;
			}
		}

		public string Country
		{
			get
			{
				return country.Value;
			}
			set
			{
				country.Value = value;
			}
		}

		public int? EntrySystemId
		{
			get
			{
				return entrySystemId.Value;
			}
			set
			{
				entrySystemId.Value = value;
			}
		}

		public bool NonCompetitive
		{
			get
			{
				return nonCompetitive.Value;
			}
			set
			{
				nonCompetitive.Value = value;
			}
		}

		/// <summary>
		/// A team is also non-competitive when the options' eligibility field is not met by all its
		/// entries.
		/// </summary>
		public bool AreNonCompetitive(RelayTeamResultsOptions resultsOptions)
		{
			// With no eligibility in the options only the stored flag counts.
			return NonCompetitive || (resultsOptions.Eligibility != null && !GetEligibility(resultsOptions.Eligibility.Field));
		}

		/// <summary>
		/// A team is eligible when every entry in it is.
		/// </summary>
		public bool GetEligibility(EligibilityConfig.EligibilityField field)
		{
			// All returns true on an empty sequence, so a team with no entry events counts as
			// eligible.
			return AllEntryEvents.All(ee => ee.Entry.GetEligibility(field));
		}

		#endregion

		#region Access to Entries

		public EntryEvent[] AllEntryEvents
		{
			get
			{
				// A copy is returned, so callers such as DeleteAndEntries can remove from
				// entryEvents while looping; each read sorts again by leg and parallel.
				EntryEvent[] result = entryEvents.ToArray();
				Array.Sort(result, delegate (EntryEvent x, EntryEvent y) { return x.RelayLegAndParallelNumber.CompareTo(y.RelayLegAndParallelNumber); });
				return result;
			}
		}

		public string[] EntryMasterNames
		{
			get
			{
				List<string> result = new List<string>();
				// Asks for masters 1 to NumEntryMasters, so it throws through GetEntryMaster when
				// the team holds fewer distinct entries than the class expects.
				for (int i = 1; i <= RelayClass.NumEntryMasters; i++)
				{
					result.Add(GetEntryMaster(i).NameForDisplay);
				}
				return result.ToArray();
			}
		}

		/// <summary>
		/// Numbers masters by first appearance in leg and parallel order: with legs 1, 2 and 3 run
		/// by entries A, A and B, A is number 1 and B is number 2. Asking for 0, or for more
		/// distinct entries than exist, throws.
		/// </summary>
		public Entry GetEntryMaster(int entryNumber)
		{
			List<Entry> entries = new List<Entry>();
			foreach (EntryEvent ee in AllEntryEvents)
			{
				if (!entries.Contains(ee.Entry))
				{
					entries.Add(ee.Entry);
				}
				if (entries.Count == entryNumber)
				{
					return entries[entries.Count - 1];
				}
			}
			throw new InvalidOperationException("Cannot find entry number!");
		}

		/// <summary>
		/// Compares against each master number from 1 to NumEntryMasters, so it throws when the
		/// entry is not among them or when fewer masters exist.
		/// </summary>
		public int GetEntryNumber(Entry entryMaster)
		{
			for (int i = 1; i <= RelayClass.NumEntryMasters; i++)
			{
				if (GetEntryMaster(i) == entryMaster)
				{
					return i;
				}
			}
			throw new InvalidOperationException("Cannot find entry!");
		}

		/// <summary>
		/// Interim settings apply only to the one leg they name: with LegNumber 2, leg 1 gets null
		/// (full result) and leg 2 gets a new InterimResultSettings built from the interim.
		/// </summary>
		InterimResultSettings GetInterimResultSettingsForLegNumber(RelayInterimResultSettings interimResultSettings, int legNumber)
		{
			if (interimResultSettings == null || legNumber != interimResultSettings.LegNumber || interimResultSettings.Interim == null)
			{
				return null;
			}
			else
			{
				return new InterimResultSettings(interimResultSettings.Interim, false);
			}
		}

		bool LegNumberShouldAppearInResults(RelayInterimResultSettings interimResultSettings, int legNumber)
		{
			EntryEvent entryEvent = GetResultForLegNumber(legNumber);
			// Legs other than the interim leg use the chosen entry event's full-result appearance;
			// the interim leg needs result data and the interim to have been reached.
			if (interimResultSettings == null || legNumber != interimResultSettings.LegNumber || interimResultSettings.Interim == null)
			{
				return entryEvent.ShouldAppearInResults(false);
			}
			else
			{
				if (!entryEvent.GotResultData)
				{
					return false;
				}
				return entryEvent.ReachedInterim(interimResultSettings.Interim);
			}
		}

		/// <summary>
		/// Null when the leg's chosen entry event has no result data; otherwise its result at the
		/// interim for the interim leg, or its full result elsewhere.
		/// </summary>
		public StoredResultAt? GetResultAtForLegNumber(RelayInterimResultSettings interimResultSettings, int legNumber)
		{
			EntryEvent entryEvent = GetResultForLegNumber(legNumber);
			if (!entryEvent.GotResultData)
			{
				return null;
			}
			return entryEvent.GetResultAt(GetInterimResultSettingsForLegNumber(interimResultSettings, legNumber));
		}
		#endregion

		#region Access to legs, controls and cards

		public string GaffleNames
		{
			get
			{
				List<string> result = new List<string>();
				for (int i = 1; i <= RelayClass.NumLegs; i++)
				{
					result.Add(GaffleName(i));
				}
				// Joins each leg's name with ", ", for example "A, B/C, D" for three legs where
				// the second has two parallels.
				return string.Join(", ", result.ToArray());
			}
		}

		/// <summary>
		/// When every parallel of the leg is in the same class the single name is returned;
		/// otherwise all names are joined with "/", duplicates kept, so classes X, X and Y give
		/// "X/X/Y". A parallel without a class counts as an empty name, and a leg with no parallels
		/// gives "".
		/// </summary>
		public string GaffleName(int legNumber)
		{
			List<string> result = new List<string>();
			List<string> unique = new List<string>();
			foreach (EntryEvent entryEvent in GetAllEntryEventsForLegNumber(legNumber))
			{
				string gaffle;
				if (entryEvent.Class != null)
				{
					gaffle = entryEvent.Class.Name;
				}
				else
				{
					gaffle = string.Empty;
				}
				result.Add(gaffle);
				if (!unique.Contains(gaffle))
				{
					unique.Add(gaffle);
				}
			}
			if (unique.Count == 1)
			{
				return unique[0];
			}
			else
			{
				return string.Join("/", result.ToArray());
			}
		}

		public EntryEvent[] GetAllEntryEventsForLegNumber(int legNumber)
		{
			// One slot per parallel of the leg; a slot with no matching entry event stays null.
			EntryEvent[] result = new EntryEvent[RelayClass.GetLegConfig(legNumber).Parallel];
			for (int p = 1; p <= result.Length; p++)
			{
				result[p - 1] = GetEntryEvent(new RelayClass.LegAndParallelNumber(legNumber, p));
			}
			return result;
		}

		/// <summary>
		/// Linear search over a freshly sorted copy; returns null when no entry event holds that
		/// leg and parallel.
		/// </summary>
		public EntryEvent GetEntryEvent(RelayClass.LegAndParallelNumber legAndParallelNumber)
		{
			foreach (EntryEvent ee in AllEntryEvents)
			{
				if (ee.RelayLegAndParallelNumber == legAndParallelNumber)
				{
					return ee;
				}
			}
			return null;
		}

		public EntryEvent GetResultForLegNumber(int legNumber)
		{
			EntryEvent[] entryEvents = GetAllEntryEventsForLegNumber(legNumber);
			// Sorting puts the best result first, so the first-finisher changeover takes the best
			// parallel and any other leg takes the worst. With parallels on 30:00 and 32:00, the
			// first picks 30:00 and the other 32:00; a parallel with no result data sorts last and
			// is then the one chosen.
			Array.Sort(entryEvents, CompareEntryEventsByResult);
			if (RelayClass.GetLegConfig(legNumber).ChangeoverFirstFinisher)
			{
				return entryEvents[0];
			}
			else
			{
				return entryEvents[entryEvents.Length - 1];
			}
		}

		/// <summary>
		/// Orders result data before none, a clean result before a disqualified one, and two clean
		/// results by total time; two without data, or two disqualified, compare equal.
		/// </summary>
		int CompareEntryEventsByResult(EntryEvent x, EntryEvent y)
		{
			int comparison = 0;
			if (!x.GotResultData && !y.GotResultData)
			{
				comparison = 0;
			}
			else if (!x.GotResultData && y.GotResultData)
			{
				comparison = 1;
			}
			else if (x.GotResultData && !y.GotResultData)
			{
				comparison = -1;
			}
			else if (x.Result.Disq && y.Result.Disq)
			{
				comparison = 0;
			}
			else if (x.Result.Disq && !y.Result.Disq)
			{
				comparison = 1;
			}
			else if (!x.Result.Disq && y.Result.Disq)
			{
				comparison = -1;
			}
			else
			{
				comparison = CommonFunctions.CompareTimes(x.Result.TotalTime, y.Result.TotalTime);
			}
			return comparison;
		}

		public bool NoCardNumbers
		{
			get
			{
				// Returns true as soon as no entry event holds a card, including a team with no
				// entry events.
				foreach (EntryEvent ee in AllEntryEvents)
				{
					if (ee.SiCards.Length > 0)
					{
						return false;
					}
				}
				return true;
			}
		}
		#endregion

		#region Using Legs

		/// <summary>
		/// Starts from the class cut-off, which is the interim leg or else the last leg. Only with
		/// interim settings that keep those not reached does it move to the highest leg up to the
		/// cut-off that appears: with cut-off 3 and legs 1 and 2 appearing it gives 2, with legs 1
		/// and 3 appearing it gives 3, and with none appearing it stays at 3.
		/// </summary>
		int LegNumberToUseTeam(RelayInterimResultSettings interimResultSettings)
		{
			int legNumber = LegNumberToUseClass(RelayClass, interimResultSettings);
			int result = legNumber;
			if (interimResultSettings != null && !interimResultSettings.ExcludeThoseNotReached)
			{
				for (int l = 1; l <= legNumber; l++)
				{
					if (LegNumberShouldAppearInResults(interimResultSettings, l))
					{
						result = l;
					}
				}
			}
			return result;
		}

		public TimeSpan? GetResultTime(RelayTeamResultsOptions resultsOptions)
		{
			// A cumulative leg number takes precedence over the interim settings.
			if (resultsOptions.LegNumberForCumulativePositions.HasValue)
			{
				return GetResultTime(resultsOptions.LegNumberForCumulativePositions.Value);
			}
			else
			{
				return GetResultTime(resultsOptions.InterimResultSettings);
			}
		}

		/// <summary>
		/// With null settings the sum runs over all legs of the class.
		/// </summary>
		public TimeSpan? GetResultTime(RelayInterimResultSettings interimResultSettings = null)
		{
			return GetResultTime(interimResultSettings, LegNumberToUseTeam(interimResultSettings));
		}

		public TimeSpan? GetResultTime(int legCumulativeNumber)
		{
			return GetResultTime(null, legCumulativeNumber);
		}

		/// <summary>
		/// Adds the last split's TotalCalculationFormat of each leg's chosen entry event, for
		/// example 31:12 plus 29:50 gives 61:02. Any leg without result data, without splits or
		/// with a null last total makes the whole result null. With legNumberUpTo of 0 the loop is
		/// skipped and zero is passed on. The sum is passed through FloorToLevelRequired with the
		/// event's display time format.
		/// </summary>
		TimeSpan? GetResultTime(RelayInterimResultSettings interimResultSettings, int legNumberUpTo)
		{
			TimeSpan result = TimeSpan.Zero;
			for (int l = 1; l <= legNumberUpTo; l++)
			{
				StoredResultAt? resultAt = GetResultAtForLegNumber(interimResultSettings, l);
				if (resultAt == null)
				{
					return null;
				}
				if (resultAt.Value.Splits.Length == 0 || resultAt.Value.Splits[resultAt.Value.Splits.Length - 1].TotalCalculationFormat == null)
				{
					return null;
				}
				result += resultAt.Value.Splits[resultAt.Value.Splits.Length - 1].TotalCalculationFormat.Value;
			}
			return TimeFunctions.FloorToLevelRequired(result, Event.CombinedEvent.TimeFormat(TimeFormatType.Display));
		}

		/// <summary>
		/// Looks at every parallel of each leg up to the cut-off that has result data. In each,
		/// only the first split at the start control is examined, and a found Punching or MiniMass
		/// time source there makes the result true.
		/// </summary>
		public bool AnyMiniMassStart(int legNumberUpTo)
		{
			for (int l = 1; l <= legNumberUpTo; l++)
			{
				foreach (EntryEvent ee in GetAllEntryEventsForLegNumber(l))
				{
					if (ee.GotResultData)
					{
						foreach (StoredSplit ss in ee.Result.Splits)
						{
							if (ss.CourseControlNumber != null && ss.CourseControlNumber.Value == CourseControl.StartControlNumber)
							{
								foreach (StoredTimeSource sts in ss.TimeSources)
								{
									if (sts.Found)
									{
										switch (sts.Source)
										{
											case TimePrecedence.Punching:
											case TimePrecedence.MiniMass:
												return true;
										}
									}
								}
								// Stops after the first start-control split, so later splits of
								// this entry event are not examined.
								break;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when any leg up to the cut-off has no result at that point or is disqualified; a
		/// cut-off of 0 gives false. Uses the same leg and interim choice as GetResultTime.
		/// </summary>
		public bool NoResult(RelayTeamResultsOptions resultsOptions)
		{
			RelayInterimResultSettings interimResultSettings;
			int legNumberUpTo;
			if (resultsOptions.LegNumberForCumulativePositions.HasValue)
			{
				interimResultSettings = null;
				legNumberUpTo = resultsOptions.LegNumberForCumulativePositions.Value;
			}
			else
			{
				interimResultSettings = resultsOptions.InterimResultSettings;
				legNumberUpTo = LegNumberToUseTeam(resultsOptions.InterimResultSettings);
			}
			for (int l = 1; l <= legNumberUpTo; l++)
			{
				StoredResultAt? resultAt = GetResultAtForLegNumber(interimResultSettings, l);
				if (!resultAt.HasValue || resultAt.Value.Disq)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The main result position and time behind are set by the result helpers;
		/// legCumulativePositions is created only by GetResults when cumulative positions are
		/// requested, so the cumulative getters need that call first.
		/// </summary>
		Position position;
		TimeBehind timeBehind;
		Dictionary<int, Position> legCumulativePositions;

		/// <summary>
		/// Cumulative options store the position under their leg number; other options set the main
		/// position.
		/// </summary>
		public void SetPosition(Position position, RelayTeamResultsOptions resultsOptions)
		{
			if (resultsOptions.LegNumberForCumulativePositions.HasValue)
			{
				legCumulativePositions[resultsOptions.LegNumberForCumulativePositions.Value] = position;
			}
			else
			{
				this.position = position;
			}
		}

		public Position GetPosition(RelayTeamResultsOptions resultsOptions)
		{
			if (resultsOptions.LegNumberForCumulativePositions.HasValue)
			{
				return legCumulativePositions[resultsOptions.LegNumberForCumulativePositions.Value];
			}
			else
			{
				return position;
			}
		}

		/// <summary>
		/// Time behind is kept only for the main result; cumulative options throw instead.
		/// </summary>
		public void SetTimeBehind(TimeBehind timeBehind, RelayTeamResultsOptions resultsOptions)
		{
			if (resultsOptions.LegNumberForCumulativePositions.HasValue)
			{
				throw new NotImplementedException("Cannot currently do time behind on cumulative leg results.");
			}
			this.timeBehind = timeBehind;
		}

		public Position Position => position;

		public Position GetLegCumulativePosition(int legNumber)
		{
			return legCumulativePositions[legNumber];
		}

		public TimeBehind TimeBehind => timeBehind;

		/// <summary>
		/// Either interim settings with optional eligibility, or a leg number for cumulative
		/// positions; the second form leaves interim settings and eligibility null.
		/// </summary>
		public class RelayTeamResultsOptions : IResultsOptions
		{
			public RelayTeamResultsOptions(RelayInterimResultSettings interimResultSettings, EligibilityFieldResult eligibility = null)
			{
				InterimResultSettings = interimResultSettings;
				Eligibility = eligibility;
			}

			public RelayTeamResultsOptions(int legNumberForCumulativePositions)
			{
				LegNumberForCumulativePositions = legNumberForCumulativePositions;
			}

			public RelayInterimResultSettings InterimResultSettings { get; private set; }

			public int? LegNumberForCumulativePositions { get; private set; }

			public EligibilityFieldResult Eligibility { get; private set; }
		}

		public enum Status
		{
			ok,
			dns,
			dnf,
			disq,
			mp
		}

		/// <summary>
		/// Walks legs up to the team's cut-off and gives dns when no leg appears, dnf when some but
		/// not all appear, and ok when all appear without disqualification. When all appear and one
		/// is disqualified, it gives disq if at least one disqualified leg is a manual
		/// disqualification, else mp. For example, three legs with leg 2 disqualified by hand and
		/// leg 3 not gives disq.
		/// </summary>
		public Status GetTeamStatus(RelayInterimResultSettings interimResultSettings = null)
		{
			bool all = true;
			bool any = false;
			bool allManual = false;
			bool anyDisq = false;
			int legNumberUpTo = LegNumberToUseTeam(interimResultSettings);
			for (int l = 1; l <= legNumberUpTo; l++)
			{
				if (!LegNumberShouldAppearInResults(interimResultSettings, l))
				{
					all = false;
				}
				else
				{
					any = true;
					if (GetResultAtForLegNumber(interimResultSettings, l).Value.Disq)
					{
						anyDisq = true;
						if (GetResultForLegNumber(l).DisqManual)
						{
							allManual = true;
						}
					}
				}
			}
			// Requires at least one leg, so a cut-off of 0 yields dns rather than ok.
			all = all && any;
			if (all && anyDisq)
			{
				if (allManual)
				{
					return Status.disq;
				}
				else
				{
					return Status.mp;
				}
			}
			else if (all)
			{
				return Status.ok;
			}
			else if (any)
			{
				return Status.dnf;
			}
			else
			{
				return Status.dns;
			}
		}

		#endregion

		#region Status / Position controls to ensure data integrity!

		/// <summary>
		/// True when any leg before the given one has a chosen entry event that does not appear in
		/// results or is disqualified; leg 1 always gives false.
		/// </summary>
		public bool DisqPriorLeg(int legNumber)
		{
			for (int l = 1; l < legNumber; l++)
			{
				EntryEvent ee = GetResultForLegNumber(l);
				if (!ee.ShouldAppearInResults(false) || ee.Result.Disq)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Create / Remove Entries

		/// <summary>
		/// Collects the distinct masters in leg order and creates and saves new entries with their
		/// competitors until there are NumEntryMasters. It then walks every leg and parallel from
		/// the last leg down, reusing or creating the slot's entry event and assigning it to its
		/// master. Entry events not visited are deleted, then surplus masters are removed. Every
		/// slot must map to some master, or the index at assignToEntry - 1 is out of range.
		/// </summary>
		public void CreateOrRemoveEntriesForNumLegs(DataTransaction transaction)
		{
			List<Entry> entryMasters = new List<Entry>();
			foreach (EntryEvent ee in AllEntryEvents)
			{
				if (!entryMasters.Contains(ee.Entry))
				{
					entryMasters.Add(ee.Entry);
				}
			}
			while (entryMasters.Count < RelayClass.NumEntryMasters)
			{
				Entry entry = Entry.CreateNewWithMinNumberCompetitors(Event.CombinedEvent);
				entry.Save(transaction);
				foreach (Competitor competitor in entry.Competitors)
				{
					competitor.Save(transaction);
				}
				entryMasters.Add(entry);
			}
			List<EntryEvent> foundEntryEvents = new List<EntryEvent>();
			for (int leg = RelayClass.NumLegs; leg >= 1; leg--)
			{
				RelayClassConfig.RelayLegConfig legConfig = RelayClass.GetLegConfig(leg);
				for (int parallel = 1; parallel <= legConfig.Parallel; parallel++)
				{
					RelayClass.LegAndParallelNumber legAndParallel = new RelayClass.LegAndParallelNumber(leg, parallel);
					// The master is the entry whose slots, as the class numbers them, include this
					// leg and parallel, so shared legs and the other legs never take the same one.
					int assignToEntry = 0;
					for (int e = 1; e <= RelayClass.NumEntryMasters; e++)
					{
						// When more than one master lists the slot, the highest-numbered one wins.
						if (Array.IndexOf(RelayClass.LegAndParallelNumbersForEntryMaster(e), legAndParallel) >= 0)
						{
							assignToEntry = e;
						}
					}
					// For a leg with a shared EntryNumber, counts the earlier legs sharing the
					// same value, plus one. Legs 1, 3 and 5 all with EntryNumber 2 get 1, 2 and 3;
					// every parallel of one leg gets the same number.
					int entryNumber;
					if (legConfig.EntryNumber != null)
					{
						int sharedEntry = legConfig.EntryNumber.Value;
						entryNumber = 1;
						for (int l = 1; l < leg; l++)
						{
							RelayClassConfig.RelayLegConfig previousLegConfig = RelayClass.GetLegConfig(l);
							if (previousLegConfig.EntryNumber != null)
							{
								if (previousLegConfig.EntryNumber.Value == sharedEntry)
								{
									entryNumber++;
								}
							}
						}
					}
					else
					{
						// Without a fixed entry number, each leg and parallel has its own master.
						entryNumber = 1;
					}
					Entry entryMaster = entryMasters[assignToEntry - 1];
					EntryEvent entryEvent = GetEntryEvent(legAndParallel);
					if (entryEvent == null)
					{
						entryEvent = new EntryEvent(this, legAndParallel);
						entryEvents.Add(entryEvent);
					}
					entryEvent.RelayAssignEntry(entryMaster, entryNumber);
					entryEvent.Save(transaction);
					foundEntryEvents.Add(entryEvent);
				}
			}
			// Iterates a copy because entry events are removed from the list inside the loop.
			foreach (EntryEvent entryEvent in entryEvents.ToArray())
			{
				if (!foundEntryEvents.Contains(entryEvent))
				{
					entryEvent.DeleteAndSiCardsAndReassignDownloadsAndPunches(transaction);
					entryEvents.Remove(entryEvent);
				}
			}
			// Every slot was just assigned to a master below index NumEntryMasters, so the entries
			// removed here from the end of the list hold no current slot.
			while (entryMasters.Count > RelayClass.NumEntryMasters)
			{
				Entry entry = entryMasters[entryMasters.Count - 1];
				foreach (Competitor competitor in entry.Competitors)
				{
					competitor.Delete(transaction);
				}
				entry.Delete(transaction);
				entryMasters.Remove(entry);
			}
		}

		/// <summary>
		/// Deletes the entry events first, then each distinct master with its competitors, and the
		/// team row last. Entry events are removed from the list during the loop, which is safe
		/// because AllEntryEvents is a copy.
		/// </summary>
		public void DeleteAndEntries(DataTransaction transaction)
		{
			List<Entry> entryMasters = new List<Entry>();
			foreach (EntryEvent ee in AllEntryEvents)
			{
				ee.DeleteAndSiCardsAndReassignDownloadsAndPunches(transaction);
				entryEvents.Remove(ee);
				if (!entryMasters.Contains(ee.Entry))
				{
					entryMasters.Add(ee.Entry);
				}
			}
			foreach (Entry entryMaster in entryMasters)
			{
				foreach (Competitor competitor in entryMaster.Competitors)
				{
					competitor.Delete(transaction);
				}
				entryMaster.Delete(transaction);
			}
			Delete(transaction, false);
		}

		#endregion

		#region Patching

		/// <summary>
		/// The patch numbers match those registered on the fields: 287 creates EntrySystemID, 298
		/// alters team name and club, and 361 to 363 drop index1, rename the team number column and
		/// create index1 again, since the index covers that column.
		/// </summary>
		protected override Database.Patch[] GetPatches()
		{
			return new List<Database.Patch>(base.GetPatches())
			{
				CreatePatch(287, entrySystemId.CreateField),
				CreatePatch(298, delegate (DataTransaction transaction) {
					teamName.AlterField(transaction);
					club.AlterField(transaction);
				}),
				CreatePatch(361, index1.DropIndex),
				CreatePatch(362, teamNumber.RenameSql),
				CreatePatch(363, index1.CreateIndex)
			}.ToArray();
		}

		#endregion

		#region Static Functions

		/// <summary>
		/// The prototype row supplies the columns and the event filter; results are sorted by class
		/// name, then team number.
		/// </summary>
		public static RelayTeam[] GetAllTeams(Event eventObj)
		{
			DataTable.SqlBuilder sqlBuilder = new DataTable.SqlBuilder();
			RelayTeam prototype = new RelayTeam(eventObj);
			sqlBuilder.AddSimpleSelect(prototype);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(prototype.eventId, eventObj.ID);
			RelayTeam[] result = DataTable.GetDataSet(eventObj.Database, sqlBuilder, () => new RelayTeam(eventObj));
			Array.Sort(result, new RelayTeamSorter(eventObj, SortOrder.RelayClass, SortOrder.TeamNumber));
			return result;
		}

		public static RelayTeam[] GetTeamsInClass(RelayClass relayClass)
		{
			DataTable.SqlBuilder sqlBuilder = new DataTable.SqlBuilder();
			RelayTeam prototype = new RelayTeam(relayClass);
			sqlBuilder.AddSimpleSelect(prototype);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(prototype.eventId, relayClass.Event.ID);
			sqlBuilder.Append(" AND ");
			sqlBuilder.AddWhereEquals(prototype.relayClassId, relayClass.ID);
			RelayTeam[] result = DataTable.GetDataSet(relayClass.Database, sqlBuilder, () => new RelayTeam(relayClass));
			Array.Sort(result, new RelayTeamSorter(relayClass.Event, SortOrder.TeamNumber));
			return result;
		}

		/// <summary>
		/// Counts the event's teams, limited to one class when a class is given.
		/// </summary>
		public static int TeamCount(Event eventObj, RelayClass relayClass = null)
		{
			DataTable.SqlBuilder sqlBuilder = new DataTable.SqlBuilder();
			RelayTeam prototype = new RelayTeam(eventObj);
			sqlBuilder.AddCount(prototype);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(prototype.eventId, eventObj.ID);
			if (relayClass != null)
			{
				sqlBuilder.Append(" AND ");
				sqlBuilder.AddWhereEquals(prototype.relayClassId, relayClass.ID);
			}
			return CountQuery(eventObj.Database, sqlBuilder);
		}

		/// <summary>
		/// Filters by class id and team number only; returns the first row, or null when none
		/// matches.
		/// </summary>
		public static RelayTeam GetTeamByClassAndTeamNumber(RelayClass relayClass, int teamNumber)
		{
			DataTable.SqlBuilder sqlBuilder = new DataTable.SqlBuilder();
			RelayTeam prototype = new RelayTeam(relayClass);
			sqlBuilder.AddSimpleSelect(prototype);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(prototype.relayClassId, relayClass.ID);
			sqlBuilder.Append(" AND ");
			sqlBuilder.AddWhereEquals(prototype.teamNumber, teamNumber);
			RelayTeam[] result = DataTable.GetDataSet(relayClass.Database, sqlBuilder, () => new RelayTeam(relayClass));
			if (result.Length > 0)
			{
				return result[0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Handover fields for one load: set by the factory lambda in
		/// GetRelayTeamsWithClassPreloaded, read and cleared in AfterLoadRecord.
		/// </summary>
		Class[] possibleClasses;

		Dictionary<Guid, StoredResultCacheItem> storedResultCache;

		/// <summary>
		/// Loads the class's teams with classes, and an optional result cache, handed to each team
		/// for use while it loads its entry events. When classes are not given they are fetched
		/// here to build the class list, and the loaded teams receive that list.
		/// </summary>
		public static RelayTeam[] GetRelayTeamsWithClassPreloaded(RelayClass relayClass, Class[] possibleClasses = null, Dictionary<Guid, StoredResultCacheItem> storedResultCache = null)
		{
			Class[] classes = possibleClasses;
			if (classes == null)
			{
				// Classes are fetched once here and shared by every team of the class instead of
				// being loaded per team.
				Course[] courses = Course.GetCoursesForEvent(relayClass.Event);
				classes = Class.GetClassesForEventFast(relayClass.Event, courses);
			}
			DataTable.SqlBuilder sqlBuilder = new DataTable.SqlBuilder();
			RelayTeam prototype = new RelayTeam(relayClass);
			sqlBuilder.AddSimpleSelect(prototype);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(prototype.relayClassId, relayClass.ID);
			// The object initializer runs before the row loads, so AfterLoadRecord sees the shared
			// class list and cache.
			RelayTeam[] result = DataTable.GetDataSet(relayClass.Database, sqlBuilder, () => new RelayTeam(relayClass) { possibleClasses = classes, storedResultCache = storedResultCache });
			Array.Sort(result, new RelayTeamSorter(relayClass.Event, SortOrder.TeamNumber));
			return result;
		}

		public static RelayTeam GetById(Event eventObj, Guid id)
		{
			return DataTable.GetRowById(eventObj.Database, id, () => new RelayTeam(eventObj));
		}

		/// <summary>
		/// Gives code elsewhere in the assembly a prototype row and its class id field for building
		/// queries.
		/// </summary>
		internal class RelayTeamPrototype
		{
			RelayTeam proto;

			public RelayTeamPrototype(Event eventObj)
			{
				proto = new RelayTeam(eventObj);
			}

			public RelayTeam Prototype => proto;

			public DataField RelayClassId => proto.relayClassId;
		}

		/// <summary>
		/// Matches the number across all classes of the event; no sort is applied to the result.
		/// </summary>
		public static RelayTeam[] GetTeamsByTeamNumber(Event eventObj, int teamNumber)
		{
			DataTable.SqlBuilder sqlBuilder = new DataTable.SqlBuilder();
			RelayTeam prototype = new RelayTeam(eventObj);
			sqlBuilder.AddSimpleSelect(prototype);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(prototype.eventId, eventObj.ID);
			sqlBuilder.Append(" AND ");
			sqlBuilder.AddWhereEquals(prototype.teamNumber, teamNumber);
			return DataTable.GetDataSet(eventObj.Database, sqlBuilder, () => new RelayTeam(eventObj));
		}

		public static RelayTeam[] GetTeamsByName(Event eventObj, string name)
		{
			DataTable.SqlBuilder sqlBuilder = new DataTable.SqlBuilder();
			RelayTeam proto = new RelayTeam(eventObj);
			sqlBuilder.AddSimpleSelect(proto);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(proto.eventId, eventObj.ID);
			sqlBuilder.Append(" AND ");
			// The name is wrapped in % on both sides, so any substring matches, and % or _ inside
			// the name also act as wildcards; no sort is applied.
			sqlBuilder.AddWhere(proto.teamName, "%" + name + "%", "LIKE");
			return DataTable.GetDataSet(eventObj.Database, sqlBuilder, () => new RelayTeam(eventObj));
		}

		public static RelayTeam[] GetTeamsByClub(Event eventObj, string club, bool exactName)
		{
			DataTable.SqlBuilder sqlBuilder = new DataTable.SqlBuilder();
			RelayTeam prototype = new RelayTeam(eventObj);
			sqlBuilder.AddSimpleSelect(prototype);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(prototype.eventId, eventObj.ID);
			sqlBuilder.Append(" AND ");
			// A non-exact search matches the club as a substring through LIKE; an exact search
			// needs equality.
			if (!exactName)
			{
				sqlBuilder.AddWhere(prototype.club, "%" + club + "%", "LIKE");
			}
			else
			{
				sqlBuilder.AddWhereEquals(prototype.club, club);
			}
			RelayTeam[] result = DataTable.GetDataSet(eventObj.Database, sqlBuilder, () => new RelayTeam(eventObj));
			Array.Sort(result, new RelayTeamSorter(eventObj, SortOrder.RelayClass, SortOrder.TeamNumber));
			return result;
		}

		public static RelayTeam[] GetTeamsByCountry(Event eventObj, string country)
		{
			DataTable.SqlBuilder sqlBuilder = new DataTable.SqlBuilder();
			RelayTeam prototype = new RelayTeam(eventObj);
			sqlBuilder.AddSimpleSelect(prototype);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(prototype.eventId, eventObj.ID);
			sqlBuilder.Append(" AND ");
			sqlBuilder.AddWhereEquals(prototype.country, country);
			RelayTeam[] result = DataTable.GetDataSet(eventObj.Database, sqlBuilder, () => new RelayTeam(eventObj));
			Array.Sort(result, new RelayTeamSorter(eventObj, SortOrder.RelayClass, SortOrder.TeamNumber));
			return result;
		}

		#endregion

		#region Static 'GetFromEntryEvent'

		/// <summary>
		/// Loads the team by id and puts the given entry event instance into the team's list in
		/// place of the equal loaded one.
		/// </summary>
		public static RelayTeam GetFromEntryEvent(Guid relayTeamId, EntryEvent existingEntryEvent)
		{
			return DataTable.GetRowById<RelayTeam>(existingEntryEvent.Database, relayTeamId, () => new RelayTeam(existingEntryEvent.Event) { existingEntryEvent = existingEntryEvent });
		}

		#endregion

		/// <summary>
		/// In one transaction, clears each team's details, every entry's name and manual values,
		/// and each competitor's name, gender, birth date and membership numbers, then deletes the
		/// SI cards. Teams, entries and entry events stay. Returns false when the transaction's
		/// error handler logged an exception.
		/// </summary>
		public static bool RemoveAllExistingTeamDetails(Event eventObj, Database.LogDatabaseExceptionDelegate logException)
		{
			bool deleteOK = true;
			eventObj.Database.RunTransaction(delegate (DataTransaction transaction) {
				foreach (RelayTeam relayTeam in GetAllTeams(eventObj))
				{
					relayTeam.NonCompetitive = false;
					relayTeam.TeamName = null;
					relayTeam.Category = null;
					relayTeam.Club = null;
					relayTeam.Country = null;
					relayTeam.EntrySystemId = null;
					relayTeam.Save(transaction, false, false);
					foreach (EntryEvent entryEvent in relayTeam.AllEntryEvents)
					{
						entryEvent.Entry.EntryName = null;
						foreach (ManualValue.IManualValue manualValue in entryEvent.Entry.ManualValues)
						{
							entryEvent.Entry.RemoveManualValue(manualValue);
						}
						entryEvent.Entry.Save(transaction, false, false);
						foreach (Competitor competitor in entryEvent.Entry.Competitors)
						{
							competitor.ForenameSurname = null;
							competitor.Gender = null;
							competitor.DateOfBirth = null;
							foreach (MembershipTypeConfig.MembershipTypeConfig membershipTypeConfig in eventObj.CombinedEvent.MembershipTypes)
							{
								competitor.SetMembershipNumber(membershipTypeConfig, null);
							}
							competitor.Save(transaction, false, false);
						}
						foreach (SiCard siCard in entryEvent.SiCards)
						{
							siCard.Delete(transaction, false);
						}
					}
				}
			}, null, delegate (Exception e) {
				logException(e);
				deleteOK = false;
			});
			return deleteOK;
		}

		#region Sorting

		/// <summary>
		/// Compares by each given sort order in turn until one gives a nonzero result; an order not
		/// handled in the switch throws.
		/// </summary>
		public class RelayTeamSorter : IComparer<RelayTeam>
		{
			Event eventObj;

			SortOrder[] sortOrders;

			public RelayTeamSorter(Event eventObj, params SortOrder[] sortOrders)
			{
				this.eventObj = eventObj;
				this.sortOrders = sortOrders;
			}

			public int Compare(RelayTeam x, RelayTeam y)
			{
				int comparison = 0;
				Queue<SortOrder> orderQueue = new Queue<SortOrder>(sortOrders);
				while (orderQueue.Count > 0 && comparison == 0)
				{
					SortOrder sortOrder = orderQueue.Dequeue();
					switch (sortOrder)
					{
						case SortOrder.TeamNumber:
							comparison = x.TeamNumber.CompareTo(y.TeamNumber);
							break;
						case SortOrder.TeamName:
							comparison = x.TeamName.CompareTo(y.TeamName);
							break;
						case SortOrder.RelayClass:
							comparison = x.RelayClass.Name.CompareTo(y.RelayClass.Name);
							break;
						case SortOrder.Club:
							comparison = x.Club.CompareTo(y.Club);
							break;
						default:
							throw new ApplicationException("Unknown sort order: " + sortOrder.ToString());
					}
				}
				return comparison;
			}
		}

		public enum SortOrder
		{
			TeamNumber,
			TeamName,
			RelayClass,
			Club
		}

		/// <summary>
		/// Event-wide choice read in RelayResultCompare: MiniMassStartsLast puts teams with a mini
		/// mass start after the others once earlier tie-breaks are equal.
		/// </summary>
		public enum ResultsSort
		{
			TotalTimeOnly,
			MiniMassStartsLast
		}

		#endregion

		#region Results

		/// <summary>
		/// Builds the class results. Error messages are collected from every team, including those
		/// filtered out by category or eligibility. Teams failing the eligibility field are left out,
		/// or kept as non-competitive when it says so. Leg positions and leg cumulative positions are
		/// worked out before the overall sort, and topN is applied last.
		/// </summary>
		public static ReturnValueWithErrors<RelayTeam> GetResults(RelayClass relayClass, CategoryResultsCategories categories = null, int? topN = null, RelayInterimResultSettings interimResultSettings = null, bool legPositions = false, bool legCumulativePositions = false, RelayTeam[] entries = null, EligibilityFieldResult eligibility = null)
		{
			RelayTeam[] teams;
			if (entries == null)
			{
				teams = GetTeamsInClass(relayClass);
			}
			else
			{
				teams = entries;
			}
			List<string> resultCalculationErrorMessage = new List<string>();
			List<RelayTeam> usedTeams = new List<RelayTeam>();
			// Error messages are gathered before filtering, so teams left out still report theirs.
			foreach (RelayTeam team in teams)
			{
				foreach (EntryEvent entryEvent in team.AllEntryEvents)
				{
					resultCalculationErrorMessage.AddRange(entryEvent.ResultCalculationErrorMessages);
				}

				if ((categories == null || categories.IncludeCategory(team.Category))
					&& (eligibility == null || eligibility.IncludeNonEligibleAsNonComp || team.GetEligibility(eligibility.Field)))
				{


					// Without the exclude setting, a team is kept when any of its entry events
					// appears in full results. With it, a team is kept only when the class has the
					// interim leg and that leg reached the interim.
					if (interimResultSettings == null || !interimResultSettings.ExcludeThoseNotReached)
					{
						foreach (EntryEvent entryEvent in team.AllEntryEvents)
						{
							if (entryEvent.ShouldAppearInResults(false))
							{
								usedTeams.Add(team);
								break;
							}
						}
					}
					else
					{
						if (relayClass.NumLegs >= interimResultSettings.LegNumber)
						{
							if (team.LegNumberShouldAppearInResults(interimResultSettings, interimResultSettings.LegNumber))
							{
								usedTeams.Add(team);
							}
						}
					}
				}
			}
			RelayTeam[] results = usedTeams.ToArray();
			if (legPositions)
			{
				// For each leg up to the class cut-off, ranks the chosen entry events of the teams
				// that appear on that leg.
				for (int l = 1; l <= LegNumberToUseClass(relayClass, interimResultSettings); l++)
				{
					List<EntryEvent> resultsForLeg = new List<EntryEvent>();
					List<InterimResultSettings> interimResultSettingsForLeg = new List<InterimResultSettings>();
					foreach (RelayTeam team in results)
					{
						if (team.LegNumberShouldAppearInResults(interimResultSettings, l))
						{
							resultsForLeg.Add(team.GetResultForLegNumber(l));
							InterimResultSettings thisInterimResultSettings = team.GetInterimResultSettingsForLegNumber(interimResultSettings, l);
							if (thisInterimResultSettings != null && !interimResultSettingsForLeg.Contains(thisInterimResultSettings))
							{
								interimResultSettingsForLeg.Add(thisInterimResultSettings);
							}
						}
					}
					InterimResultSettings commonInterimResultSettings = null;
					// A shared interim setting is passed only when exactly one was collected;
					// otherwise positions are set with null interim settings.
					if (interimResultSettingsForLeg.Count == 1)
					{
						commonInterimResultSettings = interimResultSettingsForLeg[0];
					}
					(new ResultHelper<EntryEvent, EntryEvent.EntryEventResultsOptions>(EntryEvent.CompareByPosition, new EntryEvent.EntryEventResultsOptions(commonInterimResultSettings))).SortAndSetPositions(resultsForLeg.ToArray());
				}
			}
			if (legCumulativePositions)
			{
				foreach (RelayTeam team in results)
				{
					// Fresh dictionaries every run; each leg is first added with null, so a team
					// not appearing on a leg keeps a null cumulative position there instead of a
					// missing key.
					team.legCumulativePositions = new Dictionary<int, Position>();
				}
				for (int l = 1; l <= LegNumberToUseClass(relayClass, interimResultSettings); l++)
				{
					List<RelayTeam> resultsForLeg = new List<RelayTeam>();
					foreach (RelayTeam team in results)
					{
						team.legCumulativePositions.Add(l, null);
						if (team.LegNumberShouldAppearInResults(interimResultSettings, l))
						{
							resultsForLeg.Add(team);
						}
					}
					(new ResultHelper<RelayTeam, RelayTeamResultsOptions>(RelayResultCompare, new RelayTeamResultsOptions(l))).SortAndSetPositions(resultsForLeg.ToArray());
				}
			}
			// The overall sort uses the interim settings and eligibility given to GetResults, then
			// returns only the top N.
			ResultHelperWithTimeBehind<RelayTeam, RelayTeamResultsOptions> resultHelperWithTimeBehind = new ResultHelperWithTimeBehind<RelayTeam, RelayTeamResultsOptions>(RelayResultCompare, new RelayTeamResultsOptions(interimResultSettings, eligibility));
			resultHelperWithTimeBehind.SortAndSetPositionsAndTimeBehind(results);
			return new ReturnValueWithErrors<RelayTeam>(resultHelperWithTimeBehind.ReturnTopN(results, topN), resultCalculationErrorMessage.ToArray());
		}

		/// <summary>
		/// Tie-breaks in order: teams with a result before those without; a higher cut-off leg
		/// first; then, when the event sorts mini mass starts last, teams without one first. Next,
		/// when the event uses external source times and the cut-off is the last leg at the finish,
		/// the last leg's first parallel's ExternalFinishPosition is compared, with a set value
		/// before none and lower values first. Last comes the result time, any time before none.
		/// </summary>
		static int RelayResultCompare(RelayTeam x, RelayTeam y, RelayTeamResultsOptions resultsOptions, bool compareForEquals)
		{
			int comparison = 0;
			bool xNoResult = x.NoResult(resultsOptions);
			bool yNoResult = y.NoResult(resultsOptions);
			if (xNoResult == yNoResult)
			{
				comparison = 0;
			}
			else if (xNoResult && !yNoResult)
			{
				comparison = 1;
			}
			else if (!xNoResult && yNoResult)
			{
				comparison = -1;
			}
			if (comparison == 0)
			{
				int legNumberLowest = x.LegNumberToUseTeam(resultsOptions.InterimResultSettings);
				// Negated so the team that got further ranks first: cut-off legs 3 and 2 give
				// 3.CompareTo(2) of 1, negated to -1.
				comparison = -legNumberLowest.CompareTo(y.LegNumberToUseTeam(resultsOptions.InterimResultSettings));
			}
			if (comparison == 0 && x.relayClass.Event.RelayResultsSortOrder == ResultsSort.MiniMassStartsLast)
			{
				bool xMassStart = x.AnyMiniMassStart(LegNumberToUseClass(x.relayClass, resultsOptions.InterimResultSettings));
				bool yMassStart = y.AnyMiniMassStart(LegNumberToUseClass(y.relayClass, resultsOptions.InterimResultSettings));
				if (xMassStart == yMassStart)
				{
					comparison = 0;
				}
				else if (xMassStart && !yMassStart)
				{
					comparison = 1;
				}
				else if (!xMassStart && yMassStart)
				{
					comparison = -1;
				}
			}
			bool externalFinishPositionFound = false;
			if (comparison == 0 && x.eventObj.ExternalSourceTimes && LegNumberToUseClass(x.relayClass, resultsOptions.InterimResultSettings) == x.RelayClass.NumLegs)
			{
				if (resultsOptions.InterimResultSettings == null || resultsOptions.InterimResultSettings.Interim == null || resultsOptions.InterimResultSettings.Interim.IsFinish)
				{
					ManualValueInteger xPosition = x.GetEntryEvent(new RelayClass.LegAndParallelNumber(x.relayClass.NumLegs, 1)).GetManualValue("ExternalFinishPosition") as ManualValueInteger;
					ManualValueInteger yPosition = y.GetEntryEvent(new RelayClass.LegAndParallelNumber(y.relayClass.NumLegs, 1)).GetManualValue("ExternalFinishPosition") as ManualValueInteger;
					if (xPosition != null || yPosition != null)
					{
						externalFinishPositionFound = true;
						if (xPosition != null && yPosition == null)
						{
							comparison = -1;
						}
						else if (xPosition == null && yPosition != null)
						{
							comparison = 1;
						}
						else
						{
							comparison = xPosition.Value.CompareTo(yPosition.Value);
						}
					}
				}
			}
			// Result time is compared only when no external finish position settled the order.
			if (!externalFinishPositionFound && comparison == 0)
			{
				TimeSpan? xTime = x.GetResultTime(resultsOptions);
				TimeSpan? yTime = y.GetResultTime(resultsOptions);
				if (!xTime.HasValue && !yTime.HasValue)
				{
					comparison = 0;
				}
				else if (xTime.HasValue && !yTime.HasValue)
				{
					comparison = -1;
				}
				else if (!xTime.HasValue && yTime.HasValue)
				{
					comparison = 1;
				}
				else
				{
					comparison = xTime.Value.CompareTo(yTime.Value);
				}
			}
			return comparison;
		}

		/// <summary>
		/// The interim leg when interim settings exist, otherwise the class's last leg.
		/// </summary>
		static int LegNumberToUseClass(RelayClass relayClass, RelayInterimResultSettings interimResultSettings)
		{
			if (interimResultSettings != null)
			{
				return interimResultSettings.LegNumber;
			}
			else
			{
				return relayClass.NumLegs;
			}
		}

		#endregion
	}
}
