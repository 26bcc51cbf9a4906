/*
 * Shows the print options for inter-club results. The view is offered only when the combined event
 * has a club type and the event has inter-club config text. Opening builds an InterClubCalculator,
 * and any config errors stop the view with the calculator's message. The calculator's trophies
 * then fill a checklist, and Print refreshes its results before building a PrintInterClub job.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class PrintInterClubView : PrintIndividualResultsViewBase
	{
		public PrintInterClubView(SiTiming application, View parentView)
			: base(application, parentView, "Inter-Club Results") { }

		/// <summary>
		/// Print flags are hidden, and Print does not pass PrintFlags to the job.
		/// </summary>
		protected override bool ShowPrintFlags
		{
			get { return false; }
		}

		protected override bool ShowIncludeCompetitorNames
		{
			get { return true; }
		}

		private InterClubCalculator calculator;
		private CheckBox teamBreakdown;
		private CheckBox classBreakdown;
		private CheckBoxList<string> interClubTrophies;

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			teamBreakdown = new CheckBox(this);
			teamBreakdown.Text = "Print team breakdown?";

			classBreakdown = new CheckBox(this);
			classBreakdown.Text = "Print class breakdown?";

			interClubTrophies = new CheckBoxList<string>(this, CheckBoxListStyle.Vertical);
			interClubTrophies.Label = "Inter-Club Trophies";
		}

		protected override bool CanShowView()
		{
			bool result = base.CanShowView();

			Event thisEvent = DataTableCacheGet.Event;

			//Licence and flag check
			if (thisEvent.CombinedEvent.ClubType == null || String.IsNullOrEmpty(thisEvent.InterClubConfigRaw))
			{
				result = false;
			}

			return result;
		}

		protected override string CanOpenViewError()
		{
			string error = base.CanOpenViewError();

			// The calculator is only created here. OpenViewShowData and Print both read it.
			calculator = new InterClubCalculator(DataTableCacheGet.Event);

			// Any config error replaces the base error with the calculator's message.
			if (calculator.ConfigErrors.Length > 0)
			{
				error = calculator.ConfigErrorsMessage;
			}

			return error;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			bool showClassBreakdown = false;

			// The class-breakdown option is shown if at least one trophy shows classes. The loop
			// stops at the first such trophy.
			foreach (InterClubCalculator.InterClubTrophyResult thisTrophy in calculator.Results)
			{
				if (thisTrophy.ShouldShowClasses)
				{
					showClassBreakdown = true;
					break;
				}
			}

			classBreakdown.Visible = showClassBreakdown;

			List<string> trophyNames = new List<string>();

			foreach (InterClubCalculator.InterClubTrophyResult thisTrophy in calculator.Results)
			{
				trophyNames.Add(thisTrophy.Name);
			}

			interClubTrophies.SetDataDirect(trophyNames.ToArray());
			// Every trophy starts ticked.
			interClubTrophies.SetAllValues(true);
		}

		protected override PrintJobBase Print(PrintJobParameters printJobParameters)
		{
			// Results are recomputed at print time, so the print reflects the data as it is now
			// rather than when the view opened.
			calculator.RefreshResults();

			return new PrintInterClub
			(
				Application,
				printJobParameters,
				DataTableCacheGet.Event,
				ShowIncludeCompetitorNames ? includeCompetitorNames.Value : false,
				newPagePerCourse.Value,
				TopN,
				calculator,
				teamBreakdown.Value,
				classBreakdown.Value,
				interClubTrophies.Value
			);
		}
	}
}
