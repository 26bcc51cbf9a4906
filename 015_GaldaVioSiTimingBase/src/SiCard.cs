using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;

namespace GaldaVio.SiTimingBase
{
	/// <summary>An SI card used by a specific entry/competitor in an event.</summary>
	public class SiCard : BibNumberTableBase
	{
		private EntryEvent entryEvent;

		private Competitor competitor; //null if not specific to a competitor


		private RetiredFields retiredFields;


		#region Getters

		internal static void GetSiCardsForEntryEvent(EntryEvent entryEvent)
		{
			if (!entryEvent.IsNewRecord)
			{
				SqlBuilder sqlBuilder = new SqlBuilder();
				SiCard rec = new SiCard(entryEvent);
				sqlBuilder.AddSimpleSelect(rec);
				sqlBuilder.Append(" WHERE ");
				sqlBuilder.AddWhereEquals(rec.entryEventId, entryEvent.ID);
				GetDataSet<SiCard>(entryEvent.Database, sqlBuilder, delegate()
				{
					return new SiCard(entryEvent);
				}, null, null);
			}
		}

		#endregion


		#region Constructors

		/// <summary>Add new SiCard to the database.</summary>
		public SiCard(EntryEvent entryEvent, int cardNumber)
			: this(entryEvent)
		{
			this.cardNumber.Value = cardNumber;

			entryEvent.AddSiCard(this);
		}

		/// <summary>Existing SiCard create class.</summary>
		internal SiCard(EntryEvent entryEvent)
			: base(entryEvent.Database, "SiCard")
		{
			this.entryEvent = entryEvent;

			retiredFields = new RetiredFields(this);

			entryEventId = new DataFieldGuid(this, "EntryEventID", entryEvent);
			// Patch 167 renamed the column from EntryStageID, so older databases still map to this
			// field.
			entryEventId.SetOldName("EntryStageID", 167);
			entryEventId.Value = entryEvent.ID;

			// The Competitor passed here is a new, unsaved placeholder. It appears to act only as
			// the reference type for the foreign key.
			competitorId = new DataFieldGuidNullable(this, "CompetitorID", new Competitor(new Entry(entryEvent.Event.CombinedEvent)));

			cardNumber = new DataFieldInt(this, "CardNumber");

			cardLostBroken = new DataFieldBoolean(this, "CardLostBroken", false);

			anyData = new DataFieldBoolean(this, "AnyData", false, true);

			numberDownloads = new DataFieldInt(this, "NumberDownloads", 0, true);

			maxControlPunches = new DataFieldInt(this, "MaxControlPunches", 0, true);

			returnedTime = new DataFieldTimeNullable(this, "ReturnedTime", true);

			returnedTime.PatchNumberCreated = 330;

			lastDownload = new DataFieldTimeNullable(this, "LastDownload", true);

			lastDownload.PatchNumberCreated = 330;

			forceValidResult = new DataFieldBoolean(this, "ForceValidResult", false, false);

			forceValidResult.PatchNumberCreated = 331;

			// A card number is unique within an entry event. A competitor can hold at most one
			// card row through index2.
			index1 = new DataIndex(this, 1, true, new DataField[] { entryEventId, cardNumber});
			index2 = new DataIndex(this, 2, true, new DataField[] { competitorId });
		}

		#endregion


		#region Collections

		/// <summary>
		/// The third and fourth collections only create rows for restoring old backups. They never
		/// list or find existing records.
		/// </summary>
		public override DataCollection[] Collections
		{
			get
			{
				return new DataCollection[]
				{
					new DataCollection(
						delegate()
						{
							return new SiCardDownload(this);
						},
						delegate()
						{
							LazyLoadDownloads();
							return downloads.ToArray();
						},
						delegate(Guid id)
						{
							LazyLoadDownloads();
							foreach (SiCardDownload download in downloads)
								if (download.ID == id) return download;
							return null;
						}
					),
					new DataCollection(
						delegate()
						{
							return new SiCardNonDownloadPunch(this);
						},
						delegate()
						{
							LazyLoadPunches();
							return punches.ToArray();
						},
						delegate(Guid id)
						{
							LazyLoadPunches();
							foreach (SiCardNonDownloadPunch punch in punches)
								if (punch.ID == id) return punch;
							return null;
						}
					),
					new DataCollection(
						delegate()
						{
							return Download.CreateWithSiCardForRestoreOldBackup(this);
						},
						delegate()
						{
							return new DataTable[0];
						},
						delegate(Guid id)
						{
							return null;
						}
					),
					new DataCollection(
						delegate()
						{
							return NonDownloadPunch.CreateWithSiCardForRestoreOldBackup(this);
						},
						delegate()
						{
							return new DataTable[0];
						},
						delegate(Guid id)
						{
							return null;
						}
					)
				};
			}
		}

