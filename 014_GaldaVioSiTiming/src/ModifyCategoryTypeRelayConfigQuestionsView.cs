/*
 * Edits the relay category type config through the question form inherited from the base class.
 * The view is only shown for relay events. Saving warns before overwriting an existing config. On
 * success it stores the new config, runs the recalculation check, and closes the view only after
 * that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    public partial class ModifyCategoryTypeRelayConfigQuestionsView : ModifyCategoryTypeConfigQuestionsViewBase<DataTableCacheGetEvent>, ISaveView
    {
        public ModifyCategoryTypeRelayConfigQuestionsView(SiTiming application, View parentView)
            : base(application, parentView, 50)
        {
        }

        public override String GetName()
        {
            return "Relay Category Type Questions";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if (!this.DataTableCacheGet.Event.IsRelay)
            {
                result = false;
            }
            return result;
        }

        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<MultipleQuestion> result = new List<MultipleQuestion>(base.SaveQuestions);
                // The overwrite warning only appears when raw config text already exists, and it
                // is added after the base class's own questions.
                if (!String.IsNullOrEmpty(this.DataTableCacheGet.Event.RelayCategoryTypeConfigRaw))
                {
                    result.Add(new MultipleQuestion("This will overwrite your existing config? Continue?", true));
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// After the save the results are recalculated if the change needs it, then the view closes.
        /// </summary>
        private void SaveSucceeded()
        {
            // Closing is passed as the callback, so the view closes only after the recalculation
            // check.
            Recalculator.RecalcCheckEvent(this, Application.CloseView);
        }

        public void Save()
        {
            // The second argument runs only after the transaction succeeds, which keeps the view
            // open when the save fails.
            this.RunTransactionShowError(delegate (DataTransaction transaction)
            {                
                Event eventr = this.DataTableCacheGet.Event;
                eventr.RelayCategoryTypeConfig = this.NewCategoryTypeConfig;
                eventr.Save(transaction);
            },
            this.SaveSucceeded);
        }
    }
}
