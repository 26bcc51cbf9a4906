/*
 * Fetches telemetry records for a device from a JSON web service, either with one authenticated
 * HTTP GET (Pull) or by returning a URL and a message callback for a push connection (Push). Both
 * paths build the same query parameters from the device and deserialise a ResponseRoot document.
 * They then hand it to Process, which turns each record into a TelemetryPacket and passes the
 * array to the base class's ProcessPackets. Each record is written back to JSON and stored as the
 * packet's raw text, which ExportReceiptPunch later parses to reach the punch data again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Data;

using KeyValuePair = System.Collections.Generic.KeyValuePair<System.String, System.String>;

namespace GaldaVio.SiTimingBase
{
	public class EiderNewServerDecoder : EiderDecoderBase
	{
		/// <summary>
		/// Sent as the delay parameter, and only on the push URL; Pull does not include it.
		/// </summary>
		private const Int32 StandardBackfillDelaySeconds = 1;
		/// <summary>
		/// Sent as the limit parameter, capping each request at 100 records; later calls continue
		/// from a startid one above the highest packet number already stored.
		/// </summary>
		private const Int32 StandardRecordLimit = 100;
		/// <summary>
		/// Epoch that each record's ts is counted from in seconds; ts 90 gives 1970-01-01 00:01:30
		/// before ToLocalTime is applied.
		/// </summary>
		private static readonly DateTime BaseDate = new DateTime(1970, 1, 1);

		/// <summary>
		/// Top-level document; recs may be absent, and then Process yields an empty packet array
		/// rather than failing.
		/// </summary>
		[DataContract]
		private class ResponseRoot
		{
			[DataMember]
			public ResponsePacket[] recs { get; set; }
		}

		/// <summary>
		/// One record: id becomes the packet number and ts the device time, and the whole object is
		/// re-serialised as the packet's raw text.
		/// </summary>
		[DataContract]
		private class ResponsePacket
		{
			[DataMember]
			public String pro { get; set; }

			[DataMember]
			public ResponseRec rec { get; set; }

			[DataMember]
			public Int64 ts { get; set; }

			[DataMember]
			public Int64 id { get; set; }
		}

		[DataContract]
		private class ResponseRec
		{
			[DataMember]
			public String pac { get; set; }

			[DataMember(Name = "type")]
			public String type { get; set; }

			[DataMember]
			public ResponseSta sta { get; set; }
		}

		/// <summary>
		/// Only bat is read, to build the status message; raw and atttime are carried along only
		/// through the JSON re-serialisation into the raw text.
		/// </summary>
		[DataContract]
		private class ResponseSta
		{
			[DataMember]
			public String bat { get; set; }

			[DataMember]
			public String raw { get; set; }

			[DataMember]
			public String atttime { get; set; }
		}

		private readonly DataContractJsonSerializer responseRootSerialiser;
		private readonly DataContractJsonSerializer responsePacketSerialiser;

		public EiderNewServerDecoder(Application application, SiTimingDatabase database, Database.TransactionReloadDataDelegate reloadData)
			: base(application, database, reloadData)
		{
			// Built once per instance and reused by Pull, by every push message and by
			// ExportReceiptPunch.
			responseRootSerialiser = new DataContractJsonSerializer(typeof(ResponseRoot));
			responsePacketSerialiser = new DataContractJsonSerializer(typeof(ResponsePacket));
		}

		public override String DefaultServiceUrl(bool isPush)
		{
			// Push expects a WebSocket address and Pull a plain HTTP one.
			if (isPush)
			{
				return "ws://ws.gpprojects.org/";
			}
			return "http://api.gpprojects.org/";
		}

		public override Boolean ApiKeyApplies
		{
			get { return true; }
		}


		/// <summary>
		/// Builds an HTTP Basic value with the API key as both user name and password, encoded as
		/// UTF-8 and then Base64.
		/// </summary>
		private String AuthorisationToken(String apiKey)
		{
			return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(apiKey + ":" + apiKey));
		}


		/// <summary>
		/// Shared by Pull and Push so both ask for the same window: the device serial, a startid
		/// one above the highest stored packet number (41 when 40 is highest), an optional
		/// starttime, and fixed limit, verbose and types values.
		/// </summary>
		private KeyValuePair[] UrlParameters(GetDevice getDevice)
		{
			var serviceUrlList = new List<KeyValuePair>();

			serviceUrlList.Add(new KeyValuePair("serial", getDevice().SerialNumber));
			var nextPacketId = TelemetryReceipt.GetHighestPacketNumberWithinEvent(getDevice()) + 1;
			serviceUrlList.Add(new KeyValuePair("startid", nextPacketId.ToString()));

			if (getDevice().FromDateTime != null)
			{
				// FromDateTime goes through ToUniversalTime and is sent in yyyy-MM-dd HH:mm:ss
				// form.
				var dt = TimeZone.CurrentTimeZone.ToUniversalTime(getDevice().FromDateTime.Value);
				serviceUrlList.Add(new KeyValuePair("starttime", dt.ToString("yyyy-MM-dd HH:mm:ss")));
			}

			serviceUrlList.Add(new KeyValuePair("limit", StandardRecordLimit.ToString()));
			serviceUrlList.Add(new KeyValuePair("verbose", "false"));
			serviceUrlList.Add(new KeyValuePair("types", "record"));

			return serviceUrlList.ToArray();
		}

		#region Pull

		public override TelemetryPacketProcessingResultWithCount Pull(String serviceUrl, String apiKey, GetDevice getDevice)
		{
			var fullServiceUrl = CommonFunctions.CreateFullUrl(serviceUrl, UrlParameters(getDevice));

			var request = (HttpWebRequest)WebRequest.Create(fullServiceUrl);
			request.KeepAlive = false;
			request.Headers.Add("Authorization", AuthorisationToken(apiKey));
			request.Method = "GET";
			request.Timeout = StandardTimeout;

			ResponseRoot rootDocument;
			// HttpStatusCode.OK is passed as the expected status; if the body does not cast to
			// ResponseRoot the result is null and Process throws.
			using (var response = CommonFunctions.GetWebResponse(request, HttpStatusCode.OK))
			{
				using (Stream stream = response.GetResponseStream())
				{
					rootDocument = responseRootSerialiser.ReadObject(stream) as ResponseRoot;
				}
			}

			return Process(getDevice, rootDocument);
		}

		#endregion

		#region Push

		#region Types

		public override TelemetryReceipt.TelemetryDeviceDecoderBase.PushInformation Push(String serviceUrl, String apiKey, GetDevice getDevice)
		{
			var headers = new List<KeyValuePair>();
			headers.Add(new KeyValuePair("Authorization", AuthorisationToken(apiKey)));
			// Unlike Pull, the Authorization value and the delay go through CreateFullUrl with the
			// query values, so everything the push connection needs is carried in its URL.
			headers.AddRange(UrlParameters(getDevice));
			headers.Add(new KeyValuePair("delay", StandardBackfillDelaySeconds.ToString()));

			var fullServiceUrl = CommonFunctions.CreateFullUrl(serviceUrl, headers.ToArray());
			// Runs for each received message: the bytes are copied into a memory stream, rewound
			// to position 0 so ReadObject reads from the start, and then processed like a pull
			// response.
			return new TelemetryReceipt.TelemetryDeviceDecoderBase.PushInformation(fullServiceUrl, delegate(Byte[] message)
			{
				ResponseRoot doc;
				using (var stream = new MemoryStream())
				{
					stream.Write(message, 0, message.Length);
					stream.Position = 0;
					doc = responseRootSerialiser.ReadObject(stream) as ResponseRoot;
				}

				return Process(getDevice, doc);
			});
		}

		#endregion

		/// <summary>
		/// A null document throws InvalidOperationException, while a document with no recs passes
		/// an empty array to ProcessPackets.
		/// </summary>
		private TelemetryPacketProcessingResultWithCount Process(GetDevice getDevice, ResponseRoot doc)
		{
			if (doc == null)
			{
				throw new InvalidOperationException("No response received from remote service.");
			}

			var list = new List<TelemetryPacket>();
			if (doc.recs != null)
			{
				foreach (var packet in doc.recs)
				{
					String raw;
					using (var packetStream = new MemoryStream())
					{
						// Encoding.Default is used here and in ExportReceiptPunch, so the stored
						// text decodes back to the same bytes.
						responsePacketSerialiser.WriteObject(packetStream, packet);
						raw = Encoding.Default.GetString(packetStream.ToArray());
					}

					var deviceTime = TimeZone.CurrentTimeZone.ToLocalTime(BaseDate + TimeSpan.FromSeconds(packet.ts));
					String statusMessage = null;
					// Appends a percent sign to the battery text, so bat "75" gives "75%"; a
					// missing or empty bat leaves the message null.
					if (packet.rec != null && packet.rec.sta != null && !String.IsNullOrEmpty(packet.rec.sta.bat))
					{
						statusMessage = packet.rec.sta.bat.ToString() + "%";
					}
					// With no rec or an empty pac the record has no punch and is stored as a
					// status packet (first argument true), keeping only its time, raw text and
					// battery message.
					if (packet.rec == null || String.IsNullOrEmpty(packet.rec.pac))
					{
						list.Add(new TelemetryPacket(true, packet.id, deviceTime, raw, null, null, statusMessage));
					}
					else
					{
						String error = null;
						PunchData punch = null;
						// Records whose type is not "si" are kept with an error and no punch
						// rather than dropped.
						if (packet.rec.type != "si")
						{
							error = "Not GaldaVio packet";
						}
						else
						{
							var punchDataAndError = this.Reader.ProcessData(packet.rec.pac);
							punch = punchDataAndError.Punch;
							error = punchDataAndError.Error;
						}

						list.Add(new TelemetryPacket(false, packet.id, deviceTime, raw, error, punch, statusMessage));
					}
				}
			}

			return ProcessPackets(getDevice, list.ToArray());
		}

		#endregion

		/// <summary>
		/// Parses the raw JSON stored by Process back into a ResponsePacket and runs its pac
		/// through the Reader again.
		/// </summary>
		protected override TelemetryReceipt.TelemetryDeviceDecoderBase.PunchDataAndError ExportReceiptPunch(String raw)
		{
			ResponsePacket packet;
			using (var memoryStream = new MemoryStream())
			{
				var buffer = Encoding.Default.GetBytes(raw);
				memoryStream.Write(buffer, 0, buffer.Length);
				memoryStream.Position = 0;
				packet = responsePacketSerialiser.ReadObject(memoryStream) as ResponsePacket;
			}

			return Reader.ProcessData(packet.rec.pac);
		}
	}
}
