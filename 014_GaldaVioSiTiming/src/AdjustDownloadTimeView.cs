/*
 * Shifts the recorded punch times of every download whose RDO punch has a given serial number by a
 * set time difference. The user enters the serial number and the difference, then presses Start.
 * Start gathers the matching downloads and asks for confirmation. It then saves each adjusted
 * punch in its own database transaction, recalculates the event, and reports progress and errors
 * in the log window.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class AdjustDownloadTimeView
		: View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
		//Controls
		private TextBoxInteger serialNumber;
		/// <summary>
		/// The amount added to each matching punch time; it uses the event's time-of-day format,
		/// set when the view opens.
		/// </summary>
		private TextBoxTime timeDifference;
		/// <summary>
		/// Collects per-download errors and the final "Done." message while the adjustment runs.
		/// </summary>
		private LogWindow log;

		public AdjustDownloadTimeView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{ }

		protected override void DelayedBuild()
		{
			serialNumber = new TextBoxInteger(this);
			serialNumber.Label = "Serial Number";

			timeDifference = new TextBoxTime(this);
			timeDifference.Label = "Time Difference";

			Button start = new Button(this);
			start.Text = "Start";
			start.ClickDelegate = Start;
			
			log = new LogWindow(this, false);
		}

		public override string GetName()
		{
			return "Adjust Download Time";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			// The time format comes from the event, so it is set here on each open rather than
			// when the controls are built.
			timeDifference.TimeFormat = DataTableCacheGet.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
		}

		private void Start()
		{
			if (ValidateView())
			{
				//Find the Downloads
				List<Download> downloadsAffected = new List<Download>();
				// A download is skipped when it has no RDO punch or that punch has no serial
				// number, so only downloads from the entered card are changed.
				foreach (Download download in Download.GetAllForEvent(DataTableCacheGet.Event))
				{
					DownloadPunch rdoPunch = download.RDOPunch;
					if (rdoPunch != null)
						if (rdoPunch.SerialNumber != null)
							if (rdoPunch.SerialNumber.Value == serialNumber.Value.Value)
								downloadsAffected.Add(download);
				}
				// Nothing is written to the database until the user confirms the count.
				if (downloadsAffected.Count == 0)
					Application.ShowMessage("No downloads found.");
				else
					Application.ShowQuestion("This will change the time on " + downloadsAffected.Count.ToString() + " downloads. Continue?", delegate
					{
						foreach (Download download in downloadsAffected)
							Application.Database.RunTransaction(delegate(DataTransaction transaction)
							{
								DownloadPunch rdoPunch = download.RDOPunch;
								// A punch still in Temp status is first saved as Normal; the
								// adjusted time is then set and saved on a clone taken for
								// editing.
								if (rdoPunch.PunchStatus == PunchDataStatus.Temp)
								{
									rdoPunch.PunchStatus = PunchDataStatus.Normal;
									rdoPunch.Save(transaction);
									rdoPunch = rdoPunch.CloneForEdit();
								}

								// The date and time of day are rebuilt from the sum, so the date
								// rolls over at midnight; for example 23:30 on one day plus 01:00
								// gives 00:30 on the next day.
								System.DateTime rdoPunchNewDateTime = rdoPunch.PunchDateTime.Date.Value + rdoPunch.PunchDateTime.TimeOfDay + timeDifference.Value.Value;
								rdoPunch.PunchDateTime = new PunchDateTime(rdoPunchNewDateTime.TimeOfDay, new Constants.Date(rdoPunchNewDateTime));
								rdoPunch.Save(transaction);
							}, null, delegate(System.Exception e) { log.LogMessage(Application.ExceptionMessage(e)); Application.LogExceptionNonVocal(e); });
						// Recalculation runs once, after every download has been processed, and it
						// logs any error the same way as the per-download transactions.
						DataTableCacheGet.Event.Recalc(delegate(System.Exception e) { log.LogMessage(Application.ExceptionMessage(e)); Application.LogExceptionNonVocal(e); }, true);
						log.LogMessage("Done.");
					});
			}
		}
	}
}
