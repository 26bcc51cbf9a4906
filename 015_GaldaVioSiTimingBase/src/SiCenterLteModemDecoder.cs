/*
 * Polls a remote modem-status service for this decoder's device and turns the reply into at most
 * one telemetry packet. PullStatusPackets derives the modem URL from the punches service URL and
 * fetches JSON, which may be gzip-compressed. It deserialises the JSON into the nested
 * ModemStatusResponse contract, then serialises it again to make the packet's raw text and builds
 * a short battery, signal and operator description. The serializer instance built in the
 * constructor handles both the reading and the writing. Any failure along the way is swallowed and
 * yields an empty array.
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

namespace GaldaVio.SiTimingBase
{
    public class SiCenterLteModemDecoder : SiCenterDecoderBase
    {
        private const long StatusPacketNumber = 0;

        private DataContractJsonSerializer modemStatusResponseSerialiser;

        public SiCenterLteModemDecoder(Application application, SiTimingDatabase database, Database.TransactionReloadDataDelegate reloadData)
            : base(application, database, reloadData)
        {
            modemStatusResponseSerialiser = new DataContractJsonSerializer(typeof(ModemStatusResponse));
        }

        protected override string ParameterNameForSerialNumber
        {
            get { return "modem"; }
        }

        protected override TelemetryPacket[] PullStatusPackets(string serviceUrl, GetDevice getDevice)
        {
            List<TelemetryPacket> packets = new List<TelemetryPacket>();
            try
            {
                // The service URL is expected to contain "/punches"; for example ".../punches"
                // with serial 1234 becomes ".../modems/1234". If that segment is absent, Replace
                // leaves the URL unchanged.
                string serviceUrlWithSerial = serviceUrl.Replace("/punches", "/modems/" + getDevice().SerialNumber);

                ModemStatusResponse modemInfo = null;
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUrlWithSerial);
                    request.Timeout = StandardTimeout;
                    request.KeepAlive = false;
                    request.Method = "GET";
                    request.Headers.Add("Accept-Encoding: gzip");

                    using (HttpWebResponse response = CommonFunctions.GetWebResponse(request, HttpStatusCode.OK))
                    using (Stream stream = CommonFunctions.ReadWebResponseAllowForGzip(response))
                        modemInfo = modemStatusResponseSerialiser.ReadObject(stream) as ModemStatusResponse;

                    // A null result is turned into an exception, so the outer catch returns an
                    // empty array instead of building a packet.
                    if (modemInfo == null)
                        throw new InvalidOperationException("No response received from remote service.");
                }

                // The raw text comes from serialising the object again, so only the fields
                // declared in the contract appear, not the exact body the service sent.
                string raw;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    modemStatusResponseSerialiser.WriteObject(memoryStream, modemInfo);
                    raw = Encoding.Default.GetString(memoryStream.ToArray());
                }

                // lastActivity is read as milliseconds after the base class's Epoch and then
                // shifted to local time.
                DateTime time = TimeZone.CurrentTimeZone.ToLocalTime(Epoch + TimeSpan.FromMilliseconds(System.Convert.ToDouble(modemInfo.lastActivity)));
                // The description reads like "80% Signal:65% OperatorName", with battery first and
                // signal second.
                StringBuilder description = new StringBuilder();
                description.Append(modemInfo.batteryLevel);
                description.Append("% Signal:");
                description.Append(modemInfo.signalLevel);
                description.Append("% ");
                description.Append(modemInfo.networkOperator);
                packets.Add(new TelemetryPacket(true, StatusPacketNumber, time, raw, null, null, description.ToString()));
            }
            catch (Exception)
            {
            }
            return packets.ToArray();
        }

        [DataContract]
        class ModemStatusResponse
        {
            [DataMember]
            public string serialNumber { get; set; }
            [DataMember]
            public string label { get; set; }
            [DataMember]
            public bool active { get; set; }
            [DataMember]
            public long lastActivity { get; set; }
            [DataMember]
            public long? sessionStartTime { get; set; }
            [DataMember]
            public long? sessionEndTime { get; set; }
            [DataMember]
            public int batteryLevel { get; set; }
            [DataMember]
            public int signalLevel { get; set; }
            [DataMember]
            public string networkType { get; set; }
            [DataMember]
            public string networkOperator { get; set; }
        }
    }
}
