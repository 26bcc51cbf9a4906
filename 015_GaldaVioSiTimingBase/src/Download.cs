/*
 * Stores each card read-out for an event as a database row that owns a list of DownloadPunch rows.
 * The static query methods build SQL with SqlBuilder from a prototype instance and pass a row
 * factory to DataTable.GetDataSet. The "Fast" variants left-join the punch table in one query and
 * set loadedPunchesJoin on each row, so AfterLoadRecord does not fetch punches a second time.
 * DownloadedBefore matches a new download's punches against each stored download with the same
 * card number to detect a repeated read. The instance members hook into the base table's restore,
 * replication, validation and patch steps, and save or delete the download together with its
 * punches.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public class Download : DataTable<SiTimingDatabase>, IDownloadData
	{
		/// <summary>
		/// The owning event, returned by ParentObject; ShouldRestoreRecord, replication, validation
		/// and AtStopControl all read their settings from it.
		/// </summary>
		private Event eventObj;

		/// <summary>
		/// Set to true only through CreateDownloadForPunchJoin; when it is true, AfterLoadRecord
		/// skips the separate punch query because the join already supplied the punches.
		/// </summary>
		private bool loadedPunchesJoin = false;

		private DataFieldGuid eventId;
		/// <summary>
		/// Retired at patch 224, which also drops the column; the link to a card is now made by
		/// saving SiCardDownload rows.
		/// </summary>
		private DataFieldGuidNullable siCardId;
		private DataFieldInt cardNumber;
		private DataFieldInt status;
		/// <summary>
		/// Retired at patch 138; on restore, a non-null value is copied onto an RDO punch that has
		/// no voltage of its own.
		/// </summary>
		private DataFieldDoubleNullable siacVoltage;
		private DataFieldBoolean incomplete;

		/// <summary>
		/// Indexes are numbered 1 and 3 because patch 223 drops index number 2.
		/// </summary>
		private DataIndex index1;
		private DataIndex index3;

		/// <summary>
		/// Plain select by event id; punches are not joined, so each loaded row runs its own punch
		/// query in AfterLoadRecord.
		/// </summary>
		public static Download[] GetAllForEvent(Event eventObj)
		{
			DataTable.SqlBuilder sql = new DataTable.SqlBuilder();
			Download prototype = new Download(eventObj);
			sql.AddSimpleSelect(prototype);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(prototype.eventId, eventObj.ID);
			return DataTable.GetDataSet<Download>(eventObj.Database, sql, () => {
				return new Download(eventObj);
			});
		}

		/// <summary>
		/// Selects the fields of both tables in one query; the LEFT JOIN keeps downloads that have
		/// no punches, and CreateCollectionPunch builds a DownloadPunch from the same read row.
		/// </summary>
		public static Download[] GetAllForEventFast(Event eventObj)
		{
			DataTable.SqlBuilder sql = new DataTable.SqlBuilder();
			Download prototypeDownload = new Download(eventObj);
			DownloadPunch.DownloadPunchPrototype proto = new DownloadPunch.DownloadPunchPrototype(prototypeDownload);
			DataTable prototypeDownloadPunch = proto.Prototype;
			sql.Append("SELECT " + DataTable.SqlFieldList(new DataTable[] { prototypeDownload, prototypeDownloadPunch }) + " FROM " + prototypeDownload.TableName);
			sql.Append(" LEFT JOIN " + prototypeDownloadPunch.TableName + " ON " + proto.DownloadId.SqlJoinOn);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(prototypeDownload.eventId, eventObj.ID);
			return DataTable.GetDataSet<Download>(eventObj.Database, sql, () => {
				return CreateDownloadForPunchJoin(eventObj);
			}, CreateCollectionPunch);
		}

		/// <summary>
		/// Same joined query as GetAllForEventFast, filtered by the download id; returns the first
		/// element, or null when nothing matched.
		/// </summary>
		public static Download GetByIdFast(Event eventObj, Guid id)
		{
			DataTable.SqlBuilder sql = new DataTable.SqlBuilder();
			Download prototypeDownload = new Download(eventObj);
			DownloadPunch.DownloadPunchPrototype proto = new DownloadPunch.DownloadPunchPrototype(prototypeDownload);
			DataTable prototypeDownloadPunch = proto.Prototype;
			sql.Append("SELECT " + DataTable.SqlFieldList(new DataTable[] { prototypeDownload, prototypeDownloadPunch }) + " FROM " + prototypeDownload.TableName);
			sql.Append(" LEFT JOIN " + prototypeDownloadPunch.TableName + " ON " + proto.DownloadId.SqlJoinOn);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(prototypeDownload.IDField, id);
			Download[] result =  DataTable.GetDataSet<Download>(eventObj.Database, sql, () => {
				return CreateDownloadForPunchJoin(eventObj);
			}, CreateCollectionPunch);
			if (result.Length > 0)
			{
				return result[0];
			}
			else
			{
				return null;
			}
		}

		private static Download CreateDownloadForPunchJoin(Event eventObj)
		{
			return new Download(eventObj)
			{
				loadedPunchesJoin = true
			};
		}

		/// <summary>
		/// Builds a DownloadPunch owned by the given download from the field values of the current
		/// joined row.
		/// </summary>
		private static void CreateCollectionPunch(Download download, SiTimingDatabase.ReadData data)
		{
			DataTable.CreateFromFieldValues<DownloadPunch>(download.Database, data, () => {
				return new DownloadPunch(download);
			});
		}

		public static int GetDownloadCountEvent(Event eventObj)
		{
			DataTable.SqlBuilder sql = new DataTable.SqlBuilder();
			Download prototype = new Download(eventObj);
			sql.AddCount(prototype);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(prototype.eventId, eventObj.ID);
			return DataTable.CountQuery(eventObj.Database, sql);
		}

		/// <summary>
		/// Returns every download of the event with this card number, whatever its status;
		/// DownloadedBefore uses it as the candidate list.
		/// </summary>
		public static Download[] GetForCard(Event eventObj, int cardNumber)
		{
			DataTable.SqlBuilder sql = new DataTable.SqlBuilder();
			Download prototype = new Download(eventObj);
			sql.AddSimpleSelect(prototype);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(prototype.eventId, eventObj.ID);
			sql.Append(" AND ");
			sql.AddWhereEquals(prototype.cardNumber, cardNumber);
			return DataTable.GetDataSet<Download>(eventObj.Database, sql, () => {
				return new Download(eventObj);
			});
		}

		/// <summary>
		/// The LEFT JOIN combined with a null SiCardDownload id keeps only downloads with no card
		/// link. The card filter applies only when cardNumber is given, so the cast is never
		/// reached with null, and Deleted rows are excluded unless includeDeleted is true.
		/// </summary>
		public static Download[] GetUnidentified(Event eventObj, int? cardNumber = null, bool includeDeleted = false)
		{
			DataTable.SqlBuilder sql = new DataTable.SqlBuilder();
			Download prototype = new Download(eventObj);
			SiCardDownload.SiCardDownloadPrototype prototypeJoin = new SiCardDownload.SiCardDownloadPrototype(prototype);
			sql.AddSimpleSelect(prototype);
			sql.Append(" LEFT JOIN " + prototypeJoin.Prototype.TableName + " ON " + prototypeJoin.DownloadId.SqlJoinOn);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(prototype.eventId, eventObj.ID);
			sql.Append(" AND ");
			sql.AddWhereEquals(prototypeJoin.Id, null);
			if (cardNumber != null)
			{
				sql.Append(" AND ");
				sql.AddWhereEquals(prototype.cardNumber, (int)cardNumber);
			}
			if (!includeDeleted)
			{
				sql.Append(" AND ");
				sql.AddWhere(prototype.status, PunchDataStatus.Deleted, "<>");
			}
			return DataTable.GetDataSet<Download>(eventObj.Database, sql, () => {
				return new Download(eventObj);
			});
		}

		/// <summary>
		/// Anti-join: returns downloads with Manual status for which the left join found no punch
		/// row at all.
		/// </summary>
		public static Download[] GetManualDownloadsNoPunches(Event eventObj)
		{
			DataTable.SqlBuilder sql = new DataTable.SqlBuilder();
			Download prototype = new Download(eventObj);
			DownloadPunch.DownloadPunchPrototype prototypePunch = new DownloadPunch.DownloadPunchPrototype(prototype);
			sql.AddSimpleSelect(prototype);
			sql.Append(" LEFT JOIN " + prototypePunch.Prototype.TableName + " ON " + prototypePunch.DownloadId.SqlJoinOn);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(prototype.eventId, eventObj.ID);
			sql.Append(" AND ");
			sql.AddWhereEquals(prototype.status, PunchDataStatus.Manual);
			sql.Append(" AND ");
			sql.Append(prototypePunch.Prototype.TableName + ".ID IS NULL");
			return DataTable.GetDataSet<Download>(eventObj.Database, sql, () => {
				return new Download(eventObj);
			});
		}

		/// <summary>
		/// Loads a single row without the join, so AfterLoadRecord loads its punches.
		/// </summary>
		public static Download GetById(Event eventObj, Guid id)
		{
			return DataTable.GetRowById<Download>(eventObj.Database, id, () => {
				return new Download(eventObj);
			});
		}
		/// <summary>
		/// Each stored download with the same card number is tried in query order. Its punches are
		/// paired off one-to-one with the new download's punches, and the first download whose
		/// leftovers on both sides pass DownloadedBeforePunchesLeftOverCheck is returned; null
		/// means no match was found.
		/// </summary>
		public static Download DownloadedBefore(Event eventObj, ControlMaster rdoControl, IDownloadData newDownload)
		{
			foreach (Download loadDownload in GetForCard(eventObj, newDownload.CardNumber))
			{
				// Holds the stored punches that are still unmatched; a matched punch is removed so
				// it cannot pair with a second new punch.
				List<IPunchData> rdoPunches = new List<IPunchData>();
				foreach (IPunchData loadPunch in loadDownload.AllPunches)
				{
					if (DownloadedBeforeIncludePunch(loadPunch))
					{
						rdoPunches.Add(loadPunch);
					}
				}
				List<IPunchData> newPunches = new List<IPunchData>();
				foreach (IPunchData newPunch in newDownload.AllPunches)
				{
					if (DownloadedBeforeIncludePunch(newPunch))
					{
						bool punchUsed = false;
						// Iterates over a copy because a matched punch is removed from the list,
						// and the loop breaks straight after that removal.
						foreach (IPunchData loadPunch in rdoPunches.ToArray())
						{
							bool newIsRDO = PunchDataHelper.IsRDOPunch(newPunch);
							bool loadIsRDO = PunchDataHelper.IsRDOPunch(loadPunch);
							// A punch is compared only with punches of the same kind, RDO or not.
							if (newIsRDO == loadIsRDO)
							{

								if (newIsRDO)
								{
									// Two RDO punches match when the given control covers the
									// stored punch's station course; their times and codes are not
									// compared.
									if (rdoControl.ContainsStationCourseMatch(PunchDataHelper.GetStationConfigCourse(loadPunch)))
									{
										punchUsed = true;
									}
								}
								else
								{
									// A non-RDO pair starts as a match when both punches have or
									// both lack a station mode and a punch time; any differing
									// mode, code or time below then clears the match.
									if ((newPunch.PunchStationMode != null) == (loadPunch.PunchStationMode != null) &&
										(newPunch.PunchDateTime == null) == (loadPunch.PunchDateTime == null))
									{
										punchUsed = true;
										if (newPunch.PunchStationMode != null && loadPunch.PunchStationMode != null)
										{
											if (newPunch.PunchStationMode.Value != loadPunch.PunchStationMode.Value)
											{
												punchUsed = false;
											}
										}
										// Start and Finish punches skip the check that both sides
										// have a control code, but when both sides have one, the
										// values must still be equal.
										bool checkControlCode = true;
										switch (newPunch.PunchStationMode)
										{
											case StationMode.Start:
											case StationMode.Finish:
												checkControlCode = false;
												break;
											default:
												break;
										}
										if (checkControlCode)
										{
											if ((newPunch.ControlCode != null) != (loadPunch.ControlCode != null))
											{
												punchUsed = false;
											}
										}
										if (newPunch.ControlCode != null && loadPunch.ControlCode != null)
										{
											if (newPunch.ControlCode.Value != loadPunch.ControlCode.Value)
											{
												punchUsed = false;
											}
										}
										if (newPunch.PunchDateTime != null && loadPunch.PunchDateTime != null)
										{
											// Times are compared through ComparisonTime(true) and
											// not as raw values.
											if (newPunch.PunchDateTime.ComparisonTime(true) != loadPunch.PunchDateTime.ComparisonTime(true))
											{
												punchUsed = false;
											}
										}
									}
								}
								if (punchUsed)
								{
									rdoPunches.Remove(loadPunch);
									break;
								}
							}
						}
						if (!punchUsed)
						{
							newPunches.Add(newPunch);
						}
					}
				}
				// True when the two downloads differ in ClearCheckIdentical; only then can a
				// single leftover Clear or Check punch be tolerated.
				bool clearCheckMismatch = DownloadDataHelper.ClearCheckIdentical(newDownload) != DownloadDataHelper.ClearCheckIdentical(loadDownload);

				if (DownloadedBeforePunchesLeftOverCheck(clearCheckMismatch, rdoPunches.ToArray()) &&
					DownloadedBeforePunchesLeftOverCheck(clearCheckMismatch, newPunches.ToArray()))
				{
					return loadDownload;
				}
			}
			return null;
		}
		/// <summary>
		/// Manual punches and punches with an Unknown station mode are ignored on both sides, so
		/// they neither need a partner nor count as leftovers.
		/// </summary>
		private static bool DownloadedBeforeIncludePunch(IPunchData punch)
		{
			bool include = true;
			if (punch.PunchStatus == PunchDataStatus.Manual)
			{
				include = false;
			}
			if (punch.PunchStationMode != null)
			{
				if (punch.PunchStationMode.Value == StationMode.Unknown)
				{
					include = false;
				}
			}
			return include;
		}
		/// <summary>
		/// Returns true when the leftover punches do not rule out a match. Example: leftovers are a
		/// reserve punch and a non-reserve Clear punch; RDOOnly holds only the Clear punch, so the
		/// result is true when clearCheckMismatch is set and false otherwise.
		/// </summary>
		private static bool DownloadedBeforePunchesLeftOverCheck(bool clearCheckMismatch, IPunchData[] punches)
		{
			if (punches.Length == 0)
			{
				return true;
			}
			List<IPunchData> RDOOnly = new List<IPunchData>();
			foreach (IPunchData punch in punches)
			{
				if (!punch.Reserve)
				{
					RDOOnly.Add(punch);
				}
			}
			if (RDOOnly.Count == 0)
			{
				return true;
			}
			if (!clearCheckMismatch)
			{
				return false;
			}
			if (RDOOnly.Count > 1)
			{
				return false;
			}
			if (RDOOnly[0].PunchStationMode != null)
			{
				if (RDOOnly[0].PunchStationMode.Value == StationMode.Clear ||
					RDOOnly[0].PunchStationMode.Value == StationMode.Check)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Orders downloads by the calculated time of day of their RDO punch; a download without
		/// one passes null to CompareTimes.
		/// </summary>
		public static int CompareByRDOPunch(Download x, Download y)
		{
			TimeSpan? xtod = null;
			DownloadPunch xRDO = x.RDOPunch;
			if (xRDO != null)
			{
				xtod = xRDO.CalculatedTimeOfDay;
			}
			TimeSpan? ytod = null;
			DownloadPunch yRDO = y.RDOPunch;
			if (yRDO != null)
			{
				ytod = yRDO.CalculatedTimeOfDay;
			}
			return CommonFunctions.CompareTimes(xtod, ytod, false);
		}
		#region siCardOldBackup

		/// <summary>
		/// Set only for old-backup restores and consumed in AfterRestoredCollectionsRestore, which
		/// turns it into a SiCardDownload link.
		/// </summary>
		private SiCard siCardOldBackup = null;

		/// <summary>
		/// For restore of old backups only
		/// </summary>
		internal static Download CreateWithSiCardForRestoreOldBackup(SiCard siCard)
		{
			return new Download(siCard.EntryEvent.Event)
			{
				siCardOldBackup = siCard
			};
		}
		#endregion
		#region Main

		/// <summary>
		/// eventId is preset to the event's id, so prototypes used in queries and new rows both
		/// belong to this event. SetOldName records the column's former name, StageID, together
		/// with patch 171.
		/// </summary>
		internal Download(Event eventObj)
			: base(eventObj.Database, "Download", true)
		{
			this.eventObj = eventObj;

			eventId = new DataFieldGuid(this, "EventID", eventObj);
			eventId.SetOldName("StageID", 171);
			eventId.Value = eventObj.ID;
			siCardId = new DataFieldGuidNullable(this, "SiCardID", new SiCard(new EntryEvent(eventObj)), false);
			siCardId.PatchNumberRetired = 224;
			cardNumber = new DataFieldInt(this, "CardNumber", null, false);
			status = new DataFieldInt(this, "Status", null, false);
			siacVoltage = new DataFieldDoubleNullable(this, "SiacVoltage", false);
			siacVoltage.PatchNumberRetired = 138;
			incomplete = new DataFieldBoolean(this, "Incomplete", false, false);

			index1 = new DataIndex(this, 1, true, eventId);
			index3 = new DataIndex(this, 3, true, eventId, cardNumber);
		}
		
		/// <summary>
		/// Copies card number, status and the incomplete flag from the source, then creates a
		/// DownloadPunch for each source punch. The new objects are not kept here; AllPunches only
		/// reflects punches registered through AddPunch.
		/// </summary>
		public Download(Event eventObj, IDownloadData downloadData) : this(eventObj)
		{
			cardNumber.Value = downloadData.CardNumber;
			status.Value = (int)downloadData.DownloadStatus;
			incomplete.Value = downloadData.Incomplete;
			foreach (IPunchData punchData in downloadData.AllPunches)
			{
				new DownloadPunch(this, punchData);
			}
		}

		/// <summary>
		/// A skeleton restore of the combined event skips all download records.
		/// </summary>
		protected override bool ShouldRestoreRecord()
		{
			if (this.Event.CombinedEvent.SkeletonRestore)
			{
				return false;
			}
			return base.ShouldRestoreRecord();
		}

		/// <summary>
		/// Punches are loaded separately only when they were not already read through the join.
		/// </summary>
		protected override void AfterLoadRecord()
		{
			base.AfterLoadRecord();
			if (!loadedPunchesJoin)
			{
				DownloadPunch.GetPunchesForDownload(this);
			}
		}

		/// <summary>
		/// Returns a new descriptor on each call with a single punch collection: a factory, the
		/// current sorted punches and a lookup by id.
		/// </summary>
		public override DataCollection[] Collections
		{
			get
			{
				return new DataCollection[]
				{
					new DataCollection(
						() => new DownloadPunch(this), 
						() => AllPunchesAsPunch,
						id => GetPunchById(id))
				};
			}
		}

		protected override DataTable ParentObject => eventObj;

		public Event Event => eventObj;

		public int CardNumber => cardNumber.Value;

		public PunchDataStatus DownloadStatus
		{
			get => (PunchDataStatus)status.Value;
			set => status.Value = (int)value;
		}

		public bool Incomplete => incomplete.Value;

		/// <summary>
		/// Returns a sorted copy, so callers cannot change the internal list, and each call sorts
		/// again by card order.
		/// </summary>
		public DownloadPunch[] AllPunchesAsPunch
		{
			get
			{
				DownloadPunch[] punches = this.punches.ToArray();
				Array.Sort(punches, PunchDataHelper.CompareCardOrder);
				return punches;
			}
		}
		public IPunchData[] AllPunches => AllPunchesAsPunch;
		private List<DownloadPunch> punches = new List<DownloadPunch>();
		internal void AddPunch(DownloadPunch punch)
		{
			this.punches.Add(punch);
		}
		internal void RemovePunch(DownloadPunch punch)
		{
			this.punches.Remove(punch);
		}

		/// <summary>
		/// Returns the first non-deleted RDO punch in card order, or null.
		/// </summary>
		public DownloadPunch RDOPunch
		{
			get
			{
				foreach (DownloadPunch punch in AllPunchesAsPunch)
				{
					if (punch.PunchStatus != PunchDataStatus.Deleted)
					{
						if (PunchDataHelper.IsRDOPunch(punch))
						{
							return punch;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// False when there is no RDO punch or when the event has no control master for its
		/// station.
		/// </summary>
		public bool AtStopControl
		{
			get
			{
				bool atStopControl = false;
				DownloadPunch RDO = this.RDOPunch;
				if (RDO != null)
				{
					ControlMaster rdoControl = this.Event.GetControlMasterForStation(RDO.StationConfig);
					if (rdoControl != null)
					{
						atStopControl = rdoControl.StopControl;
					}
				}
				return atStopControl;
			}
		}

		/// <summary>
		/// Linear search over the sorted copy; returns null for an unknown id.
		/// </summary>
		public DownloadPunch GetPunchById(Guid id)
		{
			foreach (DownloadPunch punch in AllPunchesAsPunch)
			{
				if (punch.ID == id)
				{
					return punch;
				}
			}
			return null;
		}
		/// <summary>
		/// Replication is forced on when the event replicates punches and downloads; otherwise the
		/// base decision applies.
		/// </summary>
		protected override bool? ShouldReplicate
		{
			get
			{
				if (this.Event.IsReplicatePunchesAndDownloads)
				{
					return true;
				}
				return base.ShouldReplicate;
			}
		}
		/// <summary>
		/// The action string "FindSiCard" is read back in AfterRestoredCollectionsReplication.
		/// </summary>
		protected override string ReplicationActionInsert()
		{
			if (this.Event.IsReplicatePunchesAndDownloads)
			{
				return "FindSiCard";
			}
			return base.ReplicationActionInsert();
		}

		/// <summary>
		/// After a replicated restore, the time of day is recalculated for all punches. For a
		/// FindSiCard insert, a card link is then saved when SiCardShouldBe finds a card.
		/// </summary>
		protected override void AfterRestoredCollectionsReplication(DataTransaction transaction, string action)
		{
			base.AfterRestoredCollectionsReplication(transaction, action);
			DownloadPunch.RecalculateTimeOfDayAllPunches(transaction, this, null);

			if (action == "FindSiCard")
			{
				SiCard siCard = SiCardDownload.SiCardShouldBe(this);
				if (siCard != null)
				{
					SiCardDownload newRelation = new SiCardDownload(siCard, this);
					newRelation.Save(transaction, false, false);
				}
			}
		}

		/// <summary>
		/// Copies the retired download voltage onto the first RDO punch in card order that lacks
		/// one, at most one punch, in its own transaction. The old-backup card link is made only
		/// once the database is at patch 224 or later, and the field is cleared only in that case.
		/// </summary>
		protected override void AfterRestoredCollectionsRestore(GaldaVio.Data.Database.TransactionFailDelegate transactionFail, string action)
		{
			base.AfterRestoredCollectionsRestore(transactionFail, action);
			if (this.siacVoltage.Value != null)
			{
				foreach (DownloadPunch punch in AllPunchesAsPunch)
				{
					if (PunchDataHelper.IsRDOPunch(punch))
					{
						if (punch.SiacVoltage == null)
						{
							Database.RunTransaction(transaction =>
							{
								punch.SiacVoltage = siacVoltage.Value;
								punch.Save(transaction, false, false);
							}, null, transactionFail);
							break;
						}
					}
				}
			}
			if (siCardOldBackup != null)
			{
				if (this.Database.DatabasePatchNumber >= 224)
				{
					Database.RunTransaction(transaction =>
					{
						SiCardDownload newRelation = new SiCardDownload(siCardOldBackup, this);
						newRelation.Save(transaction, false, false);
					}, null, transactionFail);
					siCardOldBackup = null;
				}
			}
		}

		/// <summary>
		/// Saving fails with an exception when the event's NumberDownloads is Zero.
		/// </summary>
		protected override void SaveValidate()
		{
			base.SaveValidate();
			if (this.Event.NumberDownloads == NumberDownloads.Zero)
			{
				throw new ApplicationException("Downloads not permitted.");
			}
		}

		/// <summary>
		/// Saves the download row first, then each punch in card order, all inside the caller's
		/// transaction.
		/// </summary>
		public void SaveAndPunches(DataTransaction transaction)
		{
			this.Save(transaction, false, false);
			foreach (DownloadPunch punch in AllPunchesAsPunch)
			{
				punch.Save(transaction, false, true);
			}
		}

		/// <summary>
		/// Works in the reverse order of SaveAndPunches: the punches are deleted before the
		/// download row they belong to.
		/// </summary>
		public void DeleteAndPunches(DataTransaction transaction)
		{
			foreach (DownloadPunch punch in AllPunchesAsPunch)
			{
				punch.Delete(transaction, true);
			}
			Delete(transaction, false);
		}

		public override string RecordRepresentation => DownloadDataHelper.ToString(this);

		/// <summary>
		/// Adds this table's patches after the base patches: 223 drops index number 2 and 224 drops
		/// the SiCardID column.
		/// </summary>
		protected override Database.Patch[] GetPatches()
		{
			return new List<Database.Patch>(base.GetPatches())
			{
				CreatePatch(223, transaction =>
				{
					DoDropIndex(transaction, DataIndex.CreateIndexName(this.TableName, 2));
				}),
				CreatePatch(224, siCardId.DropField)
			}.ToArray();
		}

		/// <summary>
		/// Exposes a Download instance and its EventId and Status field objects so other classes
		/// can build joins and filters on this table.
		/// </summary>
		internal class DownloadPrototype
		{
			private Download proto;

			public DownloadPrototype(Event eventObj)
			{
				proto = new Download(eventObj);
			}

			/// <summary>
			/// This is a true table instance.
			/// Use for getting static SQLJoin Strings, JoinSql(Database) or JoinSqlArray(Database)
			/// Not for use to build collections of records by adding new records etc
			/// </summary>
			public Download Prototype => proto;

			public DataField EventId => proto.eventId;
			public DataField Status => proto.status;
		}
		#endregion
	}
}
