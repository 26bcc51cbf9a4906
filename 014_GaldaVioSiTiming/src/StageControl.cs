/*
 * Edits the stage layout of a single-variant course. The course's controls are split into an
 * ordered list of sections: pre-start, journey start and post-start liaisons, then each stage
 * followed by its liaison section, then journey finish and post-finish. Each section is shown by
 * its own section object. DelayedBuild must run first, because it creates the widgets that every
 * other method uses. ShowData reads the course's options and hands each slice of controls to its
 * section, and Configure recomputes visibility and required flags from the shared freeOrder,
 * multiRun, visible and readOnly state. UpdateCourse asks each section in turn for the controls to
 * keep, numbering on from the previous section, then deletes the rest and collects save warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;

namespace GaldaVio.SiTiming
{
  /// <summary>
  /// The nested section classes share this object's state: the option check boxes, the list of
  /// every control master box (used for uniqueness checks and shared-use detection), the warnings
  /// list and the counter for temporary numbers.
  /// </summary>
  public class StageControl< T > : IControl where T : DataTableCacheGetEvent 
  {
    /// <summary>
    /// Decides whether a course can be edited here. A null course is accepted. Otherwise the course
    /// must use stages, have no more than one variant, and its staged controls must not mix linear
    /// and free-order types.
    /// </summary>
    public static bool CanUseStageControl(Course course)
    {
      if (course == null)
      {
        return true;
      }
      if (!course.UseStages || course.Variants.Length > 1)
      {
        return false;
      }
      if (GetStagesType(course) == StagesType.Mixture)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Classifies only controls that carry a stage name; a control counts as linear when its
    /// FreeOrder flag is clear. A course with no staged controls comes out as AllLinear. Example:
    /// two free-order stage controls and one linear one give Mixture.
    /// </summary>
    private static StagesType GetStagesType(Course course)
    {
      bool gotLinear = false;
      bool gotFreeOrder = false;
      foreach (CourseControl courseControl in course.OnlyVariant.Controls)
      {
        if (String.IsNullOrEmpty(courseControl.StageName))
        {
          continue;
        }
        if ((courseControl.ControlType & ControlType.FreeOrder) == 0)
        {
          gotLinear = true;
        }
        else
        {
          gotFreeOrder = true;
        }
      }
      if (gotLinear)
      {
        if (gotFreeOrder)
        {
          return StagesType.Mixture;
        }
        return StagesType.AllLinear;
      }
      if (gotFreeOrder)
      {
        return StagesType.AllFreeOrder;
      }
      return StagesType.AllLinear;
    }

    /// <summary>
    /// Only stores its arguments; the widgets are made in DelayedBuild. getShowJourneyTime is
    /// called again each time a journey section or stage row configures, validates or saves, so its
    /// answer may change between calls.
    /// </summary>
    public StageControl(
      View< SiTiming, SiTimingDatabase, T > view, 
      bool readOnly,
      GetShowJourneyTimeDelegate getShowJourneyTime)
    {
      this.view = view;
      this.readOnly = readOnly;
      this.getShowJourneyTime = getShowJourneyTime;
    }

    public delegate bool GetShowJourneyTimeDelegate();

    private View< SiTiming, SiTimingDatabase, T > view;
    private readonly bool readOnly;
    private GetShowJourneyTimeDelegate getShowJourneyTime;
    private CheckBox freeOrder;
    private DataLabel freeOrderExplain;
    private CheckBox multiRun;
    private TextBoxTime startPunchWindow;
    private Label startPunchWindowExplain;
    private Label[] titles;
    /// <summary>
    /// The sections run in this order: preStart, journeyStart, postStart, then each stage row with
    /// its following liaison, then journeyFinish and postFinish. StageControlsInCourseOrder lists
    /// them the same way.
    /// </summary>
    private LiaisonControls preStart;
    private JourneyStartOrFinish journeyStart;
    private LiaisonControls postStart;
    private LayoutPanel stagesPanel;
    /// <summary>
    /// stages and afterStages are always grown together, so afterStages[i] holds the liaisons that
    /// follow stages[i].
    /// </summary>
    private List< StageControlInner > stages;
    private List< LiaisonControls > afterStages;
    private Button addStage;
    private JourneyStartOrFinish journeyFinish;
    private LiaisonControls postFinish;
    /// <summary>
    /// Every ControlMasterControl adds itself here in its constructor, including those of hidden
    /// stage rows. Code that walks this list checks Visible to skip those rows.
    /// </summary>
    private List< ControlMasterControl > allControlMasterControls = new List< ControlMasterControl >();

    /// <summary>
    /// Creates all widgets. It must run before ShowData, Configure, or the Enabled and Visible
    /// setters, because they dereference these fields. Stage rows are not made here; they come from
    /// CutUpCourse and AddStage.
    /// </summary>
    public void DelayedBuild()
    {
      this.freeOrder = new CheckBox(this.view);
      this.freeOrder.Text = "Stages to be able to be done in any order?";
      this.freeOrder.ChangeDelegate = ChangeFreeOrder;

      this.freeOrderExplain = new DataLabel(this.view);
      this.freeOrderExplain.SetFont( GaldaVio.WinBase.Label.FontType.Default );

      this.multiRun = new CheckBox(this.view);
      this.multiRun.Text = "Allow stages to be done more than once?";
      this.multiRun.ChangeDelegate = ChangeMultiRun;

      LayoutPanel startPunchWindowPanel = new LayoutPanel(this.view, true);
      this.startPunchWindow = new TextBoxTime(startPunchWindowPanel);
      this.startPunchWindow.Required = false;
      this.startPunchWindow.Label = "Stage Start Window";
      this.startPunchWindowExplain = new Label(startPunchWindowPanel);

      LayoutPanel titlesPanel = new LayoutPanel(this.view, true);
      // The four titles form a header row for the multi-run columns. The last title has no text
      // and appears only when the control is editable.
      this.titles = new Label[4];
      for (int index = 0; index < this.titles.Length; index++)
      {
        this.titles[index] = new Label(titlesPanel);
      }
      this.titles[0].Text = " ";
      this.titles[1].Text = "Runs to Count";
      this.titles[2].Text = "Maximum Runs";

      // Journey start and finish build their own panels on the view, while stage rows and their
      // liaisons are later placed in stagesPanel.
      this.preStart = new LiaisonControls(this, view);
      this.journeyStart = new JourneyStartOrFinish(this, false);
      this.postStart = new LiaisonControls(this, view);

      this.stagesPanel = new LayoutPanel(this.view, false);
      this.stages = new List< StageControlInner >();
      this.afterStages = new List< LiaisonControls >();

      this.addStage = new Button(this.view);
      this.addStage.Text = "Add Stage";
      this.addStage.SetImage("Plus.gif");
      this.addStage.ClickDelegate = AddStage;

      this.journeyFinish = new JourneyStartOrFinish(this, true);
      this.postFinish = new LiaisonControls(this, view);
    }

    /// <summary>
    /// Changing either option only reconfigures the layout; the check box values themselves are
    /// read again at save time.
    /// </summary>
    private void ChangeFreeOrder()
    {
      Configure();
    }

    private void ChangeMultiRun()
    {
      Configure();
    }

    /// <summary>
    /// Builds a fresh array on each call, so it includes stage rows added since the last call. Its
    /// order is the contract shared by CutUpCourse, ShowData, ExtraValidation and UpdateCourse:
    /// element i receives slice i. Example: with two stage rows the array has 3 + 2×2 + 2 = 9
    /// entries.
    /// </summary>
    private StageControlCourseControls[] StageControlsInCourseOrder
    {
      get
      {
        List< StageControlCourseControls > list = new List< StageControlCourseControls >();
        list.Add(this.preStart);
        list.Add(this.journeyStart);
        list.Add(this.postStart);
        for (int index = 0; index < this.stages.Count; index++)
        {
          list.Add(this.stages[index]);
          list.Add(this.afterStages[index]);
        }
        list.Add(this.journeyFinish);
        list.Add(this.postFinish);
        return list.ToArray();
      }
    }

    /// <summary>
    /// Adds one stage row and its following liaison section as a pair, both shown empty, which
    /// keeps the two lists the same length. The new row stays hidden until AddStageIfPossible marks
    /// it shown.
    /// </summary>
    private void AddStageControl()
    {
      StageControlInner inner = new StageControlInner(this, this.stagesPanel);
      inner.ShowData(new CourseControl[0]);
      this.stages.Add(inner);
      LiaisonControls liaisonControls = new LiaisonControls(this, this.stagesPanel);
      liaisonControls.ShowData(new CourseControl[0]);
      this.afterStages.Add(liaisonControls);
    }

    /// <summary>
    /// Reuses the first stage row that is neither showing nor holding loaded controls. Only when no
    /// row qualifies is a new pair appended and shown. So a new stage removed before saving can
    /// come back, but a row that loaded saved controls is never reused.
    /// </summary>
    private void AddStage()
    {
      this.view.RedrawSmoothly(delegate()
      {
        bool addStageControl = false;
        for (int index = 0; index < this.stages.Count; index++)
        {
          if (this.stages[index].AddStageIfPossible())
          {
            addStageControl = true;
            break;
          }
        }
        if (!addStageControl)
        {
          this.AddStageControl();
          this.stages[this.stages.Count - 1].AddStageIfPossible();
        }
        this.Configure();
      }
      );
    }

    /// <summary>
    /// Recomputes each widget's visibility, required and enabled state from visible, enabled,
    /// readOnly and the two check boxes, then lets every section do the same. Any change to those
    /// inputs calls this again.
    /// </summary>
    public void Configure()
    {
      this.view.RedrawSmoothly(delegate()
      {
        this.freeOrder.Visible = this.visible;
        this.freeOrder.Enabled = this.EnabledInternal;
        this.freeOrderExplain.Visible = this.visible && !this.readOnly;
        this.freeOrderExplain.Text = this.freeOrder.Value ? "Stages done in any order can optionally be done multiple times with the best N to count. However it is not possible to do a cumulative result after each stage." : "Stages done in a fixed order must be done once and only once. Optionally you can include the cumulative result after each stage.";
        this.multiRun.Visible = this.visible && this.freeOrder.Value;
        this.multiRun.Enabled = this.EnabledInternal;
        // The punch window box applies only to fixed-order stages. It is also hidden when existing
        // stage starts disagree, and the explanation label then says so instead.
        this.startPunchWindow.Visible = this.visible && !this.freeOrder.Value && !this.existingStartPunchWindowMismatch;
        this.startPunchWindow.Enabled = this.EnabledInternal;
        this.startPunchWindowExplain.Visible = this.visible && !this.freeOrder.Value;
        if (this.existingStartPunchWindowMismatch)
        {
          this.startPunchWindowExplain.Text = "Existing stage start punch windows do not all match - maintain via Control Masters.";
        }
        else
        {
          this.startPunchWindowExplain.Text = "Stage start Control Masters use last punch in this window (optional)";
        }
        this.addStage.Visible = this.visible && !this.readOnly;
        this.addStage.Enabled = this.EnabledInternal;
        this.titles[0].Visible = this.visible && this.freeOrder.Value && this.multiRun.Value;
        this.titles[1].Visible = this.visible && this.freeOrder.Value && this.multiRun.Value;
        this.titles[2].Visible = this.visible && this.freeOrder.Value && this.multiRun.Value;
        this.titles[3].Visible = this.visible && this.freeOrder.Value && this.multiRun.Value && !this.readOnly;
        foreach (StageControlCourseControls stageControl in this.StageControlsInCourseOrder)
        {
          stageControl.Configure();
        }
      }
      );
    }

    /// <summary>
    /// Editing is possible only when the control is enabled and not read-only; every section uses
    /// this for its Enabled flags.
    /// </summary>
    private bool EnabledInternal
    {
      get { return this.enabled && !this.readOnly; }
    }

    public bool Enabled
    {
      set 
      { 
        this.enabled = value;
        this.Configure(); 
      }
    }
    private bool enabled = true;

    public bool Visible
    {
      get { return this.visible; }
      set 
      { 
        this.visible = value;
        this.Configure(); 
      }
    }
    private bool visible = true;

    /// <summary>
    /// Splits the course's controls into one array per section, in StageControlsInCourseOrder
    /// order. It first adds stage rows until there is one per stage name, so the stage index lookup
    /// below finds a row. Unstaged controls are placed by number first: negative goes to preStart,
    /// the start and finish numbers go to the journey sections, and above 1000 goes to postFinish.
    /// Otherwise they are placed by position: before the first stage they go to postStart, later to
    /// the liaison after the latest stage.
    /// </summary>
    private CourseControl[][] CutUpCourse(Course course)
    {
      if (course != null && course.UseStages)
      {
        while (this.stages.Count < course.StageNames.Length)
        {
          AddStageControl();
        }
      }
      Dictionary< StageControlCourseControls, List< CourseControl > > dict = new Dictionary< StageControlCourseControls, List< CourseControl > >();
      foreach (StageControlCourseControls sectionControl in StageControlsInCourseOrder)
      {
        dict.Add(sectionControl, new List< CourseControl >());
      }
      if (course != null)
      {
        // index is the current stage row and advances at each stage start. Example: unstaged 1,
        // stage A start, A finish, unstaged 5, stage B start puts 1 in postStart, A's two controls
        // in stages[0], 5 in afterStages[0] and B in stages[1].
        int index = -1;
        foreach (CourseControl courseControl in course.OnlyVariant.Controls)
        {
          if (String.IsNullOrEmpty(courseControl.StageName))
          {
            if (courseControl.Number < 0)
            {
              dict[this.preStart].Add(courseControl);
            }
            else if (courseControl.Number == CourseControl.StartControlNumber)
            {
              dict[this.journeyStart].Add(courseControl);
            }
            else if (courseControl.Number == CourseControl.FinishControlNumber)
            {
              dict[this.journeyFinish].Add(courseControl);
            }
            else if (courseControl.Number > 1000)
            {
              dict[this.postFinish].Add(courseControl);
            }
            else if (index < 0)
            {
              dict[this.postStart].Add(courseControl);
            }
            else
            {
              dict[this.afterStages[index]].Add(courseControl);
            }
          }
          else
          {
            if (courseControl.IsStageStart)
            {
              index++;
            }
            dict[this.stages[index]].Add(courseControl);
          }
        }
      }
      // The section list is read again here because the loop at the top may have added stage rows.
      List< CourseControl[] > array = new List< CourseControl[] >();
      foreach (StageControlCourseControls sectionControl in StageControlsInCourseOrder)
      {
        array.Add(dict[sectionControl].ToArray());
      }
      return array.ToArray();
    }

    /// <summary>
    /// Loads a course, or null, into the form. The options default to free order and a single run,
    /// and are read from the controls only for a course that CanUseStageControl accepts. The
    /// section list is taken after CutUpCourse, which may grow it, so both arrays line up.
    /// </summary>
    public void ShowData(Course course)
    {
      this.startPunchWindow.TimeFormat = this.view.DataTableCacheGet.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);

      this.existingStartPunchWindowMismatch = false;
      this.freeOrder.Value = true;
      this.multiRun.Value = false;
      if (course != null && StageControl< T >.CanUseStageControl(course))
      {
        this.freeOrder.Value = StageControl< T >.GetStagesType(course) == StagesType.AllFreeOrder;
        ControlMaster existingStartControlMaster = null;
        foreach (CourseControl courseControl in course.OnlyVariant.Controls)
        {
          // Multi-run is switched on if any free-order stage finish carries a multi-run config.
          if (courseControl.IsStageFinish && (courseControl.ControlType & ControlType.FreeOrder) > 0 && courseControl.MultiRunConfig != null)
          {
            this.multiRun.Value = true;
          }
          // Every stage start is compared with the first one's master. Any difference in punch
          // window or minimum-times override sets the mismatch flag, and then no common window is
          // shown or later written.
          if (courseControl.IsStageStart)
          {
            if (existingStartControlMaster == null)
            {
              existingStartControlMaster = courseControl.ControlMaster;
            }
            else
            {
              if (CommonFunctions.CompareTimes(existingStartControlMaster.PunchWindow, courseControl.ControlMaster.PunchWindow, false) != 0
                  || existingStartControlMaster.UseMinTimesOverride != courseControl.ControlMaster.UseMinTimesOverride)
              {
                this.existingStartPunchWindowMismatch = true;
              }
            }
          }
        }
        if (existingStartControlMaster != null && !this.existingStartPunchWindowMismatch)
        {
          this.startPunchWindow.Value = existingStartControlMaster.PunchWindow;
        }
      }
      CourseControl[][] cutUpCourse = this.CutUpCourse(course);
      StageControlCourseControls[] stageControlsInCourseOrder = this.StageControlsInCourseOrder;
      for (int index = 0; index < stageControlsInCourseOrder.Length; index++)
      {
        stageControlsInCourseOrder[index].ShowData(cutUpCourse[index]);
      }
    }

    /// <summary>
    /// Set by ShowData. When true, Configure hides the window box and saving a stage start leaves
    /// its punch window alone.
    /// </summary>
    private bool existingStartPunchWindowMismatch;

    /// <summary>
    /// Requires at least one showing stage, then runs every section's checks without stopping
    /// early, so all errors are flagged on screen at once.
    /// </summary>
    public bool ExtraValidation()
    {
      bool validationOk = true;

      int stageCount = 0;
      foreach (StageControlInner stageControlInner in this.stages)
      {
        if (stageControlInner.Showing)
        {
          stageCount++;
        }
      }
      if (stageCount == 0)
      {
        this.addStage.ValidationError = "You must add at least one stage.";
        validationOk = false;
      }

      foreach (StageControlCourseControls stageControl in this.StageControlsInCourseOrder)
      {
        if (!stageControl.ExtraValidation())
        {
          validationOk = false;
        }
      }

      return validationOk;
    }

    /// <summary>
    /// Saves the form into courseForSave inside the transaction. It restarts the warnings and the
    /// temporary number counter and reslices the course's current controls. It then asks each
    /// section, in course order, for the controls to keep, passing the number of the last control
    /// kept so far, or −1 if none, so numbering runs on across sections.
    /// </summary>
    public void UpdateCourse(DataTransaction transaction, Course courseForSave)
    {
      this.saveWarnings.Clear();
      this.nextTempImpossibleControlNumber = -999;

      CourseControl[][] cutUpCourse = this.CutUpCourse(courseForSave);
      StageControlCourseControls[] stageControlsInCourseOrder = this.StageControlsInCourseOrder;
      List< CourseControl > controlsSaved = new List< CourseControl >();
      for (int index = 0; index < stageControlsInCourseOrder.Length; index++)
      {
        // Example with no journey start: preStart keeps a control numbered −2, so postStart sees a
        // negative number, starts at 1 and renumbers two liaisons to 1 and 2. The first stage then
        // gets 2 and numbers from 3.
        int lastControlNumber = -1;
        if (controlsSaved.Count > 0)
        {
          lastControlNumber = controlsSaved[controlsSaved.Count - 1].Number;
        }
        controlsSaved.AddRange(stageControlsInCourseOrder[index].ControlsForSave(transaction, courseForSave, cutUpCourse[index], lastControlNumber));
      }
      // Any existing control that no section returned is deleted; this is how removed stages and
      // cleared journey start or finish controls leave the course. A new course has nothing to
      // delete.
      if (!courseForSave.IsNewRecord)
      {
        foreach (CourseControl courseControl in courseForSave.OnlyVariant.Controls)
        {
          if (!controlsSaved.Contains(courseControl))
          {
            courseControl.Delete(transaction, false);
          }
        }
      }

      // When journey time is shown but there is no finish control, the control nearest the end
      // with a number below 1000 is renumbered to 1000.
      if (courseForSave.StageOptions.ShowJourneyTime && courseForSave.OnlyVariant.FinishControl == null)
      {
        CourseControl[] courseControls = courseForSave.OnlyVariant.Controls;
        for (int index = courseControls.Length - 1; index >= 0; index--)
        {
          if (courseControls[index].Number < 1000)
          {
            courseControls[index].Number = 1000;
            break;
          }
        }
      }

      // Applies to fixed-order courses only: a control whose master has interim results gets a
      // warning unless it is a stage finish with interim settings for that stage's cumulative
      // result.
      if (!this.freeOrder.Value)
      {
        foreach (CourseControl courseControl in courseForSave.OnlyVariant.Controls)
        {
          if (courseControl.ControlMaster.InterimResults)
          {
            if (!courseControl.IsStageFinish || courseForSave.InterimResultSettingsForStageCumulative(courseControl.StageName) == null)
            {
              this.saveWarnings.Add(courseControl.ControlMaster.Event.ControlNamingModel.CourseControlNameLong(courseControl) + " is flagged for cumulative but interim results are not possible.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Reset to −999 on each save and counted up, so each parked control gets a distinct negative
    /// number: −999, −998 and so on.
    /// </summary>
    private int nextTempImpossibleControlNumber;

    /// <summary>
    /// Returns a copy of the warnings gathered by the last UpdateCourse.
    /// </summary>
    public string[] SaveWarnings
    {
      get { return this.saveWarnings.ToArray(); }
    }
    private List< string > saveWarnings = new List< string >();

    /// <summary>
    /// One control master entry box. When editable it takes a published code of up to 3 characters;
    /// when read-only it shows the course control's long name and is never required.
    /// </summary>
    private class ControlMasterControl
    {
      public ControlMasterControl(StageControl< T > stageControl, LayoutBase layoutBase, string labelPrefix)
      {
        this.stageControl = stageControl;
        this.stageControl.allControlMasterControls.Add(this);
        this.codeOrDescription = new TextBoxText(layoutBase);
        if (!stageControl.readOnly)
        {
          this.codeOrDescription.Label = labelPrefix + " Published Code";
          this.codeOrDescription.Length = 3;
        }
        else
        {
          this.codeOrDescription.Label = labelPrefix + " Control";
          this.codeOrDescription.Required = false;
          this.codeOrDescription.Enabled = false;
        }
      }

      /// <summary>
      /// Required only when visible and editable, so hidden rows never block validation.
      /// </summary>
      public void Configure(bool visible, bool required)
      {
        this.codeOrDescription.Visible = visible;
        this.codeOrDescription.Required = required && visible != false && !stageControl.readOnly;
        this.codeOrDescription.Enabled = stageControl.EnabledInternal;
      }

      public void ShowData(CourseControl value)
      {
        if (value == null)
        {
          this.codeOrDescription.Value = null;
          return;
        }
        this.codeOrDescription.Value = stageControl.readOnly ? stageControl.view.DataTableCacheGet.Event.ControlNamingModel.CourseControlNameLong(value) : value.ControlMaster.PublishedCode;
      }

      private StageControl< T > stageControl;
      private TextBoxText codeOrDescription;

      /// <summary>
      /// Fails only when both boxes hold the same non-empty text. The message is written only if
      /// this box has no error yet, so the first message found is the one shown.
      /// </summary>
      public bool ValidateCodeNotTheSameAs(ControlMasterControl other, string validationError)
      {
        bool ok = true;
        if (!String.IsNullOrEmpty(this.codeOrDescription.Value) && !String.IsNullOrEmpty(other.codeOrDescription.Value) && this.codeOrDescription.Value == other.codeOrDescription.Value)
        {
          if (String.IsNullOrEmpty(this.codeOrDescription.ValidationError))
          {
            this.codeOrDescription.ValidationError = validationError;
          }
          ok = false;
        }
        return ok;
      }

      /// <summary>
      /// Compares this box with every other visible box in the same StageControl and stops at the
      /// first clash.
      /// </summary>
      public bool ValidateCodeUnique(string validationError)
      {
        bool ok = true;
        foreach (ControlMasterControl controlMasterControl in this.stageControl.allControlMasterControls)
        {
          if (controlMasterControl == this || !controlMasterControl.codeOrDescription.Visible)
          {
            continue;
          }
          if (!this.ValidateCodeNotTheSameAs(controlMasterControl, validationError))
          {
            ok = false;
            break;
          }
        }
        return ok;
      }

      public bool GotValue()
      {
        return !String.IsNullOrEmpty(this.codeOrDescription.Value);
      }

      /// <summary>
      /// Points courseControl at the master found or created for the entered code, then updates the
      /// master's stations, description, interim flag and punch window, and saves it. The master
      /// counts as shared if another visible box here holds the same code, or if it is an existing
      /// master used by another course. Sharing decides whether the master's own settings may be
      /// overwritten or only the course control's.
      /// </summary>
      public void SaveControlMasterAndUpdateControlForSave(DataTransaction transaction, CourseControl courseControl, string description, bool interim, bool shouldAdjustPunchWindow)
      {
        Event eventRecord = this.stageControl.view.DataTableCacheGet.Event;
        ControlMaster controlMaster = ControlMaster.FindOrCreate(eventRecord, this.codeOrDescription.Value);
        courseControl.ControlMaster = controlMaster;
        if (controlMaster.IsNewRecord)
        {
          // Station information is only generated for new masters with a numeric code of at most
          // 511. With SI-Card 5 allowed (it holds codes only up to 255), codes 256 to 511 also get a
          // second station at code minus 256. Example: 300 adds stations 300 and 44.
          int intValue;
          if (!Int32.TryParse(this.codeOrDescription.Value, out intValue))
          {
            this.stageControl.saveWarnings.Add(this.codeOrDescription.Value + " is non-numeric therefore has not had any station information generated.");
          }
          else if (intValue > 511)
          {
            this.stageControl.saveWarnings.Add(this.codeOrDescription.Value + " is > " + 511.ToString() + " therefore has not had any station information generated.");
          }
          else
          {
            controlMaster.AddStation(new StationConfigCourse(StationMode.Control, intValue));
            if (eventRecord.CardTypesAllowed.HasFlag(CardType.Card5) && intValue > 255)
            {
              controlMaster.AddStation(new StationConfigCourse(StationMode.Control, intValue - 256));
            }
          }
        }

        // Shared use within this form is checked first; other courses are looked up only when
        // sharing is not already known.
        bool shouldSaveWarnIlleagibleIfInControlMaster = false;
        foreach (ControlMasterControl controlMasterControl in this.stageControl.allControlMasterControls)
        {
          if (controlMasterControl == this || !controlMasterControl.codeOrDescription.Visible 
            || controlMasterControl.codeOrDescription.Value != this.codeOrDescription.Value)
          {
            continue;
          }
          shouldSaveWarnIlleagibleIfInControlMaster = true;
          break;
        }

        // Deciding on whether a control master has been used before is not as easy as
        // ControlMaster.GetCoursesWithControl
        // as user may have just added this ControlMaster to a stage and has not saved it yet!

        List< CourseControl > coursesWithControlMaster = new List< CourseControl >();
        // Only the first other course found is examined. Its controls that use this master are
        // collected only when course-control descriptions are allowed, for the all-agree test
        // below.
        if (!controlMaster.IsNewRecord && !shouldSaveWarnIlleagibleIfInControlMaster)
        {
          foreach (Course course in Course.GetCoursesWithControl(controlMaster))
          {
            if (course != courseControl.CourseVariant.Course)
            {
              shouldSaveWarnIlleagibleIfInControlMaster = true;
              if (!eventRecord.ControlNamingModel.AllowCourseControlDescription)
              {
                break;
              }
              foreach (CourseVariant courseVariant in course.Variants)
              {
                foreach (CourseControl courseControl2 in courseVariant.Controls)
                {
                  if (courseControl2.ControlMaster == controlMaster)
                  {
                    coursesWithControlMaster.Add(courseControl2);
                  }
                }
              }
              break;
            }
          }
        }

        // If the description equals the master's, the course control inherits it. If the master is
        // unshared or has no description, the master takes it. Otherwise the text goes on the
        // master only if every collected control elsewhere already uses the same text; failing
        // that, it goes on this course control alone.
        if (controlMaster.Description == description)
        {
          courseControl.Description = null;
        }
        else if (!shouldSaveWarnIlleagibleIfInControlMaster || String.IsNullOrEmpty(controlMaster.Description))
        {
          controlMaster.Description = description;
        }
        else
        {
          // With nothing collected this stays true, so the text goes on the course control.
          // Example: if the other course's controls all say "Bridge" and the description is
          // "Bridge", their own descriptions are cleared and saved, and the master gets "Bridge".
          bool clearExistingAndSave = true;
          if (coursesWithControlMaster.Count > 0)
          {
            clearExistingAndSave = false;
            foreach (CourseControl thisOne in coursesWithControlMaster)
            {
              if (thisOne.Description != description)
              {
                clearExistingAndSave = true;
                break;
              }
            }
          }
          if (!clearExistingAndSave)
          {
            foreach (CourseControl thisOne in coursesWithControlMaster)
            {
              thisOne.Description = null;
              thisOne.Save(transaction, false, false);
            }
            courseControl.Description = null;
            controlMaster.Description = description;
          }
          else
          {
            // Putting text on the course control needs a naming model that allows it. A naming
            // model that uses descriptions but does not allow course-control ones is replaced by
            // the CodeOnly model, the event is saved, and a warning is added.
            if (eventRecord.ControlNamingModel.UseDescription && !eventRecord.ControlNamingModel.AllowCourseControlDescription)
            {
              eventRecord.ControlNamingModel = ControlNamingModel.GetControlNamingModel(ControlNamingModel.ControlNamingModelEnum.CodeOnly);
              eventRecord.Save(transaction, false, false);
              this.stageControl.saveWarnings.Add("Course Control descriptions have been turned ON because the same Control Master has been used more than once.");
            }
            courseControl.Description = description;
          }
        }

        // An unshared master takes the interim flag as given. A shared master can be switched on
        // but never off; asking for off while it is on only adds a warning.
        if (!shouldSaveWarnIlleagibleIfInControlMaster)
        {
          controlMaster.InterimResults = interim;
        }
        else if (interim)
        {
          controlMaster.InterimResults = true;
        }
        else if (controlMaster.InterimResults)
        {
          this.stageControl.saveWarnings.Add(description + " is set to cumulative elsewhere so cannot be turned off.");
        }
        // Only stage starts ask for this. Free-order stages clear the window to null, while
        // fixed-order ones take the form's window. UseMinTimesOverride becomes false when there is
        // a window and null when there is none.
        if (shouldAdjustPunchWindow)
        {
          TimeSpan? newPunchWindow = null;
          if (!this.stageControl.freeOrder.Value)
          {
            newPunchWindow = this.stageControl.startPunchWindow.Value;
          }
          if (CommonFunctions.CompareTimes(newPunchWindow, controlMaster.PunchWindow, false) != 0)
          {
            controlMaster.PunchWindow = newPunchWindow;
            controlMaster.UseMinTimesOverride = newPunchWindow == null ? (bool?) null : false;
            if (shouldSaveWarnIlleagibleIfInControlMaster)
            {
              this.stageControl.saveWarnings.Add(description + " has had its punch window adjusted but as it is used in multiple places it should be checked.");
            }
          }
        }

        controlMaster.Save(transaction, false, false);
      }
    }

    /// <summary>
    /// One section of the course. ShowData receives its slice from CutUpCourse. ControlsForSave
    /// gets the same slice plus the last number used before it, and returns the controls to keep,
    /// already renumbered.
    /// </summary>
    private abstract class StageControlCourseControls
    {
      public StageControlCourseControls(StageControl< T > stageControl)
      {
        this.stageControl = stageControl;
      }

      private StageControl< T > stageControl;

      protected StageControl< T > StageControl
      {
        get { return this.stageControl; }
      }

      public virtual bool ExtraValidation()
      {
        return true;
      }

      public abstract void ShowData(CourseControl[] controls);
      public abstract void Configure();
      public abstract CourseControl[] ControlsForSave(DataTransaction transaction, Course courseForSave, CourseControl[] existingControls, int lastControlNumber);

      /// <summary>
      /// An existing control whose number changes is first saved at a temporary negative number.
      /// The new number, also used as the published number, is then set in memory.
      /// </summary>
      protected void ChangeControlNumber(DataTransaction transaction, CourseControl courseControl, int newNumber)
      {
        if (!courseControl.IsNewRecord && courseControl.Number != newNumber)
        {
          this.SaveControlToDisableChecks(transaction, courseControl);
        }
        courseControl.Number = newNumber;
        courseControl.PublishedNumber = newNumber;
      }

      /// <summary>
      /// Saves the control with the next temporary number from StageControl and no stage name.
      /// Stage rows set the stage name again straight after, while a hidden stage leaves its
      /// controls like this before UpdateCourse deletes them.
      /// </summary>
      protected void SaveControlToDisableChecks(DataTransaction transaction, CourseControl courseControl)
      {
        courseControl.Number = this.StageControl.nextTempImpossibleControlNumber++;
        courseControl.StageName = null;
        courseControl.Save(transaction, false, false);
      }
    }

    /// <summary>
    /// Read-only list of the unstaged controls in one section, shown only when the section holds
    /// some.
    /// </summary>
    private class LiaisonControls : StageControlCourseControls
    {
      public LiaisonControls(StageControl< T > stageControl, LayoutBase layoutBase) : base(stageControl)
      {
        this.textBox = new TextBoxText(layoutBase);
        this.textBox.Label = "Liaison Control(s)";
        this.textBox.Required = false;
        this.textBox.Enabled = false;
        this.blankRow = new Label(layoutBase);
      }

      public override void ShowData(CourseControl[] controls)
      {
        // GotLinearControls marks a section that has any control without the FreeOrder flag. Stage
        // validation treats such a section as the boundary between groups of free-order stages.
        this.gotControls = controls.Length > 0;
        this.gotLinearControls = false;
        foreach(CourseControl courseControl in controls)
        {
          if ((courseControl.ControlType & ControlType.FreeOrder) == 0)
          {
            this.gotLinearControls = true;
            break;
          }
        }
        this.textBox.Value = CommonFunctions.GenericJoin< CourseControl >("; ", controls, CourseControlLegend);
      }

      /// <summary>
      /// Gives the long name, plus the time limit when the leg is a liaison with a limit.
      /// </summary>
      private string CourseControlLegend(CourseControl courseControl)
      {
        string legend = courseControl.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(courseControl);
        if (courseControl.ExcludeFromTime == CourseControl.LegTimeExcluded.LiaisonWithLimit)
        {
          legend += " (Limit: " + courseControl.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, courseControl.ExcludedLimit) + ")";
        }

        return legend;
      }

      private TextBoxText textBox;
      private Label blankRow;

      public bool GotLinearControls
      {
        get { return this.gotLinearControls; }
      }

      public override void Configure()
      {
        this.textBox.Visible = StageControl.visible && this.gotControls;
        this.blankRow.Visible = this.textBox.Visible;
      }

      /// <summary>
      /// Renumbers only controls numbered 1 to 999, in their current order, continuing from
      /// lastControlNumber, or from 1 when it is negative; zero, negative and 1000+ numbers are
      /// kept. Every control is returned, so none is deleted. Example: lastControlNumber 4 and
      /// controls 7 and 9 become 5 and 6.
      /// </summary>
      public override CourseControl[] ControlsForSave(DataTransaction transaction, Course courseForSave, CourseControl[] existingControls, int lastControlNumber)
      {
        int nextControlNumber;
        if (lastControlNumber < 0)
        {
          nextControlNumber = 1;
        }
        else
        {
          nextControlNumber = lastControlNumber + 1;
        }
        foreach(CourseControl courseControl in existingControls)
        {
          if (courseControl.Number <= 0 || courseControl.Number >= 1000)
          {
            continue;
          }
          this.ChangeControlNumber(transaction, courseControl, nextControlNumber++);
        }

        return existingControls;
      }

      private bool gotControls;
      private bool gotLinearControls;
    }

    /// <summary>
    /// The optional journey start or finish, edited through a single control master box.
    /// </summary>
    private class JourneyStartOrFinish : StageControlCourseControls
    {
      public JourneyStartOrFinish(StageControl< T > stageControl, bool isFinish) : base(stageControl)
      {
        this.isFinish = isFinish;

        LayoutPanel controlMasterPanel = new LayoutPanel(stageControl.view, true);
        this.controlMaster = new ControlMasterControl(stageControl, controlMasterPanel, "Journey " + (isFinish ? "Finish" : "Start"));
        this.linearHelp = new Label(controlMasterPanel);
        this.linearHelp.Text = "Leave blank if you wish to use " + (isFinish ? "Last Stage Finish" : "First Stage Start") + ".";

        this.blankRow = new Label(stageControl.view);
      }
      private bool isFinish;
      private ControlMasterControl controlMaster;
      private Label linearHelp;
      private Label blankRow;

      /// <summary>
      /// An empty slice blanks the box; more than one control in the slice throws
      /// ArgumentException.
      /// </summary>
      public override void ShowData(CourseControl[] controls)
      {
        if (controls.Length == 0)
        {
          this.controlMaster.ShowData(null);
          return;
        }
        if (controls.Length > 1)
        {
          throw new ArgumentException("Cannot have more than one journey start or finish!");
        }
        this.controlMaster.ShowData(controls[0]);
      }

      /// <summary>
      /// Shown only while journey time is shown. The code is required only for free-order stages;
      /// in fixed order it may be left blank, as linearHelp explains.
      /// </summary>
      public override void Configure()
      {
        bool visible = StageControl.visible && this.StageControl.getShowJourneyTime();
        this.controlMaster.Configure(visible, StageControl.freeOrder.Value);
        this.linearHelp.Visible = visible && !this.StageControl.freeOrder.Value;
        this.blankRow.Visible = visible;
      }

      /// <summary>
      /// Checked only while journey time is shown: the code must differ from every other visible
      /// master box.
      /// </summary>
      public override bool ExtraValidation()
      {
        bool ok = base.ExtraValidation();
        if (this.StageControl.getShowJourneyTime())
        {
          if (!this.controlMaster.ValidateCodeUnique("Journey " + (this.isFinish ? "Finish" : "Start") + " must be unique for the course."))
          {
            ok = false;
          }
        }
        return ok;
      }

      /// <summary>
      /// Returns nothing when journey time is off or the box is blank, so UpdateCourse deletes any
      /// existing control. Otherwise it reuses the first existing control or creates one, and sets
      /// its type to None when it is new or free-order. It gives it the fixed start or finish
      /// number and saves the master with no interim flag and no punch window change.
      /// </summary>
      public override CourseControl[] ControlsForSave(DataTransaction transaction, Course courseForSave, CourseControl[] existingControls, int lastControlNumber)
      {
        if (!this.StageControl.getShowJourneyTime() || !this.controlMaster.GotValue())
        {
          return new CourseControl[0];
        }

        List< CourseControl > controls = new List< CourseControl >(existingControls);
        if (controls.Count == 0)
        {
          controls.Add(new CourseControl(courseForSave.OnlyVariant, false));
        }
        if (controls[0].IsNewRecord || (controls[0].ControlType & ControlType.FreeOrder) > 0)
        {
          controls[0].ControlType = ControlType.None;
        }
        controls[0].Number = isFinish ? CourseControl.FinishControlNumber : CourseControl.StartControlNumber;

        this.controlMaster.SaveControlMasterAndUpdateControlForSave(transaction, controls[0], "Journey " + (this.isFinish ? "Finish" : "Start"), false, false);
        return controls.ToArray();
      }
    }

    /// <summary>
    /// One stage row: name, optional multi-run counts, cumulative flag, start and finish masters,
    /// and read-only displays of the liaison limit and mid-stage controls. shouldShow says whether
    /// the row takes part in the course; gotControls says whether ShowData loaded any controls into
    /// it.
    /// </summary>
    private class StageControlInner : StageControlCourseControls
    {
      public StageControlInner(StageControl< T > stageControl, LayoutBase layoutBase) : base(stageControl)
      {
        this.liaisonLimitInfo = new TextBoxTime(layoutBase);
        this.liaisonLimitInfo.Label = "Liaison Limit";
        this.liaisonLimitInfo.Required = false;
        this.liaisonLimitInfo.Enabled = false;

        LayoutPanel stageNamePanel = new LayoutPanel(layoutBase, true);
        this.stageName = new TextBoxText(stageNamePanel);
        this.stageName.Label = "Stage Name";
        this.stageName.Length = 30;
        this.stageRunsToCount = new TextBoxInteger(stageNamePanel);
        this.stageMaximumRuns = new TextBoxInteger(stageNamePanel);
        this.stageMaximumRuns.Required = false;
        this.interim = new CheckBox(stageNamePanel);
        this.interim.Text = "Cumulative?";
        this.removeStage = new Button(stageNamePanel);
        this.removeStage.SetImage("Minus.gif");
        this.removeStage.Text = "Remove Stage";
        this.removeStage.ClickDelegate = RemoveStage;
        
        this.startControlMaster = new ControlMasterControl(stageControl, layoutBase, "Start");
        this.midStageControls = new TextBoxText(layoutBase);
        this.midStageControls.Label = "Mid-Stage Controls";
        this.midStageControls.Enabled = false;
        this.midStageControls.Required = false;
        this.finishControlMaster = new ControlMasterControl(stageControl, layoutBase, "Finish");
        this.blankRow = new Label(layoutBase);
      }

      /// <summary>
      /// Only hides the row; its controls are parked and then deleted when the course is saved.
      /// </summary>
      private void RemoveStage()
      {
        this.shouldShow = false;
        this.StageControl.Configure();
      }

      /// <summary>
      /// Resets every field, then fills it from the slice: the first control is the stage start,
      /// the last is the finish, and those between are mid-stage controls. With a single control,
      /// that control is shown as the finish and the start box stays blank. Multi-run, the void
      /// word and the cumulative flag are read from the finish control.
      /// </summary>
      public override void ShowData(CourseControl[] controls)
      {
        this.gotControls = controls.Length > 0;
        this.shouldShow = false;
        this.liaisonLimitInfo.Value = null;
        this.stageName.Value = null;
        this.stageRunsToCount.Value = null;
        this.stageMaximumRuns.Value = null;
        this.interim.Value = false;
        this.startControlMaster.ShowData(null);
        this.midStageControls.Value = null;
        this.finishControlMaster.ShowData(null);
        if (controls.Length > 0)
        {
          this.shouldShow = true;
          if (controls[0].ExcludeFromTime == CourseControl.LegTimeExcluded.LiaisonWithLimit)
          {
            this.liaisonLimitInfo.Value = controls[0].ExcludedLimit;
          }
          this.stageName.Value = controls[0].StageName;
          if (this.StageControl.readOnly && !String.IsNullOrEmpty(controls[controls.Length - 1].StageConfig.StageVoidWord))
          {
            this.stageName.Value += " " + StageTimeKey.VoidLegend(controls[controls.Length - 1].StageConfig.StageVoidWord);
          }
          if (controls[controls.Length - 1].MultiRunConfig != null)
          {
            this.stageRunsToCount.Value = controls[controls.Length - 1].MultiRunConfig.RunsToCount;
            if (controls[controls.Length - 1].MultiRunConfig.MaximumRuns != null)
            {
              this.stageMaximumRuns.Value = controls[controls.Length - 1].MultiRunConfig.MaximumRuns.Value;
            }
          }
          this.interim.Value = controls[controls.Length - 1].ControlMaster.InterimResults;

          if (controls.Length > 1)
          {
            this.startControlMaster.ShowData(controls[0]);
          }
          this.finishControlMaster.ShowData(controls[controls.Length - 1]);

          List< string > midStageControls = new List< string >();
          // Example: five controls give three mid-stage entries (indexes 1 to 3), joined with ";
          // ".
          for (int index = 1; index < controls.Length - 1; index++)
          {
            string legend = controls[index].CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(controls[index]);
            string comment = controls[index].TimeoutDetails;
            if (!String.IsNullOrEmpty(comment))
            {
              legend += " " + comment;
            }
            midStageControls.Add(legend);
          }
          this.midStageControls.Value = String.Join("; ", midStageControls.ToArray());
        }
      }

      /// <summary>
      /// Runs-to-count and maximum runs appear only for free-order multi-run stages, and the
      /// cumulative box only in fixed order. Start and finish codes are required whenever the row
      /// is visible.
      /// </summary>
      public override void Configure()
      {
        bool visible = StageControl.visible && this.shouldShow;
        this.liaisonLimitInfo.Visible = visible && this.liaisonLimitInfo.Value != null;
        this.stageName.Visible = visible;
        this.stageName.Required = this.stageName.Visible;
        this.stageName.Enabled = StageControl.EnabledInternal;
        this.stageRunsToCount.Visible = visible && StageControl.freeOrder.Value && StageControl.multiRun.Value;
        this.stageRunsToCount.Required = this.stageRunsToCount.Visible;
        this.stageRunsToCount.Enabled = StageControl.EnabledInternal;
        this.stageMaximumRuns.Visible = this.stageRunsToCount.Visible;
        this.stageMaximumRuns.Enabled = StageControl.EnabledInternal;
        this.interim.Visible = visible && !this.StageControl.freeOrder.Value;
        this.interim.Enabled = StageControl.EnabledInternal;
        this.removeStage.Visible = visible && !this.StageControl.readOnly;
        this.removeStage.Enabled = StageControl.EnabledInternal;

        this.startControlMaster.Configure(visible, true);
        this.midStageControls.Visible = visible && !String.IsNullOrEmpty(this.midStageControls.Value);
        this.finishControlMaster.Configure(visible, true);
        this.blankRow.Visible = visible;
      }

      /// <summary>
      /// The finish must differ from the start. In free order, both codes must also differ from the
      /// start and finish of every other showing stage in the same group; a group is bounded by
      /// liaison sections that hold linear controls.
      /// </summary>
      public override bool ExtraValidation()
      {
        bool ok = base.ExtraValidation();
        if (this.shouldShow)
        {
          if (!this.finishControlMaster.ValidateCodeNotTheSameAs(this.startControlMaster, "Finish must be a different code to the start."))
          {
            ok = false;
          }
          if (this.StageControl.freeOrder.Value)
          {
            // beforeStageInner is emptied at each linear liaison met before this row, and the scan
            // stops at the first linear liaison after it. So the list ends up holding the other
            // showing stages of this row's group, on both sides. Example: with stages A and B, a
            // linear liaison, then C, A is checked against B and C against none.
            List< StageControlInner > beforeStageInner = new List< StageControlInner >();
            bool meNext = false;
            foreach (StageControlCourseControls thisOne in this.StageControl.StageControlsInCourseOrder)
            {
              StageControlInner inner = thisOne as StageControlInner;
              if (inner != null)
              {
                if (inner == this)
                {
                  meNext = true;
                }
                else if (inner.shouldShow)
                {
                  beforeStageInner.Add(inner);
                }
              }
              LiaisonControls liaisonControls = thisOne as LiaisonControls;
              if (liaisonControls != null && liaisonControls.GotLinearControls)
              {
                if (meNext)
                {
                  break;
                }
                beforeStageInner.Clear();
              }
            }
            foreach (StageControlInner thatOne in beforeStageInner)
            {
              if (!this.startControlMaster.ValidateCodeNotTheSameAs(thatOne.startControlMaster, "Free-order stages may not use the same code twice."))
              {
                ok = false;
              }
              if (!this.startControlMaster.ValidateCodeNotTheSameAs(thatOne.finishControlMaster, "Free-order stages may not use the same code twice."))
              {
                ok = false;
              }
              if (!this.finishControlMaster.ValidateCodeNotTheSameAs(thatOne.startControlMaster, "Free-order stages may not use the same code twice."))
              {
                ok = false;
              }
              if (!this.finishControlMaster.ValidateCodeNotTheSameAs(thatOne.finishControlMaster, "Free-order stages may not use the same code twice."))
              {
                ok = false;
              }
            }
          }
        }
        return ok;
      }

      /// <summary>
      /// A hidden row parks each existing control and returns none, so UpdateCourse deletes them.
      /// Otherwise it keeps the existing controls, or creates a start and a finish for a new stage.
      /// It numbers them on, sets stage name and type, puts any multi-run config on the finish, and
      /// saves both masters.
      /// </summary>
      public override CourseControl[] ControlsForSave(DataTransaction transaction, Course courseForSave, CourseControl[] existingControls, int lastControlNumber)
      {
        if (!this.shouldShow)
        {
          foreach (CourseControl courseControl in existingControls)
          {
            SaveControlToDisableChecks(transaction, courseControl);
          }
          return new CourseControl[0];
        }

        List< CourseControl > controls = new List< CourseControl >(existingControls);
        if (controls.Count == 0)
        {
          controls.Add(new CourseControl(courseForSave.OnlyVariant, false));
          controls.Add(new CourseControl(courseForSave.OnlyVariant, false));
        }
        // Example: lastControlNumber 3 with a start, one mid-stage control and a finish gives 4, 5
        // and 6. When nothing numbered comes before, numbering starts at 0 if journey time is
        // shown, else at 1.
        int nextControlNumber;
        if (lastControlNumber >= 0)
        {
          nextControlNumber = lastControlNumber + 1;
        }
        else if (this.StageControl.getShowJourneyTime())
        {
          nextControlNumber = 0;
        }
        else
        {
          nextControlNumber = 1;
        }
        foreach (CourseControl courseControl in controls)
        {
          this.ChangeControlNumber(transaction, courseControl, nextControlNumber++);
          courseControl.StageName = this.stageName.Value;
          // In free order the whole type becomes FreeOrder if the flag is missing; in fixed order
          // it is reset to None if the flag is present. New controls always get one of the two.
          if (this.StageControl.freeOrder.Value)
          {
            if (courseControl.IsNewRecord || (courseControl.ControlType & ControlType.FreeOrder) == 0)
            {
              courseControl.ControlType = ControlType.FreeOrder;
            }
          }
          else if (courseControl.IsNewRecord || (courseControl.ControlType & ControlType.FreeOrder) > 0)
          {
            courseControl.ControlType = ControlType.None;
          }
        }

        // The multi-run config lives on the finish only. Runs-to-count is read with .Value.Value,
        // so the box must be filled; Configure makes it required in this mode.
        if (!this.StageControl.freeOrder.Value || !this.StageControl.multiRun.Value)
        {
          controls[controls.Count - 1].MultiRunConfig = null;
        }
        else
        {
          controls[controls.Count - 1].MultiRunConfig = new CourseControlConfig.CourseControlMultiRun();
          controls[controls.Count - 1].MultiRunConfig.RunsToCount = this.stageRunsToCount.Value.Value;
          controls[controls.Count - 1].MultiRunConfig.MaximumRuns = this.stageMaximumRuns.Value;
        }

        // The start master is never interim, and its punch window is adjusted unless existing
        // start windows disagreed. The finish master is interim only for a fixed-order stage
        // marked cumulative, and its punch window is left alone.
        this.startControlMaster.SaveControlMasterAndUpdateControlForSave(
          transaction, 
          controls[0],
          this.stageName.Value + ": START", 
          false, 
          !this.StageControl.existingStartPunchWindowMismatch);
        this.finishControlMaster.SaveControlMasterAndUpdateControlForSave(
          transaction,
          controls[controls.Count - 1],
          this.stageName.Value + ": FINISH", 
          !this.StageControl.freeOrder.Value && this.interim.Value, 
          false);

        return controls.ToArray();
      }

      /// <summary>
      /// Succeeds only for a row that is hidden and loaded no controls, and then marks it shown. A
      /// row hidden by Remove Stage after a load keeps gotControls and is not reused.
      /// </summary>
      public bool AddStageIfPossible()
      {
        if (this.gotControls || this.shouldShow)
        {
          return false;
        }
        this.shouldShow = true;
        return true;
      }

      /// <summary>
      /// ExtraValidation counts the rows where this is true.
      /// </summary>
      public bool Showing
      {
        get { return this.shouldShow; }
      }

      private bool gotControls;
      private bool shouldShow;
      private TextBoxTime liaisonLimitInfo;      
      private TextBoxText stageName;
      private TextBoxInteger stageRunsToCount;
      private TextBoxInteger stageMaximumRuns;
      private CheckBox interim;
      private Button removeStage;
      private ControlMasterControl startControlMaster;
      private TextBoxText midStageControls;
      private ControlMasterControl finishControlMaster;
      private Label blankRow;
    }

    /// <summary>
    /// Result of GetStagesType for a course's staged controls.
    /// </summary>
    private enum StagesType
    {
      AllLinear,
      AllFreeOrder,
      Mixture
    };
  }
}
