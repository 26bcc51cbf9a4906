/*
 * Prints the relay teams of an event grouped by club, one page per club. The view builds a club
 * filter from the distinct, non-empty club names of all teams, sorted, with an "<All>" entry that
 * has a null value. Print turns the selection into a list of clubs for the nested print job, which
 * makes one group per club. Each group lists that club's named teams with number, name and
 * members, plus class and category columns only when they apply.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
	public class RelayClubListPrintView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> {
		private string[] allClubs;
		private DropDownList<string> clubFilter;

		public RelayClubListPrintView(SiTiming application, View parentView) : base(application, parentView, "Club Team List") {
		}

		protected override void DelayedBuild() {
			base.DelayedBuild();
			this.clubFilter = new DropDownList<string>(this);
			this.clubFilter.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.clubFilter.Required = true;
		}

		/// <summary>
		/// The view is offered only for relay events that have a club type. OpenViewShowData reads
		/// ClubType.Label, so this check must stay in step with it.
		/// </summary>
		protected override bool CanShowView() {
			bool success = base.CanShowView();
			Event eventObj = this.DataTableCacheGet.Event;
			if (!eventObj.IsRelay) {
				success = false;
			}
			if (eventObj.CombinedEvent.ClubType == null) {
				success = false;
			}
			return success;
		}

		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			Event eventObj = this.DataTableCacheGet.Event;
			this.clubFilter.Label = eventObj.CombinedEvent.ClubType.Label;

			// This local list hides the field of the same name. Contains keeps each club once, and
			// blank club names are skipped.
			List<string> allClubs = new List<string>();
			foreach (RelayTeam relayTeam in RelayTeam.GetAllTeams(eventObj)) {
				if (!string.IsNullOrEmpty(relayTeam.Club)) {
					if (!allClubs.Contains(relayTeam.Club)) {
						allClubs.Add(relayTeam.Club);
					}
				}
			}
			this.allClubs = allClubs.ToArray();
			// Sorting uses the default string comparer, so clubs appear in current-culture order
			// both in the filter and in the printed "<All>" run.
			Array.Sort(this.allClubs);

			List<DropDownList<string>.DropDownListData> data = new List<DropDownList<string>.DropDownListData>();
			// The "<All>" entry has a null value, which Print reads as a request for every club.
			data.Add(new DropDownList<string>.DropDownListData("<All>", null));
			foreach (string club in this.allClubs) {
				data.Add(new DropDownList<string>.DropDownListData(club));
			}
			this.clubFilter.Data = data.ToArray();
		}

		protected override PrintJobBase Print(PrintJobParameters printJobParameters) {
			string[] selectedClubs;
			// A null selection prints every club gathered by the last OpenViewShowData, in sorted
			// order.
			if (this.clubFilter.Value != null) {
				selectedClubs = new string[] { this.clubFilter.Value };
			} else {
				selectedClubs = this.allClubs;
			}

			return new RelayClubListPrint(this.Application, printJobParameters, this.DataTableCacheGet.Event, selectedClubs);
		}

		private class RelayClubListPrint : SiTimingPrintJobEvent {
			private string[] clubs;

			public RelayClubListPrint(Application application, PrintJobParameters printJobParameters, Event eventObj, string[] clubs)
				: base(application, printJobParameters, eventObj) {
				this.clubs = clubs;
			}

			protected override string[] Titles {
				get {
					return new List<string>(base.Titles) {
						"Club Team List"
					}.ToArray();
				}
			}

			protected override bool NewPageAfterEachGroup {
				get {
					return true;
				}
			}

			protected override PrintReportBase.Group[] Groups {
				get {
					RelayClass[] classes = RelayClass.GetClassesForEvent(this.eventObj);
					// The class column is printed only when the event has more than one relay
					// class.
					bool printClassName = classes.Length > 1;

					// This is the highest leg count over all classes; for example, classes with 3
					// and 4 legs give 4. It is passed to every group.
					int maxLegs = 0;
					foreach (RelayClass relayClass in classes) {
						maxLegs = Math.Max(maxLegs, relayClass.NumLegs);
					}
				
					List<ClubListPrintGroup> groups = new List<ClubListPrintGroup>();
					foreach (string club in this.clubs) {
						groups.Add(new ClubListPrintGroup(this, club, printClassName, maxLegs));
					}
					return groups.ToArray();
				}
			}

			/// <summary>
			/// A group's heading is its club name, and NewPageAfterEachGroup puts each club on its
			/// own page.
			/// </summary>
			private class ClubListPrintGroup : StandardFormatPrintJob.StandardFormatGroup<RelayClubListPrint> {
				private string club;
				private bool printClassName;
				private int maxLegs;

				private Column RelayClass { get; set; }
				private Column Category { get; set; }
				private Column TeamNumber { get; set; }
				private Column TeamName { get; set; }
				private Column Names { get; set; }

				public ClubListPrintGroup(RelayClubListPrint printJob, string club, bool printClassName, int maxLegs)
					: base(printJob, club) {
					this.club = club;
					this.printClassName = printClassName;
					this.maxLegs = maxLegs;

					this.RelayClass = new Column(this.columns);
					this.Category = new Column(this.columns);
					this.TeamNumber = new Column(this.columns);
					this.TeamName = new Column(this.columns);
					this.Names = new Column(this.columns);
				}

				protected override GroupRow[] Rows {
					get {
						List<ClubListPrintGroupRow> rows = new List<ClubListPrintGroupRow>();
						// Teams without a team name are left out of the club's list.
						foreach (RelayTeam relayTeam in RelayTeam.GetTeamsByClub(this.PrintJob.eventObj, this.club, true)) {
							if (!string.IsNullOrEmpty(relayTeam.TeamName)) {
								rows.Add(new ClubListPrintGroupRow(this, relayTeam));
							}
						}
						return rows.ToArray();
					}
				}

				/// <summary>
				/// Category appears only when the event defines a relay category type, and an
				/// unknown column number is never printed.
				/// </summary>
				protected override bool ColumnApplies(int colNo) {
					if (colNo == this.RelayClass.Number) {
						return this.printClassName;
					} else if (colNo == this.Category.Number) {
						return this.PrintJob.eventObj.RelayCategoryType != null;
					} else if (colNo == this.TeamNumber.Number) {
						return true;
					} else if (colNo == this.TeamName.Number) {
						return true;
					} else if (colNo == this.Names.Number) {
						return true;
					}
					return false;
				}

				protected override Alignment ColumnAlign(int columnNo) {
					return Alignment.Left;
				}

				protected override string ColumnTitle(int columnNo) {
					if (columnNo == this.RelayClass.Number) {
						return "Class";
					} else if (columnNo == this.Category.Number) {
						if (this.PrintJob.eventObj.RelayCategoryType != null) {
							return this.PrintJob.eventObj.RelayCategoryType.Label;
						}
						return string.Empty;
					} else if (columnNo == this.TeamNumber.Number) {
						return "No.";
					} else if (columnNo == this.TeamName.Number) {
						return "Team Name";
					} else if (columnNo == this.Names.Number) {
						return "Team Members";
					}
					return string.Empty;
				}

				private class ClubListPrintGroupRow : GroupRow<ClubListPrintGroup> {
					RelayTeam relayTeam;

					public ClubListPrintGroupRow(ClubListPrintGroup group, RelayTeam relayTeam)
						: base(group) {
						this.relayTeam = relayTeam;
					}

					public override string ColumnValue(int colNo) {
						if (colNo == this.Group.RelayClass.Number) {
							return this.relayTeam.RelayClass.Name;
						} else if (colNo == this.Group.Category.Number) {
							return this.relayTeam.Category;
						} else if (colNo == this.Group.TeamNumber.Number) {
							return this.relayTeam.TeamNumber.ToString();
						} else if (colNo == this.Group.TeamName.Number) {
							return this.relayTeam.TeamName;
						} else if (colNo == this.Group.Names.Number) {
							// Each member is shown as the display name followed by the card
							// numbers joined by "/", and members are separated by ", ". For
							// example, one member with cards 123 and 456 gives "Name [123/456]".
							return CommonFunctions.GenericJoin(", ", this.relayTeam.AllEntryEvents, (entryEvent) => {
								return entryEvent.Entry.NameForDisplay + " [" + string.Join("/", entryEvent.CardNumbersForDisplay) + "]";
							});
						}
						return string.Empty;
					}
				}
			}
		}
	}
}
