/*
 * Pulls punches from a remote punch service over HTTP and turns each one into a telemetry packet
 * for the base decoder. Pull reads a JSON array, then serialises each element again on its own, so
 * every packet keeps a single punch as raw text. ExportReceiptPunch parses that raw text back with
 * the same per-punch serializer, so both paths share ParsePunch. Subclasses supply the query
 * parameter name for the serial number and any status packets. Push always throws.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

using GaldaVio.Data;
using GaldaVio.Constants;

using GaldaVio.Base;

using XmlReader = System.Xml.XmlReader;

namespace GaldaVio.SiTimingBase
{
	public abstract class SiCenterDecoderBase : TelemetryReceipt.TelemetryDeviceDecoderBase
	{
		/// <summary>
		/// The service sends times as millisecond offsets from this Unix epoch.
		/// </summary>
		protected static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

		private DataContractJsonSerializer punchesResponseSerialiser;
		private DataContractJsonSerializer punchResponseSerialiser;

		[DataContract]
		private class PunchResponse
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

			// Java timestamp = UTC epoch millis
			[DataMember]
			public long receptionTimeUtc { get; set; }
		}

		public SiCenterDecoderBase(Application application, SiTimingDatabase database, Database.TransactionReloadDataDelegate reloadData) :
			base(application, database, reloadData)
		{
			this.punchesResponseSerialiser = new DataContractJsonSerializer(typeof(PunchResponse[]));
			this.punchResponseSerialiser = new DataContractJsonSerializer(typeof(PunchResponse));
		}

		protected abstract string ParameterNameForSerialNumber { get; }

		protected abstract TelemetryPacket[] PullStatusPackets(string serviceUrl, GetDevice getDevice);

		public override string DefaultServiceUrl(bool isPush)
		{
			return "https://center-origin.timing.example/api/rest/v1/punches";
		}

		public override bool ApiKeyApplies
		{
			get { return false; }
		}

		public override TelemetryPacketProcessingResultWithCount Pull(string serviceUrl, string apiKey, GetDevice getDevice)
		{
			// afterId is the highest packet number already stored for this device in the event.
			// Packet numbers are the service's punch ids (see the packet constructor below), so
			// only newer punches are requested.
			string url = serviceUrl + "?" + this.ParameterNameForSerialNumber + "=" + getDevice().SerialNumber +
				"&afterId=" + TelemetryReceipt.GetHighestPacketNumberWithinEvent(getDevice(), null).ToString();
			if (getDevice().FromDateTime != null)
				url += "&after=" + Convert.ToInt64(Math.Floor(((DateTime)getDevice().FromDateTime - Epoch).TotalMilliseconds));

			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
			webRequest.Timeout = StandardTimeout;
			webRequest.KeepAlive = false;
			webRequest.Method = "GET";
			webRequest.Headers.Add("Accept-Encoding: gzip");
			PunchResponse[] punchResponses;
			using (HttpWebResponse response = CommonFunctions.GetWebResponse(webRequest, HttpStatusCode.OK))
			using (Stream stream = CommonFunctions.ReadWebResponseAllowForGzip(response))
				punchResponses = punchesResponseSerialiser.ReadObject(stream) as PunchResponse[];
			// The `as` cast yields null when the body is not a punch array.
			if (punchResponses == null)
				throw new InvalidOperationException("No response received from remote service.");

			List<TelemetryPacket> telPackets = new List<TelemetryPacket>();
			foreach (PunchResponse punchResponse in punchResponses)
			{
				string raw;
				using (MemoryStream memStream = new MemoryStream())
				{
					punchResponseSerialiser.WriteObject(memStream, punchResponse);
					// Uses the same Encoding.Default that ExportReceiptPunch uses to turn the text
					// back into bytes.
					raw = Encoding.Default.GetString(memStream.ToArray());
				}

				// The reception time is UTC epoch milliseconds, converted to local time for the
				// packet timestamp.
				DateTime timeStamp = TimeZone.CurrentTimeZone.ToLocalTime(Epoch + TimeSpan.FromMilliseconds(punchResponse.receptionTimeUtc));

				PunchDataAndError ptError = ParsePunch(punchResponse);

				telPackets.Add(new TelemetryPacket(false, punchResponse.id, timeStamp, raw, ptError.Error, ptError.Punch, null));
			}

			// Status packets go after the punch packets, and all of them are processed in one
			// call.
			telPackets.AddRange(PullStatusPackets(serviceUrl, getDevice));

			return ProcessPackets(getDevice, telPackets.ToArray());
		}

		public override PushInformation Push(string serviceUrl, string apiKey, GetDevice getDevices)
		{
			throw new InvalidOperationException("Cannot push here.");
		}

		protected override PunchDataAndError ExportReceiptPunch(string raw)
		{
			PunchResponse punchResponse;
			using (MemoryStream stream = new MemoryStream())
			{
				byte[] b = Encoding.Default.GetBytes(raw);
				stream.Write(b, 0, b.Length);
				stream.Position = 0;
				punchResponse = punchResponseSerialiser.ReadObject(stream) as PunchResponse;
			}

			return ParsePunch(punchResponse);
		}

		private PunchDataAndError ParsePunch(PunchResponse punchResponse)
		{
			List<string> errors = new List<string>();

			int cardNumber;
			// An unreadable card number is the only error that drops the punch. An unknown type
			// just leaves the station mode null.
			if (!CardNumber.TryParse(punchResponse.card, out cardNumber))
				errors.Add("Invalid SI-Card number");

			// For example, a time of 3600000 gives 01:00 on a Thursday, because 1 January 1970 was
			// a Thursday.
			DateTime time      = Epoch + TimeSpan.FromMilliseconds(punchResponse.time);
			TimeSpan timeOfDay = time.TimeOfDay;
			System.DayOfWeek dayOfWeek = time.DayOfWeek;

			StationMode? stationMode = null;
			StationMode tryStationMode;
			if (Enum.TryParse<StationMode>(punchResponse.type, out tryStationMode))
				stationMode = tryStationMode;

			if (errors.Count > 0)
				return new PunchDataAndError(null, String.Join(", ", errors.ToArray()));
			else
				return new PunchDataAndError(new PunchData(cardNumber, new PunchDateTime(timeOfDay, dayOfWeek), punchResponse.code, stationMode), null);
		}
	}
}
