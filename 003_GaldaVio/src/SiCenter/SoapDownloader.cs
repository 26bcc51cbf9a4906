/*
 * Downloads punch records for one event from a SOAP stamp service on a BackgroundWorker and passes
 * them to subscribers through PunchRecordReceived. Start creates the worker. The worker validates
 * and normalises the filters, picks one of four query pairs by whether a control number and a date
 * range are set, and asks once for the total stamp count to bound RecordOffset. It then pages
 * through the stamp list in chunks, advances RecordOffset after each delivered page and, after a
 * short page, idles about 3 s and polls again from the same offset. Failed replies are retried up
 * to a limit, call exceptions hand over to a recovery thread that restarts after 5 s, and Stop
 * coordinates with the worker through a shared cancel flag and a reset event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

using GaldaVio.Common;
using GaldaVio.Communication;
using GaldaVio.Communication.UsbDevice;
using GaldaVio.SiLiveSoapService;

namespace GaldaVio.SiCenter
{
	/// <summary>
	/// Runs one polling session per instance; the filters come from construction and are only
	/// normalised, while RecordOffset is the progress that carries across worker runs.
	/// </summary>
	internal sealed class SoapDownloader
	{
		/// <summary>
		/// Current worker, or null after Stop; Stop unhooks and drops it while its thread may still
		/// be inside a service call.
		/// </summary>
		private BackgroundWorker _siLiveSoapWorker;
		private const int _SI_LIVE_SOAP_WORKER_POLLING_WAIT = 3000;
		/// <summary>
		/// Base pause in milliseconds between pages and the unit of the idle wait: 15 of them make
		/// the 3 s pause after a short page.
		/// </summary>
		private const int _SI_LIVE_SOAP_WORKER_SLEEP = 200;
        /// <summary>
        /// Set by Stop and cleared by Start and _recover; the worker checks it together with
        /// CancellationPending at its cancellation points, and _recover checks it to decide whether
        /// to restart.
        /// </summary>
        private bool _siLiveSoapWorkerCancel;
		/// <summary>
		/// Signalled by the worker when it fails validation, gives up after retries or sees
		/// cancellation, so Stop can wait up to 1 s for it; being auto-reset, each Set releases one
		/// wait.
		/// </summary>
		private readonly AutoResetEvent _siLiveSoapWorkerReset = new AutoResetEvent(false);
		/// <summary>
		/// Outcome of the latest reply: a mapped server error code, ErrorUnknown for codes outside
		/// the enum, an invalid-settings or invalid-filter value, or ErrorSuccess once a reply is
		/// accepted.
		/// </summary>
		private SiLiveSoapServiceError _siLiveSoapWorkerLastError;
		/// <summary>
		/// Consecutive failed replies, shared by the count phase and the list phase and reset to 0
		/// by each accepted reply; at 3 the next failure ends the worker instead of retrying.
		/// </summary>
		private int _siLiveSoapWorkerErrorCount;
		/// <summary>
		/// Records requested per list call; Start sets it to 100, and a reply with fewer records
		/// than this is taken to mean the list is caught up.
		/// </summary>
		private int _siLiveSoapWorkerChunkSize;

		/// <summary>
		/// Only stores the arguments; they are checked and possibly rewritten each time the worker
		/// starts, not here.
		/// </summary>
		public SoapDownloader(string apiKey, long eventId, string serviceUrl, DateTime filterStartDate, DateTime filterEndDate, int filterCn)
		{
			ApiKey = apiKey;
			EventId = eventId;
			ServiceUrl = serviceUrl;
			FilterStartDate = filterStartDate;
			FilterEndDate = filterEndDate;
			FilterCn = filterCn;
		}

		public event FileLoggerEventHandler LogEvent;
		public event FileLoggerEventHandler ErrorOccured;
		/// <summary>
		/// Raised once per delivered page from the worker thread, so handlers run on that thread.
		/// </summary>
		public event DataReadCompletedEventHandler PunchRecordReceived;
		public event ReaderSiLiveSoapQueryCompleteEventHandler SiLiveSoapQueryComplete;

		public string ApiKey { get; }
		public string ServiceUrl { get; }
		public long EventId { get; }
		/// <summary>
		/// The filter values have private setters because settings validation may fill, swap or
		/// zero them.
		/// </summary>
		public DateTime FilterStartDate { get; private set; }
		public DateTime FilterEndDate { get; private set; }
		public int FilterCn { get; private set; }
		/// <summary>
		/// Index of the next record to request; a caller may preset it to skip records, validation
		/// resets values outside 0 to 99999 to 0, the count phase clamps it to the total, and each
		/// delivered page adds its record count.
		/// </summary>
		public int RecordOffset { get; set; }

		/// <summary>
		/// Returns false only for an API key that is empty or not in the 8-4-4-4-12 hex pattern;
		/// the other checks correct values in place. A missing start or end date is copied from the
		/// other, so one given date becomes a one-day range, and afterwards both dates are either
		/// DateTime.MinValue or both set, which the query choice in the worker relies on.
		/// </summary>
		private bool _siLiveSoapValidateSettings()
		{
			if (string.IsNullOrEmpty(ApiKey) || !new Regex(@"^[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}$").IsMatch(ApiKey))
			{
				OnLogEvent("SiLiveSoapService ::: Settings validation failed: API Key does not meet format requirements", LogLevel.Error);
				return false;
			}
			if (FilterStartDate == DateTime.MinValue && FilterEndDate != DateTime.MinValue)
			{
				FilterStartDate = FilterEndDate;
			}
			else if (FilterStartDate != DateTime.MinValue && FilterEndDate == DateTime.MinValue)
			{
				FilterEndDate = FilterStartDate;
			}
			// Compared by calendar day only, e.g. a start on the 12th and an end on the 10th are
			// swapped so the range runs from the 10th to the 12th.
			if (FilterStartDate.Date > FilterEndDate.Date)
			{
				var swap = FilterStartDate;
				FilterStartDate = FilterEndDate;
				FilterEndDate = swap;
			}

			if (RecordOffset < 0 || RecordOffset > 99999)
			{
				RecordOffset = 0;
			}
			// Control numbers outside 0 to 511 become 0, which the worker treats as no control
			// filter.
			if (FilterCn < 0 || FilterCn > 511)
			{
				FilterCn = 0;
			}
			return true;
		}

		/// <summary>
		/// Runs on the BackgroundWorker thread for one session: a count query, then an endless
		/// list-polling loop that ends by cancellation, by giving up after retries, or by an
		/// exception handed to _recover.
		/// </summary>
		private void _siLiveSoapWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			DebugWatch watch = new DebugWatch();
			var worker = (BackgroundWorker)sender;
			int callId = 0;
			string startDate = string.Empty,
				endDate = string.Empty;

			// Validation mutates the filter properties, so it has to run before callId and the
			// date strings are derived from them.
			if (!_siLiveSoapValidateSettings())
			{
				_siLiveSoapWorkerLastError = SiLiveSoapServiceError.ErrorInvalidSettings;
				OnErrorOccured(this, new FileLoggerEventArgs("SiLiveSoapService ::: Invalid settings.", LogLevel.Error));
				_siLiveSoapWorkerReset.Set();
				return;
			}

			// ServicePointManager settings are static and apply to every HTTP connection in the
			// process, not just this service.
			System.Net.ServicePointManager.Expect100Continue = true;
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;

			// One proxy serves every call of this worker; each call may take up to 30 s before it
			// throws, the API key travels in a SOAP header, and an empty ServiceUrl falls back to
			// the built-in endpoint.
			var stampsPortService = new StampsPortService
			{
				Timeout = 30000,
				EnableDecompression = true,
				SiVerificationHeader = new SI_Verification
				{
					apikey = ApiKey
				},
				Url = !string.IsNullOrEmpty(ServiceUrl) ? ServiceUrl : "https://center.galdavio.com/stamps/soap",
			};
			// Chooses the query pair: 0 is the whole event, 1 the event within a date range, 2 one
			// control number, 3 one control number within a date range; e.g. FilterCn 31 with both
			// dates set gives 3. After validation the dates are both unset or both set, so one of
			// these branches always matches.
			if (FilterCn == 0)
			{
				if (FilterStartDate == DateTime.MinValue && FilterEndDate == DateTime.MinValue)
				{
					callId = 0;
				}
				else if (FilterStartDate != DateTime.MinValue && FilterEndDate != DateTime.MinValue)
				{
					callId = 1;
					// The range covers whole days: the start day from midnight and the end day up
					// to its last second, passed to the service as text.
					startDate = string.Format("{0:yyyy-MM-dd} 00:00:00", FilterStartDate);
					endDate = string.Format("{0:yyyy-MM-dd} 23:59:59", FilterEndDate);
				}
			}
			else if (FilterCn >= 0 && FilterStartDate == DateTime.MinValue && FilterEndDate == DateTime.MinValue)
			{
				callId = 2;
			}
			else if (FilterCn >= 0 && FilterStartDate != DateTime.MinValue && FilterEndDate != DateTime.MinValue)
			{
				callId = 3;
				startDate = string.Format("{0:yyyy-MM-dd} 00:00:00", FilterStartDate);
				endDate = string.Format("{0:yyyy-MM-dd} 23:59:59", FilterEndDate);
			}

			// The outer loop repeats only when a count reply is empty or carries an error code;
			// once the count is accepted the inner loop leaves only by returning.
			while (true)
			{
				watch.Reset();
				watch.Start();

				lreturn soapResult;
				// Each case calls the count operation that matches callId; an exception in the
				// call is logged and, unless cancellation was requested, a recovery thread is
				// started and this worker returns.
				switch (callId)
				{
					case 0:
						{
							SelectStampsCountResponse response = null;
							try
							{
								response = stampsPortService.SelectStampsCount(new SelectStampsCountRequest
								{
									param0 = EventId
								});
							}
							catch (Exception excepSelectStampsCount)
							{
								OnLogEvent($"SiLiveSoapService ::: SelectStampsCount({EventId}) ::: Exception occured when querying for stamps", excepSelectStampsCount);
								if (_siLiveSoapWorkerCancel || worker.CancellationPending)
								{
									return;
								}
								// _recover runs on its own thread so this worker can return and
								// end while the recovery stops and later restarts the downloader.
								Thread recoverThread = new Thread(_recover);
								recoverThread.Start();
								return;
							}
							OnLogEvent($"SiLiveSoapService ::: SelectStampsCount({EventId}) ::: query took {watch.ElapsedMilliseconds:###,###,###} ms", LogLevel.Trace);
							soapResult = response.@return;
							break;
						}
					case 1:
						{
							SelectStampsCountBtwTimeResponse response = null;
							try
							{
								response = stampsPortService.SelectStampsCountBtwTime(new SelectStampsCountBtwTimeRequest
								{
									param0 = EventId,
									param1 = startDate,
									param2 = endDate,
								});
							}
							catch (Exception excepSelectStampsCountBtwTime)
							{
								OnLogEvent($"SiLiveSoapService ::: SelectStampsCountBtwTime({EventId}, '{startDate}', '{endDate}') ::: Exception occured when querying for stamps", excepSelectStampsCountBtwTime);
								if (_siLiveSoapWorkerCancel || worker.CancellationPending)
								{
									return;
								}
								Thread recoverThread = new Thread(_recover);
								recoverThread.Start();
								return;
							}
							OnLogEvent($"SiLiveSoapService ::: SelectStampsCountBtwTime({EventId}, '{startDate}', '{endDate}') ::: query took {watch.ElapsedMilliseconds:###,###,###} ms", LogLevel.Trace);
							soapResult = response.@return;
							break;
						}
					case 2:
						{
							SelectStampsCountControlResponse response = null;
							try
							{
								response = stampsPortService.SelectStampsCountControl(new SelectStampsCountControlRequest
								{
									param0 = EventId,
									param1 = FilterCn
								});
							}
							catch (Exception excepSelectStampsCountControl)
							{
								OnLogEvent($"SiLiveSoapService ::: SelectStampsCountControl({EventId}, {FilterCn}) ::: Exception occured when querying for stamps", excepSelectStampsCountControl);
								if (_siLiveSoapWorkerCancel || worker.CancellationPending)
								{
									return;
								}
								Thread recoverThread = new Thread(_recover);
								recoverThread.Start();
								return;
							}
							OnLogEvent($"SiLiveSoapService ::: SelectStampsCountControl({EventId}, {FilterCn}) ::: query took {watch.ElapsedMilliseconds:###,###,###} ms", LogLevel.Trace);
							soapResult = response.@return;
							break;
						}
					case 3:
						{
							SelectStampsCountControlBtwTimeResponse response = null;
							try
							{
								response = stampsPortService.SelectStampsCountControlBtwTime(new SelectStampsCountControlBtwTimeRequest
								{
									param0 = EventId,
									param1 = FilterCn,
									param2 = startDate,
									param3 = endDate
								});
							}
							catch (Exception excepSelectStampsCountControlBtwTime)
							{
								OnLogEvent($"SiLiveSoapService ::: SelectStampsCountControlBtwTime({EventId}, {FilterCn}, '{startDate}', '{endDate}') ::: Exception occured when querying for stamps", excepSelectStampsCountControlBtwTime);
								if (_siLiveSoapWorkerCancel || worker.CancellationPending)
								{
									return;
								}
								Thread recoverThread = new Thread(_recover);
								recoverThread.Start();
								return;
							}
							OnLogEvent($"SiLiveSoapService ::: SelectStampsCountControlBtwTime({EventId}, {FilterCn}, '{startDate}', '{endDate}') ::: query took {watch.ElapsedMilliseconds:###,###,###} ms", LogLevel.Trace);
							soapResult = response.@return;
							break;
						}
					// callId only ever holds 0 to 3, so this case acts as a guard.
					default:
						_siLiveSoapWorkerLastError = SiLiveSoapServiceError.ErrorInvalidFilters;
						_siLiveSoapWorkerReset.Set();
						OnErrorOccured(this, new FileLoggerEventArgs("SiLiveSoapService ::: Invalid filter parameters (filterStatus), this should not happen.", LogLevel.Error));
						return;
				}
				watch.Stop();
				OnLogEvent($"SiLiveSoapService ::: Server reply: (error code: {soapResult.errorCode}, result count: {soapResult.resultCount})", LogLevel.Debug);
				// Subscribers see every count reply, including empty or failed ones that will be
				// retried.
				OnSiLiveSoapQueryComplete(this, soapResult.errorCode, soapResult.resultCount);

				// An empty count reply is retried at once with no pause; with no earlier failures,
				// three empty replies are retried and the fourth ends the worker.
				if (soapResult.resultCount < 1)
				{
					if (_siLiveSoapWorkerErrorCount < 3)
					{
						_siLiveSoapWorkerErrorCount++;
						OnLogEvent($"SiLiveSoapService ::: Server replied with an empty result structure. This was the {_siLiveSoapWorkerErrorCount}. try.", LogLevel.Warning);
						continue;
					}
					_siLiveSoapWorkerReset.Set();
					OnErrorOccured(this, new FileLoggerEventArgs($"SiLiveSoapService ::: Server replied with an empty result structure.\n\nResult count: {soapResult.resultCount}\nError code: {soapResult.errorCode}\n\n" + $"This should not happen, giving up.", LogLevel.Error));
					return;
				}
				// A positive error code is recorded and retried the same way with the same
				// counter, so two empty replies followed by one error already use all three
				// retries.
				if (soapResult.errorCode > 0)
				{
					_siLiveSoapWorkerLastError = Enum.IsDefined(typeof(SiLiveSoapServiceError), soapResult.errorCode) ? (SiLiveSoapServiceError)soapResult.errorCode : SiLiveSoapServiceError.ErrorUnknown;
					if (_siLiveSoapWorkerErrorCount < 3)
					{
						_siLiveSoapWorkerErrorCount++;
						OnLogEvent($"SiLiveSoapService ::: Server reported an error: {_siLiveSoapWorkerLastError} ({soapResult.errorCode}), this was the {_siLiveSoapWorkerErrorCount}. try.", LogLevel.Error);
						continue;
					}
					_siLiveSoapWorkerReset.Set();
					OnErrorOccured(this, new FileLoggerEventArgs($"SiLiveSoapService ::: Server reported an error: {_siLiveSoapWorkerLastError} ({soapResult.errorCode}), giving up.", LogLevel.Error));
					return;
				}
				if (_siLiveSoapWorkerCancel || worker.CancellationPending)
				{
					_siLiveSoapWorkerReset.Set();
					return;
				}
				_siLiveSoapWorkerLastError = SiLiveSoapServiceError.ErrorSuccess;
				_siLiveSoapWorkerErrorCount = 0;
				// The count reply carries the total number of stamps in result; an offset past it,
				// e.g. 500 against 320 stamps, is lowered to 320 so listing starts after the last
				// existing stamp.
				var resultStampCount = (int)soapResult.result;
				{
					if (RecordOffset > resultStampCount)
					{
						OnLogEvent($"SiLiveSoapService ::: The given offset is out of bounds. " + $"Resetting the given value ({RecordOffset}) to the maximum number of available items ({resultStampCount})", LogLevel.Warning);
						RecordOffset = resultStampCount;
					}
					// Short pause between the accepted count and the first list call.
					Thread.Sleep(_SI_LIVE_SOAP_WORKER_SLEEP);
				}
				if (_siLiveSoapWorkerCancel || worker.CancellationPending)
				{
					_siLiveSoapWorkerReset.Set();
					return;
				}
				// Pages through the list from RecordOffset: a full page is followed by the next
				// after 200 ms, while a short page means the end was reached and the same offset
				// is polled again after about 3 s.
				while (true)
				{
					watch.Reset();
					watch.Start();
					@return stampResult;
					// Same exception handling as in the count phase: log, then hand over to
					// _recover unless cancellation was requested.
					switch (callId)
					{
						case 0:
							{
								OnLogEvent($"SiLiveSoapService ::: SelectStampListFromEvent({EventId}, {RecordOffset}, {_siLiveSoapWorkerChunkSize}) ::: pending...", LogLevel.Trace);
								SelectStampListFromEventResponse response;
								try
								{
									response = stampsPortService.SelectStampListFromEvent(new SelectStampListFromEventRequest
									{
										param0 = EventId,
										param1 = RecordOffset,
										param2 = _siLiveSoapWorkerChunkSize
									});
								}
								catch (Exception excepSelectStampListFromEvent)
								{
									OnLogEvent($"SiLiveSoapService ::: SelectStampListFromEvent({EventId}, {RecordOffset}, {_siLiveSoapWorkerChunkSize}) ::: query took {watch.ElapsedMilliseconds:###,###,###} ms ::: Exception occured when querying for stamps", excepSelectStampListFromEvent);
									if (_siLiveSoapWorkerCancel || worker.CancellationPending)
									{
										return;
									}
									Thread recoverThread = new Thread(_recover);
									recoverThread.Start();
									return;
								}
								stampResult = response.@return;
								break;
							}
						case 1:
							{
								OnLogEvent($"SiLiveSoapService ::: SelectStampListFromEventBtwTime({EventId}, {RecordOffset}, {_siLiveSoapWorkerChunkSize}, {startDate}, {endDate}) ::: pending...", LogLevel.Trace);
								SelectStampListFromEventBtwTimeResponse response;
								try
								{
									response = stampsPortService.SelectStampListFromEventBtwTime(new SelectStampListFromEventBtwTimeRequest
									{
										param0 = EventId,
										param1 = RecordOffset,
										param2 = _siLiveSoapWorkerChunkSize,
										param3 = startDate,
										param4 = endDate,
									});
								}
								catch (Exception excepSelectStampListFromEventBtwTime)
								{
									OnLogEvent($"SiLiveSoapService ::: SelectStampListFromEventBtwTime({EventId}, {RecordOffset}, {_siLiveSoapWorkerChunkSize}, {startDate}, {endDate}) ::: query took {watch.ElapsedMilliseconds:###,###,###} ms ::: Exception occured when querying for stamps", excepSelectStampListFromEventBtwTime);
									if (_siLiveSoapWorkerCancel || worker.CancellationPending)
									{
										return;
									}
									Thread recoverThread = new Thread(_recover);
									recoverThread.Start();
									return;
								}
								stampResult = response.@return;
								break;
							}
						case 2:
							{
								OnLogEvent($"SiLiveSoapService ::: SelectStampListByControl({EventId}, {FilterCn}, {RecordOffset}, {_siLiveSoapWorkerChunkSize}) ::: pending...", LogLevel.Trace);
								SelectStampListByControlResponse response;
								try
								{
									response = stampsPortService.SelectStampListByControl(new SelectStampListByControlRequest
									{
										param0 = EventId,
										param1 = FilterCn,
										param2 = RecordOffset,
										param3 = _siLiveSoapWorkerChunkSize
									});
								}
								catch (Exception excepSelectStampListByControl)
								{
									OnLogEvent($"SiLiveSoapService ::: SelectStampListByControl({EventId}, {FilterCn}, {RecordOffset}, {_siLiveSoapWorkerChunkSize}) ::: query took {watch.ElapsedMilliseconds:###,###,###} ms ::: Exception occured when querying for stamps", excepSelectStampListByControl);
									if (_siLiveSoapWorkerCancel || worker.CancellationPending)
									{
										return;
									}
									Thread recoverThread = new Thread(_recover);
									recoverThread.Start();
									return;
								}
								stampResult = response.@return;
								break;
							}
						case 3:
							{
								OnLogEvent($"SiLiveSoapService ::: SelectStampListFromEventBtwTime({EventId}, {FilterCn}, {RecordOffset}, {_siLiveSoapWorkerChunkSize}, {startDate}, {endDate}) ::: pending...", LogLevel.Trace);
								SelectStampListByControlBtwTimeResponse response;
								try
								{
									response = stampsPortService.SelectStampListByControlBtwTime(new SelectStampListByControlBtwTimeRequest
									{
										param0 = EventId,
										param1 = FilterCn,
										param2 = RecordOffset,
										param3 = _siLiveSoapWorkerChunkSize,
										param4 = startDate,
										param5 = endDate
									});
								}
								catch (Exception excepSelectStampListFromEventBtwTime)
								{
									OnLogEvent($"SiLiveSoapService ::: SelectStampListFromEventBtwTime({EventId}, {FilterCn}, {RecordOffset}, {_siLiveSoapWorkerChunkSize}, {startDate}, {endDate}) ::: query took {watch.ElapsedMilliseconds:###,###,###} ms ::: Exception occured when querying for stamps", excepSelectStampListFromEventBtwTime);
									if (_siLiveSoapWorkerCancel || worker.CancellationPending)
									{
										return;
									}
									Thread recoverThread = new Thread(_recover);
									recoverThread.Start();
									return;
								}
								stampResult = response.@return;
								break;
							}
						default:
							_siLiveSoapWorkerLastError = SiLiveSoapServiceError.ErrorInvalidFilters;
							_siLiveSoapWorkerReset.Set();
							return;
					}
					// Checked before the reply is used, so a page arriving after Stop is not
					// delivered.
					if (_siLiveSoapWorkerCancel || worker.CancellationPending)
					{
						_siLiveSoapWorkerReset.Set();
						return;
					}
					OnLogEvent($"SiLiveSoapService ::: Server reply: (error code: {stampResult.errorCode}, result count: {stampResult.resultCount})", LogLevel.Debug);
					OnSiLiveSoapQueryComplete(this, stampResult.errorCode, stampResult.resultCount);

					// List errors share the retry counter with the count phase, and a retry
					// repeats the same list call at the same offset.
					if (stampResult.errorCode > 0)
					{
						_siLiveSoapWorkerLastError = Enum.IsDefined(typeof(SiLiveSoapServiceError), stampResult.errorCode) ? (SiLiveSoapServiceError)stampResult.errorCode : SiLiveSoapServiceError.ErrorUnknown;
						if (_siLiveSoapWorkerErrorCount < 3)
						{
							_siLiveSoapWorkerErrorCount++;
							OnLogEvent($"SiLiveSoapService ::: Server reported an error: {_siLiveSoapWorkerLastError} ({stampResult.errorCode}), this was the {_siLiveSoapWorkerErrorCount}. try.", LogLevel.Warning);
							continue;
						}
						OnLogEvent($"SiLiveSoapService ::: Server reported an error: {_siLiveSoapWorkerLastError} ({stampResult.errorCode}), giving up.", LogLevel.Error);
						_siLiveSoapWorkerReset.Set();
						return;
					}
					_siLiveSoapWorkerLastError = SiLiveSoapServiceError.ErrorSuccess;
					_siLiveSoapWorkerErrorCount = 0;
					// RecordOffset grows by the reported count, e.g. from 200 to 300 after a full
					// page of 100, only when items were actually returned; the converted items go
					// out as one event carrying the event id as text.
					if (stampResult.resultCount > 0)
					{
						if (stampResult.result?.item != null && stampResult.result.item.Any())
						{
							RecordOffset += stampResult.resultCount;
							OnPunchRecordReceived(this, new GaldavioDataEventArgs(_getPunchDataFromSoapResponse(stampResult.result.item).ToArray(), DateTime.Now, EventId.ToString()));
						}
					}
					// A short or empty page, e.g. 40 records against a chunk size of 100, counts
					// as caught up: the worker waits 15 pauses of 200 ms, 3 s in all, checking for
					// cancellation before each pause.
					if (stampResult.resultCount < _siLiveSoapWorkerChunkSize)
                    {
						for (var i = 0; i < 15; i++)
						{
							if (_siLiveSoapWorkerCancel || worker.CancellationPending)
							{
								_siLiveSoapWorkerReset.Set();
								return;
							}
							Thread.Sleep(_SI_LIVE_SOAP_WORKER_SLEEP);
						}
						continue;
					}
					if (_siLiveSoapWorkerCancel || worker.CancellationPending)
					{
						_siLiveSoapWorkerReset.Set();
						return;
					}
					Thread.Sleep(_SI_LIVE_SOAP_WORKER_SLEEP);
				}
			}
		}

		/// <summary>
		/// Converts each SOAP item into a CardPunchData by position in its Items array: 2 Siid, 3
		/// code number, 4 operating mode, 5 station serial, 6 memory pointer, 7 source, 8 readout
		/// time, 9 TimeSI, 10 punch time, 11 milliseconds, 12 day of week; positions 0 and 1 are
		/// not read. Null or empty input gives an empty list.
		/// </summary>
		private List<CardPunchData> _getPunchDataFromSoapResponse(ICollection<item> items)
		{
			if (items == null || items.Count < 1)
			{
				return new List<CardPunchData>();
			}
			var stamps = new List<CardPunchData>();
			CardPunchData card;
			int modeVal, sourceVal, hasMsVal;
			var tempDate = DateTime.MinValue;
			foreach (var row in items)
			{
				card = new CardPunchData
				{
					Siid = TypeHelper.ToString(row.Items[2]),
					CodeNumber = TypeHelper.ToUInt(row.Items[3]),
				};
				modeVal = TypeHelper.ToInteger(row.Items[4]);
				// Values not defined in the enum fall back to a fixed member, here
				// OperatingMode.SiCard6Beac; Source and DayOfWeek below follow the same pattern.
				card.OperatingMode = Enum.IsDefined(typeof(OperatingMode), modeVal) ? (OperatingMode)modeVal : OperatingMode.SiCard6Beac;
				card.StationSerial = TypeHelper.ToInteger(row.Items[5]);
				card.MemoryPointer = TypeHelper.ToUInt(row.Items[6]);
				sourceVal = TypeHelper.ToInteger(row.Items[7]);
				card.Source = Enum.IsDefined(typeof(StampSource), sourceVal) ? (StampSource)sourceVal : StampSource.RadioControl;
				hasMsVal = TypeHelper.ToInteger(row.Items[11]);
				// Position 11 serves as flag and value: any nonzero number marks the millisecond
				// part valid and is added to the punch time, e.g. 250 turns 10:15:30 into
				// 10:15:30.250.
				card.PunchDateTimeValidMs = hasMsVal != 0;
				try
				{
					// Both timestamps must match yyyy-MM-dd HH:mm:ss exactly under the invariant
					// culture; a value that fails is logged and replaced by a fixed placeholder
					// time, so one bad row does not drop the whole page.
					tempDate = DateTime.ParseExact(TypeHelper.ToString(row.Items[10]),
						"yyyy-MM-dd HH:mm:ss",
						CultureInfo.InvariantCulture);
				}
				catch (Exception exception)
				{
					OnLogEvent($"SiLiveSoapService ::: Failed to parse punch date time '{TypeHelper.ToString(row.Items[10])}'.", exception);
					tempDate = new DateTime(2000, 1, 1, 12, 0, 0);
				}
				card.PunchDateTime = tempDate;
				if (card.PunchDateTimeValidMs)
				{
					card.PunchDateTime = card.PunchDateTime.AddMilliseconds(hasMsVal);
				}
				card.TimeSI = new GaldavioTime(TypeHelper.ToUInt(row.Items[9]));
				try
				{
					tempDate = DateTime.ParseExact(TypeHelper.ToString(row.Items[8]),
						"yyyy-MM-dd HH:mm:ss",
						CultureInfo.InvariantCulture);
				}
				catch (Exception exception)
				{
					OnLogEvent($"SiLiveSoapService ::: Failed to parse readout date time '{TypeHelper.ToString(row.Items[8])}'.", exception);
					tempDate = new DateTime(2000, 1, 1, 12, 0, 0);
				}
				card.ReadoutDateTime = tempDate;
				var day = TypeHelper.ToInteger(row.Items[12]);
				// The integer is checked against the enum before the cast and unknown values
				// become DayOfWeek.Unknown; position 12 is read again for the cast itself.
				card.DayOfWeek = Enum.IsDefined(typeof(DayOfWeek), Enum.ToObject(typeof(DayOfWeek), day)) ? (DayOfWeek)TypeHelper.ToInteger(row.Items[12]) : DayOfWeek.Unknown;
                stamps.Add(card);
			}
			return stamps;
		}

		/// <summary>
		/// Runs on its own thread. Stop waits at most 1 s for the old worker, then after 5 s a new
		/// worker starts from the current RecordOffset, so records already received are not asked
		/// for again. If Stop is called during the wait, no new worker starts.
		/// </summary>
		private void _recover()
		{
			Stop();
			// Stop has just set the cancel flag; clearing it lets the check after the sleep tell
			// whether Stop was called again in the meantime.
			_siLiveSoapWorkerCancel = false;
			OnLogEvent("SiLiveSoapService ::: Previous execution failed due to an exception. Recovering connection in 5 seconds...", LogLevel.Debug);
			Thread.Sleep(5000);
			if (_siLiveSoapWorkerCancel)
			{
				return;
			}
			Start();
		}

		/// <summary>
		/// Stopping an existing worker first keeps one worker per instance; RecordOffset is left as
		/// is, so a restart resumes from it.
		/// </summary>
		public void Start()
		{
			if (_siLiveSoapWorker != null)
			{
				Stop();
			}
			_siLiveSoapWorker = new BackgroundWorker
			{
				WorkerReportsProgress = true,
				WorkerSupportsCancellation = true
			};
			// The chunk size and last error are reset on every Start, including restarts by
			// _recover.
			_siLiveSoapWorkerChunkSize = 100;
			_siLiveSoapWorkerLastError = SiLiveSoapServiceError.ErrorSuccess;
			_siLiveSoapWorker.DoWork += _siLiveSoapWorker_DoWork;
			// Cleared just before RunWorkerAsync because any earlier Stop left it true, and the
			// new worker would otherwise quit at its first check.
			_siLiveSoapWorkerCancel = false;
			_siLiveSoapWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Requests cancellation and returns once the worker signals the reset event or after 1 s,
		/// whichever comes first, so the worker may still be running when this returns.
		/// </summary>
		public void Stop()
		{
			_siLiveSoapWorkerCancel = true; // white flag
			if (_siLiveSoapWorker == null)
			{
				return;
			}
			// Unhooking DoWork and nulling the field make a later Start build a fresh worker
			// instead of reusing this one.
			_siLiveSoapWorker.DoWork -= _siLiveSoapWorker_DoWork;
			_siLiveSoapWorker.CancelAsync();
			_siLiveSoapWorkerReset.WaitOne(1000);
			_siLiveSoapWorker = null;
		}

		private void OnPunchRecordReceived(object sender, GaldavioDataEventArgs e)
		{
			PunchRecordReceived?.Invoke(sender, e);
		}

		private void OnLogEvent(object sender, FileLoggerEventArgs e)
		{
			LogEvent?.Invoke(sender, e);
		}

		/// <summary>
		/// The string overloads raise LogEvent with a null sender, while OnErrorOccured passes this
		/// downloader.
		/// </summary>
		private void OnLogEvent(string text, Exception ex)
		{
			LogEvent?.Invoke(null, new FileLoggerEventArgs(text, ex));
		}

		private void OnLogEvent(string text, LogLevel level)
		{
			LogEvent?.Invoke(null, new FileLoggerEventArgs(text, level));
		}

		private void OnErrorOccured(object sender, FileLoggerEventArgs e)
		{
			ErrorOccured?.Invoke(sender, e);
		}

		private void OnErrorOccured(string description, Exception e)
		{
			ErrorOccured?.Invoke(this, new FileLoggerEventArgs(description, e));
		}

		/// <summary>
		/// Wraps the server's error code and record count into event arguments, raised after both
		/// count replies and list replies.
		/// </summary>
		private void OnSiLiveSoapQueryComplete(object sender, int errorCode, int resultCount)
		{
			SiLiveSoapQueryComplete?.Invoke(sender, new ReaderSiLiveSoapQueryCompleteEventArgs(errorCode, resultCount));
		}
	}
}
