/*
 * A disabled text box, not marked required, that shows the text report of one IReportable or of
 * several; its height defaults to 500, SetHeight can change it, and Validate always accepts it.
 */
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
  public class LogWindowReportable : TextBox
  {
    private int height = 500;

    public LogWindowReportable(LayoutBase layoutBase)
      : base(layoutBase)
    {
      this.Required = false;
      this.Enabled = false;
    }

    public void SetHeight(int height)
    {
      // Takes effect at the next layout pass, when the base Resize reads GetHeight.
      this.height = height;
    }

    protected override int GetHeight()
    {
      return this.height;
    }

    public void ShowReport(IReportable reportable)
    {
      this.SetTextBoxValue(reportable.Report());
    }

    public void ShowReports(IReportable[] reportables)
    {
      // Reports are separated by two CRLF pairs, leaving a blank line between each report's block.
      this.SetTextBoxValue(CommonFunctions.GenericJoin<IReportable>("\r\n\r\n", reportables, delegate (IReportable reportable)
      {
        return reportable.Report();
      }));
    }

    protected override void DoClear()
    {
      this.SetTextBoxValue(string.Empty);
    }

    protected internal override bool Validate()
    {
      return true;
    }
  }
}
