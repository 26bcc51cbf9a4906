/*
 * Shows numbered steps for installing a receipt printer driver and offers an Install button that
 * launches the bundled installer program. The step text is rebuilt into a read-only text box each
 * time the view opens. The installer is started and awaited through the application's background
 * process helper, so the view stays usable while the user follows the steps.
 */
using System.Diagnostics;
using System.Text;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    //------------------ INSTALL GALDAVIO PRINTER ------------------

	public class InstallGaldaVioPrinterView : View<SiTiming>, INoDatabaseConnectionRequiredView
	{
		/// <summary>
		/// Each string is one step; OpenViewShowData numbers them from 1 in array order, so
		/// reordering the array renumbers the steps shown.
		/// </summary>
		private static readonly string[] Instructions =
		{
			"Switch on your GaldaVio printer and connect it to the computer. Be sure to use the right-hand mini-USB jack on the printer that is labeled \"USB\".",
			"Wait until the printer is recognised by the computer and the installation of the USB port is complete. This may take a while on Windows 7/8 computers.",
            "Click \"Install\" below to open the installer. You will still be able to read the instructions on here while it is open.",
			"Select your Windows operating system and Select Printer of \"POS-58 Series Printer\".",
			"Then click \"USB Port Check\". Within a few seconds the USB Port number should appear in the Ports field and the USB port number should print on the printer.",
			"Decide if the printer will be your default Windows printer (unlikely) and untick the set as default printer box. You can also untick Create Shortcuts.",
			"Click \"Begin Setup\".",
			"When you see the message \"Windows can’t verify the publisher of this driver software\", choose the option \"Install this driver software anyway\". Please be patient until the setup completes.",
			"When the setup is complete a Windows POS-58 Properties screen will appear. Click \"Print Test Page\".",
			"If nothing prints, Windows has applied the incorrect port to the printer. In this case, click the \"Ports\" tab and you may see that \"LPT1\" is ticked. This is incorrect and so scroll down and tick the USB port that was allocated earlier in the install process. Click \"Apply\" and the Windows test page should print successfully."
		};

		private TextBoxText instructions;
		
		// Constructors
		
		public InstallGaldaVioPrinterView(SiTiming application, View parentView) : base(application, parentView, false)
		{	
		}
		
		protected override void DelayedBuild()
		{
			// Disabled so the text cannot be edited, with the maximum length raised so the whole
			// instruction list fits without being cut off.
			instructions = new TextBoxText(this);
				instructions.Enabled = false;
				instructions.Length = int.MaxValue; 
				instructions.Height = 500;

			Button install = new Button(this);
			install.Text = "Install";
			install.ClickDelegate = Install;
		}

		public override string GetName()
		{
			return "Install GaldaVio Printer";
		}
		
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			
			// Produces lines such as "1. Switch on ..." by writing the one-based index and ". "
			// before each step, each line ending with a line break.
			StringBuilder instructions = new StringBuilder();
			
			for(int i = 0; i < Instructions.Length; i++)
			{
				instructions.Append(i + 1);
				instructions.Append(". ");
				instructions.AppendLine(Instructions[i]);
			}

			this.instructions.Value = instructions.ToString();
		}

		/// <summary>
		/// Runs the installer from the GaldaVioPrinterInstaller folder and waits for it to exit in
		/// the background, so the instructions stay readable while it is open.
		/// </summary>
		private void Install()
		{
			if (ValidateView())
			{
				Process process = null;

				application.BackgroundProcess("Installing", delegate() {
					// Starts PrinterTestDemo.exe with the relative folder GaldaVioPrinterInstaller
					// as working directory; exceptions from starting or waiting are passed to
					// application.LogException.
					ProcessStartInfo info = new ProcessStartInfo("PrinterTestDemo.exe");
					info.WorkingDirectory = "GaldaVioPrinterInstaller";
					
					process = Process.Start(info);
					process.WaitForExit();
				}, null, application.LogException);
			}
		}
	}
}
