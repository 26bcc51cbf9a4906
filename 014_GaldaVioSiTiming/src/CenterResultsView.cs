/*
 * Groups four child views for uploading enduro results and shows a red title label describing
 * them. The view only applies to courses that use stages.
 */
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class CenterResultsView : View<SiTiming>, ICourseTypeRestrictedView
  {
    public CenterResultsView(SiTiming application, View parentView)
      : base(application, parentView, false)
    {
      // stuff for uploading directly to the online results site (it'll sort out the proper place in navigation panel)
      this.AddToNavigationPanel(new EnduroResultLoaderView(application, this));
      this.AddToNavigationPanel(new EnduroResultExportFileView(application, this));
      // The two last-finisher export views are built the same way and differ only in the boolean
      // passed, false and then true.
      this.AddToNavigationPanel(new LastFinisherEnduroResultExportView(application, this, false));
      this.AddToNavigationPanel(new LastFinisherEnduroResultExportView(application, this, true));
    }

    protected override void DelayedBuild()
    {
      var centreResultsDescription = new Label(this);
      centreResultsDescription.SetFont(Label.FontType.Title, System.Drawing.Color.Red);
      centreResultsDescription.Text =
        "These options are for uploading results on to timing.results.example";
    }

    public override string GetName()
    {
      return "Center Results";
    }

    /// <summary>
    /// Only courses with UseStages set pass, so courses without stages are excluded from this view.
    /// </summary>
    public bool CourseAllowed(SiTimingBase.Course course)
    {
      return course.UseStages;
    }
  }
}
