/*
 * Supplies the common layout and flow for printing certificates in batches. DelayedBuild places
 * the printer picker, the subclass's selection controls, the top-N control and the Print button,
 * in that order. Print validates the view and asks for confirmation; on yes, the subclass's
 * PrintBatch runs as a background process and a message follows when it finishes. Subclasses read
 * the chosen printer through Printer and the limit through TopN.
 */
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public abstract partial class PrintCertificateBatchViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private TextBoxBrowsePrinter printer;
        private TopNControl topN;

        public PrintCertificateBatchViewBase(SiTiming application, View parentView)
          : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Sealed so that subclasses cannot change the layout and can only add controls through
        /// CreateSelectionControls, which sits between the printer and the top-N control.
        /// </summary>
        protected sealed override void DelayedBuild()
        {
            this.printer = new TextBoxBrowsePrinter(this, "DefaultPrinter");
            this.printer.Label = "Printer";
            this.CreateSelectionControls();
            this.topN = new TopNControl(this);
            Button button = new Button(this);
            button.Text = "Print";
            button.SetImage("Print.gif");
            button.ClickDelegate = new Button.ButtonClickDelegate(this.Print);
        }

        protected abstract void CreateSelectionControls();

        public override string GetName()
        {
            return "Print Certificates Batch";
        }

        protected ConnectionString Printer
        {
            get
            {
                return this.printer.Value;
            }
        }

        /// <summary>
        /// Returns null when the top-N control is hidden, so a value typed into it is then ignored.
        /// </summary>
        protected int? TopN
        {
            get
            {
                if (this.topN.Visible)
                    return this.topN.Value;
                return new int?();
            }
        }

        private void Print()
        {
            // A failed validation stops before the question is asked, so nothing prints.
            if (!this.ValidateView())
                return;
            // PerformPrintBatch runs only if the user answers yes, and null is passed as the
            // second delegate.
            this.Application.ShowQuestion("Print batch of certificates for the results selected?", new WinApplication.YesOrNoDelegate(this.PerformPrintBatch), null);
        }

        protected abstract void PrintBatch();

        /// <summary>
        /// Prints the batch in the background; a message follows once it is done.
        /// </summary>
        private void PerformPrintBatch()
        {
            this.Application.BackgroundProcess(GetName(), PrintBatch, PrintBatchFinished, this.Application.LogException);
        }

        private void PrintBatchFinished()
        {
            this.Application.ShowMessage("Batch printed.");
        }
    }
}
