/*
 * Builds the text label for a competitive bitmask and works out which competitive flags an event's
 * configuration supports. ApplicableToEvent collects flags from the event's settings, and
 * CompetitiveLabel turns a stored mask back into text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase {
	public static class CompetitiveHelper {

		/// <summary>
		/// Every bit is set. CompetitiveLabel treats this as competitive everywhere, so its label
		/// is empty.
		/// </summary>
		public const ushort CompetitiveAll = 0xffff;

		public static string CompetitiveLabel(ushort value) {

			if (value == (ushort)0) {

				return "n/c";
			}

			if (value == CompetitiveAll) { 
			
				return ""; 
			}

			List<string> flags = new List<string>();

			// Each enum member whose bits overlap the mask adds its formatted name. If the mask's
			// bits match no member, the list stays empty and the result is just the prefix.
			foreach (CompetitiveFlags flag in Enum.GetValues(typeof(CompetitiveFlags))) {

				if (((ushort)flag & value) > (ushort)0) {

					flags.Add(CommonFunctions.FormatEnumName(flag.ToString()));
				}
			}

			string retVal = "Competitive only in: ";

			// Example: three names A, B, C give "A, B & C", while two give "A & B".
			if (flags.Count <= 2) { 

				retVal += String.Join(" & ", flags.ToArray()); 
			}
			else { 

				string lastFlagImportant = flags[flags.Count - 1]; 

				flags.RemoveAt(flags.Count - 1); 

				retVal += String.Join(", ", flags.ToArray()) + " & " + lastFlagImportant; 
			}

			return retVal;
		}

		public static CompetitiveFlags ApplicableToEvent(Event eventObj) {

			CompetitiveFlags retVal = (CompetitiveFlags)0;

			// All event are competive in the event anyway

			retVal |= CompetitiveFlags.Results;

			if (eventObj.CombinedEventStartTimeCalculatorConfig != null) {

				// If there is a 'Finals' course class then the start times have been gererated for the event

				foreach (CombinedEventStartCalculatorConfig.CourseClass courseOptions in eventObj.CombinedEventStartTimeCalculatorConfig.CourseClass) {

					if (courseOptions.Item is CombinedEventStartCalculatorConfig.Finals) {

						retVal |= CompetitiveFlags.FinalsCalculatedStarts;

						break;
					}
				}
			}

			if (!String.IsNullOrEmpty(eventObj.SeriesName)) {

				retVal |= CompetitiveFlags.Series;
			}

			if (!String.IsNullOrEmpty(eventObj.InterClubConfigRaw)) {

				retVal |= CompetitiveFlags.InterClub;
			}

			return retVal;
		}
	}
}
