/*
 * Pulls punch records as JSON over HTTP GET for one modem and turns each into a TelemetryPacket
 * for the base class's ProcessPackets. Pull builds a query from the device's serial number, the
 * highest packet number already held, and an optional start time. It then reads the whole JSON
 * array and re-serialises each punch on its own as the packet's raw text. ExportReceiptPunch later
 * reads that stored text back with the single-punch serializer. Both paths end in ParsePunch,
 * which turns one response into punch data or an error string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using GaldaVio.Base;
using static GaldaVio.SiTimingBase.TelemetryReceipt;
using static GaldaVio.Data.Database;

namespace GaldaVio.SiTimingBase
{
	public class LteModemDecoder : TelemetryDeviceDecoderBase
	{
		/// <summary>
		/// One serializer reads the array returned by Pull; the other writes and reads a single
		/// punch, so stored raw text matches what ExportReceiptPunch expects.
		/// </summary>
		DataContractJsonSerializer punchesResponseSerialiser;
		DataContractJsonSerializer punchResponseSerialiser;

		public LteModemDecoder(Base.Application application, SiTimingDatabase database, Database.TransactionRollbackChangesDelegate resetDatabaseChanges, GetDevice getDevice) : base(application, database, resetDatabaseChanges, getDevice)
		{
			punchesResponseSerialiser = new DataContractJsonSerializer(typeof(PunchResponse[]));
			punchResponseSerialiser = new DataContractJsonSerializer(typeof(PunchResponse));
		}

		[DataContract]
		class PunchResponse
		{
			[DataMember]
			public long id { get; set; }
			[DataMember]
			public string card { get; set; }
			[DataMember]
			public long time { get; set; }
			[DataMember]
			public int code { get; set; }
			[DataMember]
			public string type { get; set; }
			[DataMember]
			public string modem { get; set; }
			[DataMember]
			public long receptionTimeUtc { get; set; }
		}

		/// <summary>
		/// Base for both the millisecond timestamps in the response and the optional after
		/// parameter in the request.
		/// </summary>
		readonly static DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

		public override string DefaultServiceUrl(Boolean isPush) { return "https://telemetry-center.example/api/rest/v1/punches"; }
		public override bool ApiKeyApplies { get { return false; } }

		


		public override TelemetryPacketProcessingResultWithCount Pull(string serviceUrl, string apiKey)
		{
			// afterId takes the highest packet number held for this device. Punch ids are stored
			// as packet numbers below, so each pull continues from the last id received.
			string url = serviceUrl + "?modem=" + Device.SerialNumber + "&afterId=" + GetHighestPacketNumberWithinEvent(Device, null);
			if (Device.FromDateTime != null)
			{
				// Milliseconds since Epoch, floored to whole milliseconds; a FromDateTime of
				// 1970-01-02 00:00 gives after=86400000.
				Int64 timestamp = Convert.ToInt64(Math.Floor((Device.FromDateTime.Value - Epoch).TotalMilliseconds));
				url += "&after=" + timestamp;
			}

			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
			webRequest.Timeout = StandardTimeout;
			webRequest.KeepAlive = false;
			webRequest.Method = "GET";
			webRequest.Headers.Add("Accept-Encoding: gzip");

			PunchResponse[] modemResponse;
			using (var webResponse = CommonFunctions.GetWebResponse(webRequest, System.Net.HttpStatusCode.OK))
			using (var responseStream = CommonFunctions.ReadWebResponseAllowForGzip(webResponse))
			{
				modemResponse = punchesResponseSerialiser.ReadObject(responseStream) as PunchResponse[];
			}
			// ReadObject cast with as yields null when the body is not a punch array, so that case
			// is turned into an exception instead of an empty batch.
			if (modemResponse == null)
			{
				throw new InvalidOperationException("No response received from remote service.");
			}

			List<TelemetryPacket> packetList = new List<TelemetryPacket>();
			foreach (PunchResponse punchResponse in modemResponse)
			{
				string serialisedNew;
				using (MemoryStream ms = new MemoryStream())
				{
					punchResponseSerialiser.WriteObject(ms, punchResponse);
					// The raw text is encoded with Encoding.Default, the same encoding
					// ExportReceiptPunch uses to turn it back into bytes.
					serialisedNew = Encoding.Default.GetString(ms.ToArray());
				}

				// The reception time is converted from UTC to local time for the packet timestamp;
				// the punch time in ParsePunch gets no such conversion.
				DateTime timestamp = TimeZone.CurrentTimeZone.ToLocalTime(Epoch + TimeSpan.FromMilliseconds(punchResponse.receptionTimeUtc));

				PunchDataAndError punchDataAndError = ParsePunch(punchResponse);

				packetList.Add(new TelemetryPacket(
					false,
					punchResponse.id,
					timestamp,
					serialisedNew,
					punchDataAndError.Error,
					punchDataAndError.Punch,
					null));
			}

			return ProcessPackets(packetList.ToArray());
		}

		public override PushInformation Push(string serviceUrl, string apiKey)
		{
			throw new InvalidOperationException("Cannot push here.");
		}

		/// <summary>
		/// Rebuilds a punch from raw text stored by Pull; raw must be the single-punch JSON written
		/// there.
		/// </summary>
		protected override PunchDataAndError ExportReceiptPunch(string raw)
		{
			PunchResponse punchResponse;
			using (MemoryStream ms = new MemoryStream())
			{
				Byte[] winBytes = Encoding.Default.GetBytes(raw);
				ms.Write(winBytes, 0, winBytes.Length);
				ms.Position = 0;
				punchResponse = punchResponseSerialiser.ReadObject(ms) as PunchResponse;
			}
			return ParsePunch(punchResponse);
		}

		PunchDataAndError ParsePunch(PunchResponse punchResponse)
		{
			//Parse cardNumber
			List<String> errorReasons = new List<String>();
			int card;
			// An unparsable card number is the only thing that makes the result an error; the
			// punch data is then null.
			if (!CardNumber.TryParse(punchResponse.card, out card))
			{
				errorReasons.Add("Invalid SI-Card number");
			}

			// Only time of day and weekday are kept; time=3723000 gives 1970-01-01 01:02:03, so
			// 01:02:03 on a Thursday.
			DateTime timestamp = Epoch + TimeSpan.FromMilliseconds(punchResponse.time);
			TimeSpan punchTime = timestamp.TimeOfDay;
			DayOfWeek dayOfWeek = timestamp.DayOfWeek;

			//Parse type
			StationMode? punchStationMode = null;
			StationMode modeEnumReference;
			// A type string that does not name a StationMode leaves the mode null rather than
			// causing an error.
			if (Enum.TryParse<StationMode>(punchResponse.type, out modeEnumReference))
			{
				punchStationMode = modeEnumReference;
			}

			if (errorReasons.Count > 0) return new PunchDataAndError(null, string.Join(", ", errorReasons.ToArray()));
			return new PunchDataAndError(new PunchData(card, new PunchDateTime(punchTime, dayOfWeek), punchResponse.code, punchStationMode), null);
		}
	}
}