		#endregion


		#region Overrides

		protected override DataTable ParentObject
		{
			get
			{
				return entryEvent;
			}
		}

		/// <summary>Entry Event this Si-Card is on.</summary>
		public EntryEvent EntryEvent
		{
			get
			{
				return entryEvent;
			}
		}

		protected override void AfterLoadRecord()
		{
			base.AfterLoadRecord();

			EntryEvent.AddSiCard(this);
		}

		/// <summary>Competitor this SI-Card is assigned to (null is card is not specific to a competitor).</summary>
		public Competitor Competitor
		{
			get
			{
				if (competitor == null)
				{
					if (competitorId.Value.HasValue)
					{
						// The competitor is resolved lazily by ID from the entry's competitors and
						// then cached. If no match is found, it stays null and the search is
						// repeated on later reads.
						foreach (Competitor competitor in EntryEvent.Entry.Competitors)
						{
							if (competitor.ID == competitorId.Value.Value)
							{
								this.competitor = competitor;
								break;
							}
						}
					}
				}

				return competitor;
			}

			set
			{
				// The setter updates both the cache and the stored ID, keeping them in step.
				competitor = value;

				if (value == null)
					competitorId.Value = null;
				else
					competitorId.Value = value.ID;
			}
		}

		/// <summary>String representing the bib number/colour.</summary>
		public BibNumberAndColour BibNumberForDisplay(bool forPublic)
		{
			return BibNumberForDisplay(EntryEvent, Competitor, forPublic);
		}

		/// <returns>A string to show to the user, to represent the instance.</returns>
		public override string RecordRepresentation
		{
			get
			{
				return CardNumber.ToString();
			}
		}

		#endregion


		#region Fields

		public int CardNumber
		{
			get
			{
				return cardNumber.Value;
			}
		}

		public TimeSpan? ReturnedTime
		{
			get
			{
				return returnedTime.Value;
			}
		}

		public bool CardLostBroken
		{
			get
			{
				return cardLostBroken.Value;
			}

			set
			{
				cardLostBroken.Value = value;
			}
		}

		public bool ForceValidResult
		{
			get
			{
				return forceValidResult.Value;
			}

			set
			{
				forceValidResult.Value = value;
			}
		}

		public bool ReturnedOrLostBroken
		{
			get
			{
				return ReturnedTime.HasValue || CardLostBroken;
			}
		}

		private DataFieldGuid entryEventId;

		private DataFieldGuidNullable competitorId;

		private DataFieldInt cardNumber;

		private DataFieldBoolean cardLostBroken;

		private DataFieldBoolean anyData;

		private DataFieldInt numberDownloads;

		private DataFieldInt maxControlPunches;

		private DataFieldTimeNullable returnedTime;

		private DataFieldTimeNullable lastDownload;

		private DataFieldBoolean forceValidResult;

		private DataIndex index1, index2;

		#endregion


		#region Downloads and punches

		/// <summary>Downloads/punches are loaded from table when needed for the first time.</summary>
		private List<SiCardDownload> downloads;

		private SiCardDownload downloadLoadedFrom = null;

		/// <summary>Just make sure downloads is loaded.</summary>
		private void LazyLoadDownloads()
		{
			if (downloads == null)
			{
				downloads = new List<SiCardDownload>();

				// GetForSiCard is expected to fill the list through AddDownload, which calls back
				// here. The list must be assigned before that call, or the recursion would never
				// stop.
				SiCardDownload.GetForSiCard(this);

				if (downloadLoadedFrom != null)
				{
					//Can't load - because the download might relate to a different SI-Card now, because when loaded from disk it wasn't loaded.
					RemoveDownload(downloadLoadedFrom);

					AddDownload(downloadLoadedFrom);

					downloadLoadedFrom = null;
				}
			}
		}

