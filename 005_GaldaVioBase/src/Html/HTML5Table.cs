using System;
using System.Collections.Generic;

namespace GaldaVio.Base
{
    /// <summary>
    /// A table written through HTML5. Every row holds one cell per column; a cell whose Colspan
    /// is more than one covers the cells after it, which are then not written (they are only
    /// place holders that keep the rows the same length).
    /// </summary>
    public class HTML5Table
    {
        public class Cell
        {
            private List<string> cssClasses = new List<string>();
            private List<HTML5.Attribute> extraAttributes = new List<HTML5.Attribute>();

            public Cell(string content)
            {
                Content = content;
                Colspan = 1;
            }

            public string Content { get; set; }

            /// <summary>The content is already HTML and is written as given.</summary>
            public bool ContentNotToBeEncoded { get; set; }

            public int Colspan { get; set; }

            public void AddCssClass(string cssClass)
            {
                // A class added twice is written once.
                if (!cssClasses.Contains(cssClass))
                {
                    cssClasses.Add(cssClass);
                }
            }

            public void AddExtraAttribute(HTML5.Attribute attribute)
            {
                // Attributes are not checked for duplicates. They are written after colspan and
                // class, in the order added.
                extraAttributes.Add(attribute);
            }

            internal void Render(HTML5 html, bool header)
            {
                List<HTML5.Attribute> attributes = new List<HTML5.Attribute>();
                // A colspan of 1 or less writes no attribute.
                if (Colspan > 1)
                {
                    attributes.Add(new HTML5.Attribute("colspan", Colspan.ToString()));
                }
                if (cssClasses.Count > 0)
                {
                    attributes.Add(new HTML5.Attribute("class", string.Join(" ", cssClasses.ToArray())));
                }
                attributes.AddRange(extraAttributes);
                // Cells of a header row are written as th, all others as td.
                using (html.OpenElement(header ? "th" : "td", attributes.ToArray()))
                {
                    if (ContentNotToBeEncoded)
                    {
                        html.AddHtml(Content);
                    }
                    else
                    {
                        html.AddValue(Content);
                    }
                }
            }
        }

        public class Row
        {
            private bool header;
            private string[] cssClasses;
            private Cell[] cells;

            /// <summary>
            /// cssClasses may be null or empty, and then the tr has no class.
            /// </summary>
            public Row(HTML5Table table, bool header, string[] cssClasses, params Cell[] cells)
            {
                // A row must count every column, the covered placeholders included. In a 4-column
                // table, a row with one colspan-2 cell still passes 4 cells.
                if (cells.Length != table.numberOfColumns)
                {
                    throw new ArgumentException("A row of " + cells.Length.ToString() + " cells in a table of " + table.numberOfColumns.ToString() + " columns.");
                }
                this.header = header;
                this.cssClasses = cssClasses;
                this.cells = cells;
            }

            internal void Render(HTML5 html)
            {
                HTML5.Attribute[] attributes = new HTML5.Attribute[0];
                if (cssClasses != null && cssClasses.Length > 0)
                {
                    attributes = new HTML5.Attribute[] { new HTML5.Attribute("class", string.Join(" ", cssClasses)) };
                }
                using (html.OpenElement("tr", attributes))
                {
                    int column = 0;
                    while (column < cells.Length)
                    {
                        cells[column].Render(html, header);
                        // This skips the cells a colspan covers: a cell of Colspan 3 at column 0
                        // makes column 3 the next one written. Max keeps the loop moving when
                        // Colspan is 0 or negative.
                        column += Math.Max(1, cells[column].Colspan);
                    }
                }
            }
        }

        private int numberOfColumns;
        private List<Row> titles = new List<Row>();

        public HTML5Table(int numberOfColumns)
        {
            this.numberOfColumns = numberOfColumns;
        }

        /// <summary>Adds a heading row (written in the table's thead, in the order added).</summary>
        public void AddTitle(Row row)
        {
            titles.Add(row);
        }

        public void Render(HTML5 html, string id, string cssClass)
        {
            List<HTML5.Attribute> attributes = new List<HTML5.Attribute>();
            // A null or empty id or class writes no attribute.
            if (!string.IsNullOrEmpty(id))
            {
                attributes.Add(new HTML5.Attribute("id", id));
            }
            if (!string.IsNullOrEmpty(cssClass))
            {
                attributes.Add(new HTML5.Attribute("class", cssClass));
            }
            using (html.OpenElement("table", attributes.ToArray()))
            {
                using (html.OpenElement("thead"))
                {
                    foreach (Row row in titles)
                    {
                        row.Render(html);
                    }
                }
                // Only title rows are kept, so tbody is always written empty.
                html.AddElement("tbody");
            }
        }
    }
}
