/*
 * An abstract view that delays the current event's start times by an entered time span. After a
 * successful validation and a confirmation, the base creates a result counting updates and
 * recalculations, and passes it to the subclass's DelayStartTimes. It then shows the report and
 * calls Recalc. Opening the view sets the time format from the event and warns if the event has
 * already started.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
	public abstract class StartTimeDelayViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
		private TextBoxTime timeAdjustment;

		private LogWindowReportable reportWindow;

		public StartTimeDelayViewBase(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			this.timeAdjustment = new TextBoxTime(this);
			this.timeAdjustment.Label = "Delay";
			Button button = new Button(this);
			button.Text = "Adjust Start Times";
			button.ClickDelegate = AdjustStartTimes;
			this.reportWindow = new LogWindowReportable(this);
		}

		/// <summary>
		/// Collects the start control of every variant of every course in the event, skipping
		/// variants that have none.
		/// </summary>
		private CourseControl[] AllStartControls()
		{
			List<CourseControl> allStartControls = new List<CourseControl>();
			foreach (Course course in SiTimingBase.Course.GetCoursesForEvent(this.DataTableCacheGet.Event))
			{
				foreach (CourseVariant variant in course.Variants)
				{
					CourseControl start = variant.StartControl;
					if (start != null)
						allStartControls.Add(start);
				}
			}

			return allStartControls.ToArray();
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			Event emetEvent = this.DataTableCacheGet.Event;
			// The delay box uses the event's display format for times of day, and the confirmation
			// text formats the value the same way.
			this.timeAdjustment.TimeFormat = emetEvent.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
			// This only warns; the adjustment can still be made after the event has started.
			if (emetEvent.EventStarted)
				this.Application.ShowError("The Event has started. Changing start times will affect any existing results.");
		}

		private void AdjustStartTimes()
		{
			if (this.ValidateView())
			{
				// Nothing changes until the user confirms; passing null means no action is run on
				// refusal.
				this.Application.ShowSuperQuestion("Delay all start times by " + TimeFunctions.TimeSpanToTime(this.timeAdjustment.Value, this.timeAdjustment.TimeFormat, false) + "?",
					delegate()
					{
						ProcessingResultWithCount result = new ProcessingResultWithCount(this.Application, this.GetName(), new ProcessingResultWithCount.CountType[] { ProcessingResultWithCount.CountType.Updated, ProcessingResultWithCount.CountType.Recalculated });
						this.DelayStartTimes(result);
						this.reportWindow.ShowReport(result);
						this.Recalc();
					},
					null
					);
			}
		}

		/// <summary>
		/// Reads the nullable value directly, so it throws if the box is empty; it is only safe
		/// after validation, as in the confirmed path of AdjustStartTimes.
		/// </summary>
		protected TimeSpan TimeAdjustment
		{
			get { return this.timeAdjustment.Value.Value; }
		}

		protected abstract void DelayStartTimes(ProcessingResultWithCount result);

		protected abstract void Recalc();
	}
}
