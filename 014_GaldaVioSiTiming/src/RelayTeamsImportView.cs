/*
 * Imports relay teams into the current event from a file. A shared base view holds the "remove
 * existing entries" checkbox, the read button and the report log, and runs the import when
 * ReadFile is called. Each subclass supplies the file input, whether the checkbox can be used, and
 * the actual import call. One subclass reads CSV or Excel data and the other reads an IOF XML
 * entry list from an .xml or .zip file.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
namespace GaldaVio.SiTiming {
	public abstract class RelayTeamsImportViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView {
		private CheckBox removeExistingEntries;
		private LogWindowReportable log;
		protected abstract bool RemoveExistingEntriesEnabled { get; }
		/// <summary>
		/// Called only after the user confirms; the returned result is shown in the log window.
		/// </summary>
		protected abstract ProcessingResultWithCount ImportRelayTeams(bool removeExistingEntries);
		public RelayTeamsImportViewBase(SiTiming application, View parentView)
			: base(application, parentView, false) { }
		protected override void DelayedBuild() {
			this.removeExistingEntries = new CheckBox(this);
			this.removeExistingEntries.Text = "Remove exising entry details first (leaving gaffles already allocated)?";
			Button importRelayTeams = new Button(this);
			// The button's ReadFile action calls ReadFile on this view.
			importRelayTeams.SetAction(WinAction.ReadFile);
			this.log = new LogWindowReportable(this);
		}
		protected override bool CanShowView() {
			bool result = base.CanShowView();
			if (!this.DataTableCacheGet.Event.IsRelay)
				result = false;
			return result;
		}
		protected override string CanOpenViewError() {
			string result = base.CanOpenViewError();
			// A relay name-style error from the combined event replaces any base error and blocks
			// opening.
			string relayNameStyleError = this.DataTableCacheGet.Event.CombinedEvent.NameStyleRelayError();
			if (!string.IsNullOrEmpty(relayNameStyleError))
				result = relayNameStyleError;
			return result;
		}
		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			this.removeExistingEntries.Enabled = this.RemoveExistingEntriesEnabled;
			// Reset to checked on every open, whatever was chosen last time.
			this.removeExistingEntries.Value = true;
		}
		public void ReadFile() {
			// Importing is refused once the event has started; after that, the view must validate
			// and the user must confirm before anything is imported.
			if (this.DataTableCacheGet.Event.EventStarted) {
				this.Application.ShowError("You cannot re-import relay teams once the event has started.");
				return;
			}
			if (this.ValidateView()) {
				this.Application.ShowQuestion("Import relay teams?", delegate {
					ProcessingResultWithCount result = this.ImportRelayTeams(this.removeExistingEntries.Value);
					this.log.ShowReport(result);
				}, null);
			}
		}
	}
	public class RelayTeamsImportView : RelayTeamsImportViewBase, IReadFileView {
		private ReadCsvOrExcelControl readCsvOrExcelControl;
		public RelayTeamsImportView(SiTiming application, View parentView)
			: base(application, parentView) { }
		protected override void DelayedBuild() {
			// The CSV input control is created before the base controls, ahead of the checkbox,
			// button and log.
			this.Application.CreateFileFormatChangedWarning(this, new Constants.Date(2025, 1, 1), true);
			this.readCsvOrExcelControl = new ReadCsvOrExcelControl(this);
			base.DelayedBuild();
		}
		protected override View.Action[] Actions {
			get {
				List<View.Action> actions = new List<View.Action>(base.Actions);
				actions.Add(this.Application.ShowSampleFile("RelayTeamsList.csv", "Sample File"));
				return actions.ToArray();
			}
		}
		public override string GetName() {
			return "Relay Teams CSV Import";
		}
		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			this.readCsvOrExcelControl.Configure();
		}
		/// <summary>
		/// The CSV import honours the remove-existing choice.
		/// </summary>
		protected override bool RemoveExistingEntriesEnabled {
			get { return true; }
		}
		protected override ProcessingResultWithCount ImportRelayTeams(bool removeExistingEntries) {
			return ImportExportCSVEntries.ImportRelayTeams(this.Application, this.DataTableCacheGet.Event, this.readCsvOrExcelControl.Value, removeExistingEntries);
		}
	}
	public class IofXmlImportEntryListRelayView : RelayTeamsImportViewBase, IReadFileView {
		private TextBoxBrowseFile filename;
		public IofXmlImportEntryListRelayView(SiTiming application, View parentView)
			: base(application, parentView) { }
		protected override void DelayedBuild() {
			this.filename = new TextBoxBrowseFile(this, true);
			this.filename.Label = "Filename";
			this.filename.SetFileExtension(new string[] { ".xml", ".zip" });
			base.DelayedBuild();
		}
		protected override View.Action[] Actions {
			get {
				List<View.Action> actions = new List<View.Action>(base.Actions);
				actions.AddRange(this.Application.IofXmlSchemaActions);
				return actions.ToArray();
			}
		}
		public override string GetName() {
			return "Relay Teams XML Import";
		}
		protected override bool CanShowView() {
			bool result = base.CanShowView();
			if (!IofXmlImportExport.CanShowIofXmlView(this.DataTableCacheGet.Event.CombinedEvent))
				result = false;
			return result;
		}
		/// <summary>
		/// The XML import ignores the checkbox, so it is shown disabled.
		/// </summary>
		protected override bool RemoveExistingEntriesEnabled {
			get { return false; }
		}
		protected override ProcessingResultWithCount ImportRelayTeams(bool removeExistingEntries) {
			return IofXmlImportExport.ImportEntryListRelay(this.Application, this.DataTableCacheGet.Event, this.filename.Value);
		}
	}
}
