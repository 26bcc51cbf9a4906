/*
 * Reads a station's backup memory, lists the punches in a grid and saves them, from a chosen
 * starting punch onward, through the subclass's SavePunches. Reading starts in PortOpened for a
 * master station, or in SlaveFunction for a slave once its configuration passes
 * GetAllowedStationConfig. CheckForData then stores the result. The fields stationConfig, punches
 * and punchFrom hold the read data between calls. A non-null punches means unsaved data: it blocks
 * a new read and brings up the close warning. Saving or discarding clears stationConfig and
 * punches.
 */
using GaldaVio.Base;
using System.Collections.Generic;

namespace GaldaVio.WinBase
{
	public abstract class ReadBackupDataViewBase<T1, T2> : SerialPortReaderView<T1, T2> where T1 : WinApplication where T2 : View.DataTableCacheGetBase
	{
		private static readonly SlaveFunctionDetails SlaveDetails = new SlaveFunctionDetails("Read Station Memory", "Read.gif");

		private bool slave;

		private ConfigBase stationConfig;

		private PunchData[] punches;

		/// <summary>
		/// The punch at which saving begins. Null means saving starts from the first punch. It is
		/// set by the day-change guess in CheckForData or by a drill-down in the grid.
		/// </summary>
		private PunchData punchFrom;

		private Button save;

		private Button discard;

		private TextBoxText station;

		private Grid<PunchData> grid;

		protected bool Slave
		{
			get
			{
				return slave;
			}
		}

		public ReadBackupDataViewBase(T1 application, View parentView, bool slave)
			: base(application, parentView, true, false, false, slave ? SlaveDetails : null, null)
		{
			this.slave = slave;
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
			LayoutPanel parent = new LayoutPanel(this);
			save = new Button(parent);
			save.Text = "Save Punches";
			save.SetImage("Save.gif");
			save.ClickDelegate = Save;
			discard = new Button(parent);
			discard.Text = "Discard Punches";
			discard.ClickDelegate = DiscardPunches;
			station = new TextBoxText(this);
			station.Label = "Station";
			station.Enabled = false;
			station.Required = false;
			grid = new Grid<PunchData>(this, 3);
			grid.DrillDownDelegate = SelectPunchFrom;
			grid.setColumnWidths(new int[3] { 60, 150, 70 });
			grid.SetTitles("No.", "Date/Day/Time", "SI-Card");
		}

		protected abstract void SavePunches(ConfigBase stationConfig, PunchData[] punchData);

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			// Each opening starts with no read data, which hides the grid and the buttons.
			DiscardPunches();
		}

		protected internal override string CloseViewQuestion
		{
			get
			{
				if (punches == null)
				{
					return base.CloseViewQuestion;
				}
				return "There are punches that have been read but not saved. Discard?";
			}
		}

		private void SelectPunchFrom(PunchData punch)
		{
			punchFrom = punch;
			RedrawPunches();
		}

		protected abstract StationConfigCourse[] GetAllowedStationConfig();

		protected override SerialPortReaderViewBase<T1, T2>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
		{
			if (masterConfig is StationConfigBase)
			{
				if (slave)
				{
					// In slave mode the only master refused is a BS11. The allowed-configuration
					// check is applied to the slave in SlaveFunction instead.
					if (masterConfig is BS11Config)
					{
						return new SerialPortReaderViewBase<T1, T2>.HardwareIncorrect("Cannot read slave with BS11.", null);
					}
					return null;
				}
				string error = CheckStationConfigCourse(masterConfig as StationConfigBase, GetAllowedStationConfig());
				if (!string.IsNullOrEmpty(error))
				{
					return new SerialPortReaderViewBase<T1, T2>.HardwareIncorrect(error, null);
				}
				return null;
			}
			if (masterConfig is DongleConfig)
			{
				return new SerialPortReaderViewBase<T1, T2>.HardwareIncorrect("Cannot read backup of SRR Dongle.", null);
			}
			return new SerialPortReaderViewBase<T1, T2>.HardwareIncorrect("Unknown config class: " + masterConfig.GetType().ToString(), null);
		}

		protected override bool ExtraValidation()
		{
			bool result = base.ExtraValidation();
			if (punches != null)
			{
				grid.ValidationError = "You must save or discard these unsaved punches before reading again.";
				result = false;
			}
			return result;
		}

		private void DiscardPunches()
		{
			stationConfig = null;
			punches = null;
			RedrawPunches();
		}

		protected override void PortOpened(ConfigBase masterConfig)
		{
			if (!slave)
			{
				stationConfig = masterConfig;
				RedrawPunches();
				base.Reader.ReadPunchDataBackup();
			}
		}

