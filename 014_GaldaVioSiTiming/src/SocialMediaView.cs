/*
 * Shows the social media accounts of every competitor in the current entry as grid rows and edits
 * them through a nested EditSocialMediaView. Known types other than NotSpecified and Other appear
 * only when the ControlPointEditorLicence product is licensed. Unrecognised types are shown in
 * grey with "(unknown)". The editor keeps one XmlEditor per competitor, adding editors on demand
 * and hiding spare ones. Save writes each competitor's raw XML back inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using View = GaldaVio.WinBase.View;
using SocialMedia = GaldaVio.SiTimingBase.SocialMedia;

namespace GaldaVio.SiTiming
{
    public class SocialMediaView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEventAndEntry>
    {
        /// <summary>
        /// When false, CanShowView also requires that a single entry can be found.
        /// </summary>
        private bool isCombinedEventView;
        private GridNoData grid;

        public SocialMediaView(SiTiming application, View parentView, bool isCombinedEventView)
            : base(application, parentView, false)
        {
            this.isCombinedEventView = isCombinedEventView;

            AddToNavigationPanel(new EditSocialMediaView(application, this));
        }

        protected override void DelayedBuild()
        {
            grid = new GridNoData(this, 3);
            grid.setColumnWidths(new int[] { 150, 100, 100 });
            grid.SetTitles(new string[] { "Type", "Competitor", "ID/Number" });
        }

        public override string GetName()
        {
            return "Social Media";
        }

        protected override bool CanShowView()
        {
            bool success = base.CanShowView();
            // Outside the combined event view the view cannot be shown unless GetEntryEventSingle
            // returns an entry.
            if (!isCombinedEventView && Application.GetEntryEventSingle<DataTableCacheGetEventAndEntry>(this) == null)
                success = false;
            return success;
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
            Entry entry = DataTableCacheGet.Entry;

            // The competitor column is hidden when there are fewer than two competitors, because a
            // one-person entry needs no name per row.
            grid.setColumnHide(1, entry.Competitors.Length < 2);

            List<GridNoData.GridNoDataRow> data = new List<GridNoData.GridNoDataRow>();
            for (int i = 0; i < entry.Competitors.Length; i++)
                foreach (SocialMedia.SocialMediaField field in entry.Competitors[i].SocialMedia)
                {
                    // Only recognised types are checked against the licence; fields whose type is
                    // not recognised (TypeAsType null) are never filtered out.
                    if (field.TypeAsType != null)
                        if (!SocialMediaTypeLicensed(field.TypeAsType.Value))
                            continue;
                    string[] row = new string[grid.getColumnCount()];
                    Color? textColour = null;
                    if (field.TypeAsType != null)
                        row[0] = CommonFunctions.FormatEnumName(field.TypeAsType.Value.ToString());
                    else
                    {
                        // The raw type string is shown with "(unknown)" added, and the row is
                        // drawn in grey.
                        row[0] = CommonFunctions.FormatEnumName(field.Type) + " (unknown)";
                        textColour = Color.Gray;
                    }
                    row[1] = entry.Competitors[i].CompetitorRepresentation(false);
                    row[2] = field.AccountId;
                    data.Add(new GridNoData.GridNoDataRow(row, textColour, null));
                }

            grid.SetData(data.ToArray());
        }

        private bool SocialMediaTypeLicensed(SocialMedia.SocialMediaType type)
        {
            // NotSpecified and Other are always shown; every other type depends on the licence
            // check.
            switch (type)
            {
                case SocialMedia.SocialMediaType.NotSpecified:
                case SocialMedia.SocialMediaType.Other:
                    return true;
                default:
                    return Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.ControlPointEditorLicence);
            }
        }

        /// <summary>
        /// Through ILicenceRestrictedView this editor requires the ControlPointEditorLicence
        /// product.
        /// </summary>
        private class EditSocialMediaView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEventAndEntry>, ISaveView, ILicenceRestrictedView
        {
            private List<XmlEditor<SocialMedia.SocialMediaFields>> socialMedia;

            public EditSocialMediaView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                socialMedia = new List<XmlEditor<SocialMedia.SocialMediaFields>>();
                // Starts with one editor; OpenViewShowData adds more as needed.
                AddSocialMediaEditor();
            }

            private void AddSocialMediaEditor()
            {
                XmlEditor<SocialMedia.SocialMediaFields> socialMediaEditor = new XmlEditor<SocialMedia.SocialMediaFields>(this, "SocialMedia.xsd");
                // Labels are one-based, so the first editor is "Competitor 1".
                socialMediaEditor.Text = "Competitor " + (socialMedia.Count + 1);
                socialMedia.Add(socialMediaEditor);
            }

            public override string GetName()
            {
                return "Edit Social Media";
            }

            public LicenceDetails.Products LicenceProductRequired()
            {
                return LicenceDetails.Products.ControlPointEditorLicence;
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                Entry entry = DataTableCacheGet.Entry;
                for (int i = 0; i < entry.Competitors.Length; i++)
                {
                    // Editors are added one at a time when i reaches the count. For example, 1
                    // editor and 3 competitors adds editors 2 and 3.
                    if (i == socialMedia.Count)
                        AddSocialMediaEditor();
                    socialMedia[i].Visible = true;
                    socialMedia[i].Value = entry.Competitors[i].SocialMediaRaw;
                }

                // Editors beyond the competitor count are hidden but kept for reuse with larger
                // entries.
                for (int i = entry.Competitors.Length; i < socialMedia.Count; i++)
                    socialMedia[i].Visible = false;
            }

            public void Save()
            {
                RunTransactionShowErrorOrClose(SaveInt);
            }

            private void SaveInt(DataTransaction transaction)
            {
                Entry entry = DataTableCacheGet.Entry;

                // Loops over competitors, so hidden spare editors are ignored; this relies on
                // OpenViewShowData having created one editor per competitor.
                for (int i = 0; i < entry.Competitors.Length; i++)
                {
                    entry.Competitors[i].SocialMediaRaw = socialMedia[i].Value;
                    entry.Competitors[i].Save(transaction);
                }
            }
        }
    }
}
