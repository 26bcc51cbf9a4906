/*
 * Stores one course variant as a database record, with a name, a link to its parent course, an XML
 * configuration and an in-memory list of the variant's controls. New variants register themselves
 * with the course in the constructor, and records loaded through the prototype path do so in
 * AfterLoadRecord. Prototype instances skip that registration and serve for building SQL and
 * receiving loaded values. The XML configuration passes through a text rewrite before
 * deserialisation and is replaced by an empty object if it comes back null. Which controls,
 * control types and config sections a variant may have all follow from the parent course's result
 * method, stage use and variant count.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.CourseVariantConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
	public class CourseVariant : DataTable<SiTimingDatabase>
	{
		#region Create
		/// <summary>
		/// Maximum length passed to the nullable string field that holds the variant name.
		/// </summary>
		public const int VariantNameLength = 10;

		/// <summary>
		/// Foreign key to the parent course, set from course.ID in the constructor.
		/// </summary>
		private DataFieldGuid courseId;
		private DataFieldStringNullable variantName;
		/// <summary>
		/// XML-backed field whose Value is the deserialised CourseVariantConfig, checked against
		/// CourseVariantConfig.xsd.
		/// </summary>
		private DataFieldXml<CourseVariantConfig.CourseVariantConfig> courseVariantConfig;

		/// <summary>
		/// Index over course id and variant name together; SaveValidate separately rejects
		/// duplicate names within one course.
		/// </summary>
		private DataIndex index1;

		/// <summary>
		/// Parent course, fixed at construction and also returned as ParentObject.
		/// </summary>
		private Course course;

		/// <summary>
		/// With isPrototype true the record gets its fields but no name, no course registration and
		/// no default config; loading and SQL building use that form. Otherwise the name starts
		/// empty and the variant joins the course's list at once.
		/// </summary>
		public CourseVariant(Course course, bool isPrototype = false) : base(course.Database, "CourseVariant", true)
		{
			this.course = course;
			courseId = new DataFieldGuid(this, "CourseID", course);
			courseId.Value = course.ID;
			variantName = new DataFieldStringNullable(this, "VariantName", CourseVariant.VariantNameLength, false);
			courseVariantConfig = new DataFieldXml<CourseVariantConfig.CourseVariantConfig>(this, "CourseVariantConfig", "CourseVariantConfig.xsd", CourseVariantConfigPreDeserialise, CourseVariantConfigPostDeserialise);
			// Links the field to the column name CourseCheckingConfig at patch 398, the same
			// number under which GetPatches runs this field's RenameSql.
			courseVariantConfig.SetOldName("CourseCheckingConfig", 398);
			index1 = new DataIndex(this, 1, true, new DataField[] { courseId, variantName });

			if (isPrototype == false)
			{
				VariantName = string.Empty;
				Course.AddVariant(this);

				// Ensure that configuration elements can be found later
				CourseVariantConfigPostDeserialise();
			}
		}

		/// <summary>
		/// Rewrites raw XML text before deserialisation so that text using CourseCheckingConfig,
		/// UKOLClass elements or MinLapTimeSeconds still fits the current schema; null or empty
		/// input is returned unchanged.
		/// </summary>
		private string CourseVariantConfigPreDeserialise(string configRaw)
		{
			if (!string.IsNullOrEmpty(configRaw))
			{
				if (configRaw.Contains("CourseCheckingConfig"))
				{
					// Replace hits every occurrence, so both the opening and closing root tags get
					// the new name.
					configRaw = configRaw.Replace("CourseCheckingConfig", "CourseVariantConfig");
				}

				if (configRaw.Contains("<UKOLClass Name=\"")) // Remove as tried to record not sure of original usage, caused error!
				{
					// Each pass cuts from the first UKOLClass opening text through the next "/>",
					// e.g. a<UKOLClass Name="x"/>b becomes ab, and the loop repeats until none
					// remain.
					while (configRaw.Contains("<UKOLClass Name=\""))
					{
						string beforeUKOL = configRaw.Substring(0, configRaw.IndexOf("<UKOLClass Name=\""));
						string fromUKOL = configRaw.Substring(beforeUKOL.Length + "<UKOLClass Name=\"".Length);
						fromUKOL = fromUKOL.Substring(fromUKOL.IndexOf("/>") + 2);
						configRaw = beforeUKOL + fromUKOL;
					}
				}

				// Only the first MinLapTimeSeconds attribute is rewritten; for example
				// MinLapTimeSeconds="90" becomes MinLapTime="00:01:30". If the number does not
				// parse, the attribute is dropped entirely because replacementText stays empty.
				if (configRaw.Contains("MinLapTimeSeconds=\""))
				{
					string beforeMinLapTimeSeconds = configRaw.Substring(0, configRaw.IndexOf("MinLapTimeSeconds=\""));
					string fromMinLapTimeSeconds = configRaw.Substring(beforeMinLapTimeSeconds.Length + "MinLapTimeSeconds=\"".Length);
					string numberOfSeconds = fromMinLapTimeSeconds.Substring(0, fromMinLapTimeSeconds.IndexOf("\""));
					// Skips past the number and its closing quote so the remainder starts right
					// after the attribute being replaced.
					fromMinLapTimeSeconds = fromMinLapTimeSeconds.Substring(numberOfSeconds.Length + 1);
					string replacementText = string.Empty;
					if (double.TryParse(numberOfSeconds, out double seconds))
					{
						replacementText = "MinLapTime=\"" + TimeSpan.FromSeconds(seconds).ToString() + "\"";
					}
					configRaw = beforeMinLapTimeSeconds + replacementText + fromMinLapTimeSeconds;
				}
			}
			return configRaw;
		}

		/// <summary>
		/// Runs after deserialisation and at the end of the non-prototype constructor, so after
		/// these points callers such as GetLapConfig and EnforceFieldValues get a config object
		/// rather than null.
		/// </summary>
		private void CourseVariantConfigPostDeserialise()
		{
			if (courseVariantConfig.Value == null)
			{
				courseVariantConfig.Value = new CourseVariantConfig.CourseVariantConfig();
			}
		}

		#region Before Write and after load
		/// <summary>
		/// Records built through the prototype constructor path, as GetVariantsForCourse uses, are
		/// added to the course's variant list here instead.
		/// </summary>
		protected override void AfterLoadRecord()
		{
			base.AfterLoadRecord();

			Course.AddVariant(this);

		}
		#endregion

		#region Parent
		protected override DataTable ParentObject
		{
			get
			{
				return course;
			}
		}
		#endregion

		#region Representation
		/// <summary>
		/// With a single variant the record is shown by the course name; otherwise by the variant
		/// name alone, without the course name that VariantNameIncCourse adds.
		/// </summary>
		public override string RecordRepresentation
		{
			get
			{
				if (Course.Variants.Length == 1)
				{
					return Course.Name;
				}
				else
				{
					return VariantName;
				}
			}
		}
		#endregion

		#region Collections
		public Course Course
		{
			get
			{
				return course;
			}
		}

		/// <summary>
		/// Exposes one child collection, the course controls: a factory making a prototype
		/// CourseControl, the sorted control list, and a lookup by ID that scans that list and
		/// returns null if nothing matches.
		/// </summary>
		public override DataCollection[] Collections
		{
			get
			{
				return new[] {
						new DataCollection(() => new CourseControl(this, true),
							() => Controls,
							id => { foreach (var x in Controls) if (x.ID == id) return x; return null; }
						)
					};
			}
		}
		#endregion
		#endregion

		#region Properties

		public string VariantName
		{
			get
			{
				return this.variantName.Value;
			}
			set
			{
				this.variantName.Value = value;
			}
		}


		/// <summary>
		/// Example: course "Blue" with variants "A" and "B" gives "Blue A"; with only one variant
		/// it gives "Blue".
		/// </summary>
		public string VariantNameIncCourse
		{
			get
			{
				if (Course.Variants.Length > 1)
				{
					return Course.Name + " " + this.VariantName;
				}
				else
				{
					return Course.Name;
				}
			}
		}

		public override string ToString()
		{
			return VariantNameIncCourse;
		}

		public CourseVariantConfig.CourseVariantConfig CourseVariantConfig
		{
			get
			{
				return courseVariantConfig.Value;
			}
		}

		/// <summary>
		/// Counts the sections, from CalculatedResult.SplitCourseIntoSections over the
		/// number-ordered controls, whose first control carries the Lap flag.
		/// </summary>
		public int NumberLapSections
		{
			get
			{
				int lapSection = 0;
				foreach (var controls in CalculatedResult.SplitCourseIntoSections(Controls))
				{
					if (controls[0].ControlType.HasFlag(ControlType.Lap))
					{
						lapSection += 1;
					}
				}
				return lapSection;
			}
		}

		/// <summary>
		/// lapSectionPtr is zero-based. A null LapConfig array or an index past its end yields a
		/// fresh default that is not stored in the config: its name is the one-based position, e.g.
		/// pointer 2 gives "3", and NumberLaps is set to 1 unless the course is scored by laps.
		/// </summary>
		public LapConfig GetLapConfig(int lapSectionPtr)
		{
			if (CourseVariantConfig.LapConfig != null && CourseVariantConfig.LapConfig.Length > lapSectionPtr)
			{
				return CourseVariantConfig.LapConfig[lapSectionPtr];
			}
			else
			{
				var noDefinition = new LapConfig();
				noDefinition.LapSectionName = (lapSectionPtr+1).ToString();
				if (Course.ResultMethod != ResultMethod.Laps)
				{
					noDefinition.NumberLaps = 1;
				}
				return noDefinition;
			}
		}

		/// <summary>
		/// Gives a name only when more than one LapConfig entry is configured; with zero or one it
		/// returns null, so reports can omit the section name.
		/// </summary>
		public string LapSectionNameForReporting(int lapSectionPtr)
		{
			if (CourseVariantConfig.LapConfig != null && CourseVariantConfig.LapConfig.Length > 1)
			{
				return GetLapConfig(lapSectionPtr).LapSectionName;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Write-only hook that assigns raw XML text to the config field.
		/// </summary>
		internal string CourseVariantConfigRaw
		{
			set
			{
				courseVariantConfig.RawValue = value;
			}
		}

		/// <summary>
		/// Decides whether a config section type is relevant to the parent course: free-order
		/// sections for time courses without stages, multi-discipline scoring for points courses,
		/// lap config for lap courses or courses with lap controls. Any other type gets false.
		/// EnforceFieldValues uses this to drop sections that no longer apply.
		/// </summary>
		public bool CourseVariantConfigElementApplies(Type type)
		{
			if (type == typeof(LinearWithFreeOrderSectionsConfig))
			{
				return Course.ResultMethod == ResultMethod.Time && !Course.UseStages;
			}
			else if (type == typeof(MultiDisciplineScoreConfig))
			{
				return Course.ResultMethod == ResultMethod.Points;
			}
			else if (type == typeof(LapConfig))
			{
				return Course.ResultMethod == ResultMethod.Laps || (Course.ResultMethod != ResultMethod.Laps && Course.GotLapControls);
			}
			else
			{
				return false;
			}
		}
		#endregion


		#region Controls
		/// <summary>
		/// Unordered backing list changed only through AddControl and RemoveControl; Controls hands
		/// out sorted copies.
		/// </summary>
		private List<CourseControl> controls = new List<CourseControl>();
		internal void AddControl(CourseControl control)
		{
			controls.Add(control);
		}

		internal void RemoveControl(CourseControl control)
		{
			controls.Remove(control);
		}

		/// <summary>
		/// Each access copies the list and sorts it by Number, so the result is an ascending
		/// snapshot. Changing the array does not change the variant, and every call pays for the
		/// sort, including calls from StartControl, FinishControl and the counters below.
		/// </summary>
		public CourseControl[] Controls
		{
			get
			{
				CourseControl[] result = controls.ToArray();
				Array.Sort(result, delegate (CourseControl x, CourseControl y)
				{
					return x.Number.CompareTo(y.Number);
				});
				return result;
			}
		}

		/// <summary>
		/// Null when no control has the start number.
		/// </summary>
		public CourseControl StartControl
		{
			get
			{
				foreach (var control in this.Controls)
				{
					if (control.Number == CourseControl.StartControlNumber)
					{
						return control;
					}
				}
				return null;
			}
		}

		public CourseControl FinishControl
		{
			get
			{
				foreach (var control in this.Controls)
				{
					if (control.Number == CourseControl.FinishControlNumber)
					{
						return control;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Keeps number order and matches StageName exactly with ==, so a null stageName matches
		/// only controls whose StageName is null.
		/// </summary>
		public CourseControl[] ControlsForStage(string stageName)
		{
			var result = new List<CourseControl>();
			foreach (var control in Controls)
			{
				if (control.StageName == stageName)
				{
					result.Add(control);
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// With forLatest true, controls flagged Optional are skipped; controls without an interim
		/// result visit are left out either way.
		/// </summary>
		public ControlMasterInterimResultVisit[] ControlMasterInterimResultVisits(bool forLatest)
		{
			var result = new List<ControlMasterInterimResultVisit>();
			foreach (var control in this.Controls)
			{
				if (!forLatest || !control.ControlType.HasFlag(ControlType.Optional))
				{
					var controlMasterInterimResultVisit = control.ControlMasterInterimResultVisit;

					if (controlMasterInterimResultVisit != null)
					{
						result.Add(controlMasterInterimResultVisit);
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Highest number below the finish number plus one, ignoring numbers at or above the finish
		/// number. Example: controls 3, 7 and the finish give 8; if no control is below the finish
		/// number, the -1 seed makes the result 0.
		/// </summary>
		public int NextControlNumber
		{
			get
			{
				int result = -1;
				foreach (var control in Controls)
				{
					if (control.Number < CourseControl.FinishControlNumber)
					{
						result = Math.Max(result, control.Number);
					}
				}

				return result + 1;
			}
		}

		/// <summary>
		/// True only when at least one control lies strictly between the start and finish numbers
		/// and every such control has FreeOrder; a course with none gives false.
		/// </summary>
		public bool AllFreeOrder
		{
			get
			{
				int controlCount = 0;
				foreach (var control in Controls)
				{
					if (control.Number > CourseControl.StartControlNumber && control.Number < CourseControl.FinishControlNumber)
					{
						if (!control.ControlType.HasFlag(ControlType.FreeOrder))
						{
							return false;
						}
						controlCount += 1;
					}
				}
				return controlCount > 0;
			}
		}
		public int CountControlsBetweenStartAndFinish
		{
			get
			{
				int countOfControls = 0;
				foreach (var control in Controls)
				{
					if (control.Number > CourseControl.StartControlNumber && control.Number < CourseControl.FinishControlNumber)
					{
						countOfControls += 1;
					}
				}
				return countOfControls;
			}
		}
		/// <summary>
		/// Returns null when having or lacking the given control number fits the course, or a
		/// user-facing message otherwise; for known result methods, numbers other than start and
		/// finish always pass.
		/// </summary>
		public string ShouldHaveControl(int controlNumber, bool gotControl)
		{
			switch (course.ResultMethod)
			{
			case ResultMethod.Time:
			case ResultMethod.Points:
			case ResultMethod.LiveEventMonitor:
				// For stage courses, start and finish controls follow ShowJourneyTime: each is
				// required when it is on and rejected when it is off.
				if (course.UseStages)
				{
					switch (controlNumber)
					{
					case CourseControl.StartControlNumber:
						if (course.StageOptions.ShowJourneyTime)
						{
							if (!gotControl)
							{
								return "Stage based courses should have a start control if you are showing journey times.";
							}
						}
						else if (gotControl)
						{
							return "Stage based courses should not have a start control, unless you are showing journey times.";
						}
						break;
					case CourseControl.FinishControlNumber:
						if (course.StageOptions.ShowJourneyTime)
						{
							if (!gotControl)
							{
								return "Stage based courses should have a finish control if you are showing journey times.";
							}
						}
						else if (gotControl)
						{
							return "Stage based courses should not have a finish control, unless you are showing journey times.";
						}
						break;
					default:
						break;
					}
				}
				else
				{
					switch (controlNumber)
					{
					case CourseControl.StartControlNumber:
						if (!gotControl)
						{
							return "Start control is needed.";
						}
						break;
					case CourseControl.FinishControlNumber:
						if (!gotControl)
						{
							// A missing control number 1000 is accepted when the last control in
							// number order carries the Segment flag.
							var controls = this.Controls;
							if (controls.Length > 0 && controls[controls.Length - 1].ControlType.HasFlag(ControlType.Segment))
							{
								// A Finish Control exists
							}
							else
							{
								return "Finish control is needed.";
							}
						}
						break;
					default:
						break;
					}
				}
				return null;

			// Lapped courses need a start control but must not have a finish control.
			case ResultMethod.Laps:
				switch (controlNumber)
				{
				case CourseControl.StartControlNumber:
					if (!gotControl)
					{
						return "Start control is needed.";
					}
					break;
				case CourseControl.FinishControlNumber:
					if (gotControl)
					{
						return "Lapped courses should not have a finish control.";
					}
					break;
				default:
					break;
				}
				return null;

			default:
				return "Unknown result method, control requirement not validated.";

			}
		}

		/// <summary>
		/// Lists the flag combinations a control may take under the course's result method. For
		/// time courses, the Possible and Segment combinations need a course without stages, and
		/// the Lap combinations also need exactly one variant. A result method not listed yields an
		/// empty array.
		/// </summary>
		public ControlType[] AllowedControlTypes
		{
			get
			{
				var result = new List<ControlType>();

				switch (Course.ResultMethod)
				{
				case ResultMethod.Time:
					{
						result.Add(ControlType.None);
						result.Add(ControlType.Optional);
						result.Add(ControlType.Optional | ControlType.TimePenalty);
						result.Add(ControlType.Optional | ControlType.TimeBonus);
						result.Add(ControlType.FreeOrder);
						result.Add(ControlType.Optional | ControlType.FreeOrder);
						result.Add(ControlType.Optional | ControlType.FreeOrder | ControlType.TimePenalty);
						result.Add(ControlType.Optional | ControlType.FreeOrder | ControlType.TimeBonus);
						if (!Course.UseStages)
						{
							result.Add(ControlType.Possible);
							result.Add(ControlType.FreeOrder | ControlType.Segment);
							result.Add(ControlType.Optional | ControlType.FreeOrder | ControlType.Segment);
						}
						if (Course.Variants.Length == 1 && !Course.UseStages)
						{
							result.Add(ControlType.Lap);
							result.Add(ControlType.Optional | ControlType.Lap);
							result.Add(ControlType.Lap | ControlType.Rejoin);
							result.Add(ControlType.Lap | ControlType.Possible | ControlType.Rejoin);
						}
					}
					break;


				case ResultMethod.Points:
					result.Add(ControlType.Optional | ControlType.FreeOrder);
					result.Add(ControlType.None);
					result.Add(ControlType.Optional);
					result.Add(ControlType.FreeOrder);
					result.Add(ControlType.Optional | ControlType.FreeOrder | ControlType.Segment);
					result.Add(ControlType.FreeOrder | ControlType.Segment);
					// Transition types are offered only when this variant has a multi-discipline
					// score section.
					if (CourseVariantConfig.MultiDisciplineScoreConfig != null)
					{
						result.Add(ControlType.Optional | ControlType.FreeOrder | ControlType.Transition);
						result.Add(ControlType.Transition);
						result.Add(ControlType.Optional | ControlType.Transition);
						result.Add(ControlType.FreeOrder | ControlType.Transition);
					}
					break;


				case ResultMethod.Laps:
					result.Add(ControlType.Lap);
					result.Add(ControlType.Optional | ControlType.Lap);
					result.Add(ControlType.Optional | ControlType.TimePenalty | ControlType.Lap);
					result.Add(ControlType.Optional | ControlType.TimeBonus | ControlType.Lap);
					result.Add(ControlType.Lap | ControlType.Rejoin);
					result.Add(ControlType.Lap | ControlType.Possible | ControlType.Rejoin);
					result.Add(ControlType.None);
					result.Add(ControlType.Optional);
					result.Add(ControlType.Possible);
					break;


				case ResultMethod.LiveEventMonitor:
					result.Add(ControlType.Optional);
					result.Add(ControlType.None);
					result.Add(ControlType.Possible);
					break;
				}

				return result.ToArray();
			}
		}

		#endregion

		#region ComplexScoring Import
		/// <summary>
		/// Reads a complex scoring XML file and applies it to the event, the course and this
		/// variant's controls. Deserialisation errors are copied into the result, and a null config
		/// marks it failed without touching the database. Otherwise all writes run in one
		/// transaction whose exceptions reach the error callback; exceptions outside it, such as
		/// from opening the file, are caught below. The result is returned rather than thrown.
		/// </summary>
		public ProcessingResult ComplexScoringConfigImport(Base.Application application, string filename)
		{
			ProcessingResult result = new ProcessingResult(application, "Import of Complex Scoring Config");
			try
			{
				using (var fileReader = System.IO.File.OpenText(filename))
				{
					var config = XmlSerialisationHelper.DeserialiseWithErrors<SiTimingBase.ComplexScoringConfig.ComplexScoringConfig>(fileReader, "ComplexScoringConfig.xsd");

					foreach (var error in config.Errors)
					{
						result.AddError(error);
					}
					if (config.Config == null)
					{
						result.Failed = true;
					}
					else
					{
						Database.RunTransaction(delegate (DataTransaction transaction)
						{
							Course.Event.PunchWindow = config.Config.EventSettings.PunchWindow;
							Course.Event.TeamResultSheetNumberCards = config.Config.EventSettings.TeamMembers;
							// When TeamMembers is null, NumberDownloads keeps its value; zero team
							// members forces Zero downloads whatever MultipleDownloads says.
							if (Course.Event.TeamResultSheetNumberCards != null)
							{
								if (Course.Event.TeamResultSheetNumberCards.Value == 0)
								{
									Course.Event.NumberDownloads = NumberDownloads.Zero;
								}
								else
								if (config.Config.EventSettings.MultipleDownloads)
								{
									Course.Event.NumberDownloads = NumberDownloads.Multiple;
								}
								else
								{
									Course.Event.NumberDownloads = NumberDownloads.One;
								}
							}
							Course.Event.UseNonDownloadData = config.Config.EventSettings.UseNonDownloadData ? UseNonDownloadData.Yes : UseNonDownloadData.No;
							Course.Event.IgnorePunchesNotFromThisEvent = config.Config.EventSettings.IgnorePunchesNotFromThisEvent;
							Course.Event.Save(transaction, false, false);

							// A non-null CreatedByDefault clears the course's stored scoring
							// config instead of storing the imported settings.
							if (config.Config.EventSettings.CourseSettings.CreatedByDefault != null)
							{
								Course.ComplexScoringConfigRaw = null;
							}
							else
							{
								Course.ComplexScoringConfig = config.Config.EventSettings.CourseSettings;
							}

							CourseControl.ComplexScoringControlsImport(transaction, this, config.Config.Control);

							// Save and save related courses
							Course.SaveAndVariants(transaction);

						}, null, exception =>
						{
							result.AddError(exception);
							result.Failed = true;
						});
					}
				}
			}
			catch (Exception exception)
			{
				result.AddError(exception);
				result.Failed = true;
			}

			return result;
		}

		#endregion

		/// <summary>
		/// Outside a restore, removes each config section that CourseVariantConfigElementApplies
		/// rejects for the course's current settings; for example LapConfig is cleared once the
		/// course is neither lapped nor has lap controls.
		/// </summary>
		protected override void EnforceFieldValues()
		{
			base.EnforceFieldValues();

			if (IsRestoring == false)
			{
				if (CourseVariantConfig.LinearWithFreeOrderSectionsConfig != null
					&& !CourseVariantConfigElementApplies(typeof(LinearWithFreeOrderSectionsConfig)))
				{
					CourseVariantConfig.LinearWithFreeOrderSectionsConfig = null;
				}
				if (CourseVariantConfig.MultiDisciplineScoreConfig != null
					&& !CourseVariantConfigElementApplies(typeof(MultiDisciplineScoreConfig)))
				{
					CourseVariantConfig.MultiDisciplineScoreConfig = null;
				}
				if (CourseVariantConfig.LapConfig != null
					&& !CourseVariantConfigElementApplies(typeof(LapConfig)))
				{
					CourseVariantConfig.LapConfig = null;
				}
			}
		}

		#region Database Operations
		#region Save Related

		/// <summary>
		/// With more than one variant a name is required; otherwise the name must differ from every
		/// other variant's name, compared with == and so case-sensitive.
		/// </summary>
		protected override void SaveValidate()
		{
			base.SaveValidate();

			if (Course.Variants.Length > 1 && string.IsNullOrEmpty(VariantName))
			{
				throw new InvalidOperationException("If variants exist they must have a name.");
			}
			else
			{
				foreach (var entry in Course.Variants)
				{
					if (entry != this)
					{
						if (entry.VariantName == this.VariantName)
						{
							throw new InvalidOperationException("Variants must have different names.");
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps the course's variant list in step after the base removal.
		/// </summary>
		protected override void RemoveFromCollections()
		{
			base.RemoveFromCollections();

			Course.RemoveVariant(this);
		}

		/// <summary>
		/// Does nothing for unsaved courses. Otherwise it builds one query for all of the course's
		/// variants with their controls, left joined so variants without controls still come back,
		/// and gives GetDataSet prototype constructors for both record types.
		/// </summary>
		internal static void GetVariantsForCourse(Course course)
		{
			if (!course.IsNewRecord)
			{
				var sqlBuilder = new SqlBuilder();
				var prototypeAll = new CourseVariant(course, true);
				var prototypes = new CourseControl.CourseControlPrototype(prototypeAll);
				sqlBuilder.Append("SELECT " + SqlFieldList(prototypeAll, prototypes.Prototype)
					+ " FROM " + prototypeAll.TableName);
				sqlBuilder.Append(" LEFT JOIN " + prototypes.Prototype.TableName
					+ " ON " + prototypes.CourseVariantId.SqlJoinOn);
				sqlBuilder.Append(" WHERE ");
				sqlBuilder.AddWhereEquals(
					prototypeAll.courseId,
					course.ID
				);

				GetDataSet(course.Database, sqlBuilder,
						() => new CourseVariant(course, true),
						(courseVariant, data) => CreateFromFieldValues(
							course.Database, data,
							() => new CourseControl(courseVariant, true),
							null
						),
						null
					);
			}
		}
		#endregion

		#region Alter Database Structure Related

		/// <summary>
		/// 264 creates the table; 265 fills it with one row per course and distinct control
		/// VariationName, mapping null names to '' and copying the course's CourseCheckingConfig;
		/// 296 alters the name column; 398 renames the config column.
		/// </summary>
		protected override GaldaVio.Data.Database.Patch[] GetPatches()
		{
			return new List<GaldaVio.Data.Database.Patch>(base.GetPatches())
			{
				CreatePatch(264, CreateTable),
				CreatePatch(265, () => "INSERT INTO " + TableName
						+ "(ID, " + courseId.Name + ", " + variantName.Name + ", " + courseVariantConfig.Name + ") "
						+ "SELECT NewID(), CourseID, VariationName, CourseCheckingConfig "
						+ "FROM (SELECT Course.ID AS CourseID, Course.CourseCheckingConfig AS CourseCheckingConfig, ISNULL(CourseControl.VariationName, '') AS VariationName "
						+ "FROM Course LEFT JOIN CourseControl ON Course.ID = CourseControl.CourseID GROUP BY Course.ID, Course.CourseCheckingConfig, ISNULL(CourseControl.VariationName, '')) AS TempTableName"
						),
				CreatePatch(296, variantName.AlterField),
				CreatePatch(398, courseVariantConfig.RenameSql)
			}.ToArray();
		}
		#endregion

		#region Prototype
		/// <summary>
		/// Wraps a prototype variant so that other types can reach its private id, course id and
		/// name fields when building SQL joins and filters.
		/// </summary>
		internal class CourseVariantPrototype
		{
			private CourseVariant proto;

			public CourseVariantPrototype(Course course)
			{
				proto = new CourseVariant(course, true);
			}

			public CourseVariant Prototype
			{
				get
				{
					return proto;
				}
			}

			public DataField Id
			{
				get
				{
					return proto.IDField;
				}
			}

			public DataField CourseId
			{
				get
				{
					return proto.courseId;
				}
			}

			public DataField VariantName
			{
				get
				{
					return proto.variantName;
				}
			}
		}
		#endregion
		#endregion
	}
}
