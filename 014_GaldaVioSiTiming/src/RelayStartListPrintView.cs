/*
 * Prints a relay start list with one group per relay class of the current event and, optionally, a
 * page break after each class. The view adds a checkbox and then passes its value, together with
 * the event, into a print job. The job's groups list every team in the class that has a name,
 * showing number, name, members and, depending on the event, category, club and country. Each
 * group decides its columns by comparing column numbers with the Column objects it created.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using RalteRel = GaldaVio.SiTiming.SiTiming;
using RalteRelDatabase = GaldaVio.SiTimingBase.SiTimingDatabase;
using RalteRelPrintJobEvent = GaldaVio.SiTimingBase.SiTimingPrintJobEvent;

namespace GaldaVio.SiTiming
{
	public class RelayStartListPrintView : PrintViewBase<RalteRel, RalteRelDatabase, DataTableCacheGetEvent>
	{
		public RelayStartListPrintView(RalteRel application, View parentView)
			: base(application, parentView, "Relay Start List")
		{
		}

		private CheckBox newPagePerClass;

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			// The checkbox is created only in DelayedBuild, so Print relies on that build having
			// run first.
			newPagePerClass = new CheckBox(this);
			newPagePerClass.Text = "New page per class?";
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();

			// Non-relay events cannot open this view.
			if (!DataTableCacheGet.Event.IsRelay)
			{
				canShow = false;
			}

			return canShow;
		}

		// print

		protected override PrintJobBase Print(PrintJobParameters printJobParameters)
		{
			// The checkbox value is read once, when printing starts, and copied into the job.
			return new RelayStartListPrint(Application, printJobParameters, DataTableCacheGet.Event, newPagePerClass.Value);
		}

		private class RelayStartListPrint : RalteRelPrintJobEvent
		{
			private bool newPagePerClass;

			public RelayStartListPrint(
				Application application,
				PrintJobParameters printJobParameters,
				Event eventObj,
				bool newPagePerClass)
				: base(
					application,
					printJobParameters,
					eventObj)
			{
				this.newPagePerClass = newPagePerClass;
			}

			protected override string[] Titles
			{
				get
				{
					// The base titles are kept, and this report's name is added as the last line.
					return new List<string>(base.Titles) { "Relay Start List" }.ToArray();
				}
			}

			/// <summary>
			/// The page break after each class group follows the checkbox value captured by the
			/// constructor.
			/// </summary>
			protected override bool NewPageAfterEachGroup
			{
				get
				{
					return newPagePerClass;
				}
			}

			protected override Group[] Groups
			{
				get
				{
					List<StartListPrintGroup> groups = new List<StartListPrintGroup>();

					// Groups are produced in the order GetClassesForEvent returns the classes.
					RelayClass[] relayClasses = RelayClass.GetClassesForEvent(eventObj);
					foreach (RelayClass relayClass in relayClasses)
					{
						groups.Add(new StartListPrintGroup(this, relayClass));
					}

					return groups.ToArray();
				}
			}

			private class StartListPrintGroup : StandardFormatGroup<RelayStartListPrint>
			{
				private RelayClass relayClass;

				private Column TeamNumber { get; set; }
				private Column TeamName { get; set; }
				private Column Category { get; set; }
				private Column Club { get; set; }
				private Column Country { get; set; }
				private Column Names { get; set; }

				public StartListPrintGroup(RelayStartListPrint printJob, RelayClass relayClass)
					: base(printJob, relayClass.Name)
				{
					this.relayClass = relayClass;

					// The Column objects are created in a fixed order, and ColumnApplies,
					// ColumnTitle and ColumnValue identify each column by comparing against its
					// Number.
					TeamNumber = new Column(columns);
					TeamName = new Column(columns);
					Category = new Column(columns);
					Club = new Column(columns);
					Country = new Column(columns);
					Names = new Column(columns);
				}

				public override Item[][] Titles
				{
					get
					{
						List<Item[]> titles = new List<Item[]>(base.Titles);
						// A start time line is added under the base titles only for a class with a
						// mass start time, formatted as a time of day.
						if (relayClass.MassStartTime != null)
						{
							titles.Add(Item.CreateFullWidthText(PrintJob.GridFont, "Start Time: " + relayClass.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, relayClass.MassStartTime.Value, false), Alignment.Left, false));
						}
						return titles.ToArray();
					}
				}

				protected override GroupRow[] Rows
				{
					get
					{
						List<StartListPrintGroupRow> rows = new List<StartListPrintGroupRow>();

						RelayTeam[] relayTeams = RelayTeam.GetTeamsInClass(relayClass);
						foreach (RelayTeam relayTeam in relayTeams)
						{
							// Teams with a null or empty name are left out of the printed list.
							if (!string.IsNullOrEmpty(relayTeam.TeamName))
							{
								rows.Add(new StartListPrintGroupRow(this, relayTeam));
							}
						}

						return rows.ToArray();
					}
				}

				/// <summary>
				/// Team number, name and member names always print. Category, club and country
				/// depend on the event, and any other column number is excluded.
				/// </summary>
				protected override bool ColumnApplies(int columnNo)
				{
					if (columnNo == TeamNumber.Number)
					{
						return true;
					}
					if (columnNo == TeamName.Number)
					{
						return true;
					}
					if (columnNo == Category.Number)
					{
						return base.PrintJob.eventObj.RelayCategoryType != null;
					}
					if (columnNo == Club.Number)
					{
						return base.PrintJob.eventObj.CombinedEvent.ClubType != null;
					}
					if (columnNo == Country.Number)
					{
						return base.PrintJob.eventObj.CombinedEvent.UseCountry;
					}
					if (columnNo == Names.Number)
					{
						return true;
					}
					return false;
				}

				protected override Alignment ColumnAlign(int columnNo)
				{
					return Alignment.Left;
				}

				protected override string ColumnTitle(int columnNo)
				{
					if (columnNo == TeamNumber.Number)
					{
						return "No.";
					}
					if (columnNo == TeamName.Number)
					{
						return "Team Name";
					}
					if (columnNo == Category.Number)
					{
						// With no category type the title is empty, and ColumnApplies already
						// excludes the column in that case.
						return (base.PrintJob.eventObj.RelayCategoryType != null) ? base.PrintJob.eventObj.RelayCategoryType.Label : string.Empty;
					}
					if (columnNo == Club.Number)
					{
						return (base.PrintJob.eventObj.CombinedEvent.ClubType != null) ? base.PrintJob.eventObj.CombinedEvent.ClubType.Label : string.Empty;
					}
					if (columnNo == Country.Number)
					{
						return "Country";
					}
					if (columnNo == Names.Number)
					{
						return "Team Members";
					}
					return string.Empty;
				}

				private class StartListPrintGroupRow : PrintReportBase.Group<RelayStartListPrint>.GroupRow<StartListPrintGroup>
				{
					private RelayTeam relayTeam;

					public StartListPrintGroupRow(StartListPrintGroup group, RelayTeam relayTeam)
						: base(group)
					{
						this.relayTeam = relayTeam;
					}

					/// <summary>
					/// Matches the column number against the owning group's Column objects. Country
					/// prints as stored text, and the members are joined with ", ".
					/// </summary>
					public override string ColumnValue(int columnNo)
					{
						if (columnNo == Group.TeamNumber.Number)
						{
							return relayTeam.TeamNumber.ToString();
						}
						if (columnNo == Group.TeamName.Number)
						{
							return relayTeam.TeamName;
						}
						if (columnNo == Group.Category.Number)
						{
							return relayTeam.Category;
						}
						if (columnNo == Group.Club.Number)
						{
							return relayTeam.Club;
						}
						if (columnNo == Group.Country.Number)
						{
							return relayTeam.Country;
						}
						if (columnNo == Group.Names.Number)
						{
							return string.Join(", ", relayTeam.EntryMasterNames);
						}
						return string.Empty;
					}
				}
			}
		}
	}
}
