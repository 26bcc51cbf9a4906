/*
 * Builds a print dialog view with a printer picker, a landscape check box and a copies spin box,
 * and hands the chosen settings to a subclass that creates the actual print job. When the view
 * opens and whenever the printer changes, Configure reads the printer's type from its connection
 * values. It enables landscape only for Pdf or Xps and copies only for Pdf. DoPrint validates the
 * view, builds and runs the job in a background process, and then reports nothing to print,
 * success, or the job's error list. The controls exist only after DelayedBuild has run, so
 * Configure, DoPrint and Landscape depend on it.
 */
using GaldaVio.Base;
using System;

namespace GaldaVio.WinBase
{
    public abstract class PrintViewBase<T> : View<T>, IPrintView
        where T : WinApplication
    {
        /// <summary>
        /// Used in the view title, in the job parameters and in every result message.
        /// </summary>
        private string printJobName;
        private TextBoxBrowsePrinter printer;
        private CheckBox landscape;
        private SpinBox copies;

        public PrintViewBase(T application, View parentView, string printJobName)
            : base(application, parentView, false)
        {
            this.printJobName = printJobName;
        }

        protected override void DelayedBuild()
        {
            printer = new TextBoxBrowsePrinter(this, "DefaultPrinter");
            printer.Label = "Printer";
            // Re-evaluates which options apply each time a different printer is chosen.
            printer.ChangeDelegate = ChangePrinter;

            landscape = new CheckBox(this);
            landscape.Text = "Landscape?";

            copies = new SpinBox(this);
            copies.Text = "Copies";
            copies.SetRange(1, 1, 100, 1);

            Button printButton = new Button(this);
            printButton.SetAction(WinAction.Print);
        }

        public override string GetName()
        {
            return "Print " + printJobName;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Configure();
        }

        private void ChangePrinter()
        {
            Configure();
        }

        private void Configure()
        {
            // Stays null when no printer is chosen or its values have no Type entry, and a null
            // type disables both options.
            PrintType? printType = null;
            if (printer.Value != null)
            {
                if (printer.Value.ContainsKey(PrintConnectionStringNames.Type.ToString()))
                {
                    // Enum.Parse throws if the stored Type text does not name a PrintType member.
                    printType = (PrintType)Enum.Parse(typeof(PrintType), printer.Value.GetValue(PrintConnectionStringNames.Type.ToString()));
                }
            }
            landscape.Enabled = printType.HasValue && (printType.Value == PrintType.Pdf || printType.Value == PrintType.Xps);
            copies.Enabled = printType.HasValue && printType.Value == PrintType.Pdf;
        }

        public void DoPrint()
        {
            if (ValidateView())
            {
                // Stays null when Print returns no job, which the completion callback reports as
                // nothing to print; an empty array means the job printed without errors.
                string[] errors = null;
                Application.BackgroundProcess("Printing", () =>
                {
                    PrintOrientation printOrientation = PrintOrientation.Portrait;
                    // A disabled option falls back to portrait and one copy, so a value left in a
                    // control from an earlier printer choice is ignored.
                    if (landscape.Enabled && landscape.Value)
                        printOrientation = PrintOrientation.Landscape;
                    int c = 1;
                    if (copies.Enabled)
                        c = copies.Value;
                    // Runs on the background process, so the subclass's Print is not called on the
                    // view's own thread.
                    PrintJobBase printJob = Print(new PrintJobParameters(printer.Value, printJobName, printOrientation, c, PercentageFontSizeAdditional));
                    if (printJob != null)
                    {
                        printJob.Print();
                        errors = printJob.Errors;
                    }
                }
                , () =>
                {
                    if (errors == null)
                        Application.ShowError("Nothing to print.");
                    else if (errors.Length == 0)
                        Application.ShowMessage(printJobName + " printed.");
                    else
                        Application.ShowError(printJobName + " printed, but the following errors occurred:\r\n\r\n" + String.Join("\r\n", errors));
                }
                , Application.LogException);
            }
        }

        protected abstract PrintJobBase Print(PrintJobParameters printJobParameters);

        /// <summary>
        /// Passed into the job parameters; 100 unless a subclass overrides it.
        /// </summary>
        protected virtual int PercentageFontSizeAdditional { get { return 100; } }

        /// <summary>
        /// Reads and writes the check box directly, whether or not it is enabled.
        /// </summary>
        protected bool Landscape { get { return landscape.Value; } set { landscape.Value = value; } }
    }
}
