/*
 * Shared base for the additional-values views: a prototype drop-down, subclass selectors, a grid
 * of entries showing the chosen value, and a Delete All button. DelayedBuild creates the controls.
 * OpenViewShowData then rebuilds prototypeToFilterObjects: prototypes of the combined event and of
 * the event map to null, meaning they apply to everything. InitaliseSelectors in the subclass then
 * calls AddManualValue to tie narrower prototypes to filter objects. FilterApplies reads this map
 * for the selected prototype, and the subclasses use it both to trim their selectors and to filter
 * GetEntries.
 */
namespace GaldaVio.SiTiming {
	using System;
	using System.Collections.Generic;
	using GaldaVio.Base;
	using GaldaVio.Data;
	using GaldaVio.SiTimingBase;
	using GaldaVio.WinBase;
	using ManualValue = GaldaVio.SiTimingBase.ManualValue;

	public abstract class ManualValuesEventViewBase<T> : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> {

		private ModifyManualValueView modifyView;
		/// <summary>
		/// Maps each prototype to null (applies to every filter object) or to the list of filter
		/// objects it applies to.
		/// </summary>
		private Dictionary<ManualValuePrototype, List<T>> prototypeToFilterObjects;

		private DropDownList<ManualValuePrototype> manualValuePrototype;
		private Button deleteSelected;
		private Grid<EntryEvent> manualValues;

		public ManualValuesEventViewBase(SiTiming application, View parentView) : base(application, parentView, false) {
			this.modifyView = new ModifyManualValueView(application, this);
		}

		protected sealed override void DelayedBuild() {
			this.prototypeToFilterObjects = new Dictionary<ManualValuePrototype,List<T>>();

			this.manualValuePrototype = new DropDownList<ManualValuePrototype>(this);
			this.manualValuePrototype.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			this.manualValuePrototype.Label = "Additional Value";
			this.manualValuePrototype.ChangeDelegate = this.ChangeManualValue;

			this.CreateSelectors();

			this.deleteSelected = new Button(this);
			this.deleteSelected.Text = "Delete All";
			this.deleteSelected.ExtraLabel = "Additional Values Shown";
			this.deleteSelected.SetImage("DeleteAll.gif");
			this.deleteSelected.ClickDelegate = this.DeleteAllShown;

			// Five columns: Name, Entry, bib number, Value and Description, matching the widths
			// here and the titles set on open.
			this.manualValues = new Grid<EntryEvent>(this, 5);
			this.manualValues.setColumnWidths(150, 50, 80, 200, 300);
			this.manualValues.DrillDownDelegate = this.ModifyManualValue;
		}

		public override string GetName() {
			return "Additional Values";
		}

		protected abstract void CreateSelectors();

		protected sealed override void OpenViewShowData() {
			base.OpenViewShowData();

			// Rebuilt on every open, so prototypes from an earlier event do not persist.
			this.prototypeToFilterObjects.Clear();
			foreach(ManualValuePrototype prototype in ManualValuePrototype.GetManualValuePrototypes(this.DataTableCacheGet.Event.CombinedEvent)) {
				// Dictionary.Add throws if a prototype is already present, for example one
				// returned by both of these calls.
				this.prototypeToFilterObjects.Add(prototype, null);
			}
			foreach(ManualValuePrototype prototype in ManualValuePrototype.GetManualValuePrototypes(this.DataTableCacheGet.Event)) {
				this.prototypeToFilterObjects.Add(prototype, null);
			}

			// Runs after the event-wide entries exist, so AddManualValue leaves those as null and
			// they stay unrestricted.
			this.InitaliseSelectors();

            List<DropDownList<ManualValuePrototype>.DropDownListData> manualValueData = new List<DropDownList<ManualValuePrototype>.DropDownListData>();
			// The drop-down lists every key: the event-wide prototypes and those added by the
			// subclass.
			foreach(ManualValuePrototype prototype in this.prototypeToFilterObjects.Keys) {
				manualValueData.Add(new DropDownList<ManualValuePrototype>.DropDownListData(prototype.DisplayNameToUse, prototype));
			}
			this.manualValuePrototype.Data = manualValueData.ToArray();

			// Runs after the prototype options are set, because the selectors filter on the
			// prototype selection.
			this.RefreshSelectors();

			Event evt = DataTableCacheGet.Event;
			// The Entry column is hidden when entries have a single course; the bib column is
			// hidden when bib numbers do not apply.
			this.manualValues.setColumnHide(1, evt.MaximumCoursesPerEntryToUse == 1);
			this.manualValues.setColumnHide(2, !evt.BibNumberApplies(false));
			this.manualValues.SetTitles(
				"Name",
				"Entry",
				EntryEvent.BibNumberTypeLabel(evt, false),
				"Value",
				"Description");

			this.RefreshGrid();
		}

		protected sealed override void OpenViewFromChildShowData() {
			base.OpenViewFromChildShowData();
			this.RefreshGrid();
		}

		protected abstract void InitaliseSelectors();

		protected abstract void RefreshSelectors();

