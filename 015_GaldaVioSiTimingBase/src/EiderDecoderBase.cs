/*
 * Decodes hex-text telemetry data from one family of devices into SI punch data. Each pair of hex
 * characters becomes one byte, and the bytes go to the shared reader in TelemetryReceipt. That
 * reader is set to also emit backup and restore status punches.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase {
	public abstract class EiderDecoderBase : TelemetryReceipt.TelemetryDeviceDecoderBase {
		public EiderDecoderBase(Application application, SiTimingDatabase database, Database.TransactionReloadDataDelegate reloadData) : base(application, database, reloadData) {
			Reader = new EiderSiReader(application);
		}

		protected EiderSiReader Reader { get; private set; }

		protected class EiderSiReader : TelemetrySiReader {
			public EiderSiReader(Application application) : base(application) {
			}

			/// <summary>
			/// Reads the string two characters at a time, so an odd trailing character is ignored.
			/// A non-hex pair makes byte.Parse throw.
			/// </summary>
			public PunchDataAndError ProcessData(string data) {
				List<byte> arr = new List<byte>();
				for(int i = 0; i < data.Length / 2; i++)
					arr.Add(byte.Parse(data.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber));
				return ProcessDataInternal(arr.ToArray());
			}

			protected override SiacStatusPunches IncludeSiacStatusPunches {
				get { return SiacStatusPunches.Backup | SiacStatusPunches.Restore; }
			}
		}
	}
}
