namespace GaldaVio.SiTiming
{
  partial class ViewLostBrokenCardsView
  {
    protected override void DelayedBuild()
    {
      grid = new WinBase.GridNoData(this, 8);
      grid.setColumnWidths(new int[] { 100, 50, 150, 50, 80, 50, 100, 200 });
    }
  }
}
