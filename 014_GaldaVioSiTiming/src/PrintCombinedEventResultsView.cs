/*
 * Shows the print options for combined-event results and turns them into a
 * PrintCombinedEventResults job. The view is hidden when combined results are not available for
 * the current event. When the view opens, it loads the landscape and percentage-scale settings
 * from the event config, loads courses into the selection helper and resets the event-positions
 * box. Changes to the class picker feed back into the base category and handicap options. Reading
 * PercentageFontSizeAdditional writes the scale and landscape back to the event config.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class PrintCombinedEventResultsView : PrintIndividualResultsExtendedViewBase
	{
		public PrintCombinedEventResultsView(SiTiming application, View parentView)
			: base(application, parentView, "Combined Event Results") { }

		private TextBoxInteger percentageFontSize;
		private CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper;
		private CombinedEventClassResultsMultiSelectControl courseClasses;
		private CheckBox printEventPositions;

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			percentageFontSize = new TextBoxInteger(this);
			percentageFontSize.Label = "Results Percentage Scale (Combined Event)";

			combinedEventClassSelectionHelper = new CombinedEventClassSelectionHelper<DataTableCacheGetEvent>(this);
			courseClasses = new CombinedEventClassResultsMultiSelectControl(this, combinedEventClassSelectionHelper);
			// These four delegates let the picker reconfigure the base class's category and
			// handicap options whenever the class set, the course-based mode or either selection
			// checkbox changes.
			courseClasses.ChangeCourseClasses = ChangeCourseClasses;
			courseClasses.ChangeCourseBased = ChangeCourseBased;
			courseClasses.Selections.ChangeCategoryResults = ChangeCategoryResults;
			courseClasses.Selections.ChangeHandicapResults = ChangeHandicapResults;

			printEventPositions = new CheckBox(this);
			printEventPositions.Text = "Print event positions?";

			AddExtendedControls();
		}

		protected override bool CanShowView()
		{
			var result = base.CanShowView();

			//Licence check
			if (!CombinedEventClass.CombinedResultsAvailable(DataTableCacheGet.Event))
			{
				result = false;
			}

			return result;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event thisEvent = DataTableCacheGet.Event;

			// These two values are saved back to the same config fields by
			// PercentageFontSizeAdditional, so each open shows what was used last time.
			Landscape = thisEvent.Config.PrintCombinedEventResultsLandscape;
			percentageFontSize.Value = thisEvent.Config.PrintCombinedEventResultsPercentageFontSize;

			// The helper is shared with the picker built in DelayedBuild, so its courses are
			// loaded before the picker is configured from it.
			combinedEventClassSelectionHelper.GetCourses();

			courseClasses.Configure();

			// The box is ticked again on every open. It is shown only while the combined event has
			// no non-competitive sort order.
			printEventPositions.Visible = PrintEventPositionsVisible();
			printEventPositions.Value = true;
		}

		private bool PrintEventPositionsVisible()
		{
			// A non-competitive sort order being set (HasValue true) hides the event-positions
			// option.
			return !DataTableCacheGet.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue;
		}

		protected override bool CanDoInlineResults
		{
			get { return true; }
		}

		protected override bool SingleCourseClassSelected
		{
			get
			{
				// True only for exactly one selected class, so an empty selection and a selection
				// of several both give false.
				return courseClasses.Value.Length == 1;
			}
		}

		protected override bool CategoryResultsFullSelected
		{
			get
			{
				return courseClasses.Selections.CategoryResults;
			}
		}

		protected override CategoryResultsCategories[] GetSingleCourseCategoryResultsCategories()
		{
			// Category lists only make sense for one class, so zero or several selections give an
			// empty array rather than an error.
			if (courseClasses.Value.Length != 1)
			{
				return new CategoryResultsCategories[0];
			}

			return CategoryResultsCategories.GetCategories(courseClasses.Value[0]);
		}

		protected override bool HandicapResultsFullSelected
		{
			get
			{
				return courseClasses.Selections.HandicapResults;
			}
		}

		protected override bool HandicapResultsApply
		{
			get
			{
				// Returns true at the first selected class whose handicap result type is
				// HandicapOnly. An empty selection or a selection with no such class gives false.
				foreach (CombinedEventClass combinedClass in courseClasses.Value)
				{
					if (HandicapTypeHelper.HandicapResultsApply(combinedClass) == HandicapTypeHelper.HandicapResultType.HandicapOnly)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Both a class change and a course-based toggle can change which category and handicap
		/// options apply, so both are reconfigured.
		/// </summary>
		private void ChangeCourseClasses()
		{
			ConfigureCategoryResults();
			ConfigureHandicapResults();
		}

		private void ChangeCourseBased()
		{
			ConfigureCategoryResults();
			ConfigureHandicapResults();
		}

		/// <summary>
		/// Each selection checkbox reconfigures only its own option group.
		/// </summary>
		private void ChangeCategoryResults()
		{
			ConfigureCategoryResults();
		}

		private void ChangeHandicapResults()
		{
			ConfigureHandicapResults();
		}

		protected override int PercentageFontSizeAdditional
		{
			get
			{
				// Reading this property also saves the current scale and landscape to the event
				// config inside a transaction, with errors shown to the user. It then returns the
				// scale.
				RunTransactionShowError(transaction =>
				{
					Event thisEvent = DataTableCacheGet.Event;

					thisEvent.Config.PrintCombinedEventResultsPercentageFontSize = percentageFontSize.Value.Value;
					thisEvent.Config.PrintCombinedEventResultsLandscape = Landscape;

					thisEvent.Save(transaction);
				}, null);

				return percentageFontSize.Value.Value;
			}
		}

		protected override PrintJobBase Print(PrintJobParameters printJobParameters)
		{
			// Names and event positions fall back to false when their controls are not shown, so a
			// hidden but ticked box has no effect on the print.
			return new PrintCombinedEventResults
			(
				Application,
				printJobParameters,
				DataTableCacheGet.Event,
				PrintFlags,
				ShowIncludeCompetitorNames ? includeCompetitorNames.Value : false,
				newPagePerCourse.Value,
				TopN,
				CategoryResultsFormat,
				HandicapResultsFormat,
				courseClasses.Selections.Eligibility,
				courseClasses.OnlyCompetedAllEvents,
				PrintEventPositionsVisible() ? printEventPositions.Value : false,
				courseClasses.Value
			);
		}
	}
}
