/*
 * Imports and exports course definitions as a flat CSV in which each row describes one course
 * control, grouped by course name and then variant name. Import reads rows in file order and runs
 * each non-blank row in its own database transaction. A course or variant is created only when its
 * name differs from the previous row's, so the rows of one variant must sit together. Course,
 * variant and control master fields are taken from the first row that creates or first meets each
 * record, and later rows repeating them are only compared with that row. Export writes the same
 * column layout, repeating those shared fields on every control line so the file can be imported
 * again.
 */
using GaldaVio.Base;
using GaldaVio.Base.Measurements;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.CourseVariantConfig;
using GaldaVio.SiTimingBase.CourseControlConfig;
using GaldaVio.SiTimingBase.ControlMasterConfig;
using System;
using System.Collections.Generic;
using Base = GaldaVio.Base;
using System.Linq;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Static CSV import and export for courses, variants, control masters and course controls,
	/// sharing one column layout and the delimiter and flag constants below.
	/// </summary>
	public static class ImportExportCSVCourses
	{
		/// <summary>
		/// Display name for this import and export format.
		/// </summary>
		public const string Name = "SiTiming Course Data";
		/// <summary>
		/// Flag text written on export; import also accepts it in any letter case where it reads a
		/// yes flag.
		/// </summary>
		const string BooleanTrue = "Y";
		/// <summary>
		/// Separates distance from climb in the Measurements column, for example "X~Y" or "~Y" when
		/// only climb is known.
		/// </summary>
		const string MeasurementsDelimiter = "~";
		/// <summary>
		/// Separates the station entries of a control master in the Stations column.
		/// </summary>
		const string StationsDelimiter = "~";
		/// <summary>
		/// Separates the activity names of a course control in the Activities column.
		/// </summary>
		const string ActivitiesDelimiter = "~";
		/// <summary>
		/// Result method text that Import and Export use in place of a legend to mark a points
		/// course with multi-discipline scoring.
		/// </summary>
		const string MultiDisciplineScoreResultMethod = "Multi-Discipline Score";

		/// <summary>
		/// Maps the punch time override flag to its CSV text: true to "First" and false to "Last".
		/// Import compares these texts without regard to case.
		/// </summary>
		private static string PunchTimesOverrideToString(bool value)
		{
			return value ? "First" : "Last";
		}

		/// <summary>
		/// Applies every row of the file to the event and collects errors in the returned result
		/// instead of stopping. A row error leaves the rest of that row, and the other rows, still
		/// being applied.
		/// </summary>
		public static Base.ProcessingResultWithCount Import(Base.Application application, Event eventObj, CSV.CsvOrExcelDetails fileDetails)
		{
			Base.ProcessingResultWithCount result = new Base.ProcessingResultWithCount(application, "Import SiTiming Course Data", Base.ProcessingResultWithCount.CountType.Updated);

			Columns columns = new Columns();
			// The course name, variant name and control number columns are passed to CSV.Read as a
			// separate column set along with the total column count.
			CSV t = CSV.Read(fileDetails, columns.NumberColumns, true, new int[] { columns.CourseName.Number, columns.VariantName.Number, columns.Number.Number });

			// These three maps hold, for each record created or updated in this import, the row
			// that set its fields. CheckField compares later rows against that row.
			Dictionary<Course, CSV.Row> coursesImported = new Dictionary<Course, CSV.Row>();
			Dictionary<CourseVariant, CSV.Row> variantsImported = new Dictionary<CourseVariant, CSV.Row>();
			Dictionary<ControlMaster, CSV.Row> controlMastersImported = new Dictionary<ControlMaster, CSV.Row>();
			// Carries the variant of the previous row across rows and transactions. It decides
			// whether a row starts a new course, starts a new variant or adds a control to the
			// current variant.
			CourseVariant lastVariant = null;
			foreach (CSV.Row row in t.Rows)
			{
				// Blank lines are skipped before a transaction is opened, so they are not counted.
				if (CSV.IsLineEmpty(row)) continue;
				eventObj.Database.RunTransaction(transaction =>
				{
					CourseVariant controlVariant;
					bool updateCourse;
					bool updateCourseVariant;
					// A change of course name starts a course. Example: rows A/1, A/1, A/2, B/1
					// create course A with variant 1, add a control to it, add variant 2 to A,
					// then start course B.
					if (lastVariant == null || lastVariant.Course.Name != row.Contents[columns.CourseName.Number])
					{
						Course course = Course.GetByName(eventObj, row.Contents[columns.CourseName.Number]);
						if (course != null)
						{
							// The existing course record is kept but all its variants are removed,
							// so the variants in the file replace them completely.
							course.DeleteAllVariants(transaction);
						}
						else
						{
							course = new Course(eventObj);
							course.Name = row.Contents[columns.CourseName.Number];
						}
						// Each new course gets its first variant from this row, and both course
						// and variant fields are then read from this row.
						controlVariant = new CourseVariant(course);
						controlVariant.VariantName = row.Contents[columns.VariantName.Number];
						updateCourse = updateCourseVariant = true;
					}
					else if (lastVariant.VariantName != row.Contents[columns.VariantName.Number])
					{
						// Same course name but a new variant name: only the variant fields are
						// read. The course fields are checked against the course's first row.
						controlVariant = new CourseVariant(lastVariant.Course);
						controlVariant.VariantName = row.Contents[columns.VariantName.Number];
						updateCourse = false;
						updateCourseVariant = true;
					}
					else
					{
						// Same course and variant as the previous row, so this row only adds a
						// control and all shared fields are checked.
						controlVariant = lastVariant;
						updateCourse = updateCourseVariant = false;
					}
					lastVariant = controlVariant;

					if (!updateCourse)
					{
						// The course was set from an earlier row, so the result method here must
						// match that row's text exactly.
						CheckField(result, columns, coursesImported[controlVariant.Course], row, columns.ResultMethod.Number);
					}
					else
					{
						bool found = false;
						if (row.Contents[columns.ResultMethod.Number] == MultiDisciplineScoreResultMethod)
						{
							// Multi-discipline scoring is stored as a Points course with a
							// multi-discipline config on the variant. Its empty discipline array
							// is filled in by the Discipline column of each control row.
							controlVariant.Course.ResultMethodExtraOptions = new ResultMethodExtraOptions(ResultMethod.Points, false, false);
							controlVariant.CourseVariantConfig.MultiDisciplineScoreConfig = new CourseVariantConfig.MultiDisciplineScoreConfig();
							controlVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline = new MultiDisciplineScoreConfigDiscipline[0];	// just to flag that there is multi disipline scoring.  Actual disiplines come from punches ehich are in the control file
							found = true;
						}
						else
						{
							// Otherwise the text must equal the legend of one of the result method
							// options for this event, and the relay flag decides which options are
							// offered.
							foreach (ResultMethodExtraOptions option in ResultMethodExtraOptions.GetOptionsAvailable(eventObj.IsRelay))
							{
								if (option.Legend == row.Contents[columns.ResultMethod.Number])
								{
									controlVariant.Course.ResultMethodExtraOptions = option;
									found = true;
									break;
								}
							}
						}
						// On an unknown method the course keeps whatever result method it already
						// had, and the row goes on.
						if (!found)
						{
							result.AddError("Unknown result method.", row);
						}
					}

					// Read after the result method is set from this row. It later decides whether
					// draw resolution and score points are read.
					ResultMethod resultMethod = controlVariant.Course.ResultMethod;
					if (resultMethod == ResultMethod.Points)
					{
						if (!updateCourse)
						{
							CheckField(result, columns, coursesImported[controlVariant.Course], row, columns.DrawResolution.Number);
						}
						else
						{
							CourseConfig.PointsDrawResolution pdr;
							// Enum.TryParse is case-sensitive here and also accepts numeric
							// strings, so the column must hold the enum name exactly as written on
							// export.
							if (Enum.TryParse(row.Contents[columns.DrawResolution.Number], out pdr))
							{
								controlVariant.Course.PointsOptions.DrawResolution = pdr;
							}
							else
							{
								result.AddError("Unknown draw resolution.", row);
							}
						}
					}

					if (!updateCourse)
					{
						CheckField(result, columns, coursesImported[controlVariant.Course], row, columns.Measurements.Number);
					}
					else if (!string.IsNullOrEmpty(row.Contents[columns.Measurements.Number]))
					{
						string[] measurements = row.Contents[columns.Measurements.Number].Split(MeasurementsDelimiter.ToCharArray());
						// Example: "X~Y" gives distance X and climb Y, "~Y" gives climb only, and
						// "X~Y~Z" is rejected.
						if (measurements.Length > 2)
						{
							result.AddError("Measurements need to be two parts maximum.", row);
						}
						else
						{
							Measurement distance = null;
							if (!string.IsNullOrEmpty(measurements[0]))
							{
								distance = MeasurementsHelper.MeasurementFromString(measurements[0]);
								if (distance == null)
								{
									result.AddError("Distance is invalid format.", row);
								}
							}

							Measurement climb = null;
							if (measurements.Length > 1 && !string.IsNullOrEmpty(measurements[1]))
							{
								climb = MeasurementsHelper.MeasurementFromString(measurements[1]);
								if (climb == null)
								{
									result.AddError("Climb is invalid format.", row);
								}
							}
							// Reached even when one part failed to parse. That part is passed as
							// null, so only the part that parsed is set.
							controlVariant.Course.SetMeasurements(distance, climb);
						}
					}

					if (updateCourse)
					{
						// Read before Save, so that a default class is created only for a course
						// that did not exist before this import.
						bool newCourse = controlVariant.Course.IsNewRecord;
						controlVariant.Course.Save(transaction, false, false);
						// From now on this row is the reference row that later rows of this course
						// are checked against.
						coursesImported.Add(controlVariant.Course, row);
						if (newCourse)
						{
							Class newClass = Class.CreateDefaultClass(controlVariant.Course);
							newClass.Save(transaction, false, false);
						}
					}

					// Only a course whose result method is Points and whose variant has a
					// multi-discipline config reads this column.
					if (controlVariant.Course.ResultMethod == ResultMethod.Points && controlVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null)
					{
						if (!updateCourseVariant)
						{
							CheckField(result, columns, variantsImported[controlVariant], row, columns.MultiDisciplineScoreConfig.Number);
						}
						else if (!string.IsNullOrEmpty(row.Contents[columns.MultiDisciplineScoreConfig.Number]))
						{
							// A non-empty value must be XML. It replaces the empty marker config
							// set above with the full serialised config.
							if (!ImportExportCSVMiscellaneous.IsXml(row.Contents[columns.MultiDisciplineScoreConfig.Number]))
							{
								result.AddError("Multi-Discipline Score Config is not XML.", row);
							}
							else
							{
								// Deserialisation errors are reported one by one, but the config
								// that was returned is still assigned.
								var mdsConfig = Base.XmlSerialisationHelper.DeserialiseWithErrors<CourseVariantConfig.MultiDisciplineScoreConfig>(row.Contents[columns.MultiDisciplineScoreConfig.Number]);
								foreach (string error in mdsConfig.Errors)
								{
									result.AddError("Multi-Discipline Score Config Error: " + error, row);
								}
								controlVariant.CourseVariantConfig.MultiDisciplineScoreConfig = mdsConfig.Config;
							}
						}
					}
					// The variant is saved once, after its fields are set and before any of its
					// controls are saved.
					if (updateCourseVariant)
					{
						controlVariant.Save(transaction, false, false);
						variantsImported.Add(controlVariant, row);
					}

					// Control masters are shared across the event by published code. The first row
					// naming a code sets its fields, and every later row naming it only checks
					// them.
					ControlMaster cm = eventObj.GetControlMasterByPublishedCode(row.Contents[columns.PublishedCode.Number]);
					bool updateControlMaster;
					if (cm == null)
					{
						cm = new ControlMaster(eventObj);
						cm.PublishedCode = row.Contents[columns.PublishedCode.Number];
						updateControlMaster = true;
					}
					else
					{
						// An existing master is overwritten from the first row that names it in
						// this import. After that it is in controlMastersImported, so later rows
						// only check it.
						updateControlMaster = !controlMastersImported.ContainsKey(cm);
					}
					if (!updateControlMaster)
					{
						CheckField(result, columns, controlMastersImported[cm], row, columns.Stations.Number);
					}
					else if (string.IsNullOrEmpty(row.Contents[columns.Stations.Number]))
					{
						// An empty Stations column clears the master's station configuration.
						cm.StationsConfig = null;
					}
					else
					{
						var stations = new System.Collections.Generic.List<SiTimingBase.ControlMasterConfig.Station>();
						// Empty entries from doubled delimiters are dropped before parsing. A
						// plain integer is a Control station with that electronic code.
						foreach (string stationText in row.Contents[columns.Stations.Number].Split(StationsDelimiter.ToCharArray(),StringSplitOptions.RemoveEmptyEntries))
						{
							var station = new SiTimingBase.ControlMasterConfig.Station();
							int electronicCode;
							if (int.TryParse(stationText, out electronicCode))
							{
								station.ElectronicCode = electronicCode;
								station.StationMode = StationMode.Control;
							}
							else
							{
								bool found = false;
								// Otherwise the text must begin with a mode name (any letter case)
								// or its short form. The first mode in enum order that matches
								// wins, because every matching branch breaks. Example: "control31"
								// matches Control and leaves "31" as the code.
								foreach (StationMode stationMode in Enum.GetValues(typeof(StationMode)))
								{
									string remain = null;
									if (stationText.ToUpper().StartsWith(stationMode.ToString().ToUpper()))
									{
										remain = stationText.Substring(stationMode.ToString().Length);
									}
									else if (stationText.ToUpper().StartsWith(Base.StationModeConstants.GetStationModeShort(stationMode)))
									{
										remain = stationText.Substring(Base.StationModeConstants.GetStationModeShort(stationMode).Length);
									}
									if (remain != null)
									{
										station.StationMode = stationMode;
										found = true;
										remain = remain.Trim();
										if (string.IsNullOrEmpty(remain))
										{
											break;      // no more content
										}
										else if (int.TryParse(remain, out electronicCode))
										{
											station.ElectronicCode = electronicCode;
											break;
										}
										else if (Enum.TryParse<Base.SiacFunctionCodes>(remain, out SiacFunctionCodes siacFunctionCode))
										{
											if (stationMode != StationMode.AccessFunction)
											{
												result.AddError("Found SIAC function code when station mode is not SIAC function!", row);
												break;
											}
											station.ElectronicCode = (int)siacFunctionCode;
											break;
										}
										else
										{
											result.AddError("Unrecognised text in station after the mode.", row);
											break;
										}
									}
								}
								if (!found)
								{
									result.AddError("Unrecognised text in station.", row);
								}
							}
							if (station.ElectronicCode != null || station.StationMode != null)     // don't add a blank station - it'll be in the form "~~687532~843~~565~" after the split above for example
							{
								stations.Add(station);
							}
						}
						// The parsed stations replace the master's whole station list, including
						// any station that had a parse error but still got a mode.
						cm.StationsConfig = stations.ToArray();
					}

					// When course controls may not carry their own description, the Description
					// column belongs to the master. Otherwise it is stored on the course control
					// further down.
					if (!eventObj.ControlNamingModel.AllowCourseControlDescription)
					{
						if (!updateControlMaster)
						{
							CheckField(result, columns, controlMastersImported[cm], row, columns.Description.Number);
						}
						else
						{
							cm.Description = row.Contents[columns.Description.Number];
						}
					}

					if (eventObj.ControlNamingModel.AllowShortDescription)
					{
						if (!updateControlMaster)
						{
							CheckField(result, columns, controlMastersImported[cm], row, columns.ShortDescription.Number);
						}
						else
						{
							cm.ShortDescription = row.Contents[columns.ShortDescription.Number];
						}
					}

					if (!updateControlMaster)
					{
						CheckField(result, columns, controlMastersImported[cm], row, columns.InterimResults.Number);
					}
					else
					{
						// Only "Y" in any letter case turns interim results on. Any other text,
						// including empty, turns them off.
						cm.InterimResults = row.Contents[columns.InterimResults.Number].ToUpper() == "Y";
					}
					if (!updateControlMaster)
					{
						CheckField(result, columns, controlMastersImported[cm], row, columns.PunchingWindow.Number);
					}
					else
					{
						// TimeSpan.TryParse reads "00:05:00" as five minutes but a bare "5" as
						// five days. An empty or invalid value leaves the window null.
						TimeSpan? punchWindow = null;
						if (!string.IsNullOrEmpty(row.Contents[columns.PunchingWindow.Number]))
						{
							TimeSpan punchWindowSpan;
							if (!TimeSpan.TryParse(row.Contents[columns.PunchingWindow.Number], out punchWindowSpan))
							{
								result.AddError("Punching window not a valid time.", row);
							}
							else
							{
								punchWindow = punchWindowSpan;
							}
						}
						cm.PunchWindow = punchWindow;
					}
					if (!updateControlMaster)
					{
						CheckField(result, columns, controlMastersImported[cm], row, columns.PunchTimeOverride.Number);
					}
					else if (string.IsNullOrEmpty(row.Contents[columns.PunchTimeOverride.Number]))
					{
						cm.UseMinTimesOverride = null;
					}
					else if (row.Contents[columns.PunchTimeOverride.Number].ToUpper() == PunchTimesOverrideToString(false).ToUpper())
					{
						cm.UseMinTimesOverride = false;
					}
					else if (row.Contents[columns.PunchTimeOverride.Number].ToUpper() == PunchTimesOverrideToString(true).ToUpper())
					{
						cm.UseMinTimesOverride = true;
					}
					else
					{
						result.AddError("Punch Time Override invalid.", row);
					}
					// The master is saved once, after all its fields from this row are applied,
					// and this row becomes its reference row.
					if (updateControlMaster)
					{
						cm.Save(transaction, false, false);
						controlMastersImported.Add(cm, row);
					}

					// Without a usable control number the row stops here, so no course control is
					// created for it.
					int? controlNumber = CourseControl.ConvertNumberFromPresentation(row.Contents[columns.Number.Number]);
					if (controlNumber == null)
					{
						result.AddError("Unknown control number.", row);
						return;
					}

					bool duplicate = false;
					// Control numbers must be unique within a variant. A repeated number is
					// reported and that row's control is not created.
					foreach (CourseControl control in controlVariant.Controls)
					{
						if (control.Number == controlNumber.Value)
						{
							result.AddError("Control number is duplicate.", row);
							duplicate = true;
							break;
						}
					}
					if (!duplicate)
					{
						CourseControl control = new CourseControl(controlVariant);
						control.Number = controlNumber.Value;
						control.ControlMaster = cm;
						if (eventObj.ControlNamingModel.AllowCourseControlDescription)
						{
							control.Description = row.Contents[columns.Description.Number];
						}
						// The published number is optional. A non-numeric value is reported and
						// leaves it unset.
						if (!string.IsNullOrEmpty(row.Contents[columns.PublishedNumber.Number]))
						{
							int publishedNumber;
							if (!int.TryParse(row.Contents[columns.PublishedNumber.Number], out publishedNumber))
							{
								result.AddError("Published number not numeric.", row);
							}
							else
							{
								control.PublishedNumber = publishedNumber;
							}
						}
						bool ok = false;
						// The text must equal the string form of one of the control types this
						// variant allows. If nothing matches, the type is left as the new
						// CourseControl sets it.
						foreach (ControlType controlType in controlVariant.AllowedControlTypes)
						{
							if (ControlTypeHelper.ControlTypeToString(controlType) == row.Contents[columns.ControlType.Number])
							{
								control.ControlType = controlType;
								ok = true;
							}
						}
						if (!ok)
						{
							result.AddError("Unknown or not allowed control type.", row);
						}
						if (!string.IsNullOrEmpty(row.Contents[columns.Excluded.Number]))
						{
							// Support for Excluded Y|N and Excluded [Time] where Time > 0
							TimeSpan value;
							// Example: "00:02:00" parses, so the control is excluded with a
							// two-minute limit. "Y" does not parse as a time and falls through to
							// the plain excluded case.
							if (!TimeSpan.TryParse(row.Contents[columns.Excluded.Number], out value))
							{
								if (row.Contents[columns.Excluded.Number].ToUpper() == "Y") //i.e. CSV contained a Y but not a Time
								{
									control.ExcludeFromTime = CourseControl.LegTimeExcluded.Excluded;
								}
								else
								{
									result.AddError("Excluded unknown format.", row);
								}
							}
							else // if a string was successfully parsed into a TimeSpan
							{
								//------ CSV exported with v43 and up  ------
								// we now know the string contains a valid timespan value
								control.ExcludeFromTime = CourseControl.LegTimeExcluded.Excluded;
								control.ExcludedLimit = value;
							}
						}
						if (!string.IsNullOrEmpty(row.Contents[columns.MissedPenalty.Number]))
						{
							TimeSpan value;
							if (!TimeSpan.TryParse(row.Contents[columns.MissedPenalty.Number], out value))
							{
								result.AddError("Missed Penalty not a valid time.", row);
							}
							else
							{
								control.MissedPenalty = value;
							}
						}
						if (!string.IsNullOrEmpty(row.Contents[columns.VisitedBonus.Number]))
						{
							TimeSpan value;
							if (!TimeSpan.TryParse(row.Contents[columns.VisitedBonus.Number], out value))
							{
								result.AddError("Visited Bonus not a valid time.", row);
							}
							else
							{
								control.VisitedBonus = value;
							}
						}
						// Score points are read only for Points courses, using the result method
						// captured from this row's course.
						if (resultMethod == ResultMethod.Points && !string.IsNullOrEmpty(row.Contents[columns.ScorePoints.Number]))
						{
							int value;
							if (int.TryParse(row.Contents[columns.ScorePoints.Number], out value))
							{
								control.ScorePoints = value;
							}
							else
							{
								result.AddError("Score Points not numeric.", row);
							}
						}
						// Discipline names are collected from the control rows. Example: controls
						// with Run, Run, Bike grow the variant's list to Run and Bike, and the
						// variant is saved again each time a new name is added.
						if (controlVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null && !string.IsNullOrEmpty(row.Contents[columns.Discipline.Number]))
						{
							bool disciplineFound = false;
							foreach (SiTimingBase.CourseVariantConfig.MultiDisciplineScoreConfigDiscipline discipline in controlVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline)
							{
								if (discipline.Name == row.Contents[columns.Discipline.Number])
								{
									disciplineFound = true;
									break;
								}
							}
							if (!disciplineFound)
							{
								List<SiTimingBase.CourseVariantConfig.MultiDisciplineScoreConfigDiscipline> newDisciplines = new List<CourseVariantConfig.MultiDisciplineScoreConfigDiscipline>(controlVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline);
								SiTimingBase.CourseVariantConfig.MultiDisciplineScoreConfigDiscipline newDiscipline = new CourseVariantConfig.MultiDisciplineScoreConfigDiscipline();
								newDiscipline.Name = row.Contents[columns.Discipline.Number];
								newDisciplines.Add(newDiscipline);
								controlVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline = newDisciplines.ToArray();
								controlVariant.Save(transaction, false, false);
							}
							control.Discipline = row.Contents[columns.Discipline.Number];
						}
						// Stage names are read only when the course uses stages, and the text is
						// copied as is.
						if (controlVariant.Course.UseStages)
						{
							control.StageName = row.Contents[columns.StageName.Number];
						}
						// Activities are read only when activity reporting is on. Split keeps
						// empty entries, so "a~~b" gives three items.
						if (eventObj.GetActivityOption(ActivityOptions.UseActivityReporting) && !string.IsNullOrEmpty(row.Contents[columns.Activities.Number]))
						{
							control.Activities = row.Contents[columns.Activities.Number].Split(ActivitiesDelimiter.ToCharArray());
						}
						// A number to punch is accepted only when the event has lazy punching on.
						if (!string.IsNullOrEmpty(row.Contents[columns.NumberToPunch.Number]))
						{
							if (!eventObj.LazyPunching)
							{
								result.AddError("Number to punch supplied but Lazy punching not enabled.");
							}
							else
							{
								int value;
								if (int.TryParse(row.Contents[columns.NumberToPunch.Number], out value))
								{
									control.NumberToPunch = value;
								}
								else
								{
									result.AddError("Number to punch not numeric.", row);
								}
							}
						}
						if (!string.IsNullOrEmpty(row.Contents[columns.MinLegTime.Number]))
						{
							TimeSpan value;
							if (!TimeSpan.TryParse(row.Contents[columns.MinLegTime.Number], out value))
							{
								result.AddError("Min Leg Time not a valid time.", row);
							}
							else
							{
								control.MinLegTime = value;
							}
						}
						if (!string.IsNullOrEmpty(row.Contents[columns.BlockPunchesBefore.Number]))
						{
							// ParseTimeOfDay returns null when the text is not a time it accepts,
							// and that is reported as an error.
							TimeSpan? value = ImportExportCSVMiscellaneous.ParseTimeOfDay(eventObj, row.Contents[columns.BlockPunchesBefore.Number]);
							if (value == null)
							{
								result.AddError("Block Punches Before not a valid time.", row);
							}
							else
							{
								control.BlockPunchesBefore = value;
							}
						}
						if (!string.IsNullOrEmpty(row.Contents[columns.BlockPunchesAfter.Number]))
						{
							TimeSpan? value = ImportExportCSVMiscellaneous.ParseTimeOfDay(eventObj, row.Contents[columns.BlockPunchesAfter.Number]);
							if (value == null)
							{
								result.AddError("Block Punches After not a valid time.", row);
							}
							else
							{
								control.BlockPunchesAfter = value;
							}
						}

						if (!string.IsNullOrEmpty(row.Contents[columns.IdentifierControl.Number]))
						{
							// Only "Y" in any letter case sets the flag. Other text is ignored
							// without an error.
							if (row.Contents[columns.IdentifierControl.Number].ToUpper() == "Y")
							{
								control.IdentifierControl = true;
							}
						}
						if (!string.IsNullOrEmpty(row.Contents[columns.TimePrecendence.Number]))
						{
							// A non-XML value is read as a time of day and becomes one mass-start
							// precedence at that time. This is the same shorthand that Export
							// writes for that case.
							if (!ImportExportCSVMiscellaneous.IsXml(row.Contents[columns.TimePrecendence.Number]))
							{
								TimeSpan? precedence = ImportExportCSVMiscellaneous.ParseTimeOfDay(eventObj, row.Contents[columns.TimePrecendence.Number]);
								if (precedence == null)
								{
									result.AddError("Time Precendence not a valid time or XML.", row);
								}
								else
								{
									CourseControlTimePrecedence newPrecedence = TimePrecedenceHelper.CreatePrecedence(TimePrecedence.Mass);
									newPrecedence.MassStartTime = precedence;
									control.TimePrecedence = new CourseControlTimePrecedence[] { newPrecedence };
								}
							}
							else
							{
								// XML holds the full precedence list wrapped in its container
								// type. Errors are reported and the list that was returned is
								// still assigned.
								var timePrecedence = Base.XmlSerialisationHelper.DeserialiseWithErrors<CourseControlConfigCourseControlTimePrecedences>(row.Contents[columns.TimePrecendence.Number]);
								foreach (string error in timePrecedence.Errors)
								{
									result.AddError("Time Precendence Error: " + error, row);
								}
								control.TimePrecedence = timePrecedence.Config.CourseControlTimePrecedence;
							}
						}
						if (!string.IsNullOrEmpty(row.Contents[columns.TimeLimitConfig.Number]))
						{
							// The time limit config is accepted only as XML. Any other text is
							// reported as an error and leaves it unset.
							if (!ImportExportCSVMiscellaneous.IsXml(row.Contents[columns.TimeLimitConfig.Number]))
							{
								result.AddError("Time Limit Config is not XML.", row);
							}
							else
							{
								var timeLimitConfig = Base.XmlSerialisationHelper.DeserialiseWithErrors<CourseControlTimeLimit>(row.Contents[columns.TimeLimitConfig.Number]);
								foreach (string error in timeLimitConfig.Errors)
								{
									result.AddError("Time Limit Config Error: " + error, row);
								}
								control.TimeLimitConfig = timeLimitConfig.Config;
							}
						}
						// The control is saved last, after every field from the row has been
						// applied.
						control.Save(transaction, false, false);
					}


				},
				() =>
				{
					// Runs after a row's transaction completes and counts the row as updated.
					result.AddProcessed(Base.ProcessingResultWithCount.CountType.Updated);
				},
				(e) =>
				{
					// Runs when the row's transaction throws. It marks the whole import as failed
					// and records the exception against the row.
					result.AddProcessed(Base.ProcessingResultWithCount.CountType.Added);
					result.Failed = true;
					result.AddError(e, row);
				}
				);
			}
			return result;
		}

		/// <summary>
		/// Compares the raw cell text of one column between the reference row and the current row.
		/// The comparison is an exact string match, so "y" and "Y" count as inconsistent even where
		/// import treats them the same.
		/// </summary>
		private static void CheckField(Base.ProcessingResultWithCount result, Columns columns, CSV.Row rowReference, CSV.Row rowCheck, int columnNumber)
		{
			if (rowCheck.Contents[columnNumber] != rowReference.Contents[columnNumber])
			{
				result.AddError("Inconsistent " + columns.Titles[columnNumber] + ".", rowCheck);
			}
		}

		/// <summary>
		/// Column layout shared by Import and Export. Columns are registered in construction order,
		/// so each NotUsedColumn holds a place and reordering these lines changes the column
		/// numbers on both sides.
		/// </summary>
		private class Columns : ColumnsBase
		{
			public Columns() : base(false)
			{
				CourseName = new Column(this.columns);
				VariantName = new Column(this.columns);
				Number = new Column(this.columns);
				ResultMethod = new Column(this.columns);
				DrawResolution = new Column(this.columns);
				Measurements = new Column(this.columns);
				new NotUsedColumn(this.columns);	// no longer stored in database as GPSData
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				MultiDisciplineScoreConfig = new Column(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				PublishedCode = new Column(this.columns);
				Stations = new Column(this.columns);
				Description = new Column(this.columns);
				ShortDescription = new Column(this.columns);
				InterimResults = new Column(this.columns);
				PunchingWindow = new Column(this.columns);
				PunchTimeOverride = new Column(this.columns);
				StopControl = new Column(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				PublishedNumber = new Column(this.columns);
				ControlType = new Column(this.columns);
				Excluded = new Column(this.columns);
				MissedPenalty = new Column(this.columns);
				VisitedBonus = new Column(this.columns);
				ScorePoints = new Column(this.columns);
				Discipline = new Column(this.columns);
				StageName = new Column(this.columns);
				Activities = new Column(this.columns);
				NumberToPunch = new Column(this.columns);
				MinLegTime = new Column(this.columns);
				BlockPunchesBefore = new Column(this.columns);
				BlockPunchesAfter = new Column(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				IdentifierControl = new Column(this.columns);
				TimePrecendence = new Column(this.columns);
				TimeLimitConfig = new Column(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
				new NotUsedColumn(this.columns);
			}
			public Column CourseName { get; private set; }
			public Column VariantName { get; private set; }
			public Column Number { get; private set; }
			public Column ResultMethod { get; private set; }
			public Column DrawResolution { get; private set; }
			public Column Measurements { get; private set; }
			public Column MultiDisciplineScoreConfig { get; private set; }
			public Column PublishedCode { get; private set; }
			public Column Stations { get; private set; }
			public Column Description { get; private set; }
			public Column ShortDescription { get; private set; }
			public Column InterimResults { get; private set; }
			public Column StopControl { get; private set; }
			public Column PunchingWindow { get; private set; }
			public Column PunchTimeOverride { get; private set; }
			public Column PublishedNumber { get; private set; }
			public Column ControlType { get; private set; }
			public Column Excluded { get; private set; }
			public Column MissedPenalty { get; private set; }
			public Column VisitedBonus { get; private set; }
			public Column ScorePoints { get; private set; }
			public Column Discipline { get; private set; }
			public Column StageName { get; private set; }
			public Column Activities { get; private set; }
			public Column NumberToPunch { get; private set; }
			public Column MinLegTime { get; private set; }
			public Column BlockPunchesBefore { get; private set; }
			public Column BlockPunchesAfter { get; private set; }
			public Column IdentifierControl { get; private set; }
			public Column TimePrecendence { get; private set; }
			public Column TimeLimitConfig { get; private set; }
		}

		/// <summary>
		/// Builds one CSV line for each control of each variant of each course, in that nesting
		/// order. Course, variant and master fields are repeated on every line, so Import's
		/// consistency checks pass when the file is read back.
		/// </summary>
		public static CSV Export(Event eventObj)
		{
			Columns columns = new Columns();
			CSV result = new CSV(columns.NumberColumns);
			result.Titles = columns.Titles;

			foreach (Course course in Course.GetCoursesForEvent(eventObj))
			{
				foreach (CourseVariant variant in course.Variants)
				{
					foreach (CourseControl control in variant.Controls)
					{
						// Each control gets a fresh line, so any column not written below keeps
						// the template's default.
						string[] line = result.CreateLineTemplate();
						line[columns.CourseName.Number] = course.Name;
						line[columns.VariantName.Number] = variant.VariantName;
						line[columns.Number.Number] = CourseControl.ConvertNumberForPresentation(control.Number);
						// The first variant's config decides whether the result method is written
						// as the multi-discipline marker. This matches Import, which sets that
						// config on the variant created with the course.
						if (course.ResultMethod == ResultMethod.Points && course.FirstVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null)
						{
							line[columns.ResultMethod.Number] = MultiDisciplineScoreResultMethod;
						}
						else
						{
							line[columns.ResultMethod.Number] = course.ResultMethodExtraOptions.Legend;
						}
						// Draw resolution is written only for Points courses, mirroring the
						// condition on import.
						switch (course.ResultMethod)
						{
							case ResultMethod.Points:
								line[columns.DrawResolution.Number] = course.PointsOptions.DrawResolution.ToString();
								break;
						}

						// Climb always goes in the second slot. Example: distance only gives "X",
						// climb only gives "~Y", both give "X~Y", and neither gives an empty cell.
						List<string> measurements = new List<string>();
						if (course.Distance != null)
						{
							measurements.Add(MeasurementsHelper.MeasurementToString(course.Distance));
						}
						else if (course.Climb != null)
						{
							measurements.Add(string.Empty);
						}
						if (course.Climb != null)
						{
							measurements.Add(MeasurementsHelper.MeasurementToString(course.Climb));
						}
						line[columns.Measurements.Number] = string.Join(MeasurementsDelimiter, measurements.ToArray());
						if (variant.CourseVariantConfig.MultiDisciplineScoreConfig != null)
						{
							// Line breaks are removed so the XML stays inside one CSV cell.
							line[columns.MultiDisciplineScoreConfig.Number] = Base.XmlSerialisationHelper.Serialise(variant.CourseVariantConfig.MultiDisciplineScoreConfig).Replace("\r\n", String.Empty);
						}
						line[columns.PublishedCode.Number] = control.ControlMaster.PublishedCode;
						line[columns.Stations.Number] = Base.CommonFunctions.GenericJoin(StationsDelimiter, control.ControlMaster.Stations, scc => scc.ToString(false, true));
						// The course control's own description is used when allowed and not empty.
						// Otherwise the master's description is written.
						string description = null;
						if (eventObj.ControlNamingModel.AllowCourseControlDescription)
						{
							description = control.Description;
						}
						if (string.IsNullOrEmpty(description))
						{
							description = control.ControlMaster.Description;
						}
						line[columns.Description.Number] = description;
						if (eventObj.ControlNamingModel.AllowShortDescription)
						{
							line[columns.ShortDescription.Number] = control.ControlMaster.ShortDescription;
						}
						if (control.ControlMaster.InterimResults)
						{
							line[columns.InterimResults.Number] = BooleanTrue;
						}
						if (control.ControlMaster.StopControl)
						{
							line[columns.StopControl.Number] = BooleanTrue;
						}
						if (control.ControlMaster.PunchWindow != null)
						{
							// Elapsed times are written in the event's calculation format, which
							// Import reads back with TimeSpan.TryParse.
							line[columns.PunchingWindow.Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Calculation, control.ControlMaster.PunchWindow.Value);
						}
						if (control.ControlMaster.UseMinTimesOverride != null)
						{
							line[columns.PunchTimeOverride.Number] = PunchTimesOverrideToString(control.ControlMaster.UseMinTimesOverride.Value);
						}
						if (control.PublishedNumber != null)
						{
							line[columns.PublishedNumber.Number] = control.PublishedNumber.Value.ToString();
						}
						line[columns.ControlType.Number] = ControlTypeHelper.ControlTypeToString(control.ControlType);
						// Any exclusion other than No is written as its time limit when one is
						// set, otherwise as the yes flag.
						if (control.ExcludeFromTime != CourseControl.LegTimeExcluded.No)
						{
							if (control.ExcludedLimit != null)
							{
								line[columns.Excluded.Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Calculation, control.ExcludedLimit.Value);
							}
							else
							{
								line[columns.Excluded.Number] = BooleanTrue;															// in version 43 and above export the time of the ExcludedLimit or Y for 42 and below compatibility 
							}
						}
						if (control.MissedPenalty != null)
						{
							line[columns.MissedPenalty.Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Calculation, control.MissedPenalty.Value);
						}
						if (control.VisitedBonus != null)
						{
							line[columns.VisitedBonus.Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Calculation, control.VisitedBonus.Value);
						}
						if (course.ResultMethod == ResultMethod.Points)
						{
							// Written for every control of a Points course, including zero.
							line[columns.ScorePoints.Number] = control.ScorePoints.ToString();
						}
						if (variant.CourseVariantConfig.MultiDisciplineScoreConfig != null)
						{
							line[columns.Discipline.Number] = control.Discipline;
						}
						if (course.UseStages)
						{
							line[columns.StageName.Number] = control.StageName;
						}
						if (eventObj.GetActivityOption(ActivityOptions.UseActivityReporting))
						{
							line[columns.Activities.Number] = string.Join(ActivitiesDelimiter, control.Activities);
						}
						if (control.NumberToPunch != null)
						{
							line[columns.NumberToPunch.Number] = control.NumberToPunch.Value.ToString();
						}
						if (control.MinLegTime != null)
						{
							line[columns.MinLegTime.Number] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Calculation, control.MinLegTime.Value);
						}
						if (control.BlockPunchesBefore != null)
						{
							// Time-of-day values are formatted by the event, and Import parses
							// them back through ParseTimeOfDay.
							line[columns.BlockPunchesBefore.Number] = eventObj.FormatTimespanTimeOfDay(TimeFormatType.Calculation, control.BlockPunchesBefore.Value, true);
						}
						if (control.BlockPunchesAfter != null)
						{
							line[columns.BlockPunchesAfter.Number] = eventObj.FormatTimespanTimeOfDay(TimeFormatType.Calculation, control.BlockPunchesAfter.Value, true);
						}
						if (control.IdentifierControl == true)
						{
							line[columns.IdentifierControl.Number] = BooleanTrue;
						}
						// A single Punching precedence writes nothing. A single mass-start
						// precedence with a time is written as a time of day, and anything else is
						// written as XML on one line.
						if (control.TimePrecedence.Length != 1 || control.TimePrecedence[0].Source != TimePrecedence.Punching)
						{
							if (control.TimePrecedence.Length == 1 && control.TimePrecedence[0].Source == TimePrecedence.Mass && control.TimePrecedence[0].MassStartTime != null)
							{
								line[columns.TimePrecendence.Number] = eventObj.FormatTimespanTimeOfDay(TimeFormatType.Calculation, control.TimePrecedence[0].MassStartTime.Value, true);
							}
							else
							{
								// The list is wrapped in the same container type that Import
								// deserialises from this column.
								CourseControlConfigCourseControlTimePrecedences temp = new CourseControlConfigCourseControlTimePrecedences();
								temp.CourseControlTimePrecedence = control.TimePrecedence;
								line[columns.TimePrecendence.Number] = Base.XmlSerialisationHelper.Serialise(temp).Replace("\r\n", String.Empty);
							}
						}
						if (control.TimeLimitConfig != null)
						{
							// Serialised as single-line XML, the only form Import accepts for this
							// column.
							line[columns.TimeLimitConfig.Number] = Base.XmlSerialisationHelper.Serialise(control.TimeLimitConfig).Replace("\r\n", String.Empty);
						}
						result.AddLine(line);
					}
				}
			}
			return result;
		}
	}
}
