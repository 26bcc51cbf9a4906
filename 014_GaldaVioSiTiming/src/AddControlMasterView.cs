/*
 * Adds a new control master to the current event: each save writes a fresh record from the shared
 * form, recalculates the event and then empties the form so another can be entered.
 */
namespace GaldaVio.SiTiming
{
    public class AddControlMasterView : AddModifyControlMasterViewBase<DataTableCacheGetEvent>, WinBase.ISaveView
    {
        public AddControlMasterView(SiTiming application, WinBase.View parentView)
            : base(application, parentView)
        {
        }

        public override string GetName()
        {
            return "Add Master Control";
        }

        protected override bool IsDuplicateControlMaster(SiTimingBase.ControlMaster duplicateFound)
        {
            // Any existing control master with the same published code counts as a clash, because
            // no record is being edited here.
            return true;
        }

        public void Save()
        {
            RunTransactionShowError(transaction =>
            {
                UpdateControlMaster(transaction, new SiTimingBase.ControlMaster(DataTableCacheGet.Event, false));
            },
            () =>
            {
                Recalc(() =>
                {
                    ClearView();
                    basicDetails.ClearStationRows();
                });
            });
        }

    }
}
