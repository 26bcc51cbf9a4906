/*
 * Pairs a punch with an optional SI card; equality and hashing use only the punch, so pairings of
 * the same punch with different cards count as equal.
 */
using System;

using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Association between a punch and possibly a card
	/// </summary>
	public class PunchBaseToSiCard
	{
		private PunchBase punch;
		private SiCard siCard;

		public PunchBaseToSiCard(PunchBase punch, SiCard siCard)
		{
			this.punch = punch;
			this.siCard = siCard;
		}

		public static bool operator ==(PunchBaseToSiCard x, PunchBaseToSiCard y)
		{
			// The reference check makes two nulls equal; the later object casts stop the null
			// tests from re-entering this operator.
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			else if ((object)x == null || (object)y == null)
			{
				return false;
			}
			else
			{
				return x.Equals(y);
			}
		}

		public static bool operator !=(PunchBaseToSiCard x, PunchBaseToSiCard y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Punch object
		/// </summary>
		public PunchBase Punch
		{
			get
			{
				return this.punch;
			}
		}

		/// <summary>
		/// SIcard object.  May be null.
		/// </summary>
		public SiCard SiCard
		{
			get
			{
				return this.siCard;
			}
		}

		public override bool Equals(object obj)
		{
			if (obj is PunchBaseToSiCard)
			{
				return this.Equals((PunchBaseToSiCard)obj);
			}
			else
			{
				return base.Equals(obj);
			}
		}

		public bool Equals(PunchBaseToSiCard other)
		{
			// The card is ignored here, consistent with GetHashCode using only the punch.
			return this.punch == other.punch;
		}

		public override int GetHashCode()
		{
			return this.punch.GetHashCode();
		}
	}
}
