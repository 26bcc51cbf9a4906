/*
 * Builds per-card views of SI punches for the safety check of who may still be out on the course,
 * and groups and sorts them for lists and per-control summaries. The static entry points gather
 * punches either from a SiCard tied to an entry or, for punches with no entry, by card number.
 * They wrap them in a SafetyCardEntry or in a SafetyCardUnidentified subtype chosen by a
 * previous-use, card-archive and fallback lookup. The base constructor sorts each card's punches
 * by time and keeps the outstanding ones and a last punch, which legends, notes and the sort keys
 * then read. Results are ordered by SafetyCardSorter, which applies the caller's sort orders in
 * turn until one separates two cards.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// One safety view of a card number: the kept punches and the last punch come from the base
	/// class, and each subclass supplies name, club, class and start time from its own source. The
	/// constructor is private, so only the nested types in this class can derive from it.
	/// </summary>
	public abstract class SafetyCard
	{
		/// <summary>Sort order for summaries.</summary>
		public enum SortOrder
		{
			/// <summary>Punch time. Not valid in SafetyCard.ControlSummary(), i.e. when a control is specified.</summary>
			PunchTime,
			CardNumber,
			BibNumber,
			Name,
			/// <summary>Youngest competitor first irrespective of punch time.</summary>
			Age,
			Course,
			/// <summary>Punch control. Not valid in SafetyCard.ControlSummaries(), i.e. when no control is specified.</summary>
			Control,
			Class,
			RelayLeg
		}

		#region Sorter

		/// <summary>
		/// Multi-key comparer used with Array.Sort: each SortOrder is tried in the given order and
		/// the first non-zero result wins. When every key ties, or no keys are given, the result is
		/// 0 and the unstable Array.Sort leaves those cards in no set order.
		/// </summary>
		private class SafetyCardSorter : IComparer<SafetyCard>
		{
			private Event eventObj;
			/// <summary>
			/// Never null after construction; an empty array makes every pair compare equal.
			/// </summary>
			private SortOrder[] sortOrders;

			private CourseClassSortHelper.ClassSorter classSorter;
			/// <summary>
			/// Built on first use and then cached, so the class list is read at most once per
			/// sorter. GetControlSummaries shares one sorter across all its summaries for this
			/// reason.
			/// </summary>
			private CourseClassSortHelper.ClassSorter ClassSorter
			{
				get
				{
					if(classSorter == null)
					{
						Class[] classes = Class.GetClassesForEvent(eventObj);
						classSorter = new CourseClassSortHelper.ClassSorter(eventObj, Class.AreAnyTrueClasses(classes));
					}
					return classSorter;
				}
			}

			/// <summary>
			/// A null array, for example from an explicit null passed to the params argument, is
			/// replaced by an empty one so Compare can always build its queue.
			/// </summary>
			public SafetyCardSorter(Event eventObj, params SortOrder[] sortOrders)
			{
				this.eventObj = eventObj;
				this.sortOrders = sortOrders ?? new SortOrder[0];
			}

			public int Compare(SafetyCard x, SafetyCard y)
			{
				int result = 0;
				// A fresh queue per call keeps Compare free of shared mutable state across calls;
				// the loop stops at the first key that gives a non-zero result.
				Queue<SortOrder> sortQueue = new Queue<SortOrder>(sortOrders);
				while(sortQueue.Count > 0 && result == 0)
				{
					SortOrder sortOrder = sortQueue.Dequeue();
					switch(sortOrder)
					{
						case SortOrder.PunchTime:
							// Uses the approximate time when the calculated time is null.
							// GetOutstandingCards leaves out a card without kept punches, so
							// LastPunch is set here.
							result = CommonFunctions.CompareTimes(x.LastPunch.CalculatedTimeOfDayApproxIfNull, y.LastPunch.CalculatedTimeOfDayApproxIfNull, true);
							break;

						case SortOrder.CardNumber:
							result = x.CardNumber.CompareTo(y.CardNumber);
							break;

						case SortOrder.BibNumber:
							result = BibNumberTable.CompareBibNumbers(x.BibNumberForDisplay(false), y.BibNumberForDisplay(false), true);
							break;

						case SortOrder.Name:
							// Bool comparison puts false before true, so cards whose name is a
							// hire-card organisation name come after all personal names. Names are
							// compared only when both cards are on the same side of that split.
							result = x.NameIsHireCardOrganisationName.CompareTo(y.NameIsHireCardOrganisationName);
							if(result == 0)
								result = NameStyleType.Compare(x.ForenameSurnameInternal(true), y.ForenameSurnameInternal(true), x.NameNotForenameSurnameInternal(true), y.NameNotForenameSurnameInternal(true));
							break;

						case SortOrder.Age:
							// Cards without a date of birth sort first. Otherwise the comparison
							// is negated, so later dates come first: born 2010 against born 1990
							// gives a positive CompareTo, times -1, so the 2010 card sorts ahead.
							if(x.DateOfBirth == null && y.DateOfBirth == null)
								result = 0;
							else if(x.DateOfBirth != null && y.DateOfBirth == null)
								result = 1;
							else if(x.DateOfBirth == null && y.DateOfBirth != null)
								result = -1;
							else
								result = (x.DateOfBirth.Value.CompareTo(y.DateOfBirth.Value)) * -1;
							break;

						case SortOrder.Course:
							// Cards with no class, which includes every unidentified card, sort
							// before cards with a class; courses are compared only when both have
							// one.
							if(x.Class == null && y.Class == null)
								result = 0;
							else if(x.Class != null && y.Class == null)
								result = 1;
							else if(x.Class == null && y.Class != null)
								result = -1;
							else
								result = CourseClassSortHelper.CompareCourses(x.Class.Course, y.Class.Course);
							break;

						case SortOrder.Class:
							// Same null ordering as Course; only two non-null classes reach the
							// lazily built ClassSorter.
							if(x.Class == null && y.Class == null)
								result = 0;
							else if(x.Class != null && y.Class == null)
								result = 1;
							else if(x.Class == null && y.Class != null)
								result = -1;
							else
								result = ClassSorter.Compare(x.Class, y.Class);
							break;

						case SortOrder.RelayLeg:
							// Cards with no relay leg, including all unidentified cards, sort
							// first.
							if(x.RelayLegAndParallelNumber == null && y.RelayLegAndParallelNumber == null)
								result = 0;
							else if(x.RelayLegAndParallelNumber != null && y.RelayLegAndParallelNumber == null)
								result = 1;
							else if(x.RelayLegAndParallelNumber == null && y.RelayLegAndParallelNumber != null)
								result = -1;
							else
								result = x.RelayLegAndParallelNumber.CompareTo(y.RelayLegAndParallelNumber);
							break;

						case SortOrder.Control:
							// The control is found from each card's last punch, so in a
							// per-control summary it is the control that card's kept punches
							// belong to. Cards whose station maps to no master sort before mapped
							// ones, and two unmapped cards fall back to the helper's control
							// order.
							ControlMaster controlMasterX = eventObj.GetControlMasterForStation(x.LastPunch.StationConfig);
							ControlMaster controlMasterY = eventObj.GetControlMasterForStation(y.LastPunch.StationConfig);
							if(controlMasterX == null && controlMasterY == null)
								result = PunchDataHelper.CompareControlOrder(x.LastPunch, y.LastPunch);
							else if(controlMasterX == null && controlMasterY != null)
								result = -1;
							else if(controlMasterX != null && controlMasterY == null)
								result = 1;
							else
								result = controlMasterX.PublishedCode.CompareTo(controlMasterY.PublishedCode);
							break;

						default:
							// Reached only for an enum value with no case above.
							throw new ApplicationException("Unknown sort order: " + sortOrder);
					}
				}
				return result;
			}
		}
		#endregion

		#region ControlSummary

		/// <summary>
		/// The cards seen at one control, with counts of how many are unidentified and how many are
		/// tied to entries. The array is stored as given and must not be null, since the
		/// constructor enumerates it.
		/// </summary>
		public class ControlSummary
		{
			private ControlMaster control;
			private SafetyCard[] safetyCards;
			private int unidentified;

			public ControlSummary(ControlMaster control, SafetyCard[] safetyCards)
			{
				this.control = control;
				this.safetyCards = safetyCards;

				unidentified = 0;
				// Counted once here; the card array is not re-read afterwards, so the counts
				// assume it is not changed later.
				foreach(SafetyCard safetyCard in safetyCards)
				{
					if(safetyCard.Unidentified)
						unidentified++;
				}
			}

			public ControlMaster Control
			{
				get { return control; }
			}

			public SafetyCard[] SafetyCards
			{
				get { return safetyCards; }
			}

			public int SiCards
			{
				// Derived rather than stored: for example 5 cards with 2 unidentified gives 3.
				get { return safetyCards.Length - unidentified; }
			}

			public int Unidentified
			{
				get { return unidentified; }
			}
		}
		#endregion

		#region SafetyCardEntry

		/// <summary>
		/// Safety view for a card that belongs to an entry; the personal details are read from the
		/// entry behind the SiCard each time they are asked for.
		/// </summary>
		private class SafetyCardEntry: SafetyCard
		{
			SiCard siCard;

			/// <summary>
			/// Null when no source in the entry's start-time list was found.
			/// </summary>
			StoredTimeSource? startTime = null;

			public SafetyCardEntry(SiCard siCard, PunchBase[] punches, bool includeDeleted)
				:base(siCard.EntryEvent.Event, siCard.CardNumber, punches, includeDeleted)
			{
				this.siCard = siCard;

				//Find start time: first preference for start time source requiring punch, second preference for commentary from entry.
				StoredTimeSource[] startTimeSources = CommentaryData.GetStartTimeSources(this.siCard.EntryEvent);
				foreach(StoredTimeSource startTimeSource in startTimeSources)
				{
					if(startTimeSource.Found && TimePrecedenceHelper.SourceRequiringPunch(startTimeSource.Source))
					{
						this.startTime = startTimeSource;
						break;
					}
				}
				if(startTime == null)
				{
					// The fallback loop has no break, so the last found source in the array's
					// order is the one kept.
					foreach(StoredTimeSource startTimeSource in startTimeSources)
					{
						if(startTimeSource.Found)
							this.startTime = startTimeSource;
					}
				}
			}

			public override string Source
			{
				get { return "Entry"; }
			}

			/// <summary>
			/// Always false here, which ControlSummary counts as an identified card.
			/// </summary>
			public override bool Unidentified
			{
				get { return false; }
			}

			public override BibNumberAndColour BibNumberForDisplay(bool forPublic)
			{
				return siCard.BibNumberForDisplay(forPublic);
			}

			protected override ForenameSurname ForenameSurname(bool forSort)
			{
				return ForenameSurnameFromSiCard(siCard, forSort);
			}

			protected override string NameNotForenameSurname
			{
				get { return siCard.EntryEvent.Entry.NameForDisplay; }
			}

			public override string Category
			{
				get { return siCard.EntryEvent.Entry.Category; }
			}

			public override string Club
			{
				get { return siCard.EntryEvent.Club; }
			}

			public override string Country
			{
				get { return siCard.EntryEvent.Entry.Country; }
			}

			public override Date? DateOfBirth
			{
				get { return DateOfBirthFromSiCard(siCard); }
			}

			public override Class Class
			{
				get { return siCard.EntryEvent.Class; }
			}

			public override string SafetyComment
			{
				get { return siCard.EntryEvent.SafetyComment; }
			}

			public override StoredTimeSource? StartTime
			{
				get { return startTime; }
			}

			protected override RelayClass.LegAndParallelNumber RelayLegAndParallelNumber
			{
				get { return siCard.EntryEvent.RelayLegAndParallelNumber; }
			}
		}
		#endregion

		#region SafetyCardUnidentified

		/// <summary>
		/// Views for card numbers whose punches have no entry. Class, bib, relay leg, safety
		/// comment and start time are always empty here; the subtypes differ only in where the name
		/// and personal details come from.
		/// </summary>
		private abstract class SafetyCardUnidentified : SafetyCard
		{
			/// <summary>
			/// Chooses the detail source in a fixed order. Under EntryThenArchive, the card's most
			/// recent previous use wins. Otherwise an archive record with Owned or LostOwned status
			/// gives the owner's details, and Hire or LostHire gives the hire view. Any other
			/// outcome, including an archive record with another status or none at all, gives
			/// SafetyCardUnknown.
			/// </summary>
			public static SafetyCardUnidentified CreateSafetyCardUnidentified(Event eventObj, int cardNumber, PunchBase[] punches, bool includeDeleted)
			{
				if(eventObj.AutoDownloadCardMatch == CardMatchMode.EntryThenArchive)
				{
					SiCard mostRecentPreviousUseSiCard = EntryEvent.GetMostRecentPreviousUse(eventObj, cardNumber);
					if(mostRecentPreviousUseSiCard != null)
						return new SafetyCardPreviousEntry(mostRecentPreviousUseSiCard, punches, includeDeleted);
				}

				CardArchive cardArchive = CardArchive.FindByCardNumber(eventObj.Database, cardNumber);
				if(cardArchive != null)
				{
					switch(cardArchive.Status)
					{
						case CardArchiveStatus.Owned:
						case CardArchiveStatus.LostOwned:
							return new SafetyCardArchiveOwned(eventObj, cardArchive, punches, includeDeleted);

						case CardArchiveStatus.Hire:
						case CardArchiveStatus.LostHire:
							return new SafetyCardArchiveHired(eventObj, cardArchive, punches, includeDeleted);
					}
				}

				return new SafetyCardUnknown(eventObj, cardNumber, punches, includeDeleted);
			}

			public SafetyCardUnidentified(Event eventObj, int cardNumber, PunchBase[] punches, bool includeDeleted)
				: base(eventObj, cardNumber, punches, includeDeleted)
			{
			}

			public override bool Unidentified
			{
				get { return true; }
			}

			public override BibNumberAndColour BibNumberForDisplay(bool forPublic)
			{
				return BibNumberAndColour.NoBib;
			}

			public override Class Class
			{
				get { return null; }
			}

			public override string SafetyComment
			{
				get { return null; }
			}

			public override StoredTimeSource? StartTime
			{
				get { return null; }
			}

			protected override RelayClass.LegAndParallelNumber RelayLegAndParallelNumber
			{
				get { return null; }
			}

			/// <summary>
			/// Used when nothing is known about the card number, so every personal detail is null
			/// and the display name falls back to an empty string.
			/// </summary>
			private class SafetyCardUnknown : SafetyCardUnidentified
			{
				public SafetyCardUnknown(Event eventObj, int cardNumber, PunchBase[] punches, bool includeDeleted)
					: base(eventObj, cardNumber, punches, includeDeleted)
				{}

				public override string Source
				{
					get { return "None"; }
				}

				protected override ForenameSurname ForenameSurname(bool forSort)
				{
					return null;
				}

				protected override string NameNotForenameSurname
				{
					get { return null; }
				}

				public override string Category
				{
					get { return null; }
				}

				public override string Club
				{
					get { return null; }
				}

				public override string Country
				{
					get { return null; }
				}

				public override Date? DateOfBirth
				{
					get { return null; }
				}
			}

			/// <summary>
			/// Owner details taken from the card archive. Memberships are collected once, in the
			/// event's membership-type order, so Club can pick the first one.
			/// </summary>
			private class SafetyCardArchiveOwned : SafetyCardUnidentified
			{
				private CardArchive cardArchive;
				private List<CardArchiveMembership> cardArchiveMemberships = new List<CardArchiveMembership>();

				public SafetyCardArchiveOwned(Event eventObj, CardArchive cardArchive, PunchBase[] punches, bool includeDeleted)
					: base(eventObj, (int)cardArchive.CardNumber, punches, includeDeleted)
				{
					this.cardArchive = cardArchive;
					// Membership types the archive has no record for are skipped, so the list may
					// be shorter than the event's type list or empty.
					foreach(MembershipTypeConfig.MembershipTypeConfig membershipType in eventObj.CombinedEvent.MembershipTypes)
					{
						CardArchiveMembership cardArchiveMembership = this.cardArchive.GetCardArchiveMembership(membershipType);
						if(cardArchiveMembership != null)
							cardArchiveMemberships.Add(cardArchiveMembership);
					}
				}

				public override string Source
				{
					get { return "Archive"; }
				}

				protected override ForenameSurname ForenameSurname(bool forSort)
				{
					return cardArchive.ForenameSurname;
				}

				protected override string NameNotForenameSurname
				{
					get { return cardArchive.NameForDisplay; }
				}

				public override string Category
				{
					get
					{
						// The category is worked out from the archived gender and date of birth
						// against the event's age date, and is null when the event has no category
						// type.
						if(eventObj.CombinedEvent.CategoryType != null)
							return eventObj.CombinedEvent.CategoryType.CategoryFromGenderDateOfBirth(eventObj.CombinedEvent.DateForAge, cardArchive.Gender, cardArchive.DateOfBirth);
						return null;
					}
				}

				public override string Club
				{
					get
					{
						// Returns the club of the first membership, in membership-type order, that
						// has a non-empty club; null when none has one.
						foreach(CardArchiveMembership cardArchiveMembership in cardArchiveMemberships)
						{
							if(!string.IsNullOrEmpty(cardArchiveMembership.Club))
								return cardArchiveMembership.Club;
						}
						return null;
					}
				}

				public override string Country
				{
					get { return cardArchive.Country; }
				}

				public override Date? DateOfBirth
				{
					get { return cardArchive.DateOfBirth; }
				}
			}

			/// <summary>
			/// Hire card: only the archive's display name is shown. With no forename-surname,
			/// NameForDisplay uses it, and the Name sort groups these cards after personal names.
			/// </summary>
			private class SafetyCardArchiveHired : SafetyCardUnidentified
			{
				private CardArchive cardArchive;

				public SafetyCardArchiveHired(Event eventObj, CardArchive cardArchive, PunchBase[] punches, bool includeDeleted)
					: base(eventObj, (int)cardArchive.CardNumber, punches, includeDeleted)
				{
					this.cardArchive = cardArchive;
				}

				public override string Source
				{
					get { return "Hired"; }
				}

				protected override bool NameIsHireCardOrganisationName
				{
					get { return true; }
				}

				protected override ForenameSurname ForenameSurname(bool forSort)
				{
					return null;
				}

				protected override string NameNotForenameSurname
				{
					get { return cardArchive.NameForDisplay; }
				}

				public override string Category
				{
					get { return null; }
				}

				public override string Club
				{
					get { return null; }
				}

				public override string Country
				{
					get { return null; }
				}

				public override Date? DateOfBirth
				{
					get { return null; }
				}
			}

			/// <summary>
			/// Shows the details of the entry that most recently used this card number. The card
			/// stays counted as unidentified because these punches have no entry of their own.
			/// </summary>
			private class SafetyCardPreviousEntry : SafetyCardUnidentified
			{
				private SiCard previousSiCard;

				public SafetyCardPreviousEntry(SiCard previousSiCard, PunchBase[] punches, bool includeDeleted)
					: base(previousSiCard.EntryEvent.Event, previousSiCard.CardNumber, punches, includeDeleted)
				{
					this.previousSiCard = previousSiCard;
				}

				public override string Source
				{
					get { return "Previous Entry"; }
				}

				protected override ForenameSurname ForenameSurname(bool forSort)
				{
					return ForenameSurnameFromSiCard(previousSiCard, forSort);
				}

				protected override string NameNotForenameSurname
				{
					get { return previousSiCard.EntryEvent.Entry.NameForDisplay; }
				}

				public override string Category
				{
					get { return previousSiCard.EntryEvent.Entry.Category; }
				}

				public override string Club
				{
					get { return previousSiCard.EntryEvent.Entry.Club; }
				}

				public override string Country
				{
					get { return previousSiCard.EntryEvent.Entry.Country; }
				}

				public override Date? DateOfBirth
				{
					get { return DateOfBirthFromSiCard(previousSiCard); }
				}
			}
		}
		#endregion

		#region SafetyCard

		/// <summary>
		/// Members every subtype supplies. Source is a label for where the details came from:
		/// Entry, Previous Entry, Archive, Hired or None. The protected name members are read only
		/// through ForenameSurnameInternal and NameNotForenameSurnameInternal.
		/// </summary>
		public abstract string Source { get; }
		public abstract bool Unidentified { get; }
		public abstract BibNumberAndColour BibNumberForDisplay(bool forPublic);
		protected abstract ForenameSurname ForenameSurname(bool forSort);
		protected abstract string NameNotForenameSurname { get; }
		public abstract string Category { get; }
		public abstract string Club { get; }
		public abstract string Country { get; }
		public abstract Date? DateOfBirth { get; }
		public abstract Class Class { get; }
		public abstract string SafetyComment { get; }
		public abstract StoredTimeSource? StartTime { get; }
		protected abstract RelayClass.LegAndParallelNumber RelayLegAndParallelNumber { get; }

		/// <summary>Get the punches of a download relevant to safety.</summary>
		/// <returns>The RDO punch if it has a time, otherwise the download's punches.</returns>
		public static DownloadPunch[] SafetyPunchesFromDownload(Download download, bool includeDeleted)
		{
			// A download with a timed RDO punch counts only as that one punch. Its status is not
			// checked here, but FilterPunches later filters by the download's status.
			List<DownloadPunch> downloadPunches = new List<DownloadPunch>();
			DownloadPunch rdoPunch = download.RDOPunch;
			if(rdoPunch != null && rdoPunch.CalculatedTimeOfDay != null)
			{
				downloadPunches.Add(rdoPunch);
			}
			else
			{
				foreach(DownloadPunch downloadPunch in download.AllPunchesAsPunch)
				{
					// Without an RDO time, every punch of the download is kept unless it is
					// deleted and deleted punches were not asked for.
					if(includeDeleted || (downloadPunch.PunchStatus != PunchDataStatus.Deleted))
						downloadPunches.Add(downloadPunch);
				}
			}
			return downloadPunches.ToArray();
		}

		/// <summary>
		/// Groups the punches that belong to no entry by card number, combining loose non-download
		/// punches with the safety punches of unidentified downloads. A download that yields no
		/// punches adds no key, so it does not count as a card.
		/// </summary>
		private static Dictionary<int, List<PunchBase>> GetUnidentifiedByCardNumber(Event eventObj, bool includeDeleted)
		{
			Dictionary<int, List<PunchBase>> unidentifiedByCardNumber = new Dictionary<int, List<PunchBase>>();
			foreach(NonDownloadPunch nonDownloadPunch in NonDownloadPunch.GetUnidentified(eventObj, includeDeleted, false))
			{
				// A key is created on the first punch seen for a card number; later punches for
				// that number are added to the same list.
				if(!unidentifiedByCardNumber.ContainsKey(nonDownloadPunch.CardNumber))
					unidentifiedByCardNumber.Add(nonDownloadPunch.CardNumber, new List<PunchBase>());
				unidentifiedByCardNumber[nonDownloadPunch.CardNumber].Add(nonDownloadPunch);
			}

			Download[] unidentifiedDownloads = Download.GetUnidentified(eventObj, null, includeDeleted);
			foreach(Download download in unidentifiedDownloads)
			{
				foreach(DownloadPunch downloadPunch in SafetyPunchesFromDownload(download, includeDeleted))
				{
					if(!unidentifiedByCardNumber.ContainsKey(download.CardNumber))
						unidentifiedByCardNumber.Add(download.CardNumber, new List<PunchBase>());
					unidentifiedByCardNumber[download.CardNumber].Add(downloadPunch);
				}
			}
			return unidentifiedByCardNumber;
		}

		/// <summary>The number of active cards on the course.</summary>
		public static int OutstandingCount(Event eventObj)
		{
			// Sums outstanding entry cards and distinct unidentified card numbers, with deleted
			// punches excluded. For example, 3 outstanding entries plus 5 unidentified punches
			// from cards 101 and 102 gives 5.
			return EntryEvent.GetOutstanding(eventObj).Length + GetUnidentifiedByCardNumber(eventObj, false).Count;
		}

		/// <summary>Get SafetyCards for entries and unidentified downloads which have probably not yet completed their course (and thus be lost in course).</summary>
		/// <param name="eventObj">The event.</param>
		/// <param name="includeDeleted">Whether to include deleted punches.</param>
		/// <param name="sortOrders">The order in which to sort. If two elements are equivalent, the next sort order will be used, and so on.</param>
		public static SafetyCard[] GetOutstandingCards(Event eventObj, bool includeDeleted, params SortOrder[] sortOrders)
		{
			List<SafetyCard> outstandingCards = new List<SafetyCard>();
			foreach(SiCard siCard in EntryEvent.GetOutstanding(eventObj))
			{
				// A card left with no kept punches (its readout deleted on the safety check) has no
				// last punch to show, and is inactive rather than outstanding, as CardUseLegend says.
				SafetyCard safetyCard = GetForSiCard(siCard, includeDeleted);
				if(safetyCard.LastPunch != null)
					outstandingCards.Add(safetyCard);
			}

			// Every unidentified card number becomes one card holding all its punches; unlike
			// entry cards, these are added without a last-punch check.
			Dictionary<int, List<PunchBase>> unidentifiedByCardNumber = GetUnidentifiedByCardNumber(eventObj, includeDeleted);
			foreach(int cardNumber in unidentifiedByCardNumber.Keys)
			{
				outstandingCards.Add(SafetyCardUnidentified.CreateSafetyCardUnidentified(eventObj, cardNumber, unidentifiedByCardNumber[cardNumber].ToArray(), includeDeleted));
			}

			SafetyCard[] safetyCardCollection = outstandingCards.ToArray();

			// Sorted after both sources are merged, so the sort orders apply across identified and
			// unidentified cards together.
			Array.Sort(safetyCardCollection, new SafetyCardSorter(eventObj, sortOrders));

			return safetyCardCollection;
		}

		/// <summary>Create safety card from siCard.</summary>
		/// <param name="siCard">SiCard.</param>
		/// <param name="includeDeleted">Whether to include deleted punches.</param>
		public static SafetyCard GetForSiCard(SiCard siCard, bool includeDeleted)
		{
			// Loose punches and download punches are merged here; FilterPunches in the base
			// constructor puts them into time order.
			List<PunchBase> allPunches = new List<PunchBase>();

			foreach(SiCardNonDownloadPunch siCardNonDownloadPunch in siCard.PunchesNonDownload(includeDeleted))
			{
				allPunches.Add(siCardNonDownloadPunch.NonDownloadPunch);
			}
			foreach(SiCardDownload siCardDownload in siCard.Downloads(includeDeleted))
			{
				// Each download contributes either its timed RDO punch or its own punch list, as
				// chosen in SafetyPunchesFromDownload.
				allPunches.AddRange(SafetyPunchesFromDownload(siCardDownload.Download, includeDeleted));
			}

			return new SafetyCardEntry(siCard, allPunches.ToArray(), includeDeleted);
		}

		/// <summary>Get each ControlMaster paired with all cards which have punched at one of the master's controls.</summary>
		/// <param name="eventObj">The event.</param>
		/// <param name="includeDeleted">Whether to include deleted punches.</param>
		/// <param name="sortOrdersEachSummary">The order in which to sort.</param>
		public static ControlSummary[] GetControlSummaries(Event eventObj, bool includeDeleted, params SortOrder[] sortOrdersEachSummary)
		{
			// Each card gets one SafetyCard per control it punched, holding only that control's
			// punches. A card can therefore appear in several summaries, and in each its last
			// punch is at that control.
			Dictionary<ControlMaster, List<SafetyCard>> cardsByControl = new Dictionary<ControlMaster, List<SafetyCard>>();

			foreach(EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEventSiCardJoin(eventObj))
			{
				foreach(SiCard siCard in entryEvent.SiCards)
				{
					Dictionary<ControlMaster, List<PunchBase>> punchesOnControlThisSiCard = new Dictionary<ControlMaster, List<PunchBase>>();
					foreach(PunchBase punch in siCard.PunchesCombined(includeDeleted))
					{
						// Punches whose station maps to no control master are dropped from every
						// summary.
						ControlMaster control = eventObj.GetControlMasterForStation(punch.StationConfig);
						if(control != null)
						{
							if(!punchesOnControlThisSiCard.ContainsKey(control))
								punchesOnControlThisSiCard.Add(control, new List<PunchBase>());
							punchesOnControlThisSiCard[control].Add(punch);
						}
					}

					foreach(ControlMaster control in punchesOnControlThisSiCard.Keys)
					{
						if(!cardsByControl.ContainsKey(control))
							cardsByControl.Add(control, new List<SafetyCard>());
						cardsByControl[control].Add(new SafetyCardEntry(siCard, punchesOnControlThisSiCard[control].ToArray(), includeDeleted));
					}
				}
			}

			//Add cards which are not associated with an entry/si card (unidentified).
			Dictionary<int, List<PunchBase>> unidentifiedByCardNumber = GetUnidentifiedByCardNumber(eventObj, includeDeleted);
			foreach(int cardNumber in unidentifiedByCardNumber.Keys)
			{
				Dictionary<ControlMaster, List<PunchBase>> punchesOnControlForCardNumber = new Dictionary<ControlMaster, List<PunchBase>>();
				foreach(PunchBase punch in unidentifiedByCardNumber[cardNumber])
				{
					ControlMaster control = eventObj.GetControlMasterForStation(punch.StationConfig);
					if(control != null)
					{
						if(!punchesOnControlForCardNumber.ContainsKey(control))
							punchesOnControlForCardNumber.Add(control, new List<PunchBase>());
						punchesOnControlForCardNumber[control].Add(punch);
					}
				}

				foreach(ControlMaster control in punchesOnControlForCardNumber.Keys)
				{
					if(!cardsByControl.ContainsKey(control))
						cardsByControl.Add(control, new List<SafetyCard>());
					// Unidentified cards go through the same per-control split, with their details
					// looked up separately for each control they punched.
					cardsByControl[control].Add(SafetyCardUnidentified.CreateSafetyCardUnidentified(eventObj, cardNumber, punchesOnControlForCardNumber[control].ToArray(), includeDeleted));
				}
			}

			SafetyCardSorter sorter = new SafetyCardSorter(eventObj, sortOrdersEachSummary);

			List<ControlSummary> allControlSummaries = new List<ControlSummary>();
			// Output follows the event's control list, and a control nobody punched still gets an
			// empty summary. Controls found only in cardsByControl but absent from that list are
			// not returned.
			foreach(ControlMaster control in eventObj.ControlMasters)
			{
				if(!cardsByControl.ContainsKey(control))
				{
					allControlSummaries.Add(new ControlSummary(control, new SafetyCard[0]));
				}
				else
				{
					SafetyCard[] safetyCardCollection = cardsByControl[control].ToArray();

					Array.Sort(safetyCardCollection, sorter);

					allControlSummaries.Add(new ControlSummary(control, safetyCardCollection));
				}
			}
			return allControlSummaries.ToArray();
		}

		/// <summary>As GetControlSummaries() but only for a single control. Note: still marked public despite internal use to match GetControlSummaries() and also to not be so confusing.</summary>
		/// <param name="master">The control.</param>
		/// <param name="includeDeleted">Whether to include deleted punches.</param>
		/// <param name="sortOrdersInSummary">The order in which to sort.</param>
		public static ControlSummary GetControlSummary(ControlMaster master, bool includeDeleted, params SortOrder[] sortOrdersInSummary)
		{
			List<SafetyCard> cardsOnMaster = new List<SafetyCard>();
			foreach(EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEventSiCardJoin(master.Event))
			{
				foreach(SiCard siCard in entryEvent.SiCards)
				{
					List<PunchBase> punchesOnControlThisSiCard = new List<PunchBase>();
					foreach(PunchBase punch in siCard.PunchesCombined(includeDeleted))
					{
						// Matching here uses the master's own station test, not the event-wide
						// station lookup, and punches without a station are skipped.
						if(punch.StationConfig != null && master.ContainsStationCourseMatch(punch.StationConfig))
							punchesOnControlThisSiCard.Add(punch);
					}
					// Cards with no punch at this control are left out of the summary entirely.
					if(punchesOnControlThisSiCard.Count > 0)
						cardsOnMaster.Add(new SafetyCardEntry(siCard, punchesOnControlThisSiCard.ToArray(), includeDeleted));
				}
			}

			//Add cards which are not associated with an entry/si card (unidentified).
			Dictionary<int, List<PunchBase>> unidentifiedByCardNumber = GetUnidentifiedByCardNumber(master.Event, includeDeleted);
			foreach(int cardNumber in unidentifiedByCardNumber.Keys)
			{
				List<PunchBase> punchesOnMaster = new List<PunchBase>();
				foreach(PunchBase punch in unidentifiedByCardNumber[cardNumber])
				{
					if(punch.StationConfig != null && master.ContainsStationCourseMatch(punch.StationConfig))
						punchesOnMaster.Add(punch);
				}
				if(punchesOnMaster.Count > 0)
					cardsOnMaster.Add(SafetyCardUnidentified.CreateSafetyCardUnidentified(master.Event, cardNumber, punchesOnMaster.ToArray(), includeDeleted));
			}

			SafetyCard[] safetyCardCollection = cardsOnMaster.ToArray();

			Array.Sort(safetyCardCollection, new SafetyCardSorter(master.Event, sortOrdersInSummary));

			return new ControlSummary(master, safetyCardCollection);
		}

		/// <summary>Returns a string describing how the card is being used.</summary>
		/// <remarks>String is of the form: " (Returned 8:12, Lost/Broken, Outstanding: Start at 12:00, Inactive, Force Valid Result) Download note; Comment"</remarks>
		/// <returns>String for the comment column of a table of competitors.</returns>
		public static string CardUseLegend(SiCard siCard)
		{
			// Sections are appended in a fixed order: Lost/Broken, Returned, then Outstanding or
			// Inactive, then Force Valid Result.
			List<string> sections = new List<string>();
			string finalComment = string.Empty;

			if(siCard.CardLostBroken) sections.Add("Lost/Broken");

			if(siCard.ReturnedTime != null) sections.Add("Returned " + siCard.EntryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, siCard.ReturnedTime.Value, false));

			// The outstanding check runs only for cards neither returned nor lost or broken.
			if(siCard.ReturnedOrLostBroken == false)
			{
				// Deleted punches are excluded, so any kept punch is Ok or Unknown and LastPunch
				// is then the latest of them, never null inside the branch below.
				SafetyCard safetyCard = GetForSiCard(siCard, false);

				if(safetyCard.AllOutstandingPunches.Length > 0)
				{
					string controlLegend = ControlLegend(safetyCard.LastPunch, siCard.EntryEvent.Event);
					sections.Add("Outstanding: " + controlLegend + " at " + safetyCard.LastPunch.CalculatedTimeOfDaySafety(TimeFormatType.Display, false));
					// Safety notes are added only for an outstanding card, after the bracketed
					// sections.
					finalComment = safetyCard.SafetyNotes;
				}
				else
				{
					sections.Add("Inactive");
				}
			}

			if(siCard.ForceValidResult) sections.Add("Force Valid Result");

			//Construct result in a pretty way.
			string result = string.Empty;
			// With no sections and no notes the result is an empty string. Otherwise it starts
			// with a space, for example " (Returned 8:12, Force Valid Result)", so callers can
			// append it directly after a name.
			if(sections.Count > 0)
				result += " (" + string.Join(", ", sections.ToArray()) + ")";
			if(!string.IsNullOrEmpty(finalComment))
				result += " " + finalComment;

			return result;
		}

		/// <summary>Get a string to use to describe a control, e.g. "Download S316162 Split" or "Control 45-243".</summary>
		public static string ControlLegend(PunchBase punch, Event eventObj)
		{
			string prefix = string.Empty;
			// Punches from a readout are prefixed so they are not mistaken for a control visit.
			if(punch is DownloadPunch)
				prefix = "Download ";
			// Prefers the control master's text, then the raw station config's, and returns only
			// the prefix, which may be empty, when the punch has neither.
			ControlMaster master = eventObj.GetControlMasterForStation(punch.StationConfig);
			if(master != null)
				return prefix + master;
			if(punch.StationConfig != null)
				return prefix + punch.StationConfig;
			return prefix;
		}

		/// <summary>The status of the set of punches: deleted/disqualified/valid.</summary>
		public static PunchDataStatus PunchStatus(PunchBase punch)
		{
			// A punch that belongs to a download takes the download's status, so deleting a
			// download marks all its punches deleted here.
			if(punch.DownloadData != null)
			{
				return punch.DownloadData.DownloadStatus;
			}
			else
			{
				return punch.PunchStatus;
			}
		}
		#endregion

		#region Internals

		/// <summary>
		/// Returns a competitor's name only when a specific competitor holds the card. Under
		/// entry-name styles it returns null, so the entry name is used. Otherwise it returns the
		/// first competitor's name, but only for sorting; for display it returns null.
		/// </summary>
		private static ForenameSurname ForenameSurnameFromSiCard(SiCard siCard, bool forSort)
		{
			if(siCard.Competitor != null)
				return siCard.Competitor.ForenameSurname;

			if(siCard.EntryEvent.Event.CombinedEvent.NameStyleType.UseEntryNames(siCard.EntryEvent.Entry.Competitors.Length))
				return null;

			if(!forSort)
				return null;

			if(siCard.EntryEvent.Entry.Competitors.Length > 0)
			{
				return siCard.EntryEvent.Entry.Competitors[0].ForenameSurname;
			}
			return null;
		}

		private static Date? DateOfBirthFromSiCard(SiCard siCard)
		{
			//Take from specific competitor.
			if(siCard.EntryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor && siCard.Competitor.DateOfBirth != null)
				return siCard.Competitor.DateOfBirth.Value;

			//Take most recent from any of the competitors.
			Date? oldestCompetitorDateOfBirth = null;
			// Keeps the latest date of birth among the entry's competitors, that is the youngest,
			// and skips unknown dates. It returns null when none is known.
			foreach(GenderDateOfBirth competitorDateOfBirth in siCard.EntryEvent.Entry.CompetitorGenderDOBs)
			{
				if(competitorDateOfBirth.DateOfBirth != null)
				{
					if(oldestCompetitorDateOfBirth == null || competitorDateOfBirth.DateOfBirth.Value > oldestCompetitorDateOfBirth.Value)
						oldestCompetitorDateOfBirth = competitorDateOfBirth.DateOfBirth;
				}
			}
			return oldestCompetitorDateOfBirth;
		}

		/// <summary>
		/// The base constructor runs before any subclass constructor body, so fields those bodies
		/// assign are still unset here. FilterPunches must not call the abstract members for that
		/// reason.
		/// </summary>
		private SafetyCard(Event eventObj, int cardNumber, PunchBase[] punches, bool includeDeleted)
		{
			this.eventObj = eventObj;
			this.cardNumber = cardNumber;
			FilterPunches(punches, includeDeleted);
		}

		private void FilterPunches(PunchBase[] punches, bool includeDeleted)
		{
			// Sorts the caller's array in place; every caller passes a freshly built array.
			Array.Sort(punches, PunchBase.CompareTimeOrder);

			bool anyDeleted = false;
			bool anyOk = false;
			PunchBase firstOkPunch = null;

			List<PunchBase> outstandingPunchList = new List<PunchBase>();
            foreach (PunchBase punch in punches)
            {
                // Only Deleted, Ok and Unknown punches are kept; a punch with any other status is
                // dropped. Deleted punches are kept only when asked for.
                switch (PunchStatus(punch))
                {
                    case PunchDataStatus.Deleted:
                        if (!includeDeleted)
                            continue;
                        outstandingPunchList.Add(punch);
                        anyDeleted = true;
                        break;

                    case PunchDataStatus.Ok:
                    case PunchDataStatus.Unknown:
                        outstandingPunchList.Add(punch);
                        anyOk = true;
                        // Overwritten on each Ok or Unknown punch, so after the loop it holds the
                        // latest such punch in time order.
                        firstOkPunch = punch;
                        break;
                }
            }
			outstandingPunches = outstandingPunchList.ToArray();

			// When deleted and kept punches are mixed, the last punch is the latest non-deleted
			// one, so a later deleted punch does not set the shown position or time. With no kept
			// punches lastPunch stays null, which GetOutstandingCards treats as inactive.
			if(anyDeleted && anyOk)
				lastPunch = firstOkPunch;
			else if(outstandingPunches.Length > 0)
				lastPunch = outstandingPunches[outstandingPunches.Length-1];
		}
		#endregion

		#region Public

		public PunchBase LastPunch
		{
			get { return lastPunch; }
		}

		public int CardNumber
		{
			get { return cardNumber; }
		}

		/// <summary>
		/// Only the hire view overrides this; it is the first key of the Name sort.
		/// </summary>
		protected virtual bool NameIsHireCardOrganisationName
		{
			get { return false; }
		}

		private ForenameSurname ForenameSurnameInternal(bool forSort)
		{
			// Under a name style without competitor names, every card falls back to
			// NameNotForenameSurname, whatever the subclass would return.
			if(!eventObj.CombinedEvent.NameStyleType.UseCompetitorNames)
				return null;
			return ForenameSurname(forSort);
		}

		private string NameNotForenameSurnameInternal(bool forSort)
		{
			// Returns the alternative name only when no forename-surname applies, so at most one
			// of the two name forms is non-null.
			return ForenameSurnameInternal(forSort) != null ? null : NameNotForenameSurname;
		}

		public string NameForDisplay
		{
			get
			{
				ForenameSurname forenameSurname = ForenameSurnameInternal(false);
				if(!GaldaVio.SiTimingBase.ForenameSurname.IsNullOrEmpty(forenameSurname))
					return eventObj.CombinedEvent.NameStyleType.CompetitorNameForDisplay(forenameSurname);
				// Falls back to an empty string rather than null when no name is known.
				return NameNotForenameSurnameInternal(false) ?? string.Empty;
			}
		}

		public string SafetyNotes
		{
			get
			{
				List<string> safetyNotes = new List<string>();

				// The card's safety comment comes first, followed by punch notes in time order,
				// joined with "; ". For example "Injured" plus two punches noted "Seen ok" gives
				// "Injured; Seen ok".
				if(!string.IsNullOrEmpty(SafetyComment))
					safetyNotes.Add(SafetyComment);

				foreach(PunchBase punch in outstandingPunches)
				{
					// The check also leaves out a punch note that matches the safety comment.
					if(!string.IsNullOrEmpty(punch.Notes) && !safetyNotes.Contains(punch.Notes)) //Avoid showing the same note multiple times, e.g. when a control is visited more than once.
						safetyNotes.Add(punch.Notes);
				}

				return string.Join("; ", safetyNotes.ToArray());
			}
		}

		public PunchBase[] AllOutstandingPunches
		{
			get { return outstandingPunches; }
		}

		/// <summary>
		/// True when at least one kept punch is not deleted. When deleted punches were excluded at
		/// construction, this is true exactly when any punch was kept.
		/// </summary>
		public bool OutstandingAndNotDeleted
		{
			get
			{
				foreach(PunchBase punch in outstandingPunches)
				{
					if(PunchStatus(punch) != PunchDataStatus.Deleted)
						return true;
				}
				return false;
			}
		}
		#endregion

		#region Fields

		/// <summary>
		/// Read by the nested subclasses as well as here; set once in the constructor.
		/// </summary>
		private Event eventObj;
		private int cardNumber;
		/// <summary>
		/// Set in FilterPunches in time order and never null after construction, though it may be
		/// empty.
		/// </summary>
		private PunchBase[] outstandingPunches;
		/// <summary>
		/// Null only when no punch was kept.
		/// </summary>
		private PunchBase lastPunch;
		#endregion
	}
}
