/*
 * Checks that control stations were programmed with the expected codes, by having a card punched
 * through the event's Control-mode stations in order. OpenViewShowData builds that ordered list
 * and resets the shared state: the pointer to the next expected station and the time of the last
 * punch. SaveDownload takes the Control-mode punches of each download, moves the pointer on when a
 * code matches, logs wrong codes and timing gaps, and updates the counter. ExtraValidation refuses
 * further downloads once the pointer is past the last station.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ControlProgrammingCheckView : DownloadViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ILicenceRestrictedView
	{
		/// <summary>
		/// Holds only stations whose mode is Control, in the order the programming list gives them;
		/// currentStationPtr indexes into it.
		/// </summary>
		private SiTimingBase.ControlMasterStationsForProgramming.Station[] controlMasterStationsForProgramming;
		private int currentStationPtr;
		/// <summary>
		/// Stays null until the first timed punch after the view opens, so that first punch is
		/// never reported as out of step.
		/// </summary>
		private DateTime? lastPunchTime;

		/// <summary>
		/// This is the largest gap allowed between consecutive punches before the later station is
		/// reported as out of step.
		/// </summary>
		private static readonly TimeSpan MaxTimeApart = TimeSpan.FromMinutes(1);


		private DataLabel remaining;
		private LogWindow log;

		public ControlProgrammingCheckView(SiTiming application, View parentView)
			: base(application, parentView, true, false, false)
		{
		}

		protected override void DelayedBuild()
		{
			Label noteLabel = new Label(this);
			noteLabel.SetFont(Label.FontType.Title, Color.Red);
			noteLabel.Text = "This only checks stations with mode Control!";

			base.DelayedBuild();

			this.remaining = new DataLabel(this);

			this.log = new LogWindow(this, false);
		}

		#region ILicenceRestrictedView Members

		public override string GetName()
		{
			return "Control Programming Check";
		}

		public LicenceDetails.Products LicenceProductRequired()
		{
			return LicenceDetails.Products.SiTiming;
		}

		#endregion

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			SiTimingBase.ControlMasterStationsForProgramming controlMasterStationsForProgramming = new SiTimingBase.ControlMasterStationsForProgramming(this.DataTableCacheGet.Event);
			// The error is shown, but the check still goes on with the stations listed below.
			if (!string.IsNullOrEmpty(controlMasterStationsForProgramming.Error))
			{
				this.Application.ShowError(controlMasterStationsForProgramming.Error);
			}

			List<SiTimingBase.ControlMasterStationsForProgramming.Station> stationList = new List<SiTimingBase.ControlMasterStationsForProgramming.Station>();
			foreach (SiTimingBase.ControlMasterStationsForProgramming.Station station in controlMasterStationsForProgramming.Stations)
			{
				if (station.Mode == StationMode.Control)
				{
					stationList.Add(station);
				}
			}
			this.controlMasterStationsForProgramming = stationList.ToArray();
			
			this.currentStationPtr = 0;
			this.lastPunchTime = null;

			this.RemainingUpdate();
		}

		protected override bool CardTypeSiacAllowed
		{
			get
			{
				return this.DataTableCacheGet.Event.CardTypesAllowed.HasFlag(CardType.SiAC);
			}
		}

		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();
			// Refuses a further download once every station has been matched, so a check cannot run
			// twice into the same state.
			if (this.currentStationPtr > 0 && this.currentStationPtr >= this.controlMasterStationsForProgramming.Length)
			{
				this.remaining.ValidationError = "Already complete.";
				valid = false;
			}

			return valid;
		}

		protected override void SaveDownload(DownloadData downloadData)
		{
			foreach (IPunchData punchData in downloadData.AllPunches)
			{
				// Punches with no station mode, or with a mode other than Control, are skipped
				// without being logged.
				if (punchData.PunchStationMode.HasValue && punchData.PunchStationMode.Value == StationMode.Control)
				{
					if (this.currentStationPtr >= this.controlMasterStationsForProgramming.Length)
					{
						this.log.LogMessage("Unexpected punch - already complete: " + punchData.ControlCode.Value.ToString());
						continue;
					}

					if (punchData.PunchDateTime != null)
					{
						DateTime punchDateTime = punchData.PunchDateTime.ComparisonTime(false);
						// For example, a last punch at 10:00:00 and this one at 10:01:30 are 90
						// seconds apart, which is over the one-minute limit, so this punch is
						// logged. A time earlier than the last punch is logged too. The station
						// named is the one expected now, which may not be the one punched.
						if (this.lastPunchTime.HasValue && (punchDateTime < this.lastPunchTime.Value ||
							punchDateTime - this.lastPunchTime.Value > MaxTimeApart))
						{
							this.log.LogMessage(controlMasterStationsForProgramming[this.currentStationPtr].PublishedCode + " time is out of step.");
						}
						// This is updated even when the punch is out of step or its code turns out
						// wrong, so each punch is compared with the one just before it.
						this.lastPunchTime = punchDateTime;
					}
					// A wrong code leaves the pointer where it is, so the next punch is checked
					// against the same station again.
					if (punchData.ControlCode.Value != controlMasterStationsForProgramming[this.currentStationPtr].Code)
					{
						this.log.LogMessage(controlMasterStationsForProgramming[this.currentStationPtr].PublishedCode + " wrong code.");
						continue;
					}
					this.log.LogMessage(controlMasterStationsForProgramming[this.currentStationPtr].PublishedCode + " correct.");
					this.currentStationPtr++;
					this.RemainingUpdate();
				}
			}

			// This runs after every download, so the ports close as soon as the last station has
			// matched.
			if (this.currentStationPtr >= this.controlMasterStationsForProgramming.Length)
			{
				this.log.LogMessage("Check complete.");
				this.ClosePorts();
			}
		}

		private void RemainingUpdate()
		{
			this.remaining.Text = "Checked " + this.currentStationPtr.ToString() + "/" + this.controlMasterStationsForProgramming.Length.ToString();
		}
	}
}
