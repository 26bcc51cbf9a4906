/*
 * Stores and queries one database row per telemetry packet received for a device, and holds the
 * base class that device decoders derive from. The static helpers build SQL through SqlBuilder,
 * using a throwaway "sample" row to supply the table and column names. They answer duplicate
 * checks, latest-receipt lookups, counts, exports and the highest packet number. The nested
 * TelemetryDeviceDecoderBase takes packets from a concrete decoder and turns each one into an
 * optional NonDownloadPunch, with an SI card link where one applies, plus a receipt row. It skips
 * non-status packets already on record and tallies the outcome in a result object. Saved receipts
 * can later be re-decoded through ExportReceiptPunch into a CSV.
 */
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;
using System;
using System.Linq;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase {
	public class TelemetryReceipt : DataTable<SiTimingDatabase> {
		/// <summary>
		/// CreateReceiptInternal cuts battery and error text longer than these limits down to the
		/// field sizes.
		/// </summary>
		private const int BatteryStatusSize = 200;
		private const int ErrorSize = 200;

		private TelemetryDevice device;
		private DataFieldGuid telemetryDeviceId;
		private DataFieldBoolean isStatus;
		private DataFieldLong packetNumber;
		private DataFieldDateTime sent;
		private DataFieldText raw;
		private DataFieldStringNullable error;
		private DataFieldStringNullable batteryStatus;
		private DataFieldDateTime received;

		private DataIndex index1;

		internal static TelemetryReceipt[] GetAllForDevice(TelemetryDevice device) {
			SqlBuilder sql = new SqlBuilder();
			// The sample row only supplies table and column names for the SQL. The factory lambda
			// builds a fresh row for each result.
			TelemetryReceipt sample = new TelemetryReceipt(device);
			sql.AddSimpleSelect(sample);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(sample.telemetryDeviceId, device.ID);
			return GetDataSet<TelemetryReceipt>(device.Database, sql, () => new TelemetryReceipt(device));
		}

		internal static TelemetryReceipt GetById(TelemetryDevice device, Guid id) {
			return GetRowById(device.Database, id, () => new TelemetryReceipt(device));
		}

		/// <summary>
		/// Every row built here is pre-bound to the given device through telemetryDeviceId.
		/// Received is given DateTime.Now when the row object is created.
		/// </summary>
		internal TelemetryReceipt(TelemetryDevice device) : base(device.Database, "TelemetryReceipt") {
			this.device = device;

			telemetryDeviceId = new DataFieldGuid(this, "TelemetryDeviceId", device);
			telemetryDeviceId.Value = device.ID;
			isStatus = new DataFieldBoolean(this, "IsStatus");
			packetNumber = new DataFieldLong(this, "PacketNumber");
			sent = new DataFieldDateTime(this, "Sent");
			raw = new DataFieldText(this, "Raw");
			batteryStatus = new DataFieldStringNullable(this, "BatteryStatus", BatteryStatusSize);
			error = new DataFieldStringNullable(this, "Error", ErrorSize);
			received = new DataFieldDateTime(this, "Received", DateTime.Now);

			// The index covers device, status flag and packet number, the same columns
			// AlreadyReceivedPacket filters on.
			index1 = new DataIndex(this, 1, true, telemetryDeviceId, isStatus, packetNumber);
		}

		public override DataCollection[] Collections {
			get { return null; }
		}

		protected override DataTable ParentObject {
			get { return device;  }
		}

		public override string RecordRepresentation {
			get { return packetNumber.Value.ToString(); }
		}

		/// <summary>
		/// Only non-status receipts are searched, so a status packet never counts as a repeat of a
		/// punch packet with the same number.
		/// </summary>
		public static bool AlreadyReceivedPacket(TelemetryDevice device, long packetNumber) {
			SqlBuilder sql = new SqlBuilder();
			TelemetryReceipt sample = new TelemetryReceipt(device);
			sql.AddSimpleSelect(sample);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(sample.telemetryDeviceId, device.ID);
			sql.Append(" AND ");
			sql.AddWhereEquals(sample.isStatus, false);
			sql.Append(" AND ");
			sql.AddWhereEquals(sample.packetNumber, packetNumber);
			TelemetryReceipt[] sets = GetDataSet<TelemetryReceipt>(device.Database, sql, () => new TelemetryReceipt(device));
			return sets.Length > 0;
		}

		/// <summary>
		/// Builds an unsaved receipt from a packet. For example, a 250-character battery string
		/// keeps its first 200 characters, and a null one stays null.
		/// </summary>
		private static TelemetryReceipt CreateReceiptInternal(TelemetryDevice device, TelemetryPacket packet) {
			TelemetryReceipt receipt = new TelemetryReceipt(device);
			receipt.isStatus.Value = packet.IsStatus;
			receipt.packetNumber.Value = packet.PacketNumber;
			receipt.sent.Value = packet.Sent;
			receipt.raw.Value = packet.Raw;
			if(packet.BatteryStatus != null && packet.BatteryStatus.Length > BatteryStatusSize)
				receipt.batteryStatus.Value = packet.BatteryStatus.Substring(0, BatteryStatusSize);
			else
				receipt.batteryStatus.Value = packet.BatteryStatus;
			if(packet.Error != null && packet.Error.Length > ErrorSize)
				receipt.error.Value = packet.Error.Substring(0, ErrorSize);
			else
				receipt.error.Value = packet.Error;
			return receipt;
		}

		/// <summary>
		/// Battery text comes from the latest punch receipt. It is replaced by the latest status
		/// receipt's text when the punch one is empty or the status receipt was sent later. For
		/// example, punch sent at 10:00 with "80%" and status sent at 10:05 with "78%" gives "78%".
		/// When there is no punch receipt, batteryStatus is still empty, so the sent-time
		/// comparison that reads receipt is never reached.
		/// </summary>
		public static TelemetryReceiptInfo GetReceiptInfo(TelemetryDevice device) {
			TelemetryReceipt receipt = GetLastReceipt(device, false);
			TelemetryReceipt statusReceipt = null;
			if(TelemetryDevice.GetStatusRecords(device.Type))
				statusReceipt = GetLastReceipt(device, true);

			string lastReceiptTime = string.Empty;
			if(receipt != null)
				lastReceiptTime = receipt.sent.Value.ToString("dd/MM/yyyy HH:mm:ss");

			string statusReceiptTime = string.Empty;
			if(statusReceipt != null)
				statusReceiptTime = statusReceipt.sent.Value.ToString("dd/MM/yyyy HH:mm:ss");

			string batteryStatus = string.Empty;
			if(TelemetryDevice.GetBatteryInfo(device.Type)) {
				if(receipt != null && !string.IsNullOrEmpty(receipt.batteryStatus.Value))
					batteryStatus = receipt.batteryStatus.Value;
				if(statusReceipt != null && !string.IsNullOrEmpty(statusReceipt.batteryStatus.Value)) {
					if(string.IsNullOrEmpty(batteryStatus) || statusReceipt.sent.Value > receipt.sent.Value)
						batteryStatus = statusReceipt.batteryStatus.Value;
				}
			}
			return new TelemetryReceiptInfo(lastReceiptTime, statusReceiptTime, batteryStatus);
		}

		private static TelemetryReceipt GetLastReceipt(TelemetryDevice device, bool isStatus) {
			SqlBuilder sql = new SqlBuilder();
			TelemetryReceipt sample = new TelemetryReceipt(device);
			// TOP 1 combined with ORDER BY Sent DESC picks the receipt with the latest sent time,
			// not the latest received time or the highest packet number.
			sql.Append("SELECT TOP 1 " + SqlFieldList(sample) + " FROM " + sample.TableName);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(sample.telemetryDeviceId, device.ID);
			sql.Append(" AND ");
			sql.AddWhereEquals(sample.isStatus, isStatus);
			sql.Append(" ORDER BY " + sample.sent.SqlName + " DESC");
			TelemetryReceipt[] sets = GetDataSet<TelemetryReceipt>(device.Database, sql, () => new TelemetryReceipt(device));
			if(sets.Length > 0)
				return sets[0];
			return null;
		}

		public static bool GotAnyReceipts(TelemetryDevice device) {
			SqlBuilder sql = new SqlBuilder();
			TelemetryReceipt sample = new TelemetryReceipt(device);
			sql.AddCount(sample);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(sample.telemetryDeviceId, device.ID);
			return CountQuery(device.Database, sql) > 0;
		}

		/// <summary>
		/// With hasError set, the count is narrowed by an extra condition comparing the Error
		/// column with null.
		/// </summary>
		public static int ReceiptCount(TelemetryDevice device, bool isStatus, bool hasError = false) {
			SqlBuilder sql = new SqlBuilder();
			TelemetryReceipt sample = new TelemetryReceipt(device);
			sql.AddCount(sample);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(sample.telemetryDeviceId, device.ID);
			sql.Append(" AND ");
			sql.AddWhereEquals(sample.isStatus, isStatus);
			if(hasError) {
				sql.Append(" AND ");
				sql.AddWhere(sample.error, null, "<>", false);
			}
			return CountQuery(device.Database, sql);
		}

		/// <summary>
		/// Deletes the device's receipts one by one within the caller's transaction.
		/// </summary>
		public static void ClearDown(DataTransaction transaction, TelemetryDevice device) {
			foreach(TelemetryReceipt receipt in GetAllForDevice(device))
				receipt.Delete(transaction);
		}

		public abstract class TelemetryDeviceDecoderBase {
			protected const int StandardTimeout = 10000;

			private Application application;
			private SiTimingDatabase database;
			private Database.TransactionReloadDataDelegate reloadData;

			public abstract string DefaultServiceUrl(bool isPush);
			public abstract bool ApiKeyApplies { get; }
			public delegate TelemetryDevice GetDevice();

			public abstract TelemetryPacketProcessingResultWithCount Pull(string serviceUrl, string apiKey, GetDevice getDevice);
			public abstract PushInformation Push(string serviceUrl, string apiKey, GetDevice getDevice);
			public delegate TelemetryPacketProcessingResultWithCount PushDataReceived(byte[] message);
			public class PushInformation {
				public PushInformation(string url, PushDataReceived dataReceived) {
					this.Url = url;
					this.DataReceived = dataReceived;
				}

				public string Url { get; private set; }
				public PushDataReceived DataReceived { get; private set; }
			}

			/// <summary>
			/// Maps each supported device type to its concrete decoder. Any other value throws
			/// InvalidOperationException.
			/// </summary>
			public static TelemetryDeviceDecoderBase CreateDecoder(Application application, SiTimingDatabase database, Database.TransactionReloadDataDelegate reloadData, TelemetryDevice.DeviceType deviceType) {
				switch(deviceType) {
					case TelemetryDevice.DeviceType.EiderOldServer:
						return new EiderOldServerDecoder(application, database, reloadData);
					case TelemetryDevice.DeviceType.ROC:
						return new RocApiDecoder(application, database, reloadData);
					case TelemetryDevice.DeviceType.ZhanlongSports:
						return new ZhanlongSportsDecoder(application, database, reloadData);
					case TelemetryDevice.DeviceType.OResultsBlueBox:
						return new OResultsBlueBoxDecoder(application, database, reloadData);
					case TelemetryDevice.DeviceType.EiderNewServer:
						return new EiderNewServerDecoder(application, database, reloadData);
					case TelemetryDevice.DeviceType.SiCenterLteModem:
						return new SiCenterLteModemDecoder(application, database, reloadData);
					case TelemetryDevice.DeviceType.SiCenterEventID:
						return new SiCenterEventIdDecoder(application, database, reloadData);
					case TelemetryDevice.DeviceType.SiCenterUsername:
						return new SiCenterUsernameDecoder(application, database, reloadData);
					default:
						throw new InvalidOperationException("Cannot create decoder - unknown or defunct device type: " + deviceType);
				}
			}

			public TelemetryDeviceDecoderBase(Application application, SiTimingDatabase database, Database.TransactionReloadDataDelegate reloadData) {
				this.application = application;
				this.database = database;
				this.reloadData = reloadData;
			}

			/// <summary>
			/// getDevice is called again at each use rather than once. A packet's own error is
			/// recorded but does not stop it being processed. A non-status packet whose number is
			/// already stored is counted as a duplicate, with an error, and nothing is saved for
			/// it. Otherwise a transaction saves the punch and the receipt. The success callback
			/// counts the packet as processed. The failure callback counts it under
			/// DuplicatePunches, records the exception and marks the whole result Failed.
			/// </summary>
			protected TelemetryPacketProcessingResultWithCount ProcessPackets(GetDevice getDevice, TelemetryPacket[] packets) {
				TelemetryPacketProcessingResultWithCount result = new TelemetryPacketProcessingResultWithCount(application, getDevice());
				foreach(TelemetryPacket packet in packets) {
					if(!string.IsNullOrEmpty(packet.Error))
						result.AddError(packet.Error);

					if(!packet.IsStatus && AlreadyReceivedPacket(getDevice(), packet.PacketNumber)) {
						result.AddProcessed(TelemetryPacketProcessingResultWithCount.CountType.DuplicatePunches);
						result.AddError("Packet already received: " + packet.PacketNumber);
					} else {
						database.RunTransactionWithRetries((DataTransaction transaction) => {
							// Save any punch data as a non-download punch record, associated and/or unassociated
							if(packet.Punch != null && packet.Punch.SiacStatusPunch == SiacStatusPunches.ValidPunch) {
								NonDownloadPunch ndp = new NonDownloadPunch(getDevice().Event, packet.Punch);
								ndp.Save(transaction, false);
								result.AddPunch(ndp);

								// SiCardShouldBe can return null, and the link row is written only
								// when a card is found.
								SiCard associatedSiCard = SiCardNonDownloadPunch.SiCardShouldBe(ndp);
								if(associatedSiCard != null) {
									SiCardNonDownloadPunch align = new SiCardNonDownloadPunch(associatedSiCard, ndp);
									align.Save(transaction, false);
								}
							}

							// Save the receipt record itself
							TelemetryReceipt receipt = CreateReceiptInternal(getDevice(), packet);
							// The receipt is saved for every packet reaching this branch, punch or
							// not, so its number is on record for later AlreadyReceivedPacket
							// checks.
							receipt.Save(transaction, false);
						}, reloadData, () => {
							result.AddProcessed(TelemetryPacketProcessingResultWithCount.CountType.PacketsProcessed);
						}, (Exception e) => {
							result.AddProcessed(TelemetryPacketProcessingResultWithCount.CountType.DuplicatePunches);
							result.AddError(e);
							result.Failed = true;
						});
					}
				}
				return result;
			}

			/// <summary>
			/// Pairs the decoded punch, which may be null, with the message explaining why decoding
			/// failed or what the reader reported.
			/// </summary>
			protected class PunchDataAndError {
				private PunchData punchData;
				private string error;

				public PunchDataAndError(PunchData punchData, string error) {
					this.punchData = punchData; ;
					this.error = error;
				}

				public PunchData Punch {
					get { return punchData; }
				}

				public string Error {
					get { return error; }
				}
			}

			protected abstract class TelemetrySiReader {
				private Application application;
				private HardwareReader hardwareReader;

				public TelemetrySiReader(Application application) {
					this.application = application;
					// IncludeSiacStatusPunches is virtual and read here in the constructor, so a
					// subclass override decides which status punches the HardwareReader keeps.
					hardwareReader = new HardwareReader(IncludeSiacStatusPunches);
				}

				/// <summary>
				/// Feeds the bytes in, then takes the next punch and the next error. A reader
				/// error's message wins. If there is no error and no punch, the message shows the
				/// bytes as rendered by CommonFunctions.BytesToString. A punch with no error yields
				/// a null message.
				/// </summary>
				protected PunchDataAndError ProcessDataInternal(byte[] data) {
					hardwareReader.ProcessInput(data);
					PunchData punchData = hardwareReader.GetNextPunch();
					HardwareReader.HardwareError error = hardwareReader.GetNextError();
					string errorToShow = null;
					if(error != null)
						errorToShow = error.MessageToShow(application);
					else if(punchData == null)
						errorToShow = "Can't make punch data from record: " + CommonFunctions.BytesToString(data);
					return new PunchDataAndError(punchData, errorToShow);
				}

				protected virtual SiacStatusPunches IncludeSiacStatusPunches {
					get { return SiacStatusPunches.Off; }
				}
			}

			/// <summary>
			/// Exports non-status receipts in packet-number order, re-decoding each Raw value
			/// through the subclass's ExportReceiptPunch. Mode, code and day columns stay at the
			/// template value when the punch lacks them, and the time column is filled whenever
			/// PunchDateTime exists.
			/// </summary>
			public GaldaVio.Base.CSV ExportReceiptsCSV(GetDevice getDevice) {
				GaldaVio.Base.CSV csv = new GaldaVio.Base.CSV(9);
				csv.Titles = new string[] { "Packet No", "Received", "Sent", "SI-Card", "Mode", "Code", "Punch Day", "Punch Time", "Error" };
				foreach(TelemetryReceipt receipt in ExportReceipts(getDevice(), false)) {
					PunchDataAndError punchDataAndError = ExportReceiptPunch(receipt.raw.Value);
					string[] lineData = csv.CreateLineTemplate();
					lineData[0] = receipt.packetNumber.Value.ToString();
					lineData[1] = receipt.received.Value.ToString();
					lineData[2] = receipt.sent.Value.ToString();
					if(punchDataAndError.Punch != null) {
						lineData[3] = punchDataAndError.Punch.CardNumber.ToString();
						if(punchDataAndError.Punch.PunchStationMode != null)
							lineData[4] = punchDataAndError.Punch.PunchStationMode.Value.ToString();
						if(punchDataAndError.Punch.ControlCode != null)
							lineData[5] = punchDataAndError.Punch.ControlCode.Value.ToString();
						if(punchDataAndError.Punch.PunchDateTime != null) {
							if(punchDataAndError.Punch.PunchDateTime.Day != null)
								lineData[6] = punchDataAndError.Punch.PunchDateTime.Day.Value.ToString();
							lineData[7] = punchDataAndError.Punch.PunchDateTime.TimeOfDay.ToString();
						}
					}
					lineData[8] = punchDataAndError.Error;
					csv.AddLine(lineData);
				}
				return csv;
			}

			protected abstract PunchDataAndError ExportReceiptPunch(string raw);

			/// <summary>
			/// True when the decoder's pull-mode default URL is non-empty.
			/// </summary>
			public bool ServiceUrlApplies {
				get {
					return !string.IsNullOrEmpty(DefaultServiceUrl(false));
				}
			}
		}

		public static TelemetryReceipt[] ExportReceipts(TelemetryDevice device, bool isStatus) {
			SqlBuilder sql = new SqlBuilder();
			TelemetryReceipt sample = new TelemetryReceipt(device);
			sql.AddSimpleSelect(sample);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(sample.telemetryDeviceId, device.ID);
			sql.Append(" AND ");
			sql.AddWhereEquals(sample.isStatus, isStatus);
			sql.Append(" ORDER BY ");
			sql.Append(sample.packetNumber.SqlName);
			return GetDataSet<TelemetryReceipt>(device.Database, sql, () => new TelemetryReceipt(device));
		}

		/// <summary>
		/// A null isStatus leaves out the status filter, so the maximum is taken over both punch
		/// and status receipts.
		/// </summary>
		public static long GetHighestPacketNumberWithinEvent(TelemetryDevice device, bool? isStatus = null) {
			SqlBuilder sql = new SqlBuilder();
			TelemetryReceipt sample = new TelemetryReceipt(device);
			sql.Append("SELECT Max(" + sample.packetNumber.SqlName + ")" + " AS " + sample.packetNumber.Name);
			sql.Append(" FROM " + sample.TableName);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(sample.telemetryDeviceId, device.ID);
			if(isStatus.HasValue) {
				sql.Append(" AND ");
				sql.AddWhereEquals(sample.isStatus, isStatus);
			}		
			return SingleRowSingleFieldQuery<DataFieldLong, long> (device.Database, sql, sample.packetNumber, (@field) => {
				return @field.Value;
			});
		}

		/// <summary>
		/// The patches are appended after the base class's patches. The index is dropped before
		/// packetNumber is altered and recreated afterwards, since the index covers that column.
		/// </summary>
		protected override Database.Patch[] GetPatches() {
			return new List<Database.Patch>(base.GetPatches()) {
				CreatePatch(299, raw.AlterField),
				CreatePatch(345, index1.DropIndex),
				CreatePatch(346, packetNumber.AlterField),
				CreatePatch(347, index1.CreateIndex)
			}.ToArray();
		}
	}
}
