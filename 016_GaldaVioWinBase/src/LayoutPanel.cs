/*
 * Nests a WinForms Panel inside a parent layout. The constructor registers this panel as one of
 * the parent's layout items and adds the panel as one of the parent's controls. The containing
 * view comes from the parent, and the margins leave room for a single-line border only while
 * Border is set.
 */
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
  public class LayoutPanel : LayoutBase
  {
    private LayoutBase layoutBase;
    private Panel panel;
    private bool border;

    public LayoutPanel(LayoutBase layoutBase, bool horizontalFlow = true)
      : base(horizontalFlow)
    {
      this.layoutBase = layoutBase;
      layoutBase.AddLayoutItem(this);
      this.panel = CreatePanel(layoutBase.ContainingView.Application);
      layoutBase.AddWinformsControls(panel);
    }

    internal override View ContainingView
    {
      get
      {
        return layoutBase.ContainingView;
      }
    }

    protected override int TopMargin
    {
      get
      {
        return border ? 2 : 0;
      }
    }

    protected override int BottomMargin
    {
      get
      {
        return border ? 4 : 0;
      }
    }

    /// <summary>
    /// Left and right margins mirror top and bottom: 2 and 4 pixels with a border, and 0 without
    /// one.
    /// </summary>
    protected override int LeftMargin
    {
      get
      {
        return TopMargin;
      }
    }

    protected override int RightMargin
    {
      get
      {
        return BottomMargin;
      }
    }

    public bool Border
    {
      set
      {
        this.border = value;
        this.panel.BorderStyle = value ? BorderStyle.FixedSingle : BorderStyle.None;
      }
    }
  }
}
