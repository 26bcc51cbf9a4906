/*
 * Modifies an existing archived SI-Card record using the shared card-archive form. The form is
 * filled from the cached record before the base opens, so the base's Configure lays it out for the
 * stored status. The card number is shown but cannot be changed. Saving deletes the record's
 * memberships when the new status drops personal details, then writes the form through
 * UpdateCardArchive in the same transaction.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
   public class ModifyCardArchiveView : AddModifyCardArchiveViewBase<DataTableCacheGetCardArchive>, ISaveView
   {
// constructors
      public ModifyCardArchiveView(SiTiming application, View parentView) : base(application, parentView) {
      }

// methods overriding AddModifyCardArchiveViewBase
      protected override void DelayedBuild() {
         base.DelayedBuild();

         // Disabled after the base builds it, so the number of an existing record is shown but not
         // edited.
         cardNumber.Enabled = false;
      }

// methods overriding View
      public override string GetName() => "Modify SI-Card in Archive";

      protected override void OpenViewShowData() {
         CardArchive cardArchive = DataTableCacheGet.CardArchive;

         status.Value = cardArchive.Status;
         cardNumber.Value = cardArchive.CardNumber;
         cardLabel.Value = cardArchive.CardLabel;
         forenameSurname.Value = cardArchive.ForenameSurname;
         gender.Value = cardArchive.Gender;
         dateOfBirth.Value = cardArchive.DateOfBirth;
         country.Value = cardArchive.Country;
         organisationName.Value = cardArchive.OrganisationName;

         // Called last, so Configure inside the base sees the status loaded above.
         base.OpenViewShowData();
      }

// methods implementing ISaveView
      public void Save() {
         RunTransactionShowErrorOrClose(transaction => {
            CardArchive cardArchive = DataTableCacheGet.CardArchive;

            // Memberships are deleted only when the old status had personal details and the new
            // one does not, in the same transaction as the update.
            if (CardArchiveStatusHelper.PersonalDetailsApply(cardArchive.Status) && !CardArchiveStatusHelper.PersonalDetailsApply(status.Value)) {
               foreach (CardArchiveMembership cardArchiveMembership in cardArchive.CardArchiveMemberships) {
                  cardArchiveMembership.Delete(transaction);
               }
            }

            UpdateCardArchive(transaction, cardArchive);
         });
      }
   }
}
