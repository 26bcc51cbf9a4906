/*
 * A view that walks the user through installing a local SQL Server Express instance. DelayedBuild
 * creates the controls, and OpenViewShowData resets the sector-size flag, loads the licence text
 * and warns if SQL Server is already installed. The Install button validates the form, may ask
 * about a short password, then StartInstall downloads the installer to the temp folder (or reuses
 * an earlier download) and DoInstall runs it silently and reports the exit code. Slow steps go
 * through Application.BackgroundProcess as a work delegate, a completion delegate and an exception
 * handler, and locals captured by both delegates carry results from one to the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Data;
using System.Drawing;
using System.Net;

namespace GaldaVio.WinBase
{
  public class InstallSQLServerView<T1, T2, T3> :
    View<T1, T2, T3>,
    INoDatabaseConnectionRequiredView
    where T1 : WinDataApplication<T2>
    where T2 : Database
    where T3 : View.DataTableCacheGetBase
  {
    private Label helpInstuctions;
    public InstallSQLServerView(T1 application, View parentView)
      : base(application, parentView)
    {
    }

    /// <summary>
    /// Below this length Install asks the user to confirm before continuing, but a shorter password
    /// is not refused.
    /// </summary>
    private const int SuggestMinPasswordLength = 8;

    private Button checkSectorSize;
    private TextBoxText password;
    private CheckBox acceptEula;
    private TextBoxText eula;
    protected override void DelayedBuild()
    {
      helpInstuctions = new Label(this);
      helpInstuctions.SetFont(Label.FontType.Title, Color.Red);
      helpInstuctions.Text = "BEFORE YOU TRY TO INSTALL YOU MUST READ THE INFO AT HELP -> VIEW HELP";

      checkSectorSize = new Button(this);
      checkSectorSize.Text = "Check Sector Size";
      checkSectorSize.ClickDelegate = CheckSectorSize;

      password = new TextBoxText(this);
      password.Label = "SQL Server Password";

      acceptEula = new CheckBox(this);
      acceptEula.Text = "I accept Microsoft's Licence Terms for Installing SQL Server";

      var installButton = new Button(this);
      installButton.Text = "Install";
      installButton.ClickDelegate = Install;

      eula = new TextBoxText(this);
      // Int32.MaxValue lifts the length limit so the whole licence text fits; the box is read-only
      // display.
      eula.Length = Int32.MaxValue;
      eula.Height = 500;
      eula.Enabled = false;
    }

    public override string GetName()
    {
      return "Install SQL Server";
    }

    /// <summary>
    /// Set by the sector-size button and reset on every open, so each visit must run the check
    /// again before ExtraValidation passes.
    /// </summary>
    bool checkedSectorSize = false;
    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      checkedSectorSize = false;

      // The licence resource follows the same bitness choice as Filename, so the text shown
      // matches the installer that will run.
      eula.Value = new StreamReader(GaldaVio.Base.Application.GetResourceStream("SQLServer" + (Is64Bit ? "2022" : "2014") + "EULA.txt")).ReadToEnd();

      WinDataApplication<T2>.SqlServerServiceStatus sqlServerStatus = WinDataApplication<T2>.SqlServerServiceStatus.GetStatus(Application);
      if (sqlServerStatus != null && sqlServerStatus.Installed)
        Application.ShowError("SQL Server is already installed!");
    }

    protected override bool ExtraValidation()
    {
      // Every check runs even after one fails, so the sector-size and licence errors can both show
      // at once.
      var valid = base.ExtraValidation();

      if(!checkedSectorSize)
      {
        checkSectorSize.ValidationError = "You should check the sector size before attempting the install.";
        valid = false;
      }

      if(!acceptEula.Value)
      {
        acceptEula.ValidationError = "You must accept the terms to install.";
        valid = false;
      }

      return valid;
    }

    private void CheckSectorSize()
    {
      checkedSectorSize = true;
      // Captured by both delegates: the work delegate fills it, and the completion delegate reads
      // it after the work finishes.
      uint maxBytes = 0;
      Application.BackgroundProcess("Waiting for sector size check to complete (see other window)", () =>
      {
        // The output goes to a file because the batch runs elevated in its own window and its
        // output cannot be read directly.
        var batFilename = Path.ChangeExtension(Path.GetTempFileName(), "bat");
        var outFilename = Path.ChangeExtension(Path.GetTempFileName(), "txt");
        using (StreamWriter batFile = new StreamWriter(batFilename))
        {
          batFile.WriteLine(@"fsutil fsinfo sectorinfo c: > " + outFilename);
        }
        var process = new System.Diagnostics.Process();
        process.StartInfo.FileName = batFilename;
        process.StartInfo.UseShellExecute = true;
        // "runas" needs UseShellExecute and asks Windows for elevation, which fsutil needs to read
        // sector information.
        process.StartInfo.Verb = "runas";
        process.Start();
        process.WaitForExit();
        using (var outFile = new StreamReader(outFilename))
        {
          while (!outFile.EndOfStream)
          {
            var line = outFile.ReadLine();
            var parts = line.Split(' ');
            // The last space-separated word of each line is taken as a number, e.g. a line ending
            // in " 4096" gives 4096; lines whose last word is not a uint are skipped, and the
            // largest value is kept.
            if (parts.Length > 0 && uint.TryParse(parts[parts.Length - 1], out uint bytes))
              maxBytes = Math.Max(maxBytes, bytes);
          }
        }
      }, () =>
      {
        // Zero means no numeric line was read; any value above 4096 is rejected as too large for
        // SQL Server.
        if (maxBytes == 0)
          Application.ShowError("Failed to get sector size!");
        else if (maxBytes > 4096)
          Application.ShowError("Sector size is " + maxBytes + " bytes - this is too large for SQL Server. See Help");
        else
          Application.ShowMessage("Sector size is " + maxBytes + " bytes - you can now install SQL Server.");
      },  Application.LogException);
    }

    private void Install()
    {
      if (ValidateView())
      {
        var questions = new List<MultipleQuestion>();
        // A password of 7 characters adds one question; at 8 or more the array passed on is empty.
        if (password.Value.Length < SuggestMinPasswordLength)
          // https://msdn.microsoft.com/en-us/library/jj250105.aspx
          questions.Add(new MultipleQuestion(
            "Your password length is less than " + SuggestMinPasswordLength + " characters, which may fail to install on certain security configurations in Windows.\r\n\r\nContinue anyway?"));
        Application.MultipleQuestions(questions.ToArray(), StartInstall);
      }
    }

    /// <summary>
    /// IntPtr.Size is 8 only in a 64-bit process, so this follows the process bitness, not the OS
    /// bitness.
    /// </summary>
    private bool Is64Bit { get { return IntPtr.Size == 8; } }
    private string Filename { get { return Is64Bit ? "2022_SQLEXPR_x64_ENU.exe" : "39F968FA-DEBB-4960-8F9E-0E7BB3035959_SQLEXPR32_x86_ENU.exe"; } }
    private string DownloadedFilename { get { return Path.GetTempPath() + Path.DirectorySeparatorChar + Filename; } }

    private void StartInstall()
    {
      // The password is stored before the download starts, so it is recorded even if the user
      // stops after that point.
      Application.SQLServerInstalledPassword = password.Value;

      if (!File.Exists(DownloadedFilename))
        DownloadFile();
      else
        Application.ShowQuestion("The install file has already been downloaded. Skip download?", DoInstall, DownloadFile);
    }

#pragma warning disable SYSLIB0014 // Type or member is obsolete
    private void DownloadFile()
    {
      var url = "https://downloads.example/support/downloads/" + Filename;
      // On success the completion delegate starts DoInstall, so the install follows the download
      // with no further click.
      Application.BackgroundProcess("Downloading", () =>
      {
        using (var client = new WebClient())
        {
          client.DownloadFile(url, DownloadedFilename);
        }
      }, DoInstall, Application.LogException); 
    }
#pragma warning restore SYSLIB0014 // Type or member is obsolete

    /// <summary>
    /// Quotes one command-line argument: backslashes before a quote are doubled and the quote
    /// escaped, and trailing backslashes are doubled so they cannot escape the closing quote. For
    /// example a"b\ becomes "a\"b\\", and null becomes "".
    /// </summary>
    private static string QuoteArgument(string value)
    {
      var escaped = System.Text.RegularExpressions.Regex.Replace(value ?? "", @"(\\*)""", @"$1$1\""");
      escaped = System.Text.RegularExpressions.Regex.Replace(escaped, @"(\\+)$", "$1$1");
      return "\"" + escaped + "\"";
    }

    private void DoInstall()
    {
      // Shared with the completion delegate so it can read the exit code; it stays null if
      // Process.Start returns null, and then nothing is shown.
      System.Diagnostics.Process process = null;
      Application.BackgroundProcess("Installing", () =>
      {
        // /QS runs setup without asking questions, and the sa password is quoted so spaces or
        // quotes in it stay one argument.
        process = System.Diagnostics.Process.Start(DownloadedFilename,
          @"/QS /ACTION=INSTALL /FEATURES=SQL /UPDATEENABLED=FALSE /INSTANCENAME=MSSQLSERVER /SQLSVCACCOUNT=""NT AUTHORITY\NETWORK SERVICE"" /SQLSYSADMINACCOUNTS=""BUILTIN\Administrators"" /SECURITYMODE=SQL /SAPWD=" + QuoteArgument(password.Value) + @" /TCPENABLED=1 /IAcceptSQLServerLicenseTerms=true");
        if (process != null)
          process.WaitForExit();
      }, () =>
      {
        if (process != null)
        {
          if (process.ExitCode == 0)
          {
            Application.ShowMessage("Install complete.");
            return;
          }
          // The code is shown in decimal and hex, e.g. 3010 gives "3010 (0xBC2)"; codes not listed
          // below get no hint.
          var msg = "Install failed with exit code: " + process.ExitCode + " (0x" + process.ExitCode.ToString("X") + ")";
          switch (process.ExitCode)
          {
            case -2147467259:     // 0x80004005
              msg += " - Some version(s) of .NET Framework not present (maybe 3.5).";
              break;
            case -2068052293:     // 0x84BC06BB
              msg += " - Required C++ library missing. Download from https://aka.ms/vs/15/release/vc_redist.x64.exe";
              break;
            case -2068119551:     // 0x84BB0001
              msg += " - Permissions problem. Try run as administrator, or disabling virus checker. If you are using Bullguard you may have to uninstall it for this install to be allowed!";
              break;
            case -2054422508:     // 0x858C0014
              msg += " - Previous users have told us this means it actually worked so please try creating a new database.";
              break;
            case -2061893587:     // 0x851A002D
              msg += " - Error installing SQL Server if previous version has not been successfully uninstalled.";
              break;
            case 3010:            // 0xBC2
              msg += " - Reboot your computer to complete the install.";
              break;
            case -2067919934:     // 0x84BE0BC2
              msg += " - Try performing a Windows Update, restart your computer and then running the install again.";
              break;
            case -2067922335:     // 0x84BE0261
              msg += " - Try performing a Windows Update and then running the install again.";
              break;
            case -2068578304:     // 0x84B40000
              msg += " - Try using a stronger password.";
              break;
            case -2054422498:     // 0x858C001E
              msg += " - You cannot install SQL Server in to a program files folder which is compressed.";
              break;
            case -2061893606:     // 0x851A001A
              msg += " - SQL Server cannot be installed on a drive with disk sector size is greater than 4KB.";
              break;
          }
          Application.ShowError(msg);
        }
      },  Application.LogException);
    }
  }
}
