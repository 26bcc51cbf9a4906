/*
 * Serves as the shared base for the card-link tables. It holds the SiCard side of a link, makes
 * that card the record's parent object and reports no collections. It also supplies the fallback
 * rule for choosing among several uses of one card number.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
	public abstract class SiCardXrefBase : DataTable<SiTimingDatabase>
	{
		private static Comparison<SiCard> SiCardStandSortOrdering = delegate (SiCard x, SiCard y) { return x.EntryEvent.EntryOrder.CompareTo(y.EntryEvent.EntryOrder); };

		protected SiCard siCard = null;
		protected DataFieldGuid siCardId = null;

		/// <summary>
		/// Only uses with no downloads count. With none, the result is null; with one, that use is
		/// returned. When several uses all belong to one entry, the one with the lowest EntryOrder
		/// is returned. Uses spread over two or more entries give null.
		/// </summary>
		protected static SiCard SiCardShouldBe(SiCard[] possibleSiCards)
		{
			List<SiCard> possibilitiesNoDownload = new List<SiCard>();
			List<Entry> entriesUnique            = new List<Entry>();
			foreach (SiCard siCard in possibleSiCards)
				if (siCard.NumberDownloads == 0)
				{
					possibilitiesNoDownload.Add(siCard);
					if (!entriesUnique.Contains(siCard.EntryEvent.Entry))
						entriesUnique.Add(siCard.EntryEvent.Entry);
				}

			if (possibilitiesNoDownload.Count == 0)
				return null;
			else if (possibilitiesNoDownload.Count == 1)
				return possibilitiesNoDownload[0];
			else if (entriesUnique.Count == 1)
			{
				SiCard[] possibilitiesSorted = possibilitiesNoDownload.ToArray();
				Array.Sort(possibilitiesSorted, SiCardStandSortOrdering);
				return possibilitiesSorted[0];
			}
			else
				return null;
		}

		public SiCardXrefBase(Database database, string tableName) : base(database, tableName, true)
		{
		}

		public override DataCollection[] Collections
		{
			// Empty as not enforced data
			get { return null; }
		}

		protected override DataTable ParentObject
		{
			get { return this.siCard; }
		}

		public SiCard SiCard
		{
			get { return this.siCard; }
		}
	}
}
