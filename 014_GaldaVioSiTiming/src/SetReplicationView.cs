using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Chooses the replication mode of the combined event; a blank choice switches replication off,
    /// which also hides the replicator views.
    /// </summary>
    public class SetReplicationView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>, ISaveView
    {
        private DropDownList<ReplicationMode> replicationMode;

        public SetReplicationView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.replicationMode = new DropDownList<ReplicationMode>(this);
            this.replicationMode.Label = "Replication Mode";
            // The blank option stands for no replication mode.
            this.replicationMode.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.replicationMode.Required = false;
            // Every value of the enum is offered, ordered by underlying numeric value.
            this.replicationMode.SetDataDirect((ReplicationMode[])System.Enum.GetValues(typeof(ReplicationMode)));
        }

        public override string GetName()
        {
            return "Replication";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            CombinedEvent combinedEvent = this.DataTableCacheGet.CombinedEvent;
            // A null mode shows the blank option, so saving unchanged keeps replication off.
            if (combinedEvent.ReplicationMode.HasValue)
            {
                this.replicationMode.Value = combinedEvent.ReplicationMode.Value;
            }
            else
            {
                this.replicationMode.Clear();
            }
        }

        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                CombinedEvent combinedEvent = this.DataTableCacheGet.CombinedEvent;
                // Leaving the blank chosen stores null, which switches replication off.
                combinedEvent.ReplicationMode = this.replicationMode.ValueSelected ? this.replicationMode.Value : (ReplicationMode?)null;
                combinedEvent.Save(transaction);
            });
        }
    }
}