		/// <summary>
		/// Another prototype changes which selector options pass FilterApplies, so the selectors
		/// are refreshed before the grid.
		/// </summary>
		private void ChangeManualValue() {
			this.RefreshSelectors();
			this.RefreshGrid();
		}

		protected void RefreshGrid() {
			List<Grid<EntryEvent>.GridRow> gridData = new List<Grid<EntryEvent>.GridRow>();
			
			// With no prototype the grid is emptied, which also disables Delete All.
			if(this.manualValuePrototype.Value != null) {
				Event evt = this.DataTableCacheGet.Event;

				EntryEvent[] entriesEvent = this.GetEntries();
				foreach(EntryEvent entryEvent in entriesEvent) {
					ManualValue.IManualValue manualValue;
					// Depending on IsEntryEvent, the value is read from the entry event or from
					// its entry.
					if(this.manualValuePrototype.Value.IsEntryEvent) {
						manualValue = entryEvent.GetManualValue(this.manualValuePrototype.Value.Name);
					} else {
						manualValue = entryEvent.Entry.GetManualValue(this.manualValuePrototype.Value.Name);
					}

					GridCell[] rowValues = new GridCell[this.manualValues.getColumnCount()];
					rowValues[0] = new GridCell(entryEvent.Entry.NameForDisplay);
					rowValues[1] = new GridCell(entryEvent.EntryOrder.ToString());
					rowValues[2] = this.Application.GridCellDisplayBibNumber(entryEvent.BibNumberForDisplay(false), null, null);
					// An entry without the value still gets a row, with the value and description
					// cells left empty.
					if(manualValue == null) {
						rowValues[3] = GridCell.Empty;
						rowValues[4] = GridCell.Empty;
					} else {
						rowValues[3] = new GridCell(manualValue.StringValue(TimeFormatType.Display, evt, false));
						rowValues[4] = new GridCell(manualValue.Description);
					}

					gridData.Add(
						new Grid<EntryEvent>.GridRow(entryEvent, rowValues));
				}
			}

			this.manualValues.SetData(gridData.ToArray());
			this.deleteSelected.Enabled = (this.manualValues.GotData);
		}

		protected abstract EntryEvent[] GetEntries();

		private void ModifyManualValue(EntryEvent entryEvent) {
			// Sets the entry and entry event in the data context before opening the edit view,
			// which also receives the current prototype.
			DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(this, entryEvent);
			this.modifyView.ManualValuePrototype = this.manualValuePrototype.Value;
			this.Application.OpenView(this.modifyView);
		}

		private void DeleteAllShown() {
			if(this.manualValuePrototype.Value != null) {
				// GetEntries runs again inside the confirmation callback, so the deletion covers
				// the rows the current selectors give at that moment.
				this.Application.ShowSuperQuestion("Delete all "+CommonFunctions.FormatEnumName(this.manualValuePrototype.Value.Name)+"?", delegate() {
					int number = 0;
					EntryEvent[] entriesEvent = this.GetEntries();
					foreach(EntryEvent entryEvent in entriesEvent) {
						ManualValueTable mvt;
						if(this.manualValuePrototype.Value.IsEntryEvent) {
							mvt = entryEvent;
						} else {
							mvt = entryEvent.Entry;
						}
						ManualValue.IManualValue manualValue = mvt.GetManualValue(this.manualValuePrototype.Value.Name);
						if(manualValue != null) {
							// Each value is removed and saved in its own transaction.
							this.RunTransactionShowError(delegate(DataTransaction transaction) {
								mvt.RemoveManualValue(manualValue);
								mvt.Save(transaction);
							 }, null);
							 number++;
						}
					}
					this.Application.ShowMessage("Removed " + number);
				}, null);
			}
		}

		protected void AddManualValue(ManualValuePrototype prototype, T filterObject) {
			// The first call for an unknown prototype creates its list. A prototype already mapped
			// to null stays null, so an event-wide prototype is never narrowed.
			if(!this.prototypeToFilterObjects.ContainsKey(prototype)) {
				this.prototypeToFilterObjects.Add(prototype, new List<T>());
			}
			if(this.prototypeToFilterObjects[prototype] != null) {
				this.prototypeToFilterObjects[prototype].Add(filterObject);
			}
		}

		/// <summary>
		/// Rules: no prototype selected gives true; a prototype missing from the map gives false; a
		/// null list gives true; a null filter object gives false; otherwise the list is searched.
		/// </summary>
		protected bool FilterApplies(T filterObject) {
			if(this.manualValuePrototype.ValueSelected == false) {
				return true;
			}
			if(this.prototypeToFilterObjects.ContainsKey(this.manualValuePrototype.Value) == false) {
				return false;
			}
			if(this.prototypeToFilterObjects[this.manualValuePrototype.Value] == null) {
				//Applies to all
				return true;
			}
			if(filterObject == null) {
				return false;
			}
			return this.prototypeToFilterObjects[this.manualValuePrototype.Value].Contains(filterObject);
		}
	}
}
