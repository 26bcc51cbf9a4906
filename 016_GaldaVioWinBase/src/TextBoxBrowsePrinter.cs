/*
 * Printer field whose value is a ConnectionString of printer settings. Browsing asks the
 * application to select a printer; an accepted choice becomes Value and is written to the ini
 * setting named by iniDefault. Clearing restores that saved setting, or, when it is empty, builds
 * a default from the system default printer with a PDF print type.
 */
using System.Drawing.Printing;
using System.Windows.Forms;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
	public class TextBoxBrowsePrinter : TextBoxBrowse
	{

        /// <summary>
        /// Ini setting name used both to save the chosen printer and to restore it on clear.
        /// </summary>
        private string iniDefault;
	    
		public TextBoxBrowsePrinter(LayoutBase layoutBase, string iniDefault) : base(layoutBase)
	    {
	        this.iniDefault = iniDefault;
            FinishedAddingWinFormsControls();
	    }

        protected override void StartBrowse()
        {
            ConnectionString printer = LayoutBase.ContainingView.Application.SelectPrinter(Label, Value);
            // Called before the result is checked, so it runs whether or not a printer was chosen.
            FinishedBrowse();
            if (printer != null)
            {
                Value = printer;
                this.LayoutBase.ContainingView.Application.WriteIniSetting(iniDefault, printer.ToString());
            }
        }
        
        public ConnectionString Value
        {
            get {
                return this.value;
            }
            set {
                this.value = value;
                if (value == null)
                {
                    SetTextBoxValue(string.Empty, true);
                }
                else
                {
                    // The text shows the formatted printer description rather than the raw
                    // connection string.
                    SetTextBoxValue(PrinterConnectionStringConstants.ToString(value), true);
                }
            }
        }
        
        protected internal override bool Validate()
        {
            if (Required && this.value == null)
            {
                ValidationError = "Please select a value.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example: with no saved setting, the result is PrinterName set to the system default
        /// printer and PrintType set to Pdf.
        /// </summary>
        private ConnectionString GetDefaultPrinter()
        {
            if (!string.IsNullOrEmpty(LayoutBase.ContainingView.Application.GetIniSetting(this.iniDefault)))
            {
                return new ConnectionString(LayoutBase.ContainingView.Application.GetIniSetting(this.iniDefault));
            }
            ConnectionString builder = new ConnectionString();
            builder.Add(PrintConnectionStringNames.PrinterName.ToString(), new PrinterSettings().PrinterName);
            builder.Add(PrintConnectionStringNames.PrintType.ToString(), PrintType.Pdf.ToString());
            return builder;
        }
        
        protected override void DoClear(bool fromClearButton)
        {
            this.Value = GetDefaultPrinter();
        }
        
        private ConnectionString value;
	}
}
