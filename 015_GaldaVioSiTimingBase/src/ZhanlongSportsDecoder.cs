/*
 * Fetches punch records from a remote HTTP service for a telemetry device and turns each record
 * into a TelemetryPacket. Each packet carries either parsed PunchData or the text of its
 * validation errors. All packets from one pull are handed together to the base class's
 * ProcessPackets. The two JSON serialisers are built once in the constructor and reused by every
 * pull, while Push and receipt export are not supported and throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Net;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;


namespace GaldaVio.SiTimingBase
{
    public class ZhanlongSportsDecoder : TelemetryReceipt.TelemetryDeviceDecoderBase
    {
        /// <summary>
        /// Response envelope; only code 1 is accepted as success, and data holds the records.
        /// </summary>
        [DataContract]
        private class ZhanlongResponse
        {
            [DataMember]
            public int code { get; set; }
            [DataMember]
            public String message { get; set; }
            [DataMember]
            public ZhanlongResponseData[] data { get; set; }
        }

        /// <summary>
        /// One punch record, whose fields arrive as strings or numbers and are validated in Pull
        /// before use.
        /// </summary>
        [DataContract]
        private class ZhanlongResponseData
        {
            [DataMember]
            public long Id { get; set; }
            [DataMember]
            public String EventId { get; set; }
            [DataMember]
            public string CardNumber { get; set; }
            [DataMember]
            public string ControlCode { get; set; }
            [DataMember]
            public string TimeOfDay { get; set; }
            [DataMember]
            public int DayOfWeek { get; set; }
            [DataMember]
            public int StationMode { get; set; }
            [DataMember]
            public float SiacVoltage { get; set; }
        }

        /// <summary>
        /// The second serialiser only writes a record back out as JSON text to keep as the packet's
        /// raw form.
        /// </summary>
        private DataContractJsonSerializer responseSerialiser;
        private DataContractJsonSerializer responseDataSerialiser;
    
        public ZhanlongSportsDecoder(Application application, SiTimingDatabase database, GaldaVio.Data.Database.TransactionReloadDataDelegate reloadData)
            : base(application, database, reloadData)
        {
            responseSerialiser = new DataContractJsonSerializer(typeof(ZhanlongResponse));
            responseDataSerialiser = new DataContractJsonSerializer(typeof(ZhanlongResponseData));
        }

        /// <summary>
        /// The same address is returned whether isPush is true or false.
        /// </summary>
        public override String DefaultServiceUrl(bool isPush)
        {
            return "http://www.zhanlongsports.com/api/match/raw";
        }

        /// <summary>
        /// The key is sent unchanged as the Authorization header in Pull.
        /// </summary>
        public override bool ApiKeyApplies { get { return true; } }

        public override TelemetryPacketProcessingResultWithCount Pull(String serviceUrl, String apiKey, GetDevice getDevice)
        {
            // EventId carries the device's serial number, and LastId carries the highest packet
            // number already stored for that device within the event. getDevice is called twice to
            // build this string.
            String requestUrl = serviceUrl + "?EventId=" + getDevice().SerialNumber + "&LastId=" + TelemetryReceipt.GetHighestPacketNumberWithinEvent(getDevice(), null);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
            request.Timeout = StandardTimeout;
            request.KeepAlive = false;
            request.Headers.Add("Authorization", apiKey);
            request.Method = "GET";
            ZhanlongResponse response;
            using (HttpWebResponse webResponse = CommonFunctions.GetWebResponse(request))
            using (Stream stream = webResponse.GetResponseStream())
            {
                // ReadObject throws on malformed JSON, and the 'as' cast yields null if the result
                // is not the envelope type.
                response = responseSerialiser.ReadObject(stream) as ZhanlongResponse;
            }
            if (response == null)
            {
                throw new InvalidOperationException("No response received from remote service.");
            }
            // Any code other than 1 throws with the service's message, and no packets from that
            // pull are processed.
            if (response.code != 1)
            {
                throw new InvalidOperationException("Error received from remote service: " + response.message);
            }
            List<TelemetryPacket> parsedPackets = new List<TelemetryPacket>();
            // A null data list leaves the packet list empty, and ProcessPackets is still called
            // with it.
            if (response.data != null)
            {
                foreach (ZhanlongResponseData responseData in response.data)
                {
                    String raw;
                    // Re-serialises the record so the stored raw text is JSON; the bytes are
                    // decoded with Encoding.Default.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        responseDataSerialiser.WriteObject(memoryStream, responseData);
                        raw = System.Text.Encoding.Default.GetString(memoryStream.ToArray());
                    }
                    // Every check runs and all failures are collected, so a bad card and a bad
                    // control give "Invalid SI-Card number, Invalid control code".
                    List<String> validationErrors = new List<String>();
                    // CardNumber
                    int siNumber;
                    if (!CardNumber.TryParse(responseData.CardNumber, out siNumber))
                    {
                        validationErrors.Add("Invalid SI-Card number");
                    }
                    // TimeOfDay
                    TimeSpan timeOfDay = TimeSpan.Zero;
                    if (!TimeSpan.TryParse(responseData.TimeOfDay, out timeOfDay))
                    {
                        validationErrors.Add("Invalid time of day");
                    }
                    // DayOfWeek
                    DayOfWeek? dayOfWeek = null;
                    // Only 0 to 6 are defined DayOfWeek values, Sunday being 0, so 7 is rejected.
                    if (!Enum.IsDefined(typeof(DayOfWeek), responseData.DayOfWeek))
                    {
                        validationErrors.Add("Invalid day of week");
                    }
                    else
                    {
                        dayOfWeek = (DayOfWeek)responseData.DayOfWeek;
                    }
                    // ControlCode / PunchingUnitCode
                    int controlCode;
                    if (!Int32.TryParse(responseData.ControlCode, out controlCode))
                    {
                        validationErrors.Add("Invalid control code");
                    }
                    // StationMode
                    StationMode? stationMode = null;
                    if (!Enum.IsDefined(typeof(StationMode), responseData.StationMode))
                    {
                        validationErrors.Add("Invalid station mode");
                    }
                    else
                    {
                        stationMode = (StationMode)responseData.StationMode;
                    }
                    // Final parse result.
                    String validationError = null;
                    PunchData punchData = null;
                    // PunchData is built only when no check failed, which is why dayOfWeek.Value
                    // cannot be null here.
                    if (validationErrors.Count > 0)
                    {
                        validationError = String.Join(", ", validationErrors.ToArray());
                    }
                    else
                    {
                        punchData = new PunchData(siNumber, new PunchDateTime(timeOfDay, dayOfWeek.Value), controlCode, stationMode);
                    }
                    // Invalid records are still kept as packets with their error text. The
                    // service's Id becomes the packet number, and the receipt time is the local
                    // DateTime.Now.
                    parsedPackets.Add(new TelemetryPacket(false, responseData.Id, DateTime.Now, raw, validationError, punchData, null));
                }
            }
            // Returns the base class's result for the whole batch.
            return ProcessPackets(getDevice, parsedPackets.ToArray());
        }

        public override PushInformation Push(String serviceUrl, String apiKey, GetDevice getDevice)
        {
            // This decoder supports pull only.
            throw new InvalidOperationException("Cannot push here.");
        }

        protected override PunchDataAndError ExportReceiptPunch(string raw)
        {
            // Receipt export is not supported by this decoder and always throws.
            throw new InvalidOperationException("Cannot export receipts here.");
        }
        
    }

}
