/*
 * Decides which named manual values an event, course, relay leg or entry can carry, and builds
 * each as a ManualValuePrototype with its value type. Every list passes through
 * ManualValuePrototypeReturnHelper, which keeps the first prototype for each name and drops later
 * ones. The name builders and fixed names here are the keys that the conversion methods use. Those
 * methods turn older stored data into current manual values: legacy names and values, allocated
 * and mini-mass start times, custom field text, and raw configuration text rewritten before it is
 * deserialised.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static class ManualValueHelper
    {
        /// <summary>
        /// Group 2 is the field name and group 4 the value; the odd groups only absorb whitespace.
        /// Because of [^&lt;]+, an entry with an empty name or value does not match at all.
        /// </summary>
        private static readonly Regex CustomFieldRegex = new Regex(
			"<CustomFieldEntry>(\\s*)<CustomFieldName>([^<]+)</CustomFieldName>(\\s*)<CustomFieldValue>([^<]+)</CustomFieldValue>(\\s*)</CustomFieldEntry>");
		/// <summary>
		/// These strings are compared with ManualValuePrototype.Name by the conversion methods
		/// below, so renaming one changes which stored values they match.
		/// </summary>
		public const string FixedNameRegistrationNotes = "RegistrationNotes";
		public const string FixedNameSeriesScoreAdjust = "SeriesScoreAdjust";
		public const string FixedNameFinishTimeAdjust = "FinishTimeAdjust";
		public const string FixedNameTimeBonusAdjust = "TimeBonusAdjust";
		public const string FixedNameTimePenaltyAdjust = "TimePenaltyAdjust";
		public const string FixedNameManualStartTime = "ManualStartTime";
		public const string FixedNameManualFinishTime = "ManualFinishTime";
		public const string FixedNameExternalFinishTime = "ExternalFinishTime";
		public const string FixedNameExternalFinishPosition = "ExternalFinishPosition";
		public const string FixedNameLapsAdjust = "LapsAdjust";
		/// <summary>
		/// The full name adds the points set number, e.g. set 2 gives "PointsBonusAdjust2"; legacy
		/// conversions below always use set 0.
		/// </summary>
		private const string FixedNamePointsBonusAdjustPrefix = "PointsBonusAdjust";
		private const string FixedNamePointsPenaltyAdjustPrefix = "PointsPenaltyAdjust";
		/// <summary>
		/// Stored as the Description of converted start times, so ConvertOldMiniMassStart can tell
		/// them from a start time entered by hand.
		/// </summary>
		private const string ManualStartTimeConvertedFromAllocated = "Converted from old Allocated Start Time";
		private const string ManualStartTimeConvertedFromOldMiniMass = "Converted from old Mini-Mass Start";

		/// <summary>
		/// Spaces are removed, so "Shirt Size" and "ShirtSize" both give "CustomFieldShirtSize";
		/// the return helper would then keep only the first of the two.
		/// </summary>
		public static string CustomFieldName(string customFieldName)
		{
			return "CustomField" + customFieldName.Replace(" ", "");
		}

		public static string StagePenaltyName(string stageName)
		{
			return "StagePenalty" + stageName.Replace(" ", "");
		}

		/// <summary>
		/// E.g. stage "Stage 1", run 2 gives "StageDisqualifyStage1Run2".
		/// </summary>
		public static string StageRunDisqName(string stageName, int runNumber)
		{
			return "StageDisqualify" + stageName.Replace(" ", "") + "Run" + runNumber.ToString();
		}

		/// <summary>
		/// Must give the same string as the name built inside the points loop of the private
		/// GetManualValuePrototypes, since both use the same prefix and set number.
		/// </summary>
		public static string FixedNamePointsBonusAdjust(IPointsSettings pointsSettings)
		{
			return FixedNamePointsBonusAdjustPrefix + pointsSettings.PointsSetNumber.ToString();
		}

		public static string FixedNamePointsPenaltyAdjust(IPointsSettings pointsSettings)
		{
			return FixedNamePointsPenaltyAdjustPrefix + pointsSettings.PointsSetNumber.ToString();
		}

		/// <summary>
		/// Offers the registration notes plus one string value for each custom field; these
		/// prototypes are built with a null event.
		/// </summary>
		public static ManualValuePrototype[] GetManualValuePrototypes(CombinedEvent combinedEvent)
		{
			var manualValueHelper = new ManualValuePrototypeReturnHelper();
			manualValueHelper.Add(new ManualValuePrototype(null, typeof(ManualValue.ManualValueString), FixedNameRegistrationNotes, null, "Value", null));
			foreach (CustomFieldsConfig.CustomFieldEvent customField in combinedEvent.CustomFields)
			{
				manualValueHelper.Add(new ManualValuePrototype(null, typeof(ManualValue.ManualValueString), CustomFieldName(customField.CustomFieldName), customField.CustomFieldName, "Value", customField.CustomFieldValue));
			}
			return manualValueHelper.Prototypes;
		}


			/// <summary>
			/// Each public overload passes null for whatever its argument does not supply, and the
			/// private overload skips the sections that need it.
			/// </summary>
			public static ManualValuePrototype[] GetManualValuePrototypes(Event eventObj)
			{
				return GetManualValuePrototypes(eventObj, null, null, null);
			}

			public static ManualValuePrototype[] GetManualValuePrototypes(Course course)
			{
				return GetManualValuePrototypes(course.Event, course, null, null);
			}

			public static ManualValuePrototype[] GetManualValuePrototypes(RelayClass relayClass, int legNumber)
			{
				return GetManualValuePrototypes(relayClass.Event, null, relayClass, legNumber);
			}

			/// <summary>
			/// Course comes only from the entry's class, and relay class and leg only when the
			/// event is a relay, so an entry without a class gets none of the course-based values.
			/// </summary>
			public static ManualValuePrototype[] GetManualValuePrototypes(EntryEvent entryEvent)
			{
				Course course = null;
				RelayClass relayClass = null;
				int? legNumber = null;
				if (entryEvent.Class != null)
				{
					course = entryEvent.Class.Course;
				}
				if (entryEvent.Event.IsRelay)
				{
					relayClass = entryEvent.RelayTeam.RelayClass;
					legNumber = entryEvent.RelayLegAndParallelNumber.LegNumber;
				}
				return GetManualValuePrototypes(entryEvent.Event, course, relayClass, legNumber);
			}

			/// <summary>
			/// The order of the Add calls is the order of the result, and because duplicates are
			/// dropped, an earlier section wins a name clash, e.g. a complex scoring field named
			/// "TimeBonusAdjust" on a TimeRanking course is discarded.
			/// </summary>
			private static ManualValuePrototype[] GetManualValuePrototypes(Event eventObj, Course course, RelayClass relayClass, int? legNumber)
			{
				var manualValueHelper = new ManualValuePrototypeReturnHelper();
				if (course != null)
				{
					ResultMethod resultMethod = course.ResultMethod;
					if ((resultMethod == ResultMethod.TimeRanking) || (resultMethod == ResultMethod.Laps))
					{
						manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueSeconds), FixedNameTimeBonusAdjust, null, "Value", null));
						manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueSeconds), FixedNameTimePenaltyAdjust, null, "Value", null));
					}
				}
				if (course != null)
				{
					// Offered when the course scores by points, or uses complex scoring with
					// points settings; one bonus and one penalty value is added for each points
					// set.
					if ((course.ResultMethod == ResultMethod.Points) || (course.ComplexScoring && (course.ComplexScoringConfig.PointsSettings != null)))
					{
						IPointsSettings[] pointsSets = course.PointsSettings;
						foreach (IPointsSettings pointsSettings in pointsSets)
						{
							foreach (string prefix in new string[]{ FixedNamePointsBonusAdjustPrefix, FixedNamePointsPenaltyAdjustPrefix })
							{   
								string name = prefix + pointsSettings.PointsSetNumber.ToString();
								string displayName;
								// With a single points set the display name leaves out the set
								// number; with sets 1 and 2 the names stay distinct as
								// "PointsBonusAdjust1" and "PointsBonusAdjust2" before formatting.
								// A currency is appended after formatting, separated by a space.
								if (pointsSets.Length == 1)
								{
									displayName = prefix;
								}
								else
								{
									displayName = name;
								}
								displayName = CommonFunctions.FormatEnumName(displayName);
								if (!string.IsNullOrEmpty(pointsSettings.Currency))
								{
									displayName = displayName + " " + pointsSettings.Currency;
								}
								manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueDecimal), name, displayName, "Value", null));
							}
						}
					}
				}
				if (course != null)
				{
					if (course.ResultMethod == ResultMethod.Laps)
					{
						manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueDecimal), FixedNameLapsAdjust, null, "Value", null));
					}
				}
				// External finish values need the event's ExternalSourceTimes, plus either a
				// finish control on the course or an entry on the last relay leg.
				bool offerExternalFinishTime = false;
				if (course != null)
				{
					bool hasStart = false;
					bool hasFinish = false;
					// One variant with a start or finish control is enough to offer the matching
					// values for the whole course.
					foreach (CourseVariant courseVariant in course.Variants)
					{
						if (courseVariant.StartControl != null)
						{
							hasStart = true;
						}
						if (courseVariant.FinishControl != null)
						{
							hasFinish = true;
						}
					}
					if (hasStart)
					{
						manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueTimeOfDay), FixedNameManualStartTime, null, "Value", null));
					}
					if (hasFinish)
					{
						manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueTimeOfDay), FixedNameManualFinishTime, null, "Value", null));
						manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueSeconds), FixedNameFinishTimeAdjust, null, "Value", null));
						offerExternalFinishTime = true;
					}
				}
				if ((relayClass != null) && (legNumber.HasValue))
				{
					// Only the leg equal to NumLegs qualifies, e.g. leg 3 of a three-leg class.
					if (legNumber.Value == relayClass.NumLegs)
					{
						offerExternalFinishTime = true;
					}
				}
				if (offerExternalFinishTime && eventObj.ExternalSourceTimes)
				{
					manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueTimeOfDay), FixedNameExternalFinishTime, null, "Value", null));
					manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueInteger), FixedNameExternalFinishPosition, null, "Value", null));
				}
				if (course != null)
				{
					if (course.UseStages)
					{
						// Stage controls are read from OnlyVariant.
						foreach (CourseControl courseControl in course.OnlyVariant.Controls)
						{
							if (courseControl.IsStageFinish)
							{
								manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueSeconds), StagePenaltyName(courseControl.StageName), null, "Value", null));
								// At int.MaxValue no per-run values are added; otherwise there is
								// one for each run from 1 to the maximum, e.g. a maximum of 3
								// gives Run1, Run2 and Run3.
								if (courseControl.StageMaximumRuns < int.MaxValue)
								{
									for (int run = 1; run <= courseControl.StageMaximumRuns; run++)
									{
										manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueBoolean), StageRunDisqName(courseControl.StageName, run), null, "Manually Disqualify this Run?", null));
									}
								}
							}
						}
					}
				}
				// Depends only on the event, so it is offered even when no course is known.
				if (eventObj.CanDoSeriesResults)
				{
					manualValueHelper.Add(new ManualValuePrototype(eventObj, typeof(ManualValue.ManualValueDecimal), FixedNameSeriesScoreAdjust, null, "Value", null));
				}
				// Fields that GetPrototypeForComplexScoringManualValueField rejects come back null
				// and are skipped.
				if ((course != null) && (course.ComplexScoring) && (course.ComplexScoringConfig.ManualValueField != null))
				{
					foreach (ComplexScoringConfig.ManualValueField manualValueField in course.ComplexScoringConfig.ManualValueField)
					{
						var miniProto = GetPrototypeForComplexScoringManualValueField(eventObj, manualValueField);
						if (miniProto != null)
						{
							manualValueHelper.Add(miniProto);
						}
					}
				}
				return manualValueHelper.Prototypes;
			}

			/// <summary>
			/// Maps the field's validation to a value type and throws for any other validation.
			/// When the prototype has choice values, each one must be accepted by a fresh value of
			/// that type, otherwise null is returned, e.g. an Integer field with choice "abc" gives
			/// no prototype.
			/// </summary>
			private static ManualValuePrototype GetPrototypeForComplexScoringManualValueField(Event eventObj, ComplexScoringConfig.ManualValueField field)
			{
				Type type;
				switch (field.Validation)
				{
					case ComplexScoringConfig.ManualValueValidation.Time:
						type = typeof(ManualValue.ManualValueSeconds);
						break;
					case ComplexScoringConfig.ManualValueValidation.Decimal:
						type = typeof(ManualValue.ManualValueDecimal);
						break;
					case ComplexScoringConfig.ManualValueValidation.String:
						type = typeof(ManualValue.ManualValueString);
						break;
					case ComplexScoringConfig.ManualValueValidation.Integer:
						type = typeof(ManualValue.ManualValueInteger);
						break;
					case ComplexScoringConfig.ManualValueValidation.Boolean:
						type = typeof(ManualValue.ManualValueBoolean);
						break;
					default:
						throw new System.ApplicationException("Unknown Complex Scoring manual value validation.");
				}
				ManualValuePrototype protoToReturn = new ManualValuePrototype(eventObj, type, field.Name, null, "Value", field.ManualValueChoice);
				bool protoValid = true;
				if (protoToReturn.ChoiceValues != null)
				{
					ManualValue.IManualValue manualValueObj = protoToReturn.CreateManualValue();
					foreach (string choiceValue in protoToReturn.ChoiceValues)
					{
						if (!manualValueObj.TrySetStringValue(eventObj, choiceValue, false))
						{
							protoValid = false;
						}
					}
				}
				if (protoValid)
				{
					return protoToReturn;
				}
				return null;
			}

			/// <summary>
			/// Renames legacy values, then looks for a prototype with the new name among those that
			/// apply to this entry. If there is one and the value parses into it, the typed value
			/// is returned. Otherwise the result is a plain string value under the original name
			/// and value, not the renamed ones.
			/// </summary>
			internal static ManualValue.IManualValue ConvertOldManualValue(EntryEvent entryEvent, string name, string value)
			{
				string newName = name;
				string newValue = value;
				if (name == "ManualPenalty")
				{
					newName = FixedNameTimePenaltyAdjust;
				}
				else if (name == "ManualBonus")
				{
					newName = FixedNameTimeBonusAdjust;
				}
				else if (name == "ReduceFinishTime")
				{
					newName = FixedNameFinishTimeAdjust;
					// A reduction is stored as a negative adjustment, e.g. "30" becomes "-30".
					newValue = NegateStringValue(value);
				}
				else if (name == "IncreaseFinishTime")
				{
					newName = FixedNameFinishTimeAdjust;
				}
				else if (name == "ManualPoints")
				{
					newName = FixedNamePointsBonusAdjustPrefix + 0.ToString();
				}
				foreach (ManualValuePrototype manualValuePrototype in GetManualValuePrototypes(entryEvent))
				{
					if (manualValuePrototype.Name == newName)
					{
						var manualValueRet = manualValuePrototype.CreateManualValue();
						if ((manualValueRet == null) || !manualValueRet.TrySetStringValue(entryEvent.Event, newValue, false))
						{
							// The helper keeps names unique, so there is at most one match, and a
							// failed parse goes straight to the string fallback.
							break;
						}
						return manualValueRet;
					}
				}
				var manualValueString = new ManualValue.ManualValueString();
				manualValueString.Name = name;
				manualValueString.Value = value;
				return manualValueString;
			}

			/// <summary>
			/// The description marks the value so ConvertOldMiniMassStart may replace it later.
			/// </summary>
			internal static ManualValue.IManualValue ConvertAllocatedStartToManual(System.TimeSpan startTime)
			{
				var manualValue = new ManualValue.ManualValueTimeOfDay();
				manualValue.Name = FixedNameManualStartTime;
				manualValue.Value = startTime;
				manualValue.Description = ManualStartTimeConvertedFromAllocated;
				return manualValue;
			}

			/// <summary>
			/// A start time entered by hand is kept. One converted from an allocated start is
			/// replaced. One from an earlier mini-mass conversion is replaced only when the new
			/// time is later: existing 10:05 with new 10:10 is replaced, with new 10:00 it is kept.
			/// The entry is saved only when the new value is added.
			/// </summary>
			internal static void ConvertOldMiniMassStart(Data.DataTransaction transaction, EntryEvent entryEvent, System.TimeSpan miniMassStartTime, string waveName, bool dontRecalcAfterSave)
			{
				ManualValue.ManualValueTimeOfDay currentTime = entryEvent.GetManualValue(FixedNameManualStartTime) as ManualValue.ManualValueTimeOfDay;
				bool oldSaved = true;
				if (currentTime != null)
				{
					oldSaved = false;
					if (currentTime.Description == ManualStartTimeConvertedFromAllocated)
					{
						oldSaved = true;
					}
					else if (currentTime.Description != null && currentTime.Description.StartsWith(ManualStartTimeConvertedFromOldMiniMass) && (miniMassStartTime > currentTime.Value))
					{
						oldSaved = true;
					}
					if (oldSaved)
					{
						entryEvent.RemoveManualValue(currentTime);
					}
				}
				if (oldSaved)
				{
					var manualValue = new ManualValue.ManualValueTimeOfDay();
					manualValue.Name = FixedNameManualStartTime;
					manualValue.Value = miniMassStartTime;
					manualValue.Description = ManualStartTimeConvertedFromOldMiniMass;
					if (!string.IsNullOrEmpty(waveName))
					{
						manualValue.Description = manualValue.Description + " - Wave Name: " + waveName;
					}
					entryEvent.AddManualValue(manualValue);
					entryEvent.Save(transaction, dontRecalcAfterSave, dontRecalcAfterSave);
				}
			}

			/// <summary>
			/// Toggles a leading minus as text: "-30" gives "30" and "30" gives "-30".
			/// </summary>
			private static string NegateStringValue(string valueIn)
			{
				if (valueIn.StartsWith("-"))
				{
					return valueIn.Substring(1);
				}
				return "-" + valueIn;
			}

			internal static ManualValue.IManualValue[] ConvertOldCustomFieldValues(string customFieldValues)
			{
				var manualValues = new List<ManualValue.IManualValue>();
				// Newlines are removed first; matched names go through CustomFieldName, so the
				// spaces in them are removed too.
				foreach (Match match in CustomFieldRegex.Matches(customFieldValues.Replace("\n", string.Empty)))
				{
					string customFieldName = match.Groups[2].Value;
					string customFieldValue = match.Groups[4].Value;
					if (!string.IsNullOrEmpty(customFieldName) && !string.IsNullOrEmpty(customFieldValue))
					{
						string name = CustomFieldName(customFieldName);
						var manualValueString = new ManualValue.ManualValueString();
						manualValueString.Name = name;
						manualValueString.Value = customFieldValue;
						manualValues.Add(manualValueString);
					}
				}
				return manualValues.ToArray();
			}

			/// <summary>
			/// Plain text replacement over the whole raw string. The two score steps replace a
			/// prefix with no closing quote, so any suffix such as a set number is kept. They run
			/// before the last step, so a bare Name="ManualScoreAdjust" ends as
			/// Name="PointsBonusAdjust0".
			/// </summary>
			internal static string PreDeserialiseOldManualValueNames(string configRaw)
			{
				if (configRaw.Contains("Name=\"ManualTimeAdjust\""))
				{
					configRaw = configRaw.Replace("Name=\"ManualTimeAdjust\"", "Name=\"TimePenaltyAdjust\"");
				}
				if (configRaw.Contains("Name=\"TRSManualScoreAdjust"))
				{
					configRaw = configRaw.Replace("Name=\"TRSManualScoreAdjust", "Name=\"PointsBonusAdjust");
				}
				if (configRaw.Contains("Name=\"ManualScoreAdjust"))
				{
					configRaw = configRaw.Replace("Name=\"ManualScoreAdjust", "Name=\"PointsBonusAdjust");
				}
				if (configRaw.Contains("Name=\"PointsBonusAdjust\""))
				{
					configRaw = configRaw.Replace("Name=\"PointsBonusAdjust\"", "Name=\"PointsBonusAdjust" + 0.ToString() + "\"");
				}
				return configRaw;
			}

			/// <summary>
			/// A non-empty description wins; otherwise the name is formatted for display.
			/// </summary>
			public static string DisplayDescription(ManualValue.IManualValue manualValue)
			{
				if (!string.IsNullOrEmpty(manualValue.Description))
				{
					return manualValue.Description;
				}
				return CommonFunctions.FormatEnumName(manualValue.Name);
			}

		/// <summary>
		/// The first prototype added under a name is kept and later ones are dropped without
		/// notice; names are compared with the default string equality, which is case-sensitive.
		/// </summary>
		private class ManualValuePrototypeReturnHelper
		{

			private List<string> duplicateNameCheck = new List<string>();
			private List<ManualValuePrototype> protos = new List<ManualValuePrototype>();

			public ManualValuePrototypeReturnHelper()
			{
			}

			public void Add(ManualValuePrototype prototype)
			{
				if (!this.duplicateNameCheck.Contains(prototype.Name))
				{
					this.protos.Add(prototype);
					this.duplicateNameCheck.Add(prototype.Name);
				}
			}

			public ManualValuePrototype[] Prototypes
			{
				get
				{
					return this.protos.ToArray();
				}
			}

		}

		}
}
