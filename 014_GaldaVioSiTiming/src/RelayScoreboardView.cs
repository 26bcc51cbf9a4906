/*
 * Drives a relay scoreboard in which each panel has its own checkbox list of relay class and leg
 * result sets, and each selected set becomes a table of text rows, one row per team. The selection
 * controls are built once, and ChangedPanelCount adds a list for each new panel.
 * RefreshRelayClassesAndLegs reloads the items of every list and clears their ticks, both when the
 * view opens and when the interim toggle changes. RefreshResults reads the ticks, builds a title
 * row and value rows in Columns order, and caches each table so that a set shown on several panels
 * is queried only once.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using RalteRel = GaldaVio.SiTiming.SiTiming;
using RalteRelScoreboard = GaldaVio.SiTiming.SiTimingScoreboard;

namespace GaldaVio.SiTiming
{
	public class RelayScoreboardView : RalteRelScoreboard
	{
		/// <summary>
		/// The base class is told how many members Columns has (ten), so every column number it
		/// passes back from 0 to 9 can be cast straight to Columns.
		/// </summary>
		public RelayScoreboardView(RalteRel application, View parentView)
			: base(application, parentView, Enum.GetValues(typeof(Columns)).Length)
		{
		}

		// selection

		private CheckBox showInterim;
		private Label relayClassesLabelMultiplePanels;
		private LayoutPanel relayClassesRow;
		/// <summary>
		/// Holds one checkbox list per panel, indexed by panel number. When the panel count drops,
		/// the extra lists are only hidden and keep their items.
		/// </summary>
		private List<CheckBoxList<RelayClassResultsSet>> relayClassesAndLegNumbers;
		private CheckBox categoryResults;

		/// <summary>
		/// Only the label inside relayClassesRow is handed back to the base. The label for several
		/// panels and the category checkbox sit directly on the view, and categoryResults gets its
		/// text later, in OpenViewShowData.
		/// </summary>
		protected override Label[] CreateSelectionControls(ScoreboardControl scoreboardControl)
		{
			showInterim = new CheckBox(this);
			showInterim.Text = "Show Interim Results?";
			showInterim.ChangeDelegate = ChangeShowInterim;

			relayClassesLabelMultiplePanels = new Label(this);
			relayClassesLabelMultiplePanels.Text = "Relay Classes/Legs";
			relayClassesRow = new LayoutPanel(this, true);
			Label relayClassesLabel = new Label(relayClassesRow);
			relayClassesAndLegNumbers = new List<CheckBoxList<RelayClassResultsSet>>();

			categoryResults = new CheckBox(this);

			return new Label[] { relayClassesLabel };
		}

		/// <summary>
		/// Switching interim results on or off changes which leg result sets exist, so every
		/// panel's list is rebuilt and all its ticks are cleared.
		/// </summary>
		void ChangeShowInterim()
		{
			RefreshRelayClassesAndLegs();
		}

		// core

		public override string GetName()
		{
			return "Relay Scoreboard";
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();

			// A non-relay event hides this view even when the base class would show it.
			if (!DataTableCacheGet.Event.IsRelay)
			{
				canShow = false;
			}

			return canShow;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event eventObj = DataTableCacheGet.Event;

			// The interim toggle is shown only when the event has control masters that produce
			// interim results.
			showInterim.Visible = ShowInterimVisible();

			RefreshRelayClassesAndLegs();

			// With no category type the text is left unchanged, but CategoryResultsVisible then
			// returns false, so the box is hidden.
			if (eventObj.RelayCategoryType != null)
			{
				categoryResults.Text = eventObj.RelayCategoryType.Label + " Results";
			}
			categoryResults.Visible = CategoryResultsVisible();
		}

		private bool ShowInterimVisible()
		{
			return DataTableCacheGet.Event.GetControlMastersInterimResults().Length > 0;
		}

		private bool CategoryResultsVisible()
		{
			Event eventObj = DataTableCacheGet.Event;
			return eventObj.RelayCategoryType != null && eventObj.RelayCategoryResultsType.HasValue;
		}

		/// <summary>
		/// Lists are created lazily and are indexed by panel. A new list is appended only when the
		/// count equals panelNo, which keeps each index equal to its panel number. For example,
		/// going from one panel to three appends lists 1 and 2, and going back to two hides list 2.
		/// </summary>
		protected override void ChangedPanelCount()
		{
			for (int panelNo = 0; panelNo < PanelCount; panelNo++)
			{
				if (relayClassesAndLegNumbers.Count == panelNo)
				{
					CheckBoxList<RelayClassResultsSet> classes = new CheckBoxList<RelayClassResultsSet>(relayClassesRow, CheckBoxListStyle.SelectAllExpanded);
					if (panelNo > 0)
					{
						// A newly added panel takes its items from panel 0, because the last
						// refresh loaded items only into the lists that existed then.
						classes.Data = relayClassesAndLegNumbers[0].Data;
					}
					relayClassesAndLegNumbers.Add(classes);
				}
				relayClassesAndLegNumbers[panelNo].Visible = true;
			}
			for (int panelNo = PanelCount; panelNo < relayClassesAndLegNumbers.Count; panelNo++)
			{
				relayClassesAndLegNumbers[panelNo].Visible = false;
			}

			// With one panel the first list carries the caption itself. With several panels the
			// shared label is shown and the first list's caption is blanked. This step relies on
			// at least one panel existing.
			relayClassesLabelMultiplePanels.Visible = PanelCount > 1;
			relayClassesAndLegNumbers[0].Label = (PanelCount > 1) ? string.Empty : relayClassesLabelMultiplePanels.Text;
		}

		private void RefreshRelayClassesAndLegs() 
		{
			// Interim sets are requested only when the toggle is both visible and ticked, so a
			// tick left on a hidden toggle is ignored.
			RelayClassResultsSet[] items = RelayClassResultsSet.GetResultsSetsWithLegNumbers(DataTableCacheGet.Event, ShowInterimVisible() && showInterim.Value);
			foreach (CheckBoxList<RelayClassResultsSet> classesAndLegNumbers in relayClassesAndLegNumbers)
			{
				classesAndLegNumbers.SetDataDirect(items);
				// After the reload every item is unticked, so no panel shows anything until the
				// user chooses again.
				classesAndLegNumbers.SetAllValues(false);
			}
		}

		/// <summary>
		/// The member order fixes the column numbers and the order of the strings in every title
		/// row and value row.
		/// </summary>
		private enum Columns
		{
			Position,
			TeamNumber,
			TeamName,
			Category,
			Club,
			Country,
			LegName,
			LegTime,
			LegPosition,
			TotalTime
		}

		/// <summary>
		/// Category and Club break out to the empty string when the event defines no type for them.
		/// </summary>
		protected override string GetColumnNameForColumnSelector(int columnNo) 
		{
			switch ((Columns)columnNo)
			{
				case Columns.Position:
					return "Pos.";
				case Columns.TeamNumber:
					return "No.";
				case Columns.TeamName:
					return "Team Name";
				case Columns.Category:
				{
					if (DataTableCacheGet.Event.RelayCategoryType != null)
					{
						return DataTableCacheGet.Event.RelayCategoryType.Label;
					}
					break;
				}
				case Columns.Club:
				{
					if (DataTableCacheGet.Event.CombinedEvent.ClubType != null)
					{
						return DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
					}
					break;
				}
				case Columns.Country:
				{
					return "Country";
				}
				case Columns.LegName:
				{
					// The suffix follows the team size limits: a maximum of 1 gives "Individual
					// Name", a minimum of 1 with a maximum of 3 gives "Individual Name(s)", and a
					// minimum of 2 gives "Individual Names".
					string personsLabel = string.Empty;
					if (DataTableCacheGet.Event.CombinedEvent.MaxNumberCompetitors != 1)
					{
						if (DataTableCacheGet.Event.CombinedEvent.MinNumberCompetitors == 1)
						{
							personsLabel = "(s)";
						}
						else
						{
							personsLabel = "s";
						}
					}
					return "Individual Name" + personsLabel;
				}
				case Columns.LegTime:
					return "Leg Time";
				case Columns.LegPosition:
					return "Pos.";
				case Columns.TotalTime:
					return "Total Time";
			}
			return string.Empty;
		}

		protected override int GetDefaultWidth(int columnNo) 
		{
			switch ((Columns)columnNo)
			{
				case Columns.Position:
					return 5;
				case Columns.TeamNumber:
					return 5;
				case Columns.TeamName:
					return 19;
				case Columns.Category:
					return 19;
				case Columns.Club:
				{
					// The club width comes from the base helper for the combined event. A column
					// number outside Columns falls through to 100.
					return DefaultClubWidth(DataTableCacheGet.Event.CombinedEvent);
				}
				case Columns.Country:
				{
					return 3;
				}
				case Columns.LegName:
					return 19;
				case Columns.LegTime:
					return 9;
				case Columns.LegPosition:
					return 5;
				case Columns.TotalTime:
					return 9;
			}
			return 100;
		}

		protected override bool GetRightAlign(int columnNo) 
		{
			switch ((Columns)columnNo)
			{
				case Columns.LegTime:
				case Columns.LegPosition:
				case Columns.TotalTime:
					return true;
			}
			return false;
		}

		protected override ScoreboardParameters GetParameters
		{
			get
			{
				ScoreboardParameters parameters = base.GetParameters;
				// Country is rendered as an image, and its cell values are the flag file names
				// produced by GetResultValue.
				parameters.ImageColumns = new int[] { (int)Columns.Country };
				return parameters;
			}
		}

		/// <summary>
		/// Seven columns are always enabled. Category, Club and Country are added only when the
		/// event defines a category type or club type, or uses countries.
		/// </summary>
		protected override int[] EnabledColumns()
		{
			List<int> enabledColumns = new List<int>();
			enabledColumns.Add((int)Columns.Position);
			enabledColumns.Add((int)Columns.TeamNumber);
			enabledColumns.Add((int)Columns.TeamName);
			enabledColumns.Add((int)Columns.LegName);
			enabledColumns.Add((int)Columns.LegTime);
			enabledColumns.Add((int)Columns.LegPosition);
			enabledColumns.Add((int)Columns.TotalTime);

			Event eventObj = DataTableCacheGet.Event;
			if (eventObj.RelayCategoryType != null)
			{
				enabledColumns.Add((int)Columns.Category);
			}
			if (eventObj.CombinedEvent.ClubType != null)
			{
				enabledColumns.Add((int)Columns.Club);
			}
			if (eventObj.CombinedEvent.UseCountry)
			{
				enabledColumns.Add((int)Columns.Country);
			}

			return enabledColumns.ToArray();
		}

		protected override ScoreboardResultsSetsTransfer RefreshResults(int? topN) 
		{
			List<ScoreboardResultSet> results = new List<ScoreboardResultSet>();
			// Keyed by result set, so when the same set turns up again, on another panel or after
			// category expansion, its earlier titles and rows are reused without querying
			// RelayTeam again.
			Dictionary<RelayClassResultsSet, ScoreboardResultSet> categoryResultsDictionary = new Dictionary<RelayClassResultsSet, ScoreboardResultSet>();
			List<string> panelRelayClassNames = new List<string>();

			for (int panelNo = 0; panelNo < PanelCount; panelNo++)
			{
				List<string> selectedRelayClassNames = new List<string>();

				// Ticked sets are expanded for category results only when that checkbox is both
				// visible and ticked.
				RelayClassResultsSet[] expandedResultsSets = RelayClassResultsSet.ExpandResultsSetsForCategoryResults(relayClassesAndLegNumbers[panelNo].Value, CategoryResultsVisible() && categoryResults.Value);

				foreach (RelayClassResultsSet resultsSet in expandedResultsSets)
				{
					// Sets without interim settings are skipped: they get no table and are left
					// out of the panel caption.
					if (resultsSet.InterimResultSettings != null)
					{
						selectedRelayClassNames.Add(resultsSet.Title);

						if (categoryResultsDictionary.ContainsKey(resultsSet))
						{
							results.Add(new ScoreboardResultSet(panelNo, resultsSet.Title, categoryResultsDictionary[resultsSet].Titles, categoryResultsDictionary[resultsSet].Results));
						}
						else
						{
							List<string> titles = new List<string>();
							foreach (Columns col in Enum.GetValues(typeof(Columns)))
							{
								// The Country title is left blank because that column shows flag
								// images.
								if (col == Columns.Country)
								{
									titles.Add(string.Empty);
								}
								else
								{
									titles.Add(GetColumnNameForColumnSelector((int)col));
								}
							}
							List<string[]> values = new List<string[]>();

							ReturnValueWithErrors<RelayTeam> cachedTeamResults = RelayTeam.GetResults(
								resultsSet.RelayClass,
								resultsSet.Categories,
								topN,
								resultsSet.InterimResultSettings,
								true,
								false);

							foreach (RelayTeam teamResult in cachedTeamResults.ReturnValue)
							{
								// Both the leg entry and its stored result are looked up by the
								// leg number in the set's interim settings. Together they feed the
								// leg name, leg time and leg position columns.
								EntryEvent legResult = teamResult.GetResultForLegNumber(resultsSet.InterimResultSettings.LegNumber);
								StoredResultAt? resultAt = teamResult.GetResultAtForLegNumber(resultsSet.InterimResultSettings, resultsSet.InterimResultSettings.LegNumber);

								List<string> columns = new List<string>();
								foreach (Columns col in Enum.GetValues(typeof(Columns)))
								{
									columns.Add(GetResultValue(teamResult, resultsSet.InterimResultSettings, legResult, resultAt, col));
								}
								values.Add(columns.ToArray());
							}
							ScoreboardResultSet addResult = new ScoreboardResultSet(panelNo, resultsSet.Title, titles.ToArray(), values.ToArray());
							results.Add(addResult);
							categoryResultsDictionary.Add(resultsSet, addResult);
						}
					}
				}

				// The panel caption lists the set titles only when more than one set is shown and
				// not every item is ticked. For example, ticking 3 of 5 items gives "A, B, C",
				// while ticking all of them or a single one gives an empty caption.
				if ((selectedRelayClassNames.Count > 1) && (relayClassesAndLegNumbers[panelNo].Value.Length != relayClassesAndLegNumbers[panelNo].Count))
				{
					panelRelayClassNames.Add(string.Join(", ", selectedRelayClassNames.ToArray()));
				}
				else
				{
					panelRelayClassNames.Add(string.Empty);
				}
			}

			return new ScoreboardResultsSetsTransfer(results.ToArray(), true, panelRelayClassNames.ToArray(), false);
		}

		/// <summary>
		/// Turns one team and one column into display text. Leg columns use the entry and stored
		/// result already resolved by RefreshResults, and total columns ask the team again using
		/// the interim settings.
		/// </summary>
		private string GetResultValue(
			RelayTeam teamResult,
			RelayInterimResultSettings interimResultSettings,
			EntryEvent legResult,
			StoredResultAt? resultAt,
			Columns col)
		{

			switch (col)
			{
				case Columns.Position:
					return teamResult.Position.ToString(false);
				case Columns.TeamNumber:
					return teamResult.TeamNumber.ToString();
				case Columns.TeamName:
					return teamResult.TeamName;
				case Columns.Category:
					return teamResult.Category;
				case Columns.Club:
					return teamResult.Club;
				case Columns.Country:
					return FlagsHelper.GetFlagFilename(teamResult.Country);
				case Columns.LegName:
					return legResult.Entry.NameForDisplay;
				case Columns.LegTime:
					if (resultAt.HasValue)
					{
						// A disqualified leg shows its reason in place of a time, and a leg with
						// no stored result shows blank.
						return (resultAt.Value.Disq) ? resultAt.Value.DisqReason : teamResult.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.Value.TotalTime);
					}
					else
					{
						return string.Empty;
					}
				case Columns.LegPosition:
					// A leg position appears only for a stored leg that is not disqualified and
					// has a position.
					return (resultAt.HasValue && !resultAt.Value.Disq && legResult.Position != null) ? legResult.Position.ToString() : string.Empty;
				case Columns.TotalTime:
					// Any team status other than ok is shown by its enum name in place of the
					// total time.
					if (teamResult.GetTeamStatus(interimResultSettings) != RelayTeam.Status.ok)
					{
						return teamResult.GetTeamStatus(interimResultSettings).ToString();
					}
					else
					{
						return (teamResult.GetResultTime(interimResultSettings).HasValue) ? teamResult.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, teamResult.GetResultTime(interimResultSettings)) : string.Empty;
					}
			}
			return string.Empty;
		}
	}
}
