/*
 * Base for views that show one chosen additional value across a set of entries and let the user
 * open it for editing or delete it for all of them. Subclasses supply the selector controls, the
 * value prototypes to choose from and the entries to list. OpenViewShowData calls these in a fixed
 * order: selectors, then the prototype list, then column setup, then the grid. Choosing a
 * prototype refreshes the grid, drilling into a row opens the shared modify view for that entry,
 * and returning from that view refreshes the grid again.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public abstract class ManualValuesEventViewBase : View<SiTiming>
	{
		protected abstract void InitialiseSelectors();
		protected abstract SiTimingBase.ManualValuePrototype[] GetManualValuePrototypes();
		protected abstract SiTimingBase.EntryEvent[] GetEntries();
		
		private ModifyManualValueView modifyView;
		private DropDownList<SiTimingBase.ManualValuePrototype> manualValuePrototype;
		private Button deleteSelected;
		private Grid<SiTimingBase.EntryEvent> manualValues;

		public ManualValuesEventViewBase(SiTiming application, View parentView) : base(application, parentView, false)
		{
			// A single modify view is created here and reused for every drill-down;
			// ModifyManualValue sets its prototype before each opening.
			modifyView = new ModifyManualValueView(application, this);
		}

		protected override void DelayedBuild()
		{
			manualValuePrototype = new DropDownList<SiTimingBase.ManualValuePrototype>(this);
				manualValuePrototype.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                manualValuePrototype.Label = "Additional Value";
					manualValuePrototype.ChangeDelegate = ChangeManualValue;
			
			deleteSelected = new Button(this);
				deleteSelected.Text = "Delete All";
				deleteSelected.ExtraLabel = "Additional Values Shown";
				deleteSelected.SetImage("DeleteAll.gif");
				deleteSelected.ClickDelegate = DeleteAllShown;

			// Five columns in the order name, entry order, bib number, value and description; the
			// widths here and the titles in OpenViewShowData follow that order.
			manualValues = new Grid<SiTimingBase.EntryEvent>(this, 5);
				manualValues.setColumnWidths(new int[] { 150, 50, 80, 200, 300 });
				manualValues.DrillDownDelegate = ModifyManualValue;
		}
		
		public override string GetName()
		{
			return "Additional Values";
		}

		protected sealed override void OpenViewShowData()
		{
			base.OpenViewShowData();
			InitialiseSelectors();
			RefreshManualValues();
			
			SiTimingBase.Event theEvent = DataTableCacheGet<SiTimingBase.Event>();
			// Column 1 (entry order) is hidden when entries use only one course, and column 2
			// (bib) when bib numbers do not apply.
			manualValues.setColumnHide(1, theEvent.MaximumCoursesPerEntryToUse == 1);
			manualValues.setColumnHide(2, !theEvent.BibNumberApplies(false));
			manualValues.SetTitles(new string[] { "Name", "Entry", SiTimingBase.EntryEvent.BibNumberTypeLabel(theEvent, false), "Value", "Description" });

			RefreshGrid();
		}
		
		protected sealed override void OpenViewFromChildShowData()
		{
			base.OpenViewFromChildShowData();
			RefreshGrid();
		}

		protected void RefreshManualValues()
		{
			List<DropDownList<SiTimingBase.ManualValuePrototype>.DropDownListData> data = new List<DropDownList<SiTimingBase.ManualValuePrototype>.DropDownListData>();
			// Matching by Name restores the previous choice after Data is replaced, even when the
			// returned prototype objects are different instances.
			SiTimingBase.ManualValuePrototype selected = manualValuePrototype.Value;
			SiTimingBase.ManualValuePrototype stillExists = null;

			foreach(SiTimingBase.ManualValuePrototype prototype in GetManualValuePrototypes())
			{
				data.Add(new DropDownList<SiTimingBase.ManualValuePrototype>.DropDownListData(prototype.DisplayNameToUse, prototype));

				if (selected != null && prototype.Name == selected.Name)
				{
					stillExists = prototype;
				}
			}
			
			manualValuePrototype.Data = data.ToArray();
			
			// When no prototype matches, the selection is left to the list, which is set to pick
			// the first item when cleared.
			if (stillExists != null)
			{
				manualValuePrototype.Value = stillExists;
			}
		}

		private void ChangeManualValue()
		{
			RefreshGrid();
		}
		
		protected void RefreshGrid()
		{
			List<Grid<SiTimingBase.EntryEvent>.GridRow> rows = new List<Grid<SiTimingBase.EntryEvent>.GridRow>();
			
			// With no prototype chosen the grid is emptied; otherwise every entry gets a row, with
			// blank value and description cells when it lacks the value.
			if (manualValuePrototype.Value != null)
			{
				SiTimingBase.Event theEvent = DataTableCacheGet<SiTimingBase.Event>();
				SiTimingBase.EntryEvent[] entries = GetEntries();

				foreach(SiTimingBase.EntryEvent entry in entries)
				{
					SiTimingBase.ManualValue.IManualValue manualValue;

					// IsEntryEvent decides where the value is stored: on the entry event itself or
					// on its parent entry; DeleteAllShown applies the same rule.
					if (manualValuePrototype.Value.IsEntryEvent)
					{
						manualValue = entry.GetManualValue(manualValuePrototype.Value.Name);
					}
					else
					{
						manualValue = entry.Entry.GetManualValue(manualValuePrototype.Value.Name);
					}
					
					GridCell[] cells = new GridCell[manualValues.getColumnCount()];
						cells[0] = new GridCell(entry.Entry.NameForDisplay);
						cells[1] = new GridCell(entry.EntryOrder.ToString());
						cells[2] = application.GridCellDisplayBibNumber(entry.BibNumberForDisplay(false));
					
					if (manualValue == null)
					{
						cells[3] = GridCell.Empty;
						cells[4] = GridCell.Empty;
					}
					else
					{
						cells[3] = new GridCell(manualValue.StringValue(SiTimingBase.TimeFormatType.Display, theEvent, false));
						cells[4] = new GridCell(manualValue.Description);
					}
					
					rows.Add(new Grid<SiTimingBase.EntryEvent>.GridRow(entry, cells));
				}
			}
			
			manualValues.SetData(rows.ToArray());
			// The delete button is enabled only when the grid has rows.
			deleteSelected.Enabled = manualValues.GotData;
		}
	
		private void ModifyManualValue(SiTimingBase.EntryEvent entryEvent)
		{
			// Puts the entry event into the data table cache for the modify view and passes it the
			// selected prototype before opening it as a child view.
			new DataTableCacheSetEntryEvent(this, entryEvent);
			modifyView.ManualValuePrototype = manualValuePrototype.Value;
			application.OpenView(modifyView);
		}
		
		/// <summary>
		/// After confirmation, runs one transaction per entry that holds the value and counts only
		/// completed ones; for example, 5 entries with 3 holding the value report "3 values
		/// deleted." if all three saves succeed, while failures go to application.LogException
		/// uncounted.
		/// </summary>
		private void DeleteAllShown()
		{
			if (manualValuePrototype.Value != null)
			{
				application.ShowSuperQuestion("Delete all " + manualValuePrototype.Value.Name.FormatEnumName() + "?",
					delegate()
					{
						int number = 0;

						// GetEntries is called again here, so deletion covers the entries current
						// when the user confirms, not the rows captured in the grid.
						foreach(SiTimingBase.EntryEvent entry in GetEntries())
						{
							SiTimingBase.ManualValueTable mvt;

							if (manualValuePrototype.Value.IsEntryEvent)
							{
								mvt = entry;
							}
							else
							{
								mvt = entry.Entry;
							}
							
							SiTimingBase.ManualValue.IManualValue manualValue = mvt.GetManualValue(manualValuePrototype.Value.Name);
						
							if (manualValue != null)
							{
								application.Database.RunTransaction
									(
									delegate (DataTransaction transaction)
									{
										mvt.RemoveManualValue(manualValue);
										mvt.Save(transaction);
									},
									delegate()
									{
										number++;
									},
									application.LogException
									);
							}
						}

						RefreshGrid();
						application.ShowMessage(number + " values deleted.");
					},
					null
				);
			}
		}
	}
}
