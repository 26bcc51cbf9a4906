/*
 * Fetches punch stamps for one device from a SOAP service and turns them into TelemetryPackets for
 * the base class's ProcessPackets. Pull builds the envelope with the XML helper, carrying the API
 * key in the header. It picks a plain or time-bounded select request depending on whether the
 * device has a FromDateTime. It checks the returned error code, then parses each result item with
 * ParsePunch. Each item's inner XML is kept as the packet's raw text, so ExportReceiptPunch can
 * wrap it again and send it through the same ParsePunch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using GaldaVio.Base;
using static GaldaVio.SiTimingBase.TelemetryReceipt;
using static GaldaVio.Data.Database;

namespace GaldaVio.SiTimingBase
{
	public class SiCenterDecoder : TelemetryDeviceDecoderBase
	{
		public SiCenterDecoder(Base.Application application, SiTimingDatabase database, Database.TransactionRollbackChangesDelegate resetDatabaseChanges, GetDevice getDevice) : base(application, database, resetDatabaseChanges, getDevice) { }

		/// <summary>
		/// Fixed upper bound sent as param4 when a FromDateTime is set, so the time-bounded request
		/// is open-ended in practice.
		/// </summary>
		const string BigEndDate = "2050-01-01 00:00:00";
		/// <summary>
		/// Sent as param2 with each request, so one Pull asks for at most 1000 stamps.
		/// </summary>
		const int MaxStampsOneGo = 1000;

		public override string DefaultServiceUrl(Boolean isPush) { return "https://telemetry-center.example/stamps/soap"; }
		public override bool ApiKeyApplies { get { return true; } }

		public override TelemetryPacketProcessingResultWithCount Pull(string serviceUrl, string apiKey)
		{
			// get device setting, send soap request from there
			XML soapRequest = new XML();

			// Adding namespaces
			soapRequest.addNamespace("si", "https://www.timing-vendor.example:8453/stamps/soap");
			soapRequest.addNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");
			soapRequest.addNamespace("ns2", "http://schemas.xmlsoap.org/ws/2002/07/utility");

			// The element name decides which parameter set follows: param0 to param2 always, with
			// param3 and param4 only for the time-bounded request.
			String selectMethodNameElement = Device.FromDateTime == null
				? "SelectStampListFromEventRequest"
				: "SelectStampListFromEventBtwTimeRequest";

			// Adding Envelope
			using (soapRequest.openXmlElement("Envelope", "SOAP-ENV"))
			{
				// Adding SOAP Header
				using (soapRequest.openXmlElement("Header", "SOAP-ENV"))
				{
					// Adding Verification
					using (soapRequest.openXmlElement("SI_Verification", "ns2"))
					{
						// Adding ApiKey
						soapRequest.addXmlElement("apikey", apiKey);
					}
				}

				using (soapRequest.openXmlElement("Body", "SOAP-ENV"))
				{
					using (soapRequest.openXmlElement(selectMethodNameElement, "si"))
					{
						using (soapRequest.openXmlElement("param0", "si"))
						{
							soapRequest.addValue(Device.SerialNumber);
						}
						using (soapRequest.openXmlElement("param1", "si"))
						{
							// param1 is the count ReceiptCount returns for this device, passed as
							// text.
							soapRequest.addValue(ReceiptCount(Device, false, false).ToString());
						}
						using (soapRequest.openXmlElement("param2", "si"))
						{
							soapRequest.addValue(MaxStampsOneGo.ToString());
						}
						if (Device.FromDateTime != null)
						{
							using (soapRequest.openXmlElement("param3", "si"))
							{
								// The start time is written in the 24-hour yyyy-MM-dd HH:mm:ss
								// form, matching the layout of BigEndDate.
								soapRequest.addValue(Device.FromDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
							}
							using (soapRequest.openXmlElement("param4", "si"))
							{
								soapRequest.addValue(BigEndDate);
							}
						}
					}
				}
			}
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(serviceUrl);
			webRequest.Timeout = StandardTimeout;
			webRequest.KeepAlive = false;
			webRequest.Method = "POST";
			webRequest.ContentType = "text/xml";

			using (Stream webRequestStream = webRequest.GetRequestStream())
			{
				// The request document is saved straight into the request stream; the stream must
				// be closed before GetResponse is called.
				soapRequest.getXmlDocument().Save(webRequestStream);
				webRequestStream.Flush();
			}

			XmlDocument soapResponse;
			using (WebResponse webResponse = webRequest.GetResponse())
			{
				// A non-OK HTTP status ends the pull with an exception before the body is read.
				if (webResponse is HttpWebResponse && (webResponse as HttpWebResponse).StatusCode != HttpStatusCode.OK)
				{
					throw new ApplicationException("Response Not OK: " + (webResponse as HttpWebResponse).StatusCode.ToString());
				}
				using (Stream responseStream = webResponse.GetResponseStream())
				using (StreamReader responseReader = new StreamReader(responseStream))
				{
					soapResponse = XML.LoadDocument(responseStream);
				}
			}

			// Expects the fixed shape Body, first child, first child, then errorCode. Any other
			// shape fails here with an exception rather than returning an empty batch.
			int soapError = int.Parse(soapResponse.DocumentElement["SOAP-ENV:Body"].ChildNodes[0].ChildNodes[0]["si:errorCode"].InnerText);

			if (soapError != 0)
			{
				throw new ApplicationException("Server returned error code: " + soapError);
			}

			List<TelemetryPacket> packetList = new List<TelemetryPacket>();
			// Each child of si:result is one stamp, and its si:id_stamp becomes the packet number.
			foreach (XmlElement itemElement in soapResponse.DocumentElement["SOAP-ENV:Body"].ChildNodes[0].ChildNodes[0]["si:result"].ChildNodes)
			{
				PunchData punchData = ParsePunch(itemElement);
				// The readout time comes as UTC and is converted to local time for the packet
				// timestamp; the punch time in ParsePunch stays as given.
				DateTime timestamp = TimeZoneInfo.ConvertTimeFromUtc(CommonFunctions.DateTimeFromXmlString(itemElement["si:stamp_readout_datetime"].InnerText), TimeZoneInfo.Local);

				packetList.Add(new TelemetryPacket(
					false,
					long.Parse(itemElement["si:id_stamp"].InnerText),
					timestamp,
					itemElement.InnerXml,
					null,
					punchData,
					null));
			}

			return ProcessPackets(packetList.ToArray());
		}

		public override PushInformation Push(string serviceUrl, string apiKey)
		{
			throw new InvalidOperationException("Cannot push here.");
		}

		/// <summary>
		/// Rebuilds a punch from stored inner XML by giving it a si:item parent, so the
		/// element-name lookups in ParsePunch work as on a live response. Parse failures throw
		/// instead of coming back as an error string.
		/// </summary>
		protected override PunchDataAndError ExportReceiptPunch(string raw)
		{
			// Wrap raw in item tag and load into XmlElement
			XmlDocument doc = new XmlDocument();
			XmlElement el = doc.CreateElement("si:item");
			el.InnerXml = raw;

			PunchData punchData = ParsePunch(el);

			return new PunchDataAndError(punchData, null);
		}

		/// <summary>
		/// Every field is parsed with int.Parse or byte.Parse, so a missing or non-numeric element
		/// throws. Zero or negative control code, mode, station serial and pointer are all treated
		/// as absent, leaving the PunchData defaults.
		/// </summary>
		private PunchData ParsePunch(XmlElement itemElement)
		{
			PunchData punchData = new PunchData();
			punchData.CardNumber = int.Parse(itemElement["si:stamp_card_id"].InnerText);
			int ctrlCode = int.Parse(itemElement["si:stamp_control_code"].InnerText);
			if (ctrlCode > 0)
			{
				punchData.ControlCode = ctrlCode;
			}
			byte cntrlMode = byte.Parse(itemElement["si:stamp_control_mode"].InnerText);
			if (cntrlMode > 0)
			{
				StationModeAndBeacon modeAndBeaconStatus = new StationModeAndBeacon(cntrlMode);
				punchData.PunchStationMode = modeAndBeaconStatus.StationMode;
				// The Louder status is set only when the beacon flag is on and the decoded mode is
				// SiacBeacon.
				if (modeAndBeaconStatus.IsBeacon && modeAndBeaconStatus.StationMode == StationMode.SiacBeacon)
				{
					punchData.SiacStatusPunch = SiacStatusPunches.Louder;
				}
			}
			int stationSerial = int.Parse(itemElement["si:stamp_station_serial"].InnerText);
			if (stationSerial > 0)
			{
				punchData.SerialNumber = stationSerial;
			}
			int pointer = int.Parse(itemElement["si:stamp_pointer"].InnerText);
			if (pointer > 0)
			{
				punchData.MemorySlot = pointer;
			}
			DateTime punchUtcDateTime = CommonFunctions.DateTimeFromXmlString(itemElement["si:stamp_punch_datetime"].InnerText);
			int punchMs = int.Parse(itemElement["si:stamp_punch_ms"].InnerText);

			TimeSpan punchTime = punchUtcDateTime.TimeOfDay;
			DayOfWeek dayOfWeek = punchUtcDateTime.DayOfWeek;

			// The millisecond field is added as fractional seconds: punchMs=250 adds 0.25 s, so
			// 10:00:00 becomes 10:00:00.250.
			punchTime = punchTime.Add(TimeSpan.FromSeconds(punchMs / 1000f));
			punchData.PunchDateTime = new PunchDateTime(punchTime, dayOfWeek);
			return punchData;
		}

		void Error(int errorCode)
		{
			if (errorCode != 0) throw new ApplicationException("Center Error: " + errorCode.ToString());
		}
	}
}
