/*
 * Reads SI-Cards from a master station, checks each punch against the chosen card types, minimum
 * SIAC voltage, minimum battery date, clear count, duplicates and a highlight list, and shows the
 * card's details in colour. Punches that pass are collected, and WriteFile exports them as CSV. In
 * radio-test mode a second reader, the SRR Dongle, must also deliver every radio punch for the
 * pending card before that card is written. CheckForData polls both readers and shares the
 * pending-test fields between the two halves of the poll. ExtraValidation builds the highlight
 * list before PortOpened starts the readers.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Constants;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public abstract class CreateCardListViewBase : SerialPortReaderViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, IWriteFileView
	{
		/// <summary>
		/// Texts shown in specialCardNo. The highlight check runs after the duplicate check, so
		/// STOP overwrites DUPLICATE when a card is both.
		/// </summary>
		private const string HighlightMessage = "STOP";
		private const string DuplicateMessage = "DUPLICATE";
		private readonly bool siacRadioTest;
		/// <summary>
		/// Master-station punch waiting for its radio punches, or null when no test is pending.
		/// While it is set, further master-station punches are rejected with an error.
		/// </summary>
		private PunchData punchPendingRadioTest = null;
		/// <summary>
		/// Captured when the master punch is read, so the write decision made then is applied once
		/// the radio test completes.
		/// </summary>
		private bool writeToList = false;
		/// <summary>
		/// Radio punches keyed by VisitedOrder, so a repeated delivery of the same order counts
		/// once. It is created only in radio-test mode, which is why
		/// ClearPendingSiacRadioTestPunches checks siacRadioTest before touching it.
		/// </summary>
		private Dictionary<int, PunchData> siacRadioTestPunches = null;

		public CreateCardListViewBase(SiTiming application, View parentView, bool siacRadioTest)
			: base(application, parentView, siacRadioTest ? 2 : 1, false, false, false, null, null)
		{
			this.siacRadioTest = siacRadioTest;
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			this.cardOwnerForCSV = new TextBoxText(this);
			this.cardOwnerForCSV.Label = "Club/Organisation Name";

			this.filename = new CsvControl(this, false, null);
			this.filename.Label = "Filename";

			this.write = new Button(this);
			this.write.SetAction(WinAction.Save);

			this.count = new DataLabel(this);
			this.count.SetFont(Label.FontType.Default, Color.Black);

			LayoutPanel dunnyPanel = new LayoutPanel(this, true);

			// One label per information column. CheckForData passes the loop index, which
			// GetCardInformationText and GetCardInformationColour compare against each
			// Column.Number.
			this.cardInformation = new DataLabel[CreateCardListViewBase.cardInformationColumns.NumberColumns];
			for(int indexColumn = 0; indexColumn < this.cardInformation.Length; indexColumn++)
			{
				this.cardInformation[indexColumn] = new DataLabel(dunnyPanel);
				this.cardInformation[indexColumn].SetFont(Label.FontType.Default, Color.Black);
			}

			this.cardOwner = new DataLabel(this);
			this.cardOwner.SetFont(Label.FontType.Default, Color.Black);

			this.specialCardNo = new DataLabel(this);
			this.specialCardNo.SetFont(Label.FontType.Title, Color.Red);

			// These controls exist only in radio-test mode, and CheckForData touches them only
			// under the same flag.
			if(this.siacRadioTest)
			{
				this.siacRadioTestPunches = new Dictionary<int, PunchData>();

				this.performSiacRadioTestMessage = new DataLabel(this);
				this.performSiacRadioTestMessage.SetFont(Label.FontType.Default, Color.Red);

				this.cancelSiacRadioTest = new Button(this);
				this.cancelSiacRadioTest.Text = "Cancel Test";
				this.cancelSiacRadioTest.ClickDelegate = this.CancelSiacRadioTest;
			}
		}

		protected override SerialPortConnectionControl[] CreateExtraConnectControls()
		{
			List<SerialPortConnectionControl> connectControls = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());

			this.checkIn = new DropDownList<bool>(this);
			this.checkIn.Label = "Action";
			this.checkIn.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			this.checkIn.Data = new DropDownList<bool>.DropDownListData[]
			{
				new DropDownList<bool>.DropDownListData("Check-in", true),
				new DropDownList<bool>.DropDownListData("Check-out", false),
			};

			connectControls.Add(new SerialPortConnectionControl(this.checkIn));

			this.cardTypes = new CheckBoxList<CardType>(this, CheckBoxListStyle.Horizontal);
			this.cardTypes.Label = "SI-Card Types";
			// A radio test accepts only SIAC cards. Otherwise every enum value is offered;
			// Distinct drops repeats where enum members share a value.
			if(this.siacRadioTest)
				this.cardTypes.SetDataDirect(new[] { CardType.SiAC });
			else
				this.cardTypes.SetDataDirect(((CardType[])System.Enum.GetValues(typeof(CardType))).Distinct().ToArray());

			connectControls.Add(new SerialPortConnectionControl(this.cardTypes));

			this.siacVoltage = new DropDownList<byte>(this);
			this.siacVoltage.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			this.siacVoltage.Label = "SIAC Voltage (Min)";

			List<DropDownList<byte>.DropDownListData> voltages = new List<DropDownList<byte>.DropDownListData>();
			// Stores raw values 10 to 12 and labels each with its voltage via
			// HardwareReader.SiacVoltage. VoltageBad converts the selected byte the same way.
			for(byte indexVoltage = 10; indexVoltage <= 12; indexVoltage++)
			{
				voltages.Add(new DropDownList<byte>.DropDownListData(CardBatteryLevel.FormatVoltage(HardwareReader.SiacVoltage(indexVoltage)), indexVoltage));
			}
			this.siacVoltage.Data = voltages.ToArray();

			connectControls.Add(new SerialPortConnectionControl(this.siacVoltage));

			this.siacBatteryDate = new TextBoxDate(this);
			this.siacBatteryDate.Label = "SIAC Battery Date (Min)";

			connectControls.Add(new SerialPortConnectionControl(this.siacBatteryDate));

			this.clearCard = new CheckBox(this);
			this.clearCard.Text = "Clear SI-Card?";

			// Disabled while connected, because PortOpened and CheckMasterCorrect read the
			// clear-card choice at connect time.
			connectControls.Add(new SerialPortConnectionControl(this.clearCard, SerialPortConnectionControlEnabledType.DisableOnConnect, delegate ()
			{
				return false;
			}));

			this.cardsLookingForLabel = new Label(this);
			this.cardsLookingForLabel.Text = "SI-Cards to Highlight (Multiple cards can be highlighted. Use carriage returns to separate)";

			connectControls.Add(new SerialPortConnectionControl(this.cardsLookingForLabel));

			this.cardsLookingFor = new TextBoxText(this);
			// Unlimited free text, one card number per line, parsed by ExtraValidation.
			this.cardsLookingFor.Length = int.MaxValue;
			this.cardsLookingFor.Height = 250;
			this.cardsLookingFor.Required = false;

			connectControls.Add(new SerialPortConnectionControl(this.cardsLookingFor));

			return connectControls.ToArray();
		}

		public override string GetName()
		{
			string name = "Create SI-Card List";

			if(this.siacRadioTest)
				name += "/Radio Test";

			return name;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			// The file fields are optional while disconnected so the view can connect without
			// them. PortOpened makes them required, which WriteFile's ValidateView then enforces.
			this.cardOwnerForCSV.Required = false;
			this.filename.Required = false;

			this.cardTypes.SetAllValues(true);
			this.siacVoltage.Value = 10;
			this.siacBatteryDate.Value = Date.Today.AddYears(-3);
			this.cardOwnerForCSV.Value = this.Application.Database.ActiveLicence.LicenceDetails.Club;

			// Opening the view starts a new list: it drops earlier cards, resets the count and
			// discards any pending radio test.
			this.cardsRead.Clear();
			this.punchesRead.Clear();
			this.ShowCount();

			this.ClearPendingSiacRadioTestPunches();
		}

		private static CardInformationColumns cardInformationColumns = new CardInformationColumns();
		/// <summary>
		/// Six information columns, registered in declaration order; each one's Number selects its
		/// text and colour.
		/// </summary>
		private class CardInformationColumns : ColumnsBase
		{
			public Column CardNumber
			{
				get;
				private set;
			}
			public Column ClearCount
			{
				get;
				private set;
			}
			public Column Voltage
			{
				get;
				private set;
			}
			public Column HardwareVersion
			{
				get;
				private set;
			}
			public Column SoftwareVersion
			{
				get;
				private set;
			}
			public Column BatteryDate
			{
				get;
				private set;
			}

			public CardInformationColumns() : base(false)
			{
				this.CardNumber = new Column(this.columns);
				this.ClearCount = new Column(this.columns);
				this.Voltage = new Column(this.columns);
				this.HardwareVersion = new Column(this.columns);
				this.SoftwareVersion = new Column(this.columns);
				this.BatteryDate = new Column(this.columns);
			}
		}

		/// <summary>
		/// Rebuilt by ExtraValidation on each validation and read by CheckForData for the STOP
		/// highlight.
		/// </summary>
		private List<int> cardsLookingForList = new List<int>();

		private DropDownList<bool> checkIn;
		private CheckBoxList<CardType> cardTypes;
		private DropDownList<byte> siacVoltage;
		private TextBoxDate siacBatteryDate;
		private CheckBox clearCard;
		private Label cardsLookingForLabel;
		private TextBoxText cardsLookingFor;
		private TextBoxText cardOwnerForCSV;
		private CsvControl filename;
		private Button write;
		private DataLabel count;
		private DataLabel[] cardInformation;
		private DataLabel cardOwner;
		private DataLabel specialCardNo;
		private DataLabel performSiacRadioTestMessage;
		private Button cancelSiacRadioTest;

		/// <summary>
		/// cardsRead holds the card number of each punch in punchesRead and is used for duplicate
		/// detection and the count.
		/// </summary>
		private List<int> cardsRead = new List<int>();
		private List<PunchData> punchesRead = new List<PunchData>();

		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();

			if(this.siacRadioTest)
			{
				// A check-in is refused during a radio test; check-out is allowed.
				if(this.checkIn.ValueSelected && this.checkIn.Value)
				{
					this.checkIn.ValidationError = "You should not performa a check-in whlist doing a radio test.";
					valid = false;
				}
			}

			// Cleared first so repeated validation does not pile up entries. Splitting on both CR
			// and LF with RemoveEmptyEntries drops the blank pieces, e.g. "123\r\n\r\n456" gives
			// "123" and "456".
			this.cardsLookingForList.Clear();
			List<string> errors = new List<string>();
			int cardNumber;
			foreach(string entry in this.cardsLookingFor.Value.Split("\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries))
			{
				if(CardNumber.TryParse(entry.Trim(), out cardNumber))
					this.cardsLookingForList.Add(cardNumber);
				else
					errors.Add("SI-Card " + entry + " is not valid.");
			}
			if(errors.Count > 0)
			{
				this.cardsLookingFor.ValidationError = string.Join("\r\n", errors.ToArray());
				valid = false;
			}

			return valid;
		}

		/// <summary>
		/// Both switches here take the reader index: 0 is the master station and 1 the dongle, and
		/// any other index throws.
		/// </summary>
		protected override string PortReaderTitle(int portReaderControlPtr)
		{
			switch(portReaderControlPtr)
			{
			case 0: return "Master Station";
			case 1: return "SRR Dongle";
			default:
				throw new System.InvalidOperationException("Unknown port reader pointer!");
			}
		}

		protected override HardwareIncorrect CheckMasterCorrect(int portReaderControlPtr, ConfigBase masterConfig)
		{
			HardwareIncorrect message;

			switch(portReaderControlPtr)
			{
			case 0:
				// Reader 0 must pass the master-station check and then the download check, which
				// takes the clear-card setting into account.
				message = HardwareIncorrect.MasterStationCheck(masterConfig, false);
				if(message == null)
					message = HardwareIncorrect.DownloadCheck(masterConfig as BS789Config, null, this.clearCard.Value);
				return message;
			case 1:
				// Reader 1 must be a dongle configured for auto-send.
				if(masterConfig is DongleConfig)
					return HardwareIncorrect.AutoSendCheck(masterConfig);
				else
					return new HardwareIncorrect("Only SRR Dongle allowed here.", null);
			default:
				throw new System.InvalidOperationException("Unknown port reader pointer!");
			}
		}

		protected override void PortOpened(ConfigBase[] masterConfigs)
		{
			this.cardOwnerForCSV.Required = true;
			this.filename.Required = true;

			// Reader 0 waits for cards, with the clear-card option and the radio-test flag; reader
			// 1 receives auto-sent SIAC punches only in radio-test mode.
			this.GetReader(0).WaitForCardNumber(false, null, this.clearCard.Value, this.siacRadioTest, false);
			if(this.siacRadioTest)
				this.GetReader(1).WaitForAutosend(SiacStatusPunches.Modified);
		}

		protected override void CheckForData()
		{
			base.CheckForData();

			PunchData punch = this.GetReader(0).GetNextPunch();
			if(punch != null)
			{
				// A master punch arriving while a radio test is pending is dropped after the error
				// is shown.
				if(this.punchPendingRadioTest != null)
				{
					this.Application.ShowError("Expecting SIAC Radio test punch.");
				}
				else
				{
					bool valid = true;
					bool okToWrite = true;

					this.Application.ClearMessages();

					CardArchive cardArchive = CardArchive.FindByCardNumber(this.Application.Database, punch.CardNumber);
					if(cardArchive != null)
					{
						this.cardOwner.Text = cardArchive.NameForDisplay;
					}
					else
					{
						this.cardOwner.Clear();
					}

					this.specialCardNo.Text = string.Empty;
					// A duplicate is displayed but not added to the list again; it can still be
					// acknowledged if otherwise valid.
					if(this.cardsRead.Contains(punch.CardNumber))
					{
						this.specialCardNo.Text = DuplicateMessage;
						okToWrite = false;
					}

					for(int indexColumn = 0; indexColumn < CreateCardListViewBase.cardInformationColumns.NumberColumns; indexColumn++)
					{
						this.cardInformation[indexColumn].SetText(this.GetCardInformationText(punch, indexColumn), this.GetCardInformationColour(punch, indexColumn));
					}

					// The card type must be known and ticked in cardTypes.
					if(!GaldaVio.Base.CardNumber.CardType(punch.CardNumber).HasValue || !this.cardTypes.ValueFlags.HasFlag(GaldaVio.Base.CardNumber.CardType(punch.CardNumber).Value))
						valid = false;
					if(punch.SiacLowBattery || CardBatteryLevel.ClearCountBad(punch) || this.VoltageBad(punch) || this.DateBad(punch))
						valid = false;

					// In check-out mode invalid cards are kept off the list. In check-in mode they
					// are still written, but they are not acknowledged.
					if(!valid && !this.checkIn.Value)
						okToWrite = false;

					// A highlighted card is never acknowledged or written, in either mode.
					if(this.cardsLookingForList.Contains(punch.CardNumber))
					{
						valid = false;
						okToWrite = false;
						this.specialCardNo.Text = HighlightMessage;
					}

					if(valid)
						this.GetReader(0).RequestAcknowledge();

					// In radio-test mode, writing waits for the radio punches, and any earlier
					// partial test is discarded first.
					if(this.siacRadioTest)
					{
						this.ClearPendingSiacRadioTestPunches();
						this.punchPendingRadioTest = punch;
						this.writeToList = okToWrite;
					}
					else if(okToWrite)
						this.WritePunch(punch);
				}
			}

			if(this.siacRadioTest)
			{
				// Drains every punch the dongle has queued on each poll.
				while((punch = this.GetReader(1).GetNextPunch()) != null)
				{
					if(this.punchPendingRadioTest == null)
					{
						this.Application.ShowError("Expecting Master Station punch.");
						continue;
					}

					// Only punches that carry both TotalPunches and VisitedOrder can be counted
					// towards the test.
					if(punch.TotalPunches == null || punch.VisitedOrder == null)
					{
						this.Application.ShowError("Punch is not from SRR Dongle, or Beacon is not in all or unsent records mode.");
						continue;
					}

					if(this.punchPendingRadioTest.CardNumber != punch.CardNumber)
					{
						this.Application.ShowError("Unexpected SI-Card Number received from SRR Dongle!");
						continue;
					}

					if(!this.siacRadioTestPunches.ContainsKey(punch.VisitedOrder.Value))
						this.siacRadioTestPunches.Add(punch.VisitedOrder.Value, punch);

					// The test completes when the distinct visited orders reach this punch's
					// TotalPunches. For example, with TotalPunches 3, orders 1, 2, 2, 3 complete
					// on the fourth punch. Clearing afterwards makes later dongle punches report
					// "Expecting Master Station punch".
					if(this.siacRadioTestPunches.Count == punch.TotalPunches.Value)
					{
						this.Application.ClearMessages();

						if(this.writeToList)
							this.WritePunch(this.punchPendingRadioTest);

						this.ClearPendingSiacRadioTestPunches();
					}
				}

				// The status line is refreshed on every poll, even when no punch arrived.
				if(this.punchPendingRadioTest == null)
				{
					this.performSiacRadioTestMessage.Clear();
					this.cancelSiacRadioTest.Visible = false;
				}
				else
				{
					string message = "Perform SIAC Radio Test...";
					if(this.siacRadioTestPunches.Count > 0)
					{
						// The denominator is the largest TotalPunches received so far. For
						// example, two punches reporting 5 show "Perform SIAC Radio Test... 2/5".
						int totalPunches = 0;
						foreach(PunchData radioTestPunch in this.siacRadioTestPunches.Values)
						{
							totalPunches = System.Math.Max(totalPunches, radioTestPunch.TotalPunches.Value);
						}
						message += " " + this.siacRadioTestPunches.Count + "/" + totalPunches;
					}
					this.performSiacRadioTestMessage.Text = message;
					this.cancelSiacRadioTest.Visible = true;
				}
			}
		}

		/// <summary>
		/// Adds an accepted punch to the list and refreshes the count; the card number is kept
		/// alongside the punch for duplicate checks.
		/// </summary>
		private void WritePunch(PunchData punch)
		{
			this.cardsRead.Add(punch.CardNumber);
			this.punchesRead.Add(punch);
			this.ShowCount();
		}

		/// <summary>
		/// Drops the pending card without writing it; the next poll hides the message and button.
		/// </summary>
		private void CancelSiacRadioTest()
		{
			this.ClearPendingSiacRadioTestPunches();
		}

		private void ClearPendingSiacRadioTestPunches()
		{
			if(this.siacRadioTest)
			{
				this.punchPendingRadioTest = null;
				this.siacRadioTestPunches.Clear();
			}
		}

		/// <summary>
		/// A punch without a voltage never fails. The 0.001 margin keeps a reading equal to the
		/// chosen minimum from failing through floating-point rounding.
		/// </summary>
		private bool VoltageBad(IPunchData punch)
		{
			if(punch.SiacVoltage != null)
				return punch.SiacVoltage.Value < HardwareReader.SiacVoltage(this.siacVoltage.Value) - 0.001;

			return false;
		}

		/// <summary>
		/// A punch without a battery date never fails. A date is compared against the chosen
		/// minimum, which has to hold a value.
		/// </summary>
		private bool DateBad(IPunchData punch)
		{
			if(punch.SiacBatteryDate != null)
				return punch.SiacBatteryDate.Value < this.siacBatteryDate.Value.Value;

			return false;
		}

		/// <summary>
		/// Returns the display text for one column; absent SIAC values give an empty string, and an
		/// unknown column also gives one.
		/// </summary>
		private string GetCardInformationText(IPunchData punch, int columnNo)
		{
			if(columnNo == CreateCardListViewBase.cardInformationColumns.CardNumber.Number)
			{
				return punch.CardNumber.ToString();
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.ClearCount.Number)
			{
				if(punch.SiacClearCount == null)
					return string.Empty;
				return "CLR=" + punch.SiacClearCount.Value;
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.Voltage.Number)
			{
				if(punch.SiacVoltage == null)
					return string.Empty;
				string text = CardBatteryLevel.FormatVoltage(punch.SiacVoltage.Value);
				if(punch.SiacLowBattery)
					text += " [LOW!]";
				return text;
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.HardwareVersion.Number)
			{
				if(string.IsNullOrEmpty(punch.SiacHardwareVersion))
					return string.Empty;
				return "HW" + punch.SiacHardwareVersion;
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.SoftwareVersion.Number)
			{
				if(string.IsNullOrEmpty(punch.SiacSoftwareVersion))
					return string.Empty;
				return "SW" + punch.SiacSoftwareVersion;
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.BatteryDate.Number)
			{
				if(punch.SiacBatteryDate == null)
					return string.Empty;
				return punch.SiacBatteryDate.Value.ToShortString();
			}

			return string.Empty;
		}

		/// <summary>
		/// The voltage column is black when there is no reading, red when below the minimum or
		/// flagged low, and green otherwise. The battery-date column is green whenever DateBad is
		/// false, including when there is no date.
		/// </summary>
		private Color GetCardInformationColour(IPunchData punch, int columnNo)
		{
			if(columnNo == CreateCardListViewBase.cardInformationColumns.CardNumber.Number)
			{
				return Color.Black;
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.ClearCount.Number)
			{
				if(CardBatteryLevel.ClearCountBad(punch))
					return Color.Red;
				else
					return Color.Black;
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.Voltage.Number)
			{
				if(punch.SiacVoltage == null)
					return Color.Black;
				Color returnColour = this.VoltageBad(punch) ? Color.Red : Color.Green;
				if(punch.SiacLowBattery)
					returnColour = Color.Red;
				return returnColour;
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.HardwareVersion.Number)
			{
				return Color.Black;
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.SoftwareVersion.Number)
			{
				return Color.Black;
			}
			else if(columnNo == CreateCardListViewBase.cardInformationColumns.BatteryDate.Number)
			{
				if(!this.DateBad(punch))
					return Color.Green;
				else
					return Color.Red;
			}

			return Color.Black;
		}

		private void ShowCount()
		{
			this.count.Text = "Count: " + this.cardsRead.Count;
		}

		/// <summary>
		/// Exports every accepted punch with the owner name, after validation. Failures are logged
		/// rather than thrown, and the list is kept, so the file can be written again.
		/// </summary>
		public void WriteFile()
		{
			if(this.ValidateView())
			{
				try
				{
					CSV csv = ImportExportCSVArchive.ExportArchiveDetailsWithBatteryLevels(this.punchesRead.ToArray(), this.cardOwnerForCSV.Value);
					this.filename.Save(csv);

					this.Application.ShowMessage("File written.");
				}
				catch(System.Exception ex)
				{
					this.Application.LogException(ex);
				}
			}
		}
	}

	/// <summary>
	/// Ordinary mode: a single master-station reader and no radio test.
	/// </summary>
	public class CreateCardListView : CreateCardListViewBase
	{
		public CreateCardListView(SiTiming application, View parentView) :
			base(application, parentView, false)
		{}
	}

	/// <summary>
	/// Radio-test mode: adds the SRR Dongle reader and the SIAC radio check.
	/// </summary>
	public class CreateCardListRadioTestView : CreateCardListViewBase
	{
		public CreateCardListRadioTestView(SiTiming application, View parentView) :
			base(application, parentView, true)
		{}
	}
}
