/*
 * Runs the combined-event start time calculator for the current event and shows its report in a
 * log window. The view is offered only for an event that is not the first in a multi-event
 * combined event, is not a relay and has a calculator config. Pressing Start validates the view,
 * asks for confirmation, then runs the calculation in one database transaction that is aborted if
 * the result reports failure, so start times change only on success.
 */
using System;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.CombinedEventStartCalculatorConfig;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Combined Event Start Time Calculator view.
    /// </summary>
    public class CombinedEventStartCalculatorView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// The same log window shows the report of each run.
        /// </summary>
        private LogWindowReportable resultLogWindow;

        /// <summary>
        /// Initialise new instance.
        /// </summary>
        /// <param name="application">Application</param>
        /// <param name="parentView">The view designated as the Parent View.</param>
        public CombinedEventStartCalculatorView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Build the view's controls.
        /// </summary>
        protected override void DelayedBuild()
        {
            Button calculate = new Button(this);
            calculate.Text = "Start";
            calculate.ClickDelegate = this.StartCalculation;

            this.resultLogWindow = new LogWindowReportable(this);
        }

        /// <summary>
        /// Get view name.
        /// </summary>
        /// <returns>The view name as a string.</returns>
        public override string GetName()
        {
            return "Combined Event Start Calculator";
        }

        /// <summary>
        /// Can show this view?
        /// </summary>
        /// <returns>True = yes.</returns>
        protected override bool CanShowView()
        {
            bool can = base.CanShowView();
            Event thisEvent = this.DataTableCacheGet.Event;
            // A single-event combined event, the combined event's first event and relay events are
            // all excluded.
            if (thisEvent.CombinedEvent.IsSingleEvent || thisEvent.CombinedEvent.Events[0] == thisEvent || thisEvent.IsRelay)
            {
                can = false;
            }
            // The view also requires the event's calculator config to be present.
            if (thisEvent.CombinedEventStartTimeCalculatorConfig == null)
            {
                can = false;
            }
            return can;
        }

        private void StartCalculation()
        {
            if ( ValidateView() )
            {
                this.Application.ShowQuestion("Calculate and allocate start times?", delegate
                {
                    // Both values are set inside the transaction delegates and read afterwards,
                    // which is why they are declared outside them.
                    MultipleProcessingResult result = null;
                    Exception exception = null;
                    this.Application.Database.RunTransaction(delegate (DataTransaction transaction)
                    {
                        result = CombinedEventStartCalculator.Calculate(this.Application, transaction, this.DataTableCacheGet.Event);
                        if (result.Failed)
                        {
                            // Aborting on failure leaves start times unchanged, which is what the
                            // error message below states.
                            transaction.ManualAbort();
                        }
                    },
                    null,
                    delegate (Exception e)
                    {
                        // An exception is captured and logged after the transaction; if it is
                        // thrown before Calculate returns, result stays null and no report or
                        // message is shown.
                        exception = e;
                    }
                    );

                    if (exception != null)
                    {
                        this.Application.LogException(exception);
                    }

                    if (result != null)
                    {
                        this.resultLogWindow.ShowReport(result);
                        if (result.Failed)
                        {
                            this.Application.ShowError("Allocation failed. No start times updated.");
                        }
                        else
                        {
                            this.Application.ShowMessage("Allocation successful. Start times updated.");
                        }
                    }

                }
                );
            }
        }
    }
}
