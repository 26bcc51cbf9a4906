using GaldaVio.Base;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Method of allocating cards.
	/// </summary>
	public class CardAllocation
	{
		/// <summary>
		/// Declaration order is not display order; StandardOrder sets the order in which allocation
		/// types are shown.
		/// </summary>
		internal enum CardAllocationType
		{
			/// <summary>
			/// Multiple cards per entry (not applicable to individual events).
			/// </summary>
			MultiplePerEntry,
			/// <summary>
			/// One card per specific runner/competitor (competitor can be specified now or later).
			/// </summary>
			OnePerSpecificCompetitor,
			/// <summary>
			/// One card per-runner, but not specific (applicable to some team events).
			/// </summary>
			OnePerCompetitorNotSpecified,
			/// <summary>
			/// Multiple cards per specific runner/competitor (competitor can be specified now or later).
			/// </summary>
			MultiplePerSpecificCompetitor,
			/// <summary>
			/// One card per entry (not applicable to individual events).
			/// </summary>
			OnePerEntry,
		}

		/// <summary>
		/// Standard order that allocation types should be shown in.
		/// </summary>
		private static readonly CardAllocationType[] StandardOrder = new CardAllocationType[]
		{
			CardAllocationType.OnePerEntry,
			CardAllocationType.MultiplePerEntry,
			CardAllocationType.OnePerSpecificCompetitor,
			CardAllocationType.OnePerCompetitorNotSpecified,
			CardAllocationType.MultiplePerSpecificCompetitor,
		};

		private CardAllocationType cardAllocation;

		/// <summary>
		/// Equality.
		/// </summary>
		public static bool operator ==(CardAllocation x, CardAllocation y)
		{
			// Reference equality first covers both operands being null, so the following null
			// check needs only one side to be null.
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			else if ((x is null) || (y is null))
			{
				return false;
			}
			else
			{
				return x.Equals(y);
			}
		}

		/// <summary>
		/// Not equal.
		/// </summary>
		public static bool operator !=(CardAllocation x, CardAllocation y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Get an array of valid card allocations given max number of competitors.
		/// </summary>
		public static CardAllocation[] GetApplicable(int maxNumberCompetitors)
		{
			List<CardAllocation> result = new List<CardAllocation>();
			// Iterating StandardOrder keeps the returned array in display order whatever the enum
			// order is.
			foreach (CardAllocationType allocationType in StandardOrder)
			{
				bool use;
				switch (allocationType)
				{
					case CardAllocationType.OnePerCompetitorNotSpecified:
						// An unspecified card per competitor only makes sense with more than one
						// competitor.
						use = (maxNumberCompetitors > 1);
						break;
					case CardAllocationType.OnePerSpecificCompetitor:
					case CardAllocationType.MultiplePerSpecificCompetitor:
						// A value of 0 excludes these types; any negative count also excludes
						// them.
						use = (maxNumberCompetitors > 0);
						break;
					case CardAllocationType.MultiplePerEntry:
					case CardAllocationType.OnePerEntry:
						// Per-entry types are hidden for individual events (exactly one
						// competitor) but kept for 0 or negative counts.
						use = (maxNumberCompetitors != 1);
						break;
					default:
						use = false;
						break;
				}
				if (use)
				{
					result.Add(new CardAllocation(allocationType));
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		internal CardAllocation(CardAllocationType cardAllocation)
		{
			this.cardAllocation = cardAllocation;
		}

		internal CardAllocationType Value => cardAllocation;

		/// <summary>
		/// If have car(s) per specific competitor.
		/// </summary>
		public bool SpecificCompetitor
		{
			get
			{
				switch (cardAllocation)
				{
					case CardAllocationType.OnePerSpecificCompetitor:
					case CardAllocationType.MultiplePerSpecificCompetitor:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// If only has one per occurrence (registration/competitor).
		/// </summary>
		public bool OneOnly
		{
			get
			{
				switch (cardAllocation)
				{
					case CardAllocationType.OnePerSpecificCompetitor:
					case CardAllocationType.OnePerCompetitorNotSpecified:
					case CardAllocationType.OnePerEntry:
						return true;
					case CardAllocationType.MultiplePerSpecificCompetitor:
					// The default branch also returns false for MultiplePerEntry.
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// If card(s) are allocated per entry rather than per competitor.
		/// </summary>
		public bool PerEntry
		{
			get
			{
				switch (cardAllocation)
				{
					case CardAllocationType.MultiplePerEntry:
					case CardAllocationType.OnePerEntry:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Legend for card allocation (maxNumberCompetitors if less information is required).
		/// </summary>
		public string Legend(int? maxNumberCompetitors = null)
		{
			string result = ((cardAllocation).ToString()).FormatEnumName();
			// With a single competitor the "specific competitor" wording is redundant, so the
			// legend is shortened to "One" or "Multiple".
			if ((maxNumberCompetitors != null) && (maxNumberCompetitors == 1))
			{
				// replace specific one or multiple
				switch (cardAllocation)
				{
					case CardAllocationType.OnePerSpecificCompetitor:
						result = "One";
						break;
					case CardAllocationType.MultiplePerSpecificCompetitor:
						result = "Multiple";
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// String representation.
		/// </summary>
		public override string ToString()
		{
			return Legend();
		}

		/// <summary>
		/// Equals method.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is CardAllocation)
			{
				// The cast cannot give null here, because the is-check above has already passed.
				return Equals(obj as CardAllocation);
			}
			else
			{
				return base.Equals(obj);
			}
		}

		/// <summary>
		/// Hash code.
		/// </summary>
		public override int GetHashCode()
		{
			return (cardAllocation).GetHashCode();
		}

		/// <summary>
		/// Equals method.
		/// </summary>
		public bool Equals(CardAllocation other)
		{
			// Throws on a null argument; only the allocation type is compared.
			return cardAllocation == other.cardAllocation;
		}
	}
}
