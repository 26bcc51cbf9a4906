using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// The card download work shared by the download views: each download is checked against those
	/// already stored, saved and linked to its card (DownloadSave), and then shown and printed
	/// (SplitsPrintAndDisplayControl) where the competitor is there. With the competitor present,
	/// an unidentified card opens the add entry view, and a card whose entry has no course/class
	/// opens the modify entry view, before the result is shown. With nobody there (station memory,
	/// backup files) the downloads are only saved, and listed.
	/// </summary>
	public class DownloadControl
	{
		public delegate InterimResultSettings GetInterimResultSettingsDelegate();

		private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;
		private ParticipantInteraction participantInteraction;
		private SplitsPrintAndDisplayControl splitsPrintAndDisplayControl;
		private AddEntryDownloadView addEntryDownloadView;
		private ModifyEntryDownloadView modifyEntryDownloadView;
		private LogWindow logWindow;

		/// <summary>
		/// The download whose entry view is open; it is shown when that view closes.
		/// </summary>
		private SplitsPrintAndDisplayControl.ProcessedData processedDataAfterEntryView;
		/// <summary>
		/// Set by StartNonInteractiveRead: entry views are not opened for the downloads that follow.
		/// </summary>
		private bool nonInteractive;

		public DownloadControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, ParticipantInteraction participantInteraction)
		{
			this.view = view;
			this.participantInteraction = participantInteraction;
			if (participantInteraction != ParticipantInteraction.NotPresent)
			{
				splitsPrintAndDisplayControl = new SplitsPrintAndDisplayControl(view, true, participantInteraction);
			}
			if (participantInteraction == ParticipantInteraction.Present)
			{
				addEntryDownloadView = new AddEntryDownloadView(view.Application, view, GetInterimResultSettings);
				modifyEntryDownloadView = new ModifyEntryDownloadView(view.Application, view, GetInterimResultSettings);
			}
		}

		public SerialPortConnectionControl[] CreateControlsConnect()
		{
			if (splitsPrintAndDisplayControl == null)
			{
				return new SerialPortConnectionControl[0];
			}
			return splitsPrintAndDisplayControl.CreateControlsConnect();
		}

		public void CreateOtherControls(SplitsPrintAndDisplayControl.CreateLabelDelegate createLabelDelegate)
		{
			if (splitsPrintAndDisplayControl != null)
			{
				splitsPrintAndDisplayControl.CreateOtherControls(createLabelDelegate);
			}
			else
			{
				logWindow = new LogWindow(view, true);
			}
		}

		public void OpenViewShowData()
		{
			nonInteractive = false;
			processedDataAfterEntryView = null;
			if (splitsPrintAndDisplayControl != null)
			{
				splitsPrintAndDisplayControl.Configure(true);
			}
		}

		/// <summary>
		/// Back from the add or modify entry view: the download it was opened for is shown now.
		/// </summary>
		public void OpenViewFromChildShowData()
		{
			if (processedDataAfterEntryView == null)
			{
				return;
			}
			SplitsPrintAndDisplayControl.ProcessedData processedData = processedDataAfterEntryView;
			processedDataAfterEntryView = null;

			Download download = Download.GetById(view.DataTableCacheGet.Event, processedData.Download.ID);
			if (download == null)
			{
				return;
			}
			ShowProcessed(new SplitsPrintAndDisplayControl.ProcessedData(download, SiCardDownload.GetForDownload(download)));
		}

		/// <summary>
		/// The downloads that follow are processed with no entry view opened for them.
		/// </summary>
		public void StartNonInteractiveRead()
		{
			nonInteractive = true;
		}

		public void ClearLastDownloadMessage()
		{
			if (splitsPrintAndDisplayControl != null)
			{
				splitsPrintAndDisplayControl.ClearMessages();
			}
		}

		public InterimResultSettings GetInterimResultSettings()
		{
			if (splitsPrintAndDisplayControl == null)
			{
				return null;
			}
			return splitsPrintAndDisplayControl.GetInterimResultSettings();
		}

		/// <summary>
		/// Processes the downloads of a station's memory or a backup file, all read at the control
		/// master given; the station's mass start time, when it has one, is listed with them.
		/// </summary>
		public void ProcessDownloads(PunchDateTime massStartTime, IDownloadData[] downloads, ControlMaster controlMaster)
		{
			if (massStartTime != null)
			{
				Report("Mass Start Time " + massStartTime.ToString(), ProcessedDataDisplayControl.ReportMessageLevel.Info);
			}
			foreach (IDownloadData downloadData in downloads)
			{
				ProcessDownload(downloadData, controlMaster);
			}
			Report(downloads.Length.ToString() + " downloads processed.", ProcessedDataDisplayControl.ReportMessageLevel.Info);
		}

		/// <summary>
		/// Saves one download read at the control master given (when null, the one its RDO punch
		/// names), unless the same download is already stored.
		/// </summary>
		public void ProcessDownload(IDownloadData downloadData, ControlMaster controlMaster)
		{
			Event eventObj = view.DataTableCacheGet.Event;

			if (controlMaster == null)
			{
				controlMaster = ControlMasterOfDownload(eventObj, downloadData);
			}
			if (controlMaster != null && Download.DownloadedBefore(eventObj, controlMaster, downloadData) != null)
			{
				Report("SI-Card " + downloadData.CardNumber.ToString() + " has already been downloaded.", ProcessedDataDisplayControl.ReportMessageLevel.Error);
				return;
			}

			DownloadSave saved = null;
			view.RunTransaction(delegate (DataTransaction transaction)
			{
				saved = DownloadSave.Save(transaction, eventObj, downloadData);
			},
			delegate
			{
				AfterSave(saved);
			},
			delegate (Exception e)
			{
				saved = null;
				view.Application.LogException(e);
			});
		}

		private static ControlMaster ControlMasterOfDownload(Event eventObj, IDownloadData downloadData)
		{
			foreach (IPunchData punch in downloadData.AllPunches)
			{
				if (PunchDataHelper.IsRDOPunch(punch))
				{
					return eventObj.GetControlMasterForStation(PunchDataHelper.GetStationConfigCourse(punch));
				}
			}
			return null;
		}

		private void AfterSave(DownloadSave saved)
		{
			SplitsPrintAndDisplayControl.ProcessedData processedData = new SplitsPrintAndDisplayControl.ProcessedData(saved.Download, saved.SiCardDownload);

			if (addEntryDownloadView != null && !nonInteractive)
			{
				if (saved.SiCardDownload == null)
				{
					processedDataAfterEntryView = processedData;
					new DataTableCacheSetDownload<DataTableCacheGetEvent>(view, saved.Download);
					view.Application.OpenView(addEntryDownloadView);
					return;
				}
				EntryEvent entryEvent = saved.SiCardDownload.SiCard.EntryEvent;
				if (entryEvent.Class == null)
				{
					processedDataAfterEntryView = processedData;
					new DataTableCacheSetDownload<DataTableCacheGetEvent>(view, saved.Download);
					DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(view, entryEvent);
					view.Application.OpenView(modifyEntryDownloadView);
					return;
				}
			}

			ShowProcessed(processedData);
		}

		private void ShowProcessed(SplitsPrintAndDisplayControl.ProcessedData processedData)
		{
			if (splitsPrintAndDisplayControl != null)
			{
				splitsPrintAndDisplayControl.AddData(processedData);
				return;
			}
			if (processedData.SiCard == null)
			{
				Report("SI-Card " + processedData.CardNumber.ToString() + " (unidentified)", ProcessedDataDisplayControl.ReportMessageLevel.Error);
			}
			else
			{
				Report("SI-Card " + processedData.CardNumber.ToString() + ": " + processedData.SiCard.EntryEvent.Entry.NameForDisplay, ProcessedDataDisplayControl.ReportMessageLevel.OK);
			}
		}

		private void Report(string message, ProcessedDataDisplayControl.ReportMessageLevel level)
		{
			if (logWindow != null)
			{
				logWindow.LogMessage(message);
			}
			else if (splitsPrintAndDisplayControl != null)
			{
				splitsPrintAndDisplayControl.ReportMessage(message, level, null);
			}
		}

		/// <summary>
		/// The SI-Cards of the download's entry that are still to be downloaded (cards returned or
		/// lost/broken are not waited for).
		/// </summary>
		public static int DownloadsRemaining(EntryEvent entryEvent, Download download)
		{
			int remaining = 0;
			foreach (SiCard siCard in entryEvent.SiCards)
			{
				if (siCard.NumberDownloads == 0 && !siCard.ReturnedOrLostBroken && (download == null || siCard.CardNumber != download.CardNumber))
				{
					remaining++;
				}
			}
			return remaining;
		}

		public static int DownloadsRemaining(SiCardDownload siCardDownload)
		{
			return DownloadsRemaining(siCardDownload.SiCard.EntryEvent, siCardDownload.Download);
		}
	}
}
