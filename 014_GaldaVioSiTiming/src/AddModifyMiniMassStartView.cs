/*
 * Lets the user enter a start time and an optional wave name for a mini mass start. It either
 * creates a new record attached to the cached event or edits the cached mini mass start. The
 * modify flag, fixed at construction, decides the title and whether OpenView fills the boxes from
 * the cached record. It also decides whether doTransaction creates or updates. The view is offered
 * only when the event's start time precedence includes mass start. When modifying, doTransaction
 * also resaves, in the same transaction, the SI card punch record linked to each non-download
 * punch of that mass start.
 */
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class AddModifyMiniMassStartView : View<SiTiming>, ISaveView
    {
        private bool isModify = false;

        private TextBoxTime massStartTime;
        private TextBoxText name;

        public AddModifyMiniMassStartView(SiTiming application, View parentView, bool isModify)
            : base(application, parentView)
        {
            this.isModify = isModify;
        }

        protected override void DelayedBuild()
        {
            massStartTime = new TextBoxTime(this);
            massStartTime.Label = "Mass Start Time";

            name = new TextBoxText(this);
            name.Label = "Wave Name";
            // The wave name may be left blank and holds at most 15 characters.
            name.Required=false;
            name.Length = 15;
        }

        public override string GetName()
        {
            if (isModify)
                return "Modify Mini-Mass Start";
            else
                return "Add Mini-Mass Start";
        }

        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            // Even if the base allows it, the view is hidden for events whose start time
            // precedence has no mass start entry.
            if (!DataTableCacheGet<Event>().StartTimePrecedence.ContainsPrecedence(SiTimingBase.TimePrecedence.MassStart))
                canShow = false;
            return canShow;
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            // The time format comes from the combined event and is set before clearing and
            // loading, so the time box shows the loaded time in time-of-day form.
            this.massStartTime.TimeFormat = DataTableCacheGet<CombinedEvent>().TimeFormatTimeOfDay;

            ClearView();

            if (this.isModify)
            {
                MiniMassStart massStart = DataTableCacheGet<MiniMassStart>();
                this.massStartTime.Value = massStart.MassStartTime;
                this.name.Value = massStart.Name;
            }
        }

        private void doTransaction(DataTransaction transaction)
        {
            MiniMassStart massStart;
            if (this.isModify)
            {
                massStart = DataTableCacheGet<MiniMassStart>();
            }
            else
            {
                massStart = new MiniMassStart(DataTableCacheGet<Event>());
            }
            // The time box value is nullable, and this reads its underlying time.
            massStart.MassStartTime = massStartTime.Value.Value;
            massStart.Name = name.Value;
            massStart.Save(transaction, false, false);

            if (this.isModify)
            {
                // The punches are looked up for the same cached record just saved, and punches
                // with no linked SI card record are skipped.
                List<NonDownloadPunch> mMSPunches = NonDownloadPunch.GetPunchesForMiniMassStart(DataTableCacheGet<MiniMassStart>());
                foreach (NonDownloadPunch punch in mMSPunches)
                {
                    SiCardNonDownloadPunch sicardMassStart = SiCardNonDownloadPunch.GetForNonDownloadPunch(punch);
                    if(sicardMassStart!=null)
                        sicardMassStart.Save(transaction, false, false);
                }
            }
        }
    }
}
