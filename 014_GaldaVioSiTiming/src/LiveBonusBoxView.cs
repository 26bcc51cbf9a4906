/*
 * Shows a live, auto-refreshing board for one class whose course uses complex scoring and has live
 * bonus box settings. The view keeps three pieces of shared state, refreshTime, round and data,
 * which the nested LiveBonusBoxControl reads when it redraws, so Refresh sets them before calling
 * ShowRound and ShowData. On each refresh the view measures the time elapsed since the stage start
 * and picks the matching round window. It then fetches one data entry per box and pushes them into
 * the control. The control lays out fixed header labels and one LiveBonusBoxSingleControl per box
 * in the current round, rebuilding that set only when the round changes.
 */
namespace GaldaVio.SiTiming
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Windows.Forms;
  using GaldaVio.Base;
  using GaldaVio.SiTimingBase;
  using GaldaVio.SiTimingBase.ComplexScoringConfig;
  using static GaldaVio.SiTimingBase.ComplexScoringResult;
  using GaldaVio.WinBase;
  using Label = GaldaVio.WinBase.Label;
  using View = GaldaVio.WinBase.View;

  public class LiveBonusBoxView : View<SiTiming>, ILicenceRestrictedView
  {
    private const string FontName = "Arial";
    private const float FontSizeMainTitle = 36;
    private const float FontSize = 16;
    private const float FontSizeBox = 14;
    private const float FontSizeTeam = 12;
    private const int EventTitleHeight = 70;
    private const int GapHeight = 10;
    private const int MainTitleHeight = 80;
    private const int EventAndRoundWidth = 250;
    private const int BoxNameAndCapacityHeight = 30;
    private const int TeamNameHeight = 20;
    private const int SingleControlGap = 10;
    private const int LogoTimingDetailsHeight = 100;
    private const int TimingDetailsWidth = 300;

    /// <summary>
    /// Elapsed time since the stage start, as of the last refresh; it is reset to zero when the
    /// view opens.
    /// </summary>
    private TimeSpan refreshTime;
    /// <summary>
    /// Round window matched at the last refresh; null when no window contains refreshTime.
    /// </summary>
    private LiveBonusBoxRound round;
    /// <summary>
    /// Per-box data for the current round; ShowData pairs entries with box controls by index.
    /// </summary>
    private LiveBonusBoxData[] data;

    private ComboBox3<Class> classObj;
    private LiveBonusBoxControl control;

    public LiveBonusBoxView(SiTiming application, View parentView)
      : base(application, parentView)
    {
    }

    protected override void DelayedBuild()
    {
      this.classObj = new ComboBox3<Class>(this);
      this.classObj.Label = "Class";
      this.classObj.BlankMode = ComboBoxBlankMode.Disallowed;

      AutoRefreshController autoCtrl = new AutoRefreshController(this, false, null);
      autoCtrl.SetRange(5, 1, 60, 1);
      // StartStop hides the class selector while running, and Refresh is the per-tick callback
      // that recalculates everything.
      autoCtrl.StartStop = this.StartStop;
      autoCtrl.Refresh = this.Refresh;

      // The control field is assigned inline so OpenView and the callbacks can reach the control
      // after the build.
      new CustomControl<LiveBonusBoxControl>(this, this.control = new LiveBonusBoxControl(this), true);
    }

    public override string GetName()
    {
      return "Health Booster";
    }

    public LicenceDetails.Products LicenceProductRequired()
    {
      return LicenceDetails.Products.Stage;
    }

    protected override bool CanShowView()
    {
      bool canShow = base.CanShowView();
      // The view is offered only when the base check passes and the combined event uses the
      // CostAndHeight special results format.
      if (!this.DataTableCacheGet<CombinedEvent>().GetSpecialResultsFormat(SpecialResultsFormats.CostAndHeight))
      {
        canShow = false;
      }

      return canShow;
    }

    protected override void OpenView(bool closingChildView)
    {
      base.OpenView(closingChildView);
      // Shared state is reset before the Show calls, so the control draws no round and no box
      // controls until the first refresh.
      this.refreshTime = TimeSpan.Zero;
      this.round = null;
      this.data = new LiveBonusBoxData[0];

      this.ClearView();

      // Classes are loaded first so that a single eligible class is auto-selected before
      // ShowEventDetails reads classObj.Value.
      this.RefreshClasses();
      this.control.ShowEventDetails();
      this.control.ShowRound();
      this.control.ShowData();
    }

    /// <summary>
    /// Offers only classes whose course uses complex scoring and has live bonus box settings. With
    /// zero matches an error is shown, and with exactly one it is auto-selected. With several the
    /// user must choose.
    /// </summary>
    private void RefreshClasses()
    {
      List<ComboBox2or3Base<Class>.ComboBoxData> list = new List<ComboBox2or3Base<Class>.ComboBoxData>();
      foreach (Class cls in Class.GetClassesForEvent(this.DataTableCacheGet<Event>()))
      {
        if (cls.Course.ComplexScoring && (cls.Course.ComplexScoringConfig.LiveBonusBoxSettings != null))
        {
          list.Add(new ComboBox2or3Base<Class>.ComboBoxData(cls.Name, cls));
        }
      }

      this.classObj.Data = list.ToArray();
      if (list.Count == 0)
      {
        this.Application.ShowError("No suitable classes found for " + this.GetName() + ".");
      }
      else if (list.Count == 1)
      {
        // Select this class
        this.classObj.Value = list[0].Data;
      }
    }

    protected override bool ExtraValidation()
    {
      bool valid = base.ExtraValidation();
      if (this.classObj.Value != null)
      {
        // A mass start time is required because Refresh reads MassStartTime.Value when it computes
        // elapsed time.
        if (!this.classObj.Value.Course.MassStartTime.HasValue)
        {
          this.classObj.ValidationError = "You must set the stage start time before running " + this.GetName() + ".";
          valid = false;
        }
      }

      return valid;
    }

    private void StartStop(bool nowRunning)
    {
      this.classObj.Enabled = !nowRunning;
      this.classObj.Visible = !nowRunning;
      // Event details are redrawn on start, since the class may have changed while the selector
      // was visible.
      if (nowRunning)
      {
        this.control.ShowEventDetails();
      }
    }

    private bool Refresh(bool fromTimer)
    {
      // Elapsed time is now minus the event date minus the stage start offset. If Event.Date holds
      // midnight, the start is 10:00:00 and it is now 10:25:00, then refreshTime is 00:25:00.
      // Before the start the value is negative.
      this.refreshTime = DateTime.Now - this.classObj.Value.Event.Date - this.classObj.Value.Course.MassStartTime.Value;

      LiveBonusBoxRound newRound = null;
      // The first configured round whose window [From, To + KeepShowingLastWindowFor] contains
      // refreshTime wins, so list order matters when the extension overlaps the next round. For
      // example, take round A at 0–20 min with a 5-min keep-showing extension and round B at 20–40
      // min. At 22 min A still matches (22 ≤ 25) and is chosen.
      foreach (LiveBonusBoxRound r in this.classObj.Value.Course.ComplexScoringConfig.LiveBonusBoxSettings.LiveBonusBoxRound)
      {
        if ((r.From <= this.refreshTime) && ((r.To + this.classObj.Value.Course.ComplexScoringConfig.LiveBonusBoxSettings.KeepShowingLastWindowFor) >= this.refreshTime))
        {
          newRound = r;
          break;
        }
      }

      // Box controls are rebuilt only when the matched round changes, not on every tick.
      if (newRound != this.round)
      {
        this.round = newRound;
        this.control.ShowRound();
      }

      if (newRound != null)
      {
        this.data = LiveBonusBoxData.GetData(this.classObj.Value, newRound);
      }
      else
      {
        // With no round, empty data leaves ShowData with no boxes to fill.
        this.data = new LiveBonusBoxData[0];
      }

      this.control.ShowData();
      return false;
    }

    /// <summary>
    /// Builds the points text, prefixed with the trimmed currency of the points set whose number
    /// matches. For example, 50 points in a set with currency " Gold " gives "Gold: 50". With no
    /// matching set the plain number is returned.
    /// </summary>
    private string RepresentPointsControl(PointsControl pc)
    {
      string result = pc.Points.ToString();
      foreach (PointsSettings ps in this.classObj.Value.Course.ComplexScoringConfig.PointsSettings)
      {
        if (ps.PointsSetNumber == pc.PointsSetNumber)
        {
          result = ps.Currency.Trim() + ": " + result;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Owns the header labels and the per-box controls, reads the view's shared state and lays
    /// everything out in absolute pixels.
    /// </summary>
    private class LiveBonusBoxControl : UserControl
    {
      private LiveBonusBoxView view;
      private List<LiveBonusBoxSingleControl> singleControls = new List<LiveBonusBoxSingleControl>();
      private Label eventTitle;
      private Label bonusName;
      private Label eventDetails;
      private Label roundDetails;
      private Label timingDetails;
      private Label logo;

      public LiveBonusBoxControl(LiveBonusBoxView view)
      {
        this.view = view;
        this.BackColor = Color.White;
        // Every resize recalculates all positions through DoResize.
        this.Resize += this.LiveBonusBoxControl_Resize;

        this.eventTitle = new Label();
        this.eventTitle.BackColor = Color.Gray;
        this.eventTitle.Font = new Font(FontName, FontSize);
        this.eventTitle.ForeColor = Color.White;
        this.eventTitle.TextAlign = ContentAlignment.MiddleCenter;
        this.Controls.Add(this.eventTitle);

        this.bonusName = new Label();
        this.bonusName.BackColor = Color.Gray;
        this.bonusName.Font = new Font(FontName, FontSizeMainTitle);
        this.bonusName.ForeColor = Color.Orange;
        this.bonusName.TextAlign = ContentAlignment.MiddleCenter;
        this.Controls.Add(this.bonusName);

        this.eventDetails = new Label();
        this.eventDetails.BackColor = Color.Gray;
        this.eventDetails.Font = new Font(FontName, FontSize);
        this.eventDetails.ForeColor = Color.White;
        this.eventDetails.TextAlign = ContentAlignment.MiddleCenter;
        this.Controls.Add(this.eventDetails);

        this.roundDetails = new Label();
        this.roundDetails.BackColor = Color.Gray;
        this.roundDetails.Font = new Font(FontName, FontSize);
        this.roundDetails.ForeColor = Color.White;
        this.roundDetails.TextAlign = ContentAlignment.MiddleCenter;
        this.Controls.Add(this.roundDetails);

        this.timingDetails = new Label();
        this.timingDetails.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.timingDetails.BackColor = Color.White;
        this.timingDetails.Font = new Font(FontName, FontSize);
        this.timingDetails.ForeColor = Color.Black;
        this.timingDetails.TextAlign = ContentAlignment.BottomLeft;
        this.Controls.Add(this.timingDetails);

        this.logo = new Label();
        this.logo.BackColor = this.BackColor;
        this.logo.ImageAlign = ContentAlignment.BottomLeft;
        this.Controls.Add(this.logo);
      }

      private void LiveBonusBoxControl_Resize(object sender, EventArgs e)
      {
        this.DoResize();
      }

      /// <summary>
      /// The event title spans the top 70 px. The bonus name, event details and round details share
      /// a row at Top 80 with height 80, with the two side panels 250 px wide. The logo and timing
      /// details sit in the bottom 100 px.
      /// </summary>
      private void DoResize()
      {
        this.eventTitle.Top = 0;
        this.eventTitle.Left = 0;
        this.eventTitle.Height = EventTitleHeight;
        this.eventTitle.Width = this.Width;

        this.bonusName.Top = MainTitleHeight;
        this.bonusName.Left = EventAndRoundWidth;
        this.bonusName.Height = MainTitleHeight;
        this.bonusName.Width = this.Width - (EventAndRoundWidth * 2);

        this.eventDetails.Top = MainTitleHeight;
        this.eventDetails.Left = 0;
        this.eventDetails.Height = MainTitleHeight;
        this.eventDetails.Width = EventAndRoundWidth;

        this.roundDetails.Top = MainTitleHeight;
        this.roundDetails.Left = this.Width - EventAndRoundWidth;
        this.roundDetails.Height = MainTitleHeight;
        this.roundDetails.Width = EventAndRoundWidth;

        // Box columns split the width evenly, each offset 10 px and narrowed by TeamNameHeight.
        // With a width of 1000 and 3 boxes, the lefts are 10, 343 and 676, each width is 313, and
        // the top is 70+80+20=170. The height is this.Height − 280.
        for (int i = 0; i < this.singleControls.Count; i++)
        {
          this.singleControls[i].Bounds = new Rectangle(
            new Point((((i * this.Width) / this.singleControls.Count) + 10), EventTitleHeight + MainTitleHeight + (GapHeight * 2)),
            new Size(((this.Width / this.singleControls.Count) - TeamNameHeight), this.Height - EventTitleHeight - MainTitleHeight - LogoTimingDetailsHeight - BoxNameAndCapacityHeight));
        }

        this.logo.Top = this.Height - LogoTimingDetailsHeight;
        this.logo.Left = 0;
        this.logo.Height = LogoTimingDetailsHeight;
        this.logo.Width = this.Width - TimingDetailsWidth;

        this.timingDetails.Top = this.Height - LogoTimingDetailsHeight;
        this.timingDetails.Left = this.Width - TimingDetailsWidth;
        this.timingDetails.Height = LogoTimingDetailsHeight;
        this.timingDetails.Width = TimingDetailsWidth;
      }

      /// <summary>
      /// Does nothing while no class is selected; the bonus name and timing list come from the
      /// selected course's live bonus box settings.
      /// </summary>
      public void ShowEventDetails()
      {
        if (this.view.classObj.Value != null)
        {
          this.eventTitle.Text = this.view.classObj.Value.Event.CombinedEvent.Name.ToUpper();
          this.bonusName.Text = this.view.classObj.Value.Course.ComplexScoringConfig.LiveBonusBoxSettings.BonusName;
          this.logo.Image = EventLogo.GetLogoImage(this.view.classObj.Value.Event);

          List<string> timings = new List<string>();

          foreach (LiveBonusBoxRound rnd in this.view.classObj.Value.Course.ComplexScoringConfig.LiveBonusBoxSettings.LiveBonusBoxRound)
          {
            // Minutes are floored, so a round from 0:00 to 19:59 shows as "0 to 19 minutes".
            timings.Add(rnd.RoundName + ": " + ((int)Math.Floor(rnd.From.TotalMinutes)).ToString() + " to " + ((int)Math.Floor(rnd.To.TotalMinutes)).ToString() + " minutes");
          }

          this.timingDetails.Text = string.Join("\r\n", timings.ToArray());
        }
      }

      /// <summary>
      /// Keeps exactly one box control per box in the current round, or none when there is no
      /// round.
      /// </summary>
      public void ShowRound()
      {
        int rounds = 0;

        if (this.view.round != null)
        {
          rounds = this.view.round.LiveBonusBox.Length;
        }

        while (this.singleControls.Count > rounds)
        {
          // Surplus controls are disposed from the front so their labels leave the parent control.
          LiveBonusBoxSingleControl ctrl = this.singleControls[0];
          ctrl.Dispose();
          this.singleControls.Remove(ctrl);
        }

        while (this.singleControls.Count < rounds)
        {
          this.singleControls.Add(new LiveBonusBoxSingleControl(this));
        }

        // New box controls have no position until DoResize assigns their Bounds.
        this.DoResize();
      }

      /// <summary>
      /// Writes the stage and round countdowns and then hands each data entry to its box control.
      /// </summary>
      public void ShowData()
      {
        TimeSpan timeLimit = TimeSpan.Zero;
        if (this.view.classObj.Value != null)
        {
          if (this.view.classObj.Value.Course.ComplexScoringConfig.CourseTimeLimitSettings != null)
          {
            // timeLimit stays zero when the course has no time limit settings.
            timeLimit = this.view.classObj.Value.Course.ComplexScoringConfig.CourseTimeLimitSettings.TimeLimit;
          }

          this.eventDetails.Text = "Stage " + this.view.classObj.Value.Course.Event.CombinedEventOrder.ToString() + "\r\nTime Remaining\r\n" + TimeFunctions.TimeSpanToTimeHHMMSS(timeLimit - this.view.refreshTime);
        }

        string roundName = string.Empty;
        TimeSpan roundTimeLimit = TimeSpan.Zero;
        if (this.view.round != null)
        {
          roundName = this.view.round.RoundName;
          // The round countdown runs to the round's To value. During the keep-showing extension
          // this goes below zero; with To at 20 min and 22 min elapsed, −2 minutes is formatted.
          roundTimeLimit = this.view.round.To;
        }

        this.roundDetails.Text = roundName + "\r\nTime Remaining\r\n" + TimeFunctions.TimeSpanToTimeHHMMSS(roundTimeLimit - this.view.refreshTime);

        // Entry i goes to box control i; ShowRound sizes singleControls from the same round that
        // produced data.
        for (int i = 0; i < this.view.data.Length; i++)
        {
          this.singleControls[i].SetData(this.view.data[i]);
        }
      }

      /// <summary>
      /// Not a WinForms control itself: its labels are added straight to the parent control, and
      /// Dispose removes them again.
      /// </summary>
      private class LiveBonusBoxSingleControl : IDisposable
      {
        private LiveBonusBoxControl parentControl;
        private Label boxName;
        private Label capacity;
        private List<Label> teams = new List<Label>();

        public LiveBonusBoxSingleControl(LiveBonusBoxControl parentControl)
        {
          this.parentControl = parentControl;

          this.boxName = new Label();
          this.boxName.BackColor = Color.Orange;
          this.boxName.Font = new Font(FontName, FontSizeBox, FontStyle.Bold);
          this.boxName.ForeColor = Color.White;
          this.boxName.TextAlign = ContentAlignment.MiddleCenter;
          parentControl.Controls.Add(this.boxName);

          this.capacity = new Label();
          this.capacity.Font = new Font(FontName, FontSizeBox, FontStyle.Bold);
          this.capacity.ForeColor = Color.White;
          this.capacity.TextAlign = ContentAlignment.MiddleCenter;
          parentControl.Controls.Add(this.capacity);
        }

        /// <summary>
        /// Only existing team rows are filled. Teams beyond the row count are not shown, and unused
        /// rows are blanked. All rows turn red when the box is over capacity.
        /// </summary>
        public void SetData(LiveBonusBoxData data)
        {
          this.boxName.Text = data.Box.BoxName;
          for (int i = 0; i < this.teams.Count; i++)
          {
            if (i >= data.Teams.Length)
            {
              this.teams[i].Text = string.Empty;
            }
            else
            {
              // The ampersand is doubled because a WinForms Label with default settings treats a
              // single "&" as a mnemonic marker and hides it.
              this.teams[i].Text = data.Teams[i].Formatted.Replace("&", "&&");
            }

            this.teams[i].BackColor = data.OverCapacity ? Color.Red : Color.Turquoise;
          }

          // For example, 3 teams in a box of capacity 4 with 50 Gold points reads "Capacity: 3/4
          // Gold: 50".
          this.capacity.Text = "Capacity: " + data.Teams.Length.ToString() + "/" + data.Box.TeamCapacity.ToString() + "  " + this.parentControl.view.RepresentPointsControl(data.Box.PointsControl);
          this.capacity.BackColor = data.OverCapacity ? Color.DarkRed : Color.Teal;
        }

        /// <summary>
        /// Setting the bounds positions the box name at the top and resizes the list of team labels
        /// to fit the height. It then places the capacity label directly below the last row.
        /// </summary>
        public Rectangle Bounds
        {
          set
          {
            this.boxName.Location = value.Location;
            this.boxName.Width = value.Width;
            this.boxName.Height = BoxNameAndCapacityHeight;

            // For example, a height of 300 gives (300 − 60) / 20 = 12 rows. Heights under 60 go
            // negative and are clamped to zero.
            int teamRows = (value.Height - 60) / TeamNameHeight;
            if (teamRows < 0)
            {
              teamRows = 0;
            }

            while (this.teams.Count > teamRows)
            {
              // Surplus rows are removed from the front and new rows are appended at the end;
              // every row is repositioned afterwards.
              Label lb = this.teams[0];
              this.parentControl.Controls.Remove(lb);
              this.teams.Remove(lb);
            }

            while (this.teams.Count < teamRows)
            {
              Label lb = new Label();
              lb.Font = new Font(FontName, FontSizeTeam);
              lb.ForeColor = Color.Black;
              lb.TextAlign = ContentAlignment.TopLeft;
              lb.AutoEllipsis = true;
              this.parentControl.Controls.Add(lb);
              this.teams.Add(lb);
            }

            for (int i = 0; i < this.teams.Count; i++)
            {
              this.teams[i].Left = value.Left;
              this.teams[i].Top = value.Top + BoxNameAndCapacityHeight + (i * TeamNameHeight);
              this.teams[i].Width = value.Width;
              this.teams[i].Height = TeamNameHeight;
            }

            this.capacity.Left = value.Left;
            this.capacity.Top = value.Top + BoxNameAndCapacityHeight + (teamRows * TeamNameHeight);
            this.capacity.Width = value.Width;
            this.capacity.Height = BoxNameAndCapacityHeight;
          }
        }

        /// <summary>
        /// Only detaches this box's labels from the parent control; the list of team labels is not
        /// cleared.
        /// </summary>
        public void Dispose()
        {
          this.parentControl.Controls.Remove(this.boxName);
          foreach (Label lb in this.teams)
          {
            this.parentControl.Controls.Remove(lb);
          }

          this.parentControl.Controls.Remove(this.capacity);
        }
      }
    }
  }
}
