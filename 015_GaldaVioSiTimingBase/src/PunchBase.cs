/*
 * Abstract base for a stored card punch: it maps each punch attribute to a database field of this
 * table, resolves the punch's time of day against its event, and adds static helpers that filter,
 * order and fetch recent punches. The constructor creates every field against this record, with
 * the time columns grouped in PunchDateTimeFields, which also moves data from the old time columns
 * to the new ones. RecalculateFields stores the resolved time in the calculated field. SamePunch,
 * CompareTimeOrder and the recent-punch SQL all read that calculated field. PunchFilter merges a
 * card's non-download and download punches, applying deletions and preferring times that carry
 * milliseconds. PunchRecent builds a UNION query over download and non-download punches for one
 * control and reloads each row it returns.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public abstract class PunchBase : DataTable<SiTimingDatabase>, IPunchData
	{
		/// <summary>
		/// Length limit handed to the Notes field in the constructor.
		/// </summary>
		public const int NotesLength = 200;
		
		/// <summary>
		/// Event used to format and resolve this punch's time; the nested PunchDateTimeFields and
		/// CompareTimeOrder also read it through the punch.
		/// </summary>
		private Event	eventObj;
		
		protected DataFieldInt					cardNumber;
		protected DataFieldIntNullable			controlCode;
		/// <summary>
		/// Groups the time, date and day-of-week columns plus the calculated time, instead of
		/// holding them as separate fields here.
		/// </summary>
		protected PunchDateTimeFields			punchDateTime;
		protected DataFieldStringNullable		errorCode;
		protected DataFieldIntNullable			serialNumber;
		protected DataFieldIntNullable			visitedOrder;
		protected DataFieldIntNullable			stationMode;
		protected DataFieldInt					status;
		protected DataFieldIntNullable			memorySlot;
		protected DataFieldIntNullable			visitedOrder2;
		protected DataFieldBoolean				reserve;
		protected DataFieldStringNullable		notes;

		/// <summary>
		/// Battery and version values kept as plain nullable columns; nothing in this class derives
		/// or checks them.
		/// </summary>
		protected DataFieldDoubleNullable		siacVoltage;
		protected DataFieldBoolean				siacLowBattery;
		protected DataFieldStringNullable		siacHardwareVersion;
		protected DataFieldStringNullable		siacSoftwareVersion;
		protected DataFieldDateNullable			siacBatteryDate;
		protected DataFieldIntNullable			siacClearCount;

		
		#region Properties
		
		/// <summary>
		/// SamePunch and CompareTimeOrder compare VisitedOrder only when both punches return a
		/// non-null value here.
		/// </summary>
		public abstract IDownloadData DownloadData { get; }
		
		public int CardNumber { get { return cardNumber.Value; } set { cardNumber.Value = value; } }
		
		/// <summary>
		/// Worked out again by PunchDataHelper on every read; not stored.
		/// </summary>
		public StationConfigCourse StationConfig { get { return PunchDataHelper.GetStationConfigCourse(this); } }
		public int? ControlCode { get { return controlCode.Value; } set { controlCode.Value = value; } }
		public PunchDateTime PunchDateTime { get { return punchDateTime.Value; } set { punchDateTime.Value = value; } }

		public string ErrorCode { get { return errorCode.Value; } set { errorCode.Value = value; } }
		public int? SerialNumber { get { return serialNumber.Value; } set { serialNumber.Value = value; } }
		public int? VisitedOrder { get { return visitedOrder.Value; } set { visitedOrder.Value = value; } }
		public int? VisitedOrder2 { get { return visitedOrder2.Value; } set { visitedOrder2.Value = value; } }
		/// <summary>
		/// Stored as a nullable int, so a null mode round-trips as null and any other value is cast
		/// to and from the enum.
		/// </summary>
		public StationMode? PunchStationMode { get { return stationMode.Value != null ? (StationMode)stationMode.Value : (StationMode?)null; } set { if (value != null) stationMode.Value = (int)value; else stationMode.Value = null; } }
		/// <summary>
		/// The status column is not nullable, so every record has some status value to cast.
		/// </summary>
		public PunchDataStatus PunchStatus { get { return (PunchDataStatus)status.Value; } set { status.Value = (int)value; } }
		public int? MemorySlot { get { return memorySlot.Value; } set { memorySlot.Value = value; } }
		public bool Reserve { get { return reserve.Value; } set { reserve.Value = value; } }

		public double? SiacVoltage { get { return siacVoltage.Value; } set { siacVoltage.Value = value; } }
		public bool SiacLowBattery { get { return siacLowBattery.Value; } set { siacLowBattery.Value = value; } }
		public string SiacHardwareVersion { get { return siacHardwareVersion.Value; } set { siacHardwareVersion.Value = value; } }
		public string SiacSoftwareVersion { get { return siacSoftwareVersion.Value; } set { siacSoftwareVersion.Value = value; } }
		public Date? SiacBatteryDate { get { return siacBatteryDate.Value; } set { siacBatteryDate.Value = value; } }
		public int? SiacClearCount { get { return siacClearCount.Value; } set { siacClearCount.Value = value; } }

		public string Notes { get { return notes.Value; } set { notes.Value = value; } }
		/// <summary>
		/// Reads the resolved time that RecalculateFields wrote; null when the punch time could not
		/// be resolved.
		/// </summary>
		public TimeSpan? CalculatedTimeOfDay { get { return punchDateTime.CalculatedTimeOfDayField.Value; } }
		/// <summary>
		/// Overridable hook used for display and ordering; here it simply returns
		/// CalculatedTimeOfDay.
		/// </summary>
		public virtual TimeSpan? CalculatedTimeOfDayApproxIfNull { get { return CalculatedTimeOfDay; } }
		/// <summary>
		/// Formats the time through the event and tags any error code, e.g. ErrorCode "3" gives the
		/// formatted time followed by " [Err3]".
		/// </summary>
		public string CalculatedTimeOfDaySafety(TimeFormatType timeFormatType, bool forCSV = false)
		{
			String time = eventObj.FormatTimespanTimeOfDay(timeFormatType, CalculatedTimeOfDayApproxIfNull, forCSV);
			if (!String.IsNullOrEmpty(ErrorCode))
				time += " [Err" + ErrorCode + "]";
			return time;
		}

		#endregion
		
		public PunchBase(
			Database database, string tableName, Event eventObj,
			int patchNumberConvertTimeFields) : base(database, tableName, true)
		{
			this.eventObj = eventObj;
			
			cardNumber = new DataFieldInt(this, "CardNumber");
			controlCode = new DataFieldIntNullable(this, "ControlCode");
			// Empty prefix gives the columns plain names (Time, Date, DayOfWeek, CalculatedTime).
			// Passing false makes them stored, not calculated, columns.
			punchDateTime = new PunchDateTimeFields(this, "", false, patchNumberConvertTimeFields);
			// The error code column holds a single character.
			errorCode = new DataFieldStringNullable(this, "ErrorCode", 1);
			serialNumber = new DataFieldIntNullable(this, "SerialNumber");
			visitedOrder = new DataFieldIntNullable(this, "VisitedOrder");
			stationMode = new DataFieldIntNullable(this, "StationMode");
			status = new DataFieldInt(this, "Status");
			memorySlot = new DataFieldIntNullable(this, "MemorySlot");
			visitedOrder2 = new DataFieldIntNullable(this, "VisitedOrder2");
			reserve = new DataFieldBoolean(this, "Reserve", false);
			notes = new DataFieldStringNullable(this, "Notes", NotesLength);

			siacVoltage = new DataFieldDoubleNullable(this, "SiacVoltage");
			siacLowBattery = new DataFieldBoolean(this, "SiacLowBattery", false);
			siacHardwareVersion = new DataFieldStringNullable(this, "SiacHardwareVersion", 5);
			siacSoftwareVersion = new DataFieldStringNullable(this, "SiacSoftwareVersion", 5);
			siacBatteryDate = new DataFieldDateNullable(this, "SiacBatteryDate");
			siacClearCount = new DataFieldIntNullable(this, "SiacClearCount");
		}

		/// <summary>
		/// Runs the base conversion first, then copies any legacy time value into the new time
		/// column before saving.
		/// </summary>
		protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
		{
			base.ConvertOldFieldsPreSave(transaction);
			punchDateTime.ConvertOldFieldsPreSave();
		}
		
		protected override void SaveValidate()
		{
			base.SaveValidate();
			
			// Checks Date.Today, not the punch's own date.
			Database.CheckDateForSave(Date.Today, TableName);
		}

		/// <summary>
		/// Resolves the punch time from this record and its event and stores it in
		/// CalculatedTimeOfDayField, the value CalculatedTimeOfDay and the SQL filters use.
		/// </summary>
		protected override void RecalculateFields()
		{
			base.RecalculateFields();
			punchDateTime.CalculatedTimeOfDayField.Value = PunchDataHelper.ResolvedPunchTimeSpan(this,
				eventObj);
		}

		public override string RecordRepresentation
		{
			get
			{
				return PunchDataHelper.ToString(this);
			}
		}

		
		#region PunchDateTimeFields

		/// <summary>
		/// Holds both column generations for one punch time: the old TimeOfDay and
		/// CalculatedTimeOfDay columns and the new Time and CalculatedTime columns. The prefix lets
		/// the same set be created under other column names.
		/// </summary>
		protected class PunchDateTimeFields
		{
			PunchBase						punch;
			bool							isMainPunchDateTime;
			bool							calculatedField;
			int								patchNumberConvertTimeFields;

			DataFieldTimeOldNullable			timeOfDay;
			DataFieldIntNullable			dayOfWeek;
			DataFieldDateNullable				date;
			DataFieldTimeOldNullable			calculatedTimeOfDay;		// Date & Day of Week Resolved / Null if not valid
			DataFieldTimeNullable				time;
			DataFieldTimeNullable				calculatedTime;				// Date & Day of Week Resolved / Null if not valid

			public PunchDateTimeFields(PunchBase punch, string prefix, bool calculatedField,
				int patchNumberConvertTimeFields)
			{
				this.punch = punch;
				isMainPunchDateTime = prefix == String.Empty;
				this.calculatedField = calculatedField;
				this.patchNumberConvertTimeFields = patchNumberConvertTimeFields;

				timeOfDay = new DataFieldTimeOldNullable(punch, prefix + "TimeOfDay", patchNumberConvertTimeFields,
					calculatedField);
				dayOfWeek = new DataFieldIntNullable(punch, prefix + "DayOfWeek", calculatedField);
				date = new DataFieldDateNullable(punch, prefix + "Date", calculatedField);
				// The old calculated column is always created as calculated, whatever
				// calculatedField says.
				calculatedTimeOfDay = new DataFieldTimeOldNullable(punch, prefix + "CalculatedTimeOfDay", patchNumberConvertTimeFields,
					true);

				time = new DataFieldTimeNullable(punch, prefix + "Time", calculatedField);
				// Tags the new columns with the patch number of the conversion patch that
				// GetPatches creates for them.
				time.PatchNumberCreated = patchNumberConvertTimeFields;
				calculatedTime = new DataFieldTimeNullable(punch, prefix + "CalculatedTime", true);
				calculatedTime.PatchNumberCreated = patchNumberConvertTimeFields;
			}

			/// <summary>
			/// A missing time yields null even when a date or day is stored. A date takes
			/// precedence over a day of week. Example: time 10:15, no date, dayOfWeek 2 gives
			/// PunchDateTime(10:15, DayOfWeek.Tuesday).
			/// </summary>
			public PunchDateTime Value
			{
				get
				{
					if (time.Value == null)
					{
						return null;
					}
					else if (date.Value != null)
					{
						return new PunchDateTime(time.Value.Value, date.Value.Value);
					}
					else if (dayOfWeek.Value != null)
					{
						return new PunchDateTime(time.Value.Value, (DayOfWeek)dayOfWeek.Value.Value);
					}
					else
					{
						return new PunchDateTime(time.Value.Value);
					}
				}

				// Null clears all three columns. Otherwise all three are overwritten, and the day
				// column is cleared when the value carries no day. Only the new Time column is
				// written, never the old TimeOfDay.
				set
				{
					if (value == null)
					{
						time.Value = null;
						date.Value = null;
						dayOfWeek.Value = null;
					}
					else
					{
						time.Value = value.TimeOfDay;
						date.Value = value.Date;
						if (value.Day != null)
							dayOfWeek.Value = (int)value.Day.Value;
						else
							dayOfWeek.Value = null;
					}
				}
			}

			public DataFieldTimeNullable CalculatedTimeOfDayField { get { return calculatedTime; } }

			/// <summary>
			/// Resolves a copy of the punch whose date-time is replaced by this group's own
			/// columns, so the result reflects these (possibly prefixed) columns rather than the
			/// punch's main ones.
			/// </summary>
			public void Recalc()
			{
				var punchData = new PunchData();
				PunchDataHelper.CopyPunch(punch, punchData);

				punchData.PunchDateTime = Value;

				calculatedTime.Value = PunchDataHelper.ResolvedPunchTimeSpan(
					punchData, punch.eventObj);
			}
			
			/// <summary>
			/// Acts only once the database reaches the conversion patch and only for stored groups.
			/// The old value fills Time only while Time is empty, so a Time already set is never
			/// overwritten.
			/// </summary>
			public void ConvertOldFieldsPreSave()
			{
				if (punch.Database.DatabasePatchNumber >= patchNumberConvertTimeFields
					&& !calculatedField)
				{
					if (timeOfDay.Value != null)
					{
						if (time.Value == null)
							time.Value = timeOfDay.Value;
					}
				}
			}

			/// <summary>
			/// One patch at the conversion number. Each new column is created and filled from the
			/// old one by SQL before the old column is dropped; the reverse order would lose the
			/// data.
			/// </summary>
			public Database.Patch[] GetPatches()
			{
				return new List<Database.Patch> {
					punch.CreatePatch(patchNumberConvertTimeFields,
					transaction => {
						time.CreateField(transaction, () =>
							timeOfDay.SqlToNewTimeField(time)
						);
						timeOfDay.DropField(transaction);
						
						calculatedTime.CreateField(transaction, () =>
							calculatedTimeOfDay.SqlToNewTimeField(calculatedTime)
						);
						calculatedTimeOfDay.DropField(transaction);
					})
				}.ToArray();
			}
		}

		#endregion
		
		#region PunchFilter
		
		/// <summary>
		/// Working lists for one filtering run; the constructor is private, so only
		/// GetResultPunches creates instances.
		/// </summary>
		public class PunchFilter
		{
			List<PunchBase>					punches = new List<PunchBase>();
			/// <summary>
			/// Punches marked Deleted; any later punch matching one of them is ignored.
			/// </summary>
			List<PunchBase>					deleted = new List<PunchBase>();
			
			/// <summary>
			/// Non-download punches are processed before download punches, so a deletion recorded
			/// first also suppresses matching download punches. A non-download punch is used only
			/// if its time resolved or its status is Dnf.
			/// </summary>
			public static PunchBase[] GetResultPunches(SiCard siCard)
			{
				PunchBase.PunchFilter filter = new PunchFilter();
				
				// check NonDownloadPunches
				if (siCard.UseNonDownloadData)
				{
					foreach (var p in siCard.PunchesNonDownload(true))
					{
						if (p.NonDownloadPunch.CalculatedTimeOfDay != null
							|| p.NonDownloadPunch.PunchStatus == PunchDataStatus.Dnf)
							filter.ProcessResultPunch(p.NonDownloadPunch);
					}
				}
				
				// check Punches last
				foreach (var p in siCard.PunchesDownload(true))
				{
					// Download punches go through with no time check.
					filter.ProcessResultPunch(p);
				}

				return filter.punches.ToArray();
			}
			
			private PunchFilter()
			{
			}

			/// <summary>
			/// Dnf punches are always added and never matched or removed. Any other punch matching
			/// a recorded deletion is dropped. A Deleted punch is recorded and removes matching
			/// non-Dnf punches already collected. All remaining punches go through the
			/// millisecond-preferring add.
			/// </summary>
			private void ProcessResultPunch(PunchBase punch)
			{
				if (punch.PunchStatus == PunchDataStatus.Dnf)
				{
					punches.Add(punch);
				}
				else
				{
					if (FindSamePunchesInList(deleted, punch).Length == 0)
					{
						if (punch.PunchStatus == PunchDataStatus.Deleted)
						{
							// remove the punch from the list, and add the deleted punch
							deleted.Add(punch);
							foreach (var p in FindSamePunchesInList(punches, punch))
							{
								if (p.PunchStatus != PunchDataStatus.Dnf)
									punches.Remove(p);
							}
						}
						else
						{
							AddToListAllowingForBestMillis(punches, punch);
						}
					}
				}
			}
			
			/// <summary>
			/// Merges punches from every download whose status is not Deleted. Only the download
			/// status is checked here, not each punch's.
			/// </summary>
			public static DownloadPunch[] GetRawPunches(SiCardDownload[] downloads)
			{
				List<PunchBase> punches = new List<PunchBase>();
				
				foreach (SiCardDownload siCardDownload in downloads)
				{
					if (siCardDownload.Download.DownloadStatus != PunchDataStatus.Deleted)
					{
						foreach (DownloadPunch punch in siCardDownload.Download.AllPunchesAsPunch)
						{
							PunchBase.PunchFilter.AddToListAllowingForBestMillis(punches, punch);
						}
					}
					
				}
				
				DownloadPunch[] retPunches = new DownloadPunch[punches.Count];
				for (int i = 0; i < retPunches.Length; i++)
				{
					// Every entry was added from a DownloadPunch loop, so the cast finds a
					// DownloadPunch.
					retPunches[i] = punches[i] as DownloadPunch;
				}
				return retPunches;
			}
			
			/// <summary>
			/// Linear scan returning every match in list order; an empty array when none match.
			/// </summary>
			public static PunchBase[] FindSamePunchesInList(List<PunchBase> list, PunchBase punchToFind)
			{
				List<PunchBase> retList = new List<PunchBase>();
				foreach (var p in list)
				{
					if (SamePunch(punchToFind, p))
						retList.Add(p);
				}
				return retList.ToArray();
			}

			/// <summary>
			/// Card numbers must be equal. Control code and station mode count only when both sides
			/// have one, so a null acts as a wildcard. Times are compared with the millisecond part
			/// removed, e.g. 10:15:30.250 and 10:15:30.000 match. Every check runs even after ret
			/// becomes false.
			/// </summary>
			private static bool SamePunch(PunchBase x, PunchBase y)
			{
				bool ret = true;

				if (x.CardNumber != y.CardNumber)
					ret = false;

				if (x.ControlCode != null && y.ControlCode != null)
				{
					if (x.ControlCode.Value != y.ControlCode.Value)
						ret = false;
				}

				if (x.PunchStationMode != null && y.PunchStationMode != null)
				{
					if (x.PunchStationMode.Value != y.PunchStationMode.Value)
						ret = false;
				}

				if (x.CalculatedTimeOfDay != null && y.CalculatedTimeOfDay != null)
				{
					if (x.CalculatedTimeOfDay.Value.Subtract(
						TimeSpan.FromMilliseconds(x.CalculatedTimeOfDay.Value.Milliseconds))
						!= y.CalculatedTimeOfDay.Value.Subtract(
						TimeSpan.FromMilliseconds(y.CalculatedTimeOfDay.Value.Milliseconds))
					)
						ret = false;
				}
				else
				{
					// A time on only one side makes the punches different; two null times count as
					// equal.
					if (x.CalculatedTimeOfDay != null && y.CalculatedTimeOfDay == null)
						ret = false;
					if (x.CalculatedTimeOfDay == null)
					{
						if (y.CalculatedTimeOfDay != null)
							ret = false;
					}
				}
				
				// Visited order separates punches only when both come with download data and both
				// have an order.
				if (x.DownloadData != null && y.DownloadData != null)
				{
					if (x.VisitedOrder != null && y.VisitedOrder != null)
					{
						if (x.VisitedOrder.Value != y.VisitedOrder.Value)
							ret = false;
					}
				}

				return ret;
			}

			/// <summary>
			/// A new punch is added only when nothing in the list matches it. A matching punch
			/// replaces one Valid match whose time has zero milliseconds, and only when its own
			/// time has nonzero milliseconds. Otherwise it is discarded. Example: list holds a
			/// Valid 10:15:30.000 and 10:15:30.400 arrives, so it replaces that entry; the reverse
			/// order keeps .400 and drops .000.
			/// </summary>
			private static void AddToListAllowingForBestMillis(List<PunchBase> list, PunchBase punch)
			{
				PunchBase[] found = FindSamePunchesInList(list, punch);

				if (found.Length == 0)
				{
					// add it!
					list.Add(punch);
				}
				else
				{
					if (punch.CalculatedTimeOfDay != null && punch.CalculatedTimeOfDay.Value.Milliseconds > 0)
					{
						foreach (var p in found)
						{
							// see if any of the found have a valid status and a 0 Millis
							if (p.PunchStatus == PunchDataStatus.Valid
								&& p.CalculatedTimeOfDay != null && p.CalculatedTimeOfDay.Value.Milliseconds == 0)
							{
								// remove it and add it!
								list.Remove(p);
								// Only the first qualifying match is replaced; return stops
								// further replacements.
								list.Add(punch);
								return;
							}
						}
					}
				}
			}

		}
		
		#endregion
		
		#region Compare functions

		/// <summary>
		/// Ordering comparison. Known times compare first. On a tie, IsNullOrEmpty ordering puts a
		/// punch with an error code before one without. A further tie falls back to times resolved
		/// at full resolution using x's event.
		/// </summary>
		public static int CompareTimeOrder(PunchBase x, PunchBase y)
		{
			// special handling for nulls
			int ret = 0;
			if (x.CalculatedTimeOfDayApproxIfNull != null && y.CalculatedTimeOfDayApproxIfNull != null)
			{
				ret = x.CalculatedTimeOfDayApproxIfNull.Value.CompareTo(y.CalculatedTimeOfDayApproxIfNull.Value);
				if (ret == 0)
					ret = String.IsNullOrEmpty(x.ErrorCode).CompareTo(String.IsNullOrEmpty(y.ErrorCode));
				if (ret == 0)
				{
					// compare full resolution
					IPunchDataConfig resolvedConfigFull = new FullResolutionPunchDataConfig(x.eventObj);
					ret = CommonFunctions.CompareTimes(
						PunchDataHelper.ResolvedPunchTimeSpan(x, resolvedConfigFull),
						PunchDataHelper.ResolvedPunchTimeSpan(y, resolvedConfigFull), false);
				}
			}
			else
			{
				// Punches without a time sort after those with one. Two timeless punches are
				// ordered by VisitedOrder only when both have download data and an order, else
				// they compare equal.
				if (x.CalculatedTimeOfDayApproxIfNull == null && y.CalculatedTimeOfDayApproxIfNull != null)
					ret = +1;
				else if (x.CalculatedTimeOfDayApproxIfNull != null && y.CalculatedTimeOfDayApproxIfNull == null)
					ret = -1;
				else if (x.DownloadData != null && y.DownloadData != null)
				{
					if (x.VisitedOrder != null && y.VisitedOrder != null)
					{
						ret = x.VisitedOrder.Value.CompareTo(y.VisitedOrder.Value);
					}
				}
			}
			return ret;
		}
		
		#endregion

		#region Recent functions

		/// <summary>
		/// Returns up to numberToReturn of the newest punches at the control with no time bound;
		/// punches not linked to a card are excluded.
		/// </summary>
		public static PunchBaseToSiCard[] GetTopRecent(ControlMaster control, int numberToReturn)
		{
			return PunchRecent.GetRecent(control, numberToReturn, null, false);
		}

		/// <summary>
		/// Returns every punch at the control since timeFrom, with no count limit.
		/// </summary>
		public static PunchBaseToSiCard[] GetTimeBandRecent(ControlMaster control, TimeSpan timeFrom, bool includeUnidentified = false)
		{
			return PunchRecent.GetRecent(control, null, timeFrom, includeUnidentified);
		}

		#endregion
		
		#region PunchRecent
		
		/// <summary>
		/// Special private class that represents a recent punch
		/// </summary>
		private class PunchRecent : DataTable<SiTimingDatabase>
		{
			/// <summary>
			/// Null for rows from the non-download half of the UNION, which selects null for this
			/// column; GetRecent uses that to tell the two kinds apart.
			/// </summary>
			DataFieldGuidNullable		downloadId;
			DataFieldGuidNullable		siCardId;
			
			/// <summary>
			/// Column and table names come from prototype records rather than literals. Each row
			/// only carries ids and the calculated time, so the full punch and card are reloaded
			/// per row afterwards.
			/// </summary>
			public static PunchBaseToSiCard[] GetRecent(ControlMaster control, int? numberToReturn, TimeSpan? timeFrom, bool includeUnidentified)
			{
				Download.DownloadPrototype downloadPrototype = new Download.DownloadPrototype(control.Event);
				DownloadPunch.DownloadPunchPrototype punchPrototype = new DownloadPunch.DownloadPunchPrototype(downloadPrototype.Prototype);
				SiCardDownload.SiCardDownloadPrototype siCardDownloadPrototype = new SiCardDownload.SiCardDownloadPrototype(downloadPrototype.Prototype);
				NonDownloadPunch.NonDownloadPunchPrototype nonDownloadPunchPrototype =
					new NonDownloadPunch.NonDownloadPunchPrototype(control.Event);
				SiCardNonDownloadPunch.SiCardNonDownloadPunchPrototype siCardNonDownloadPunchPrototype =
					new SiCardNonDownloadPunch.SiCardNonDownloadPunchPrototype(nonDownloadPunchPrototype.Prototype);
				
				PunchRecent proto = new PunchRecent(control.Database);
				// Only a limit of exactly one goes into the SQL; other limits are enforced by the
				// break in the loop.
				bool limit1 = numberToReturn != null && numberToReturn == 1;

				// build SQL as two tables, by hand with prototypes
				SqlBuilder sql = new SqlBuilder();
				if (limit1)
					sql.Append("SELECT TOP(1) * FROM (");

				// Download punches joined to their download, with a left join to the card link so
				// rows without a card survive until filtered.
				sql.Append("SELECT " + punchPrototype.Prototype.IDField.SqlName + " AS " + proto.IDField.AutoName + ", " +
					punchPrototype.DownloadId.SqlName + " AS " + proto.downloadId.AutoName + ", " +
					siCardDownloadPrototype.SiCardId.SqlName + " AS " + proto.siCardId.AutoName + ", " +
					punchPrototype.Prototype.punchDateTime.CalculatedTimeOfDayField.SqlName + " FROM " + downloadPrototype.Prototype.TableName);
				sql.Append(" INNER JOIN " + punchPrototype.Prototype.TableName + " ON " + punchPrototype.DownloadId.SqlJoinOn);
				sql.Append(" LEFT JOIN " + siCardDownloadPrototype.Prototype.TableName + " ON " + siCardDownloadPrototype.DownloadId.SqlJoinOn);
				sql.Append(" WHERE ");
				sql.AddWhereEquals(downloadPrototype.EventId, control.Event.ID);
				// Excluding rows whose card link is null drops unidentified punches.
				if (!includeUnidentified)
				{
					sql.Append(" AND ");
					sql.AddWhere(siCardDownloadPrototype.SiCardId, null, "<>");
				}
				sql.Append(" AND ");
				// Both the download and the individual punch must be non-deleted.
				sql.AddWhere(downloadPrototype.Status, PunchDataStatus.Deleted, "<>");
				sql.Append(" AND ");
				sql.AddWhere(punchPrototype.Status, PunchDataStatus.Deleted, "<>");
				
				GetRecentInternalAppendPunchWhere(sql, punchPrototype.Prototype, control, timeFrom);
				
				sql.Append(" UNION ");
				// Non-download punches carry no download, so null is selected in the download id
				// position.
				sql.Append("SELECT " + nonDownloadPunchPrototype.Prototype.IDField.SqlName + " AS " + proto.IDField.AutoName + ", null AS " + proto.downloadId.AutoName + ", " +
					siCardNonDownloadPunchPrototype.SiCardId.SqlName + " AS " + proto.siCardId.AutoName + ", " +
					nonDownloadPunchPrototype.Prototype.punchDateTime.CalculatedTimeOfDayField.SqlName + " FROM " + nonDownloadPunchPrototype.Prototype.TableName);
				sql.Append(" LEFT JOIN " + siCardNonDownloadPunchPrototype.Prototype.TableName + " ON " + siCardNonDownloadPunchPrototype.NonDownloadPunchId.SqlJoinOn);
				sql.Append(" WHERE ");
				sql.AddWhereEquals(nonDownloadPunchPrototype.EventId, control.Event.ID);
				if (!includeUnidentified)
				{
					sql.Append(" AND ");
					sql.AddWhere(siCardNonDownloadPunchPrototype.SiCardId, null, "<>");
				}
				sql.Append(" AND ");
				sql.AddWhere(nonDownloadPunchPrototype.Status, PunchDataStatus.Deleted, "<>");
				
				GetRecentInternalAppendPunchWhere(sql, nonDownloadPunchPrototype.Prototype, control, timeFrom);

				if (limit1)
					sql.Append(") AS TempTableName");
				// Newest first, so the loop's early break keeps the most recent punches.
				sql.Append(" ORDER BY " + punchPrototype.Prototype.punchDateTime.CalculatedTimeOfDayField.Name + " DESC");

				List<PunchBaseToSiCard> punchBaseToSiCardList = new List<PunchBaseToSiCard>();
				List<PunchBase> punchList = new List<PunchBase>(); // used to filter out Punches that ended up in punchBaseToSiCardList twice

				// load these new PunchRecents and we will go and refetch the punches
				// later where we have byType(DownloadPunch) and byType(NonDownloadPunch)

				foreach (PunchRecent punchRecent in GetDataSet<PunchRecent>(
					control.Database, sql, () => new PunchRecent(control.Database)))
				{
					// Find SiCard
					PunchBaseToSiCard punchBaseToSiCard = null;
					SiCard siCard = null;
					// A null card id leaves siCard null, which happens only when unidentified
					// punches are included.
					if (punchRecent.siCardId.Value != null)
						siCard = EntryEvent.GetSiCardById(control.Event, punchRecent.siCardId.Value.Value);

					// NonDownloadPunch
					if (punchRecent.downloadId.Value == null)
					{
						punchBaseToSiCard = new PunchBaseToSiCard(
							NonDownloadPunch.GetById(control.Event, punchRecent.ID),
							siCard);
					}
					else
					{
						// regular download... load all
						foreach (DownloadPunch p in Download.GetByIdFast(control.Event,
							punchRecent.downloadId.Value.Value).AllPunchesAsPunch)
						{
							// The whole download is loaded and the punch with the row's id is
							// picked out.
							if (p.ID == punchRecent.ID)
								punchBaseToSiCard = new PunchBaseToSiCard(
									p, siCard);
						}
					}

					// Punches that SamePunch judges equal to one already returned are skipped, so
					// each punch appears once.
					if (PunchBase.PunchFilter.FindSamePunchesInList(punchList, punchBaseToSiCard.Punch).Length == 0)
					{
						punchBaseToSiCardList.Add(punchBaseToSiCard);
						punchList.Add(punchBaseToSiCard.Punch);
					}

					// With a limit, counting uses the deduplicated list.
					if (numberToReturn != null && punchBaseToSiCardList.Count >= numberToReturn.Value)
						break;
				}

				return punchBaseToSiCardList.ToArray();
			}

			/// <summary>
			/// Adds the control's station configuration filter and, when given, a lower bound on
			/// the calculated time.
			/// </summary>
			private static void GetRecentInternalAppendPunchWhere(SqlBuilder sql, PunchBase proto, ControlMaster control, TimeSpan? timeFrom)
			{
				sql.Append(" AND ");
				PunchBase.AddStationConfigCourseSql(sql, proto, control.Stations);
				if (timeFrom != null)
				{
					sql.Append(" AND ");
					sql.AddWhere(proto.punchDateTime.CalculatedTimeOfDayField, timeFrom.Value, ">=");
				}
			}

			/// <summary>
			/// The two fields read the columns the query aliases with their AutoName.
			/// </summary>
			private PunchRecent(SiTimingDatabase database) : base(database, "PunchRecentTemp", true)
			{
				downloadId = new DataFieldGuidNullable(this, "DownloadID", null);
				siCardId = new DataFieldGuidNullable(this, "SiCardID", null);
			}
			
			/// <summary>
			/// Row holder for query results only: no parent, collections or representation.
			/// </summary>
			protected override DataTable ParentObject { get { return null; } }
			public override DataCollection[] Collections { get { return null; } }
			public override string RecordRepresentation { get { return null; } }
		}
		
		#endregion

		#region Misc stuff
		
		/// <summary>
		/// Builds an OR of one condition per configuration. When both mode and code are given, each
		/// also accepts a null value in the punch: e.g. mode M and code 31 give ((stationMode = M
		/// OR stationMode = null) AND (controlCode = 31 OR controlCode = null)).
		/// </summary>
		protected static void AddStationConfigCourseSql(SqlBuilder sql, PunchBase proto, StationConfigCourse[] sccs)
		{
			// Becomes true once the first configuration has opened the outer parenthesis.
			bool firstLine = false;
			
			foreach (StationConfigCourse scc in sccs)
			{
				if (firstLine)
					sql.Append(" OR ");
				else
				{
					sql.Append("(");
					firstLine = true;
				}

				sql.Append("(");
				if (scc.StationMode != null)
				{
					sql.Append("(");
					sql.AddWhereEquals(proto.stationMode, scc.StationMode.Value);
					if (scc.ControlCode != null)
					{
						sql.Append(" OR ");
						sql.AddWhereEquals(proto.stationMode, null);
					}
					sql.Append(")");
				}
				if (scc.ControlCode != null)
				{
					if (scc.StationMode != null)
						sql.Append(" AND ");
					sql.Append("(");
					sql.AddWhereEquals(proto.controlCode, scc.ControlCode.Value);
					if (scc.StationMode != null)
					{
						sql.Append(" OR ");
						sql.AddWhereEquals(proto.controlCode, null);
					}
					sql.Append(")");
				}
				sql.Append(")");
			}
			
			// With no configurations a condition that matches nothing is appended, so no mark
			// belongs to the control.
			if (firstLine)
			{
				// Closes the outer parenthesis opened before the first configuration.
				sql.Append(")");
			}
			else
			{
				sql.Append("(1=0)");
			}
		}
		
		#endregion

	}

}
