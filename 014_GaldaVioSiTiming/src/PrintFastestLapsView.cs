/*
 * Shows the print options for a fastest-laps report, limited to the SITiming_Pro licence and to
 * courses that record laps. The class picker is filtered through CourseAllowed. The lap-section
 * checklist is rebuilt from the selected classes' courses on open and on every selection change.
 * Print hands the chosen classes, sections and the one-per-competitor choice to a PrintFastestLaps
 * job.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class PrintFastestLapsView : PrintResultsViewBase, ILicenceRestrictedView, ICourseTypeRestrictedView
	{
		public PrintFastestLapsView(SiTiming application, View parentView)
			: base(application, parentView, "Fastest Laps") { }

		private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
		private CourseClassResultsMultiSelectControl courseClasses;
		private CheckBoxList<string> lapSections;
		private CheckBox onePerCompetitor;

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
			// The helper keeps only the courses CourseAllowed accepts, so other courses never
			// appear in the picker.
			courseClassSelectionHelper.AppliesDelegate = CourseAllowed;
			courseClasses = new CourseClassResultsMultiSelectControl(this, courseClassSelectionHelper);
			courseClasses.ChangeCourseClasses = ChangeCourseClasses;
			courseClasses.ChangeCourseBased = ChangeCourseBased;

			lapSections = new CheckBoxList<string>(this, CheckBoxListStyle.Horizontal);
			lapSections.Label = "Lap Sections";

			onePerCompetitor = new CheckBox(this);
			onePerCompetitor.Text = "Only show each competitor's best lap?";
		}

		public LicenceDetails.Products LicenceProductRequired()
		{
			//Only on the pro version
			return LicenceDetails.Products.SITiming_Pro;
		}

		public bool CourseAllowed(Course course)
		{
			// A course qualifies if its result method is Laps or if it has lap controls.
			return course.ResultMethod == ResultMethod.Laps || course.GotLapControls;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			courseClassSelectionHelper.GetCourses();

			courseClasses.Configure();

			ConfigureLapSections();
		}

		private void ChangeCourseClasses()
		{
			ConfigureLapSections();
		}

		private void ChangeCourseBased()
		{
			ConfigureLapSections();
		}

		/// <summary>
		/// Builds the list of distinct lap-section names across the distinct courses of the
		/// selected classes.
		/// </summary>
		private void ConfigureLapSections()
		{
			//Populate lap sections
			List<string> lapNames = new List<string>();
			List<Course> processedCourses = new List<Course>();
			int numberLapSections;
			int thisSection;
			string thisLapName;

			foreach (ICourseClass courseClass in courseClasses.Value)
			{
				// Several classes can share one course, so each course is read once.
				if (processedCourses.Contains(courseClass.CourseDetails))
				{
					continue;
				}

				processedCourses.Add(courseClass.CourseDetails);

				numberLapSections = courseClass.CourseDetails.OnlyVariant.NumberLapSections;

				// A course with one lap section or none adds no names.
				if (numberLapSections > 1)
				{
					for (thisSection = 0; thisSection < numberLapSections; thisSection++)
					{
						thisLapName = courseClass.CourseDetails.OnlyVariant.LapSectionNameForReporting(thisSection);

						// A section name used on more than one course is listed once.
						if (!lapNames.Contains(thisLapName))
						{
							lapNames.Add(thisLapName);
						}
					}
				}
			}

			string[] newLapNames = lapNames.ToArray();

			// Sorting orders the sections by name, not by their position on the course.
			Array.Sort(newLapNames);

			lapSections.SetDataDirect(newLapNames);
			// The checklist is hidden when no selected course has more than one section.
			lapSections.Visible = newLapNames.Length > 0;
		}

		protected override PrintJobBase Print(PrintJobParameters printJobParameters)
		{
			// When the best-lap box is ticked, each competitor appears once (OnePerCompetitor).
			// Otherwise every lap is listed (All).
			return new PrintFastestLaps
			(
				Application,
				printJobParameters,
				DataTableCacheGet.Event,
				PrintFlags,
				newPagePerCourse.Value,
				TopN,
				courseClasses.Value,
				courseClasses.Selections.CategoryResults,
				courseClasses.Selections.HandicapResults,
				courseClasses.Selections.Eligibility,
				lapSections.Value,
				onePerCompetitor.Value ? FastestLapsType.OnePerCompetitor : FastestLapsType.All
			);
		}

		/// <summary>
		/// Gives ICourseTypeRestrictedView access to the view's own event cache.
		/// </summary>
		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
		{
			get { return DataTableCacheGet; }
		}
	}
}
