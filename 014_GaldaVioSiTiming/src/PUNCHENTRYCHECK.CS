namespace GaldaVio.SiTiming
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;

	using Base;
	using Data;
	using SiTimingBase;
	using WinBase;
	using static Data.Database;

	public abstract class PunchEntryCheckViewBase : RegsitrationPunchViewBase
	{
		protected Columns columns;

		protected class Columns : ColumnsBase
		{
			public Columns(int numMembershipTypes, int numCustomFields) : base(false)
			{
				this.SiCard = new Column(this.columns);
				this.BibNumber = new Column(this.columns);
				this.Name = new Column(this.columns);
				this.Club = new Column(this.columns);
				this.Country = new Column(this.columns);
				this.Category = new Column(this.columns);
				this.MembershipNumbers = new RepeatingColumn(this.columns, numMembershipTypes);
				this.CustomFields = new RepeatingColumn(this.columns, numCustomFields);
				this.StartTime = new Column(this.columns);
				this.RegistrationNotes = new Column(this.columns);
			}
					
			public Column SiCard { get; private set; }
			public Column BibNumber { get; private set; }
			public Column Name { get; private set; }
			public Column Club { get; private set; }
			public Column Country { get; private set; }
			public Column Category { get; private set; }
			public RepeatingColumn MembershipNumbers { get; private set; }
			public RepeatingColumn CustomFields { get; private set; }
			public Column StartTime { get; private set; }
			public Column RegistrationNotes { get; private set; }
		}

		private LayoutPanel displayPanel;
		private List<CustomControl<DisplayRow>> display;
		protected DataLabel nothingFound;

		public PunchEntryCheckViewBase(SiTiming application, View parentView, bool siacRadioTest)
			: base(application, parentView, siacRadioTest, "Stop punch entry check?")
		{
		}

		protected void CreateDisplay()
		{
			this.displayPanel = new LayoutPanel(this);
			this.display = new List<CustomControl<DisplayRow>>();
			this.nothingFound = new DataLabel(this);
			this.nothingFound.ForeColour = Color.Red;
		}

		protected override bool? WriteSafetyDataForceValue
		{
			get
			{
				return true;
			}
		}

		protected override string ViewNameWithoutSiacRadioTest
		{
			get
			{
				return "Punch Entry Check";
			}
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			this.columns = new Columns(this.DataTableCacheGet.Event.CombinedEvent.MembershipTypes.Length, this.DataTableCacheGet.Event.CombinedEvent.CustomFields.Length);

			foreach (CustomControl<DisplayRow> cc in this.display)
			{
				cc.Visible = false;
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		protected override bool TimeCheckAccurate
		{
			get
			{
				return true;
			}
		}

		protected bool ColumnApplies(int colNo)
		{
			if (this.columns.MembershipNumbers.ContainsColumnNo(colNo))
			{
				return this.DataTableCacheGet.Event.CombinedEvent.CardAllocation.SpecificCompetitor;
			}
			if (this.columns.CustomFields.ContainsColumnNo(colNo))
			{
				// Always show database fields
				return true;
			}
			if (colNo == this.columns.SiCard.Number)
			{
				// Always show
				return true;
			}
			if (colNo == this.columns.BibNumber.Number)
			{
				// Always show, if the event is using bibs for units
				return this.DataTableCacheGet.Event.BibNumberApplies(true);
			}
			if (colNo == this.columns.Name.Number)
			{
				// Always show
				return true;
			}
			if (colNo == this.columns.Club.Number)
			{
				// Only show if this event uses a club type
				return this.DataTableCacheGet.Event.CombinedEvent.ClubType != null;
			}
			if (colNo == this.columns.Country.Number)
			{
				return this.DataTableCacheGet.Event.CombinedEvent.UseCountry;
			}
			if (colNo == this.columns.Category.Number)
			{
				// Only show if this event uses a category type
				return this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null;
			}
			if (colNo == this.columns.StartTime.Number)
			{
				return this.DataTableCacheGet.Event.UseAllocatedStartTimes;
			}
			if (colNo == this.columns.RegistrationNotes.Number)
			{
				// Always show
				return true;
			}
			return false;
		}

		protected string ColumnTitle(int colNo)
		{
			if (this.columns.MembershipNumbers.ContainsColumnNo(colNo))
			{
				return MembershipTypeHelper.MembershipNumberName(this.DataTableCacheGet.Event.CombinedEvent.MembershipTypes[this.columns.MembershipNumbers.GetRepeatPtrFromColumnNumber(colNo)]);
			}
			if (this.columns.CustomFields.ContainsColumnNo(colNo))
			{
				return this.DataTableCacheGet.Event.CombinedEvent.CustomFields[this.columns.CustomFields.GetRepeatPtrFromColumnNumber(colNo)].CustomFieldName;
			}
			if (colNo == this.columns.SiCard.Number)
			{
				return "SI-Card";
			}
			if (colNo == this.columns.BibNumber.Number)
			{
				return SiCard.BibNumberTypeLabel(this.DataTableCacheGet.Event, true);
			}
			if (colNo == this.columns.Name.Number)
			{
				return "Name";
			}
			if (colNo == this.columns.Club.Number)
			{
				if (this.DataTableCacheGet.Event.CombinedEvent.ClubType != null)
				{
					return this.DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
				}
				return string.Empty;
			}
			if (colNo == this.columns.Country.Number)
			{
				return "Country";
			}
			if (colNo == this.columns.Category.Number)
			{
				if (this.DataTableCacheGet.Event.CombinedEvent.CategoryType != null)
				{
					return this.DataTableCacheGet.Event.CombinedEvent.CategoryType.Label;
				}
				return string.Empty;
			}
			if (colNo == this.columns.StartTime.Number)
			{
				return "Start Time";
			}
			if (colNo == this.columns.RegistrationNotes.Number)
			{
				return "Registration Notes";
			}
			return this.columns.Titles[colNo];
		}

		private string ColumnValue(NonDownloadPunchSave punch, int colNo)
		{
			if (colNo == this.columns.SiCard.Number)
			{
				CardBatteryLevel.BatteryStatus? status = CardBatteryLevel.GetBatteryStatus(punch.NonDownloadPunch);
				return CardBatteryLevel.BatteryMessage(punch.NonDownloadPunch.CardNumber.ToString(), status, false);
			}

			if (punch.SiCardNonDownloadPunch == null)
			{
				return string.Empty;
			}

			if (this.columns.MembershipNumbers.ContainsColumnNo(colNo))
			{
				if (punch.SiCardNonDownloadPunch.SiCard.Competitor == null)
				{
					return string.Empty;
				}
				return punch.SiCardNonDownloadPunch.SiCard.Competitor.GetMembershipNumber(this.DataTableCacheGet.Event.CombinedEvent.MembershipTypes[this.columns.MembershipNumbers.GetRepeatPtrFromColumnNumber(colNo)]) ?? string.Empty;
			}
			if (this.columns.CustomFields.ContainsColumnNo(colNo))
			{
				return punch.SiCardNonDownloadPunch.SiCard.EntryEvent.Entry.GetManualValueAsString(this.DataTableCacheGet.Event.CombinedEvent.CustomFields[this.columns.CustomFields.GetRepeatPtrFromColumnNumber(colNo)]);
			}
			if (colNo == this.columns.BibNumber.Number)
			{
				return punch.SiCardNonDownloadPunch.SiCard.BibNumberForDisplay(true).Number;
			}
			if (colNo == this.columns.Name.Number)
			{
				return punch.SiCardNonDownloadPunch.SiCard.EntryEvent.Entry.NameForDisplay;
			}
			if (colNo == this.columns.Club.Number)
			{
				return punch.SiCardNonDownloadPunch.SiCard.EntryEvent.Club;
			}
			if (colNo == this.columns.Country.Number)
			{
				return punch.SiCardNonDownloadPunch.SiCard.EntryEvent.Country;
			}
			if (colNo == this.columns.Category.Number)
			{
				return punch.SiCardNonDownloadPunch.SiCard.EntryEvent.Entry.Category;
			}
			if (colNo == this.columns.StartTime.Number)
			{
				if (punch.SiCardNonDownloadPunch.SiCard.EntryEvent.AllocatedStartTime.HasValue)
				{
					return this.DataTableCacheGet.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, punch.SiCardNonDownloadPunch.SiCard.EntryEvent.AllocatedStartTime.Value, false);
				}
				return "Punching";
			}
			if (colNo == this.columns.RegistrationNotes.Number)
			{
				return punch.SiCardNonDownloadPunch.SiCard.EntryEvent.Entry.RegistrationNotes;
			}

			return string.Empty;
		}

		private Color? ColumnForeColour(NonDownloadPunchSave punch, int colNo)
		{
			if (colNo == this.columns.SiCard.Number)
			{
				CardBatteryLevel.BatteryStatus? status = CardBatteryLevel.GetBatteryStatus(punch.NonDownloadPunch);
				return CardBatteryLevel.BatteryStatusColour(status);
			}
			if (colNo == this.columns.RegistrationNotes.Number)
			{
				return SiTimingConstants.RegistrationNotesColour;
			}

			return null;
		}

		private Color? ColumnStatusColour(NonDownloadPunchSave punch, int colNo)
		{
			if (colNo == this.columns.BibNumber.Number)
			{
				if (punch.SiCardNonDownloadPunch == null)
				{
					return null;
				}
				return punch.SiCardNonDownloadPunch.SiCard.BibNumberForDisplay(true).Colour;
			}

			return null;
		}

		protected virtual void ClearDetails()
		{
			foreach (CustomControl<DisplayRow> cc in this.display)
			{
				cc.Clear();
			}
			this.nothingFound.Clear();
			this.Application.ClearMessages();
		}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		protected override bool AcknowledgeImmediate
		{
			get
			{
				return true;
			}
		}

		protected override void CheckForData()
		{
			if (this.WaitingForSiacRadioTest)
			{
				this.ClearDetails();
			}
			base.CheckForData();
		}

		protected override void ProcessPunch(PunchData pendingPunch)
		{
			this.DataTableCacheRefresh();

			NonDownloadPunchSave punch = null;
			this.RunTransactionShowError(delegate(DataTransaction transaction)
			{
				punch = NonDownloadPunchSave.Save(transaction, this.DataTableCacheGet.Event, pendingPunch);
			}, delegate
			{
				this.RedrawSmoothly(delegate
				{
					this.ShowPunch(punch);
				});
			});
		}

		protected virtual CustomControl<DisplayRow> CreateCustomControl(LayoutBase layoutBase)
		{
			CustomControl<DisplayRow> row = new CustomControl<DisplayRow>(layoutBase, new DisplayRow(), false);
			row.ClearDelegate = row.InnerControl.Clear;
			return row;
		}

		protected virtual void ShowPunch(NonDownloadPunchSave punch)
		{
			this.ClearDetails();

			int row = 0;
			int maxTitleWidth = 0;
			for (int col = 0; col < this.columns.NumberColumns; col++)
			{
				if (this.ColumnSelected(col))
				{
					if (row == this.display.Count)
					{
						this.display.Add(this.CreateCustomControl(this.displayPanel));
					}

					this.display[row].InnerControl.SetValue(this.ColumnTitle(col), this.ColumnValue(punch, col), this.ColumnForeColour(punch, col), this.ColumnStatusColour(punch, col));
					this.display[row].Visible = true;
					maxTitleWidth = Math.Max(maxTitleWidth, this.display[row].InnerControl.TitleWidth);
					row++;
				}
			}
			while (row < this.display.Count)
			{
				this.display[row++].Visible = false;
			}
			foreach (CustomControl<DisplayRow> cc in this.display)
			{
				cc.InnerControl.SetTextLeft(maxTitleWidth);
			}
			this.nothingFound.Text = punch.SiCardNonDownloadPunch == null ? "Can't find any details for this SI-Card" : string.Empty;
		}
	
		protected abstract bool ColumnSelected(int columnNo);

		protected class DisplayRow : System.Windows.Forms.UserControl, IFontSizeSettable
		{
		    private System.Windows.Forms.Label title;
			private System.Windows.Forms.Panel canvas;
			private System.Windows.Forms.Label text;

			private Color? statusColour = null;

			public DisplayRow()
			{
				this.title = new System.Windows.Forms.Label();
				this.title.Top = 3;
				this.title.AutoSize = true;
				this.title.AutoEllipsis = true;
				this.title.Left = 3;
				this.Controls.Add(this.title);

				this.canvas = new System.Windows.Forms.Panel();
				this.canvas.Top = 3;
				this.canvas.Paint += this.canvas_Paint;
				this.Controls.Add(this.canvas);

				this.text = new System.Windows.Forms.Label();
				this.text.AutoSize = true;
				this.text.AutoEllipsis = true;
				this.text.Top = 3;
				this.Controls.Add(this.text);
			}

			private void canvas_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
			{
				if (this.statusColour != null)
				{
					WinApplication.DrawStatusCircle(e.Graphics, new Point(), this.canvas.Width, this.statusColour.Value);
				}
			}

			public void Clear()
			{
				this.title.Text = string.Empty;
				this.statusColour = null;
				this.canvas.Invalidate();
				this.text.Text = string.Empty;
			}

			#region IFontSizeSettable Members
			public int FontSize
			{
				set
				{
					this.Height = value * 2;
					Font font = new Font(Fonts.DefaultFontFamily, value);
					this.title.Font = font;
					this.canvas.Height = this.title.PreferredHeight;
					this.canvas.Width = this.canvas.Height;
					this.text.Font = font;
				}
			}
			#endregion

			public void SetValue(string title, string text, Color? foreColour, Color? statusColour)
			{
				this.statusColour = statusColour;
				this.title.Text = title.Replace("&", "&&") + ":";
				this.text.Text = text.Replace("&", "&&");
				this.text.ForeColor = foreColour ?? Color.Black;
				this.canvas.Visible = statusColour != null;
			}

			public int TitleWidth
			{
				get
				{
					return this.title.PreferredWidth;
				}
			}

			public void SetTextLeft(int maxTitleWidth)
			{
				this.canvas.Left = maxTitleWidth + 2;
				if (this.statusColour != null)
				{
					this.text.Left = maxTitleWidth + this.canvas.Width + 4;
				}
				else
				{
					this.text.Left = maxTitleWidth + 2;
				}
			}
		}
	}

	public abstract class PunchEntryCheckViewAdminBase : PunchEntryCheckViewBase
	{
		private TextBoxCardNumber siCardCopyable;

		public PunchEntryCheckViewAdminBase(SiTiming application, View parentView, bool siacRadioTest)
			: base(application, parentView, siacRadioTest)
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			this.siCardCopyable = new TextBoxCardNumber(this);
			this.siCardCopyable.Label = "SI-Card";
			this.siCardCopyable.Enabled = false;
			this.siCardCopyable.Required = false;
			
			this.CreateDisplay();
			this.nothingFound.SetFont(Label.FontType.Title);
		}

		protected override CustomControl<DisplayRow> CreateCustomControl(LayoutBase layoutBase)
		{
			CustomControl<DisplayRow> row = base.CreateCustomControl(layoutBase);
			row.InnerControl.FontSize = (int)Math.Round(Fonts.BigLabel.Size);
			return row;
		}

		protected override void ClearDetails()
		{
			base.ClearDetails();

			this.siCardCopyable.Clear();
		}

		protected override void ShowPunch(NonDownloadPunchSave punch)
		{
			base.ShowPunch(punch);

			this.siCardCopyable.Value = punch.NonDownloadPunch.CardNumber;
		}

		protected override bool ColumnSelected(int columnNo)
		{
			return this.ColumnApplies(columnNo);
		}
	}

	public abstract class PunchEntryCheckViewSelfServiceBase : PunchEntryCheckViewBase
	{
		private ParticipantMessageControl participantMessageControl;
		private CheckBoxList<int> fields;

		private TextBoxText advertisingInput;
		private DataLabel advertisingDisplay;

		public PunchEntryCheckViewSelfServiceBase(SiTiming application, View parentView, bool siacRadioTest)
			: base(application, parentView, siacRadioTest)
		{
		}

		protected override SerialPortConnectionControl[] CreateExtraConnectControls()
		{
			List<SerialPortConnectionControl> connectControls = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());

			this.participantMessageControl = new ParticipantMessageControl(this);
			connectControls.Add(new SerialPortConnectionControl(this.participantMessageControl, SerialPortConnectionControlEnabledType.DisableOnConnect));

			this.fields = new CheckBoxList<int>(this, CheckBoxListStyle.Vertical);
			this.fields.Label = "Fields to Display";
			connectControls.Add(new SerialPortConnectionControl(this.fields, SerialPortConnectionControlEnabledType.DisableOnConnect));

			this.advertisingInput = new TextBoxText(this);
			this.advertisingInput.Label = "Advertising Text";
			this.advertisingInput.Required = false;
			this.advertisingInput.Length = int.MaxValue;
			this.advertisingInput.Height = 120;
			connectControls.Add(new SerialPortConnectionControl(this.advertisingInput, SerialPortConnectionControlEnabledType.DisableOnConnect));

			return connectControls.ToArray();
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
		
			Label label = new Label(this);
			label.Text = "Punch and check your details are correct...";
			this.participantMessageControl.AddFontControl(label);

			this.CreateDisplay();
			this.participantMessageControl.AddFontControl(this.nothingFound);

			this.advertisingDisplay = new DataLabel(this);
			this.participantMessageControl.AddFontControl(this.advertisingDisplay);
		}

		protected override CustomControl<DisplayRow> CreateCustomControl(LayoutBase layoutBase)
		{
			CustomControl<DisplayRow> row = base.CreateCustomControl(layoutBase);
			this.participantMessageControl.AddFontControl(row.InnerControl);
			return row;
		}

		public override string GetName()
		{
			return base.GetName() + " (Self-Service)";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			this.participantMessageControl.OpenViewShowData();

			List<CheckBoxList<int>.CheckBoxListData> data = new List<CheckBoxList<int>.CheckBoxListData>();
			for (int i = 0; i < this.columns.NumberColumns; i++)
			{
				if (this.ColumnApplies(i))
				{
					data.Add(new CheckBoxList<int>.CheckBoxListData(this.ColumnTitle(i), i, false));
				}
			}
			this.fields.Data = data.ToArray();
		}

		protected override void PortOpened(ConfigBase[] masterConfigs)
		{
			this.participantMessageControl.Start();
			base.PortOpened(masterConfigs);
		}

		protected override void CheckForData()
		{
			if (this.participantMessageControl.RemoveMessage())
			{
				this.ClearDetails();
			}
			base.CheckForData();
		}

		protected override void ClearDetails()
		{
			base.ClearDetails();

			this.advertisingDisplay.Clear();
		}

		protected override bool ColumnSelected(int columnNo)
		{
			return Array.Exists(this.fields.Value, delegate(int findField) { return findField == columnNo; });
		}

		protected override void ShowPunch(NonDownloadPunchSave punch)
		{
			base.ShowPunch(punch);

			this.advertisingDisplay.Text = this.advertisingInput.Value;
			this.advertisingDisplay.Visible = !string.IsNullOrEmpty(this.advertisingDisplay.Text);

			this.participantMessageControl.MessageDisplay();
		}
	}

	public class PunchEntryCheckView : PunchEntryCheckViewAdminBase
	{
		public PunchEntryCheckView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}
	}

	public class PunchEntryCheckSiacRadioTestView : PunchEntryCheckViewAdminBase
	{
		public PunchEntryCheckSiacRadioTestView(SiTiming application, View parentView)
			: base(application, parentView, true)
		{
		}
	}

	public class PunchEntryCheckSelfServiceView : PunchEntryCheckViewSelfServiceBase
	{
		public PunchEntryCheckSelfServiceView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}
	}
}
