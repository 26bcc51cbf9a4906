/*
 * Lets an operator add manual punches that all carry the mini mass start's start time and the
 * first Control Master station's control code and mode. The caller must set MiniMassStart before
 * the view opens, because the open-time check and punch creation both read it. The view is hidden
 * unless the event uses non-download data. It refuses to open when the Control Master has no
 * stations, which keeps the first-station lookup in punch creation in range.
 */
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
  public class AddMiniMassStartByRaceNumberView : ManualPunchViewBase, ICourseTypeRestrictedView
  {

    /// <summary>
    /// Assigned only through the write-only MiniMassStart property; it stays null until that setter
    /// runs.
    /// </summary>
    private GaldaVio.SiTimingBase.MiniMassStart miniMassStart;


    public AddMiniMassStartByRaceNumberView(SiTiming application, View parentView)
      : base(application, parentView)
    {
    }

    public override string GetName()
    {
      return "Add by Race Number";
    }

    public bool CourseAllowed(Course course)
    {
      // Only courses whose start takes its time from the mini mass start may use this view.
      return course.StartContainsPrecedence(TimePrecedence.MiniMass);
    }

    protected override bool CanShowView()
    {
      bool returnValue = base.CanShowView();
      // Any setting other than Yes hides the view, whatever the base class decided.
      if (DataTableCacheGet.Event.UseNonDownloadData != UseNonDownloadData.Yes)
        returnValue = false;
      return returnValue;
    }

    protected override string CanOpenViewError()
    {
      string returnValue = base.CanOpenViewError();
      // Guards CreateNonDownloadPunch, which indexes Stations[0] for every punch.
      if (miniMassStart.ControlMaster.Stations.Length == 0)
        returnValue = "Control Master does not have any station information.";
      return returnValue;
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();

      // Collecting starts only after the base has shown its data.
      this.StartCollecting();
    }

    protected override NonDownloadPunch CreateNonDownloadPunch(int cardNumber)
    {
      Event eventObj = DataTableCacheGet.Event;
      // Each punch gets the same time, parsed from the mini mass start time as a manual entry for
      // this event, whatever card number is given.
      PunchData punchData = new PunchData(cardNumber, PunchDateTime.ParseManualEntry(miniMassStart.MassStartTime, eventObj), miniMassStart.ControlMaster.Stations[0].ControlCode, miniMassStart.ControlMaster.Stations[0].StationMode);
      // Marked New so the punch is treated as freshly added rather than loaded from storage.
      punchData.PunchStatus = PunchDataStatus.New;
      return (new NonDownloadPunch(eventObj, punchData));
    }

    public MiniMassStart MiniMassStart
    {
      set { miniMassStart = value; }
    }
  }
}
