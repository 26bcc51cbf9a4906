/*
 * Shows an archived SI-Card read-only: its number, status, owner details and a grid of its
 * memberships. Child views for modifying the card and adding a membership go on the navigation
 * panel. A membership row opens a shared edit view, and Delete removes the card together with its
 * memberships. Since OpenViewFromChildReshowData is true, the fields are refilled on return from a
 * child view, so changes made there show up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class ViewCardArchiveView: View<SiTiming, SiTimingDatabase, DataTableCacheGetCardArchive>, IDeleteView
    {
        public ViewCardArchiveView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            AddToNavigationPanel(new ModifyCardArchiveView(application, this));
            AddToNavigationPanel(new AddCardArchiveMembershipView(application, this));

            // Kept in a field rather than on the navigation panel because it opens only by
            // drilling into a grid row, and this one instance is reused for each row.
            _objModifyMembershipView = new ModifyCardArchiveMembershipView(application, this);
        }

        protected override void DelayedBuild()
        {
            _objTextCardNumber = new TextBoxText(this);
            _objTextCardNumber.Label = "SI-Card Number/Label";
            // Every field is disabled: this view only displays the card, and changes go through
            // the child views.
            _objTextCardNumber.Enabled = false;
            _objTextCardNumber.Required = false;

            _objCardStatus = new TextBoxText(this);
            _objCardStatus.Label = "Status";
            _objCardStatus.Enabled = false;
            _objCardStatus.Required = false;

            _objName = new TextBoxText(this);
            _objName.Label = "Owner Name";
            _objName.Enabled = false;
            _objName.Required = false;
            
            _objGender = new TextBoxText(this);
            _objGender.Label = "Gender";
            _objGender.Enabled = false;
            _objGender.Required = false;

            _objDateOfBirth = new TextBoxDate(this);
            _objDateOfBirth.Label = "Date of Birth";
            _objDateOfBirth.Enabled = false;
            _objDateOfBirth.Required = false;

            _objCountry = new TextBoxText(this);
            _objCountry.Label = "Country";
            _objCountry.Length = 3;
            _objCountry.Enabled = false;

            _objMembershipsLabel = new Label(this);
            _objMembershipsLabel.Text = "Memberships:";

            // The grid has four columns, but OpenViewShowData fills only the first three (type,
            // number, club); the fourth stays empty.
            _objMemberships = new Grid<CardArchiveMembership>(this, 4);
            _objMemberships.setColumnWidths(150, 100, 200, 50);
            _objMemberships.DrillDownDelegate = EditMembership;
        }

        public override string GetName()
        {
            return "View SI-Card in Archive";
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

            // pull down the card
            CardArchive card = DataTableCacheGet.CardArchive;

            // present card number
            string cardNumber = String.Empty;
            // With no card number the field shows an empty string; otherwise the number is
            // formatted together with the card label.
            if (card.CardNumber != null)
                cardNumber = CardArchive.FormatCardNumberWithShortCode(card.CardNumber.Value, card.CardLabel);
            _objTextCardNumber.Value = cardNumber;

            //present status
            _objCardStatus.Value = CommonFunctions.FormatEnumName(card.Status.ToString());

            // present name
            _objName.Value = card.NameForDisplay;

            if (card.Gender != null)
                _objGender.Value = card.Gender.Value.ToString();

            _objDateOfBirth.Value = card.DateOfBirth;

            // present the country
            _objCountry.Value = card.Country;

            // present array of memberships for this card
            List<Grid<CardArchiveMembership>.GridRow> gridData = new List<Grid<CardArchiveMembership>.GridRow>();
            foreach (CardArchiveMembership member in card.CardArchiveMemberships)
            {
                string[] data = new string[_objMemberships.getColumnCount()];
                data[0] = member.MembershipTypeName;
                data[1] = member.MembershipNumber;
                data[2] = member.Club;
                gridData.Add(new Grid<CardArchiveMembership>.GridRow(data, member));
            }
            _objMemberships.SetData(gridData.ToArray());

            // The membership grid and its label, gender and date of birth are shown only when the
            // card's status allows personal details. Name and country stay visible in all cases.
            bool personData = CardArchiveStatusHelper.PersonalDetailsApply(card.Status);
            _objMemberships.Visible = personData;
            _objMembershipsLabel.Visible = personData;
            _objGender.Visible = personData;
            _objDateOfBirth.Visible = personData;
        }

        private void EditMembership(CardArchiveMembership cam)
        {
            // The cache object is created only for its side effect and is not kept. It is created
            // before OpenView so that the edit view gets the chosen membership.
            new DataTableCacheSetCardArchiveMembership<DataTableCacheGetCardArchive>(this, cam);
            Application.OpenView(_objModifyMembershipView);
        }

        public void Delete()
        {
            // The delegate deletes the card and its memberships inside one transaction;
            // CardArchiveDeleted from the cache is passed as the second argument.
            RunTransactionDeleteShowErrorOrClose(delegate (DataTransaction transaction) { DataTableCacheGet.CardArchive.DeleteAndMemberships(transaction); }, DataTableCacheGet.CardArchiveDeleted);
        }
        
        private ModifyCardArchiveMembershipView _objModifyMembershipView;

        private TextBoxText _objTextCardNumber;
        private TextBoxText _objCardStatus;
        private TextBoxText _objName;
        private TextBoxText _objGender;
        private TextBoxDate _objDateOfBirth;
        private TextBoxText _objCountry;
        private Label _objMembershipsLabel;
        private Grid<CardArchiveMembership> _objMemberships;
    }
}
