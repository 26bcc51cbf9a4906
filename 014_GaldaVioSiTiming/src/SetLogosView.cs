/*
 * Lists the current event's logos in a three-column grid of type, specific use and file name,
 * leaving out HTML skin logos, and offers an Add Logo child view. Drilling into a row stores that
 * logo through a DataTableCacheSetEventLogo and opens a shared ViewLogoView.
 * OpenViewFromChildReshowData reports true, so the list is rebuilt when returning from a child
 * view.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class SetLogosView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private ViewLogoView logoView;
        private Grid<EventLogo> logos;

        public SetLogosView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // A single ViewLogoView is created here and reused for every drill-down.
            logoView = new ViewLogoView(application, this);

            AddToNavigationPanel(new AddLogoView(application, this));
        }

        protected override void DelayedBuild()
        {
            logos = new Grid<EventLogo>(this, 3);
            logos.setColumnWidths(new int[] { 200, 100, 300 });
            logos.DrillDownDelegate = ModifyLogo;
        }

        public override string GetName()
        {
            return "Set Logos";
        }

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
            Event @event = DataTableCacheGet.Event;
            List<Grid<EventLogo>.GridRow> data = new List<Grid<EventLogo>.GridRow>();
            foreach (EventLogo logo in EventLogo.GetAllLogos(@event))
            {
                // HTML skin logos are never listed here.
                if (logo.Type == EventLogo.LogoType.HtmlSkin)
                    continue;
                // Column 1 stays null when the logo has no specific use.
                string[] row = new string[logos.getColumnCount()];
                row[0] = CommonFunctions.FormatEnumName(logo.Type.ToString());
                if (logo.SpecificUse != null)
                    row[1] = CommonFunctions.FormatEnumName(logo.SpecificUse.ToString());
                // A null or empty file name shows as "<Unknown>".
                if (string.IsNullOrEmpty(logo.FilenameNoPath))
                    row[2] = "<Unknown>";
                else
                    row[2] = logo.FilenameNoPath;
                data.Add(new Grid<EventLogo>.GridRow(logo, row));
            }
            logos.SetData(data.ToArray());
        }

        private void ModifyLogo(EventLogo logo)
        {
            // Constructing the cache setter selects the logo for the next view; the new object
            // itself is not kept.
            new DataTableCacheSetEventLogo(this, logo);

            Application.OpenView(logoView);
        }

    }
}
