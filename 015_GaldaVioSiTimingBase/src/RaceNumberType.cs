/*
 * Chooses how an entry's race number is shown and matched in searches, with one nested subclass
 * for each RaceNumberTypeEnum value. Subclasses build the display text from the entry's race
 * number, its own bib, its competitors' bibs or its relay team, and searching defaults to that
 * display text. GetRaceNumberType maps an enum value to a new instance by reflection, and equality
 * compares only the stored enum value. Relay adds static helpers that build and parse team-lap bib
 * text.
 */
using System;
using System.Text;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public abstract class RaceNumberType
	{
		private RaceNumberTypeEnum raceNumberType;

		public string Name
		{
			get { return CommonFunctions.FormatEnumName(raceNumberType.ToString()); }
		}

		public override string ToString()
		{
			return Name;
		}

		public RaceNumberTypeEnum RaceNumberTypeValue
		{
			get { return raceNumberType; }
		}

		public override bool Equals(object obj)
		{
			if (obj is RaceNumberType)
			{
				return Equals(obj as RaceNumberType);
			}
			return base.Equals(obj);
		}

		public bool Equals(RaceNumberType other)
		{
			return raceNumberType == other.raceNumberType;
		}

		public override int GetHashCode()
		{
			return ((int)raceNumberType).GetHashCode();
		}

		public static bool operator ==(RaceNumberType x, RaceNumberType y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if ((object)x == null || (object)y == null)
			{
				return false;
			}
			return x.Equals(y);
		}

		public static bool operator !=(RaceNumberType x, RaceNumberType y)
		{
			return !(x == y);
		}

		public abstract string RaceNumberForDisplay(EntryEvent entry);

		public virtual string RaceNumberForSearching(EntryEvent entry)
		{
			return RaceNumberForDisplay(entry);
		}

		/// <summary>
		/// Override to make it return true in subclasses which use EntryEvent.BibNumber
		/// </summary>
		public virtual bool UseEntryEventBibNumber
		{
			get { return false; }
		}

		/// <summary>
		/// Override to make it return true in subclasses which use Competitor.BibNumber
		/// </summary>
		public virtual bool UseCompetitorBibNumber
		{
			get { return false; }
		}

		public class RaceNumber : RaceNumberType
		{
			public RaceNumber()
				: base(RaceNumberTypeEnum.RaceNumber)
			{ }

			public override string RaceNumberForDisplay(EntryEvent entry)
			{
				if (entry.Entry.RaceNumber.HasValue)
				{
					return entry.Entry.RaceNumber.Value.ToString();
				}
				else
				{
					return String.Empty;
				}
			}
		}

		public class ReplacementBibNumber : RaceNumberType
		{
			public ReplacementBibNumber()
				: base(RaceNumberTypeEnum.ReplacementBibNumber)
			{ }

			/// <summary>
			/// Display prefers the entry's own bib and falls back to the race number, whereas
			/// searching uses the combined form, so race 12 with bib "A7" shows "A7" but is
			/// searched as "12/A7".
			/// </summary>
			public override string RaceNumberForDisplay(EntryEvent entry)
			{
				if (!String.IsNullOrEmpty(entry.BibNumber))
				{
					return entry.BibNumber;
				}
				else if (entry.Entry.RaceNumber.HasValue)
				{
					return entry.Entry.RaceNumber.Value.ToString();
				}
				else
				{
					return String.Empty;
				}
			}

			/// <summary>
			/// No race number gives an empty search key even when a bib is set; a race number
			/// without a bib gives just the number, such as "12".
			/// </summary>
			public override string RaceNumberForSearching(EntryEvent entry)
			{
				string result = String.Empty;
				if (entry.Entry.RaceNumber.HasValue)
				{
					result = entry.Entry.RaceNumber.Value.ToString();
					if (!String.IsNullOrEmpty(entry.BibNumber))
					{
						result += "/" + entry.BibNumber;
					}
				}
				return result;
			}

			public override bool UseEntryEventBibNumber
			{
				get { return true; }
			}
		}

		public class AdditionalBibNumber : RaceNumberType
		{
			public AdditionalBibNumber()
				: base(RaceNumberTypeEnum.AdditionalBibNumber)
			{ }

			public override string RaceNumberForDisplay(EntryEvent entry)
			{
				string result = String.Empty;
				if (entry.Entry.RaceNumber.HasValue)
				{
					result = entry.Entry.RaceNumber.Value.ToString();
					if (!String.IsNullOrEmpty(entry.BibNumber))
					{
						result += "/" + entry.BibNumber;
					}
				}
				return result;
			}

			public override bool UseEntryEventBibNumber
			{
				get { return true; }
			}
		}

		public class Relay : RaceNumberType
		{
			/// <summary>
			/// Joins the team number to the lap text on display and is the split point in
			/// ParseBibNumber, so both sides stay consistent.
			/// </summary>
			private const string TeamNoLapNoSeparator = "-";

			public Relay()
				: base(RaceNumberTypeEnum.Relay)
			{ }

			/// <summary>
			/// Adds a member letter only when the lap config has more than one member per lap: lap
			/// 3, member 2 with two members per lap gives "3B", while one member per lap gives "3".
			/// </summary>
			public static string LapNumberAndMemberNoOnLap(RelayClass relayClass, int lapNumber, int memberNoOnLap)
			{
				string result = lapNumber.ToString();
				if (relayClass.GetLapConfig(lapNumber).MembersPerLap > 1)
				{
					result += Encoding.ASCII.GetString(new byte[] { (byte)(memberNoOnLap + 64) }, 0, 1); // 65 = A, 66 = B etc.
				}
				return result;
			}

			/// <summary>
			/// Reverses the Relay display form: "12" gives team 12 and no lap, "12-3" gives lap 3
			/// and no member, and "12-3b" gives lap 3, member 2, because the letter is upper-cased.
			/// Returns false for a second separator, a non-numeric team, an empty lap part or a
			/// final letter outside A to Z.
			/// </summary>
			public static bool ParseBibNumber(string bibNumber, out int teamNumber, out int? lapNumber, out int? memberNoOnLap)
			{
				if (!bibNumber.Contains(TeamNoLapNoSeparator))
				{
					// Without a separator the whole text must be a team number; on failure
					// TryParse leaves teamNumber at 0.
					bool result = int.TryParse(bibNumber, out teamNumber);
					lapNumber = null;
					memberNoOnLap = null;
					return result;
				}
				else
				{
					string[] parts = bibNumber.Split(TeamNoLapNoSeparator.ToCharArray());
					if (parts.Length != 2 || !int.TryParse(parts[0], out teamNumber) || parts[1].Length == 0)
					{
						// bad input
						teamNumber = -1;
						lapNumber = null;
						memberNoOnLap = null;
						return false;
					}
					else
					{
						int tempInt;
						if (int.TryParse(parts[1], out tempInt))
						{
							// all Lap
							lapNumber = tempInt;
							memberNoOnLap = null;
							return true;
						}
						else
						{
							// relay member on lap included
							if (int.TryParse(parts[1].Substring(0, parts[1].Length - 1), out tempInt))
							{
								// Reached only when the text before the last character is numeric;
								// a lap part that is just a letter, as in "12-B", fails that parse
								// and returns false below.
								lapNumber = tempInt;
								char lapMemberNo = parts[1].Substring(parts[1].Length - 1).ToUpper()[0];
								if (lapMemberNo >= 65 && lapMemberNo <= 90) // A to Z
								{
									memberNoOnLap = lapMemberNo - 64;
									return true;
								}
								else
								{
									memberNoOnLap = null;
									return false;
								}
							}
							else
							{
								lapNumber = null;
								memberNoOnLap = null;
								return false;
							}
						}
					}
				}
			}

			/// <summary>
			/// Needs entry.RelayTeam and its RelayClass lap config; team 5 on lap 2 with one member
			/// per lap displays "5-2".
			/// </summary>
			public override string RaceNumberForDisplay(EntryEvent entry)
			{
				return entry.RelayTeam.RaceNumber.ToString() + TeamNoLapNoSeparator +
					LapNumberAndMemberNoOnLap(entry.RelayTeam.RelayClass, entry.RelayLapNumber, entry.RelayMemberNoOnLap);
			}
		}

		public class CompetitorBibNumber : RaceNumberType
		{
			public CompetitorBibNumber()
				: base(RaceNumberTypeEnum.CompetitorBibNumber)
			{
			}

			/// <summary>
			/// Builds the text from every competitor's BibNumber, with "/" as the separator.
			/// </summary>
			public override string RaceNumberForDisplay(EntryEvent entry)
			{
				return CommonFunctions.GenericJoin("/", entry.Entry.Competitors, competitor => competitor.BibNumber);
			}

			public override bool UseCompetitorBibNumber
			{
				get { return true; }
			}
		}

		public enum RaceNumberTypeEnum
		{
			RaceNumber,
			ReplacementBibNumber,
			AdditionalBibNumber,
			Relay,
			CompetitorBibNumber
		}

		/// <summary>
		/// Creates an instance of each non-abstract nested subclass until one carries the requested
		/// value; no match returns null. Each call builds new objects.
		/// </summary>
		public static RaceNumberType GetRaceNumberType(RaceNumberTypeEnum raceNumberType)
		{
			foreach (Type type in typeof(RaceNumberType).GetNestedTypes())
			{
				if (!type.IsAbstract && type.IsSubclassOf(typeof(RaceNumberType)))
				{
					RaceNumberType newInstance = Activator.CreateInstance(type) as RaceNumberType;
					if (newInstance.raceNumberType == raceNumberType)
					{
						return newInstance;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Private, so only classes nested inside RaceNumberType can derive from it.
		/// </summary>
		private RaceNumberType(RaceNumberTypeEnum raceNumberType)
		{
			this.raceNumberType = raceNumberType;
		}
	}
}
