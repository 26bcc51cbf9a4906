/*
 * Turns disqualification reasons into the short text shown for a result, using either an optional
 * configuration or built-in orienteering rules. StandardCodeToString gives the default code text,
 * which the configuration can replace or upper-case. DisqReasonToString joins reasons from every
 * split and cuts the text to 100 characters; with no configuration it hands off to a calculator
 * that merges runs of missed controls and decides whether to show the runner as retired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase.DisqReasonConfig;

namespace GaldaVio.SiTimingBase
{
	public static class DisqReasonHelper
	{
		/// <summary>
		/// Any code outside the four handled cases falls through to the exception.
		/// </summary>
		public static string StandardCodeToString(DisqReasonConfig.StandardCode standardCode)
		{
			switch(standardCode)
			{
				case StandardCode.DidNotFinish: return "dnf";
				case StandardCode.DidNotStart: return "dns";
				case StandardCode.ManualDisqualify: return "dsq";
				case StandardCode.TimedOut: return "t/o";
			}
			throw new InvalidOperationException("Unknown standard disqualify code: " + standardCode.ToString());
		}

		/// <summary>
		/// With no configuration, only the did-not-finish code changes, to "rtd". With a
		/// configuration, the first entry whose code matches replaces the default text, and
		/// CapsLock upper-cases the result whether or not it was replaced.
		/// </summary>
		public static string StandardCodeToString(DisqReasonConfig.DisqReasonConfig disqReasonConfig, DisqReasonConfig.StandardCode standardCode)
		{
			string retVal = StandardCodeToString(standardCode);
			if (disqReasonConfig == null)
			{
				switch(standardCode)
				{
					case DisqReasonConfig.StandardCode.DidNotFinish:
						retVal = "rtd";
						break;
				}
			}
			else
			{
				if (disqReasonConfig.StandardCode != null)
				{
					foreach (DisqReasonConfig.DisqReasonConfigStandardCode item in disqReasonConfig.StandardCode)
					{
						if (item.StandardCode == standardCode)
						{
							retVal = item.Reason;
							break;
						}
					}
				}
				if (disqReasonConfig.CapsLock)
				{
					retVal = retVal.ToUpper();
				}
			}
			return retVal;
		}

		/// <summary>
		/// Builds a new configuration on each read, with upper-casing on and did-not-finish
		/// collapsing on.
		/// </summary>
		public static DisqReasonConfig.DisqReasonConfig StandardDNFOnly
		{
			get
			{
				return new DisqReasonConfig.DisqReasonConfig()
				{
					CapsLock = true,
					DidNotFinish = true,
				};
			}
		}

		private const int MaxDisqLength = 100;

		public static string DisqReasonToString(DisqReasonConfig.DisqReasonConfig disqReasonConfig, CalculatedResult.SplitPublic[] splitsForResult)
		{
			string retVal;
			// The null configuration is passed on to the calculator, so its did-not-finish text
			// comes out as "rtd".
			if (disqReasonConfig == null)
			{
				retVal = OrienteeringDisqReasonCalculator.Calculate(disqReasonConfig, splitsForResult);
			}
			else
			{
				List<string> reasons = new List<string>();
				bool foundReasonForDNF = false;
				foreach (CalculatedResult.SplitPublic split in splitsForResult)
				{
					foreach (CalculatedResult.DisqReason item in split.DisqReasons)
					{
						// With DidNotFinish set, every DNF-equivalent reason collapses into a
						// single DNF code added after the other reasons.
						if (disqReasonConfig.DidNotFinish && item.ReasonEquatesToDNF)
						{
							foundReasonForDNF = true;
						}
						else
						{
							if (item.StandardCode.HasValue)
							{
								reasons.Add(StandardCodeToString(disqReasonConfig, item.StandardCode.Value));
							}
							else
							{
								reasons.Add(item.ReasonString);
							}
						}
					}
				}
				if (foundReasonForDNF)
				{
					reasons.Add(StandardCodeToString(disqReasonConfig, GaldaVio.SiTimingBase.DisqReasonConfig.StandardCode.DidNotFinish));
				}
				// In this mode only the first reason is shown. For example, reasons "x" plus a
				// DNF-equivalent reason give ["x", "dnf"] and display "x"; a DNF-equivalent reason
				// alone gives "dnf".
				if (disqReasonConfig.DidNotFinish && reasons.Count > 0)
				{
					retVal = reasons[0];
				}
				else
				{
					retVal = string.Join(" ", reasons.ToArray());
				}
				if (disqReasonConfig.CapsLock)
				{
					retVal = retVal.ToUpper();
				}
			}
			if (retVal.Length > MaxDisqLength)
			{
				retVal = retVal.Substring(0, MaxDisqLength);
			}
			return retVal;
		}

		private class OrienteeringDisqReasonCalculator
		{
			private OrienteeringDisqReasonCalculator()
			{ }

			private const int ControlsMissedBeforeFinishRetired = 3;
			private const int ControlsMissedMinimumForPercentage = 3;
			private const int ControlsMissedPercentageRetired = 25;

			/// <summary>
			/// reasonsDisplayAll keeps every reason, while reasonsDisplayNotDNF leaves out
			/// DNF-equivalent ones; Calculate picks one list depending on whether the runner counts
			/// as retired.
			/// </summary>
			private List<string> reasonsDisplayNotDNF = new List<string>();
			private List<string> reasonsDisplayAll = new List<string>();

			private void AddReason(string reason, bool reasonEquatesToDNF)
			{
				this.reasonsDisplayAll.Add(reason);
				if (!reasonEquatesToDNF)
				{
					this.reasonsDisplayNotDNF.Add(reason);
				}
			}

			/// <summary>
			/// Turns a run of consecutive missed controls into one reason: "m" plus the number for
			/// a single control, or "m" first "-" last for several. It then clears the list so a
			/// new run can start.
			/// </summary>
			private void AddMissed(List<CourseControl> missedControlNos)
			{
				if (missedControlNos.Count > 0)
				{
					if (missedControlNos.Count == 1)
					{
						this.AddReason("m" + missedControlNos[0].NumberForDisqReason, true);
					}
					else
					{
						// teams can't really miss all controls in a free order class
						this.AddReason("m" + missedControlNos[0].NumberForDisqReason + "-" + missedControlNos[missedControlNos.Count - 1].NumberForDisqReason, true);
					}
					missedControlNos.Clear();
				}
			}

			public static string Calculate(DisqReasonConfig.DisqReasonConfig disqReasonConfig, CalculatedResult.SplitPublic[] splits)
			{
				OrienteeringDisqReasonCalculator calculator = new OrienteeringDisqReasonCalculator();

				bool retired = false;
				int controlsFiveAndUpMarkedMissed = 0;
				int controlsFiveAndUpTotal = 0;
				List<CourseControl> missedControls = new List<CourseControl>();

				for (int i = 0; i < splits.Length; i++)
				{
					// The total counts only fixed-order course controls and becomes the divisor in
					// the percentage test below.
					if (splits[i].CourseControl != null && !splits[i].CourseControl.ControlType.HasFlag(ControlType.FreeOrder))
					{
						controlsFiveAndUpTotal++;
					}
					foreach (CalculatedResult.DisqReason reason in splits[i].DisqReasons)
					{
						// Reasons with no control, or with a free-order control, are kept word for
						// word instead of being merged into runs.
						if (reason.Control == null || (reason.Control.ControlType & ControlType.FreeOrder) > 0)
						{
							calculator.AddReason(reason.ReasonString, reason.ReasonEquatesToDNF);
						}
						else
						{
							controlsFiveAndUpMarkedMissed++;
							if (reason.Control.Number == CourseControl.FinishControlNumber)
							{
								retired = true;
							}
							bool shouldJoinWithNext = false;
							if (i < splits.Length - 1)
							{
								// Joining happens only when the next split has no course control,
								// is not suppressed, has a different or no control master, and
								// this control does not continue the current run.
								if (splits[i + 1].CourseControl == null && !splits[i + 1].SuppressSplit && !OrienteeringDisqReasonCalculator.PreviousControlWasMissed(missedControls, reason.Control))
								{
									if (splits[i + 1].ControlMaster == null || splits[i + 1].ControlMaster != splits[i].ControlMaster)
									{
										shouldJoinWithNext = true;
									}
								}
							}
							if (shouldJoinWithNext)
							{
								// need to force it to generate a seperate string, and show missed controls, regardless of whether previous control was missed
								calculator.AddMissed(missedControls);
								calculator.AddReason("w" + reason.Control.NumberForDisqReason, true);
							}
							else
							{
								// A control that does not directly follow the last pending missed
								// control starts a new run, so the pending run is written out
								// first.
								if ( ! OrienteeringDisqReasonCalculator.PreviousControlWasMissed(missedControls, reason.Control))
								{
									calculator.AddMissed(missedControls);
								}
								missedControls.Add(reason.Control);
							}
						}
					}
					// Reaching the finish just after a run of three or more missed controls also
					// marks the runner as retired.
					if (splits[i].CourseControl != null && splits[i].CourseControl.Number == CourseControl.FinishControlNumber && OrienteeringDisqReasonCalculator.PreviousControlWasMissed(missedControls, splits[i].CourseControl)
						&& missedControls.Count >= ControlsMissedBeforeFinishRetired)
					{
						retired = true;
					}
				}
				calculator.AddMissed(missedControls);
				// Multiplying by MaxDisqLength (100) gives a whole-number percentage. For example,
				// 4 missed of 12 gives 400/12 = 33, which is at least 25, so retired; 3 of 13
				// gives 300/13 = 23, not retired; 2 missed never qualifies.
				if (controlsFiveAndUpMarkedMissed >= ControlsMissedMinimumForPercentage && ((MaxDisqLength * controlsFiveAndUpMarkedMissed) / controlsFiveAndUpTotal) >= ControlsMissedPercentageRetired)
				{
					retired = true;
				}
				if (retired)
				{
					// When retired, DNF-equivalent reasons such as the merged missed-control runs
					// are dropped, and the DNF text is added at the end.
					calculator.reasonsDisplayNotDNF.Add(StandardCodeToString(disqReasonConfig, StandardCode.DidNotFinish));
					return string.Join(" ", calculator.reasonsDisplayNotDNF.ToArray());
				}
				else
				{
					return string.Join(" ", calculator.reasonsDisplayAll.ToArray());
				}
			}

			/// <summary>
			/// Finds the control just before thisControl in its course variant's order (null if it
			/// is the first) and checks whether it is the last control in the pending run.
			/// </summary>
			private static bool PreviousControlWasMissed(List<CourseControl> missedControls, CourseControl thisControl)
			{
				if (missedControls.Count == 0)
				{
					return false;
				}
				else
				{
					CourseControl previousControl = null;
					foreach (var item in thisControl.CourseVariant.Controls)
					{
						if (item == thisControl)
						{
							break;
						}
						previousControl = item;
					}
					return missedControls[missedControls.Count - 1] == previousControl;
				}
			}
		}
	}
}
