/*
 * Builds an event's main results page. For each course and class named in the export settings it
 * adds a results table, plus handicap, category and eligibility tables when those are enabled. It
 * can also attach a PDF of the same results. The constructor does this in order: the course/class
 * helper and interim result settings must exist before publishing. The PDF comes last because it
 * prints exactly the groupings that were published.
 */
namespace GaldaVio.SiTimingBase
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using GaldaVio.Base;
	using GaldaVio.SiTimingBase.HTMLExportConfig;

	public partial class HTMLExport
	{
		private partial class HTMLFileEventResults : HTMLFileIndividualResults
		{
			private readonly HTMLFile.DetailsSetInfo DetailsSetStages;

			private readonly HTMLFile.DetailsSetInfo DetailsSetSectors;

			private readonly HTMLFile.DetailsSetInfo DetailsSetActivities;

			private readonly HTMLFile.DetailsSetInfo DetailsSetTimeLimits;

			private readonly HTMLFile.DetailsSetInfo DetailsSetLaps;

			private readonly HTMLFile.DetailsSetInfo DetailsSetPointsMatrix;

			private readonly HTMLFile.DetailsSetInfo DetailsSetComplexScoring;

			private readonly HTMLFile.DetailsSetInfo DetailsSetSplits;

			private readonly HTMLFile.DetailsSetInfo DetailsSetSplitsTimeBehind;

			private readonly HTMLFile.DetailsSetInfo DetailsSetSplitsTimeLoss;

			// Members:

			private Dictionary<Guid, BadgeCalcHelper.BadgeStandardClass> badgeStandardLookup = new Dictionary<Guid, BadgeCalcHelper.BadgeStandardClass>();

			private Dictionary<Course, Dictionary<int, Dictionary<FastestLapsType, HTMLFileFastestLaps>>> htmlFileFastestLaps = new Dictionary<Course, Dictionary<int, Dictionary<FastestLapsType, HTMLFileFastestLaps>>>();

			private HTMLExportEventSettings settings;

			// vvvvvvvvvvvvv   classes and courses vvvvvvvvvvvvv
			private CourseClassHelperEvent courseClassHelper;
			// ^^^^^^^^^^^^^   classes and courses ^^^^^^^^^^^^^

			private InterimResultSettings irs;

			public HTMLFileEventResults(
					HTMLExport coordinator,
					Event eventObj,
					string filenameNoPath,
					HTMLExportConfig.HTMLExportLinkTo backToPage,
					HTMLExportEventSettings settings,
					HTMLExportNamedItem[] classesConfig,
					HTMLExportNamedItem[] coursesConfig)
						: base(
								coordinator,
								eventObj,
								filenameNoPath,
								false,
								backToPage,
								HtmlPageTitleCreator.Create(HTMLFileEventResults.PageContentsName(eventObj), eventObj),
								HTMLExport.CreateMetaTags(eventObj),
								settings.HTMLExportResultSettings)
			{
				// Sectors is created under Stages, and Time Behind and Time Loss under Splits, so
				// the parent sets must be built first.
				this.DetailsSetStages = new HTMLFile.DetailsSetInfo(this, "Stages");
				this.DetailsSetSectors = new HTMLFile.DetailsSetInfo(this, "Sectors", this.DetailsSetStages.SetName);
				this.DetailsSetActivities = new HTMLFile.DetailsSetInfo(this, "Activities");
				this.DetailsSetTimeLimits = new HTMLFile.DetailsSetInfo(this, "Sections");
				this.DetailsSetLaps = new HTMLFile.DetailsSetInfo(this, "Laps");
				this.DetailsSetPointsMatrix = new HTMLFile.DetailsSetInfo(this, "Points Matrix");
				this.DetailsSetComplexScoring = new HTMLFile.DetailsSetInfo(this, "Breakdown");
				this.DetailsSetSplits = new HTMLFile.DetailsSetInfo(this, "Splits");
				this.DetailsSetSplitsTimeBehind = new HTMLFile.DetailsSetInfo(this, "Time Behind", this.DetailsSetSplits.SetName, true);
				this.DetailsSetSplitsTimeLoss = new HTMLFile.DetailsSetInfo(this, "Time Loss", this.DetailsSetSplits.SetName, true);

				this.settings = settings;

				this.courseClassHelper = new CourseClassHelperEvent(eventObj);
				// Interim result settings are needed by the PDF job below.
				this.irs = HTMLExport.InterimResultSelectionValueFromConfig(settings.InterimResults, eventObj);

				// Badge standards are keyed by class ID, and Add throws if two badge classes share
				// one. LevelA selects the A standards, and any other non-None value selects the
				// other level.
				if (settings.BadgeStandards != BadgeStandardsExport.None)
				{
					Event evt = eventObj;
					bool isA = settings.BadgeStandards == BadgeStandardsExport.LevelA;
					BadgeCalcHelper.ReportErrorDelegate report = (message) => this.coordinator.logMessage(message);
					foreach (BadgeCalcHelper.BadgeStandardClass badgeClass in BadgeCalcHelper.GetBadgeStandards(evt, isA, report))
					{
						this.badgeStandardLookup.Add(badgeClass.Class.ID, badgeClass);
					}
				}

				{
					// Classes are published before courses, and the list keeps only groupings that
					// were found, in that order.
					var courseClassesInPlay = new List<ICourseClass>();
					courseClassesInPlay.AddRange(this.PublishCourseClasses(false, classesConfig, settings.ClassSettings?.HTMLExportCourseClassSettings));
					courseClassesInPlay.AddRange(this.PublishCourseClasses(true, coursesConfig, settings.CourseSettings?.HTMLExportCourseClassSettings));

					// vvvvvvvvvvvvv   PDF file vvvvvvvvvvvvv
					if (settings.HTMLExportResultSettings.ResultsPDF)
					{
						// The PDF is rendered into a memory stream and registered as an extra file
						// named after the page, so results.html gives results_results.pdf. A link
						// is added to the page and the job's errors are logged.
						PrintEventResults.ExtraColumns extraColumns = PrintEventResults.ExtraColumns.Activities | PrintEventResults.ExtraColumns.StageTimes |
								PrintEventResults.ExtraColumns.ComplexScoringColumns;
						var ms = new MemoryStream();
						var pj = new PrintEventResults(
								this.coordinator.application,
								PrintJobParameters.CreateForPdfStream(this.coordinator.application, ms, eventObj.Config.PrintEventResultsLandscape, eventObj.Config.PrintEventResultsPercentageFontSize),
								eventObj,
								true,
								false,
								true,
								null,
								new PrintIndividualResultsBase.CategoryResultsFormat(PrintIndividualResultsBase.CategoryResultsFormat.None),
								new PrintIndividualResultsBase.ExtraResultsFormat(PrintIndividualResultsBase.ExtraResultsFormat.None),
								null,
								courseClassesInPlay.ToArray(),
								this.irs,
								settings.BadgeStandards,
								settings.ColourStandards,
								extraColumns);
						var hf = new PrintJobPdf(Path.GetFileNameWithoutExtension(filenameNoPath) + "_results.pdf", ms, pj);
						this.AddOtherResultsFileLink(hf, "Results PDF");
						this.coordinator.extraFiles.Add(hf);

						foreach (var msg in pj.Errors)
						{
							this.coordinator.logMessage(msg);
						}
					}

					// ^^^^^^^^^^^^^   PDF file ^^^^^^^^^^^^^
				}
			}

			public static string PageContentsName(Event eventObj)
			{
				// Gives "Course Results" for relay events and "Results" otherwise.
				return (eventObj.IsRelay ? "Course " : string.Empty) + "Results";
			}

			/// <summary>
			/// Adds the tables for each configured name and returns the groupings found. Nothing is
			/// published when either the name list or the settings are null. For each grouping the
			/// order is the main table, the handicap table, one table per category and one per
			/// eligibility field.
			/// </summary>
			private ICourseClass[] PublishCourseClasses(bool courseBased, HTMLExportNamedItem[] coursesClassesConfig, HTMLExportConfig.HTMLExportCourseClassSettings courseClassSettings)
			{
				var retval = new List<ICourseClass>();

				if (coursesClassesConfig != null && courseClassSettings != null)
				{
					foreach (HTMLExportNamedItem courseClassItem in coursesClassesConfig)
					{
						var courseClass = this.courseClassHelper.GetCourseClass(courseBased, courseClassItem.Name);

						// An unknown name is logged and skipped, and the remaining names still go
						// ahead.
						if (courseClass == null)
						{
							this.coordinator.logMessage("Cannot find " + (courseBased ? "course" : "class") + " " + courseClassItem.Name);
						}
						else
						{
							// Entries are fetched once and shared by every table of this grouping.
							var ents = courseClass.GetEntries();

							this.AddTable(courseClassSettings, courseClass, ents, true);

							// The extra handicap table is made only for the Standard handicap
							// result type, not for other non-None types.
							if (courseClassSettings.HandicapResults && HandicapTypeHelper.HandicapResultsApply(courseClass)
									== HandicapTypeHelper.HandicapResultType.Standard)
							{
								this.AddTable(courseClassSettings, courseClass, ents, false, null, null, true);
							}

							if (courseClassSettings.CategoryResults)
							{
								foreach (var ccat in CategoryResultsCategories.GetCategories(courseClass))
								{
									this.AddTable(courseClassSettings, courseClass, ents, mainResults: false, categories: ccat);
								}
							}

							foreach (var elig in this.EligibilityFromConfig(courseClassSettings.HTMLExportEligibilitySettings))
							{
								this.AddTable(courseClassSettings, courseClass, ents, mainResults: false, eligibility: elig);
							}

							retval.Add(courseClass);
						}
					}
				}

				return retval.ToArray();
			}
		}
	}
}
