/*
 * A polling scoreboard, refreshing every 5 seconds by default, that shows the latest punch at a
 * chosen trigger control together with that competitor's course or class results. RefreshResults
 * looks up the single most recent punch at the trigger control on each call and loads the results
 * afresh, with no cache between calls. Column titles, widths, alignment, parameters and extra
 * configuration are all delegated to the shared LastFinisherControl. The testing flag changes the
 * view's name and is passed to TimeNowTimeOfDay when applying the display time limit.
 */
namespace GaldaVio.SiTiming
{
	public class LastFinisherScoreboardView : SiTimingScoreboard
	{
		private bool testing;
		private EventScoreboardControl.ColumnsBasic columns;
		private GaldaVio.WinBase.DropDownList<GaldaVio.SiTimingBase.ControlMaster> triggerControl;
		private LastFinisherControl lastFinisherControl;

		public LastFinisherScoreboardView(SiTiming application, GaldaVio.WinBase.View parentView, bool testing)
			: base(application, parentView, 1)
		{
			this.testing = testing;

			// Created in the constructor because CreateSelectionControls calls into it.
			lastFinisherControl = new LastFinisherControl(this);
		}

		protected override GaldaVio.WinBase.Label[] CreateSelectionControls(GaldaVio.WinBase.ScoreboardControl scoreboardControl)
		{
			// The trigger list is filled from the event's control masters in OpenViewShowData; it
			// is not part of the returned labels.
			triggerControl = new GaldaVio.WinBase.DropDownList<GaldaVio.SiTimingBase.ControlMaster>(this);
			triggerControl.BlankMode = GaldaVio.WinBase.DropDownListBlankMode.PickFirstOnClear;
			triggerControl.Label = "Trigger Control";

			lastFinisherControl.CreateControls
				(
				scoreboardControl,
				ChangeResultsAt
				);

			return new GaldaVio.WinBase.Label[0];
		}

		public override string GetName()
		{
			string name = "Last Finisher Scoreboard";
			if (this.testing)
			{
				name += " (Test)";
			}

			return name;
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();

			GaldaVio.SiTimingBase.Event evt = this.DataTableCacheGet.Event;
			if (evt.IsRelay || evt.CombinedEvent.NonCompetitiveEventSortOrder.HasValue)
			{
				canShow = false;
			}

			return canShow;
		}

		protected override void OpenViewShowData()
		{
			GaldaVio.SiTimingBase.Event evt = this.DataTableCacheGet.Event;

			// Courses must be loaded before ColumnsBasic reads AllCourses.
			this.lastFinisherControl.CourseClassSelectionHelper.GetCourses();

			this.columns = new EventScoreboardControl.ColumnsBasic(evt, this.lastFinisherControl.CourseClassSelectionHelper.AllCourses, true);

			this.lastFinisherControl.OpenControl(this.columns);

			Redimension(this.columns.NumberColumns);
			// The trigger list and column count are set before the base open, which may trigger
			// the first refresh.
			this.triggerControl.SetDataDirect(evt.ControlMasters);

			base.OpenViewShowData();
		}

		private void ChangeResultsAt()
		{
			AdjustDisabledColumns();
		}

		protected override int DefaultRefreshSeconds
		{
			get { return 5; }
		}

		protected override GaldaVio.WinBase.ScoreboardParameters GetParameters
		{
			get
			{
				return this.lastFinisherControl.GetParameters();
			}
		}

		protected override string GetColumnNameForColumnSelector(int columnNo)
		{
			return this.lastFinisherControl.GetTitle(columnNo, null);
		}

		protected override int GetDefaultWidth(int columnNo)
		{
			return this.lastFinisherControl.GetDefaultWidth(columnNo);
		}

		protected override bool GetRightAlign(int columnNo)
		{
			return this.lastFinisherControl.GetRightAlign(columnNo);
		}

		protected override bool ColumnSelectedByDefault(int columnNo)
		{
			return this.lastFinisherControl.ColumnSelectedByDefault(columnNo);
		}

		protected override int[] EnabledColumns()
		{
			return this.lastFinisherControl.EnabledColumns();
		}

		protected override GaldaVio.WinBase.ScoreboardResultsSetsTransfer RefreshResults(int? topN)
		{
			GaldaVio.SiTimingBase.CourseClassResultsSet crs = null;
			GaldaVio.SiTimingBase.InterimResultSettings ir = null;
			GaldaVio.SiTimingBase.EntryEvent lastFinisher = null;
			GaldaVio.SiTimingBase.EntryEvent[] entryEvents = null;

			// With no trigger control selected, all four values stay null and Results is called
			// with nothing to show.
			if (this.triggerControl.Value != null)
			{
				GaldaVio.SiTimingBase.PunchBaseToSiCard[] punches = GaldaVio.SiTimingBase.PunchBase.GetTopRecent(this.triggerControl.Value, 1);
				if (punches.Length > 0)
				{
					// A punch without a calculated time of day is ignored, so nothing is shown.
					if (punches[0].Punch.CalculatedTimeOfDay.HasValue)
					{
						int? timeLimit = this.lastFinisherControl.TimeLimitForDisplay;
						// Example: with a limit of 60 seconds and a current time of 10:05:00, a
						// punch at 10:04:30 (30 seconds) is shown, while one at 10:03:30 (90
						// seconds) is not; with no limit any punch is shown.
						if
							(
							(!timeLimit.HasValue) ||
							((this.DataTableCacheGet.Event.TimeNowTimeOfDay(testing) - punches[0].Punch.CalculatedTimeOfDay.Value).TotalSeconds <= timeLimit.Value)
							)
						{
							lastFinisher = punches[0].SiCard.EntryEvent;
							crs = this.lastFinisherControl.GetResultsSet(lastFinisher);
							// If the finisher has no results set, the finisher is still passed on
							// with no set or results.
							if (crs != null)
							{
								GaldaVio.SiTimingBase.EntryEventResults results = this.lastFinisherControl.GetResults
									(
									crs,
									this.lastFinisherControl.InterimResults.Value
									);

								ir = results.InterimResultSettings;
								entryEvents = results.ReturnValue;
							}
						}
					}
				}
			}

			return this.lastFinisherControl.Results(crs, ir, entryEvents, lastFinisher, topN);
		}

		protected override GaldaVio.WinBase.ScoreboardConfig UiToConfig()
		{
			GaldaVio.WinBase.ScoreboardConfig config = base.UiToConfig();

			config.Extension = this.lastFinisherControl.UiToConfig();

			return config;
		}

		protected override void ConfigToUi(GaldaVio.WinBase.ScoreboardConfig config)
		{
			base.ConfigToUi(config);

			// The extension is applied only when it is a LastFinisherConfig; otherwise just the
			// base settings are restored.
			LastFinisherControl.LastFinisherConfig lastFinisherConfig = config.Extension as LastFinisherControl.LastFinisherConfig;
			if (lastFinisherConfig != null)
			{
				this.lastFinisherControl.ConfigToUi(lastFinisherConfig);
			}
		}
	}
}
