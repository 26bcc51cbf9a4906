/*
 * Sends the team result sheet of each eligible entry of the current event, in name order, to the
 * printer chosen in the view. The Print button's action reaches DoPrint, which starts PrintSheets
 * in the background through the base class.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class PrintAllTeamResultSheetsEventView : PrintAllTeamResultSheetsViewBase, IPrintView
    {
        private TextBoxBrowsePrinter printer;

        public PrintAllTeamResultSheetsEventView(SiTiming application, View parentView)
          : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            this.printer = new TextBoxBrowsePrinter(this, "DefaultPrinter");
            this.printer.Label = "Printer";
            Button button = new Button(this);
            button.SetAction(WinAction.Print);
        }

        public override string GetName()
        {
            return "Print All Team Sheets Event";
        }

        public void DoPrint()
        {
            this.StartPrintSheets();
        }

        protected override void PrintSheets()
        {
            foreach (EntryEvent entry in this.GetEntriesThisEvent())
            {
                if (this.CanPrintTRS(entry))
                    PrintSplits.PrintSplitsPrinter(this.Application, this.printer.Value, entry, null, new SplitsPrintOptions?());
            }
        }
    }

}
