/*
 * Reads punches from a serial-port station and shows the latest finisher together with the results
 * for that finisher's course or class. CheckForData drains every pending punch, logs it and saves
 * it in its own transaction, keeping the entry of the last saved punch that has a non-download SI
 * card record. It then either loads results for the finisher's results set or re-sorts a cached
 * copy, and pushes them to the scoreboard control. previousResultsFor and previousResults hold
 * that cache between calls, and lastFinisherDisplayedAt drives an optional time limit after which
 * the display is refreshed without a finisher.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class LastFinisherScoreboardFastView : SerialPortReaderView<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
		private LogWindow logWindow;
		private ScoreboardControl scoreboardControl;
		private LastFinisherControl lastFinisherControl;
		private bool isRadio;
		/// <summary>
		/// The results set whose results are cached in previousResults; each new finisher's set is
		/// compared with it to choose between a fresh load and a quick re-sort.
		/// </summary>
		private CourseClassResultsSet previousResultsFor;
		private EntryEventResults previousResults;
		private EventScoreboardControl.ColumnsBasic columns;
		/// <summary>
		/// DateTime.MaxValue means no time-limit refresh is pending, because the time-limit check
		/// in CheckForData can never pass for that value.
		/// </summary>
		private DateTime lastFinisherDisplayedAt;

		public LastFinisherScoreboardFastView(SiTiming application, View parentView, bool isRadio)
			: base(application, parentView, false, isRadio, false, null, "Stop collecting data?")
		{
			this.isRadio = isRadio;

			// Created in the constructor because DelayedBuild binds this control's methods as
			// delegates, which needs a non-null instance.
			this.lastFinisherControl = new LastFinisherControl(this);

		}

		/// <summary>
		/// Build the view.
		/// </summary>
		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			this.logWindow = new LogWindow(this, false);
			this.logWindow.MaxMessagesToDisplay = 50;
			this.logWindow.SetHeight(100);
			Button saveButton = new Button(this);
			saveButton.Text = "Save Configuration";
			saveButton.ClickDelegate = new Button.ButtonClickDelegate(this.SaveConfiguration);

			this.scoreboardControl = new ScoreboardControl
				(
				this,
				1,
				delegate(ScoreboardControl scoreboardControl)
				{
					// Lets the last-finisher control add its own selection controls and hook
					// ChangeResultsAt; an empty label array is returned.
					this.lastFinisherControl.CreateControls(scoreboardControl, this.ChangeResultsAt);
					return new Label[0];
				},
				null,
				this.lastFinisherControl.ColumnSelectedByDefault,
				this.lastFinisherControl.GetDefaultWidth,
				this.lastFinisherControl.EnabledColumns,
				delegate (int columnNo) { return this.lastFinisherControl.GetTitle(columnNo, null); },
				this.lastFinisherControl.GetRightAlign
				);
		}

		public override string GetName()
		{
			if (this.isRadio)
			{
				return "Last Finisher Radio";
			}
			else
			{
				return "Last Finisher Autosend/SRR";
			}
		}

		private void ChangeResultsAt()
		{
			this.scoreboardControl.AdjustDisabledColumns();
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();

			SiTimingBase.Event evt = this.DataTableCacheGet.Event;
			// Relay events, and events whose combined event has a non-competitive sort order, are
			// refused even when the base view allows showing.
			if (evt.IsRelay || evt.CombinedEvent.NonCompetitiveEventSortOrder.HasValue)
			{
				canShow = false;
			}

			return canShow;
		}

		/// <summary>
		/// Open the view to display the data.
		/// </summary>
		protected override void OpenViewShowData()
		{
			// Clears state left from a previous opening, so a stale results set is not reused and
			// no time-limit refresh fires before the first finisher.
			this.lastFinisherDisplayedAt = DateTime.MaxValue;
			this.previousResultsFor = null;
			this.previousResults = null;

			// Courses must be loaded before ColumnsBasic reads AllCourses.
			this.lastFinisherControl.CourseClassSelectionHelper.GetCourses();

			this.columns = new EventScoreboardControl.ColumnsBasic
				(
				this.DataTableCacheGet.Event,
				this.lastFinisherControl.CourseClassSelectionHelper.AllCourses,
				true
				);

			this.lastFinisherControl.OpenControl(this.columns);

			base.OpenViewShowData();

			// Sizing happens after the columns are known and before parameters and saved
			// configuration are applied.
			this.scoreboardControl.Redimension(this.columns.NumberColumns);
			this.scoreboardControl.OpenControl(this.lastFinisherControl.GetParameters());

			// A failure while loading or applying the saved configuration is ignored, so the view
			// still opens with its defaults.
			try
			{
				ScoreboardConfig config = this.Application.LoadScoreboardConfiguration(this);
				if (config != null)
				{
					this.scoreboardControl.ConfigToUi(config);
					LastFinisherControl.LastFinisherConfig lastFinisherConfig = config.Extension as LastFinisherControl.LastFinisherConfig;
					if (lastFinisherConfig != null)
					{
						this.lastFinisherControl.ConfigToUi(lastFinisherConfig);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		protected override void CloseView()
		{
			this.scoreboardControl.CloseControl();

			base.CloseView();
		}

		protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			return HardwareIncorrect.AutoSendCheck(masterConfig);
		}

		protected override bool TimeCheckAccurate
		{
			get { return true; }
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			this.Reader.WaitForAutosend(SiacStatusPunches.None);
		}

		protected override void CheckForData()
		{
			PunchData punchData;
			EntryEvent lastFinisher = null;

			// Each punch is saved in its own transaction; lastFinisher is overwritten per punch
			// with an SI card record, so after the loop it holds the last such entry, and a later
			// punch without one leaves it unchanged.
			while ((punchData = this.Reader.GetNextPunch()) != null)
			{
				this.logWindow.LogMessage(PunchDataHelper.ToString(punchData));

				this.Application.ClearMessages();
				// Refreshes the cache before each save so the Event passed to Save is current.
				this.DataTableCacheRefresh();

				NonDownloadPunchSave punch = null;

				this.RunTransactionShowError
					(
					delegate(DataTransaction transaction)
					{
						punch = NonDownloadPunchSave.Save(transaction, this.DataTableCacheGet.Event, punchData);
					},
					delegate()
					{
						if (punch.SiCardNonDownloadPunch != null)
						{
							lastFinisher = punch.SiCardNonDownloadPunch.SiCard.EntryEvent;
						}
					}
					);
			}

			if (lastFinisher == null)
			{
				//No new last finisher.  Check to see if time limited then update regardless
				int? timeLimit = this.lastFinisherControl.TimeLimitForDisplay;
				// Example: with a limit of 30 seconds and a finisher shown at 12:00:00, a call at
				// 12:00:31 rebuilds results with no set or finisher. Resetting to MaxValue makes
				// this happen once, not on every call.
				if (timeLimit.HasValue && this.lastFinisherDisplayedAt < DateTime.Now - TimeSpan.FromSeconds(timeLimit.Value))
				{
					ScoreboardResultsSetsTransfer results = this.lastFinisherControl.Results(null, null, null, null, this.scoreboardControl.TopN);
					this.scoreboardControl.SetResults(results);
					this.lastFinisherDisplayedAt = DateTime.MaxValue;
				}
			}
			else
			{
				//New last finisher found
				CourseClassResultsSet crs = this.lastFinisherControl.GetResultsSet(lastFinisher);

				EntryEvent[] entryEvents = null;
				bool processed = false;

				if (crs != null)
				{
					// A different set, or none cached, needs a full load; the loaded results are
					// shown directly and flagged as processed so they are not loaded twice.
					if (this.previousResultsFor == null || this.previousResultsFor != crs)
					{
						this.previousResultsFor = crs;
						this.previousResults = this.lastFinisherControl.GetResults
							(
							crs,
							this.lastFinisherControl.InterimResults.Value
							);

						entryEvents = this.previousResults.ReturnValue;
						processed = true;
					}
					else
					{
						//Got a result - add to previous results.
						List<EntryEvent> entryEventsWork = new List<EntryEvent>(this.previousResults.ReturnValue);
						entryEventsWork.Remove(lastFinisher);
						entryEventsWork.Add(lastFinisher);
						entryEvents = entryEventsWork.ToArray();
						if (crs.CourseClass.CourseDetails.CanDoTimeBehind(this.previousResults.InterimResultSettings != null))
						{
							this.lastFinisherControl.GetResultHelper(this.previousResults.InterimResultSettings).SortAndSetPositionsAndTimeBehind(entryEvents);
						}
						else
						{
							this.lastFinisherControl.GetResultHelper(this.previousResults.InterimResultSettings).SortAndSetPositions(entryEvents);
						}
					}
				}

				// crs may be null here, in which case entryEvents is also null and only the
				// finisher is passed along.
				ScoreboardResultsSetsTransfer results = this.lastFinisherControl.Results
					(
					crs,
					this.previousResults == null ? null : this.previousResults.InterimResultSettings,
					entryEvents,
					lastFinisher,
					this.scoreboardControl.TopN
					);

				this.scoreboardControl.SetResults(results);
				this.lastFinisherDisplayedAt = DateTime.Now;

				// After a quick re-sort the cache is reloaded from GetResults once the display is
				// updated, so the next finisher in this set starts from fresh data; a finisher
				// with no set clears the cache.
				if (!processed)
				{
					if (crs == null)
					{
						this.previousResultsFor = null;
						this.previousResults = null;
					}
					else
					{
						this.previousResultsFor = crs;
						this.previousResults = this.lastFinisherControl.GetResults
							(
							crs,
							this.lastFinisherControl.InterimResults.Value
							);
					}
				}
			}
		}

		/// <summary>
		/// Stores the last-finisher settings as the extension of the scoreboard configuration, the
		/// same shape OpenViewShowData reads back.
		/// </summary>
		private void SaveConfiguration()
		{
			ScoreboardConfig config = this.scoreboardControl.UiToConfig();
			config.Extension = this.lastFinisherControl.UiToConfig();

			this.Application.SaveScoreboardConfiguration(this, config);
		}
	}
}
