/*
 * Shows the club type config read-only and acts as the hub for changing it. The navigation panel
 * opens the settings editor, the add-club form, import and export. When the club type has a fixed
 * list, the grid lists its clubs, and drilling into a row opens the club form for that club. Data
 * is reloaded whenever a child view returns here, so changes made there appear at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ClubTypeConfig;

namespace GaldaVio.SiTiming
{
    public class ViewClubTypeConfigView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>
    {
        /// <summary>
        /// A separate instance from the one in the navigation panel. The panel's form never has
        /// Club set and so always adds, while this one receives the club chosen in the grid.
        /// </summary>
        private AddModifyClubTypeConfigClubView modifyClubView;

        private Label noClubs;
        private TextBoxText label;
        private TextBoxText required;
        private TextBoxText format;
        private CheckBox print;
        private DataLabel fixedListType;
        private Grid<Club> clubs;

        public ViewClubTypeConfigView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            this.modifyClubView = new AddModifyClubTypeConfigClubView(application, this);

            this.AddToNavigationPanel(new ModifyClubTypeConfigView(application, this));
            this.AddToNavigationPanel(new AddModifyClubTypeConfigClubView(application, this));
            this.AddToNavigationPanel(new ImportClubTypeConfigClubsView(application, this));
            this.AddToNavigationPanel(new ExportClubTypeConfigClubsView(application, this));
        }

        protected override void DelayedBuild()
        {
            this.noClubs = new Label(this);
            this.noClubs.SetFont(Label.FontType.Big);
            // Produces "Club Type not configured." from this view's name.
            this.noClubs.Text = this.GetName() + " not configured.";

            this.label = new TextBoxText(this);
            this.label.Label = "Club Field Title";
            this.label.Enabled = false;

            this.required = new TextBoxText(this);
            this.required.Label = "Required";
            this.required.Enabled = false;

            this.format = new TextBoxText(this);
            this.format.Label = "Format";
            this.format.Enabled = false;

            this.print = new CheckBox(this);
            this.print.Text = "Add to printed output such as results and start list?";
            this.print.Enabled = false;

            this.fixedListType = new DataLabel(this);

            // Two columns, name and ID, 300 and 100 wide.
            this.clubs = new Grid<Club>(this, 2);
            this.clubs.setColumnWidths(300, 100);
            this.clubs.DrillDownDelegate = this.ModifyClub;
        }

        public override String GetName()
        {
            return "Club Type";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;
            // Either the "not configured" label or the details are shown, and the grid also needs
            // a fixed list.
            this.noClubs.Visible = eventr.ClubType == null;
            this.label.Visible = eventr.ClubType != null;
            this.required.Visible = eventr.ClubType != null;
            this.format.Visible = eventr.ClubType != null;
            this.print.Visible = eventr.ClubType != null;
            this.fixedListType.Visible = eventr.ClubType != null;
            this.clubs.Visible = eventr.ClubType != null && eventr.ClubType.ClubList != null;

            if (eventr.ClubType != null)
            {
                this.label.Value = eventr.ClubType.Label;
                this.required.Value = CommonFunctions.FormatEnumName(eventr.ClubType.ClubRequired.ToString());
                List<KeyValuePair<String, String>> formats = new List<KeyValuePair<String, String>>();
                formats.Add(new KeyValuePair<String, String>("Length", eventr.ClubType.MaxLength.ToString()));
                formats.Add(new KeyValuePair<String, String>("CapsLock", eventr.ClubType.CapsLock ? "on" : "off"));
                // For example, max length 30 with caps lock on shows "Length: 30; CapsLock: on".
                this.format.Value = CommonFunctions.GenericJoin("; ", formats.ToArray(), delegate(KeyValuePair<String, String> kvp)
                {
                    return kvp.Key + ": " + kvp.Value;
                });
                this.print.Value = eventr.ClubType.Print;
                if (eventr.ClubType.ClubList == null)
                {
                    this.fixedListType.Text = "Free Format";
                }
                else
                {
                    if (eventr.ClubType.ClubList.IDLookupOnly)
                    {
                        this.fixedListType.Text = "Free Format on Entry, Fixed List used for ID Lookup on Export:";
                    }
                    else
                    {
                        this.fixedListType.Text = "Fixed List:";
                    }
                    List<Grid<Club>.GridRow> rows = new List<Grid<Club>.GridRow>();
                    // SetData is called even for an empty list, so rows left over from an earlier
                    // showing are cleared.
                    if (eventr.ClubType.ClubList.Club != null)
                    {
                        foreach (Club club in eventr.ClubType.ClubList.Club)
                        {
                            rows.Add(new Grid<Club>.GridRow(club,
                                club.Name,
                                club.ID));
                        }
                    }
                    this.clubs.SetData(rows.ToArray());
                }
            }
        }

        /// <summary>
        /// Returning from any child view reloads the data, so edits, imports and deletes show up
        /// here at once.
        /// </summary>
        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Sets the chosen club before opening, so the form opens in modify mode for that club.
        /// </summary>
        private void ModifyClub(Club club)
        {
            this.modifyClubView.Club = club;
            this.Application.OpenView(this.modifyClubView);
        }
    }
}
