/*
 * Provides the form for adding an SI-Card record to the archive or modifying an existing one.
 * DelayedBuild creates the inputs, and OpenViewShowData copies the cached CardArchive into them
 * when modifying and then runs Configure. Configure runs again on every status change, so which
 * fields are visible and required always follows the selected status. ExtraValidation checks the
 * forename/surname control and, when adding, rejects a card number that is already archived. Save
 * writes the form into a new or cached CardArchive inside the transaction it is given, nulls the
 * fields of the hidden section, and deletes memberships when the status stops using personal
 * details.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    public class AddModifyCardArchiveView : View<SiTiming>, ISaveView
    {
        #region Private Fields

        /// <summary>
        /// True edits the record from DataTableCacheGet&lt;CardArchive&gt;, false creates a new
        /// one; it also locks the card number and turns off the duplicate-number check.
        /// </summary>
        private bool isModify;

        private DropDownList<CardArchiveStatus> status;

        private TextBoxCardNumber cardNumber;

        private TextBoxInteger cardLabel;

        private ForenameSurnameControl forenameSurname;

        private DropDownList<Gender?> gender;

        private TextBoxDate dateOfBirth;

        private TextBoxText country;

        private TextBoxText organisationName;

        #endregion

        #region Constructor

        public AddModifyCardArchiveView( SiTiming application, View parentView, bool isModify )
            : base( application, parentView, false )
        {
            this.isModify = isModify;
        }

        #endregion

        #region Build

        override protected void DelayedBuild()
        {
            this.status = new DropDownList<CardArchiveStatus>( this );
            this.status.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.status.Label = "Status";
            // The list holds every value of the CardArchiveStatus enum, so a new status shows up
            // here with no other change.
            this.status.SetDataDirect( (CardArchiveStatus[]) Enum.GetValues( typeof( CardArchiveStatus ) ) );
            // Picking another status re-runs Configure, which shows or hides the card and the
            // personal or organisation fields straight away.
            this.status.ChangeDelegate = this.ChangeStatus;

            this.cardNumber = new TextBoxCardNumber( this );
            this.cardNumber.Label = "SI-Card Number";
            // This is only a starting value; Configure resets Required to match visibility.
            this.cardNumber.Required = false;

            this.cardLabel = new TextBoxInteger( this );
            this.cardLabel.Label = "SI-Card Label";
            this.cardLabel.Required = false;

            this.forenameSurname = new ForenameSurnameControl( this );

            this.gender = new DropDownList<Gender?>( this );
            this.gender.Label = "Gender";
            this.gender.Required = false;
            // Gender is nullable and has a blank option, so the record can be saved with no
            // gender.
            this.gender.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.gender.Data = Application.GetStandardGenderData();

            this.dateOfBirth = new TextBoxDate( this );
            this.dateOfBirth.Label = "Date of Birth";
            this.dateOfBirth.Required = false;

            this.country = new TextBoxText( this );
            this.country.Label = "Country";
            // Country is limited to three characters and is typed in capitals.
            this.country.Length = 3;
            this.country.Required = false;
            this.country.CapsLock = true;

            this.organisationName = new TextBoxText( this );
            this.organisationName.Label = "Organisation Name";
            this.organisationName.Length = 50;
        }

        #endregion

        #region View Overrides

        public override string GetName()
        {
            if ( !this.isModify )
            {
                return "Add SI-Card to Archive";
            }

            return "Modify SI-Card in Archive";
        }

        override protected void OpenViewShowData()
        {
            base.OpenViewShowData();

            // The card number can only be entered when adding; Save never changes CardNumber on an
            // existing record and only passes it to the constructor.
            this.cardNumber.Enabled = !this.isModify;

            if ( this.isModify )
            {
                CardArchive record = DataTableCacheGet<CardArchive>();

                this.status.Value = record.Status;
                this.cardNumber.Value = record.CardNumber;
                this.cardLabel.Value = record.CardLabel;
                this.forenameSurname.Value = record.ForenameSurname;
                this.gender.Value = record.Gender;
                this.dateOfBirth.Value = record.DateOfBirth;
                this.country.Value = record.Country;
                this.organisationName.Value = record.OrganisationName;
            }

            // Configure runs after the loaded status is in place, so the visible fields match the
            // record being edited.
            this.Configure();
        }

        #endregion

        #region Private Methods

        private void ChangeStatus()
        {
            this.Configure();
        }

        /// <summary>
        /// Returns false for both sections while no status is selected. Once a status is chosen,
        /// the result depends on whether PersonalDetailsApply equals isPersonal, so exactly one of
        /// the personal or organisation sections is visible.
        /// </summary>
        private bool PersonalOrOrganisationDetailsVisible( bool isPersonal )
        {
            if ( !this.status.ValueSelected )
            {
                return false;
            }

            return CardArchiveStatusHelper.PersonalDetailsApply( this.status.Value ) == isPersonal;
        }

        private bool PersonalDetailsVisible
        {
            get
            {
                return this.PersonalOrOrganisationDetailsVisible( true );
            }
        }

        private bool OrganisationDetailsVisible
        {
            get
            {
                return this.PersonalOrOrganisationDetailsVisible( false );
            }
        }

        private void Configure()
        {
            // The card number is shown and required for every selected status except Generated.
            // For Generated it is hidden, and Save creates the record with a null card number.
            this.cardNumber.Visible = ( this.status.ValueSelected && this.status.Value != CardArchiveStatus.Generated );
            this.cardNumber.Required = this.cardNumber.Visible;

            // The label shares the card number's visibility but stays optional.
            this.cardLabel.Visible = this.cardNumber.Visible;

            this.forenameSurname.Visible = this.PersonalDetailsVisible;
            this.forenameSurname.Required = this.PersonalDetailsVisible;

            this.gender.Visible = this.PersonalDetailsVisible;

            this.dateOfBirth.Visible = this.PersonalDetailsVisible;

            this.country.Visible = this.PersonalDetailsVisible;

            this.organisationName.Visible = this.OrganisationDetailsVisible;
            this.organisationName.Required = this.OrganisationDetailsVisible;
        }

        /// <summary>
        /// Errors are gathered into ok rather than returned early, so every failing field gets its
        /// message in one pass.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool ok = base.ExtraValidation();

            if ( !this.forenameSurname.Validate() )
            {
                ok = false;
            }

            if ( !this.isModify )
            {
                // cannot already exist
                if ( this.cardNumber.Value != null )
                {
                    // The value is null when the field is blank or hidden for Generated, and then
                    // the lookup is skipped. A non-null result means the number already has an
                    // archive record.
                    if ( CardArchive.FindByCardNumber( Application.Database, this.cardNumber.Value.Value ) != null )
                    {
                        this.cardNumber.ValidationError = "This SI-Card number is already in the Archive.";
                        ok = false;
                    }
                }
            }

            return ok;
        }

        #endregion

        #region Save

        public override WinBase.MultipleQuestion[] SaveQuestions
        {
            get
            {
                // The base questions come first, followed by any the forename/surname control
                // raises.
                List<MultipleQuestion> questions = new List<MultipleQuestion>( base.SaveQuestions );

                questions.AddRange( this.forenameSurname.SaveQuestions );

                return questions.ToArray();
            }
        }

        /// <summary>
        /// Runs inside a transaction supplied by the caller; the record is written only once every
        /// field has been set from the form.
        /// </summary>
        private void Save( DataTransaction transaction )
        {
            CardArchive cardArchive;

            if ( this.isModify )
            {
                cardArchive = DataTableCacheGet<CardArchive>();

                // tidy up personal records
                if ( CardArchiveStatusHelper.PersonalDetailsApply( cardArchive.Status ) && !CardArchiveStatusHelper.PersonalDetailsApply( this.status.Value ) )
                {
                    // This check must read the old cardArchive.Status before the new status is
                    // assigned below. For example, switching from a status with personal details
                    // to one without removes every membership of the card.
                    foreach ( CardArchiveMembership record in cardArchive.CardArchiveMemberships )
                    {
                        record.Delete( transaction, false );
                    }
                }
            }
            else
            {
                int? cardNumber = null;

                if ( this.status.Value != CardArchiveStatus.Generated )
                {
                    // A status other than Generated makes the card number visible and required, so
                    // validation has already ensured the nullable has a value.
                    cardNumber = this.cardNumber.Value.Value;
                }

                cardArchive = new CardArchive( Application.Database, cardNumber );
            }

            cardArchive.Status = this.status.Value;

            // The label is written only when the card number fields were shown.
            if ( this.status.Value != CardArchiveStatus.Generated )
            {
                cardArchive.CardLabel = this.cardLabel.Value;
            }

            // Fields of the hidden section are set to null, so details entered under an earlier
            // status are not kept.
            if ( this.PersonalDetailsVisible )
            {
                cardArchive.ForenameSurname = this.forenameSurname.Value;
                cardArchive.Gender = this.gender.Value;
                cardArchive.DateOfBirth = this.dateOfBirth.Value;
                cardArchive.Country = this.country.Value;
            }
            else
            {
                cardArchive.ForenameSurname = null;
                cardArchive.Gender = null;
                cardArchive.DateOfBirth = null;
                cardArchive.Country = null;
            }

            if ( this.OrganisationDetailsVisible )
            {
                cardArchive.OrganisationName = this.organisationName.Value;
            }
            else
            {
                cardArchive.OrganisationName = null;
            }

            // save
            cardArchive.Save( transaction, false, false );
        }

        #endregion
    }
}
