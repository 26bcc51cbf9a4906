/*
 * Saves the precedence view: it gathers confirmation questions, checks the editor's value, then
 * writes that value onto every course variant's start control found for the event, all in one
 * transaction.
 */
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public partial class StartTimePrecedencesView
    {
        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                var evt = this.DataTableCacheGet.Event;

                var result = new List<MultipleQuestion>(base.SaveQuestions);
                // This question is always added, because saving overwrites every start control,
                // including ones whose precedences differed.
                result.Add(new MultipleQuestion("This will apply the Precedence to all Courses. Continue?", true));

                // Each warning check only adds an extra question to confirm; neither one blocks
                // the save by itself.
                if (CourseControl.AllocatedStartTimesWarning(evt, 0, editor.Value))
                {
                    result.Add(new MultipleQuestion("Event is set to use Allocated Start Times but Start Time Precedence does not include Allocated. Continue?", true));
                }

                if (CourseControl.RelayStartPrecedenceWarning(evt, 0, editor.Value))
                {
                    result.Add(new MultipleQuestion("Start Time Precedence does not include both Relay Mass and Prior Leg Finish. Continue?", true));
                }

                return result.ToArray();
            }
        }

        protected override bool ExtraValidation()
        {
            bool result = base.ExtraValidation();

            // A failed editor check makes the result false even when the base checks passed.
            if (!this.editor.Validate(0, true))
            {
                result = false;
            }

            return result;
        }

        public void Save()
        {
            RunTransactionShowErrorOrClose(SaveView);
        }

        private void SaveView(DataTransaction transaction)
        {
            // Every start control gets the same editor value, so all courses end up with one
            // common precedence.
            foreach (var startControl in this.AllStartControls())
            {
                startControl.TimePrecedence = this.editor.Value;
                startControl.Save(transaction, false, false);
            }
        }
    }
}
