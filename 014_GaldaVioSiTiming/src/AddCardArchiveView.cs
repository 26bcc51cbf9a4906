using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
   /// <summary>
   /// Adds a new archive record; the card number must not already be archived.
   /// </summary>
   public class AddCardArchiveView : AddModifyCardArchiveViewBase<DataTableCacheGetSingleton>, ISaveView
   {
// constructors
      public AddCardArchiveView(SiTiming application, View parentView) : base(application, parentView) {
      }

// methods overriding View
      public override string GetName() => "Add SI-Card to Archive";

// methods overriding AddModifyCardArchiveViewBase
      protected override bool ExtraValidation() {
         bool ret = base.ExtraValidation();

         // A blank number is not checked for duplicates; it can only be blank when the status is
         // No Card.
         if (cardNumber.Value.HasValue) {
            if (CardArchive.FindByCardNumber(Application.Database, cardNumber.Value.Value) != null) {
               cardNumber.ValidationError = "This SI-Card number is already in the Archive.";
               ret = false;
            }
         }

         return ret;
      }

// methods implementing ISaveView
      public void Save() {
         RunTransactionShowErrorOrClose(transaction => {
            // A No Card record is saved with a null number; otherwise validation has made the number
            // required, so reading .Value.Value here is reached only with a number present.
            int? cardNumberToSave = null;
            if (status.Value != CardArchiveStatus.NoCard) {
               cardNumberToSave = cardNumber.Value.Value;
            }

            UpdateCardArchive(transaction, new CardArchive(Application.Database, cardNumberToSave));
         });
      }
   }
}
