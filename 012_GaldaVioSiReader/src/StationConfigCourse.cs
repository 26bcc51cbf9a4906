/*
 * Describes a station by an optional mode and an optional control code, and every constructor sets
 * at least one of them. Plain equality and the hash need both parts to agree. EqualsCourseMatch is
 * looser: a side with a missing part matches on the part both sides have, and it can optionally
 * treat a start or finish trigger as the same as a normal start or finish. ToString builds a label
 * from the mode name and the code.
 */
using System;
using System.Text;
using GaldaVio.Base;

namespace GaldaVio.Base
{
	public class StationConfigCourse
	{
		public static bool operator ==(StationConfigCourse x, StationConfigCourse y)
		{
			// If both are null, or both are same instance, return true.
			if (object.ReferenceEquals(x, y))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)x == null) || ((object)y == null))
			{
				return false;
			}

			return x.Equals(y);
		}
		public static bool operator !=(StationConfigCourse x, StationConfigCourse y)
		{
			return !(x == y);
		}

		private StationMode? stationMode;
		private Int32? controlCode;

		public StationConfigCourse(StationMode stationMode)
		{
			this.stationMode = stationMode;
		}

		public StationConfigCourse(Int32 controlCode)
		{
			this.controlCode = controlCode;
		}

		public StationConfigCourse(StationMode stationMode, Int32 controlCode)
		{
			this.stationMode = stationMode;
			this.controlCode = controlCode;
		}

		public override Boolean Equals(Object obj)
		{
			if (obj is StationConfigCourse)
			{
				return Equals((StationConfigCourse)obj);
			}
			else
			{
				return base.Equals(obj);
			}
		}

		public Boolean Equals(StationConfigCourse other)
		{
			return ( (StationMode == other.StationMode) && (ControlCode == other.ControlCode) );
		}

		/// <summary>
		/// Checks run from strictest to loosest and return on the first match. The flag only widens
		/// the start and finish pairs, and it works in both directions.
		/// </summary>
		public Boolean EqualsCourseMatch(StationConfigCourse other, Boolean allowTriggerMatchNormal=false)
		{
			if (this.Equals(other))
			{
				return true;
			}
			// With both codes present the codes must agree, so Start 1 matches StartTrigger 1 but
			// not StartTrigger 2.
			if ( (allowTriggerMatchNormal) &&
				((other.ControlCode.HasValue && this.ControlCode.HasValue)) )
			{
				if ( (other.ControlCode.Value == this.ControlCode.Value) &&
					(this.StationMode == Base.StationMode.StartTrigger) &&
					(other.StationMode == Base.StationMode.Start) )
				{
					return true;
				}
				if ( (other.ControlCode.Value == this.ControlCode.Value) &&
					(this.StationMode == Base.StationMode.FinishTrigger) &&
					(other.StationMode == Base.StationMode.Finish) )
				{
					return true;
				}
				if ( (other.ControlCode.Value == this.ControlCode.Value) &&
					(this.StationMode == Base.StationMode.Start) &&
					(other.StationMode == Base.StationMode.StartTrigger) )
				{
					return true;
				}
				if ( (other.ControlCode.Value == this.ControlCode.Value) &&
					(this.StationMode == Base.StationMode.Finish) &&
					(other.StationMode == Base.StationMode.FinishTrigger) )
				{
					return true;
				}
			}
			// A missing code on either side makes the code irrelevant, so Finish with no code
			// matches Finish 5.
			if ( ((other.ControlCode == null) || (this.ControlCode == null)) &&
				(other.StationMode.HasValue && this.StationMode.HasValue) )
			{
				if (other.StationMode.Value == this.StationMode.Value)
				{
					return true;
				}
				if (allowTriggerMatchNormal)
				{
					if ((this.StationMode.Value == Base.StationMode.StartTrigger) &&
					    (other.StationMode == Base.StationMode.Start))
					{
						return true;
					}
					if ((this.StationMode.Value == Base.StationMode.FinishTrigger) &&
					    (other.StationMode == Base.StationMode.Finish))
					{
						return true;
					}
					if ((this.StationMode.Value == Base.StationMode.Start) &&
					    (other.StationMode == Base.StationMode.StartTrigger))
					{
						return true;
					}
					if ((this.StationMode.Value == Base.StationMode.Finish) &&
					    (other.StationMode == Base.StationMode.FinishTrigger))
					{
						return true;
					}
				}
			}
			// Here only the codes are compared, so Control 31 matches an entry that holds just the
			// code 31.
			if ( ((other.StationMode == null) || (this.StationMode == null)) &&
				(other.ControlCode != null && (this.ControlCode != null)) )
			{
				if (other.ControlCode.Value == this.ControlCode.Value)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Combines only the parts that are set. The final branch reads controlCode.Value, which
		/// depends on every constructor setting at least one part.
		/// </summary>
		public override Int32 GetHashCode()
		{
			if (stationMode.HasValue && controlCode.HasValue)
			{
				return stationMode.Value.GetHashCode() ^ controlCode.Value.GetHashCode();
			}
			else if (stationMode.HasValue)
			{
				return stationMode.Value.GetHashCode();
			}
			else
			{
				return controlCode.Value.GetHashCode();
			}
		}

		public StationMode? StationMode
		{
			get { return stationMode; }
		}
		public Int32? ControlCode
		{
			get { return controlCode; }
		}

		public override string ToString()
		{
			return ToString(false);
		}
		public string ToString(Boolean alwaysShowMode, Boolean shortMode=false)
		{
			var sb = new StringBuilder();
			Boolean stationModeDisplayed = false;
			if (this.StationMode.HasValue)
			{
				// A Control mode with a code is hidden unless alwaysShowMode is set, so it prints
				// just the number, such as 31.
				if ( alwaysShowMode ||
					( (!this.ControlCode.HasValue) ||
						(this.StationMode.Value != Base.StationMode.Control) ) )
				{
					if (shortMode)
					{
						sb.Append(StationModeConstants.GetStationModeShort(this.StationMode.Value));
					}
					else
					{
						sb.Append(CommonFunctions.FormatEnumName(StationModeConstants.GetStationModeName(this.StationMode.Value)));
					}
					stationModeDisplayed = true;
				}
			}
			if (this.ControlCode.HasValue)
			{
				if (stationModeDisplayed)
				{
					sb.Append(" ");
					if (! shortMode)
					{
						sb.Append("(");
					}
				}
				// For Siac stations, a code that names a SiacFunctionCodes member prints as that
				// member's formatted name instead of the number.
				if ( (this.StationMode.HasValue) &&
					(this.StationMode.Value == Base.StationMode.Siac) &&
					(Enum.IsDefined(typeof(SiacFunctionCodes), this.ControlCode.Value)) )
				{
					sb.Append(CommonFunctions.FormatEnumName(((SiacFunctionCodes)this.ControlCode.Value).ToString()));
				}
				else
				{
					sb.Append(this.ControlCode.Value.ToString());
				}
				// In long form the code sits in brackets after the mode, as the mode name followed
				// by (1). Short form gives the short mode, a space and 1.
				if ( (stationModeDisplayed) && (! shortMode) )
				{
					sb.Append(")");
				}
			}
			return sb.ToString();
		}
	}
}
