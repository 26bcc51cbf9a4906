/*
 * This view watches card downloads for the teams of one class whose course has a team result
 * sheet, shows them in a sortable grid, and can print a team's splits. CreateExtraConnectControls
 * creates the class list and control master selector, and DelayedBuild creates the other controls;
 * OpenViewShowData, CheckForData and RefreshTeams use both sets. Each card read goes through
 * SaveDownload, which saves it in a database transaction, links it to a card, may print, and then
 * refreshes the grid. The entries cache, the highlighted team ID and the lazily built sorters are
 * shared by these methods, and OpenViewShowData resets all of them.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GaldaVio.SiTiming
{
	public class DownloadMonitor : DownloadViewBase<SiTiming>, ILicenceRestrictedView, IEventInProgressView
	{
		/// <summary>
		/// ID of the team whose card SaveDownload last stored for the selected class; RefreshTeams
		/// gives that row CurrentTeamDownloadColour, and Guid.Empty, set on open, highlights no
		/// row.
		/// </summary>
		private Guid entryIdLastDownloadFor;

		private static readonly Color CurrentTeamDownloadColour = Color.FromArgb(192, 192, 255);

		/// <summary>
		/// Cached rows for the selected class; RefreshTeams(true) reloads them all from the class,
		/// while UpdateCache replaces a single team's row after a download or manual print.
		/// </summary>
		private List<DownloadMonitor.DownloadMonitorEntry> entries = new List<DownloadMonitor.DownloadMonitorEntry>();

		private GaldaVio.WinBase.DropDownList<GaldaVio.SiTimingBase.Class> classObj;

		private ControlMasterHardwareSelector downloadControlMaster;

		private TextBoxBrowsePrinter printer;

		private CheckBox printAutomatically;

		private DataLabel elapsedTime;

		private DataLabel remainingTime;

		private DataLabel outstandingTeams;

		private DataLabel downloadedTeams;

		private DataLabel unidentified;

		private DropDownList<DownloadMonitor.DownloadMonitorSortOrder> sortOrder;

		private CheckBox showNonRunners;

		private Grid<DownloadMonitor.DownloadMonitorEntry> teams;

		/// <summary>
		/// The three sorters are built on first use from the current Event and set back to null in
		/// OpenViewShowData, so they are rebuilt for whichever event is open next.
		/// </summary>
		private GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter lastDownloadSorter;

		private GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter nameSorter;

		private GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter raceNumberSorter;

		private GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter LastDownloadSorter
		{
			get
			{
                if (lastDownloadSorter == null)
                {
                    lastDownloadSorter = new GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter(DataTableCacheGet<GaldaVio.SiTimingBase.Event>(), new GaldaVio.SiTimingBase.EntryEvent.SortOrder[] { GaldaVio.SiTimingBase.EntryEvent.SortOrder.LastDownload });
                }
				return this.lastDownloadSorter;
			}
		}

		private GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter NameSorter
		{
			get
			{
                if (nameSorter == null)
                {
                    // Sorts by ResultOrder only; CompareDownloadMonitorEntry uses this sorter for
                    // the TeamName choice.
                    nameSorter = new GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter(this.DataTableCacheGet<GaldaVio.SiTimingBase.Event>(), new GaldaVio.SiTimingBase.EntryEvent.SortOrder[] { GaldaVio.SiTimingBase.EntryEvent.SortOrder.ResultOrder });
                }
				return this.nameSorter;
			}
		}

		private GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter RaceNumberSorter
		{
			get
			{
                if (raceNumberSorter == null)
                {
                    // Bib number first with start time as tie-break when the race number type uses
                    // the entry event bib; with no race number type, or one that does not, start
                    // time is the only key.
                    if (DataTableCacheGet<GaldaVio.SiTimingBase.Event>().RaceNumberType != null && DataTableCacheGet<GaldaVio.SiTimingBase.Event>().RaceNumberType.UseEntryEventBibNumber)
                    {
                        raceNumberSorter = new GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter(DataTableCacheGet<GaldaVio.SiTimingBase.Event>(), new GaldaVio.SiTimingBase.EntryEvent.SortOrder[]
                            {
					        GaldaVio.SiTimingBase.EntryEvent.SortOrder.BibNo,
					        GaldaVio.SiTimingBase.EntryEvent.SortOrder.StartTime
				        });
                    }
                    else
                    {
                        raceNumberSorter = new GaldaVio.SiTimingBase.EntryEvent.EntryEventSorter(DataTableCacheGet<GaldaVio.SiTimingBase.Event>(), new GaldaVio.SiTimingBase.EntryEvent.SortOrder[]
                            {
					        GaldaVio.SiTimingBase.EntryEvent.SortOrder.StartTime
				        });
                    }
                }
				return this.raceNumberSorter;
			}
		}

		/// <summary>
		/// Nothing is set up here; controls are made in DelayedBuild and
		/// CreateExtraConnectControls, and data is loaded in OpenViewShowData.
		/// </summary>
		public DownloadMonitor(SiTiming application, View parentView) : base(application, parentView, false, false, false)
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			// Panels are added in this order: printer row, status row, unidentified-cards label,
			// sort row, then the grid.
			LayoutPanel printPanel = new LayoutPanel(this, true);
			this.printer = new TextBoxBrowsePrinter(printPanel, "DefaultPrinter");
			this.printAutomatically = new CheckBox(printPanel);
			this.printAutomatically.Text = "Print Automatically on Download?";

			LayoutPanel statusPanel = new LayoutPanel(this, true);
			this.elapsedTime = new DataLabel(statusPanel);
			this.remainingTime = new DataLabel(statusPanel);
			this.outstandingTeams = new DataLabel(statusPanel);
			this.downloadedTeams = new DataLabel(statusPanel);

			this.unidentified = new DataLabel(this);
			this.unidentified.SetFont(GaldaVio.WinBase.Label.FontType.Title, Color.Red);
			// Stays hidden until RefreshTeams finds unidentified downloads to list.
			this.unidentified.Visible = false;

			LayoutPanel sortPanel = new LayoutPanel(this, true);
			this.sortOrder = new DropDownList<DownloadMonitor.DownloadMonitorSortOrder>(sortPanel);
			this.sortOrder.BlankMode = GaldaVio.WinBase.DropDownListBlankMode.AddBlankOption;
			this.sortOrder.SetDataDirect((DownloadMonitor.DownloadMonitorSortOrder[])Enum.GetValues(typeof(DownloadMonitor.DownloadMonitorSortOrder)));
			// A new sort order only re-sorts the cached entries through RefreshTeams(false),
			// without reading the database again.
			this.sortOrder.ChangeDelegate = new TextBoxBrowse.ChangeValueDelegate(this.SortOrderChange);
			this.showNonRunners = new CheckBox(sortPanel);
			this.showNonRunners.Text = "Show Non-Runners";
			GaldaVio.WinBase.Button refreshButton = new GaldaVio.WinBase.Button(sortPanel);
			refreshButton.Text = "Refresh";
			refreshButton.SetImage("Refresh.gif");
			// Refresh reloads the class's entries from the data layer, unlike a sort change.
			refreshButton.ClickDelegate = new GaldaVio.WinBase.Button.ButtonClickDelegate(() => {
                this.RefreshTeams(true);
            });

			// Seven columns; the widths and titles follow the same order in which RefreshTeams
			// fills each row's text array.
			this.teams = new Grid<DownloadMonitor.DownloadMonitorEntry>(this, 7);
			this.teams.setColumnWidths(new int[] { 60, 250, 100, 50, 50, 50, 200 });
			this.teams.SetTitles(new string[] { "Team No.", "Team Name", "Last Download", "Count Stopped", "Cards Issued", "Max Punches", "Cards not Stopped" });
			this.teams.DrillDownImage = "Print.gif";
			// The drill-down button on each row prints that team through PrintTeamManual.
			this.teams.DrillDownDelegate = new Grid<DownloadMonitor.DownloadMonitorEntry>.GridDrillDownDelegate(this.PrintTeamManual);
		}

		protected override SerialPortReaderViewBase<SiTiming>.ConnectionControl[] CreateExtraConnectControls()
		{
			// The base controls come first; the class list and the control master selector are
			// appended after them.
			List<GaldaVio.WinBase.SerialPortReaderViewBase<SiTiming>.ConnectionControl> connectionControls = new List<GaldaVio.WinBase.SerialPortReaderViewBase<SiTiming>.ConnectionControl>(base.CreateExtraConnectControls());

			LayoutPanel layoutPanel = new LayoutPanel(this, true);
			GaldaVio.WinBase.DropDownList<GaldaVio.SiTimingBase.Class> dropDownList = new GaldaVio.WinBase.DropDownList<GaldaVio.SiTimingBase.Class>(layoutPanel);
            this.classObj = dropDownList;
            classObj.ChangeDelegate = new GaldaVio.WinBase.TextBoxBrowse.ChangeValueDelegate(this.ChangeClass);
			connectionControls.Add(new GaldaVio.WinBase.SerialPortReaderViewBase<SiTiming>.ConnectionControl(classObj, 1, new GaldaVio.WinBase.SerialPortReaderViewBase<SiTiming>.ConnectionControl.ConnectionControlVisibleDelegate(() => {
                // The class list is hidden when exactly one class exists; that class is still
                // picked, since no blank option is then offered.
                return this.classObj.Data.Length != 1;
            })));
            // The selected control master decides the allowed station config and the switch-off
            // setting.
            this.downloadControlMaster = new ControlMasterHardwareSelector(layoutPanel);
            connectionControls.Add(this.downloadControlMaster.ToConnectionControl());


            return connectionControls.ToArray();
		}

		/// <summary>
		/// Keeps the event's classes whose course has TeamResultSheetApplies; CanShowView hides the
		/// view when none exist, and OpenViewShowData fills the class list from the same result.
		/// </summary>
		private GaldaVio.SiTimingBase.Class[] GetTeamResultSheetClasses()
		{
			List<GaldaVio.SiTimingBase.Class> classes = new List<GaldaVio.SiTimingBase.Class>();
			GaldaVio.SiTimingBase.Class[] classesForEvent = GaldaVio.SiTimingBase.Class.GetClassesForEvent(this.DataTableCacheGet<GaldaVio.SiTimingBase.Event>());
			for (int i = 0; i < classesForEvent.Length; i++)
			{
				GaldaVio.SiTimingBase.Class class1 = classesForEvent[i];
				if (class1.Course.TeamResultSheetApplies)
				{
					classes.Add(class1);
				}
			}
			return classes.ToArray();
		}

		protected override bool CanShowView()
		{
			bool canShowView = base.CanShowView();
			GaldaVio.SiTimingBase.Event @event = this.DataTableCacheGet<GaldaVio.SiTimingBase.Event>();
			// The view is also hidden when the event has no downloads or its control master RDO
			// status is NrdOnline, whatever the base class decided.
			if (@event.NumberDownloads == GaldaVio.SiTimingBase.NumberDownloads.None || @event.GetControlMasterRdoStatus() == GaldaVio.SiTimingBase.ControlMasterRdoStatus.NrdOnline)
			{
				canShowView = false;
			}
			if (this.GetTeamResultSheetClasses().Length == 0)
			{
				canShowView = false;
			}
			return canShowView;
		}

		private void ChangeClass()
		{
			this.RefreshTeams(true);
		}

		/// <summary>
		/// Fills the elapsed and remaining labels from the first Mass entry in the start control's
		/// time precedence; with no class chosen, no start control or no Mass entry, both values
		/// stay null.
		/// </summary>
		protected override void CheckForData()
		{
			base.CheckForData();
			GaldaVio.SiTimingBase.Event @try = this.DataTableCacheGet<GaldaVio.SiTimingBase.Event>();
            TimeSpan? nullable = null;
            TimeSpan? nullable2 = null;
			if (classObj.Value != null)
			{
				CourseControl startControl = this.classObj.Value.Course.OnlyVariant.StartControl;
				if (startControl != null)
				{
					CourseControlCheckingConfig.CourseControlTimePrecedence[] timePrecedence = startControl.TimePrecedence;
					for (int i = 0; i < timePrecedence.Length; i++)
					{
						CourseControlCheckingConfig.CourseControlTimePrecedence courseControlTimePrecedence = timePrecedence[i];
						if (courseControlTimePrecedence.Source == GaldaVio.SiTimingBase.TimePrecedence.Mass)
						{
							TimeSpan? nullable3 = courseControlTimePrecedence.MassStartTime;
							// A Mass entry without a start time shows an error on every call and
							// leaves both values null.
							if (!nullable3.HasValue)
							{
                                Application.ShowError("No stage start time!");
								break;
							}
                            DateTime now = DateTime.Now;
                            // The current time is cut to whole seconds and the event Date is
                            // subtracted. Example: Date at midnight, now 10:45:30.7, mass start
                            // 10:00 gives elapsed 0:45:30; with a 3:00 time limit, remaining is
                            // 10:00 + 3:00 − 10:45:30 = 2:14:30.
                            TimeSpan timeSpan = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second) - @try.Date;
							nullable3 = courseControlTimePrecedence.MassStartTime;
							nullable = new TimeSpan?(timeSpan - nullable3.Value);
                            TimeSpan? nullable4 = null;
							// A course time limit wins over RalriTroSettings.Close; with neither
							// present, only elapsed time gets a value.
							if (this.classObj.Value.Course.ComplexScoringConfig.CourseTimeLimitSettings != null)
							{
								nullable4 = new TimeSpan?(this.classObj.Value.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit);
							}
							else
							{
								if (this.classObj.Value.Course.ComplexScoringConfig.RalriTroSettings != null)
								{
									nullable4 = new TimeSpan?(this.classObj.Value.Course.ComplexScoringConfig.RalriTroSettings.Close);
								}
							}
							if (!nullable4.HasValue)
							{
								break;
							}
							nullable3 = courseControlTimePrecedence.MassStartTime;
                            nullable2 = new TimeSpan?(nullable3.Value + nullable4.Value - timeSpan);
							// Every path inside a Mass entry leaves the loop, so later Mass
							// entries are never used.
							break;
						}
					}
				}
			}
			this.elapsedTime.Text = "Elapsed: " + @try.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Standard, nullable);
            this.remainingTime.Text = "Remaining: " + @try.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Standard, nullable2);
		}

		private int CompareDownloadMonitorEntry(DownloadMonitor.DownloadMonitorEntry x, DownloadMonitor.DownloadMonitorEntry y)
		{
			// CountStopped sorts ascending; MaxPunches is negated to sort descending, so with 5
			// and 3 punches the result is −1 and the team with 5 comes first.
			switch (this.sortOrder.Value)
			{
				case DownloadMonitor.DownloadMonitorSortOrder.LastDownload:
				{
					return this.LastDownloadSorter.Compare(x.EntryEvent, y.EntryEvent);
				}
				case DownloadMonitor.DownloadMonitorSortOrder.CountStopped:
				{
					return x.StoppedCount.CompareTo(y.StoppedCount);
				}
				case DownloadMonitor.DownloadMonitorSortOrder.MaxPunches:
				{
					return -x.MaxControlPunches.CompareTo(y.MaxControlPunches);
				}
				case DownloadMonitor.DownloadMonitorSortOrder.TeamNumber:
				{
					return this.RaceNumberSorter.Compare(x.EntryEvent, y.EntryEvent);
				}
				case DownloadMonitor.DownloadMonitorSortOrder.TeamName:
				{
					return this.NameSorter.Compare(x.EntryEvent, y.EntryEvent);
				}
			}
			// A value matching no case, such as a blank sort choice, gives 0, leaving the order to
			// Array.Sort.
			return 0;
		}

		protected override StationConfigCourse[] GetAllowedStationConfig()
		{
			// With no control master chosen the base download config is used; otherwise only the
			// chosen master's stations in Control mode are allowed.
			if (this.downloadControlMaster.Value == null)
			{
				return SerialPortReaderViewBase<SiTiming>.GetAllowedDownloadConfig(false);
			}
			return SerialPortReaderViewBase<SiTiming>.FilterAllowedConfig(this.downloadControlMaster.Value.Stations, new StationMode[] { StationMode.Control });
		}

		public override string GetName()
		{
			return "Download Monitor";
		}

		public GaldaVio.Base.LicenceDetails.Products LicenceProductRequired()
		{
			return GaldaVio.Base.LicenceDetails.Products.MassStart;
		}

		protected override void OpenViewShowData()
		{
			// The class list is filled before base.OpenViewShowData runs.
			List<GaldaVio.WinBase.DropDownList<GaldaVio.SiTimingBase.Class>.DropDownListData> dropDownListDatas = new List<GaldaVio.WinBase.DropDownList<GaldaVio.SiTimingBase.Class>.DropDownListData>();
			GaldaVio.SiTimingBase.Class[] teamResultSheetClasses = this.GetTeamResultSheetClasses();
			for (int i = 0; i < teamResultSheetClasses.Length; i++)
			{
				GaldaVio.SiTimingBase.Class class1 = teamResultSheetClasses[i];
				dropDownListDatas.Add(new GaldaVio.WinBase.DropDownList<GaldaVio.SiTimingBase.Class>.DropDownListData(class1.Name, class1));
			}
			if (dropDownListDatas.Count == 0)
			{
                // The error does not stop the open; with an empty list classObj has no value, so
                // RefreshTeams clears the grid.
                Application.ShowError( "No classes with Complex Scoring course with Team Result Sheet have been found.");
			}
			// With one class no blank option is offered, so that class is picked; with several,
			// the first is picked.
			this.classObj.BlankMode = dropDownListDatas.Count == 1 ? GaldaVio.WinBase.DropDownListBlankMode.ClearButNoBlankOption : GaldaVio.WinBase.DropDownListBlankMode.PickFirstOnClear;
			this.classObj.Data = dropDownListDatas.ToArray();
			base.OpenViewShowData();
			// Highlight and sorters are reset here because the sorters keep the Event they were
			// built with.
			this.entryIdLastDownloadFor = Guid.Empty;
            this.lastDownloadSorter = null;
            this.raceNumberSorter = null;
            this.nameSorter = null;
			// Automatic printing is switched on again each time the view opens.
			this.printAutomatically.Value = true;
			// The default sort is team number when the event has a race number type, and team name
			// otherwise.
			if (this.DataTableCacheGet<GaldaVio.SiTimingBase.Event>().RaceNumberType != null)
			{
				this.sortOrder.Value = DownloadMonitor.DownloadMonitorSortOrder.TeamNumber;
			}
			else
			{
				this.sortOrder.Value = DownloadMonitor.DownloadMonitorSortOrder.TeamName;
			}
            this.downloadControlMaster.Configure(this, new StationMode[] { StationMode.Control }, null, false, false);
            // Changing the control master re-applies its StopControl setting through
            // SetDefaultSwitchOffSiac.
            this.downloadControlMaster.ChangeControlMaster = new TextBoxBrowse.ChangeValueDelegate(this.ChangeDownloadControlMaster);
			this.SetDefaultSwitchOffSiac();
			this.RefreshTeams(true);
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			// Once the reader port opens, the grid switches to last-download order, so the latest
			// teams are easy to find while reading.
			this.sortOrder.Value = DownloadMonitor.DownloadMonitorSortOrder.LastDownload;
			base.PortOpened(masterConfig);
		}

		private void ChangeDownloadControlMaster()
		{
			this.SetDefaultSwitchOffSiac();
		}

		/// <summary>
		/// Passes the selected master's StopControl to the base, or false when no master is
		/// selected.
		/// </summary>
		private void SetDefaultSwitchOffSiac()
		{
			bool stopControl;
			if (this.downloadControlMaster.Value != null)
			{
				stopControl = this.downloadControlMaster.Value.StopControl;
			}
			else
			{
				stopControl = false;
			}
			base.SetSwitchOffSiac(stopControl);
		}

		private void SortOrderChange()
		{
			this.RefreshTeams(false);
		}

		private void PrintTeamManual(DownloadMonitor.DownloadMonitorEntry entry)
		{
			// The team is read again by ID instead of using the grid's object, so its row in the
			// cache is rebuilt from current data before printing.
			GaldaVio.SiTimingBase.EntryEvent byId = GaldaVio.SiTimingBase.EntryEvent.GetById(this.DataTableCacheGet<GaldaVio.SiTimingBase.Event>(), entry.EntryEvent.ID);
			this.UpdateCache(byId);
            // Prints only when CanCalcResult(true) holds; otherwise the user is told there is no
            // result.
            if (byId.CanCalcResult(true))
            {
                Print(byId);
            }
            else
            {
                Application.ShowMessage("This team has no result to print.");
            }
		}

		private void Print(GaldaVio.SiTimingBase.EntryEvent entry)
		{
			// With no printer chosen an error is shown and nothing prints.
			if (this.printer.Value == null)
			{
				Application.ShowError("Please select a printer");
				return;
			}
			try
			{
				PrintSplits.PrintSplitsPrinter(this.Application, this.printer.Value, entry, null, null);
			}
			catch (Exception exception)
			{
				// Print failures are only logged, so a failed automatic print does not stop the
				// rest of SaveDownload.
				this.Application.LogException(exception);
			}
		}

		protected override void SaveDownload(DownloadData waitingDownload)
		{
			// The cache is refreshed first so that DownloadedBefore sees downloads saved since the
			// last read.
			this.DataTableCacheRefresh();
			if (GaldaVio.SiTimingBase.Download.DownloadedBefore(this.DataTableCacheGet<GaldaVio.SiTimingBase.Event>(), this.downloadControlMaster.Value, waitingDownload) != null)
			{
                // A card already downloaded is acknowledged to the reader but saved again, and the
                // grid is not refreshed.
                Application.ShowError( string.Concat(waitingDownload.CardNumber.ToString(), " has already been downloaded."));
				this.Reader.RequestAcknowledge();
			}
			else
			{
				// Both locals are written inside the delegates; flag becomes true only when the
				// delegate that acknowledges the reader runs, and all follow-up work depends on
				// it.
				GaldaVio.SiTimingBase.SiCardDownload sICardDownload = null;
				bool flag = false;
				this.Application.Database.RunTransactionWithRetries(new Database.TransactionDataChangesDelegate(transaction => {
                    // Inside the transaction the download and its punches are saved, then, if a
                    // card is found for the download, a card download record links the two.
                    GaldaVio.SiTimingBase.Download download = new GaldaVio.SiTimingBase.Download(this.DataTableCacheGet<GaldaVio.SiTimingBase.Event>(), waitingDownload);
					download.SaveAndPunches(transaction);
					GaldaVio.SiTimingBase.SiCard sICard = GaldaVio.SiTimingBase.SiCardDownload.SiCardShouldBe(download);
					if (sICard != null)
					{
						sICardDownload = new GaldaVio.SiTimingBase.SiCardDownload(sICard, download);
						sICardDownload.Save(transaction, false, false);
						if (download.Event.AllowCardReuse)
						{
							// With card reuse allowed, the card's punches are also matched inside
							// the same transaction.
							sICard.FindPunches(transaction);
						}
					}
				}), null, delegate()
				{
					this.Reader.RequestAcknowledge();
					flag = true;
				}, this.Application.LogException);
				if (flag)
				{
					if (sICardDownload != null)
					{
						// A card whose team is in no class or another class gives an error, with
						// no highlight, cache update or print, though the grid is still refreshed.
						if (sICardDownload.SiCard.EntryEvent.Class == null || sICardDownload.SiCard.EntryEvent.Class != this.classObj.Value)
						{
                            Application.ShowError( string.Concat("Download not for this Class!"));
						}
						else
						{
							this.entryIdLastDownloadFor = sICardDownload.SiCard.EntryEvent.ID;
							this.UpdateCache(sICardDownload.SiCard.EntryEvent);
							if (this.printAutomatically.Value && sICardDownload.SiCard.EntryEvent.CanPrintSplits)
							{
								bool value = false;

								// With no TeamResultSheetNumberCards setting every download
								// prints; otherwise the team prints once enough of its cards are
								// stopped (ReturnedOrLostBroken).
								if (sICardDownload.Download.Event.TeamResultSheetNumberCards == null)
								{
									value = true;
								}
								else
								{
									int num = 0;
									int num2 = 0;
									GaldaVio.SiTimingBase.SiCard[] siCards = sICardDownload.SiCard.EntryEvent.SiCards;
									for (int i = 0; i < siCards.Length; i++)
									{
										GaldaVio.SiTimingBase.SiCard sICard1 = siCards[i];
										num2++;
										if (sICard1.ReturnedOrLostBroken)
										{
											num++;
										}
									}
									// Example: setting 3 and a team of 4 cards with 2 stopped does
									// not print, and the third stopped card triggers printing; a
									// team of 2 cards both stopped prints, since all its cards are
									// stopped.
									if (num >= sICardDownload.Download.Event.TeamResultSheetNumberCards || num == num2)
									{
										value = true;
									}
								}
								if (value)
								{
									this.Print(sICardDownload.SiCard.EntryEvent);
								}
							}
						}
					}
					// Re-sorts the cached entries, including the row just updated, without
					// reloading the class.
					this.RefreshTeams(false);
				}
			}
		}

		/// <summary>
		/// The new entry is equal to any cached one for the same EntryEvent, so the old row, whose
		/// counts were fixed when it was built, is swapped for a freshly counted one.
		/// </summary>
		private void UpdateCache(GaldaVio.SiTimingBase.EntryEvent entryEvent)
		{
			DownloadMonitor.DownloadMonitorEntry downloadMonitorEntry = new DownloadMonitor.DownloadMonitorEntry(entryEvent);
			if (this.entries.Contains(downloadMonitorEntry))
			{
				this.entries.Remove(downloadMonitorEntry);
			}
			this.entries.Add(downloadMonitorEntry);
		}

		/// <summary>
		/// With getNewData the cache is rebuilt from the class; in both cases the rows are
		/// re-sorted, the team counts recounted and the unidentified-card line rebuilt.
		/// </summary>
		private void RefreshTeams(bool getNewData)
		{
			int num = 0;
			int num1 = 0;
			GaldaVio.SiTimingBase.Event value = this.DataTableCacheGet<GaldaVio.SiTimingBase.Event>();
			// With no class chosen the grid is cleared and both team counts show 0, but
			// unidentified downloads are still listed.
			if (this.classObj.Value == null)
			{
				this.teams.Clear();

			}
			else
			{
				if (getNewData)
				{
					this.entries.Clear();
					GaldaVio.SiTimingBase.EntryEvent[] entriesByClass = GaldaVio.SiTimingBase.EntryEvent.GetEntriesByClass(this.classObj.Value, null);
					for (int i = 0; i < entriesByClass.Length; i++)
					{
						GaldaVio.SiTimingBase.EntryEvent entryEvent = entriesByClass[i];
						this.entries.Add(new DownloadMonitor.DownloadMonitorEntry(entryEvent));
					}
				}

				List<Grid<DownloadMonitor.DownloadMonitorEntry>.GridRow> gridRows = new List<Grid<DownloadMonitor.DownloadMonitorEntry>.GridRow>();
				DownloadMonitor.DownloadMonitorEntry[] array = this.entries.ToArray();
				Array.Sort<DownloadMonitor.DownloadMonitorEntry>(array, new Comparison<DownloadMonitor.DownloadMonitorEntry>(this.CompareDownloadMonitorEntry));
				DownloadMonitor.DownloadMonitorEntry[] array1 = array;
				for (int j = 0; j < array1.Length; j++)
				{
					DownloadMonitor.DownloadMonitorEntry downloadMonitorEntry = array1[j];
					// A team with no cards is a non-runner; it is shown only when Show Non-Runners
					// is ticked and is never counted.
					bool length = downloadMonitorEntry.EntryEvent.SiCards.Length == 0;
					if (this.showNonRunners.Value || !length)
					{
						string[] str = new string[this.teams.getColumnCount()];
						str[0] = downloadMonitorEntry.EntryEvent.RaceNumberForDisplay;
						str[1] = downloadMonitorEntry.EntryEvent.Entry.NameForDisplay;
						TimeSpan? lastDownload = downloadMonitorEntry.EntryEvent.LastDownload;
						if (lastDownload.HasValue)
						{
							// The Last Download cell stays empty when the team has no download
							// time.
							str[2] = value.FormatTimespanTimeOfDay(TimeFormatType.Standard, new TimeSpan?(lastDownload.Value), false);
						}
						str[3] = downloadMonitorEntry.StoppedCount.ToString();
						str[4] = downloadMonitorEntry.EntryEvent.SiCards.Length.ToString();
						str[5] = downloadMonitorEntry.MaxControlPunches.ToString();
						str[6] = downloadMonitorEntry.NotStopped;
						Color color;
						if (this.entryIdLastDownloadFor == downloadMonitorEntry.EntryEvent.ID)
						{
							color = DownloadMonitor.CurrentTeamDownloadColour;
						}
						else
						{
							color = WinApplication.BackColourEnabled;
						}
						gridRows.Add(new Grid<DownloadMonitor.DownloadMonitorEntry>.GridRow(str, null, new Color?(color), downloadMonitorEntry));
					}
					// Teams with cards count as outstanding when none are stopped and as stopped
					// otherwise. Example: A with 0 stopped, B with 2 stopped and C with no cards
					// give outstanding 1, stopped 1.
					if (!length)
					{
						if (downloadMonitorEntry.StoppedCount <= 0)
						{
							num++;
						}
						else
						{
							num1++;
						}
					}
				}
				this.teams.SetData(gridRows.ToArray());
			}
			List<int> nums = new List<int>();
			List<int> nums1 = new List<int>();
			// Without card reuse, an unidentified download whose card number already belongs to an
			// entry is listed under Multiple Downloads; everything else, including every download
			// when reuse is allowed, goes under Unknown Cards. Each number appears once per list.
			foreach (GaldaVio.SiTimingBase.Download unidentified in GaldaVio.SiTimingBase.Download.GetUnidentified(value, null, false))
			{
				if (!value.AllowCardReuse && GaldaVio.SiTimingBase.EntryEvent.GetByCardNumber(value, unidentified.CardNumber).Length != 0)
				{
					if (!nums.Contains(unidentified.CardNumber))
					{
						nums.Add(unidentified.CardNumber);
					}
				}
				else
				{
					if (nums1.Contains(unidentified.CardNumber))
					{
						continue;
					}
					nums1.Add(unidentified.CardNumber);
				}
			}
			List<string> strs = new List<string>();
			if (nums.Count > 0)
			{
				strs.Add(string.Concat("Multiple Downloads: ", string.Join<int>(", ", nums.ToArray())));
			}
			if (nums1.Count > 0)
			{
				strs.Add(string.Concat("Unknown Cards: ", string.Join<int>(", ", nums1.ToArray())));
			}
			// Both parts are joined by five spaces, and the label is shown only when at least one
			// part exists.
			this.unidentified.Text = string.Join("     ", strs.ToArray());
			this.unidentified.Visible = strs.Count > 0;
			this.outstandingTeams.Text = string.Concat("Outstanding Teams: ", num.ToString());
			this.downloadedTeams.Text = string.Concat("Stopped Teams: ", num1.ToString());
		}

		/// <summary>
		/// A grid row's figures for one team, counted once from its cards when built and never
		/// updated after that, so changed data needs a new instance.
		/// </summary>
		private class DownloadMonitorEntry
		{
			private GaldaVio.SiTimingBase.EntryEvent entryEvent;

			private int stoppedCount;

			private int maxControlPunches;

			private string notStopped;

			public GaldaVio.SiTimingBase.EntryEvent EntryEvent
			{
				get
				{
					return this.entryEvent;
				}
			}

			public int MaxControlPunches
			{
				get
				{
					return this.maxControlPunches;
				}
			}

			public string NotStopped
			{
				get
				{
					return this.notStopped;
				}
			}

			public int StoppedCount
			{
				get
				{
					return this.stoppedCount;
				}
			}

			/// <summary>
			/// Cards that are ReturnedOrLostBroken add to stoppedCount; the numbers of the others
			/// are collected, and maxControlPunches is the highest over all cards. Example: card
			/// 101 stopped and 102, 103 not gives a count of 1 and "102, 103".
			/// </summary>
			public DownloadMonitorEntry(GaldaVio.SiTimingBase.EntryEvent entryEvent)
			{
				this.entryEvent = entryEvent;
				this.stoppedCount = 0;
				this.maxControlPunches = 0;
				List<int> nums = new List<int>();
				GaldaVio.SiTimingBase.SiCard[] siCards = entryEvent.SiCards;
				for (int i = 0; i < siCards.Length; i++)
				{
					GaldaVio.SiTimingBase.SiCard sICard = siCards[i];
					if (sICard.ReturnedOrLostBroken)
					{
						this.stoppedCount++;
					}
					else
					{
						nums.Add(sICard.CardNumber);
					}
					this.maxControlPunches = Math.Max(this.maxControlPunches, sICard.MaxControlPunches);
				}
				// The not-stopped list is filled only once at least one card is stopped, so a team
				// with no stopped cards shows an empty string.
				if (this.stoppedCount != 0)
				{
					this.notStopped = string.Join<int>(", ", nums.ToArray());
					return;
				}
				this.notStopped = string.Empty;
			}

			public override bool Equals(object obj)
			{
				// Objects of another type fall back to object.Equals, which tests reference
				// equality.
				if (!(obj is DownloadMonitor.DownloadMonitorEntry))
				{
					return base.Equals(obj);
				}
				return this.Equals((DownloadMonitor.DownloadMonitorEntry)obj);
			}

			public bool Equals(DownloadMonitor.DownloadMonitorEntry other)
			{
				return this.entryEvent == other.entryEvent;
			}

			/// <summary>
			/// The hash comes from entryEvent to match Equals, so List and hash lookups agree on
			/// which rows are the same team.
			/// </summary>
			public override int GetHashCode()
			{
				return this.entryEvent.GetHashCode();
			}


			public static bool operator ==(DownloadMonitor.DownloadMonitorEntry x, DownloadMonitor.DownloadMonitorEntry y)
			{
				// Same reference, including both null, counts as equal; only one null counts as
				// unequal, before Equals is reached.
				if ((object)x == (object)y)
				{
					return true;
				}
				if ((object)x == null || (object)y == null)
				{
					return false;
				}
				return x.Equals(y);
			}


			public static bool operator !=(DownloadMonitor.DownloadMonitorEntry x, DownloadMonitor.DownloadMonitorEntry y)
			{
				return !(x == y);
			}
		}

		/// <summary>
		/// Enum.GetValues lists these in value order, which is the order they appear in the sort
		/// drop-down after the blank option.
		/// </summary>
		private enum DownloadMonitorSortOrder
		{
			LastDownload,
			CountStopped,
			MaxPunches,
			TeamNumber,
			TeamName
		}
	}
}
