/*
 * Models the membership schemes a competitor's number can belong to, as one abstract base with a
 * nested subclass for each MembershipTypeEnum value. Each subclass passes its enum value to the
 * base constructor and overrides only the properties and number handling that differ from the
 * defaults. GetMembershipType maps an enum value to a fresh instance by reflecting over the nested
 * types. Equality and hashing use only that enum value, so separately created instances of the
 * same scheme compare equal.
 */
using System;

using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public abstract class MembershipType
	{
		/// <summary>
		/// The only state here; it decides Equals, GetHashCode, the default Name and
		/// MembershipNumberName, and which subclass GetMembershipType returns.
		/// </summary>
		private MembershipTypeEnum membershipType;

		public MembershipType(MembershipTypeEnum membershipType)
		{
			this.membershipType = membershipType;
		}

		public virtual string Name
		{
			get { return CommonFunctions.FormatEnumName(membershipType.ToString()); }
		}

		public override string ToString()
		{
			return Name;
		}

		public MembershipTypeEnum MembershipTypeValue
		{
			get { return membershipType; }
		}

		/// <summary>
		/// An argument of any other type falls through to the reference comparison in
		/// object.Equals, so it compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is MembershipType)
			{
				return Equals(obj as MembershipType);
			}
			return base.Equals(obj);
		}

		public bool Equals(MembershipType other)
		{
			return membershipType == other.membershipType;
		}

		public override int GetHashCode()
		{
			return ((int)membershipType).GetHashCode();
		}

		public virtual string MembershipNumberName
		{
			get { return CommonFunctions.FormatEnumName(membershipType.ToString()) + " Number"; }
		}

		public virtual bool MembershipNumberRequired
		{
			get
			{
				return false;
			}
		}

		public virtual bool SupportsMembershipLevels
		{
			get
			{
				return false;
			}
		}

		public virtual bool MembershipCheckShowTotals
		{
			get
			{
				return false;
			}
		}

		public abstract string DefaultCountry { get; }

		public virtual bool NeedClubTypeWithIds
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The reference check comes first, so two nulls are equal; a single null is unequal, and
		/// only then is the enum value compared through Equals.
		/// </summary>
		public static bool operator ==(MembershipType x, MembershipType y)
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

		public static bool operator !=(MembershipType x, MembershipType y)
		{
			return !(x == y);
		}

		/// <summary>
		/// The base passes the raw number through unchanged; BMBO overrides it.
		/// </summary>
		public virtual string FormatMembershipNumberForSearch(string membershipNumberRaw)
		{
			return membershipNumberRaw;
		}

		/// <summary>
		/// The base returns an empty string, meaning no level; BMBO reads the letter after a
		/// trailing slash.
		/// </summary>
		public virtual string GetMembershipLevelFromMembershipNumber(string membershipNumber)
		{
			return String.Empty;
		}

		public enum MembershipTypeEnum
		{
			BOF,
			BMBO,
			Membership,
			IOF,
			League,
			FRA,
			Australia,
			EWS
		}

		public class BOF : MembershipType
		{
			public BOF()
				: base(MembershipTypeEnum.BOF)
			{}

			public override string Name
			{
				get { return "British Orienteering"; }
			}

			public override string DefaultCountry
			{
				get { return "GBR"; }
			}

			public override bool MembershipCheckShowTotals
			{
				get
				{
					return true;
				}
			}
		}

		public class League : MembershipType
		{
			public League()
				: base(MembershipTypeEnum.League)
			{}

			public override string DefaultCountry
			{
				get { return null; }
			}
		}

		public class Membership : MembershipType
		{
			public Membership()
				: base(MembershipTypeEnum.Membership)
			{}

			public override string DefaultCountry
			{
				get { return null; }
			}
		}

		public class BMBO : MembershipType
		{
			/// <summary>
			/// Minimum width that a number without MTB is left-padded to; longer numbers are
			/// neither padded nor cut.
			/// </summary>
			private const int NumberOfDigits = 6;

			public BMBO()
				: base(MembershipTypeEnum.BMBO)
			{}

			public override bool MembershipNumberRequired
			{
				get
				{
					return true;
				}
			}

			public override bool SupportsMembershipLevels
			{
				get
				{
					return true;
				}
			}

			public override bool MembershipCheckShowTotals
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// A trailing "/X" level letter is first removed; numbers not containing MTB are then
			/// zero-padded to six digits and prefixed, e.g. 1234 becomes MTB001234.
			/// </summary>
			public override string FormatMembershipNumberForSearch(string membershipNumberRaw)
			{
				string result = base.FormatMembershipNumberForSearch(membershipNumberRaw);
				// strip off SIAC shared tag id e.g. 0103MTB1234567/C goes to 0103MTB1234567
				if (result.Length > 2 && result.Substring(result.Length - 2, 1) == "/")
				{
					result = result.Substring(0, result.Length - 2);
				}
				// Trace: "1234/C" loses "/C" above, has no MTB, is padded to "001234" and returns
				// "MTB001234"; "0103MTB1234567/C" already contains MTB and only loses the suffix.
				if (!result.Contains("MTB"))
				{
					// The suffix is stripped before padding, so the slash and the level letter
					// never count toward the six digits.
					while (result.Length < NumberOfDigits)
					{
						result = "0" + result;
					}
					result = "MTB" + result;
				}
				return result;
			}

			public override string GetMembershipLevelFromMembershipNumber(string membershipNumber)
			{
				// Starts from the base empty string, so a number without a single letter after a
				// final slash, such as "MTB123456", yields an empty level.
				string result = base.GetMembershipLevelFromMembershipNumber(membershipNumber);
				// the level is stored as a single letter after a slash, e.g. MTB123456/C
				if (membershipNumber.Length > 2 && membershipNumber.Substring(membershipNumber.Length - 2, 1) == "/")
				{
					result = membershipNumber.Substring(membershipNumber.Length - 1, 1);
				}
				return result;
			}

			public override string DefaultCountry
			{
				get { return "GBR"; }
			}
		}

		public class FRA : MembershipType
		{
			public FRA()
				: base(MembershipTypeEnum.FRA)
			{ }

			public override string DefaultCountry
			{
				get { return "GBR"; }
			}
		}

		public class IOF : MembershipType
		{
			public IOF()
				: base(MembershipTypeEnum.IOF)
			{ }

			public override string MembershipNumberName
			{
				get { return "IOF World Ranking ID"; }
			}

			public override string DefaultCountry
			{
				get { return null; }
			}

			public override bool NeedClubTypeWithIds
			{
				get { return true; }
			}

		}

		public class Australia : MembershipType
		{
			public Australia()
				: base(MembershipTypeEnum.Australia)
			{ }

			public override string Name
			{
				get { return "Orienteering Australia"; }
			}

			public override string DefaultCountry
			{
				get { return "AUS"; }
			}

			public override bool NeedClubTypeWithIds
			{
				get { return true; }
			}
		}

		public class EWS : MembershipType
		{
			public EWS()
				: base(MembershipTypeEnum.EWS)
			{ }

			public override string DefaultCountry
			{
				get { return null; }
			}

		}

		/// <summary>
		/// Instantiates each non-abstract nested subclass in turn and returns the first whose enum
		/// value matches. Every call builds new objects, and an enum value with no subclass yields
		/// null. The nested enum is skipped because it does not derive from MembershipType.
		/// </summary>
		public static MembershipType GetMembershipType(MembershipTypeEnum membershipType)
		{
			foreach (Type type in typeof(MembershipType).GetNestedTypes())
			{
				if (!type.IsAbstract && type.IsSubclassOf(typeof(MembershipType)))
				{
					MembershipType newInstance = (Activator.CreateInstance(type) as MembershipType);
					if (newInstance.membershipType == membershipType)
					{
						return newInstance;
					}
				}
			}
			return null;
		}
	}
}
