using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using static GaldaVio.Data.Database;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Decoder for ROC API base
	/// </summary>
	public abstract class RocApiDecoderBase : TelemetryReceipt.TelemetryDeviceDecoderBase
	{
		private RocSiReader siReader;

		public RocApiDecoderBase(Application application, SiTimingDatabase database, TransactionReloadDataDelegate reloadData) : base(application, database, reloadData)
		{
			this.siReader = new RocSiReader(application);
		}

		public override bool ApiKeyApplies
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Pull
		/// </summary>
		public override TelemetryPacketProcessingResultWithCount Pull(string serviceUrl, string apiKey, GetDevice getDevice)
		{
			// This service takes no API key; passing one is treated as a caller error.
			if (!string.IsNullOrEmpty(apiKey))
			{
				throw new ArgumentException("Shouldn't pass an API key here.");
			}

			// Web request

			string url = serviceUrl + "?unitId=" + getDevice().SerialNumber;
			// Asking only for packets above the highest number already held stops the same punches
			// being downloaded twice.
			url = url + "&lastId=" + TelemetryReceipt.GetHighestPacketNumberWithinEvent(getDevice()).ToString();

			if (getDevice().FromDateTime.HasValue)
			{
				url += "&date=" + getDevice().FromDateTime.Value.ToString("yyyy-MM-dd") + "&time=" + getDevice().FromDateTime.Value.ToString("HH:mm:ss");
			}

			// rawpunchdata=1 parameter gives us a raw hex string (not dependent on a password configured in o-Tide) ("readerdata" parameter gives us the raw SI data)
			// timestamp=1 gives us the punch time in swedish time ("server_timestamp" gives us our current time)
			// onlylastpunch=0 gives us all punches
			// showunitid=1 gives us the unit ID
			url += "&rawpunchdata=1&timestamp=1&onlylastpunch=0&showunitid=1";

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.KeepAlive = true;
			request.Timeout = StandardTimeout;
			request.Method = "GET";

			using (HttpWebResponse response = CommonFunctions.GetWebResponse(request))
			{
				// CSV file with separators ';' and string delimiter '"'
				CSV csv;

				using (Stream responseStream = response.GetResponseStream())
				{
					// The response is read as semicolon-separated CSV with double-quote
					// delimiters.
					csv = CSV.Read(responseStream, 7, false, new CSV.FileDetails(";", "\""));
				}

				List<TelemetryPacket> packets = new List<TelemetryPacket>();

				// Loop thru CSV lines
				foreach (var line in csv.Lines)
				{
					// Empty lines
					if (CSV.IsLineEmpty(line))
					{
						continue;
					}
					// 0: Lowest packet number:
					// it is kept as long to avoid unnecessary conversions (cannot be less than 0)
					long id = long.Parse(line[0]);

					// Loop counter (packet number)
					if (id == 0)
					{
						// Server loop counter: "0", uptime_seconds:"321"
						if (line[2] != "0")
						{
							packets.Add(new TelemetryPacket(true, id, ConvertSwedishTime(line[2]), string.Join(";", line), null, null, null));
						}
						continue;
					}

					// 3: timestamp - unsure what this refers to:
					// Probably (from Swedish server) when punch was entered into the API, as compared to when it was actually punched (trivial difference)
					DateTime timestamp = ConvertSwedishTime(line[3]);

					// 4: readerdata (raw data from the unit)
					string raw = line[4];

					PunchData punchData;
					string error = null;

					// When there is no raw hex, the punch is built from the plain fields: control
					// code, time and card number.
					if (string.IsNullOrEmpty(raw) || raw == "empty")
					{
						punchData = new PunchData(int.Parse(line[2]), new PunchDateTime(timestamp.TimeOfDay, new Date(timestamp.Date)), int.Parse(line[1]));
					}
					else
					{
						var errorResult = this.siReader.ProcessData(raw);
						punchData = errorResult.Punch;
						error = errorResult.Error;
					}

					// 5: bluebox_timestamp - which may be empty, then the timestamp is used.
					DateTime bluebox_timestamp = timestamp;
					if (!string.IsNullOrEmpty(line[5]))
					{
						bluebox_timestamp = ConvertSwedishTime(line[5]);
					}

					packets.Add(new TelemetryPacket(false, id, bluebox_timestamp, raw, error, punchData, null));
				}

				return this.ProcessPackets(getDevice, packets.ToArray());
			}
		}

		/// <summary>
		/// Push
		/// </summary>
		public override PushInformation Push(string serviceUrl, string apiKey, GetDevice getDevice)
		{
			throw new InvalidOperationException("Cannot push here.");
		}

		protected override PunchDataAndError ExportReceiptPunch(string raw)
		{
			throw new InvalidOperationException("Cannot export receipts here.");
		}

		private DateTime ConvertSwedishTime(string input)
		{
			DateTime orTime = DateTime.Parse(input);
			
			// https://msdn.microsoft.com/en-us/library/ms912391(v=winembedded.11).aspx
			TimeZoneInfo swedishTimezone;
			try { swedishTimezone = TimeZoneInfo.FindSystemTimeZoneById("W. Europe Standard Time"); }
			catch (TimeZoneNotFoundException) { swedishTimezone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin"); }

			// Service times are taken as W. Europe time and converted to the machine's local zone
			// before use.
			return TimeZoneInfo.ConvertTime(orTime, swedishTimezone, TimeZoneInfo.Local);
		}

		/// <summary>
		/// Reads SI card data
		/// </summary>
		private class RocSiReader : TelemetrySiReader
		{
			public RocSiReader(Application application) : base(application)
			{
			}

			public PunchDataAndError ProcessData(string data)
			{
				// The input is a hex string, two characters per byte; an odd final character is
				// ignored.
				byte[] bytes = new byte[data.Length / 2];

				for (int i = 0; i < bytes.Length; i++)
				{
					bytes[i] = byte.Parse(data.Substring(i * 2, 2), NumberStyles.HexNumber);
				}

				return this.ProcessDataInternal(bytes);
			}

			protected override SiacStatusPunches IncludeSiacStatusPunches
			{
				get
				{
					return SiacStatusPunches.IncludeStart | SiacStatusPunches.IncludeFinish;
				}
			}
		}
	}
}
