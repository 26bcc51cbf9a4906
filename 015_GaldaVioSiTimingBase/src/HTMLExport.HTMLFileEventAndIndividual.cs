/*
 * Builds the HTML results tables for events whose entries are individual competitors or teams. It
 * composes table titles from the course or class name, category label, handicap name and
 * eligibility field, and looks up courses and classes by name. It keeps only the eligibility and
 * custom-field columns that some entry actually uses, defines the column headers, and fills one
 * row's cells per entry. The results layer adds certificate, photo and position columns. The
 * combined-event page publishes a set of tables for each configured class and then each course,
 * and can also render the same classes to a PDF that the coordinator writes out with the other
 * files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.Base.Measurements;

namespace GaldaVio.SiTimingBase
{
	//This produces all the HTML for online results
	public partial class HTMLExport
	{
		private partial class HTMLFileEvent : HTMLFile
		{
			protected abstract partial class CourseClassHelperBase
			{
				/// <summary>
				/// Returns the joined title text plus an optional prefix. For example, an event
				/// with one course, no true classes and no extra settings, course-based, takes the
				/// first branch and gives "All" with a null prefix. A class "W35" with category
				/// results in an event that has classes gives prefix "W35" and text "W35 - All" for
				/// the main table, or "W35 - X" for a category labelled "X".
				/// </summary>
				public TableTitle GetTitle(string courseClassName, bool courseBased, bool mainResults, CategoryResultsCategories categories = null, String handicapName = null, EligibilityFieldResult eligibility = null, HTMLExportConfig.HTMLExportCourseClassSettings courseClassSettings = null)
				{
					String title;

					// With a single course, course-based tables drop the course name. They use
					// "All", except that when category, handicap or eligibility tables are
					// configured and there are no true classes, the title is left empty so that
					// the later pieces carry the heading.
					if (courseBased && !MoreThanOneCourse)
					{
						title = (AnyClasses || courseClassSettings == null || (!courseClassSettings.CategoryResults && !courseClassSettings.HandicapResults && courseClassSettings.HTMLExportEligibilitySettings == null) ) ? "All" : string.Empty;
					}
					else
					{
						title = courseClassName;
					}

					String prefix = null;
					if (MoreThanOneCourse || AnyClasses)
					{
						// When extra tables are configured, the name moves into the prefix so that
						// every table for this course or class can share it. Only a title of "All"
						// is cleared here; a real name stays in both the prefix and the text.
						if (courseClassSettings != null && (courseClassSettings.CategoryResults || courseClassSettings.HandicapResults || courseClassSettings.HTMLExportEligibilitySettings != null))
						{
							prefix = title;

							if (title == "All")
							{
								title = string.Empty;
							}
						}
						else
						{
							// Without extra tables, a "Courses" or "Classes" prefix is set only
							// when the event has both several courses and true classes, so a
							// reader can tell which grouping the table belongs to.
							if (MoreThanOneCourse && AnyClasses)
							{
								prefix = courseBased ? "Courses" : "Classes";
							}
						}
					}

					List<String> titlePieces = new List<String>();

					if (!string.IsNullOrEmpty(title))
					{
						titlePieces.Add(title);
					}

					// "All" marks the main table only when category or eligibility tables sit
					// beside it; handicap results alone do not add it.
					if (mainResults && courseClassSettings != null && (courseClassSettings.CategoryResults || courseClassSettings.HTMLExportEligibilitySettings != null))
					{
						titlePieces.Add("All");
					}

					if (categories != null)
					{
						titlePieces.Add(categories.Label);
					}

					if (!string.IsNullOrEmpty(handicapName))
					{
						titlePieces.Add(handicapName + " Results");
					}

					if (eligibility != null)
					{
						titlePieces.Add(eligibility.Field.Name);
					}

					// Empty pieces were skipped above, so no doubled " - " separators can appear.
					// If every piece is missing, the text is an empty string.
					return new TableTitle(String.Join(" - ", titlePieces.ToArray()), prefix);
				}
			}
		}

		//Base class for events that have competitors in
		private abstract class HTMLFileIndividual : HTMLFileEvent
		{
			/// <summary>
			/// Indexes one event's courses and classes by name. Its MoreThanOneCourse and
			/// AnyClasses values feed GetTitle.
			/// </summary>
			protected class CourseClassHelperEvent : CourseClassHelperBase
			{
				/// <summary>
				/// Dictionary.Add throws on a duplicate key, so two courses or two classes with the
				/// same name make the constructor throw.
				/// </summary>
				private Dictionary<string, Course> courseLookup = new Dictionary<string, Course>();
				private Dictionary<string, Class> classLookup = new Dictionary<string, Class>();

				private bool anyClasses;

				/// <summary>
				/// The base helper receives the combined event, while the lookups below are filled
				/// from this single event.
				/// </summary>
				public CourseClassHelperEvent(Event eventObj): base(eventObj.CombinedEvent)
				{
					Course[] courses = Course.GetCoursesForEvent(eventObj);

					foreach (Course course in courses)
					{
						courseLookup.Add(course.Name, course);
					}

					// The classes are fetched by passing in the courses array that has already
					// been loaded.
					Class[] classes = Class.GetClassesForEventFast(eventObj, courses);
					// AnyClasses comes from Class.AreAnyTrueClasses over the full list, not from
					// whether the list is non-empty.
					anyClasses = Class.AreAnyTrueClasses(classes);

					foreach (Class courseClass in classes)
					{
						classLookup.Add(courseClass.Name, courseClass);
					}
				}

				public override bool MoreThanOneCourse
				{
					get
					{
						// Counts distinct course names in the lookup, so a single course gives
						// false.
						return courseLookup.Count > 1;
					}
				}

				public override bool AnyClasses
				{
					get
					{
						return anyClasses;
					}
				}

				/// <summary>
				/// Returns null for an unknown name rather than throwing; callers must check for
				/// null.
				/// </summary>
				public ICourseClass GetCourseClass(bool courseBased, string name)
				{
					if (courseBased)
					{
						if (courseLookup.ContainsKey(name))
						{
							return courseLookup[name];
						}
						else
						{
							return null;
						}
					}
					else
					{
						if (classLookup.ContainsKey(name))
						{
							return classLookup[name];
						}
						else
						{
							return null;
						}
					}
				}
			}

			/// <summary>
			/// Joins up to four pieces with ", ": measurements, a control count, a time limit and a
			/// points total. Empty pieces are left out, so a course with none of them gives an
			/// empty string.
			/// </summary>
			protected static String CourseInfo(Course course)
			{
				List<String> info = new List<String>();

				String measurements = MeasurementsHelper.MeasurementsToString(new Measurement[] { course.Distance, course.Climb });
				if (!string.IsNullOrEmpty(measurements))
				{
					info.Add(measurements);
				}

				// The control count is shown only when there is exactly one variant, so
				// FirstVariant and OnlyVariant are the same here. That variant must be entirely
				// free order, with no stages and no complex scoring.
				if (course.Variants.Length == 1 && course.FirstVariant.AllFreeOrder && !course.UseStages && !course.ComplexScoring)
				{
					int controls = course.OnlyVariant.CountControlsBetweenStartAndFinish;
					// Singular or plural: 1 gives "1 control", 12 gives "12 controls".
					info.Add(controls + " control" + (controls != 1 ? "s" : ""));
				}

				if (course.ResultMethod == ResultMethod.Points)
				{
					// Sums ScorePoints over the first variant's controls. The finish control's
					// time limit, if any, is added during the loop, so it appears before the
					// total, for example "limit <h:mm>, 45 points".
					int totalPoints = 0;
					foreach (CourseControl control in course.FirstVariant.Controls)
					{
						totalPoints += control.ScorePoints;

						if (control.Number == CourseControl.FinishControlNumber)
						{
							if (control.TimeLimitConfig != null)
							{
								info.Add("limit " + TimeFunctions.HoursMinutesDisplay(control.TimeLimitConfig.TimeLimit));
							}
						}
					}

					info.Add(totalPoints + " points");
				}

				return String.Join(", ", info.ToArray());
			}

			public HTMLFileIndividual(HTMLExport coordinator, Event eventObj, string filenameNoPath, bool skinIsCombinedEvent, HTMLExportConfig.HTMLExportLinkTo backToPage, HtmlPageTitle title, Dictionary<OnlineResultsMetaTag, string> metaTags) : base(coordinator, eventObj, filenameNoPath, skinIsCombinedEvent, backToPage, title, metaTags)
			{
			}

			/// <summary>
			/// Returns the eligibility fields that at least one entry has set, in the combined
			/// event's configured order. No entries gives an empty array.
			/// </summary>
			protected EligibilityConfig.EligibilityField[] GetEligibilityFieldsInUse(IGotEntry[] entries)
			{
				EligibilityConfig.EligibilityField[] allFields = eventObj.CombinedEvent.Eligibility;
				List<EligibilityConfig.EligibilityField> ineligibilityFields = new List<EligibilityConfig.EligibilityField>();
				foreach (IGotEntry entryConfig in entries)
				{
					foreach (EligibilityConfig.EligibilityField eligibility in allFields)
					{
						// Fields already found are skipped, so each entry checks only the ones not
						// yet seen.
						if (!ineligibilityFields.Contains(eligibility))
						{
							if (entryConfig.Entry.GetEligibility(eligibility))
							{
								ineligibilityFields.Add(eligibility);
							}
						}
					}
				}

				List<EligibilityConfig.EligibilityField> retVal = new List<EligibilityConfig.EligibilityField>();

				// This second pass restores configuration order, because the first loop collects
				// fields in the order the entries reveal them.
				foreach (EligibilityConfig.EligibilityField field in allFields)
				{
					if (ineligibilityFields.Contains(field))
					{
						retVal.Add(field);
					}
				}

				return retVal.ToArray();
			}

			/// <summary>
			/// Same two-pass pattern as GetEligibilityFieldsInUse. A custom field counts as used
			/// when any entry has a non-empty manual value for it, and the result keeps the
			/// VisibleCustomFields order.
			/// </summary>
			protected CustomFieldsConfig.CustomFieldEvent[] GetCustomFieldsInUse(IGotEntry[] entries)
			{
				CustomFieldsConfig.CustomFieldEvent[] allFields = eventObj.CombinedEvent.VisibleCustomFields;
				List<CustomFieldsConfig.CustomFieldEvent> visibleFields = new List<CustomFieldsConfig.CustomFieldEvent>();
				foreach (IGotEntry entryConfig in entries)
				{
					foreach (CustomFieldsConfig.CustomFieldEvent field in allFields)
					{
						if (!visibleFields.Contains(field))
						{
							if (!string.IsNullOrEmpty(entryConfig.Entry.GetManualValueAsString(field)))
							{
								visibleFields.Add(field);
							}
						}
					}
				}

				List<CustomFieldsConfig.CustomFieldEvent> retVal = new List<CustomFieldsConfig.CustomFieldEvent>();

				foreach (CustomFieldsConfig.CustomFieldEvent field in allFields)
				{
					if (visibleFields.Contains(field))
					{
						retVal.Add(field);
					}
				}

				return retVal.ToArray();
			}

			/// <summary>
			/// Each Column holds a Number that indexes the ColumnInformation array. A
			/// RepeatingColumn holds one such column per eligibility or custom field.
			/// </summary>
			protected class HTMLFileIndividualColumns : ColumnsBase
			{
				public Column BibNumber { get; protected set; }
				public Column Name { get; protected set; }
				public Column CompetitorNames { get; protected set; }
				public Column Club { get; protected set; }
				public Column Country { get; protected set; }
				public Column Category { get; protected set; }
				public RepeatingColumn Eligibility { get; protected set; }
				public RepeatingColumn CustomField { get; protected set; }

				public HTMLFileIndividualColumns() : base(false)
				{
				}
			}

			/// <summary>
			/// The array is sized by NumberColumns, and slots for optional columns that are
			/// switched off stay null. The repeating columns must have at least as many entries as
			/// the field arrays passed in.
			/// </summary>
			protected ColumnInformation[] CreateColumnInformation(HTMLFileIndividualColumns columns, String bibNumberTypeLabel, bool showCompetitorNames, EligibilityConfig.EligibilityField[] eligibilityFields, CustomFieldsConfig.CustomFieldEvent[] customFields)
			{
				ColumnInformation[] columnInfo = new ColumnInformation[columns.NumberColumns];

				if (!string.IsNullOrEmpty(bibNumberTypeLabel))
				{
					columnInfo[columns.BibNumber.Number] = new ColumnInformation(Alignment.Right, new TitleInfo(bibNumberTypeLabel), DetailsSetGeneral, null, SearchType.Number);
				}

				// Name is the only column that is always defined, and it has no details set.
				columnInfo[columns.Name.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Name"), null, null, SearchType.Name);

				if (showCompetitorNames)
				{
					columnInfo[columns.CompetitorNames.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Competitor Names"), DetailsSetGeneral, null, SearchType.CompetitorNames);
				}

				if (eventObj.CombinedEvent.ClubType != null)
				{
					columnInfo[columns.Club.Number] = new ColumnInformation(Alignment.Left, new TitleInfo(eventObj.CombinedEvent.ClubType.Label), DetailsSetGeneral, null, SearchType.Club);
				}

				if (eventObj.CombinedEvent.UseCountry)
				{
					columnInfo[columns.Country.Number] = new ColumnInformation(Alignment.Center, new TitleInfo("Country"), DetailsSetGeneral);
				}

				if (eventObj.CombinedEvent.CategoryType != null)
				{
					columnInfo[columns.Category.Number] = new ColumnInformation(Alignment.Center, new TitleInfo(eventObj.CombinedEvent.CategoryType.Label), DetailsSetGeneral);
				}

				// Eligibility column i is headed by field i's name, so the same array, in the same
				// order, must be passed to FillIndividualDetails.
				for (int i = 0; i < eligibilityFields.Length; i++)
				{
					columnInfo[columns.Eligibility.Columns[i].Number] = new ColumnInformation(Alignment.Center, new TitleInfo(eligibilityFields[i].Name), DetailsSetGeneral);
				}

				for (int i = 0; i < customFields.Length; i++)
				{
					columnInfo[columns.CustomField.Columns[i].Number] = new ColumnInformation(Alignment.Left, new TitleInfo(customFields[i].CustomFieldName), DetailsSetGeneral);
				}

				return columnInfo;
			}

			protected void FillIndividualDetails(HTMLFileIndividualColumns columns, HTMLFileTable.HTMLFileTableRow row, EligibilityConfig.EligibilityField[] eligibilityFields, CustomFieldsConfig.CustomFieldEvent[] customFields, Entry entryConfig)
			{
				// With a base URL override the name is written as plain text, with no social media
				// links. Otherwise the cell is built as HTML, with the name encoded first.
				if (coordinator.baseUrlOverride != null)
				{
					row.AddContent(columns.Name.Number, entryConfig.NameForDisplay, false, null);
				}
				else
				{
					SocialMedia.SocialMediaField[] socialMedia = entryConfig.SocialMediaAllCompetitors;

					StringBuilder nameCell = new StringBuilder();
					if (!string.IsNullOrEmpty(entryConfig.NameForDisplay))
					{
						nameCell.Append(HttpUtility.HtmlEncode(entryConfig.NameForDisplay));
					}

					// Social media types follow StandardOrderHTML, so icons always appear in a
					// fixed order. Each type gets at most one link, taken from the first field of
					// that type.
					foreach (SocialMedia.SocialMediaType socialMediaType in SocialMediaHelper.StandardOrderHTML)
					{
						foreach (SocialMedia.SocialMediaField field in socialMedia)
						{
							if (field.TypeAsType != null && field.TypeAsType.Value == socialMediaType)
							{
								// An empty account id on the first matching field breaks out for
								// this type, so no icon appears for it even if a later field of
								// the same type has an id.
								if (string.IsNullOrEmpty(field.AccountId))
								{
									break;
								}
								nameCell.Append("<a href=\"");
								nameCell.Append(SocialMediaHelper.CreateUrl(field.TypeAsType.Value, field.AccountId));
								nameCell.Append("\" target=\"_blank\">");
								nameCell.Append("<img class=\"");
								nameCell.Append("socialmedia");
								nameCell.Append("\" src=\"");
								nameCell.Append(SocialMediaHelper.GetImage(field.TypeAsType.Value));
								nameCell.Append("\" alt=\"");
								nameCell.Append(CommonFunctions.FormatEnumName(field.TypeAsType.Value.ToString()));
								nameCell.Append("\" title=\"");
								nameCell.Append(CommonFunctions.FormatEnumName(field.TypeAsType.Value.ToString()));
								nameCell.Append("\">");
								nameCell.Append("</a>");
								break;
							}
						}
					}

					// The cell now contains markup and is passed with true, like the other built
					// HTML cells here, while plain text values pass false.
					row.AddContent(columns.Name.Number, nameCell.ToString(), true, null);
				}

				// Whether competitor names are shown depends on the name style and this entry's
				// competitor count.
				if (eventObj.CombinedEvent.NameStyleType.ShowCompetitorNames(entryConfig.Competitors.Length))
				{
					row.AddContent(columns.CompetitorNames.Number, String.Join(", ", entryConfig.CompetitorNamesForDisplay), false, null);
				}

				if (eventObj.CombinedEvent.ClubType != null)
				{
					row.AddContent(columns.Club.Number, entryConfig.Club, false, null);
				}

				if (eventObj.CombinedEvent.UseCountry)
				{
					// The country is written as a flags cell built by FlagsHelper, so it is passed
					// as markup.
					row.AddContent(columns.Country.Number, FlagsHelper.CreateFlagsCell(entryConfig.Country), true, null);
				}

				if (eventObj.CombinedEvent.CategoryType != null)
				{
					row.AddContent(columns.Category.Number, entryConfig.Category, false, null);
				}

				// Each eligibility cell shows the field's Letter when the entry is eligible;
				// otherwise it gets null and stays blank.
				for (int i = 0; i < eligibilityFields.Length; i++)
				{
					String htmlOutput = null;
					if (entryConfig.GetEligibility(eligibilityFields[i]))
					{
						htmlOutput = eligibilityFields[i].Letter;
					}

					row.AddContent(columns.Eligibility.Columns[i].Number, htmlOutput, false, null);
				}

				for (int i = 0; i < customFields.Length; i++)
				{
					row.AddContent(columns.CustomField.Columns[i].Number, entryConfig.GetManualValueAsString(customFields[i]), false, null);
				}
			}
		}

		//Base class for events that have results in
		private abstract class HTMLFileIndividualResults : HTMLFileIndividual
		{
			/// <summary>
			/// Adds the certificate, photos and position columns to the individual columns.
			/// </summary>
			protected class HTMLFileIndividualResultsColumns : HTMLFileIndividual.HTMLFileIndividualColumns
			{
				public Column Certificate { get; protected set; }
				public Column Photos { get; protected set; }
				public Column Position { get; protected set; }
			}

			/// <summary>
			/// May be null. The column checks below allow for that, but AddCertificateContent and
			/// AddPhotosContent read it directly, so call them only for columns that were created.
			/// </summary>
			private HTMLExportConfig.HTMLExportResultSettings resultsSettings;

			public HTMLFileIndividualResults(HTMLExport coordinator, Event eventObj, string filenameNoPath, bool skinIsCombinedEvent, HTMLExportConfig.HTMLExportLinkTo backToPage, HtmlPageTitle title, Dictionary<OnlineResultsMetaTag, string> metaTags, HTMLExportConfig.HTMLExportResultSettings resultsSettings) : base(coordinator, eventObj, filenameNoPath, skinIsCombinedEvent, backToPage, title, metaTags)
			{
				this.resultsSettings = resultsSettings;
			}

			protected ColumnInformation[] CreateColumnInformation(HTMLFileIndividualResultsColumns columns, String bibNumberTypeLabel, bool showCompetitorNames, EligibilityConfig.EligibilityField[] eligibilityFields, CustomFieldsConfig.CustomFieldEvent[] customFields, bool mainResults)
			{
				// Reuses the individual overload, then fills the extra results slots in the same
				// array.
				ColumnInformation[] columnInfo = CreateColumnInformation(columns, bibNumberTypeLabel, showCompetitorNames, eligibilityFields, customFields);

				// Certificate links appear only on the main results table, while photo links
				// appear on every table.
				if (resultsSettings != null && !string.IsNullOrEmpty(resultsSettings.CertificateURL) && mainResults)
				{
					columnInfo[columns.Certificate.Number] = new ColumnInformation(Alignment.Left, new TitleInfo(null), DetailsSetGeneral, null, null, null, false, false, new String[] { "certificate" });
				}

				if (resultsSettings != null && !string.IsNullOrEmpty(resultsSettings.PhotosURL))
				{
					columnInfo[columns.Photos.Number] = new ColumnInformation(Alignment.Left, new TitleInfo(null), null, null, null, null, false, false, new String[] { "photos" });
				}

				// The sortable "Pos" column is left out when the combined event uses a
				// non-competitive sort order.
				if (!eventObj.CombinedEvent.NonCompetitiveEventSortOrder.HasValue)
				{
					columnInfo[columns.Position.Number] = new ColumnInformation(Alignment.Left, new TitleInfo("Pos"), null, null, null, new SortInfo[] { new SortInfo("Position") });
				}

				return columnInfo;
			}

			/// <summary>
			/// Produces a link of the form
			/// CertificateURL?combinedeventid=&lt;id&gt;&amp;amp;eventid=&lt;id&gt;, followed by
			/// each extra parameter. Ampersands are written as &amp;amp; because the URL sits in an
			/// HTML attribute, and values are URL-encoded but keys are not. For example, ("a", "b
			/// c") adds &amp;amp;a=b+c.
			/// </summary>
			protected void AddCertificateContent(HTMLFileTable.HTMLFileTableRow row, int columnNo, KeyValuePair<string, string>[] extraParameters)
			{
				StringBuilder certificateCell = new StringBuilder();
				certificateCell.Append("<a href=\"");
				certificateCell.Append(resultsSettings.CertificateURL);
				certificateCell.Append("?");
				certificateCell.Append("combinedeventid");
				certificateCell.Append("=");
				certificateCell.Append(eventObj.CombinedEvent.ID.ToString());
				certificateCell.Append("&amp;");
				certificateCell.Append("eventid");
				certificateCell.Append("=");
				certificateCell.Append(eventObj.ID.ToString());
				foreach (KeyValuePair<String, String> parameter in extraParameters)
				{
					certificateCell.Append("&amp;");
					certificateCell.Append(parameter.Key);
					certificateCell.Append("=");
					certificateCell.Append(System.Web.HttpUtility.UrlEncode(parameter.Value));
				}
				certificateCell.Append("\" target=\"_blank\" title=\"Certificate\"><span>");
				certificateCell.Append("Certificate");
				certificateCell.Append("</span></a>");
				row.AddContent(columnNo, certificateCell.ToString(), true, null);
			}

			protected void AddPhotosContent(HTMLFileTable.HTMLFileTableRow row, int columnNo, string bibNumber)
			{
				// String.Replace substitutes every occurrence of the bib token, so a URL template
				// may contain it more than once.
				string photosURLForEntrant = resultsSettings.PhotosURL.Replace(PhotosUrlBibNumberToken, bibNumber);
				
				StringBuilder photosCell = new StringBuilder();
				photosCell.Append("<a href=\"");
				photosCell.Append(photosURLForEntrant);
				photosCell.Append("\" target=\"_blank\" title=\"Photos\"><span>");
				photosCell.Append("Photos");
				photosCell.Append("</span></a>");
				row.AddContent(columnNo, photosCell.ToString(), true, null);
			}
		}

		private partial class HTMLFileCombinedEventResults : HTMLFileIndividualResults
		{
			private readonly DetailsSetInfo DetailsSetEvents;
			private HTMLExportConfig.HTMLExportCombinedEventSettings settings;
			private CourseClassHelperCombinedEvent courseClassHelper;

			/// <summary>
			/// All tables for this page are built inside the constructor. Classes are published
			/// before courses, and the PDF keeps that same order.
			/// </summary>
			public HTMLFileCombinedEventResults(HTMLExport coordinator, Event eventInFocus, string filenameNoPath, HTMLExportConfig.HTMLExportLinkTo backToPage, HTMLExportConfig.HTMLExportCombinedEventSettings settings, HTMLExportConfig.HTMLExportNamedItem[] classesConfig, HTMLExportConfig.HTMLExportNamedItem[] coursesConfig) : base(coordinator, eventInFocus, filenameNoPath, true, backToPage, HtmlPageTitleCreator.Create("Overall Results", eventInFocus, true), HTMLExport.CreateMetaTags(eventInFocus, true), settings.HTMLExportResultSettings)
			{
				this.settings = settings;

				this.courseClassHelper = new CourseClassHelperCombinedEvent(eventInFocus);

				DetailsSetEvents = new DetailsSetInfo(this, "Events");

				List<CombinedEventClass> resultsPDFclasses = new List<CombinedEventClass>();
				// If the class or course settings are null, that side publishes no tables and
				// contributes nothing to the PDF.
				resultsPDFclasses.AddRange(PublishCombinedEventCourseClasses(false, classesConfig, settings.ClassSettings != null ? settings.ClassSettings.HTMLExportCourseClassSettings : null));
				resultsPDFclasses.AddRange(PublishCombinedEventCourseClasses(true, coursesConfig, settings.CourseSettings != null ? settings.CourseSettings.HTMLExportCourseClassSettings : null));

				// The PDF is rendered into memory from the collected classes and courses. Its name
				// comes from the page name, so "overall.html" gives "overall_results.pdf". It is
				// linked from this page and queued in the coordinator's extra files.
				if (settings.HTMLExportResultSettings.ResultsPDF)
				{
					MemoryStream memoryStreamPdf = new MemoryStream();
					PrintCombinedEventResults printResultsPDF = new PrintCombinedEventResults(coordinator.application, PrintJobParameters.CreateForPdfStream(coordinator.application, memoryStreamPdf, eventObj.Config.PrintCombinedEventResultsLandscape, eventObj.Config.PrintCombinedEventResultsPercentageFontSize), eventInFocus, true, false, true, null, new PrintIndividualResultsBase.CategoryResultsFormat(PrintIndividualResultsBase.CategoryResultsFormat.None), new PrintIndividualResultsBase.ExtraResultsFormat(PrintIndividualResultsBase.ExtraResultsFormat.None), null, false, true, resultsPDFclasses.ToArray());
					PrintJobPdf pdfPublish = new PrintJobPdf(System.IO.Path.GetFileNameWithoutExtension(filenameNoPath) + "_results.pdf", memoryStreamPdf, printResultsPDF);
					AddOtherResultsFileLink(pdfPublish, "Results PDF");
					coordinator.extraFiles.Add(pdfPublish);

					// Print errors go to the coordinator's log instead of stopping the export.
					foreach (String error in printResultsPDF.Errors)
					{
						coordinator.logMessage(error);
					}
				}
			}

			/// <summary>
			/// For each configured name it adds the main table, then a handicap table, a table for
			/// each category and a table for each eligibility field. It returns the classes it
			/// found, for the PDF.
			/// </summary>
			private CombinedEventClass[] PublishCombinedEventCourseClasses(bool courseBased, HTMLExportConfig.HTMLExportNamedItem[] coursesClassesConfig, HTMLExportConfig.HTMLExportCourseClassSettings courseClassSettings)
			{
				List<CombinedEventClass> resultsPDFclasses = new List<CombinedEventClass>();

				if (coursesClassesConfig != null && courseClassSettings != null)
				{
					CombinedEventClass courseClass;
					foreach (HTMLExportConfig.HTMLExportNamedItem courseClassConfig in coursesClassesConfig)
					{
						courseClass = courseClassHelper.GetCourseClass(courseBased, courseClassConfig.Name);
						if (courseClass == null)
						{
							// Names that are not found are logged and skipped, so one bad entry in
							// the configuration does not stop the others.
							coordinator.logMessage("Cannot find Combined Event " + (courseBased ? "course" : "class") + " " + courseClassConfig.Name);
						}
						else
						{
							AddTable(courseClassSettings, courseClass, true, null, null);
							// The handicap table needs the setting switched on and a Standard
							// handicap result type for this course or class.
							if (courseClassSettings.HandicapResults && HandicapTypeHelper.HandicapResultsApply(courseClass) == HandicapTypeHelper.HandicapResultType.Standard)
							{
								AddTable(courseClassSettings, courseClass, false, null, null, true);
							}
							if (courseClassSettings.CategoryResults)
							{
								foreach (CategoryResultsCategories category in CategoryResultsCategories.GetCategories(courseClass))
								{
									AddTable(courseClassSettings, courseClass, false, category, null);
								}
							}
							foreach (EligibilityFieldResult eligibility in EligibilityFromConfig(courseClassSettings.HTMLExportEligibilitySettings))
							{
								AddTable(courseClassSettings, courseClass, false, null, eligibility);
							}

							// Only courses and classes that were found reach the PDF list, after
							// all of their tables have been added.
							resultsPDFclasses.Add(courseClass);
						}
					}
				}

				return resultsPDFclasses.ToArray();
			}
		}
	}
}
