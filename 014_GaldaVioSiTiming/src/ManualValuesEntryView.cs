/*
 * Shows the current entry event's additional manual values in a three-column grid of name, value
 * and description, and opens an edit view for the row the user picks. The rows are rebuilt each
 * time the view opens. The prototypes of the entry's combined event come first, with their values
 * read from the Entry, followed by the prototypes of the entry event itself. Drilling into a row
 * hands its prototype to the shared ModifyManualValueView and then opens that view.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using ManualValue = GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTiming
{
    public class ManualValuesEntryView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>
    {
        public ManualValuesEntryView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // A single edit view is created once and reused for every row; the navigation panel
            // also gets a view that edits all of the values.
            this.modifyView = new ModifyManualValueView(application, this);
            this.AddToNavigationPanel(new ModifyEntryAllManualValuesView(application, this));
        }

        public override string GetName()
        {
            return "Additional Values";
        }

        protected override bool OpenViewFromChildReshowData { get { return true; } }

        protected override void DelayedBuild()
        {
            // Three columns, matching the name, value and description cells that CreateGridRow
            // fills.
            this.manualValues = new Grid<ManualValuePrototype>(this, 3);
            this.manualValues.setColumnWidths(new int[] { 200, 200, 200 });
            this.manualValues.DrillDownDelegate = this.ModifyManualValue;
        }

        private ModifyManualValueView modifyView;
        private Grid<ManualValuePrototype> manualValues;

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            EntryEvent entryEvent = this.DataTableCacheGet.EntryEvent;
            List<Grid<ManualValuePrototype>.GridRow> gridValues = new List<Grid<ManualValuePrototype>.GridRow>();
            // Values for combined-event prototypes are read from entryEvent.Entry, and values for
            // the event's own prototypes from entryEvent.
            foreach (ManualValuePrototype proto in ManualValuePrototype.GetManualValuePrototypes(entryEvent.Entry.CombinedEvent))
            {
                gridValues.Add(this.CreateGridRow(proto, entryEvent.Entry.GetManualValue(proto.Name)));
            }
            foreach (ManualValuePrototype proto in ManualValuePrototype.GetManualValuePrototypes(entryEvent))
            {
                gridValues.Add(this.CreateGridRow(proto, entryEvent.GetManualValue(proto.Name)));
            }
            this.manualValues.SetData(gridValues.ToArray());
        }

        private Grid<ManualValuePrototype>.GridRow CreateGridRow(ManualValuePrototype proto, ManualValue.IManualValue value)
        {
            string[] row = new string[this.manualValues.getColumnCount()];
            row[0] = proto.DisplayNameToUse;
            // A prototype with no stored value still gets a row, with blank value and description
            // cells, so it can still be opened for editing.
            if (value != null)
            {
                row[1] = value.StringValue(TimeFormatType.Display, this.DataTableCacheGet.EntryEvent.Event, false);
                row[2] = value.Description;
            }
            return new Grid<ManualValuePrototype>.GridRow(row, proto);
        }

        private void ModifyManualValue(ManualValuePrototype manualValuePrototype)
        {
            // Sets which prototype the shared view will edit, then opens that view.
            this.modifyView.ManualValuePrototype = manualValuePrototype;
            this.Application.OpenView(this.modifyView);
        }
    }
}
