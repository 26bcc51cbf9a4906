/*
 * Edits the event's relay category type config as raw XML, and is shown only for relay events. It
 * validates with a category field size of 50 rather than 6. Save hands SaveSucceeded to
 * RunTransactionShowError, and SaveSucceeded passes Application.CloseView on to
 * Recalculator.RecalcCheckEvent.
 */
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyCategoryTypeRelayConfigRawView : ModifyCategoryTypeConfigRawViewBase<DataTableCacheGetEvent>, ISaveView
    {
        public ModifyCategoryTypeRelayConfigRawView(SiTiming application, View parentView) : base(application, parentView, 50)
        {
        }

        public override string GetName()
        {
            return "Relay Category Type XML";
        }

        /// <summary>
        /// Refuses to show for events that are not relays, in addition to the base checks.
        /// </summary>
        protected override bool CanShowView()
        {
            bool ok = base.CanShowView();
            if (!DataTableCacheGet.Event.IsRelay)
                ok = false;
            return ok;
        }

        protected override string CurrentRawConfig
        {
            get { return DataTableCacheGet.Event.RelayCategoryTypeConfigRaw; }
        }

        /// <summary>
        /// After the save the results are recalculated if the change needs it, then the view closes.
        /// </summary>
        private void SaveSucceeded()
        {
            Recalculator.RecalcCheckEvent(this, Application.CloseView);
        }

        public void Save()
        {
            RunTransactionShowError(delegate(DataTransaction transaction)
            {
                Event e = DataTableCacheGet.Event;
                e.RelayCategoryTypeConfig = NewConfig;
                e.Save(transaction);
            }, SaveSucceeded);
        }

    }
}
