/*
 * Holds a chosen interim result point together with validated, exclude-not-reached and mass-start
 * flags. A null visit stands for Latest until ResolveLatest replaces it with a concrete visit for
 * a given course. Public creation sets only the visit and the validated flag; the other two flags
 * vary only through ResolveLatest and CopyExceptInterimResultVisit. Equality and hashing cover all
 * four values and read the visit field directly, so an unresolved Latest instance can still be
 * compared.
 */
using System;
using System.Text;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Describes Interim Result options at the point in time.
	/// This is not to be instantiated as a field in anything serialisable.
	/// </summary>
	public class InterimResultSettings
	{
		/// <summary>
		/// Null means Latest, and the ControlMasterInterimResultVisit property throws while it is
		/// null.
		/// </summary>
		private ControlMasterInterimResultVisit controlMasterInterimResultVisit;
		private Boolean validated;
		private Boolean excludeThoseNotReached;
		private Boolean massStartMode;

		public static Boolean operator ==(InterimResultSettings x, InterimResultSettings y)
		{
			if (Object.ReferenceEquals(x, y))
			{
				return true;
			}
			if (((Object)x) == null || ((Object)y) == null)
			{
				return false;
			}
			return x.Equals(y);
		}

		public static Boolean operator !=(InterimResultSettings x, InterimResultSettings y)
		{
			return !(x == y);
		}

		public static InterimResultSettings CreateForCommentary(ControlMasterInterimResultVisit interimResultVisit)
		{
			return new InterimResultSettings(interimResultVisit, false);
		}

		/// <summary>
		/// For Latest, walks the course's visits from last to first and returns the first one that
		/// some entry with result data has reached. It falls back to the earliest visit, or returns
		/// null if there are none; with visits A, B and C and nobody past B, it returns B. Trial
		/// settings never exclude those not reached, and they use mass-start mode when the start
		/// has Mass precedence, or ClassMass for a Class. A specific selection is returned only if
		/// its visit is still listed.
		/// </summary>
		public static InterimResultSettings ResolveLatest(InterimResultSettings selectionValue, ICourseClass courseClass, EntryEvent[] entries)
		{
			if (selectionValue == null)
			{
				return null;
			}

			if (selectionValue.IsLatest)
			{
				var latest = courseClass.CourseDetails.ControlMasterInterimResultVisits(true);
				for (var i = latest.Length - 1; i >= 0; i--)
				{
					var containsMass = courseClass.CourseDetails.StartContainsPrecedence(TimePrecedence.Mass);
					if (courseClass is Class && courseClass.CourseDetails.StartContainsPrecedence(TimePrecedence.ClassMass))
					{
						containsMass = true;
					}
					var trialSettings = new InterimResultSettings(latest[i], selectionValue.Validated, false, containsMass);
					// The earliest visit is returned without checking any entries.
					if (i == 0)
					{
						return trialSettings;
					}
					foreach (var entry in entries)
					{
						if (entry.GotResultData && entry.ReachedInterim(trialSettings.ControlMasterInterimResultVisit))
						{
							return trialSettings;
						}
					}
				}
				return null;
			}

			var notLatest = courseClass.CourseDetails.ControlMasterInterimResultVisits(false);
			// Checks against the list fetched with false, not the one used for Latest, and matches
			// visits with ==.
			if (Array.Exists(notLatest, delegate(ControlMasterInterimResultVisit findInterimResultVisit) { return findInterimResultVisit == selectionValue.ControlMasterInterimResultVisit; }))
			{
				return selectionValue;
			}
			return null;
		}

		public static InterimResultSettings CopyExceptInterimResultVisit(InterimResultSettings existing, ControlMasterInterimResultVisit newInterimResultVisit)
		{
			return new InterimResultSettings(newInterimResultVisit, existing.Validated, existing.ExcludeThoseNotReached, existing.MassStartMode);
		}

		public static Boolean ShowLastLocation(InterimResultSettings irs, ResultMethod resultMethod)
		{
			switch (resultMethod)
			{
				case ResultMethod.Time:
					// different for live and mass start. if not mass start, transitional times are splits, so s50 is not the last location. if mass start, s50 is the last location.
					// note with mass start nobody has time so only distance gaps will display
					return irs != null && !irs.ExcludeThoseNotReached && irs.MassStartMode;
				case ResultMethod.LiveEventMonitor:
					// if the ExcludeThoseNotReached is checked the last location is always hidden
					return irs == null || !irs.ExcludeThoseNotReached;
			}
			// Any other result method hides the last location.
			return false;
		}

		/// <summary>
		/// Settings made here always exclude those not reached and are never in mass-start mode.
		/// </summary>
		public InterimResultSettings(ControlMasterInterimResultVisit controlMasterInterimResultVisit, Boolean validated)
			: this(controlMasterInterimResultVisit, validated, true, false)
		{
		}

		private InterimResultSettings(ControlMasterInterimResultVisit controlMasterInterimResultVisit, Boolean validated, Boolean excludeThoseNotReached, Boolean massStartMode)
		{
			this.controlMasterInterimResultVisit = controlMasterInterimResultVisit;
			this.validated = validated;
			this.excludeThoseNotReached = excludeThoseNotReached;
			this.massStartMode = massStartMode;
		}

		public Boolean IsLatest
		{
			get
			{
				return controlMasterInterimResultVisit == null;
			}
		}

		public ControlMasterInterimResultVisit ControlMasterInterimResultVisit
		{
			get
			{
				if (IsLatest)
				{
					throw new InvalidOperationException("Cannot get Control Master for Interim Results without resolving Latest!");
				}
				return controlMasterInterimResultVisit;
			}
		}

		public Boolean Validated
		{
			get
			{
				return validated;
			}
		}

		public Boolean ExcludeThoseNotReached
		{
			get
			{
				return excludeThoseNotReached;
			}
		}

		public Boolean MassStartMode
		{
			get
			{
				return massStartMode;
			}
		}

		/// <summary>
		/// An unresolved, unvalidated setting reads "Interim - Latest (NOT Validated)".
		/// </summary>
		public String Legend
		{
			get
			{
				var sb = new StringBuilder();
				sb.Append("Interim - ");
				if (IsLatest)
				{
					sb.Append("Latest");
				}
				else
				{
					sb.Append(ControlMasterInterimResultVisit.Legend);
				}
				sb.Append(" (");
				if (Validated)
				{
					sb.Append("Validated");
				}
				else
				{
					sb.Append("NOT Validated");
				}
				sb.Append(")");

				return sb.ToString();
			}
		}

		public override String ToString()
		{
			return Legend;
		}

		public override Boolean Equals(Object obj)
		{
			if (obj is InterimResultSettings)
			{
				return Equals(obj as InterimResultSettings);
			}
			return base.Equals(obj);
		}

		public Boolean Equals(InterimResultSettings other)
		{
			return this.controlMasterInterimResultVisit == other.controlMasterInterimResultVisit
				&& this.Validated == other.Validated
				&& this.ExcludeThoseNotReached == other.ExcludeThoseNotReached
				&& this.MassStartMode == other.MassStartMode;
		}

		public override Int32 GetHashCode()
		{
			// The visit's hash is mixed in only once it is resolved, since the property throws for
			// Latest.
			Int32 hash = this.Validated.GetHashCode() ^ this.ExcludeThoseNotReached.GetHashCode() ^ this.MassStartMode.GetHashCode();
			if (!IsLatest)
			{
				hash ^= ControlMasterInterimResultVisit.GetHashCode();
			}
			return hash;
		}
	}
}