		private List<SiCardNonDownloadPunch> punches;

		private SiCardNonDownloadPunch punchLoadedFrom = null;

		private void LazyLoadPunches()
		{
			if (punches == null)
			{
				// Must be assigned before GetForSiCard runs, for the same re-entrancy reason as in
				// LazyLoadDownloads.
				punches = new List<SiCardNonDownloadPunch>();

				SiCardNonDownloadPunch.GetForSiCard(this);

				if (punchLoadedFrom != null)
				{
					//Can't load - because the punch might relate to a different SI-Card now, because when loaded from disk it wasn't loaded.
					RemovePunch(punchLoadedFrom);

					AddPunch(punchLoadedFrom);

					punchLoadedFrom = null;
				}
			}
		}

		/// <summary>Download being created as a result of it being loaded from table.</summary>
		internal SiCardDownload DownloadLoadedFrom
		{
			set
			{
				downloadLoadedFrom = value;
			}
		}

		/// <summary>Punch being created as a result of it being loaded from table.</summary>
		internal SiCardNonDownloadPunch PunchLoadedFrom
		{
			set
			{
				punchLoadedFrom = value;
			}
		}

		internal void AddDownload(SiCardDownload download)
		{
			LazyLoadDownloads();

			downloads.Add(download);
		}

		internal void AddPunch(SiCardNonDownloadPunch punch)
		{
			LazyLoadPunches();

			punches.Add(punch);
		}

		internal void RemoveDownload(SiCardDownload download)
		{
			LazyLoadDownloads();

			downloads.Remove(download);
		}

		internal void RemovePunch(SiCardNonDownloadPunch punch)
		{
			LazyLoadPunches();

			punches.Remove(punch);
		}

		/// <param name="includeDeleted">Whether deleted downloads to be included.</param>
		/// <returns>All downloads associated with this SiCard. Loads the downloads from the table when called for the first time.
		/// Result does not contain Downloads that have been deleted (DownloadStatus DOWNLOAD_DELETED), by convention.</returns>
		public SiCardDownload[] Downloads(bool includeDeleted)
		{
			LazyLoadDownloads();

			List<SiCardDownload> result = new List<SiCardDownload>();

			foreach (SiCardDownload download in downloads)
				if (includeDeleted || download.Download.DownloadStatus != PunchDataStatus.Deleted)
					result.Add(download);

			SiCardDownload[] resultArray = result.ToArray();

			// The result is in punch order via CompareByRDOPunch, not load order. PunchesDownload
			// and RecalculateFields depend on this ordering.
			Array.Sort(resultArray, delegate(SiCardDownload x, SiCardDownload y)
				{
					return Download.CompareByRDOPunch(x.Download, y.Download);
				});

			return resultArray;
		}

		/// <param name="includeDeletedPunches">Whether deleted punches to be included.</param>
		/// <returns>All punches (that are not part of a download) associated with this SiCard. Loads the punches from the table when called for the first time.
		/// Result does not contain Punches that have been deleted (PunchStatus DELETED_PUNCH), by convention.</returns>
		public SiCardNonDownloadPunch[] PunchesNonDownload(bool includeDeletedPunches)
		{
			LazyLoadPunches();

			if (includeDeletedPunches)
				return punches.ToArray();

			List<SiCardNonDownloadPunch> result = new List<SiCardNonDownloadPunch>();

			foreach (SiCardNonDownloadPunch punch in punches)
				if (punch.NonDownloadPunch.PunchStatus != PunchDataStatus.Deleted)
					result.Add(punch);

			return result.ToArray();
		}