		protected override void CheckForData()
		{
			PunchData[] backupPunchData = base.Reader.GetBackupPunchData();
			if (backupPunchData == null)
			{
				// Null means no result is available, so the method returns without ending the
				// session.
				return;
			}
			if (backupPunchData.Length == 0)
			{
				Application.ShowMessage("Station memory empty.");
			}
			else
			{
				punches = backupPunchData;
				punchFrom = null;
				PunchDateTime punchDateTime = null;
				// Guesses where the last day starts by comparing each timestamped punch with the
				// previous timestamped one. A different date moves punchFrom to that punch; if
				// there is no date, a different day or an earlier time of day does. For example,
				// times 10:00, 11:00 and 09:00 on one day set punchFrom to the 09:00 punch. Later
				// changes overwrite earlier ones.
				foreach (PunchData punchData in backupPunchData)
				{
					if (punchData.PunchDateTime != null)
					{
						if (punchDateTime != null)
						{
							if (punchData.PunchDateTime.Date.HasValue)
							{
								if (punchData.PunchDateTime.Date != punchDateTime.Date)
								{
									punchFrom = punchData;
								}
							}
							else if (punchData.PunchDateTime.Day != punchDateTime.Day)
							{
								punchFrom = punchData;
							}
							else if (punchData.PunchDateTime.TimeOfDay < punchDateTime.TimeOfDay)
							{
								punchFrom = punchData;
							}
						}
						punchDateTime = punchData.PunchDateTime;
					}
				}
				RedrawPunches();
				if (punchFrom != null)
				{
					Application.ShowMessage("There appears to be data from more than one day in this station. The punch at the start of what appears to be the last day has been suggested for you.");
				}
			}
			// Reached for both an empty and a non-empty read, so the session ends either way.
			if (slave)
			{
				SlaveFunctionFinish();
			}
			else
			{
				ClosePorts();
			}
		}

		private void RedrawPunches()
		{
			// The station text shows once a configuration is known, even before any punches
			// arrive.
			station.Visible = stationConfig != null;
			grid.Visible = punches != null;
			save.Visible = punches != null;
			discard.Visible = punches != null;
			if (stationConfig != null && stationConfig is StationConfigBase)
			{
				station.Value = (stationConfig as StationConfigBase).ToStationConfigCourse().ToString(true, true);
			}
			List<Grid<PunchData>.GridRow> list = new List<Grid<PunchData>.GridRow>();
			if (punches != null)
			{
				bool foundFirst = false;
				foreach (PunchData punchData in punches)
				{
					// foundFirst turns true at punchFrom, or at the first row when punchFrom is
					// null, and then stays true, so rows before the start are marked apart from
					// the rows that will be saved.
					if (IsFirst(punchData))
					{
						foundFirst = true;
					}
					string[] values = new string[grid.getColumnCount()];
					if (punchData.MemorySlot.HasValue)
					{
						values[0] = punchData.MemorySlot.Value.ToString();
					}
					if (punchData.PunchDateTime != null)
					{
						values[1] = punchData.PunchDateTime.ToString();
					}
					else if (!string.IsNullOrEmpty(punchData.ErrorCode))
					{
						values[1] = "Err" + punchData.ErrorCode;
					}
					values[2] = punchData.CardNumber.ToString();
					list.Add(ReadBackupDataHelper.CreateBackupDataRow(values, foundFirst, punchData));
				}
				// With no punches the grid data is left as it was, but the grid is hidden.
				grid.SetData(list.ToArray());
			}
		}

		private void Save()
		{
			List<PunchData> list = new List<PunchData>();
			bool foundFirst = false;
			// Keeps the same rows that RedrawPunches marks with foundFirst: from punchFrom to the
			// end, or every row when punchFrom is null.
			foreach (PunchData punchData in punches)
			{
				if (IsFirst(punchData))
				{
					foundFirst = true;
				}
				if (foundFirst)
				{
					list.Add(punchData);
				}
			}
			SavePunches(stationConfig, list.ToArray());
			// Clearing after the save lets the next read pass ExtraValidation.
			DiscardPunches();
		}

		private bool IsFirst(PunchData punch)
		{
			if (punchFrom == null)
			{
				return true;
			}
			return punchFrom == punch;
		}

		protected override bool SlaveFunction(BS789Config slaveConfig)
		{
			bool result = base.SlaveFunction(slaveConfig);
			string error = CheckStationConfigCourse(slaveConfig, GetAllowedStationConfig());
			if (!string.IsNullOrEmpty(error))
			{
				Application.ShowError(error);
			}
			else
			{
				stationConfig = slaveConfig;
				RedrawPunches();
				base.Reader.ReadPunchDataBackup();
				// Returns true once reading starts. On a configuration error it shows the error
				// and returns the base result.
				result = true;
			}
			return result;
		}
	}
}
