/*
 * Lists the parts of the event's HTML results skin in a two-column grid. The rows are the links
 * and CSS texts with whether each is set, their combined-event versions when the combined event is
 * not a single event, and each HTML-skin logo with its file name. Drilling down on a row opens the
 * matching editor, or the shared logo view for a logo row. The constructor creates one editor for
 * each skin text type, and an add-logo view goes into the navigation panel.
 */
using System;
using System.Collections.Generic;

using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;


namespace GaldaVio.SiTiming
{
    public class ViewHtmlSkinView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private Grid<SkinGridData> grid;
        private Dictionary<HtmlSkinTextType, View> modifyViews = new Dictionary<HtmlSkinTextType, View>();
        private ViewLogoView logoView;

        public ViewHtmlSkinView(SiTiming application, View parentView) : base(application, parentView, false)
        {
            // Every HtmlSkinTextType value needs a case here, because an unknown value throws
            // during construction. A new enum value therefore needs its editor added before this
            // view can be created.
            foreach (HtmlSkinTextType textType in Enum.GetValues(typeof(HtmlSkinTextType)))
            {
                View modifyView;
                switch (textType)
                {
                    case HtmlSkinTextType.Links:
                        modifyView = new ModifyHtmlSkinLinksView(application, this, false);
                        break;
                    case HtmlSkinTextType.CSS:
                        modifyView = new ModifyHtmlSkinCssView(application, this, false);
                        break;
                    case HtmlSkinTextType.LinksCombinedEvent:
                        modifyView = new ModifyHtmlSkinLinksView(application, this, true);
                        break;
                    case HtmlSkinTextType.CSSCombinedEvent:
                        modifyView = new ModifyHtmlSkinCssView(application, this, true);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown HTML Skin Text type: " + textType.ToString());
                }
                this.modifyViews.Add(textType, modifyView);
            }
            this.logoView = new ViewLogoView(application, this);
            base.AddToNavigationPanel(new AddHtmlSkinLogoView(application, this));
        }

        protected override void DelayedBuild()
        {
            // The grid has two columns of 300 each: the part's name, and its status or file name.
            this.grid = new Grid<SkinGridData>(this, 2);
            this.grid.setColumnWidths(new int[] { 300, 300 });
            this.grid.DrillDownDelegate = DrillDown;
        }

        public override string GetName()
        {
            return "HTML Results Skin";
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
            List<Grid<SkinGridData>.GridRow> gridRows = new List<Grid<SkinGridData>.GridRow>();
            gridRows.Add(this.CreateTextTypeRow(HtmlSkinTextType.Links));
            gridRows.Add(this.CreateTextTypeRow(HtmlSkinTextType.CSS));
            // The combined-event rows appear only when the combined event is not a single event,
            // though their editors are created in every case.
            if (!this.DataTableCacheGet.Event.CombinedEvent.IsSingleEvent)
            {
                gridRows.Add(this.CreateTextTypeRow(HtmlSkinTextType.LinksCombinedEvent));
                gridRows.Add(this.CreateTextTypeRow(HtmlSkinTextType.CSSCombinedEvent));
            }
            foreach (EventLogo logo in EventLogo.GetAllLogos(this.DataTableCacheGet.Event))
            {
                // Only logos of type HtmlSkin are listed here; other logo types are not shown in this
                // grid.
                if (logo.Type == EventLogo.LogoType.HtmlSkin)
                {
                    string name = "Logo";
                    // When SpecificUse is set, its formatted enum name is appended; a logo without
                    // one is listed just as "Logo".
                    if (logo.SpecificUse != null)
                    {
                        name += " " + CommonFunctions.FormatEnumName(((EventLogo.LogoSpecificUse)logo.SpecificUse).ToString());
                    }
                    gridRows.Add(new Grid<SkinGridData>.GridRow(new SkinGridData(logo), new string[] { name, logo.FilenameNoPath }));
                }
            }
            this.grid.SetData(gridRows.ToArray());
        }

        /// <summary>
        /// The status column reads "Set" for any non-empty stored text and stays blank for null or
        /// empty text.
        /// </summary>
        private Grid<SkinGridData>.GridRow CreateTextTypeRow(HtmlSkinTextType textType)
        {
            return new Grid<SkinGridData>.GridRow(new SkinGridData(textType),
                new String[] { CommonFunctions.FormatEnumName(textType.ToString()),
                String.IsNullOrEmpty(this.DataTableCacheGet.Event.GetHtmlSkinText(textType)) ? String.Empty : "Set" });
        }

        /// <summary>
        /// A null TextType marks a logo row, because each SkinGridData is built with either a text
        /// type or a logo.
        /// </summary>
        private void DrillDown(SkinGridData data)
        {
            if (data.TextType != null)
            {
                this.Application.OpenView(this.modifyViews[(HtmlSkinTextType)data.TextType]);
            }
            else
            {
                // The set object is not kept; creating it is what hands the chosen logo to
                // logoView before that view opens.
                new DataTableCacheSetEventLogo(this, data.Logo);
                this.Application.OpenView(this.logoView);
            }
        }

        /// <summary>
        /// Row payload holding either a skin text type or a logo, with the other left null;
        /// DrillDown uses this to tell the two kinds of row apart.
        /// </summary>
        private class SkinGridData
        {
            private HtmlSkinTextType? textType = null;
            private EventLogo logo;

            public SkinGridData(HtmlSkinTextType textType)
            {
                this.textType = textType;
            }

            public SkinGridData(EventLogo logo)
            {
                this.logo = logo;
            }

            public HtmlSkinTextType? TextType
            {
                get
                {
                    return this.textType;
                }
            }

            public EventLogo Logo
            {
                get
                {
                    return this.logo;
                }
            }
        }
    }
}