		/// <returns>All punches from downloads associated with this SiCard. Loads the downloads from the table when called for the first time.</returns>
		/// <param name="includeDeletedPunches">Whether deleted punches to be included.</param>
		public DownloadPunch[] PunchesDownload(bool includeDeletedPunches)
		{
			List<DownloadPunch> result = new List<DownloadPunch>();

			// Downloads marked Deleted are always skipped. includeDeletedPunches only affects
			// individual punches inside the remaining downloads.
			foreach (SiCardDownload download in Downloads(false))
			{
				if (includeDeletedPunches)
				{
					result.AddRange(download.Download.AllPunchesAsPunch);
				}
				else
				{
					foreach (DownloadPunch punch in download.Download.AllPunchesAsPunch)
						if (punch.PunchStatus != PunchDataStatus.Deleted)
							result.Add(punch);
				}
			}

			return result.ToArray();
		}

		/// <param name="includeDeleted">Whether deleted punches to be included.</param>
		public PunchBase[] PunchesCombined(bool includeDeleted)
		{
			List<PunchBase> result = new List<PunchBase>();

			foreach (SiCardNonDownloadPunch nonDownload in PunchesNonDownload(includeDeleted))
				result.Add(nonDownload.NonDownloadPunch);

			result.AddRange(PunchesDownload(includeDeleted));

			return result.ToArray();
		}

		public bool UseNonDownloadData
		{
			get
			{
				// In UntilDownload mode this reads NumberDownloads, so the answer can change as
				// soon as the downloads list is loaded.
				return EntryEvent.Event.UseNonDownloadData == SiTimingBase.UseNonDownloadData.Yes || (EntryEvent.Event.UseNonDownloadData == SiTimingBase.UseNonDownloadData.UntilDownload && NumberDownloads == 0);
			}
		}

		/// <summary>When downloads when use non download data, return non download data here, otherwise download data - also only includes punches after rental start and before rental end, and if not relay then up until return time (time of last punch if no return time) - take non download data into account.</summary>
		public PunchBaseToSiCard[] PunchesResult
		{
			get
			{
				List<PunchBaseToSiCard> punches = new List<PunchBaseToSiCard>();

				PunchBase[] punchesResult = PunchBase.PunchFilter.GetResultPunches(this);

				foreach (PunchBase punch in punchesResult)
					punches.Add(new PunchBaseToSiCard(punch, this));

				return punches.ToArray();
			}
		}

		public bool AnyData
		{
			get
			{
				return anyData.Value;
			}
		}

		public int NumberDownloads
		{
			get
			{
				// Once downloads are loaded, the live count of non-deleted downloads is used
				// instead of the stored column. Before loading, this avoids a database read. The
				// two can differ until RecalculateFields runs.
				if (downloads != null) return Downloads(false).Length;
				return numberDownloads.Value;
			}
		}

		public TimeSpan? LastDownload
		{
			get
			{
				return lastDownload.Value;
			}
		}

		public int MaxControlPunches
		{
			get
			{
				return maxControlPunches.Value;
			}
		}

		/// <summary>
		/// Gives the lowest-sorting status seen across all downloads and non-download punches,
		/// including deleted ones. Returns null when none of them yields a status. How good or bad
		/// that status is depends on the order of the BatteryStatus enum.
		/// </summary>
		public CardBatteryLevel.BatteryStatus? BatteryStatus
		{
			get
			{
				List<CardBatteryLevel.BatteryStatus> allBatteryStatus = new List<CardBatteryLevel.BatteryStatus>();

				foreach (SiCardDownload download in Downloads(true))
				{
					CardBatteryLevel.BatteryStatus? batteryStatus = CardBatteryLevel.GetBatteryStatus(download.Download, EntryEvent.Event.Date);

					if (batteryStatus.HasValue)
						allBatteryStatus.Add(batteryStatus.Value);
				}

				foreach (SiCardNonDownloadPunch punch in PunchesNonDownload(true))
				{
					CardBatteryLevel.BatteryStatus? batteryStatus = CardBatteryLevel.GetBatteryStatus(punch.NonDownloadPunch, EntryEvent.Event.Date);

					if (batteryStatus.HasValue)
						allBatteryStatus.Add(batteryStatus.Value);
				}

				if (allBatteryStatus.Count == 0)
					return null;

				CardBatteryLevel.BatteryStatus[] result = allBatteryStatus.ToArray();

				// Sorting puts the smallest enum value at index 0. The result therefore relies on
				// the declaration order of BatteryStatus.
				Array.Sort<CardBatteryLevel.BatteryStatus>(result);

				return result[0];
			}
		}

