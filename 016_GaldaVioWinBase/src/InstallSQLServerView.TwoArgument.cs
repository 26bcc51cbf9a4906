/*
 * Lets the user install SQL Server Express on this machine. The view shows a read-only licence
 * text, a password box and an acceptance box, and it warns on opening if the service already
 * reports as installed. Install validates the form, asks for confirmation if the password is
 * short, then StartInstall records the password on the application. It then downloads the
 * installer to the temp folder, or asks whether to reuse a copy already there. The download and
 * the install each run through Application.BackgroundProcess, and DoInstall follows the download.
 * The bitness of the process picks both the installer file and the licence resource, so the two
 * match.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace GaldaVio.WinBase
{
	public class InstallSQLServerView<T1, T2> : View<T1>, INoDatabaseConnectionRequiredView where T1 : WinDataApplication<T2> where T2 : Database
	{
		private const int SuggestMinPasswordLength = 8;

		private Label helpInstuctions;

		private TextBoxText password;

		private CheckBox acceptEula;

		private TextBoxText eula;

		public InstallSQLServerView(T1 application, View parentView)
			: base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			helpInstuctions = new Label(this);
			helpInstuctions.SetFont(Label.FontType.Title, Color.Red);
			helpInstuctions.Text = "BEFORE YOU TRY TO INSTALL YOU MUST READ THE INFO AT HELP -> VIEW HELP";
			password = new TextBoxText(this);
			password.Label = "SQL Server Password";
			acceptEula = new CheckBox(this);
			acceptEula.Text = "I accept Microsoft's Licence Terms for Installing SQL Server";
			Button button = new Button(this);
			button.Text = "Install";
			button.ClickDelegate = Install;
			eula = new TextBoxText(this);
			// The licence box has unlimited length and is disabled, so the whole text fits and the
			// user can't edit it.
			eula.Length = int.MaxValue;
			eula.Height = 500;
			eula.Enabled = false;
		}

		public override string GetName()
		{
			return "Install SQL Server";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			eula.Value = new StreamReader(Base.Application.GetResourceStream("SQLServer" + (Is64Bit ? "2022" : "2014") + "EULA.txt")).ReadToEnd();
			WinDataApplication<T2>.SqlServerServiceStatus status = WinDataApplication<T2>.SqlServerServiceStatus.GetStatus(Application);
			// An existing install only raises an error, and the form stays usable, so Install is
			// not blocked from running again.
			if (status != null && status.Installed)
			{
				Application.ShowError("SQL Server is already installed!");
			}
		}

		protected override bool ExtraValidation()
		{
			// Keeps any failure from the base validation and adds its own, so both errors can show
			// together.
			bool result = base.ExtraValidation();
			if (!acceptEula.Value)
			{
				acceptEula.ValidationError = "You must accept the terms to install.";
				result = false;
			}
			return result;
		}

		private void Install()
		{
			if (!ValidateView())
			{
				return;
			}
			// A short password only gives a warning: answering yes continues with StartInstall,
			// and no callback is given for no.
			if (password.Value.Length < SuggestMinPasswordLength)
			{
				Application.ShowQuestion("Your password length is less than " + SuggestMinPasswordLength + " characters, which may fail to install on certain security configurations in Windows.\r\n\r\nContinue anyway?", StartInstall, null);
			}
			else
			{
				StartInstall();
			}
		}

		private bool Is64Bit
		{
			get
			{
				// This tests the running process, not the OS, so a 32-bit process on 64-bit
				// Windows takes the x86 installer and the 2014 licence.
				return IntPtr.Size == 8;
			}
		}

		private string Filename
		{
			get
			{
				if (Is64Bit)
				{
					return "2022_SQLEXPR_x64_ENU.exe";
				}
				return "39F968FA-DEBB-4960-8F9E-0E7BB3035959_SQLEXPR32_x86_ENU.exe";
			}
		}

		private string DownloadedFilename
		{
			get
			{
				return Path.GetTempPath() + Path.DirectorySeparatorChar + Filename;
			}
		}

		private void StartInstall()
		{
			Application.SQLServerInstalledPassword = password.Value;
			if (!File.Exists(DownloadedFilename))
			{
				DownloadFile();
			}
			else
			{
				// Yes reuses the existing file through DoInstall, and no downloads it again to the
				// same path.
				Application.ShowQuestion("The install file has already been downloaded. Skip download?", DoInstall, DownloadFile);
			}
		}

		private void DownloadFile()
		{
			string url = "https://downloads.example/support/downloads/" + Filename;
			Application.BackgroundProcess("Downloading", delegate
			{
				using (WebClient webClient = new WebClient())
				{
					webClient.DownloadFile(url, DownloadedFilename);
				}
			}, DoInstall, Application.LogException);
		}

		private static string QuoteArgument(string value)
		{
			// Backslashes before a quote are doubled and the quote is escaped, so a\"b becomes
			// a\\\"b. A null password becomes an empty quoted argument.
			string escaped = Regex.Replace(value ?? string.Empty, "(\\\\*)\"", "$1$1\\\"");
			// Trailing backslashes are doubled so they don't escape the closing quote added next,
			// so x\ ends as "x\\".
			escaped = Regex.Replace(escaped, "(\\\\+)$", "$1$1");
			return "\"" + escaped + "\"";
		}

		private void DoInstall()
		{
			// Declared outside both delegates so the completion handler can read the exit code of
			// the process the background work started.
			Process process = null;
			Application.BackgroundProcess("Installing", delegate
			{
				// Runs an unattended default-instance install with SQL authentication. The sa
				// password is the only value the user supplies, and it is quoted so spaces and
				// quotes inside it survive.
				process = Process.Start(DownloadedFilename, "/QS /ACTION=INSTALL /FEATURES=SQL /UPDATEENABLED=FALSE /INSTANCENAME=MSSQLSERVER /SQLSVCACCOUNT=\"NT AUTHORITY\\NETWORK SERVICE\" /SQLSYSADMINACCOUNTS=\"BUILTIN\\Administrators\" /SECURITYMODE=SQL /SAPWD=" + QuoteArgument(password.Value) + " /TCPENABLED=1 /IAcceptSQLServerLicenseTerms=true");
				if (process != null)
				{
					process.WaitForExit();
				}
			}, delegate
			{
				// Process.Start can return null, and in that case nothing is reported.
				if (process != null)
				{
					if (process.ExitCode == 0)
					{
						Application.ShowMessage("Install complete.");
					}
					else
					{
						// Shows the code in decimal and in hex. The hex of a negative code is its
						// 32-bit two's-complement form.
						string text = "Install failed with exit code: " + process.ExitCode.ToString() + " (0x" + process.ExitCode.ToString("X") + ")";
						// Known codes add a hint, and any other code shows only the number.
						switch (process.ExitCode)
						{
						case -2147467259:
							text += " - Some version(s) of .NET Framework not present (maybe 3.5).";
							break;
						case -2068119551:
							text += " - Permissions problem. Try run as administrator, or disabling virus checker. If you are using Bullguard you may have to uninstall it for this install to be allowed!";
							break;
						case -2054422508:
							text += " - Previous users have told us this means it actually worked so please try creating a new database.";
							break;
						case -2061893587:
							text += " - Error installing SQL Server 2014 Express if previous version has not been successfully uninstalled.";
							break;
						case -2067919934:
							text += " - Try performing a Windows Update, restart your computer and then running the install again.";
							break;
						case -2067922335:
							text += " - Try performing a Windows Update and then running the install again.";
							break;
						case -2068578304:
							text += " - Try using a stronger password.";
							break;
						case 3010:
							text += " - Reboot your computer to complete the install.";
							break;
						}
						Application.ShowError(text);
					}
				}
			}, Application.LogException);
		}
	}
}
