/*
 * Builds the shared form for adding or modifying an archived SI-Card record, in which the selected
 * status decides which fields are shown and required. Configure recomputes visibility whenever the
 * view opens and whenever the status changes, so the form always matches the current status. Once
 * a status is selected, exactly one of the personal and organisation groups is visible. Subclasses
 * create or fetch the CardArchive and pass it to UpdateCardArchive inside their own transaction,
 * which copies the fields and saves the record.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
   public abstract class AddModifyCardArchiveViewBase<T> : View<SiTiming, SiTimingDatabase, T>
      where T : DataTableCacheGetSingleton {
      /// <summary>
      /// Drives Configure through its change delegate, so every other field's visibility follows
      /// this value.
      /// </summary>
      protected DropDownList<CardArchiveStatus> status;
      protected TextBoxCardNumber cardNumber;
      protected TextBoxInteger cardLabel;
      protected ForenameSurnameControl forenameSurname;
      protected DropDownList<SiTimingBase.Gender?> gender;
      protected TextBoxDate dateOfBirth;
      protected TextBoxText country;
      protected TextBoxText organisationName;

      public AddModifyCardArchiveViewBase(SiTiming application, View parentView) : base(application, parentView, false) { }

      protected override void DelayedBuild() {
         status = new DropDownList<CardArchiveStatus>(this) {
            BlankMode = DropDownListBlankMode.PickFirstOnClear,
            Label = "Status"
         };
         // The list is filled with every CardArchiveStatus value, so adding an enum member adds a
         // choice without other changes here.
         status.SetDataDirect((CardArchiveStatus[])typeof(CardArchiveStatus).GetEnumValues());
         status.ChangeDelegate = ChangeStatus;

         cardNumber = new TextBoxCardNumber(this) {
            Label = "SI-Card Number",
            Required = false
         };

         cardLabel = new TextBoxInteger(this) {
            Label = "SI-Card Label",
            Required = false
         };

         forenameSurname = new ForenameSurnameControl(this);

         gender = new DropDownList<Gender?>(this) {
            Label = "Gender",
            Required = false,
            BlankMode = DropDownListBlankMode.PickFirstOnClear,
            Data = Application.GetStandardGenderData()
         };

         dateOfBirth = new TextBoxDate(this) {
            Label = "Date of Birth",
            Required = false
         };

         // Limited to three characters and typed in capitals.
         country = new TextBoxText(this) {
            Label = "Country",
            Length = 3,
            Required = false,
            CapsLock = true
         };

         // No Required is set here because Configure sets it from the status before the form is
         // used.
         organisationName = new TextBoxText(this) {
            Label = "Organisation Name",
            Length = 50
         };
      }

      protected override void OpenViewShowData() {
         base.OpenViewShowData();

         // Runs after the base has shown the data, so a subclass that loads values first gets the
         // form laid out for the stored status.
         Configure();
      }

      private void ChangeStatus() {
         Configure();
      }

      /// <summary>
      /// With no status selected both groups are hidden; otherwise the status puts the record on
      /// exactly one side, for example personal details shown and organisation name hidden.
      /// </summary>
      private bool PersonalOrOrganisationDetailsVisible(bool isPersonal) {
         if (!status.ValueSelected) {
            return false;
         }
         return CardArchiveStatusHelper.PersonalDetailsApply(status.Value) == isPersonal;
      }

      private bool PersonalDetailsVisible => PersonalOrOrganisationDetailsVisible(true);
      private bool OrganisationDetailsVisible => PersonalOrOrganisationDetailsVisible(false);

      /// <summary>
      /// A No Card record has no number, so the number and label fields are hidden and the number
      /// is only required when it is shown.
      /// </summary>
      private void Configure() {
         cardNumber.Visible = status.ValueSelected && status.Value != CardArchiveStatus.NoCard;
         cardNumber.Required = cardNumber.Visible;
         cardLabel.Visible = cardNumber.Visible;

         // The name pair is required only while shown, so a hidden name never blocks validation.
         forenameSurname.Visible = PersonalDetailsVisible;
         forenameSurname.Required = PersonalDetailsVisible;
         gender.Visible = PersonalDetailsVisible;
         dateOfBirth.Visible = PersonalDetailsVisible;
         country.Visible = PersonalDetailsVisible;

         // Organisation name takes the opposite side of the personal group and is required only
         // while visible.
         organisationName.Visible = OrganisationDetailsVisible;
         organisationName.Required = OrganisationDetailsVisible;
      }

      protected override bool ExtraValidation() {
         bool ret = base.ExtraValidation();

         // Runs even when the base validation has already failed, so the user sees both sets of
         // errors at once.
         if (!forenameSurname.Validate()) {
            ret = false;
         }

         return ret;
      }

      public override MultipleQuestion[] SaveQuestions {
         get {
            List<MultipleQuestion> ret = new List<MultipleQuestion>(base.SaveQuestions);

            // Adds the name control's proper-case prompts after any questions from the base.
            ret.AddRange(forenameSurname.SaveQuestions);

            return ret.ToArray();
         }
      }

      protected void UpdateCardArchive(DataTransaction transaction, CardArchive cardArchive) {
         // The status is written first, and the checks below reread the same form value, so the
         // saved fields always agree with the saved status.
         cardArchive.Status = status.Value;

         // The label is left untouched for a No Card record because its field was hidden.
         if (status.Value != CardArchiveStatus.NoCard) {
            cardArchive.CardLabel = cardLabel.Value;
         }

         // Fields of a hidden group are written as null rather than left alone, so moving to a
         // status without personal details clears the old name, gender, birth date and country.
         if (PersonalDetailsVisible) {
            cardArchive.ForenameSurname = forenameSurname.Value;
            cardArchive.Gender = gender.Value;
            cardArchive.DateOfBirth = dateOfBirth.Value;
            cardArchive.Country = country.Value;
         }
         else {
            cardArchive.ForenameSurname = null;
            cardArchive.Gender = null;
            cardArchive.DateOfBirth = null;
            cardArchive.Country = null;
         }

         if (OrganisationDetailsVisible) {
            cardArchive.OrganisationName = organisationName.Value;
         } else {
            cardArchive.OrganisationName = null;
         }

         // Saving goes through the caller's transaction, so any other work the caller does in that
         // transaction succeeds or fails together with this save.
         cardArchive.Save(transaction);
      }

   }
}
