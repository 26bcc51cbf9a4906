using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Edits the event's certificate layout as XML and test-prints it; the background image is set
    /// through the two image views in the navigation panel.
    /// </summary>
    public class SetCertificateView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        private XmlEditor<SiTimingBase.CertificateLayout.CertificateLayout> certificateLayout;
        private TextBoxBrowsePrinter printer;

        public SetCertificateView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // Only one of the two shows at a time: add while no background is stored, view after.
            AddToNavigationPanel(new AddCertificateImageView(application, this));
            AddToNavigationPanel(new ViewCertificateImageView(application, this));
        }

        protected override void DelayedBuild()
        {
            this.certificateLayout = new XmlEditor<SiTimingBase.CertificateLayout.CertificateLayout>(this, "CertificateLayout.xsd");
            this.certificateLayout.Text = "Certificate Layout";

            LayoutPanel row = new LayoutPanel(this, true);
            this.printer = new TextBoxBrowsePrinter(row, "CertificatePrinter");
            this.printer.Label = "Test Printer";
            this.printer.Required = false;
            Button testPrint = new Button(row);
            testPrint.Text = "Test Print";
            testPrint.SetImage("Print.gif");
            testPrint.ClickDelegate = this.TestPrint;
        }

        public override string GetName()
        {
            return "Set Certificate";
        }

        /// <summary>
        /// Reloads after the image views close, so a test print uses the current background.
        /// </summary>
        protected override bool OpenViewFromChildReshowData
        {
            get { return true; }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            this.certificateLayout.Value = this.DataTableCacheGet.Event.CertificateLayoutRaw;
        }

        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                Event eventObj = this.DataTableCacheGet.Event;
                eventObj.CertificateLayoutRaw = this.certificateLayout.Value;
                eventObj.Save(transaction, false, false);
            });
        }

        /// <summary>
        /// Prints the saved layout, so changes must be saved before they show on the test page.
        /// </summary>
        private void TestPrint()
        {
            Event eventObj = this.DataTableCacheGet.Event;
            if (eventObj.CertificateLayout == null)
            {
                this.Application.ShowError("No certificate layout saved.");
                return;
            }
            if (this.printer.Value == null)
            {
                this.printer.ValidationError = "Please choose a printer.";
                return;
            }
            PrintCertificateTest.Test(this.Application, this.printer.Value, eventObj);
            this.Application.ShowMessage("Test certificate printed.");
        }
    }
}