		#endregion


		/// <summary>
		/// Rebuilds the cached columns (AnyData, NumberDownloads, MaxControlPunches, ReturnedTime,
		/// LastDownload) from the live downloads and punches. Deleted downloads and deleted
		/// non-download punches are left out, so deleting data can clear the return time.
		/// </summary>
		protected override void RecalculateFields()
		{
			base.RecalculateFields();

			int numberDownloads = 0;

			int maxPunches = 0;

			List<PunchBase> punches = new List<PunchBase>();

			foreach (SiCardNonDownloadPunch punch in PunchesNonDownload(false)) punches.Add(punch.NonDownloadPunch);

			foreach (SiCardDownload download in Downloads(false))
			{
				numberDownloads++;

				int controlPunches = 0;

				foreach (DownloadPunch punch in download.Download.AllPunchesAsPunch)
					if (punch.PunchStatus == PunchDataStatus.Normal)
					{
						StationMode? stationMode = punch.PunchStationMode;

						if (stationMode != null)
						{
							if (punch.PunchStationMode.Value == StationMode.Control)
								controlPunches++;
						}
					}

				// MaxControlPunches is the largest count of Normal-status control punches in any
				// single download, not a total. For example, downloads with 12 and 15 control
				// punches give 15.
				maxPunches = Math.Max(maxPunches, controlPunches);

				// Safety punches are drawn from each download and added to the pool that decides
				// AnyData and the stop punch. They are not counted in MaxControlPunches.
				punches.AddRange(SafetyCard.SafetyPunchesFromDownload(download.Download, false));
			}

			bool anyData = punches.Count > 0;

			PunchBase stopPunch = null;

			TimeSpan? stopTime = null;

			TimeSpan? lastDownloadTime = null;

			IPunchDataConfig config = new FullResolutionPunchDataConfig(EntryEvent.Event);

			foreach (PunchBase punch in punches)
			{
				TimeSpan? punchTime = PunchDataHelper.ResolvedPunchTimeSpan(punch, config);

				if (punchTime != null)
				{
					// The && short-circuit matters here: stopTime is only read once stopPunch is
					// set, and both are always assigned together. On equal times the earlier punch
					// in the list is kept, so non-download punches win ties because they are added
					// first.
					if (stopPunch == null || punchTime.Value > stopTime.Value)
					{
						stopPunch = punch;

						stopTime = punchTime;
					}

					// LastDownload uses only DownloadPunch entries. Non-download punches and
					// safety punches can move the stop time but never the last download time.
					if (punch is DownloadPunch)
						if (lastDownloadTime == null || punchTime.Value > lastDownloadTime.Value)
							lastDownloadTime = punchTime;
				}
			}

			bool assumeStopPunchLastControl = false;

			if (stopPunch != null)
			{
				ControlMaster stopControl = EntryEvent.Event.GetControlMasterForStation(stopPunch.StationConfig);

				if (stopControl != null && stopControl.StopControl)
					assumeStopPunchLastControl = true;
			}

			// A return time is set only when the latest resolved punch is at a control marked as a
			// stop control. Otherwise the card counts as not returned, even when it has punches.
			TimeSpan? stopTimeValue = assumeStopPunchLastControl ? stopTime : null;

			this.returnedTime.Value = stopTimeValue;

			this.anyData.Value = anyData;

			this.numberDownloads.Value = numberDownloads;

			this.lastDownload.Value = lastDownloadTime;

			this.maxControlPunches.Value = maxPunches;
		}

		protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
		{
			base.ConvertOldFieldsPreSave(transaction);

			retiredFields.ConvertFieldsPreSave();
		}

