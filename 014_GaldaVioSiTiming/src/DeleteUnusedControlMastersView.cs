/*
 * Deletes the current event's control masters that no course uses, all within one transaction. The
 * check box decides whether unused masters marked IncludingRdoMaster are deleted too.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class DeleteUnusedControlMastersView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private CheckBox deleteRDO;

        public DeleteUnusedControlMastersView(SiTiming application, View parentView) : base(application, parentView, false) { }

        protected override void DelayedBuild()
        {
            deleteRDO = new CheckBox(this);
            deleteRDO.Text = ControlMaster.IncludingRdoLabel;

            Button button = new Button(this);
            button.Text = "Delete";
            button.SetImage("Delete.gif");
            button.ClickDelegate = this.Delete;
        }

        public override string GetName()
        {
            return "Delete Unused Control Masters";
        }

        private void Delete()
        {
            // All deletions share one transaction, and RunTransactionShowError handles any
            // failure.
            RunTransactionShowError((DataTransaction transaction) =>
            {
                foreach (ControlMaster controlMaster in DataTableCacheGet.Event.ControlMasters)
                {
                    if (Course.GetCoursesWithControl(controlMaster).Length == 0)
                    {
                        // When the box is unchecked, unused RDO masters are kept; when it is
                        // checked, every unused master is deleted.
                        if (deleteRDO.Value || controlMaster.IncludingRdoMaster == false)
                        {
                            controlMaster.DeleteAndCheckStopControl(transaction);
                        }
                    }
                }
            }, null);
        }
    }
}
