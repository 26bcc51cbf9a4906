/*
 * Builds the header text lines that list a competitor's SI cards and their battery state. The
 * public overloads turn a single download or an entry's cards into parallel arrays of card numbers
 * and battery statuses. The private overload then turns those arrays into one line per card,
 * optional battery lines and a closing battery-change notice.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase {
	static class PrintSplitsHeaderHelper {
		public static string[] SiCardNumberRows(IDownloadData download) {
			// No database is passed here, so no archive lookup happens and battery lines always
			// print when a status is known.
			return SiCardNumberRows(null, new int[] {download.CardNumber}, new CardBatteryLevel.BatteryStatus?[] {CardBatteryLevel.GetBatteryStatus(download, null)});
		}

		public static string[] SiCardNumberRows(Event eventObj, IDownloadData download) {
			return SiCardNumberRows(eventObj.Database, new int[] {download.CardNumber}, new CardBatteryLevel.BatteryStatus?[] {CardBatteryLevel.GetBatteryStatus(download, eventObj.Date)});
		}

		/// <summary>
		/// Copies each card's number and stored battery status in the entry's card order.
		/// </summary>
		public static string[] SiCardNumberRows(EntryEvent entry) {
			var cardNumbers = new int[entry.SiCards.Length];
			var cardBatteryLevels = new CardBatteryLevel.BatteryStatus?[entry.SiCards.Length];
			for (int i = 0; i < cardNumbers.Length; i++) {
				cardNumbers[i] = entry.SiCards[i].CardNumber;
				cardBatteryLevels[i] = entry.SiCards[i].BatteryStatus;
			}
			return SiCardNumberRows(entry.Database, cardNumbers, cardBatteryLevels);
		}

		/// <summary>
		/// A card found in the archive gets its label added to the number line. Battery lines are
		/// skipped only for archived cards whose status is not Owned.
		/// </summary>
		static string[] SiCardNumberRows(SiTimingDatabase databaseForArchive, int[] cardNumbers, CardBatteryLevel.BatteryStatus?[] cardBatteryLevels) {
			var result = new List<string>();

			bool addBatteryChangeMessage = false;
			for (int c = 0; c < cardNumbers.Length; c++) {
				CardArchive cardArchive = null;
				if (databaseForArchive != null) {
					cardArchive = CardArchive.FindByCardNumber(databaseForArchive, cardNumbers[c]);
				}

				result.Add("SI-Card Number: " + CardArchive.FormatCardNumberWithShortCode(cardNumbers[c], cardArchive != null ? cardArchive.CardLabel : null));

				if (cardBatteryLevels[c] != null) {
					if (cardArchive == null || cardArchive.Status == CardArchiveStatus.Owned) {
						// Do not bother outputting battery information if a card is lent to someone.
						result.Add(CardBatteryLevel.BatteryMessage(string.Empty, cardBatteryLevels[c], true));
						if (CardBatteryLevel.AddBatteryChangeMessage(cardBatteryLevels[c].Value)) {
							addBatteryChangeMessage = true;
						}
					}
				}
			}

			// Added once at the end, however many cards need a battery change.
			if (addBatteryChangeMessage) {
				result.Add("Visit www.battery-service.example to arrange for a new battery.");
			}

			return result.ToArray();
		}
	}
}