		protected override void SaveValidate()
		{
			base.SaveValidate();

			// The card must have a competitor exactly when allocation is per specific competitor.
			// Either way round, the save throws.
			if (EntryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor == (Competitor == null)) throw new InvalidOperationException("SI-Card incorrectly assigned/not assigned to Competitor.");

			if (Competitor != null)
				if (Competitor.Entry != EntryEvent.Entry) throw new InvalidOperationException("Mismatch of entry.");

			if (!GaldaVio.Base.CardNumber.Validate(CardNumber)) throw new InvalidOperationException("SI-Card is not a valid number.");

			// CardType must return a value for any number that passed Validate. Otherwise .Value
			// throws InvalidOperationException here.
			if (!EntryEvent.Event.CardTypesAllowed.HasFlag(GaldaVio.Base.CardNumber.CardType(CardNumber).Value)) throw new InvalidOperationException("SI-Card is not an allowed type for this event.");

			// With OneOnly set, the limit depends on the allocation mode: at most one card per
			// entry; one card per competitor; or no more cards than the entry has competitors.
			if (EntryEvent.Event.CombinedEvent.CardAllocation.OneOnly)
			{
				if (EntryEvent.Event.CombinedEvent.CardAllocation.PerEntry)
				{
					if (EntryEvent.SiCards.Length > 1)
						throw new InvalidOperationException("Too many SI-Cards on this entry.");
				}
				else if (EntryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
				{
					foreach (SiCard siCard in EntryEvent.SiCards)
						if (siCard != this)
							if (siCard.Competitor == Competitor) throw new InvalidOperationException("Competitor " + Competitor.CompetitorRepresentation(false) + " already has an SI-Card assigned.");
				}
				else
				{
					if (EntryEvent.SiCards.Length > EntryEvent.Entry.Competitors.Length)
						throw new InvalidOperationException("Too many SI-Cards on this entry.");
				}
			}

			// Cross-card usage checks are skipped during restore, when related records may not be
			// loaded yet.
			if (!IsRestoring)
			{
				SiCardUsesHelper siCardUsesHelper = new SiCardUsesHelper(this);

				if (!String.IsNullOrEmpty(siCardUsesHelper.Error))
					throw new InvalidOperationException(siCardUsesHelper.Error);
			}
		}

		protected override void ActionRecalculations(DataTransaction transaction, ActionRecalculationsType type)
		{
			base.ActionRecalculations(transaction, type);

			//Otherwise recalc on EntryEvent does not bubble up from this object.
			if (!EntryEvent.IsRestoring)
				EntryEvent.Save(transaction, false, false);
		}

		/// <summary>Note: AutoSave is not used. Changes must be saved to transaction afterwards.
		/// Find downloads from database for this SiCard - e.g. in the case that the SiCard ID has been corrected and they need to be assigned to this SiCard. Deleted downloads are ignored.</summary>
		public void FindDownloads(DataTransaction transaction)
		{
			// Only downloads not yet linked to any SiCard are attached, and only when
			// SiCardShouldBe resolves to this very object. Links that already exist are left
			// alone.
			Download[] downloads = Download.GetForCard(entryEvent.Event, CardNumber);

			//By putting downloads in punch order we reduce chance of someone re-ordering and causing problems.
			Array.Sort(downloads, Download.CompareByRDOPunch);

			foreach (Download download in downloads)
			{
				SiCardDownload siCardDownload = SiCardDownload.GetForDownload(download);

				if (siCardDownload == null)
				{
					SiCard siCardShouldBe = SiCardDownload.SiCardShouldBe(download);

					if (siCardShouldBe != null && siCardShouldBe == this)
					{
						SiCardDownload siCardDownloadNew = new SiCardDownload(this, download);

						siCardDownloadNew.Save(transaction, false, false);
					}
				}
			}

			// Always runs after downloads, so non-download punches are also re-matched against
			// this card number.
			FindPunches(transaction);
		}

		/// <summary>Note: AutoSave is not used. Changes must be saved to transaction afterwards.
		/// Find punches (not part of a download) from database for this SiCard - e.g. in the case that the SiCard ID has been corrected and they need to be assigned to this SiCard - or the card the punch should be assigned to has changed.</summary>
		public void FindPunches(DataTransaction transaction)
		{
			LazyLoadPunches();

			foreach (NonDownloadPunch nonDownloadPunch in NonDownloadPunch.GetAllForCardNumber(entryEvent.Event, CardNumber))
			{
				// Punches with status Added are skipped entirely. Any existing link they have is
				// neither checked nor moved.
				if (nonDownloadPunch.PunchStatus != PunchDataStatus.Added)
				{
					SiCard siCard = null;

					SiCardNonDownloadPunch siCardNonDownloadPunch = SiCardNonDownloadPunch.GetForNonDownloadPunch(nonDownloadPunch);

					if (siCardNonDownloadPunch != null)
					{
						//The silly thing is, we have to make sure that an old version of punchStatus does not get left around because it wasn't garbage collected.
						if (punches.Contains(siCardNonDownloadPunch))
						{
							siCardNonDownloadPunch = punches.Find(
								delegate(SiCardNonDownloadPunch findPunch)
								{
									return findPunch == siCardNonDownloadPunch;
								});
						}

						siCard = siCardNonDownloadPunch.SiCard;
					}

					SiCard siCardShouldBe = SiCardNonDownloadPunch.SiCardShouldBe(nonDownloadPunch);

					if (siCardShouldBe == this)
						siCardShouldBe = this; //Use GC'ed version as it's going to get saved - need same object references.

					// A punch is relinked only when its current card differs from the one it
					// should belong to. The old link is deleted first, and a new one is created
					// only if a target card exists.
					if (siCard != siCardShouldBe)
					{
						if (siCard != null)
							siCardNonDownloadPunch.Delete(transaction, false);

						if (siCardShouldBe != null)
						{
							SiCardNonDownloadPunch siCardNonDownloadPunchNew = new SiCardNonDownloadPunch(siCardShouldBe, nonDownloadPunch);

							siCardNonDownloadPunchNew.Save(transaction, false, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes all links (including deleted ones) before deleting this card, then lets each
		/// download and punch find its rightful card. This card is already deleted at that point,
		/// so it is no longer a candidate.
		/// </summary>
		public void DeleteAndReassignDownloadsAndPunches(DataTransaction transaction, bool dontActionRecalculations = false)
		{
			List<Download> downloads = new List<Download>();

			List<NonDownloadPunch> punches = new List<NonDownloadPunch>();

			foreach (SiCardDownload siCardDownload in Downloads(true))
			{
				siCardDownload.Delete(transaction, true);

				downloads.Add(siCardDownload.Download);
			}

			foreach (SiCardNonDownloadPunch siCardNonDownloadPunch in PunchesNonDownload(true))
			{
				siCardNonDownloadPunch.Delete(transaction, true);

				punches.Add(siCardNonDownloadPunch.NonDownloadPunch);
			}

			// Must come after the links are collected and deleted, and before reassignment.
			// Otherwise SiCardShouldBe could still pick this card.
			base.Delete(transaction, dontActionRecalculations);

			List<SiCard> siCardsFound = new List<SiCard>();

			foreach (Download download in downloads)
			{
				SiCard siCardShouldBe = SiCardDownload.SiCardShouldBe(download);

				if (siCardShouldBe != null)
				{
					SiCardDownload siCardDownloadNew = new SiCardDownload(siCardShouldBe, download);

					siCardDownloadNew.Save(transaction, false, false);

					if (!siCardsFound.Contains(siCardShouldBe))
						siCardsFound.Add(siCardShouldBe);
				}
			}

			foreach (NonDownloadPunch punch in punches)
			{
				SiCard siCardShouldBe = SiCardNonDownloadPunch.SiCardShouldBe(punch);

				if (siCardShouldBe != null)
				{
					SiCardNonDownloadPunch siCardNonDownloadPunchNew = new SiCardNonDownloadPunch(siCardShouldBe, punch);

					siCardNonDownloadPunchNew.Save(transaction, false, false);
				}
			}

			// Cards that received a download run FindPunches again, because their non-download
			// punch assignment may depend on download presence.
			foreach (SiCard siCard in siCardsFound)
				siCard.FindPunches(transaction);
		}

		protected override void RemoveFromCollections()
		{
			base.RemoveFromCollections();

			EntryEvent.RemoveSiCard(this);
		}

		protected override Database.Patch[] GetPatches()
		{
			List<Database.Patch> result = new List<Database.Patch>(base.GetPatches());

			result.AddRange(retiredFields.GetPatches());

			result.Add(CreatePatch(331, forceValidResult.CreateField));

			return result.ToArray();
		}

		private class RetiredFields
		{
			private SiCard siCard;

			public RetiredFields(SiCard siCard)
			{
				this.siCard = siCard;

				cardReturned = new DataFieldTimeOldNullable(this.siCard, "CardReturned", 330, true);

				lastDownloadPunchTime = new DataFieldTimeOldNullable(this.siCard, "LastDownloadPunchTime", 330, true);
			}

			/// <summary>
			/// Patch 330 builds ReturnedTime and LastDownload from the old CardReturned and
			/// LastDownloadPunchTime columns before dropping those columns. Create must come before
			/// drop, because the conversion SQL reads the old column.
			/// </summary>
			public Database.Patch[] GetPatches()
			{
				return new List<Database.Patch>()
				{
					siCard.CreatePatch(330,
							delegate(DataTransaction transaction)
							{
								siCard.returnedTime.CreateField(transaction,
									delegate()
									{
										return cardReturned.SqlToNewTimeField(siCard.returnedTime);
									}
								);

								cardReturned.DropField(transaction);

								siCard.lastDownload.CreateField(transaction,
									delegate()
									{
										return lastDownloadPunchTime.SqlToNewTimeField(siCard.lastDownload);
									}
								);

								lastDownloadPunchTime.DropField(transaction);
							}
						)
				}.ToArray();
			}

			public void ConvertFieldsPreSave()
			{

			}

			private DataFieldTimeOldNullable cardReturned;
			private DataFieldTimeOldNullable lastDownloadPunchTime;
		}

		internal class SiCardPrototype
		{
			private SiCard proto;

			public SiCardPrototype(EntryEvent entryEvent)
			{
				proto = new SiCard(entryEvent);
			}

			public SiCard Prototype
			{
				get
				{
					return proto;
				}
			}

			public DataField Id
			{
				get
				{
					return proto.IDField;
				}
			}

			public DataField EntryEventId
			{
				get
				{
					return proto.entryEventId;
				}
			}

			public DataField CompetitorId
			{
				get
				{
					return proto.competitorId;
				}
			}

			public DataField CardNumber
			{
				get
				{
					return proto.cardNumber;
				}
			}

			public DataField ReturnedTime
			{
				get
				{
					return proto.returnedTime;
				}
			}

			public DataField CardLostOrBroken
			{
				get
				{
					return proto.cardLostBroken;
				}
			}

			public DataField AnyData
			{
				get
				{
					return proto.anyData;
				}
			}
			public DataField NumberDownloads
			{
				get
				{
					return proto.numberDownloads;
				}
			}
		}

		public static string BibNumberTypeLabel(Event eventObj, bool forPublic)
		{
			if (eventObj.IsRelay)
				return BibNumberTypeLabelRelay;

			// For per-competitor cards the competitor's bib type comes first. Otherwise the entry
			// event and entry types come first.
			if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
				return BibNumberTypeLabelConcatenate(new BibNumberTypeConfig.BibNumberTypeConfig[] { eventObj.CombinedEvent.BibNumberTypeCompetitor, eventObj.BibNumberTypeEntryEvent, eventObj.CombinedEvent.BibNumberTypeEntry }, forPublic);
			return BibNumberTypeLabelConcatenate(new BibNumberTypeConfig.BibNumberTypeConfig[] { eventObj.BibNumberTypeEntryEvent, eventObj.CombinedEvent.BibNumberTypeEntry, eventObj.CombinedEvent.BibNumberTypeCompetitor }, forPublic);
		}

		public static BibNumberAndColour BibNumberForDisplay(EntryEvent entryEvent, Competitor competitor, bool forPublic)
		{
			if (entryEvent.Event.IsRelay) return entryEvent.BibNumberForDisplay(forPublic);

			List<BibNumberTable[]> objectOrder = new List<BibNumberTable[]>();

			if (competitor != null) objectOrder.Add(new BibNumberTable[] { competitor });

			objectOrder.Add(new BibNumberTable[] { entryEvent });

			objectOrder.Add(new BibNumberTable[] { entryEvent.Entry });

			//When not specific competitor, try competitors of entry after all other options.
			if (competitor == null && entryEvent.Entry.Competitors.Length > 0) objectOrder.Add(entryEvent.Entry.Competitors);

			return BibNumberTableBase.BibNumberForDisplayConcatenate(objectOrder.ToArray(), forPublic);
		}
	}
}
