/*
 * Holds the display names of the applications and derives version numbers from one fixed
 * development version string. CreateVersionNumber takes the major part of that string and combines
 * it with a database patch number and a revision. GetSubversionRevision runs svn info on a
 * repository URL and returns the number from the line that starts with "Revision: ". It refuses
 * any revision that has reached the development build number, so a real build always sorts below
 * the development version.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace GaldaVio.Constants
{
	public static class ApplicationNames
	{
		public const string RalteRelName = "RalteRel";
		public const string RalteRelOnlineName = "RalteRel Online";
		public const string LiveEventMonitorName = "Live Event Monitor";
		public const string LiveEventMonitorSmsSendName = "GaldaVio Live Event Monitor SMS Send";
		public const string AdminName = "Licence Admin";
		public const string AdminEmailSendName = "GaldaVio Licence Admin EMail Send";
		public const string BackupName = "Backup";
		public const string TelemetryReceiveName = "GaldaVio Telemetry Receive";
		public const string HtmlGeneratorName = "GaldaVio HTML Generator";
		
		/// <summary>
		/// Both values are parsed from DevelopmentVersionString: the minor part gives 406 and the
		/// build part gives 9999.
		/// </summary>
		public static int RalteRelDatabasePatchNumber { get { return DevelopmentVersion.Minor; } }
		public static int DevelopmentRevision { get { return DevelopmentVersion.Build; } }

		public const int AdminDatabasePatchNumber = 52;
		public const string DevelopmentVersionString = "4.406.9999";
		private static readonly Version DevelopmentVersion = new Version(DevelopmentVersionString);
		
		public static Version CreateVersionNumber(int subversionRevision, int? databasePatchNumber = null)
		{
			// If no patch number is passed, the development minor is used, so
			// CreateVersionNumber(1234) yields 4.406.1234.
			return new Version(DevelopmentVersion.Major,
				databasePatchNumber ?? RalteRelDatabasePatchNumber,
				subversionRevision);
		}
		public static int GetSubversionRevision(string repositoryUrl)
		{
			string revisionString = null;
			var process = new Process();
			process.StartInfo.FileName = @"C:\Program Files\TortoiseSVN\bin\svn.exe";
			process.StartInfo.Arguments = "info " + QuoteArgument(repositoryUrl);
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.Start();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();

			// Splitting on both CR and LF and dropping empty entries handles either line-ending
			// style.
			foreach (string line in output.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
			{
				if (line.StartsWith("Revision: "))
				{
					revisionString = line.Substring("Revision: ".Length);
					break;
				}
			}

			if (string.IsNullOrEmpty(revisionString))
				throw new InvalidOperationException("Failed to get SVN revision!");

			var revision = int.Parse(revisionString);
			// A real revision of 9999 or more would equal or pass the development version, so it
			// is rejected.
			if (revision >= DevelopmentRevision)
				throw new InvalidOperationException("Real revision has reached pretend development revision!");
			return revision;
		}

		private static string QuoteArgument(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			// Backslashes that come before a quote are doubled and the quote is escaped. Trailing
			// backslashes are also doubled so they cannot escape the closing quote.
			string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
			return "\"" + escaped + "\"";
		}
	}
}
