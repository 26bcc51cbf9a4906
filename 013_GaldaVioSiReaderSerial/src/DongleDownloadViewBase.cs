/*
 * Assembles complete SI-card downloads from punches relayed by an SRR dongle, where each punch
 * carries its visited order and the card's total punch count. When the port opens, the code stores
 * the dongle serial number, picks a station config for a synthetic download punch, and waits for
 * autosend. Each CheckForData takes one punch and buffers it by card number and visited order.
 * Once the buffered count reaches TotalPunches, it builds a DownloadData from the ordinary punches
 * plus a new download punch stamped with the current time, then hands it to SaveDownload. The
 * buffers are shared state, cleared only on a fresh open, and the red label shows progress per
 * card.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiReader;
using GaldaVio.WinBase;
using System.Drawing;

namespace GaldaVio.SiReaderSerial
{
	public abstract class DongleDownloadViewBase<T> : SerialPortReaderView<T>
		where T : WinApplication
	{
		/// <summary>
		/// Keyed by card, then by visited order, so a repeated punch with the same order is dropped
		/// instead of being counted twice toward the total.
		/// </summary>
		private Dictionary<CardNumber, Dictionary<int, PunchData>> pendingPunches = new Dictionary<CardNumber, Dictionary<int, PunchData>>();
		/// <summary>
		/// Holds when each card's download was saved, so punches for that card arriving soon
		/// afterwards do not start a new, incomplete set.
		/// </summary>
		private Dictionary<CardNumber, DateTime> recentDongleDownloads = new Dictionary<CardNumber, DateTime>();
		/// <summary>
		/// Example: a card saved at 12:00:00 has its punches ignored at 12:00:08, but at 12:00:11
		/// its entry is pruned and a new set can begin.
		/// </summary>
		static readonly TimeSpan RecentDongleDownloadWithin = TimeSpan.FromSeconds(10.0);
		private int dongleSerialNumber;
		private StationConfigCourse sccForDongleDownloadPunch;
		private DataLabel pendingMonitor;

		protected abstract StationConfigCourse[] GetAllowedStationConfig();
		protected abstract void SaveDownload(DownloadData downloadData);

		public DongleDownloadViewBase(T application, View parentView)
			: base(application, parentView, false, false, false, null, "Stop downloading SI-Cards?")
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			this.pendingMonitor = new DataLabel(this);
			this.pendingMonitor.SetFont(Label.FontType.Info, Color.Red);
		}

		protected override void OpenView(bool closingChildView)
		{
			base.OpenView (closingChildView);

			if (!closingChildView)
			{
				// Cleared only on a fresh open, so partial sets survive a visit to a child view.
				this.pendingPunches.Clear();
				this.recentDongleDownloads.Clear();
				this.RefreshPendingMonitor();
			}
		}

		protected override SerialPortReaderView<T>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			if (masterConfig is DongleConfig)
			{
				return SerialPortReaderView<T>.HardwareIncorrect.AutoSendCheck(masterConfig);
			}
			else
			{
				return new SerialPortReaderView<T>.HardwareIncorrect("Only SRR Dongle allowed here.", null);
			}
		}
		protected override void PortOpened(ConfigBase masterConfig)
		{
			// Relies on CheckMasterCorrect having rejected every config that is not a
			// DongleConfig.
			this.dongleSerialNumber = ((DongleConfig)masterConfig).SerialNumber;
			// The chosen config supplies the control code and station mode of the synthetic
			// download punch; without one no download can be completed, so the port is closed.
			this.sccForDongleDownloadPunch = PickBestAllowedConfig(this.GetAllowedStationConfig());
			if (this.sccForDongleDownloadPunch == null)
			{
				this.Application.ShowError("Not enough information to write a download punch.");
				this.ClosePort();
				return;
			}
			this.Reader.WaitForAutosend(SiacStatusPunches.DongleDownloadPunch);
		}

		protected override void CheckForData()
		{
			PunchData punch = this.Reader.GetNextPunch();
			if (punch != null)
			{
				// Both values are needed: VisitedOrder keys the punch within its card, and
				// TotalPunches decides when the set is complete.
				if (punch.TotalPunches == null || punch.VisitedOrder == null)
				{
					this.Application.ShowError("Punch is not from SRR Dongle, or Beacon is not in all records mode.");
					return;
				}

				// Remove more than 10s ago Downloads as finished
				List<CardNumber> removeRecents = new List<CardNumber>();
				foreach (CardNumber number in this.recentDongleDownloads.Keys)
				{
					if (this.recentDongleDownloads[number] + RecentDongleDownloadWithin < DateTime.Now)
					{
						removeRecents.Add(number);
					}
				}
				foreach (CardNumber number in removeRecents)
				{
					this.recentDongleDownloads.Remove(number);
				}

				// Ignore Downloads already done
				if (!this.recentDongleDownloads.ContainsKey(punch.CardNumber))
				{
					if (!this.pendingPunches.ContainsKey(punch.CardNumber))
					{
						this.pendingPunches.Add(punch.CardNumber, new Dictionary<int, PunchData>());
					}
					// A duplicate visited order is ignored entirely, including the monitor
					// refresh.
					if (!this.pendingPunches[punch.CardNumber].ContainsKey(punch.VisitedOrder.Value))
					{
						this.pendingPunches[punch.CardNumber].Add(punch.VisitedOrder.Value, punch);
						// Example: with TotalPunches 5, the fifth distinct visited order completes
						// the set.
						if (this.pendingPunches[punch.CardNumber].Count == punch.TotalPunches)
						{
							DateTime now = DateTime.Now;
							DownloadData downloadData = new DownloadData(punch.CardNumber, PunchDataStatus.Read, false);
							foreach (PunchData p in this.pendingPunches[punch.CardNumber].Values)
							{
								// Only ordinary punches are copied, so status punches are left out
								// and the single download punch built below takes their place.
								if (p.SiacStatusPunch == SiacStatusPunches.None)
								{
									downloadData.AddPunch(p);
								}
							}
							PunchData downloadPunch = new PunchData(downloadData.CardNumber, new PunchDateTime(now.TimeOfDay, now.Date), this.sccForDongleDownloadPunch.ControlCode, this.sccForDongleDownloadPunch.StationMode);
							downloadPunch.SerialNumber = this.dongleSerialNumber;
							downloadData.AddPunch(downloadPunch);

							// The card's buffer is dropped and the card is marked recent before
							// SaveDownload runs, so further punches for it are ignored from here
							// on.
							this.pendingPunches.Remove(punch.CardNumber);
							this.RefreshPendingMonitor();

							this.recentDongleDownloads.Add(punch.CardNumber, DateTime.Now);
							this.Application.ClearMessages();
							this.SaveDownload(downloadData);
						}
						else
						{
							this.RefreshPendingMonitor();
						}
					}
				}
			}
		}

		private void RefreshPendingMonitor()
		{
			try
			{
				List<string> monitorTexts = new List<string>();
				foreach (CardNumber number in this.pendingPunches.Keys)
				{
					// Stays -1 only for a card with no buffered punches; otherwise it is read from
					// the first punch. Example text: "8001 3/5".
					int total = -1;
					foreach (PunchData p in this.pendingPunches[number].Values)
					{
						total = p.TotalPunches.Value;
						break;
					}
					monitorTexts.Add(number.ToString() + " " + this.pendingPunches[number].Count.ToString() + "/" + total.ToString());
				}
				this.pendingMonitor.Text = String.Join("; ", monitorTexts.ToArray());
			}
			catch (Exception ex)
			{
				// A failure while refreshing the label is logged without interrupting punch
				// handling.
				this.Application.LogExceptionNonVocal(ex);
			}
		}

	}
}
