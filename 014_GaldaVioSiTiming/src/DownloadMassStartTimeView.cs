/*
 * Reads a mass start time from a downloaded card. SaveDownload picks a punch from the download,
 * shows its details and time, and reveals the save button. SaveEnabled follows that button's
 * visibility, so saving only becomes possible once a usable punch has been read, and
 * OpenViewShowData hides the button again. Save hands the shown time to the mass start control and
 * passes ClosePortsAndView and Application.LogException to it as callbacks.
 */
using GaldaVio.Base;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DownloadMassStartTimeView : DownloadViewBase<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
  {
    private TextBoxText punchDetails;
    private MassStartTimeReadControl massStartTimeReadControl;
    private Button saveButtonAtBottom;

    public DownloadMassStartTimeView(SiTiming application, View parentView)
      : base(application, parentView, true, false, false)
    {}

    /// <summary>
    /// Controls are created here rather than in the empty constructor, and each takes this view as
    /// its parent.
    /// </summary>
    protected override void DelayedBuild()
    {
      base.DelayedBuild();

      punchDetails = new TextBoxText(this);
      punchDetails.Label = "Punch";
      // A read-only field showing the chosen punch as text; SaveDownload fills it in.
      punchDetails.Enabled = false;
      punchDetails.Required = false;

      massStartTimeReadControl = new MassStartTimeReadControl(this);

      saveButtonAtBottom = new Button(this);
      saveButtonAtBottom.Text = "Save";
      saveButtonAtBottom.SetImage("Save.gif");
      saveButtonAtBottom.ClickDelegate = new Button.ButtonClickDelegate(SaveFromButton);
    }

    public override string GetName()
    {
      return "Download Mass Start Time";
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();

      // Every open clears the shown time and hides the save button, which turns SaveEnabled off
      // until a new card is read.
      massStartTimeReadControl.ShowMassStartTime(null);
      saveButtonAtBottom.Visible = false;
    }

    protected override StationConfigCourse[] GetAllowedStationConfig()
    {
      return GetAllowedDownloadConfig(false);
    }

    protected override bool CardTypeSiacAllowed
    {
      get { return true; }
    }

    protected override void SaveDownload(DownloadData downloadData)
    {
      // Because the loop keeps overwriting, the last punch wins among those whose station mode is
      // set and is not Start. For example, with modes Start, X, null, Y in that order, the Y punch
      // is chosen.
      IPunchData punch = null;
      foreach (IPunchData punchData in downloadData.AllPunches)
      {
        if (punchData.PunchStationMode != null && punchData.PunchStationMode != StationMode.Start)
        {
          punch = punchData;
        }
      }

      // With no qualifying punch, only an error is shown, and the shown time and the save button
      // stay as they were.
      if (punch == null)
      {
        Application.ShowError("No start time!");
      }
      else
      {
        punchDetails.Value = PunchDataHelper.ToString(punch);
        massStartTimeReadControl.ShowMassStartTime(punch.PunchDateTime);
        saveButtonAtBottom.Visible = true;
      }

      // This runs in both branches, so the navigation panel and toolbar are refreshed after
      // SaveEnabled may have changed.
      Application.RefreshNavigationPanelAndToolbar();
    }

    /// <summary>
    /// The bottom button raises the application's Save action rather than calling Save directly.
    /// </summary>
    private void SaveFromButton()
    {
      Application.DoAction(WinAction.Save);
    }

    protected override bool ExtraValidation()
    {
      bool ret = base.ExtraValidation();

      // Course selection is only checked while ports are open; this step can turn the base result
      // false but never true.
      if (PortsOpen())
      {
        if (!massStartTimeReadControl.ValidateCoursesSelected)
          ret = false;
      }

      return ret;
    }

    public override bool SaveEnabled
    {
      get
      {
        return saveButtonAtBottom.Visible;
      }
    }

    public void Save()
    {
      massStartTimeReadControl.Save(ClosePortsAndView, Application.LogException);
    }

    /// <summary>
    /// Passed to the mass start control as a callback; it closes the ports before closing the view.
    /// </summary>
    private void ClosePortsAndView()
    {
      ClosePorts();
      Application.CloseView();
    }

  }
}
