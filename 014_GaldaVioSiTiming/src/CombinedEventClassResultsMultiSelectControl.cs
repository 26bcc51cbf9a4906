namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Subclass of <see cref="MultiSelectControl"/> with results minor controls,
	/// for use when the combined event class isn't the defining one for the report.
	/// So when the values don't have any affect on the column widths, eg reports
	/// with one column per course.
	/// 
	/// We provide the "IncludeNonCompetitive" tickbox and the
	/// "Only include those competed on all events" tickboxes.
	/// 
	/// (When these are not specified for which entries to include they can exclude
	/// all entries for which they affect column widths/visibility.  Following that
	/// _any_ selection involving a combined event will show the column. Doesn't cause
	/// a problem.)
	/// </summary>
	public class CombinedEventClassResultsMultiSelectControl : CombinedEventClassMultiSelectControl
	{
		/// <summary>
		/// Same helper instance as the base class holds, kept here because the base field is
		/// private.
		/// </summary>
		private CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper;
		private ResultsMultiSelectControl resultsMultiSelectControl;
		private WinBase.CheckBox onlyCompetedAllEvents;
		private bool neverShowOnlyCompetedAllEvents;

		public CombinedEventClassResultsMultiSelectControl(
			WinBase.View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent> view,
			CombinedEventClassSelectionHelper<DataTableCacheGetEvent> combinedEventClassSelectionHelper)
			: base(view, combinedEventClassSelectionHelper, true)
		{
			this.combinedEventClassSelectionHelper = combinedEventClassSelectionHelper;
			resultsMultiSelectControl = new ResultsMultiSelectControl(view);
			onlyCompetedAllEvents = new WinBase.CheckBox(view);
			onlyCompetedAllEvents.Text = "Only include those competed on all events?";
		}

		public ResultsMultiSelectControl Selections
		{
			get
			{
				return resultsMultiSelectControl;
			}
		}

		protected override void DoConfigure()
		{
			base.DoConfigure();
			resultsMultiSelectControl.Configure();
			// The tick is cleared on every configure, so the choice does not carry over between
			// openings.
			onlyCompetedAllEvents.Value = false;
		}

		protected override void SetVisible()
		{
			base.SetVisible();
			resultsMultiSelectControl.SetVisible(Visible);
			// The checkbox only shows when this control is visible and the option applies to some
			// class or course.
			onlyCompetedAllEvents.Visible = Visible && OnlyCompetedAllEventsApplies;
		}

		public bool OnlyCompetedAllEvents
		{
			get
			{
				// Reading through OnlyCompetedAllEventsApplies means a tick left on while the
				// option no longer applies still reports false.
				return OnlyCompetedAllEventsApplies && onlyCompetedAllEvents.Value;
			}
		}

		public bool NeverShowOnlyCompetedAllEvents
		{
			set
			{
				neverShowOnlyCompetedAllEvents = value;
			}
		}

		/// <summary>
		/// True when any class or course has NoOverallResultIfNotCompetedAnyEvent set, unless
		/// NeverShowOnlyCompetedAllEvents has switched it off; that setting wins over the flags.
		/// </summary>
		private bool OnlyCompetedAllEventsApplies
		{
			get
			{
				if (neverShowOnlyCompetedAllEvents)
					return false;
				foreach (SiTimingBase.CombinedEventClass clazz in combinedEventClassSelectionHelper.AllClasses)
				{
					if (clazz.NoOverallResultIfNotCompetedAnyEvent)
						return true;
				}
				foreach (SiTimingBase.CombinedEventClass course in combinedEventClassSelectionHelper.AllCourses)
				{
					if (course.NoOverallResultIfNotCompetedAnyEvent)
						return true;
				}
				return false;
			}
		}
	}
}
