using GaldaVio.Data;
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Handles British badges calculation
	/// </summary>
	public class BadgeCalcHelper
	{
		public enum BadgeStandard
		{
			/// <summary>
			/// British championship - level A starts only
			/// </summary>
			Championship,
			Gold,
			Silver,
			Bronze
		}

		public class BadgeStandardClass
		{
			private Class classObj;
			private Dictionary<BadgeStandard, TimeSpan?> badgeStandards;

			/// <summary>
			/// The template to create this one from
			/// </summary>            
			public BadgeStandardClass(BadgeCalcHelper helper, Class classObj, ClassType suffix, TimeSpan baseTime, TimeSpan winnersTime)
			{
				this.classObj = classObj;

				badgeStandards = new Dictionary<BadgeStandard, TimeSpan?>();

				switch (suffix)
				{
					case ClassType.B:
						// B classes have no Gold or Championship. Example: with a 40:00 base,
						// Silver is 50:00 and Bronze is 60:00. Seconds are rounded half away from
						// zero.
						badgeStandards.Add(BadgeStandard.Silver, TimeSpan.FromSeconds(Math.Round(baseTime.TotalSeconds * 1.25f, MidpointRounding.AwayFromZero)));
						badgeStandards.Add(BadgeStandard.Bronze, TimeSpan.FromSeconds(Math.Round(baseTime.TotalSeconds * 1.50f, MidpointRounding.AwayFromZero)));
						break;

					case ClassType.S:
						// S classes get Gold at 1.25, Silver at 1.5 and Bronze at 2 times the
						// base, but no Championship.
						badgeStandards.Add(BadgeStandard.Gold, TimeSpan.FromSeconds(Math.Round(baseTime.TotalSeconds * 1.25f, MidpointRounding.AwayFromZero)));
						badgeStandards.Add(BadgeStandard.Silver, TimeSpan.FromSeconds(Math.Round(baseTime.TotalSeconds * 1.50f, MidpointRounding.AwayFromZero)));
						// Not rounded. The base is already whole seconds, so doubling it stays
						// whole.
						badgeStandards.Add(BadgeStandard.Bronze, TimeSpan.FromSeconds(baseTime.TotalSeconds * 2f));
						break;

					default:
						if (helper.levelA)
						{
							// Championship uses the winner's time, not the averaged base. It
							// applies only when level A was requested, and only for E, L and A
							// types.
							badgeStandards.Add(BadgeStandard.Championship, TimeSpan.FromSeconds(Math.Round(winnersTime.TotalSeconds * 1.25f, MidpointRounding.AwayFromZero)));
						}

						badgeStandards.Add(BadgeStandard.Gold, TimeSpan.FromSeconds(Math.Round(baseTime.TotalSeconds * 1.25f, MidpointRounding.AwayFromZero)));
						badgeStandards.Add(BadgeStandard.Silver, TimeSpan.FromSeconds(Math.Round(baseTime.TotalSeconds * 1.50f, MidpointRounding.AwayFromZero)));
						badgeStandards.Add(BadgeStandard.Bronze, TimeSpan.FromSeconds(baseTime.TotalSeconds * 2f));
						break;
				}
			}

			public Class Class
			{
				get { return classObj; }
			}

			public TimeSpan? GetBadgeTime(BadgeStandard badge)
			{
				if (badgeStandards.ContainsKey(badge))
				{
					return badgeStandards[badge];
				}
				else
				{
					return null;
				}
			}

			public override string ToString()
			{
				return classObj.Name;
			}
		}

		public enum ClassType
		{
			None,
			E,
			L,
			A,
			B,
			S
		};

		// This is used to report errors to static methods etc.
		public delegate void ReportErrorDelegate(string message);

		public static bool EventApplies(Event eventObj)
		{
            // Relays never get badge standards.
            return eventObj.CombinedEvent.GetStandardMembershipType(MembershipTypeHelper.Standard.BritishOrienteering) != null && !eventObj.IsRelay;
        }

		// If this method returns None then the class cannot work out based off it's class name - it may well
		// be overriden with BadgeClassTypeOverride
		public static ClassType ClassTypeDefault(Class classObj)
		{
			CourseClassSortHelper.AgeBased ageBased = CourseClassSortHelper.AgeBased.GetOrienteeringAgeBased(classObj.Name);
            if (ageBased == null)
            {
                // Not a British Orienteering class
                return ClassType.None;
            }
            else
            {
                ClassType type;
                // Classes without a suffix use age alone. Under 17 counts as A, and 17 and over
                // counts as L.
                if (ageBased.Suffix == String.Empty)
                {
                    if (ageBased.Age == null)
                    {
                        // This is probably an open class not using an age and no suffix
                        return ClassType.None;
                    }
                    else if (ageBased.Age.Value < 17)
                    {
                        // These are A classes
                        return ClassType.A;
                    }
                    else
                    {
                        // It's an E or L class - treat it as an L class
                        return ClassType.L;
                    }
                }
                else if (Enum.TryParse<ClassType>(ageBased.Suffix, out type))
                {
                    return type;
                }
                else
                {
                    // Some other suffix
                    return ClassType.None;
                }
            }
		}

		/// <summary>
		/// The type taking into account BadgeClassTypeOverride
		/// </summary>
		public static ClassType ClassTypeToUse(Class classObj)
		{
			ClassType? @override = classObj.BadgeClassTypeOverride;
			// An explicit override always wins, even when it is None.
			return (@override.HasValue) ? classObj.BadgeClassTypeOverride.Value : ClassTypeDefault(classObj);
		}

		/// <summary>
		/// Get badge standards
		/// </summary>
		public static BadgeStandardClass[] GetBadgeStandards(Event eventObj, bool levelA, ReportErrorDelegate reportErrorDelegate)
		{
			return new BadgeCalcHelper(eventObj, levelA, reportErrorDelegate).badgeStandardClasses.ToArray();
		}

        public static bool IsCompetitiveForBadgeCalc(EntryEvent result)
        {
			bool competitive = false;

            // An entry counts only if it is competitive for rankings and at least one competitor
            // has a British Orienteering membership number.
            if (result.GetCompetitive(CompetitiveFlags.Rankings))
            {
				foreach (Competitor runner in result.Entry.Competitors)
				{
                    if (!String.IsNullOrEmpty(runner.GetMembershipNumber(result.Event.CombinedEvent.GetStandardMembershipType(MembershipTypeHelper.Standard.BritishOrienteering))))
                    {
						competitive = true;
						break;
					}
				}
			}

			return competitive;
		}

		/// <summary>
		/// If, for example, the classObj provided is a L14, try and find e.g. a E14 
		/// </summary>
        internal static Class FindClassSameAgeDifferentClassType(IEnumerable<Class> allClasses, string className, ClassType suffixToFind)
        {
			List<Class> classesFound = new List<Class>();

			// Get the age for example "E15" would result in suffix = 'E' and age = 15
			CourseClassSortHelper.AgeBased age = CourseClassSortHelper.AgeBased.GetOrienteeringAgeBased(className);
			if (age != null && age.Age != null)
			{
				foreach (Class classObjLoop in allClasses)
				{
					CourseClassSortHelper.AgeBased ageLoop = CourseClassSortHelper.AgeBased.GetOrienteeringAgeBased(classObjLoop.Name);
					// Gender, age and resolved class type must all match. An override on the
					// candidate class is honoured.
					if (ageLoop != null && ageLoop.Age != null && ageLoop.Gender == age.Gender
							&& ageLoop.Age.Value == age.Age.Value 
							&& ClassTypeToUse(classObjLoop) == suffixToFind)
					{
						// Found it
						classesFound.Add(classObjLoop);
					}
				}
			}
			
			if (classesFound.Count == 0)
			{
				return null;
			}
			else
			{
				// If there are two courses, there is a spare results problem in entering, for example, M21E and M21L - it is
				// allowed by the software as they are eventually of different age classes.
				return classesFound[0];
			}
		}

		private Event eventObj;

		// These are any classes that have results
		private Dictionary<Class, EntryEvent[]> classesToResults;
		private bool levelA;
		
		// These are the badge standard classes that will be used to calculate each one
		private List<BadgeStandardClass> badgeStandardClasses;

        private BadgeCalcHelper(Event eventObj, bool levelA, ReportErrorDelegate reportErrorDelegate)
        {
			this.eventObj = eventObj;
			this.levelA = levelA;
			this.reportErrorDelegate = reportErrorDelegate;

			classesToResults = new Dictionary<Class, EntryEvent[]>();
			badgeStandardClasses = new List<BadgeStandardClass>();

			if (eventObj.CombinedEvent.GetStandardMembershipType(MembershipTypeHelper.Standard.BritishOrienteering) == null)
			{
				throw new InvalidOperationException("Cannot calculate British Orienteering Badge standards when event does not have the British Orienteering membership type.");
			}

			// Only classes with a badge type and at least one result are considered. Result errors
			// go to the callback, not to an exception.
			foreach (Class classObj in Class.GetClassesForEvent(eventObj))
			{
				if (ClassTypeToUse(classObj) != ClassType.None)
				{
					ReturnValueWithErrors<EntryEvent> res = EntryEvent.GetResults(classObj, null, null, null, false, false, false, null, CalcLegPositions.No, false, false, null, false, false, null, false, null, null, CompetitiveFlags.Results, null);

					foreach (string error in res.Errors)
					{
						ReportError(error);
					}

					if (res.ReturnValue.Length > 0)
					{
						classesToResults.Add(classObj, res.ReturnValue);
					}
				}
			}

			// Go through all the class types (but only ones that have results)
			foreach (Class classObj in classesToResults.Keys)
			{
				ClassType suffix = ClassTypeToUse(classObj);

				Class classObjToUse = classObj;
				double? baseTimeMultiplier = null;

				switch (suffix)
				{
					// A, B and E classes use their own results unchanged.
					case ClassType.A: // Do nothing for An
						break;

					case ClassType.L: // If this is an L14 then look for the E14
						Class classObjE = FindClassSameAgeDifferentClassType(classesToResults.Keys, classObj.Name, ClassType.E);
						if (classObjE != null)
						{
							classObjToUse = classObjE;
							// An L or S class borrows the matching E, or L, results and scales
							// them by course length. Example: 5000 m against 6000 m gives a
							// multiplier of 0.8333. If a length is missing it reads as 0, which
							// makes the multiplier 0 or divides by zero.
							baseTimeMultiplier = ((double)GetCourseLengthMetres(classObj) / (double)GetCourseLengthMetres(classObjE));
						}
						break;

					case ClassType.B: // Do nothing for Bn
						break;

					case ClassType.S: 
						// If this is an S14 then look for the E14
						Class classObjS = FindClassSameAgeDifferentClassType(classesToResults.Keys, classObj.Name, ClassType.E);
						if (classObjS != null)
						{
							classObjToUse = classObjS;
							baseTimeMultiplier = ((double)GetCourseLengthMetres(classObj) / (double)GetCourseLengthMetres(classObjS));
						}
                        else
                        {
                            // If this is an S14 but there is no E14 then look for the L14
                            Class classObjL = FindClassSameAgeDifferentClassType(classesToResults.Keys, classObj.Name, ClassType.L);
                            if (classObjL != null)
                            {
                                classObjToUse = classObjL;
                                baseTimeMultiplier = ((double)GetCourseLengthMetres(classObj) / (double)GetCourseLengthMetres(classObjL));
                            } 
                        }                        
						break;
				}

				// A missing course length has already been reported; no standards can be made from it
				if (baseTimeMultiplier != null && (double.IsNaN(baseTimeMultiplier.Value) || double.IsInfinity(baseTimeMultiplier.Value) || baseTimeMultiplier.Value <= 0))
				{
					continue;
				}

				// The classObjToUse is the class that we will use for the template times to create the standard
				// classes. If baseTimeMultiplier is set then that needs to be multiplied by it.

				// Count the competitive runners
				int competitiveRunners = 0;

				// Over 20 - use 3, over 10 use 2, over 0 use 1
				List<TimeSpan> baseTimes = new List<TimeSpan>();

				// Results are assumed to be in finishing order, so the first three valid times
				// taken are the fastest.
				foreach (EntryEvent result in classesToResults[classObjToUse])
				{
                    if (IsCompetitiveForBadgeCalc(result))
                    {
						competitiveRunners++;

						if (!result.Result.Disq && result.Result.TotalTime != null)
						{
							// Add the top three times if there are any
							if (baseTimes.Count < 3)
							{
								baseTimes.Add(result.Result.TotalTime.Value);
							}
						}
					}
				}

				int useNumberTimes = 0;
				// The average uses the top 3 times when there are more than 20 competitive
				// runners, the top 2 when there are 11 to 20, and the winner alone when there are
				// 1 to 10. Non-competitive entries are not counted.
				if (competitiveRunners > 20)
				{
					useNumberTimes = 3;
				}
				else if (competitiveRunners > 10)
				{
					useNumberTimes = 2;
				}
				else if (competitiveRunners > 0)
				{
					useNumberTimes = 1;
				}

				TimeSpan? baseTimeForBadgeCalc = null;
				if (useNumberTimes > 0)
				{
					// No standards are made if there are too few valid times. For example, 25
					// competitive runners with only 2 finishing times produce none.
					if (baseTimes.Count >= useNumberTimes)
					{
						TimeSpan allTimes = TimeSpan.Zero;
						for (int t = 0; t < useNumberTimes; t++)
						{
							allTimes += baseTimes[t];
						}

						// Example: 30:00, 31:00 and 32:00 give a base of 31:00 before any scaling.
						double baseTimeSeconds = allTimes.TotalSeconds / (double)useNumberTimes;

						if (baseTimeMultiplier != null)
						{
							baseTimeSeconds *= baseTimeMultiplier.Value;
						}

						baseTimeForBadgeCalc = TimeSpan.FromSeconds(Math.Round(baseTimeSeconds, MidpointRounding.AwayFromZero));
					}
				}

				TimeSpan? winningTimeForBadgeCalc = null;
				if (baseTimes.Count > 0)
				{
					winningTimeForBadgeCalc = baseTimes[0];
					if (baseTimeMultiplier != null)
					{
						// A borrowed winner time is scaled by course length and then by a further
						// 0.98.
						winningTimeForBadgeCalc = TimeSpan.FromSeconds(Math.Round(winningTimeForBadgeCalc.Value.TotalSeconds * baseTimeMultiplier.Value * 0.98f, MidpointRounding.AwayFromZero));
					}
				}

				// Make the standard classes if we were able to calculate the base times
				if (baseTimeForBadgeCalc != null && winningTimeForBadgeCalc != null)
				{
					badgeStandardClasses.Add(new BadgeStandardClass(this, classObj, suffix, baseTimeForBadgeCalc.Value, winningTimeForBadgeCalc.Value));
				}
			}
		}

		private ReportErrorDelegate reportErrorDelegate;
		
		private void ReportError(string message)
        {
			if (reportErrorDelegate != null)
			{
				reportErrorDelegate.Invoke(message);
			}
		}

		private int GetCourseLengthMetres(Class classObj)
		{
			// Reports the missing length and returns 0 instead of throwing.
			if (classObj.Course.Distance != null && MeasurementsHelper.MeasurementToMetres(classObj.Course.Distance) != null)
			{
				return MeasurementsHelper.MeasurementToMetres(classObj.Course.Distance).Value;
			}
            else
            {
                ReportError("No course length " + classObj.Name + ".");
                return 0;
            }
        }
	}
}
