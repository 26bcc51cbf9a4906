using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GaldaVio.Communication
{
	/// <summary>
	/// Tracks per-card read timing; starting a card while another is open closes the open one
	/// first, so at most one card is ever in progress.
	/// </summary>
	public class CardReadPerformanceCounter
	{
		public CardReadPerformanceCounter()
		{
			ReadCards = new List<CardReadPerformanceCounterItem>();
		}

		/// <summary>
		/// gets the collection of cards read by this perofrmance counter
		/// </summary>
		public List<CardReadPerformanceCounterItem> ReadCards { get; set; }

		/// <summary>
		/// gets the currently processed card, if any
		/// </summary>
		public CardReadPerformanceCounterItem CurrentCard { get; set; }
		
		/// <summary>
		/// gets the item with the fastest read time
		/// </summary>
		public CardReadPerformanceCounterItem FastestCard { get; set; }

		/// <summary>
		/// gets the CardReadPerformanceCounterItem with the slowest read time
		/// </summary>
		public CardReadPerformanceCounterItem SlowestCard { get; set; }

		/// <summary>
		/// gets the average reading duration
		/// </summary>
		public TimeSpan AverageCardReadTime { get; set; }

		/// <summary>
		/// marks a new card as started to read
		/// </summary>
		/// <param name="siid">the SI number of the new card</param>
		public void StartNewCardRead(string siid)
		{
			// if we are still reading a card, stop it first
			if (CurrentCard != null)
				FinishCurrentReadCard();
			// ReadStart uses local time, so a clock change during a read skews its duration.
			CurrentCard = new CardReadPerformanceCounterItem
			{
				Siid = siid,
				ReadStart = DateTime.Now
			};
		}

		/// <summary>
		/// mark the card currently being read as finished
		/// </summary>
		public void FinishCurrentReadCard()
		{
			if (CurrentCard == null)
				return;

			CurrentCard.ReadEnd = DateTime.Now;
			var currentDuration = CurrentCard.ReadEnd.Subtract(CurrentCard.ReadStart);

			// Strict comparisons keep the earlier card on a tie, e.g. two 250 ms reads leave the
			// first as slowest and fastest.
			if (SlowestCard == null || SlowestCard.ReadEnd.Subtract(SlowestCard.ReadStart) < currentDuration)
				SlowestCard = CurrentCard;

			if (FastestCard == null || FastestCard.ReadEnd.Subtract(FastestCard.ReadStart) > currentDuration)
				FastestCard = CurrentCard;
			
			// The card must be added before averaging, or the average would leave out the read
			// just finished.
			ReadCards.Add(CurrentCard);
			CurrentCard = null;

			_calculateAverage();
		}

		/// <summary>
		/// Recomputes over all cards on each finish, so the cost grows with the list length.
		/// </summary>
		private void _calculateAverage()
		{
			AverageCardReadTime = new TimeSpan(0);
			if (ReadCards == null || ReadCards.Count < 1)
				return;
			double duration = 0;
			// Summed as milliseconds, e.g. reads of 200, 300 and 450 ms give 950.
			duration = ReadCards.Aggregate<CardReadPerformanceCounterItem, double>(duration, (current, item) => current + item.ReadEnd.Subtract(item.ReadStart).TotalMilliseconds);
			duration /= ReadCards.Count;
			// The cast truncates, so 950 / 3 = 316.67 becomes 316 ms.
			AverageCardReadTime = new TimeSpan(0,0, 0, 0, (int) duration);
		}

		/// <summary>
		/// mark a block agains as already read for the currently read card
		/// should be called aad the end of the reading of the block, with the time it took to read it
		/// </summary>
		/// <param name="block">number of the block read</param>
		/// <param name="durationMs"></param>
		public void MarkBlockAsRead(byte block, int durationMs)
		{
			// Blocks reported with no card in progress are dropped.
			if (CurrentCard == null)
				return;
			// Only blocks 0 to 7 fit in the byte mask; higher numbers are ignored.
			if (block > 7)
				return;
			// Block 3 sets bit 2^3 = 8, so blocks 0, 1 and 3 give a mask of 11.
			CurrentCard.BlockReadMask |= (byte) Math.Pow(2, block);
			// A block read again keeps only its latest duration.
			if (CurrentCard.BlockReadDurationMs.ContainsKey(block))
				CurrentCard.BlockReadDurationMs[block] = durationMs;
			else
				CurrentCard.BlockReadDurationMs.Add(block, durationMs);
		}

		/// <summary>
		/// returns a string version of the datas
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// With no finished cards the slowest and fastest are unset, so nothing is printed.
			if (ReadCards == null || ReadCards.Count < 1)
				return string.Empty;
			var sb = new StringBuilder();
			// Column order must match the item's ToString output.
			sb.Append("SIID\tRead start\tRead end\tRead duration\tBlock mask\tBlock0\tBlock1\tBlock2\tBlock3\tBlock4\tBlock5\tBlock6\tBlock7");
			sb.AppendLine();
			foreach (var card in ReadCards)
			{
				sb.Append(card);
				sb.AppendLine();
			}
			sb.AppendLine();
			sb.AppendLine("Slowest card:");
			sb.AppendLine(SlowestCard.ToString());
			sb.AppendLine();
			sb.AppendLine("Fastest card:");
			sb.AppendLine(FastestCard.ToString());
			sb.AppendLine();
			sb.AppendLine("Average read time per card:");
			sb.AppendFormat("{0:0} ms", AverageCardReadTime.TotalMilliseconds);

			return sb.ToString();
		}
	}

	public class CardReadPerformanceCounterItem
	{
		/// <summary>
		/// empty constructor, initializes internal list where needed
		/// </summary>
		public CardReadPerformanceCounterItem()
		{
			BlockReadDurationMs = new Dictionary<byte, int>();
		}

		/// <summary>
		/// gets or sets the siid of the card read
		/// </summary>
		public string Siid { get; set; }

		/// <summary>
		/// gets or sets the DateTime the read started
		/// </summary>
		public DateTime ReadStart { get; set; }

		/// <summary>
		/// gets or sets the DateTime the read ended
		/// </summary>
		public DateTime ReadEnd { get; set; }

		/// <summary>
		/// full circle mask of all blocks having been read
		/// </summary>
		public byte BlockReadMask { get; set; }

		/// <summary>
		/// gets the number of milliseconds it took to read a given block
		/// </summary>
		public Dictionary<byte, int> BlockReadDurationMs { get; set; }

		/// <summary>
		/// returns a string version of this item
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			var sb = new StringBuilder();
			// The mask prints as a decimal number, not as bits.
			sb.AppendFormat("{0}\t{1:HH:mm:ss.fff}\t{2:HH:mm:ss.fff}\t{3:0}\t{4}", Siid, ReadStart, ReadEnd, ReadEnd.Subtract(ReadStart).TotalMilliseconds, BlockReadMask);
			// Cards with no block timings end without the eight block columns.
			if (BlockReadDurationMs == null || BlockReadDurationMs.Count < 1)
				return sb.ToString();
			// Blocks with no recorded timing print "-" so the columns stay aligned.
			for (byte i = 0; i < 8; i++)
				sb.AppendFormat("\t{0}", BlockReadDurationMs.ContainsKey(i) ? BlockReadDurationMs[i].ToString(CultureInfo.InvariantCulture) : "-");
			return sb.ToString();
		}
	}
}
