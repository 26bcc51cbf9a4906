/*
 * Polls two CSV endpoints, one for punch packets and one for status packets, and gives both result
 * sets to the base class's ProcessPackets in a single call. CallApiAndProcess builds each query
 * from the API key, the device serial, the stored packet number and an optional UTC start time.
 * While reading, it skips blank lines and the first data line, and it stops or throws on ERROR
 * lines. Column positions come from the two column enums, and their member counts give the
 * expected column count. Push always throws, and there is no default service URL, so Pull requires
 * the URL to be empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using GaldaVio.Base;
using GaldaVio.Data;


namespace GaldaVio.SiTimingBase
{
	public class EiderOldServerDecoder : EiderDecoderBase
	{
		private const String GetPacketURL = "http://eider.gpprojects.net/www/get_packet.php";
		private const String GetStatusURL = "http://eider.gpprojects.net/www/get_status.php";

		/// <summary>
		/// Member order gives each CSV column index, so id is 1, packet 3 and localpackettime 4;
		/// the number of members also sets the expected column count.
		/// </summary>
		private enum PunchPacketColumns { PACKET, id, type, packet, localpackettime, serial, packettime, receivetime, eventID, timezone }
		private enum StatusPacketColumns { STATUS, id, charger, battery, lat, lon, localstatustime, serial, statustime, eventID, timezone }

		/// <summary>
		/// Bit flags combined in the charger column; EiderChargingStatusToString names each set
		/// bit.
		/// </summary>
		[Flags]
		private enum EiderChargingStatus
		{
			USB = 1,
			PowerOK = 2,
			Disconnected = 4,
			Critical = 8
		}

		/// <summary>
		/// Thresholds are checked from the top down: 156 or more gives 100, 150 gives 60 (above 147
		/// but not above 151), 144 gives 20, and 143 or less gives 0.
		/// </summary>
		private static int BatteryPercentageFromValue(int value)
		{
			if (value > 155)
			{
				return 100;
			}
			if (value > 151)
			{
				return 80;
			}
			if (value > 147)
			{
				return 60;
			}
			if (value > 145)
			{
				return 40;
			}
			if (value > 143)
			{
				return 20;
			}

			return 0;
		}

		/// <summary>
		/// Collects the formatted name of each defined flag set in the value, in GetValues order,
		/// joined with " + ". A value of 3 yields the USB and PowerOK names, while 0 or only
		/// undefined bits yields "On Battery".
		/// </summary>
		private static String EiderChargingStatusToString(EiderChargingStatus chargingValue)
		{
			var list = new List<String>();
			foreach (EiderChargingStatus enumVal in Enum.GetValues(typeof(EiderChargingStatus)))
			{
				var enumInt = (int)enumVal;
				if ((enumInt & (int)chargingValue) > 0)
				{
					list.Add(CommonFunctions.FormatEnumName(enumVal.ToString()));
				}
			}
			if (list.Count > 0)
			{
				return String.Join(" + ", list.ToArray());
			}
			return "On Battery";
		}

		public EiderOldServerDecoder(Application application, SiTimingDatabase database, Database.TransactionReloadDataDelegate reloadData)
			: base(application, database, reloadData)
		{
		}

		/// <summary>
		/// Returns null because the endpoints are fixed constants and Pull rejects any URL passed
		/// in.
		/// </summary>
		public override String DefaultServiceUrl(bool isPush)
		{
			return null;
		}
		public override Boolean ApiKeyApplies
		{
			get { return true; }
		}

		#region Pull

		public override TelemetryPacketProcessingResultWithCount Pull(String serviceUrl, String apiKey, GetDevice getDevice)
		{
			if (!String.IsNullOrEmpty(serviceUrl)) { throw new ArgumentException("Shouldn't pass a service URL here."); }

			var packets = new List<TelemetryPacket>();
			// Punch packets are fetched first and status packets second, and both lists go to
			// ProcessPackets together.
			packets.AddRange(CallApiAndProcess(apiKey, getDevice, false));
			packets.AddRange(CallApiAndProcess(apiKey, getDevice, true));

			return ProcessPackets(getDevice, packets.ToArray());
		}

		public override TelemetryReceipt.TelemetryDeviceDecoderBase.PushInformation Push(String serviceUrl, String apiKey, GetDevice getDevice)
		{
			throw new InvalidOperationException("Cannot push here.");
		}

		private TelemetryPacket[] CallApiAndProcess(String apiKey, GetDevice getDevice, Boolean isStatus)
		{
			// http://eider.gpprojects.net/www/get_packet.php?apikey=APIKEY&serial=SERIALNUMBER
			// http://eider.gpprojects.net/www/get_packet.php?apikey=APIKEY&serial=SERIALNUMBER&startid=1
			// http://eider.gpprojects.net/www/get_packet.php?apikey=APIKEY&serial=SERIALNUMBER&starttime=1970-01-01%2000:00:00
			String serviceUrl = isStatus ? GetStatusURL : GetPacketURL;
			serviceUrl += "?apikey=" + apiKey;
			serviceUrl += "&serial=" + getDevice().SerialNumber;
			// startid is the highest packet number already stored for the event, looked up
			// separately for status and for punch packets by the isStatus argument.
			serviceUrl += "&startid=" + TelemetryReceipt.GetHighestPacketNumberWithinEvent(getDevice(), isStatus);

			if (getDevice().FromDateTime != null)
			{
				// FromDateTime goes through ToUniversalTime and is sent in yyyy-MM-dd HH:mm:ss
				// form.
				var dt = TimeZone.CurrentTimeZone.ToUniversalTime(getDevice().FromDateTime.Value);
				serviceUrl += "&starttime=" + dt.ToString("yyyy-MM-dd HH:mm:ss");
			}

			var request = (HttpWebRequest)WebRequest.Create(serviceUrl);
			request.KeepAlive = false;
			request.Timeout = StandardTimeout;
			request.Method = "GET";

			var list = new List<TelemetryPacket>();

			using (var response = CommonFunctions.GetWebResponse(request, HttpStatusCode.OK))
			{
				// The enum lengths give 11 expected columns for status lines and 10 for punch
				// lines.
				Int32 expectedColumns;
				if (isStatus)
				{
					expectedColumns = Enum.GetValues(typeof(StatusPacketColumns)).Length;
				}
				else
				{
					expectedColumns = Enum.GetValues(typeof(PunchPacketColumns)).Length;
				}

				CSV csv;
				using (var stream = response.GetResponseStream())
				{
					csv = CSV.Read(stream, expectedColumns, false, new CSV.FileDetails(",", "\""));
				}
				var firstLineDone = false;
				foreach (var line in csv.Lines)
				{
					if (CSV.IsLineEmpty(line))
					{
						continue;
					}
					// An ERROR line reading "No access rules defined" ends reading quietly and
					// keeps packets parsed so far; any other message is thrown as an
					// ApplicationException with the second column's text.
					if (line[0] == "ERROR")
					{
						if (line[1] == "No access rules defined")
						{
							break;
						}
						throw new ApplicationException(line[1]);
					}
					// The first non-empty line that is not an error is treated as a header and
					// skipped.
					if (!firstLineDone)
					{
						firstLineDone = true;
						continue;
					}

					if (isStatus)
					{
						list.Add(ProcessStatusPacket(line));
					}
					else
					{
						list.Add(ProcessPunchPacket(line));
					}
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Parses the text with DateTime.Parse and converts it with ToLocalTime.
		/// </summary>
		private DateTime ParseUTCDateTime(String input)
		{
			return TimeZone.CurrentTimeZone.ToLocalTime(DateTime.Parse(input));
		}

		/// <summary>
		/// The localpackettime column becomes the device time, and only "si" packets are decoded by
		/// the Reader; other types keep their raw text with an error set.
		/// </summary>
		private TelemetryPacket ProcessPunchPacket(String[] line)
		{
			var localTime = line[(Int32)PunchPacketColumns.localpackettime];
			var packetRaw = line[(Int32)PunchPacketColumns.packet];
			var serialNumber = line[(Int32)PunchPacketColumns.serial];
			var packetId = Int64.Parse(line[(Int32)PunchPacketColumns.id]);
			var packetType = line[(Int32)PunchPacketColumns.type];

			String error = null;
			PunchData punch = null;
			if (packetType != "si")
			{
				error = "Not GaldaVio packet";
			}
			else
			{
				var punchDataAndError = this.Reader.ProcessData(packetRaw);
				punch = punchDataAndError.Punch;
				error = punchDataAndError.Error;
			}

			return new TelemetryPacket(false, packetId, ParseUTCDateTime(localTime), packetRaw, error, punch, null);
		}

		/// <summary>
		/// Produces a status packet with no raw text or punch; battery 150 and charger 0 give "60%
		/// On Battery". A non-integer id, battery or charger makes the parse throw.
		/// </summary>
		private TelemetryPacket ProcessStatusPacket(String[] line)
		{
			var localTime = line[(Int32)StatusPacketColumns.localstatustime];
			var serialNumber = line[(Int32)PunchPacketColumns.serial];
			var packetId = Int64.Parse(line[(Int32)StatusPacketColumns.id]);
			var battery = BatteryPercentageFromValue(Int32.Parse(line[(Int32)StatusPacketColumns.battery]));
			var charger = (EiderChargingStatus)Int32.Parse(line[(Int32)StatusPacketColumns.charger]);
			var statusMessage = battery + "% " + EiderChargingStatusToString(charger);

			return new TelemetryPacket(true, packetId, ParseUTCDateTime(localTime), null, null, null, statusMessage);
		}

		/// <summary>
		/// The stored raw text is the CSV packet column itself, so it goes straight to the Reader.
		/// </summary>
		protected override PunchDataAndError ExportReceiptPunch(String raw)
		{
			return Reader.ProcessData(raw);
		}

		#endregion
	}
}
