/*
 * Builds a print dialog with printer, landscape and copies controls, and runs the print job that a
 * subclass builds in the background. The chosen printer decides which options apply. Configure
 * reads the printer's print type when the view opens and again on every printer change, and
 * enables or disables the landscape and copies controls. DoPrint validates the view and reads only
 * the options that are enabled. It asks Print for a job, runs it off the UI flow, and then reports
 * one of three outcomes: nothing printed, printed cleanly, or printed with errors.
 */
using System;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.WinBase
{
    public abstract class PrintViewBase<T1, T2, T3> : View<T1, T2, T3>, IPrintView where T1 : WinDataApplication<T2> where T2 : Database where T3 : View.DataTableCacheGetBase
    {

        private string printJobName;

        private TextBoxBrowsePrinter printer;

        private CheckBox landscape;

        private SpinBox copies;

        public PrintViewBase (T1 application, View parentView, string printJobName) : base(application, parentView, false)
        {
            this.printJobName = printJobName;
        }

        protected override void DelayedBuild ()
        {
            printer = new TextBoxBrowsePrinter(this, "DefaultPrinter");
            printer.Label = "Printer";
            printer.ChangeDelegate = ChangePrinter;

            landscape = new CheckBox(this);
            landscape.Text = "Landscape?";

            copies = new SpinBox(this);
            copies.Text = "Copies";
            copies.SetRange(1, 1, 100, 1);

            Button printButton = new Button(this);
            printButton.SetAction(WinAction.Print);
        }

        public override string GetName ()
        {
            return "Print " + printJobName;
        }

        protected override void OpenViewShowData ()
        {
            base.OpenViewShowData();

            Configure();
        }

        private void ChangePrinter ()
        {
            Configure();
        }

        private void Configure ()
        {
            // printType stays null when no printer is chosen or its connection values lack a
            // PrintType entry. Enum.Parse throws if the stored value is not a PrintType name.
            PrintType? printType = null;
            if (printer.Value != null && printer.Value.ContainsKey(PrintConnectionStringNames.PrintType.ToString())) {
                printType = (PrintType)Enum.Parse(typeof(PrintType), printer.Value.GetValue(PrintConnectionStringNames.PrintType.ToString()));
            }

            // Landscape applies only to EMF and Fast printers, and copies only to EMF. With no
            // print type both are disabled, so a Fast printer gets orientation but always one
            // copy.
            landscape.Enabled = printType.HasValue && (printType == PrintType.EMF || printType == PrintType.Fast);
            copies.Enabled = printType.HasValue && printType == PrintType.EMF;
        }

        protected abstract PrintJobBase Print (PrintJobParameters printJobParameters);

        public void DoPrint()
        {
            if (ValidateView()) {
                // Both lambdas capture errors. It stays null when Print returns no job, which the
                // completion step reports as "Nothing to print."
                String[] errors = null;

                Application.BackgroundProcess("Printing",
                    () => {
                        PrintOrientation printOrientation = PrintOrientation.Portrait;
                        // A ticked but disabled checkbox is ignored, so such printers always get
                        // Portrait.
                        if (landscape.Enabled && landscape.Value) {
                            printOrientation = PrintOrientation.Landscape;
                        }

                        int copiesValue = 1;
                        // A disabled spin box falls back to a single copy, whatever value it
                        // shows.
                        if (copies.Enabled) {
                            copiesValue = copies.Value;
                        }

                        PrintJobBase printJob = Print(new PrintJobParameters(printer.Value, printJobName, printOrientation, copiesValue, PercentageFontSizeAdditional));
                        if (printJob != null) {
                            printJob.Print();
                            errors = printJob.Errors;
                        }
                    },
                    () => {
                        if (errors == null) {
                            Application.ShowError("Nothing to print.");
                        }
                        else if (errors.Length == 0) {
                            Application.ShowMessage(printJobName + " printed.");
                        }
                        else {
                            Application.ShowError(printJobName + " printed, but the following errors occurred:\r\n\r\n" + String.Join("\r\n", errors));
                        }
                    },
                    Application.LogException);
            }
        }

        /// <summary>
        /// Passed unchanged into PrintJobParameters with every job; subclasses override it to
        /// change the default of 100.
        /// </summary>
        protected virtual int PercentageFontSizeAdditional {
            get {
                return 100;
            }
        }

        /// <summary>
        /// Reads and writes the checkbox whether or not it is enabled. It needs DelayedBuild to
        /// have created the control first.
        /// </summary>
        protected bool Landscape {
            get {
                return landscape.Value;
            }
            set {
                landscape.Value = value;
            }
        }
    }
}
