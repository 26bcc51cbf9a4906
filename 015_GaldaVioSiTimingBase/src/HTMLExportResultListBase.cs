/*
 * Builds the HTML results tables of an exported results page and, when the coordinator has Ajax
 * enabled, the per-table markup and JSON data files that go with it. A page collects its
 * HTMLFileTable objects, details sets and search types in shared lists as they are constructed, so
 * table numbers and detail-set indices follow construction order. Each table is described by an
 * array of ColumnInformation entries. RenderTable turns that array into header rows plus a hidden
 * metadata row, adding an extra column for every sort key. HTMLFileTableRow.ToJavascriptArray
 * emits row values in that same column order, as JSON arrays of HTML strings. HTMLFileEvent adds
 * event-specific search labels and eligibility lookup on top.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using GaldaVio;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
  public partial class HTMLExport
  {
    #region HTMLFile
    abstract partial class HTMLFile : HTMLFileBaseWithOnlineResultsMetaTags, IHTMLFile
    {
      /// <summary>
      /// Lists the files this page produces. In Ajax mode each table adds its table-markup file and
      /// its data file, in table order, and the page itself always comes last. Without Ajax the
      /// array holds only this page, since the tables are then rendered inline.
      /// </summary>
      public IHTMLFile[] FilesExported
      {
        get
        {
          List<IHTMLFile> toReturn = new List<IHTMLFile>();
          if (coordinator.ajax != null)
          {
            foreach (HTMLFileTable table in this.tables)
            {
              toReturn.Add(table.TableFile());
              toReturn.Add(table.AjaxFile());
            }
          }
          toReturn.Add(this);
          return toReturn.ToArray();
        }
      }

      /// <summary>
      /// Gives the label for a search type. The five named values get fixed text, and any other
      /// value falls back to the formatted enum name. Event pages override this to relabel Club.
      /// </summary>
      protected virtual string SearchTypeToString(SearchType searchType)
      {
        switch (searchType)
        {
          case SearchType.RelayTeamName: return "Team Name";
          case SearchType.Name: return "Name";
          case SearchType.CompetitorNames: return "Competitor Names";
          case SearchType.Number: return "Number";
          case SearchType.Club: return "Club";
          default: return CommonFunctions.FormatEnumName(searchType.ToString());
        }
      }

      /// <summary>
      /// Heading for one results table; MenuGroup is optional and stays null when not given.
      /// </summary>
      protected struct TableTitle
      {
        public string Title;
        public string MenuGroup;

        public TableTitle(string title, string menuGroup = null)
        {
          Title = title;
          MenuGroup = menuGroup;
        }
      }

      /// <summary>
      /// One sort key of a column. SortName goes into the sort button's tooltip as "Sort by ...",
      /// and SortLetter, when not empty, is the button's visible text.
      /// </summary>
      protected struct SortInfo
      {
        public string SortName;
        public string SortLetter;

        public SortInfo(string sortName, string sortLetter = null)
        {
          this.SortName = sortName;
          this.SortLetter = sortLetter;
        }
      }

      /// <summary>
      /// Named group of columns. The constructor adds the instance to the owning page's detailsSets
      /// list. Its position in that list, and so the "detail-setN" CSS class RenderTable gives its
      /// columns, is fixed by the order in which sets are created.
      /// </summary>
      protected class DetailsSetInfo
      {
        private string setName;
        private string subSetOf;
        private bool defaultUnchecked;

        public DetailsSetInfo(HTMLFile html, string setName, string subSetOf = null, bool defaultUnchecked = false)
        {
          html.detailsSets.Add(this);
          this.setName = setName;
          this.subSetOf = subSetOf;
          this.defaultUnchecked = defaultUnchecked;
        }

        public string SetName { get { return setName; } }
        public string SubSetOf { get { return subSetOf; } }
        public bool DefaultUnchecked { get { return defaultUnchecked; } }
      }

      /// <summary>
      /// Text for a header cell, with the number of columns it spans, an optional alignment that
      /// replaces the column's own, and an optional link target.
      /// </summary>
      protected class TitleInfo
      {
        private string title;
        private int colspan;
        private Alignment? alignmentOverride;
        private string url;

        public TitleInfo(string title, int colspan = 1, Alignment? alignmentOverride = null, string url = null)
        {
          this.title = title;
          this.colspan = colspan;
          this.alignmentOverride = alignmentOverride;
          this.url = url;
        }

        public bool GotTitle { get { return !string.IsNullOrEmpty(title); } }

        /// <summary>
        /// Leaves the cell untouched when the title is empty. With a URL, the title is HTML-encoded
        /// inside an anchor and the cell is flagged as raw markup so it is not encoded a second
        /// time. Without a URL, the plain title is stored and the flag is left as it was.
        /// </summary>
        public void SetCellContent(HTML5Table.Cell cell)
        {
          if (!string.IsNullOrEmpty(title))
          {
            if (string.IsNullOrEmpty(url))
            {
              cell.Content = title;
            }
            else
            {
              cell.Content = "<a href=\"" + url + "\">" + System.Web.HttpUtility.HtmlEncode(title) + "</a>";
              cell.ContentNotToBeEncoded = true;
            }
          }
        }

        public int Colspan { get { return colspan; } }
        public Alignment? AlignmentOverride { get { return alignmentOverride; } }
      }

      /// <summary>
      /// Describes one table column. A null entry in a table's column array is allowed and is
      /// skipped wherever the array is walked.
      /// </summary>
      protected class ColumnInformation
      {
        private Alignment alignment;
        private TitleInfo title;
        private DetailsSetInfo detailsSet;
        private TitleInfo topTitle;
        private SearchType? searchType;
        private SortInfo[] sortInfo;
        private bool sectionStart;
        private bool sectionEnd;
        private string[] extraCssClasses;

        public ColumnInformation(
          Alignment alignment,
          TitleInfo title,
          DetailsSetInfo detailsSet = null,
          TitleInfo topTitle = null,
          SearchType? searchType = null,
          SortInfo[] sortInfo = null,
          bool sectionStart = false,
          bool sectionEnd = false,
          string[] extraCssClasses = null)
        {
          this.alignment = alignment;
          this.title = title;
          this.detailsSet = detailsSet;
          this.topTitle = topTitle;
          this.searchType = searchType;
          // Null sort info and null CSS class lists become empty arrays, so RenderTable and
          // ToJavascriptArray can read Length without null checks.
          this.sortInfo = sortInfo == null ? new SortInfo[0] : sortInfo;
          this.sectionStart = sectionStart;
          this.sectionEnd = sectionEnd;
          this.extraCssClasses = extraCssClasses == null ? new string[0] : extraCssClasses;
        }

        public Alignment Alignment { get { return alignment; } }
        public TitleInfo Title { get { return title; } }
        public DetailsSetInfo DetailsSet { get { return detailsSet; } }
        public TitleInfo TopTitle { get { return topTitle; } }
        public SearchType? SearchType { get { return searchType; } }
        public SortInfo[] SortInfo { get { return sortInfo; } }
        public bool SectionStart { get { return sectionStart; } }
        public bool SectionEnd { get { return sectionEnd; } }
        public string[] ExtraCssClasses { get { return extraCssClasses; } }
      }

      /// <summary>
      /// One results table on a page. It holds the column layout and the rows added to it, renders
      /// the table's surrounding block and headers, and produces the Ajax table and data files.
      /// </summary>
      protected class HTMLFileTable
      {
        private HTMLFile html;
        private TableTitle title;
        private ColumnInformation[] columnInformation;
        private string courseInfo;
        private string[] awardLevelLines;
        private int tableNumber;

        /// <summary>
        /// Maps an alignment to the CSS class used on header and column cells; other values fall
        /// back to the lower-cased enum name.
        /// </summary>
        private static string AlignmentToCssClass(Alignment alignment)
        {
          switch (alignment)
          {
            case Alignment.Left: return "left";
            case Alignment.Centre: return "centre";
            case Alignment.Right: return "right";
            default: return alignment.ToString().ToLower();
          }
        }

        private List<HTMLFileTableRow> rows = new List<HTMLFileTableRow>();

        public HTMLFileTable(
          HTMLFile html,
          TableTitle title,
          ColumnInformation[] columnInformation,
          string courseInfo = null,
          string[] awardLevelLines = null)
        {
          this.html = html;
          this.title = title;
          this.columnInformation = columnInformation;
          this.courseInfo = courseInfo;
          this.awardLevelLines = awardLevelLines;
          // The number is the count before this table is added, so tables are numbered 0, 1, 2 and
          // so on, and each number equals the table's index in html.tables. It feeds every element
          // id and both Ajax filenames.
          this.tableNumber = html.tables.Count;
          html.tables.Add(this);
          // Collects the page's search types from the columns, each type listed once, in order of
          // first appearance.
          foreach (ColumnInformation info in columnInformation)
          {
            if (info != null && info.SearchType != null)
            {
              if (!html.searchTypes.Contains(info.SearchType.Value))
              {
                html.searchTypes.Add(info.SearchType.Value);
              }
            }
          }
        }

        public TableTitle Title { get { return title; } }
        public int TableNumber { get { return this.tableNumber; } }
        /// <summary>
        /// A table is hidden only in final results, and only when it has no rows.
        /// </summary>
        public bool Suppress { get { return html.coordinator.finalForResults && rows.Count == 0; } }

        /// <summary>
        /// Writes this table's block. The header, message and course info are skipped when the
        /// table is suppressed, but the table container and award lines are always written.
        /// </summary>
        public void Render(HTML5 html)
        {
          using (html.OpenElement("div", new HTML5.Attribute("id", "results-block" + tableNumber.ToString()), new HTML5.Attribute("class", "results-block")))
          {
            if (!Suppress)
            {
              using (html.OpenElement("div", new HTML5.Attribute("class", "results-block-header")))
              {
                using (html.OpenElement("div", new HTML5.Attribute("class", "results-block-title")))
                {
                  html.AddElement("h3", title.Title);
                }
              }
              if (this.html.coordinator.ajax != null)
              {
                html.AddElement("div", new HTML5.Attribute("id", "results-table-column-count" + tableNumber.ToString()), new HTML5.Attribute("class", "results-table-column-count"));
              }
              html.AddElement("div", new HTML5.Attribute("class", "clear"));
              // The not-started block is written whenever a message is configured. Its text
              // depends on gotAnyRows, which is set when any row is added to any table of the
              // page, so Render must run after all rows exist. If some table has rows, the text
              // asks the reader to choose another; otherwise it is the event-not-started message.
              if (!string.IsNullOrEmpty(this.html.coordinator.eventNotStartedMessage))
              {
                string text;
                string classAttribute;
                if (this.html.gotAnyRows)
                {
                  text = "No " + this.html.MenuTitle + " for " + Title.Title + ". Please choose another.";
                  classAttribute = "select-message";
                }
                else
                {
                  text = this.html.coordinator.eventNotStartedMessage;
                  classAttribute = "information-message";
                }
                using (html.OpenElement("div", new HTML5.Attribute("id", "not-started" + tableNumber.ToString()), new HTML5.Attribute("class", classAttribute + " not-started")))
                {
                  html.AddElement("p", text);
                }
              }
              if (!string.IsNullOrEmpty(courseInfo))
              {
                using (html.OpenElement("p", new HTML5.Attribute("class", "results-block-info")))
                {
                  html.AddValue(courseInfo);
                }
              }
            }
            using (html.OpenElement("div", new HTML5.Attribute("id", "results-block-table" + tableNumber.ToString())))
            {
              // In Ajax mode this container is left empty, and the table markup goes to the
              // separate file made by TableFile.
              if (this.html.coordinator.ajax == null)
              {
                RenderTable(html);
              }
            }
            if (awardLevelLines != null && awardLevelLines.Length > 0)
            {
              using (html.OpenElement("div"))
              {
                html.AddAttribute("class", "award-levels");
                foreach (string line in awardLevelLines)
                {
                  html.AddElement("p", line);
                }
              }
            }
          }
        }

        public string TableFilename
        {
          // For a page file "results.html" and table 2 this gives "results_2_table.txt"; any
          // directory part of filenameNoPath is dropped.
          get { return Path.GetFileNameWithoutExtension(html.filenameNoPath) + "_" + tableNumber.ToString() + "_table.txt"; }
        }

        public IHTMLFile TableFile()
        {
          // The content comes from a callback, so the table is rendered into a fresh HTML5
          // document only when the file is written.
          return new OtherTextFile(TableFilename, "text/html", (TextWriter textWriter, bool addWhiteSpace) =>
          {
            HTML5 tableHtml = new HTML5();
            RenderTable(tableHtml);
            tableHtml.Render(textWriter, false, addWhiteSpace);
          });
        }

        /// <summary>
        /// True as soon as one non-null column has at least one sort key.
        /// </summary>
        public bool GotAnySorts
        {
          get
          {
            for (int columnNo = 0; columnNo < columnInformation.Length; columnNo++)
            {
              if (columnInformation[columnNo] != null && columnInformation[columnNo].SortInfo.Length > 0)
              {
                return true;
              }
            }
            return false;
          }
        }

        /// <summary>
        /// Builds three header rows of equal length: a top row of group titles, a row of column
        /// titles with sort buttons, and a hidden row whose cells carry each column's metadata as
        /// CSS classes and data attributes. Every sort key adds an extra column after its column,
        /// so the table is wider than the column array. No data rows are added here;
        /// RenderJavascriptArray writes them in the same column order.
        /// </summary>
        private void RenderTable(HTML5 html)
        {
          bool gotTopTitle = false;

          List<HTML5Table.Cell> topRowCells = new List<HTML5Table.Cell>();
          List<HTML5Table.Cell> titleRowCells = new List<HTML5Table.Cell>();
          List<HTML5Table.Cell> cellsInitial = new List<HTML5Table.Cell>();

          // Number of columns, counting the current one, still covered by the last top cell and
          // the last title cell. While a count is above zero, a column widens that cell instead of
          // getting its own.
          int gotColspanTop = 0;
          int gotColspanTitle = 0;
          // Counts sort columns across the whole table, so the numbers in results-sortK classes
          // and sortTable calls run on from column to column. Example: two sort keys on the first
          // column and one on the fourth give 0, 1 and 2.
          int sortColumnNo = 0;

          HTML5Table.Cell topTitleCell = null;
          HTML5Table.Cell titleCell = null;
          for (int columnNo = 0; columnNo < columnInformation.Length; columnNo++)
          {
            if (columnInformation[columnNo] != null)
            {
              // Example: a top title with colspan 3 sets the count to 3 at its own column, and the
              // end-of-loop decrement makes it 2. The next two columns raise the cell's Colspan to
              // 2 and then 3 and add empty placeholder cells. The fourth column starts a new cell.
              if (gotColspanTop > 0)
              {
                topTitleCell.Colspan += 1;
                topRowCells.Add(new HTML5Table.Cell(null));
              }
              else
              {
                // Columns without a top title still get an empty top cell, so the top row has a
                // cell at every position.
                topTitleCell = new HTML5Table.Cell(null);
                topRowCells.Add(topTitleCell);
                gotColspanTop = 0;
                if (columnInformation[columnNo].TopTitle != null)
                {
                  gotTopTitle = true;
                  columnInformation[columnNo].TopTitle.SetCellContent(topTitleCell);
                  gotColspanTop = columnInformation[columnNo].TopTitle.Colspan;
                  topTitleCell.AddCssClass("section-top");
                  if (columnInformation[columnNo].TopTitle.AlignmentOverride != null)
                  {
                    topTitleCell.AddCssClass(AlignmentToCssClass(columnInformation[columnNo].TopTitle.AlignmentOverride.Value));
                  }
                  else
                  {
                    topTitleCell.AddCssClass(AlignmentToCssClass(columnInformation[columnNo].Alignment));
                  }
                }
              }
              if (gotColspanTitle > 0)
              {
                titleCell.Colspan += 1;
                titleRowCells.Add(new HTML5Table.Cell(null));
              }
              else
              {
                // Unlike the top title, every non-null column needs a Title, since it is
                // dereferenced here.
                titleCell = new HTML5Table.Cell(null);
                columnInformation[columnNo].Title.SetCellContent(titleCell);
                titleRowCells.Add(titleCell);
                gotColspanTitle = columnInformation[columnNo].Title.Colspan;
                if (columnInformation[columnNo].Title.AlignmentOverride != null)
                {
                  titleCell.AddCssClass(AlignmentToCssClass(columnInformation[columnNo].Title.AlignmentOverride.Value));
                }
                else
                {
                  titleCell.AddCssClass(AlignmentToCssClass(columnInformation[columnNo].Alignment));
                }
              }

              HTML5Table.Cell cellInitial = new HTML5Table.Cell(null);
              cellsInitial.Add(cellInitial);
              // The metadata row gets one cell per content column, marked as not orderable.
              cellInitial.AddExtraAttribute(new HTML5.Attribute("data-orderable", "false", true));

              List<string> columnClasses = new List<string>();
              columnClasses.Add(AlignmentToCssClass(columnInformation[columnNo].Alignment));
              columnClasses.AddRange(columnInformation[columnNo].ExtraCssClasses);
              if (columnInformation[columnNo].SectionStart)
              {
                // The count includes the cell just added, so the first column never gets a
                // section-start border.
                if (cellsInitial.Count > 1)
                {
                  columnClasses.Add("section-start");
                  // The class goes on whichever top and title cells currently cover this column,
                  // which may be a spanning cell opened by an earlier column.
                  topTitleCell.AddCssClass("section-start");
                  titleCell.AddCssClass("section-start");
                }
              }
              if (columnInformation[columnNo].SectionEnd)
              {
                // Finds the next non-null column. Section-end is added only when such a column
                // exists and does not itself start a section. So the last column gets none, and
                // neither does a boundary already marked by the next column's section-start.
                ColumnInformation nextColumnInfo = null;
                for (int i = columnNo + 1; i < columnInformation.Length; i++)
                {
                  if (columnInformation[i] != null)
                  {
                    nextColumnInfo = columnInformation[i];
                    break;
                  }
                }
                if (nextColumnInfo != null && nextColumnInfo.SectionStart == false)
                {
                  columnClasses.Add("section-end");
                  topTitleCell.AddCssClass("section-end");
                  titleCell.AddCssClass("section-end");
                }
              }
              cellInitial.AddExtraAttribute(new HTML5.Attribute("data-column-classes", string.Join(" ", columnClasses.ToArray())));
              // Columns in a details set get "detail-set" plus the set's index in the page's
              // detailsSets list, compared by reference. Columns without a set get plain
              // "detail-set".
              string detailSetCssClass = "detail-set";
              if (columnInformation[columnNo].DetailsSet != null)
              {
                for (int detailSetNo = 0; detailSetNo < this.html.detailsSets.Count; detailSetNo++)
                {
                  if (this.html.detailsSets[detailSetNo] == columnInformation[columnNo].DetailsSet)
                  {
                    detailSetCssClass += detailSetNo.ToString(); break;
                  }
                }
              }
              cellInitial.AddCssClass(detailSetCssClass);
              if (columnInformation[columnNo].SearchType != null)
              {
                // Uses the enum's numeric value, so a Club column gets "search-column4".
                cellInitial.AddCssClass("search-column" + ((int)columnInformation[columnNo].SearchType.Value).ToString());
              }

              SortInfo[] sortInfos = columnInformation[columnNo].SortInfo;
              if (sortInfos.Length > 0)
              {
                titleCell.AddCssClass("nowrap");
                // Sort buttons are appended as raw markup. So the title text is encoded here
                // first, or replaced by a non-breaking space when empty, and the cell is marked
                // not to be encoded again. A title that already holds link markup is left alone.
                if (!titleCell.ContentNotToBeEncoded)
                {
                  if (!string.IsNullOrEmpty(titleCell.Content))
                  {
                    titleCell.Content = System.Web.HttpUtility.HtmlEncode(titleCell.Content);
                  }
                  else
                  {
                    titleCell.Content = "&nbsp;";
                  }
                  titleCell.ContentNotToBeEncoded = true;
                }
                // Each sort key becomes a hidden column. Placeholders keep the top and title rows
                // aligned, a metadata cell with data-type position is added, and both covering
                // cells widen by one so the title also spans the sort column. The button calls
                // sortTable with the table number and the sort column number.
                foreach (SortInfo sortInfo in sortInfos)
                {
                  int thisSortColumnNo = sortColumnNo++;
                  topRowCells.Add(new HTML5Table.Cell(null));
                  titleRowCells.Add(new HTML5Table.Cell(null));
                  HTML5Table.Cell sortCell = new HTML5Table.Cell(null);
                  sortCell.AddCssClass("results-sort" + thisSortColumnNo.ToString());
                  sortCell.AddExtraAttribute(new HTML5.Attribute("data-type", "position", true));
                  cellsInitial.Add(sortCell);
                  topTitleCell.Colspan += 1;
                  titleCell.Colspan += 1;
                  List<string> args = new List<string>();
                  args.Add("sort");
                  args.Add("results-sort" + thisSortColumnNo.ToString());
                  StringBuilder onclick = new StringBuilder();
                  onclick.Append("<button class=\"");
                  onclick.Append(string.Join(" ", args.ToArray()));
                  onclick.Append("\" title=\"");
                  onclick.Append(System.Web.HttpUtility.HtmlEncode("Sort by " + sortInfo.SortName));
                  onclick.Append("\" onclick='sortTable(");
                  onclick.Append(tableNumber); onclick.Append(", ");
                  onclick.Append(thisSortColumnNo);
                  onclick.Append(")'>");
                  if (!string.IsNullOrEmpty(sortInfo.SortLetter))
                  {
                    onclick.Append(sortInfo.SortLetter);
                  }
                  onclick.Append("</button>");
                  titleCell.Content += onclick.ToString();
                }
              }
            }
            // The countdowns also run for null entries, so a null column still uses up one
            // position of a pending span.
            if (gotColspanTop > 0)
            {
              gotColspanTop--;
            }
            if (gotColspanTitle > 0)
            {
              gotColspanTitle--;
            }
          }

          string[] hideDataHeadersClass = new string[1] { "hide-header-row" };
          // The column count includes the sort columns added above.
          HTML5Table table = new HTML5Table(cellsInitial.Count);
          // The top row is emitted only when some column had a top title. When the table is
          // suppressed, the visible header rows are hidden too; the metadata row is always hidden.
          if (gotTopTitle)
          {
            table.AddTitle(new HTML5Table.Row(table, true, Suppress ? hideDataHeadersClass : null, topRowCells.ToArray()));
          }
          table.AddTitle(new HTML5Table.Row(table, true, Suppress ? hideDataHeadersClass : null, titleRowCells.ToArray()));
          table.AddTitle(new HTML5Table.Row(table, true, hideDataHeadersClass, cellsInitial.ToArray()));

          List<string> dataClasses = new List<string>();
          dataClasses.Add("data");
          if (Suppress)
          {
            dataClasses.Add("results-table-suppress");
          }
          // The table gets the id results-tableN, and a suppressed table also gets
          // results-table-suppress beside the data class.
          table.Render(html, "results-table" + tableNumber.ToString(), string.Join(" ", dataClasses.ToArray()));
        }

        public string AjaxFilename
        {
          get
          {
            // For "results.html" and table 2 this gives "results_2_data.txt".
            return Path.GetFileNameWithoutExtension(html.filenameNoPath) + "_" + tableNumber.ToString() + "_data.txt";
          }
        }

        public IHTMLFile AjaxFile()
        {
          // Writes a JSON object whose data property holds the rows array, for example
          // {"data":[["1","&nbsp;"]]}. With whitespace, each part goes on its own line.
          return new OtherTextFile(AjaxFilename, "text/plain", (TextWriter textWriter, bool addWhiteSpace) =>
          {
            textWriter.Write("{"); if (addWhiteSpace) { textWriter.WriteLine(); }
            textWriter.Write("\"data\":"); if (addWhiteSpace) { textWriter.WriteLine(); }
            RenderJavascriptArray(textWriter, addWhiteSpace);
            if (addWhiteSpace) { textWriter.WriteLine(); }
            textWriter.Write("}");
          });
        }

        /// <summary>
        /// Writes the rows as an array in the order they were created, with a comma before every
        /// row but the first. No rows give an empty array.
        /// </summary>
        public void RenderJavascriptArray(TextWriter textWriter, bool addWhiteSpace)
        {
          textWriter.Write("[");
          if (addWhiteSpace) { textWriter.WriteLine(); }
          // Starts false and turns true after the first row has been written; while it is false,
          // no comma is written.
          bool first = false;
          foreach (HTMLFileTableRow row in rows)
          {
            if (!first)
            {
              first = true;
            }
            else
            {
              textWriter.Write(",");
              if (addWhiteSpace)
              {
                textWriter.WriteLine();
              }
            }
            textWriter.Write(row.ToJavascriptArray());
          }
          if (addWhiteSpace) { textWriter.WriteLine(); }
          textWriter.Write("]");
        }
        
        /// <summary>
        /// One data row of a table. Cells are indexed by position in the table's column array, null
        /// entries included, and each cell may be filled at most once.
        /// </summary>
        public class HTMLFileTableRow
        {
          private HTMLFileTable table;
          private string[] cellsContents;
          private string[][] sortIndeces;

          public HTMLFileTableRow(HTMLFileTable table)
          {
            this.table = table;
            table.rows.Add(this);
            // Registering the row also sets the page's gotAnyRows flag, which Render reads to
            // choose the not-started text.
            table.html.gotAnyRows = true;
            this.cellsContents = new string[table.columnInformation.Length];
            this.sortIndeces = new string[table.columnInformation.Length][];
            for (int columnNo = 0; columnNo < table.columnInformation.Length; columnNo++)
            {
              this.cellsContents[columnNo] = null;
              // Each column starts with no content and no sort indices. ToJavascriptArray writes
              // unfilled cells as &nbsp; and missing sort indices as empty strings.
              this.sortIndeces[columnNo] = new string[0];
            }
          }

          /// <summary>
          /// Empty content becomes a non-breaking space. Other text is HTML-encoded unless the
          /// caller marks it as markup already. A CSS class wraps the result in a span, and filling
          /// a cell that already has content throws. Example: "A &amp; B" with class "x" gives
          /// &lt;span class="x"&gt;A &amp;amp; B&lt;/span&gt;.
          /// </summary>
          public void AddContent(int columnNo, string content, bool contentNotToBeEncoded = false, string cssClass = null)
          {
            string result;
            if (string.IsNullOrEmpty(content))
            {
              result = "&nbsp;";
            }
            else if (contentNotToBeEncoded)
            {
              result = content;
            }
            else
            {
              result = System.Web.HttpUtility.HtmlEncode(content);
            }
            if (!string.IsNullOrEmpty(cssClass))
            {
              result = "<span class=\"" + cssClass + "\">" + result + "</span>";
            }
            if (this.cellsContents[columnNo] == null)
            {
              this.cellsContents[columnNo] = result;
            }
            else
            {
              throw new ApplicationException("Cannot fill cell twice!");
            }
          }

          /// <summary>
          /// Writes only the bib's Number, as encoded text.
          /// </summary>
          public void AddBibNumberContent(int columnNo, BibNumberAndColour bibNumberAndColour)
          {
            AddContent(columnNo, bibNumberAndColour.Number, contentNotToBeEncoded: false);
          }

          /// <summary>
          /// The override text wins over the position's own text; with neither, the cell shows a
          /// non-breaking space. The text is inserted without encoding. The sort index always comes
          /// from the position itself, even when the text is overridden, and a null position sorts
          /// as an empty string.
          /// </summary>
          public void AddSortablePositionContent(int columnNo, Position position, string contentOverride = null, string cssClass = null)
          {
            string content = contentOverride;
            if (string.IsNullOrEmpty(content))
            {
              if (position != null)
              {
                content = position.ToString();
              }
            }
            AddContent(columnNo, content, contentNotToBeEncoded: true, cssClass: cssClass);
            this.sortIndeces[columnNo] = new string[1] { PositionToSortIndex(position) };
          }

          private string PositionToSortIndex(Position position)
          {
            if (position == null)
            {
              return string.Empty;
            }
            else
            {
              return position.SortIndex.ToString();
            }
          }

          /// <summary>
          /// Encodes each line and turns empty lines into non-breaking spaces. A line is wrapped in
          /// a span when a non-empty class sits at the same index; the class list may be shorter or
          /// null. The lines are then joined with &lt;br&gt;. Example: lines "1st" and null with
          /// classes "gold" give &lt;span class="gold"&gt;1st&lt;/span&gt;&lt;br&gt;&amp;nbsp;. No
          /// lines give an empty string, which AddContent shows as a non-breaking space.
          /// </summary>
          public void AddMultiLineContent(int columnNo, string[] lines, string[] cssClassPerLine = null)
          {
            List<string> allLines = new List<string>();
            for (int lineNo = 0; lineNo < lines.Length; lineNo++)
            {
              StringBuilder line = new StringBuilder();
              bool gotSpan = false;
              if (cssClassPerLine != null && cssClassPerLine.Length > lineNo && string.IsNullOrEmpty(cssClassPerLine[lineNo]) == false)
              {
                gotSpan = true;
                line.Append("<span class=\""); line.Append(cssClassPerLine[lineNo]); line.Append("\">");
              }
              if (string.IsNullOrEmpty(lines[lineNo]))
              {
                line.Append("&nbsp;");
              }
              else
              {
                line.Append(System.Web.HttpUtility.HtmlEncode(lines[lineNo]));
              }
              if (gotSpan)
              {
                line.Append("</span>");
              }
              allLines.Add(line.ToString());
            }
            AddContent(columnNo, string.Join("<br>", allLines.ToArray()), contentNotToBeEncoded: true);
          }

          /// <summary>
          /// Gives one line and one sort index per position, keeping them aligned; a null position
          /// yields a blank line and an empty sort index. ToJavascriptArray uses only as many sort
          /// indices as the column has sort keys.
          /// </summary>
          public void AddMultiLineSortablePositionContent(int columnNo, Position[] positions, string[] cssClassPerLine = null)
          {
            List<string> lines = new List<string>();
            List<string> sortIndeces = new List<string>();
            foreach (Position position in positions)
            {
              if (position == null)
              {
                lines.Add(null);
              }
              else
              {
                lines.Add(position.ToString());
              }
              sortIndeces.Add(PositionToSortIndex(position));
            }
            AddMultiLineContent(columnNo, lines.ToArray(), cssClassPerLine);
            this.sortIndeces[columnNo] = sortIndeces.ToArray();
          }

          /// <summary>
          /// Produces the row's values in the same order as RenderTable's columns: for each
          /// non-null column, its content, then one value per sort key of that column. Example: a
          /// column with two sort keys whose stored indices are just "3" yields the content, "3"
          /// and "".
          /// </summary>
          public string ToJavascriptArray()
          {
            List<string> contents = new List<string>();
            for (int columnNo = 0; columnNo < this.cellsContents.Length; columnNo++)
            {
              if (this.table.columnInformation[columnNo] != null)
              {
                contents.Add(this.cellsContents[columnNo] == null ? "&nbsp;" : this.cellsContents[columnNo]);
                int numberOfSortIndexes = this.table.columnInformation[columnNo].SortInfo.Length;
                for (int sortIndexNo = 0; sortIndexNo < numberOfSortIndexes; sortIndexNo++)
                {
                  string toAdd = string.Empty;
                  if (this.sortIndeces[columnNo].Length > sortIndexNo)
                  {
                    toAdd = this.sortIndeces[columnNo][sortIndexNo].ToString();
                  }
                  contents.Add(toAdd);
                }
              }
            }
            // Every value is JavaScript-string-encoded and quoted, so the row is a JSON array of
            // strings. For example, ["1","&nbsp;","5"].
            return "[\"" + CommonFunctions.GenericJoin("\",\"", contents.ToArray(), (htmlContent) => System.Web.HttpUtility.JavaScriptStringEncode(htmlContent)) + "\"]";
          }
        }
      }

      /// <summary>
      /// The numeric values appear in search-column CSS classes, so reordering these members
      /// changes those class names.
      /// </summary>
      protected enum SearchType
      {
        RelayTeamName,
        Name,
        CompetitorNames,
        Number,
        Club,
      }
    }
    #endregion

    #region HTMLFileEvent
    private partial class HTMLFileEvent : HTMLFile
    {
      /// <summary>
      /// Created in the constructor body, so it is registered in detailsSets before any sets added
      /// by the bodies of derived constructors.
      /// </summary>
      protected readonly DetailsSetInfo DetailsSetGeneral;

      protected Event eventObj;

      /// <summary>
      /// The skin CSS filename is passed to the base only when the event has non-empty skin CSS;
      /// otherwise null is passed.
      /// </summary>
      public HTMLFileEvent(HTMLExport coordinator, Event eventObj, string filenameNoPath, bool skinIsCombinedEvent, HTMLExportConfig.HTMLExportLinkTo backToPage, HtmlPageTitle title, Dictionary<OnlineResultsMetaTag, string> metaTags) : 
        base(coordinator, filenameNoPath, !string.IsNullOrEmpty(HTMLExport.GetSkinCss(eventObj, skinIsCombinedEvent)) ? HTMLExport.SkinCssFilename(eventObj, skinIsCombinedEvent) : null, eventObj.GetSkinLinks(skinIsCombinedEvent), backToPage, title, metaTags)
      {
        this.DetailsSetGeneral = new DetailsSetInfo(this, "Details");
        this.eventObj = eventObj;
      }

      /// <summary>
      /// Club columns take the combined event's club type label when one is set.
      /// </summary>
      protected override string SearchTypeToString(SearchType searchType)
      {
        switch (searchType)
        {
          case SearchType.Club:
            if (this.eventObj.CombinedEvent.ClubType != null)
            {
              return this.eventObj.CombinedEvent.ClubType.Label;
            }
            else
            {
              return "Club";
            }
          default:
            return base.SearchTypeToString(searchType);
        }
      }

      /// <summary>
      /// Maps each configured eligibility name to the first field of the combined event with
      /// exactly that name, in configuration order. Unknown names are logged and skipped. Every
      /// result shares the config's IncludeNonEligibleAsNonComp setting, and a null config yields
      /// an empty array.
      /// </summary>
      protected EligibilityFieldResult[] EligibilityFromConfig(HTMLExportConfig.HTMLExportEligibilitySettings eligibilityConfig)
      {
        List<GaldaVio.SiTimingBase.EligibilityFieldResult> toReturn = new List<SiTimingBase.EligibilityFieldResult>();
        if (eligibilityConfig != null)
        {
          foreach (HTMLExportConfig.HTMLExportNamedItem configEligibility in eligibilityConfig.HTMLExportNamedItem)
          {
            EligibilityConfig.EligibilityField eligibilityField = null;
            foreach (EligibilityConfig.EligibilityField field in this.eventObj.CombinedEvent.Eligibility)
            {
              if (field.Name == configEligibility.Name)
              {
                eligibilityField = field;
                break;
              }
            }
            if (eligibilityField == null)
            {
              this.coordinator.logMessage("Cannot find eligibility field " + configEligibility.Name);
            }
            else
            {
              toReturn.Add(new EligibilityFieldResult(eligibilityField, eligibilityConfig.IncludeNonEligibleAsNonComp));
            }
          }
        }
        return toReturn.ToArray();
      }

      protected abstract partial class CourseClassHelperBase
      {
        CombinedEvent combinedEvent;

        /// <summary>
        /// Stores the combined event; the two abstract properties are left to derived helpers.
        /// </summary>
        public CourseClassHelperBase(CombinedEvent combinedEvent)
        {
          this.combinedEvent = combinedEvent;
        }

        public abstract bool MoreThanOneCourse { get; }
        public abstract bool AnyClasses { get; }
      }
    }
    #endregion
  }
}
