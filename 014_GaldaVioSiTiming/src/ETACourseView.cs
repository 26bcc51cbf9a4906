/*
 * Lists a course variant's controls with one column per ETA setting and lets the user edit or
 * clear the ETA settings of a single control. The ETA settings are not hard-coded. The column set,
 * the edit boxes and the saved values all come from the public properties of CourseControlETA,
 * found by reflection. Columns, boxes and properties are matched by index. The code therefore
 * relies on GetEtaFields returning the properties in the same order on every call. Drilling into a
 * row selects that control in the data cache and opens the nested edit view. That view saves
 * either a freshly built ETA object or null. Both views refuse to show when the course uses
 * stages.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Constants;
using System.Reflection;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;

namespace GaldaVio.SiTiming
{
    public class ETACourseView: View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, ILicenceRestrictedView
    {
        /// <summary>
        /// Number of digits after the point in the grid, which builds the format "0.000000". For
        /// example, 1.5 is shown as "1.500000".
        /// </summary>
        private const int DecimalPlaces = 6;
        /// <summary>
        /// Created once in the constructor and reused for every drill-down, so its boxes are
        /// rebuilt only once.
        /// </summary>
        private ETACourseControlView controlView;
        private Grid<CourseControl> grid;

        /// <summary>
        /// Each value read through these properties is unboxed as a double, so every property is
        /// expected to hold a double value.
        /// </summary>
        private static PropertyInfo[] GetEtaFields()
        {
            // Do this using reflection to make the code more adaptable
            return typeof(CourseControlConfig.CourseControlETA).GetProperties();
        }

        public ETACourseView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            this.controlView = new ETACourseControlView(application, this);
        }

        protected override void DelayedBuild()
        {
            PropertyInfo[] props = GetEtaFields();
            // Two fixed columns (number and control name) plus one per ETA property. For example,
            // three properties give five columns, in the same order as the cells added in
            // OpenViewShowData.
            this.grid = new Grid<CourseControl>(this, 2 + props.Length);
            List<string> titles = new List<string>();
            List<int> widths = new List<int>();
            List<bool> rightAligns = new List<bool>();
            titles.Add("Number");
            widths.Add(50);
            rightAligns.Add(false);
            titles.Add("Control");
            widths.Add(200);
            rightAligns.Add(false);
            foreach (PropertyInfo prop in props)
            {
                // Column titles are derived from the property names, so renaming a property
                // changes the heading.
                titles.Add(CommonFunctions.FormatEnumName(prop.Name));
                widths.Add(100);
                rightAligns.Add(true);
            }
            this.grid.SetTitles(titles.ToArray());
            this.grid.setColumnWidths(widths.ToArray());
            this.grid.SetColumnRightAligns(rightAligns.ToArray());
            // The grid passes the CourseControl attached to the clicked row, as set in
            // OpenViewShowData.
            this.grid.DrillDownDelegate = new Grid<CourseControl>.GridDrillDownDelegate(EditControl);
        }

        public override string GetName()
        {
            return "ETA Settings";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.GaldaVioWeb;
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            // Courses that use stages never get this view, whatever the base class allows.
            if (this.DataTableCacheGet.CourseVariant.Course.UseStages)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returning true makes the grid reload after the edit view closes, so a saved or deleted
        /// ETA shows up straight away.
        /// </summary>
        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                return true;
            }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Appends one "0" per decimal place after "0.".
            string doubleFormat = "0.";
            for (int n = 1; n <= DecimalPlaces; n++)
            {
                doubleFormat += "0";
            }

            PropertyInfo[] props = GetEtaFields();
            List<Grid<CourseControl>.GridRow> rows = new List<Grid<CourseControl>.GridRow>();
            foreach (CourseControl cc in this.DataTableCacheGet.CourseVariant.Controls)
            {
                List<string> cells = new List<string>();
                cells.Add(CourseControl.ConvertNumberForPresentation(cc.Number));
                cells.Add(cc.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(cc));
                foreach (PropertyInfo prop in props)
                {
                    // A control without ETA settings gets an empty cell in every ETA column,
                    // rather than a row with fewer cells.
                    if (cc.ETAConfig== null)
                    {
                        cells.Add(string.Empty);
                    }
                    else
                    {
                        double value = (double)prop.GetValue(cc.ETAConfig);
                        cells.Add(value.ToString(doubleFormat));
                    }
                }
                // The control itself is the row's tag, which is what EditControl receives on
                // drill-down.
                rows.Add(new Grid<CourseControl>.GridRow(cells.ToArray(), cc));
            }
            this.grid.SetData(rows.ToArray());
        }

        /// <summary>
        /// The new cache-setter object is not kept, so its constructor is relied on to select the
        /// control that the child view's DataTableCacheGet then reads.
        /// </summary>
        private void EditControl(CourseControl control)
        {
            new DataTableCacheSetCourseControl(this, control);
            this.Application.OpenView(this.controlView);
        }

        /// <summary>
        /// Edit form for one control's ETA settings: one read-only legend plus one decimal box per
        /// ETA property.
        /// </summary>
        private class ETACourseControlView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseControl>, ISaveView, IDeleteView, ILicenceRestrictedView
        {
            private TextBoxText controlLegend;
            private TextBoxDecimal[] etaBoxes;


            public ETACourseControlView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                this.controlLegend = new TextBoxText(this);
                this.controlLegend.Label = "Control";
                this.controlLegend.Enabled = false;
                PropertyInfo[] props = GetEtaFields();
                // Box n corresponds to property n of GetEtaFields, both here and in
                // OpenViewShowData and Save.
                this.etaBoxes = new TextBoxDecimal[props.Length];
                for (int n = 0; n < this.etaBoxes.Length; n++)
                {
                    this.etaBoxes[n] = new TextBoxDecimal(this);
                    this.etaBoxes[n].Label = CommonFunctions.FormatEnumName(props[n].Name);
                }
            }

            public override string GetName()
            {
                return "ETA Control Settings";
            }

            public LicenceDetails.Products LicenceProductRequired()
            {
                return LicenceDetails.Products.GaldaVioWeb;
            }

            protected override bool CanShowView()
            {
                bool result = base.CanShowView();
                if (this.DataTableCacheGet.CourseControl.CourseVariant.Course.UseStages)
                {
                    result = false;
                }
                return result;
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                SiTimingBase.CourseControl control = this.DataTableCacheGet.CourseControl;
                // Shows the control as "number - long name" in the disabled legend box.
                this.controlLegend.Value = CourseControl.ConvertNumberForPresentation(control.Number) + " - " + control.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(control);
                // A control with no ETA config shows empty boxes, so no box keeps a value from the
                // control shown before.
                CourseControlConfig.CourseControlETA etaConfig = control.ETAConfig;
                {
                    PropertyInfo[] props = GetEtaFields();
                    for (int n=0; n< this.etaBoxes.Length; n++)
                    {
                        this.etaBoxes[n].ValueAsDouble = etaConfig == null ? (double?)null : (double)props[n].GetValue(etaConfig);
                    }
                }
            }

            public void Save()
            { 
                // A new ETA object is always built from the boxes, and the control's existing one
                // is replaced rather than edited in place.
                CourseControlConfig.CourseControlETA newEtaValue = new CourseControlConfig.CourseControlETA();
                PropertyInfo[] props = GetEtaFields();
                for (int n = 0; n < this.etaBoxes.Length; n++)
                {
                    // Copies box n into property n. An empty box supplies a null double?.
                    props[n].SetValue(newEtaValue, this.etaBoxes[n].ValueAsDouble);
                }
                this.DoSave(newEtaValue);
            }

            public void Delete()
            {
                // Clearing is a save of null, after which the grid shows empty ETA cells for this
                // control.
                this.DoSave(null);
            }

            private void DoSave(CourseControlConfig.CourseControlETA newEtaValue)
            {
                // Assigning and saving both happen inside the transaction callback, so the control
                // is re-read from the cache at that point.
                this.RunTransactionShowErrorOrClose(transaction =>
                {
                    CourseControl control = this.DataTableCacheGet.CourseControl;
                    control.ETAConfig = newEtaValue;
                    control.Save(transaction, false, false);
                });
            }
        }
    }
}
