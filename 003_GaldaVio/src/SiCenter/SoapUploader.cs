/*
 * Collects punch records from card-readout and online-punch events into a locked queue, and a
 * background thread started by Start turns them into SOAP envelopes posted to ServiceUrl. CardRead
 * hands its work to CardReadThread asynchronously, which flattens each card's punches in a fixed
 * order, while OnlineStampRead queues punches directly. The worker loop drains all queued punches
 * into one UTF-8 payload, parks it in a second queue and posts payloads in batches with one-second
 * pauses, keeping a failed payload at the head for the next round. Start creates both queues, so
 * it must run before events arrive; Stop sets a volatile flag and joins the worker. Results and
 * failures are reported through the LogEvent and ErrorOccured events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using GaldaVio.Common;

namespace GaldaVio.SiCenter
{
    internal sealed class SoapUploader
    {
        /// <summary>
        /// Number of payloads _pufferUpload sends in each batch before its one-second pause.
        /// </summary>
        public const int UPLOAD_PER_SECOUND = 1;
        public const int OFFLINE_WAIT_TIME = 1;
        public const int UPLOAD_TIME = 1;
        /// <summary>
        /// Encoded envelopes waiting to be posted; the head is the next one sent and is removed
        /// only after a successful post.
        /// </summary>
        private List<byte[]> _pufferData;
        /// <summary>
        /// Punches waiting to go into an envelope; event threads add to it and the worker drains
        /// it, both under _stampLock.
        /// </summary>
        private List<CardPunchData> _pufferStamp;
        private readonly object _stampLock = new object();
        private delegate void DataReadCompletedEventHandler(object sender, GaldavioDataEventArgs e);
        /// <summary>
        /// Stop request flag; volatile so the worker loop sees a write made on the thread that
        /// calls Stop.
        /// </summary>
        private volatile bool _kickThreat;
        private Thread _newThread;

        public event FileLoggerEventHandler ErrorOccured;
        public event FileLoggerEventHandler LogEvent;

        internal string ServiceUrl { get; }

        internal string ApiKey { get; }

        internal string EventId { get; }

        private void OnPluginWriteLogEntry(string text, LogLevel level)
        {
            LogEvent?.Invoke(this, new FileLoggerEventArgs(text, level));
        }

        private void OnPluginExceptionOccured(string text, Exception ex)
        {
            ErrorOccured?.Invoke(this, new FileLoggerEventArgs(text, ex));
        }

        public SoapUploader(string apiKey, long eventId, string serverUrl)
        {
            ApiKey = apiKey;
            // Stored as decimal text because it is only ever inserted into the XML and the
            // configuration string.
            EventId = $@"{eventId}";
            // A null or empty serverUrl falls back to the built-in default endpoint.
            ServiceUrl = string.IsNullOrEmpty(serverUrl) ? "https://stamps-api.example/stamps/soap" : serverUrl;
        }

        [Conditional("DEBUG")]
        private static void _debugLog(string txt)
        {
            Console.WriteLine(@"{0:HH:mm:ss.fff}	{1}", DateTime.Now, txt);
        }

        /// <summary>
        /// lengthX must equal the number of bytes later written to the request stream, since
        /// HttpWebRequest checks the body against ContentLength.
        /// </summary>
        private HttpWebRequest _createWebRequest(int lengthX)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(ServiceUrl ?? "");
            webRequest.Headers.Add(@"SOAP:Action");
            webRequest.ContentType = @"text/xml;charset=""utf-8""";
            webRequest.Accept = @"text/xml";
            webRequest.Method = @"POST";
            webRequest.ContentLength = lengthX;
            return webRequest;
        }        

        /// <summary>
        /// Returns true only after the response has been read and logged. Any exception, including
        /// the WebException GetResponse throws for an HTTP error status, is logged and turned into
        /// false.
        /// </summary>
        private bool _doUploadOrSave(byte[] byteData)
        {
            try
            {
                var webRequest = _createWebRequest(byteData.Length);
                if (!webRequest.GetRequestStream().CanWrite)
                    return false;

                using (var postStream = webRequest.GetRequestStream())
                {
                    postStream.Write(byteData, 0, byteData.Length);
                    postStream.Close();
                    using (var respStream = new StreamReader(webRequest.GetResponse().GetResponseStream()))
                    {
                        OnPluginWriteLogEntry(@"Receive SOAP response: " + Helper.FormatXml(respStream.ReadToEnd()), LogLevel.Communication);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // A failure is logged and the payload stays queued; _pufferUpload removes it only
                // once it has been sent.
                OnPluginExceptionOccured(@"Upload failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Combines weekday, whole seconds and a rounded sub-second part into one unsigned value.
        /// For example, Monday at 00:00:01.500 gives 1×22118400 + 1×256 + round(500×256/1000) =
        /// 22118400 + 256 + 128 = 22118784.
        /// </summary>
        private static uint _getTimeSiFromTimeOfDayAndDayOfWeek(DateTime timeOfDay, DayOfWeek dayOfWeek)
        {
            int secondsDaytime = (int)Math.Floor(timeOfDay.TimeOfDay.TotalSeconds);
            int millisecondsDaytime = timeOfDay.TimeOfDay.Milliseconds;
            // Sunday gives 0 and the other days keep their DayOfWeek value of 1 to 6.
            int dayBits = (byte)(dayOfWeek == DayOfWeek.Sunday ? 0 : (int)dayOfWeek);
            return (uint)(dayBits * 22118400 + secondsDaytime * 256) + (uint)Math.Round(millisecondsDaytime * 256.0 / 1000, 0);
        }
        /// <summary>
        /// Builds one envelope whose header carries ApiKey and whose body holds one si:item per
        /// queued punch. All values are concatenated as text. It returns null when the result does
        /// not parse as XML.
        /// </summary>
        private byte[] _createUploadString()
        {
            var builder = new StringBuilder();

            /* Document beginning */
            builder.Append(@"<?xml version='1.0' encoding='UTF-8'?>");
            builder.Append(@"<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'");
            builder.Append(@" xmlns:si='https://stamps-ns.example:8453/stamps/soap'");
            builder.Append(@" xmlns:ns2='http://schemas.xmlsoap.org/ws/2002/07/utility'>");
            builder.Append(@"<SOAP-ENV:Header>");
            builder.Append(@"<ns2:SI_Verification><apikey>" + ApiKey + "</apikey></ns2:SI_Verification>");
            builder.Append(@"</SOAP-ENV:Header>");
            builder.Append(@"<SOAP-ENV:Body>");
            builder.Append(@"<si:InsertStampListRequest>");
            builder.Append(@"<si:param0>");

            /* Add content */
            lock (_stampLock)
            while (_pufferStamp.Count >= 1)
            {
                var punchData = _pufferStamp[0];
                // Both timestamps are written to whole seconds; the punch milliseconds are sent
                // separately in stamp_punch_ms.
                var timeOfDay = $@"{punchData.PunchDateTime:yyyy-MM-dd HH:mm:ss}";
                var readout = $@"{punchData.ReadoutDateTime:yyyy-MM-dd HH:mm:ss}";
                // The weekday-and-time value is wrapped in GaldavioTime, and its Value is sent as
                // stamp_punch_timesi.
                uint timeSi = new GaldavioTime(_getTimeSiFromTimeOfDayAndDayOfWeek(punchData.PunchDateTime, punchData.DayOfWeek)).Value;

                var transmitElement =
                        @"<si:item>"
                        + @"<si:id_stamp/>"
                        + @"<si:id_event>" + EventId + @"</si:id_event>"
                        + @"<si:stamp_card_id>" + punchData.SiidValue.ToString() + @"</si:stamp_card_id>"
                        + @"<si:stamp_control_code>" + punchData.CodeNumber.ToString() + @"</si:stamp_control_code>"
                        + @"<si:stamp_control_mode>" + ((uint)punchData.OperatingMode).ToString() + @"</si:stamp_control_mode>"
                        + @"<si:stamp_station_serial>" + punchData.StationSerial.ToString() + @"</si:stamp_station_serial>"
                        + @"<si:stamp_pointer>" + punchData.MemoryPointer.ToString() + @"</si:stamp_pointer>"
                        + @"<si:stamp_type>" + ((uint)punchData.Source).ToString() + @"</si:stamp_type>"
                        + @"<si:stamp_readout_datetime>" + readout + @"</si:stamp_readout_datetime>"
                        + @"<si:stamp_punch_timesi>" + timeSi.ToString() + @"</si:stamp_punch_timesi>"
                        + @"<si:stamp_punch_datetime>" + timeOfDay + @"</si:stamp_punch_datetime>"
                        + @"<si:stamp_punch_ms>" + ((uint)punchData.PunchDateTime.Millisecond).ToString() + @"</si:stamp_punch_ms>"
                        + @"<si:stamp_punch_wday>" + ((uint)punchData.DayOfWeek).ToString() + @"</si:stamp_punch_wday>"
                        + @"<si:last_modification></si:last_modification>"
                        + @"</si:item>";
                builder.Append(transmitElement);
                OnPluginWriteLogEntry(string.Format(@"SOAP OUT :: {0}", punchData), LogLevel.Communication);
                _pufferStamp.RemoveAt(0);
            }

            /* Document ending */
            builder.Append(@"</si:param0>");
            builder.Append(@"</si:InsertStampListRequest>");
            builder.Append(@"</SOAP-ENV:Body>");
            builder.Append(@"</SOAP-ENV:Envelope>");

            // Test for well-formedness
            var doc = new System.Xml.XmlDocument();
            try
            {
                doc.LoadXml(builder.ToString());
            }
            catch (Exception ex)
            {
                OnPluginExceptionOccured(@"Error parsing XML upload string.", ex);
                return null;
            }

            // Only the logged copy has the key masked; the returned bytes are built from the
            // unmasked builder text.
            var logXml = builder.ToString();
            if (!string.IsNullOrEmpty(ApiKey))
                logXml = logXml.Replace(@"<apikey>" + ApiKey + @"</apikey>", @"<apikey>***</apikey>");
            OnPluginWriteLogEntry("Submit SOAP request to " + ServiceUrl + ": " + Environment.NewLine + Helper.FormatXml(logXml), LogLevel.Communication);
            return Encoding.UTF8.GetBytes(builder.ToString());
        }

        /// <summary>
        /// Returns at once; BeginInvoke runs CardReadThread on a thread-pool thread.
        /// </summary>
        public void CardRead(object sender, GaldavioDataEventArgs e)
        {
            var ev = new DataReadCompletedEventHandler(CardReadThread);
            ev.BeginInvoke(sender, e, null, null);
        }

        /// <summary>
        /// Punches are gathered per card in a fixed order: clear reserve, clear, check, start
        /// reserve, start, controls, finish reserve, finish. Missing or empty ones are skipped. All
        /// cards' punches go into the queue in one locked AddRange, so they stay together.
        /// </summary>
        public void CardReadThread(object sender, GaldavioDataEventArgs e)
        {
            if (!e.HasCards)
            {
                OnPluginWriteLogEntry("CardRead invoked but no card data received.", LogLevel.Error);
                return;
            }

            var punches = new List<CardPunchData>();
            foreach (var card in e.Cards)
            {
                if (!card.ClearPunchReserve.IsMissingOrEmpty)
                    punches.Add(card.ClearPunchReserve);
                if (!card.ClearPunch.IsMissingOrEmpty)
                    punches.Add(card.ClearPunch);
                if (!card.CheckPunch.IsMissingOrEmpty)
                    punches.Add(card.CheckPunch);
                if (!card.StartPunchReserve.IsMissingOrEmpty)
                    punches.Add(card.StartPunchReserve);
                if (!card.StartPunch.IsMissingOrEmpty)
                    punches.Add(card.StartPunch);
                if (card.ControlPunchList.Count > 0)
                    punches.AddRange(card.ControlPunchList);
                if (!card.FinishPunchReserve.IsMissingOrEmpty)
                    punches.Add(card.FinishPunchReserve);
                if (!card.FinishPunch.IsMissingOrEmpty)
                    punches.Add(card.FinishPunch);
            }

            _chipPufferAdd(punches);
        }

        public void Initialize()
        {
        }

        public void Dispose()
        {
        }


        /// <summary>
        /// Each punch takes the lock separately; null entries are dropped by _chipPufferAdd.
        /// </summary>
        public void OnlineStampRead(object sender, GaldavioDataEventArgs e)
        {
            if (!e.HasPunchData)
            {
                OnPluginWriteLogEntry("OnlineStampRead invoked but no punch data received.", LogLevel.Error);
                return;
            }

            foreach (var punch in e.PunchData)
                _chipPufferAdd(punch);
        }

        /// <summary>
        /// A null list is ignored; otherwise every item is appended in order under the lock.
        /// </summary>
        private void _chipPufferAdd(IEnumerable<CardPunchData> items)
        {
            if (items != null)
                lock (_stampLock)
                    _pufferStamp.AddRange(items);
        }

        private void _chipPufferAdd(CardPunchData item)
        {
            if (item != null)
                lock (_stampLock)
                    _pufferStamp.Add(item);
        }

        /// <summary>
        /// Takes no lock, because it is called from the worker loop in _doUpload.
        /// </summary>
        private void _pufferAdd(byte[] data)
        {
            if (data == null)
                return;
            _pufferData.Add(data);
        }

        /// <summary>
        /// Sends at most ups payloads, then pauses one second. It stops once the queue is empty,
        /// its head is null, or Stop has been requested, and at once when an upload fails: that
        /// payload stays at the head and is sent first with the next batch.
        /// </summary>
        private void _pufferUpload(int ups)
        {
            while (_pufferData != null && _pufferData.Count > 0 && _pufferData[0] != null && !_kickThreat)
            {
                for (var i = 0; i < ups; i++)
                {
                    // When the queue empties partway through a batch, the remaining iterations do
                    // nothing. For example, with ups 1 and one payload, it is sent and removed,
                    // the loop sleeps one second, and the outer condition then ends the method.
                    if (_pufferData.Count < 1 || _pufferData[0] == null)
                        continue;
                    if (!_doUploadOrSave(_pufferData[0]))
                        return;
                    _pufferData.RemoveAt(0);
                }
                Thread.Sleep(1 * 1000);
            }
        }

        /// <summary>
        /// Worker loop. With punches pending, each round builds and queues an envelope, sends up to
        /// one batch and pauses; otherwise it polls every 300 ms. The flag is checked only between
        /// rounds, so Stop's Join returns once the current round finishes.
        /// </summary>
        private void _doUpload()
        {
            while (!_kickThreat)
            {
                if (_pufferStamp.Count > 0)
                {
                    _pufferAdd(_createUploadString());
                    _pufferUpload(UPLOAD_PER_SECOUND);
                    Thread.Sleep(1 * 1000);
                }
                else
                {
                    Thread.Sleep(300);
                }
            }
        }

        /// <summary>
        /// Replacing both queues discards anything still pending from an earlier run. An existing
        /// worker is joined before the new one is created; it ends only after Stop has set the
        /// flag. _kickThreat is cleared before the new thread starts so its loop does not exit at
        /// once.
        /// </summary>
        public void Start()
        {
            _pufferStamp = new List<CardPunchData>();
            _pufferData = new List<byte[]>();
            
            if (_newThread != null)
            {
                _newThread.Join();
                _newThread = null;
            }
            _newThread = new Thread(_doUpload);
            _kickThreat = false;
            _newThread.Start();
        }

        /// <summary>
        /// Requires a prior Start, since _newThread is joined directly.
        /// </summary>
        public void Stop()
        {
            _kickThreat = true;
            _newThread.Join();
        }

        /// <summary>
        /// Reports the version of the assembly containing this code.
        /// </summary>
        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Builds one line each for the event ID, the API key and the URL, separated by
        /// Environment.NewLine.
        /// </summary>
        public string ConfigurationString
        {
            get
            {
                var cfg = new StringBuilder();
                cfg.AppendFormat(@"Event ID: {0}{1}", EventId, Environment.NewLine);
                cfg.AppendFormat(@"API Key: {0}{1}", ApiKey, Environment.NewLine);
                cfg.AppendFormat(@"SOAP Server Url: {0}{1}", ServiceUrl , Environment.NewLine);
                return cfg.ToString().TrimEnd(',', ' ');
            }
        }
    }
}
