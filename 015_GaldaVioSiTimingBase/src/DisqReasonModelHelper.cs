/*
 * Turns a result's split disqualification reasons into one display string, chosen by
 * DisqReasonModel. The two DNF models reduce them to a single control reason or "dnf" and
 * upper-case it, while other models join OrienteeringDisqReasonCalculator's codes with spaces. The
 * string is then cut to MaxDisqLength characters.
 */
using System;
using System.Linq;

namespace GaldaVio.SiTimingBase {
	public static class DisqReasonModelHelper {
		public const int MaxDisqLength = 100;

		public static bool CapsLock(DisqReasonModel disqReasonModel) {
			return (disqReasonModel == DisqReasonModel.DNFOnly ||
					disqReasonModel == DisqReasonModel.DNFOnlyIncludeDNS);
		}

		public static bool IncludeDNS(DisqReasonModel disqReasonModel) {
			return disqReasonModel == DisqReasonModel.DNFOnlyIncludeDNS;
		}

		public static string DisqReasonToString(DisqReasonModel disqReasonModel, CalculatedResult.SplitPublic[] splitsForResult) {
			string result;

			if (disqReasonModel == DisqReasonModel.DNFOnly || disqReasonModel == DisqReasonModel.DNFOnlyIncludeDNS) {
				// Control reason or DNF
				result = string.Empty;
				bool anyDNFdisqreasons = false;

				foreach (CalculatedResult.SplitPublic split in splitsForResult) {
					foreach (CalculatedResult.DisqReason disqReason in split.DisqReasons) {
						if (disqReason.ReasonEquatesToDNF) {
							anyDNFdisqreasons = true;
						} else {
							// Take the first non-DNF reason of this split.
							result = disqReason.ReasonString;
							// The break leaves only this split's loop, so a later split with a
							// non-DNF reason overwrites the result.
							break;
						}
					}
				}
				if (String.IsNullOrEmpty(result) && anyDNFdisqreasons) {
					result = "dnf";
				}
			} else {
				// Get all control reasons in the style "m1-3 w4"
				result = string.Join(" ", new OrienteeringDisqReasonCalculator(splitsForResult).ReasonsDisplay);
			}
			
			result = result.Substring(0, (MaxDisqLength > result.Length) ? result.Length : MaxDisqLength);
			
			if (CapsLock(disqReasonModel)) {
				// This turns the "dnf" fallback into "DNF".
				result = result.ToUpper();
			}
			return result;
		}
	}
}
