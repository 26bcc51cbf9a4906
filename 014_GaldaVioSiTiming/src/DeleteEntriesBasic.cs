/*
 * Base for delete views: builds two option checkboxes, a Delete or Delete All button chosen by
 * IsDeleteAll, and a hidden log. The button runs StartDelete, which validates, starts a fresh
 * error collection, hides the log and calls the subclass's Delete. Subclasses do the work through
 * RunTransaction and BackgroundProcess, which route their failures into the shared collection.
 * FinishedDeletingReports then closes the view when nothing failed, and otherwise shows the
 * collected errors in the log.
 */
using System.Collections.Generic;

using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public abstract class DeleteEntriesBasic<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetCombinedEvent
	{
		private CheckBox downloads;
		private CheckBox punches;
		private LogWindowReportable log;
		private GaldaVio.Base.ProcessingResult exceptions;

		public DeleteEntriesBasic(SiTiming application, View parentView) :
			base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			this.downloads = new CheckBox(this);
			this.downloads.Text = "Delete all attached downloads as well (else leave as unidentified)?";

			this.punches = new CheckBox(this);
			this.punches.Text = "Delete all attached non-downloaded punches as well (else leave as unidentified)?";

			Button driftButton = new Button(this);
			if(this.IsDeleteAll)
			{
				driftButton.Text = "Delete All";
				driftButton.SetImage("DeleteAll.gif");
			}
			else
			{
				driftButton.Text = "Delete";
				driftButton.SetImage("Delete.gif");
			}
			driftButton.ClickDelegate = this.StartDelete;

			this.log = new LogWindowReportable(this);
		}
		protected abstract bool IsDeleteAll {get;}
		protected abstract void Delete();

		/// <summary>
		/// Adds a disabled checkbox for the subclass; OpenViewShowData ticks it each time the view
		/// opens, so it only shows a fixed choice.
		/// </summary>
		protected void CreatePlaceboCheckbox(string label)
		{
			CheckBox placebo = new CheckBox(this);
			placebo.Text = label;
			placebo.Enabled = false;
			this.placebos.Add(placebo);
		}
		private List<CheckBox> placebos = new List<CheckBox>();

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			foreach(CheckBox placebo in this.placebos)
			{
				placebo.Value = true;
			}

			this.log.Visible = false;
		}

		/// <summary>
		/// For each card of the entry, downloads and non-downloaded punches are deleted only when
		/// their checkbox is ticked. The card itself is always removed last through
		/// DeleteAndReassignDownloadsAndPunches.
		/// </summary>
		protected void DeleteSiCardAndDownloadsAndPunches(DataTransaction transaction, EntryEvent entryEvent)
		{
			foreach(SiCard siCard in entryEvent.SiCards)
			{
				if(this.downloads.Value)
				{
					foreach(SiCardDownload siCardDownload in siCard.Downloads(true))
					{
						siCardDownload.Delete(transaction, true);
						siCardDownload.Download.DeleteAndPunches(transaction);
					}
				}

				if(this.punches.Value)
				{
					foreach(SiCardNonDownloadPunch siCardNonDownloadPunch in siCard.PunchesNonDownload(true))
					{
						siCardNonDownloadPunch.Delete(transaction, true);
						siCardNonDownloadPunch.NonDownloadPunch.Delete(transaction, false);
					}
				}

				siCard.DeleteAndReassignDownloadsAndPunches(transaction, true);
			}
		}

		protected bool CheckBoxesEnabled
		{
			set
			{
				this.downloads.Enabled = value;
				this.punches.Enabled = value;
			}
		}

		private void StartDelete()
		{
			if(this.ValidateView())
			{
				// A new collector for each run, so errors from a previous run are not reported
				// again.
				this.exceptions = new GaldaVio.Base.ProcessingResult(this.Application, this.GetName());
				this.log.Visible = false;
				this.Delete();
			}
		}

		protected void RunTransaction(Database.TransactionDataChangesDelegate dataChanges, DataTableCacheGetBase.DeletedDelegate deleted)
		{
			// A null deleted callback is skipped. Transaction failures are collected for the final
			// report rather than shown at once.
			base.RunTransaction(dataChanges,
				delegate()
				{
					if(deleted != null)
						deleted();
				}, delegate(System.Exception ex)
				{
					this.exceptions.AddError(ex);
				});
		}

		/// <summary>
		/// Runs the deletions in the background; afterwards the collected errors are reported, or
		/// the view finishes when there were none.
		/// </summary>
		protected void BackgroundProcess(WinApplication.WorkerDelegate deletions)
		{
			// A background failure is recorded and then reported through the same path as a normal
			// finish.
			this.Application.BackgroundProcess(this.GetName(), deletions, this.FinishedDeletingReports, delegate(System.Exception ex)
			{
				this.exceptions.AddError(ex);
				this.FinishedDeletingReports();
			});
		}

		/// <summary>
		/// Subclasses can override what happens after an error-free deletion; by default the view
		/// closes.
		/// </summary>
		protected virtual void FinishedDeleting()
		{
			this.Application.CloseView();
		}

		private void FinishedDeletingReports()
		{
			if(!this.exceptions.AreErrors)
				this.FinishedDeleting();
			else
			{
				this.log.ShowReport(this.exceptions);
				this.log.Visible = true;
			}
		}
	}
}
