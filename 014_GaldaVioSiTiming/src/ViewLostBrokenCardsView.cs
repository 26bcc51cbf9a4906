/*
 * Lists every entry whose SI-Card is recorded as lost or broken, one grid row per card returned by
 * EntryEvent.GetLostCardEntries. DelayedBuild creates the eight-column grid with fixed widths, and
 * OpenViewShowData needs that grid to exist. OpenViewShowData hides the columns the event does not
 * use, sets the titles, builds every row, and hands all rows to the grid in one SetData call.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public partial class ViewLostBrokenCardsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
  {
    private GridNoData grid;

    public ViewLostBrokenCardsView(SiTiming application, View parentView)
      : base(application, parentView, false)
    {
    }

    public override string GetName()
    {
      return "Lost/Broken SI-Cards";
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      Event e = DataTableCacheGet.Event;
      // Column indexes here match the titles and cells below: 1 bib, 3 category, 4 club, 5
      // country. A hidden column still gets a title slot and cell values.
      grid.setColumnHide(1, !e.BibNumberApplies(false));
      grid.setColumnHide(3, e.CombinedEvent.CategoryType == null);
      grid.setColumnHide(4, e.CombinedEvent.ClubType == null);
      grid.setColumnHide(5, !e.CombinedEvent.UseCountry);
      string[] titles = new string[grid.getColumnCount()];
      titles[0] = "SI-Card";
      titles[1] = SiCard.BibNumberTypeLabel(e, false);
      titles[2] = "Name";
      // The category and club titles stay null when their type is absent, and the lines above hide
      // those columns.
      if (e.CombinedEvent.CategoryType != null)
        titles[3] = e.CombinedEvent.CategoryType.Label;
      if (e.CombinedEvent.ClubType != null)
        titles[4] = e.CombinedEvent.ClubType.Label;
      titles[5] = "Country";
      titles[6] = "Course/Class";
      titles[7] = "Safety Comment";
      grid.SetTitles(titles);
      List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
      foreach (SiCard card in EntryEvent.GetLostCardEntries(e))
      {
        GridCell[] cells = new GridCell[grid.getColumnCount()];
        // The archive lookup only supplies the short label. A card with no archive record passes
        // null as the label.
        CardArchive cardArchive = CardArchive.FindByCardNumber(Application.Database, card.CardNumber);
        cells[0] = new GridCell(
          CardArchive.FormatCardNumberWithShortCode(
            card.CardNumber,
            cardArchive == null ? null : cardArchive.CardLabel));
        cells[1] = Application.GridCellDisplayBibNumber(card.BibNumberForDisplay(false));
        cells[2] = new GridCell(card.EntryEvent.Entry.NameForDisplay);
        cells[3] = new GridCell(card.EntryEvent.Entry.Category);
        cells[4] = new GridCell(card.EntryEvent.Club);
        cells[5] = new GridCell(card.EntryEvent.Country);
        // This builds "Blue/M21" when the class should print its name, "Blue" when it should not,
        // and an empty string when the entry has no class.
        string c = "";
        if (card.EntryEvent.Class != null)
        {
          c += card.EntryEvent.Class.Course.Name;
          if (card.EntryEvent.Class.ShouldPrintClassName)
            c += "/" + card.EntryEvent.Class.Name;
        }
        cells[6] = new GridCell(c);
        cells[7] = new GridCell(card.EntryEvent.SafetyComment);
        rows.Add(new GridNoData.GridNoDataRow(cells));
      }
      grid.SetData(rows.ToArray());
    }
  }
}
