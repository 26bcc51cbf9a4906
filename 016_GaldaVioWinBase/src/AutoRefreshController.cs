/*
 * Shows a refresh-interval spin box with Start/Stop and Refresh Now buttons, and runs a
 * caller-supplied refresh delegate either once on demand or repeatedly on a timer. Starting goes
 * through CheckThenRun, which validates the view and may ask start questions, and the toggle then
 * calls the delegate straight away. Each refresh marks the control as refreshing. The refresh ends
 * at once if the delegate returns false, or otherwise when the caller calls EndAsyncronousRefresh.
 * A refresh that came from the timer then schedules the next one after the spin box interval.
 * Stopping cancels a pending timer, and enabled states are recomputed from running, refreshing and
 * lock state after each change.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.Constants;
using GaldaVio.GPS;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
	public class AutoRefreshController : ButtonBase
	{
		/// <summary>
		/// Return false when the refresh finished synchronously; true leaves the control refreshing
		/// until EndAsyncronousRefresh is called.
		/// </summary>
		public delegate bool RefreshDelegate(bool fromTimer);
		public delegate MultipleQuestion[] StartQuestionsDelegate();
		public delegate void StartStopDelegate(bool nowRunning);

		/// <summary>
		/// Height is the row height Resize returns; MinimumMillis is the delay used when the spin
		/// box reads zero.
		/// </summary>
		private const int Height = 30, SpinBoxWidth = 40, MinimumMillis = 10;

		private System.Windows.Forms.Label labelControl;
		private NumericUpDown spinBoxControl;
		private SiButtonAutoSize startStopControl;
		private SiButtonAutoSize refreshNowControl;
		private RefreshDelegate refreshDelegate;
		private StartStopDelegate startStopDelegate;
		private StartQuestionsDelegate startQuestionsDelegate;
		private bool isMinutes;
		private string text, startStopName = "Timer";
		private int defaultValue = 5;
		private bool noRefresh, visible = true;
		/// <summary>
		/// Volatile, so reads on any thread see the latest write. refreshingOnTimer records whether
		/// the current refresh came from the timer, which decides whether EndRefresh schedules
		/// another.
		/// </summary>
		private volatile bool running = false, refreshing = false, refreshingOnTimer = false;

		/// <summary>
		/// Pending timer from the latest timer-driven EndRefresh; ToggleRunning cancels it on stop
		/// if it has not yet completed.
		/// </summary>
		private View.TimerExecItem lastTimer = null;

		public AutoRefreshController(LayoutBase layoutBase, bool isMinutes = false, bool noRefresh = false) : base(layoutBase)
		{
			this.isMinutes = isMinutes;
			this.noRefresh = noRefresh;
			labelControl = new System.Windows.Forms.Label();
			SetLabelControlValue();
			labelControl.AutoSize = true;
			AddWinFormsControl(labelControl);
			spinBoxControl = new NumericUpDown();
			spinBoxControl.DecimalPlaces = 0;
			// Range defaults to 1–300 until SetRange replaces it.
			spinBoxControl.Minimum = 1;
			spinBoxControl.Maximum = 300;
			spinBoxControl.DecimalPlaces = 0;
			AddWinFormsControl(spinBoxControl);
			startStopControl = new SiButtonAutoSize();
			startStopControl.Click += startStopControl_LinkClicked;
			AddWinFormsControl(startStopControl);
			SetStartStopLabel();
			refreshNowControl = new SiButtonAutoSize();
			refreshNowControl.Click += refreshNowControl_LinkClicked;
			// With noRefresh the Refresh Now button is created but kept hidden, and Resize and
			// ButtonWidth leave it out.
			refreshNowControl.Visible = !this.noRefresh;
			refreshNowControl.Text = "Refresh Now";
			refreshNowControl.SetImageAndColour("Refresh.gif");
			AddWinFormsControl(refreshNowControl);
			FinishedAddingWinFormsControls();
		}

		#region Events

		private void startStopControl_LinkClicked(object sender, EventArgs e)
		{
			ToggleRunning();
		}
		private void refreshNowControl_LinkClicked(object sender, EventArgs e)
		{
			CallRefreshDelegate(false);
		}

		#endregion

		#region Styling

		protected override int Resize(Rectangle bounds)
		{
			int x = bounds.Left;
			labelControl.Top = bounds.Top + 2;
			labelControl.Left = x;
			x += labelControl.Width + 5;
			spinBoxControl.Top = bounds.Top;
			spinBoxControl.Left = x;
			spinBoxControl.Size = new Size(SpinBoxWidth, Height);
			// The spin box is 40 wide, so advancing 45 leaves the same 5-pixel gap used between
			// the other controls.
			x += 45;
			startStopControl.Top = bounds.Top;
			startStopControl.Left = x;
			x += startStopControl.Width + 5;
			if (!noRefresh)
			{
				refreshNowControl.Top = bounds.Top;
				refreshNowControl.Left = x;
				x += refreshNowControl.Width + 5;
			}
			return Height;
		}

		public override bool SetFocus()
		{
			return spinBoxControl.Focus();
		}

		#region IClearView

		protected override void DoClear()
		{
			spinBoxControl.Value = defaultValue;
			// Stops through the normal toggle, so the pending timer is cancelled and the
			// start/stop delegate is told.
			if (running)
			{
				ToggleRunning();
			}
		}
		protected internal override bool Validate()
		{
			return true;
		}

		#endregion

		protected override void SetVisible(bool visible)
		{
			this.visible = visible;
			labelControl.Visible = visible;
			spinBoxControl.Visible = visible;
			startStopControl.Visible = visible;
			refreshNowControl.Visible = visible && !noRefresh;
		}
		protected override void SetEnabled(bool enabled)
		{
			ReconfigureEnabled();
		}

		private void ReconfigureEnabled()
		{
			// The spin box and Refresh Now are disabled while a refresh runs, and Refresh Now also
			// while the timer runs. Start/Stop stays enabled while running even when locked or
			// refreshing, so the timer can still be stopped.
			spinBoxControl.Enabled = Enabled && !Locked && !refreshing;
			refreshNowControl.Enabled = Enabled && !Locked && !refreshing && !running;
			startStopControl.Enabled = Enabled && (!Locked && !refreshing || running);
		}
		private void SetStartStopLabel()
		{
			startStopControl.Text = (running ? "Stop " : "Start ") + startStopName;
			startStopControl.SetImageAndColour(running ? "Stop.gif" : "Start.gif");
		}

		#endregion

		#region Actions

		private void ToggleRunning()
		{
			// Only starting is checked: needCheck is !running, so stopping runs at once. The first
			// refresh follows directly on start and passes fromTimer, so it is not checked a
			// second time.
			CheckThenRun(!running,
				delegate
				{
					running = !running;
					if (!running && lastTimer != null && !lastTimer.Completed)
					{
						lastTimer.Cancel();
					}
					SetStartStopLabel();
					ReconfigureEnabled();
					if (startStopDelegate != null)
					{
						startStopDelegate(running);
					}
					if (running)
					{
						DoRefresh();
					}
				});
		}
		private void DoRefresh()
		{
			// Guards the timer callback: a timer that fires after Stop finds running false and
			// does nothing.
			if (running)
			{
				CallRefreshDelegate(true);
			}
		}

		private void CallRefreshDelegate(bool fromTimer)
		{
			if (refreshDelegate != null)
			{
				// Manual refreshes are validated and may ask the start questions; timer refreshes
				// run unchecked.
				CheckThenRun(!fromTimer,
					delegate
					{
						// While the application is locked the delegate is skipped. EndRefresh here
						// reads refreshingOnTimer as left by the previous refresh, because it is
						// assigned only below this check.
						if (LayoutBase.ContainingView.Application.IsLocked)
						{
							EndRefresh();
							return;
						}
						refreshing = true;
						refreshingOnTimer = fromTimer;
						ReconfigureEnabled();
						bool continueRefreshing = refreshDelegate(fromTimer);
						if (!continueRefreshing)
						{
							EndRefresh();
						}
					});
			}
		}

		#endregion

		private void CheckThenRun(bool needCheck, WinApplication.YesOrNoDelegate runDelegate)
		{
			if (!needCheck)
			{
				runDelegate();
				return;
			}
			// Messages are cleared before validation, and if ValidateView fails nothing runs.
			LayoutBase.ContainingView.Application.ClearMessages();
			if (LayoutBase.ContainingView.ValidateView())
			{
				if (startQuestionsDelegate == null)
				{
					runDelegate();
				}
				else
				{
					// runDelegate is handed to MultipleQuestions as its continuation instead of
					// being called here.
					LayoutBase.ContainingView.Application.MultipleQuestions(startQuestionsDelegate(), runDelegate);
				}
			}
		}

		private void EndRefresh()
		{
			refreshing = false;
			ReconfigureEnabled();
			// Only timer-driven refreshes reschedule, so Refresh Now never starts a cycle.
			// Example: 15 in minutes mode gives 1000 × 15 = 15000, then × 60 = 900000 ms.
			if (refreshingOnTimer)
			{
				int value;
				if (spinBoxControl.Value == 0)
				{
					value = MinimumMillis;
				}
				else
				{
					value = (int)Math.Round(1000 * spinBoxControl.Value);
				}
				if (isMinutes)
				{
					value *= 60;
				}
				lastTimer = new View.TimerExecItem(LayoutBase.ContainingView, value, DoRefresh);
			}
		}

		/// <summary>
		/// Callers whose refresh delegate returned true call this when their work finishes, to
		/// clear refreshing and, for a timer refresh, schedule the next run.
		/// </summary>
		public void EndAsyncronousRefresh()
		{
			EndRefresh();
		}

		#region Accessors

		public RefreshDelegate Refresh
		{
			set
			{
				refreshDelegate = value;
			}
		}
		public StartStopDelegate StartStop
		{
			set
			{
				startStopDelegate = value;
			}
		}
		public StartQuestionsDelegate StartQuestions
		{
			set
			{
				startQuestionsDelegate = value;
			}
		}
		/// <summary>
		/// Values are in the control's unit, minutes when isMinutes. defaultSeconds must lie inside
		/// the new range, since NumericUpDown rejects a Value outside Minimum..Maximum.
		/// </summary>
		public void SetRange(int defaultSeconds, int minSeconds, int maxSeconds, int step = 1)
		{
			defaultValue = defaultSeconds;
			spinBoxControl.Minimum = minSeconds;
			spinBoxControl.Maximum = maxSeconds;
			spinBoxControl.Increment = step;
			spinBoxControl.Value = defaultSeconds;
		}
		internal decimal Value
		{
			get
			{
				return spinBoxControl.Value;
			}
			set
			{
				spinBoxControl.Value = value;
			}
		}

		public bool Running
		{
			get
			{
				return running;
			}
			set
			{
				// Assigning the current state does nothing; a change goes through ToggleRunning,
				// so starting is still validated.
				if (value != running)
				{
					ToggleRunning();
				}
			}
		}
		public bool IsRefreshing
		{
			get
			{
				return refreshing;
			}
		}

		/// <summary>
		/// Sums the control widths and gaps that Resize lays out, leaving out Refresh Now when
		/// noRefresh is set.
		/// </summary>
		internal override int ButtonWidth
		{
			get
			{
				int result = 0;
				result += labelControl.Width;
				result += 45;
				result += 5 + startStopControl.Width;
				if (!noRefresh)
				{
					result += 5 + refreshNowControl.Width;
				}
				return result;
			}
		}

		public string Text
		{
			set
			{
				text = value;
				SetLabelControlValue();
			}
		}

		/// <summary>
		/// Example: Text "Orders" in minutes mode gives "Orders Refresh Interval: (mins)"; with no
		/// text the label starts at "Refresh Interval".
		/// </summary>
		private void SetLabelControlValue()
		{
			StringBuilder strText = new StringBuilder();
			if (!string.IsNullOrEmpty(text))
			{
				strText.Append(text);
				strText.Append(" ");
			}
			strText.Append("Refresh Interval: (");
			if (isMinutes)
			{
				strText.Append("mins");
			}
			else
			{
				strText.Append("s");
			}
			strText.Append(")");
			labelControl.Text = strText.ToString();
		}

		public string StartStopName
		{
			set
			{
				startStopName = value;
				SetStartStopLabel();
			}
		}
		public string RefreshName
		{
			set
			{
				refreshNowControl.Text = value;
			}
		}
		public string RefreshImage
		{
			set
			{
				refreshNowControl.SetImageAndColour(value);
			}
		}

		#endregion
	}
}
