using System;
using System.Collections.Generic;
using System.Drawing;

namespace GaldaVio.Base
{
    /// <summary>
    /// A report: a header (images and titles), groups of rows one after the other, and a footer
    /// (footer image, licensee, tag lines, the time of printing). The header and footer go on
    /// every page, with the page number, unless HeaderAndFooterArePerPage is false, when they
    /// start and end the job once. Each group is a block of titles and rows; a row is never split
    /// over two pages, and the group's first row stays with its titles.
    /// </summary>
    public abstract class PrintReportBase : PrintJobBase
    {
        protected PrintReportBase(Application application, PrintJobParameters printJobParameters)
            : base(application, printJobParameters)
        {
        }

        public abstract class Group
        {
            private PrintReportBase printJob;

            protected Group(PrintReportBase printJob, string title)
            {
                this.printJob = printJob;
                Title = title;
            }

            internal PrintReportBase Job { get { return printJob; } }

            public string Title { get; private set; }

            /// <summary>
            /// The group's heading rows; the title, if the group has one.
            /// </summary>
            public virtual Item[][] Titles
            {
                get
                {
                    // A null or empty title gives no heading row at all.
                    if (string.IsNullOrEmpty(Title))
                        return new Item[0][];
                    return new Item[][] { Item.CreateFullWidthText(printJob.GroupHeaderTitleFont, Title, Alignment.Left, false) };
                }
            }

            /// <summary>
            /// Rows kept together on a page, in order; the first holds the titles.
            /// </summary>
            internal abstract List<Item[][]> CreateBlocks();

            /// <summary>
            /// Rows repeated at the top of a page when the group goes on over a page break.
            /// </summary>
            internal virtual Item[][] ContinuationTitles { get { return new Item[0][]; } }

            internal virtual Borders CellBorders(int columnNo)
            {
                return null;
            }

            internal virtual Font CellFont(int columnNo)
            {
                return printJob.GridFont;
            }

            public abstract class GroupRow
            {
                private Group group;

                protected GroupRow(Group group)
                {
                    this.group = group;
                }

                public abstract string ColumnValue(int colNo);

                public virtual Borders ColumnBordersCell(int columnNo)
                {
                    return group.CellBorders(columnNo);
                }

                protected virtual Font ColumnFontCell(int columnNo)
                {
                    return group.CellFont(columnNo);
                }

                internal Font CellFont(int columnNo)
                {
                    return ColumnFontCell(columnNo);
                }
            }
        }

        public abstract class Group<T> : Group where T : PrintReportBase
        {
            protected Group(T printJob, string title)
                : base(printJob, title)
            {
            }

            public T PrintJob { get { return (T)Job; } }

            public abstract class GroupRow<TGroup> : GroupRow where TGroup : Group<T>
            {
                protected GroupRow(TGroup group)
                    : base(group)
                {
                    Group = group;
                }

                public TGroup Group { get; private set; }

                public T PrintJob { get { return Group.PrintJob; } }
            }
        }

        protected virtual Group[] Groups { get { return new Group[0]; } }

        protected virtual bool NewPageAfterEachGroup { get { return false; } }

        protected virtual bool HeaderAndFooterArePerPage { get { return true; } }

        /// <summary>
        /// Centred under the header images, the first in the title font.
        /// </summary>
        protected virtual string[] Titles { get { return new string[0]; } }

        protected virtual string[] TagLines { get { return new string[] { "Timing and results by " + Application.Name }; } }

        protected virtual string LicenseeText { get { return null; } }

        protected virtual Image ImageHeaderBanner { get { return null; } }
        protected virtual Image ImageHeaderLeft { get { return null; } }
        protected virtual Image ImageHeaderRight { get { return null; } }
        protected virtual Image ImageFooter { get { return null; } }

        protected virtual bool IncludeJobTime { get { return true; } }

        protected virtual Item[][] Header
        {
            get
            {
                List<Item[]> rows = new List<Item[]>();
                Image banner = ImageHeaderBanner, left = ImageHeaderLeft, right = ImageHeaderRight;
                if (banner != null)
                    rows.Add(Item.CreateFullWidthImage(banner, Alignment.Centre, true));
                string[] titles = Titles ?? new string[0];
                for (int i = 0; i < titles.Length; i++)
                {
                    Font font = i == 0 ? TitleFont : MinorTitleFont;
                    if (i == 0 && (left != null || right != null))
                    {
                        // The side images flank the first title.
                        int side = PageWidth / 5;
                        // PageWidth / 5 gives each side image a fifth of the width. For example,
                        // with a width of 1000 the row is 200 + 600 + 200.
                        rows.Add(new Item[] {
                            Item.CreateImage(left, Alignment.Left, side, null, null),
                            Item.CreateText(font, titles[i], Alignment.Centre, PageWidth - 2 * side, true),
                            Item.CreateImage(right, Alignment.Right, side, null, null) });
                    }
                    else
                        rows.Add(Item.CreateFullWidthText(font, titles[i], Alignment.Centre, true));
                }
                // The gap is added only when there is a header, so an empty header takes no
                // height.
                if (rows.Count > 0)
                    rows.Add(Gap);
                return rows.ToArray();
            }
        }

        protected virtual Item[][] Footer
        {
            get
            {
                List<Item[]> rows = new List<Item[]>();
                Image image = ImageFooter;
                if (image != null)
                    rows.Add(Item.CreateFullWidthImage(image, Alignment.Centre, true));
                string licensee = LicenseeText;
                if (!string.IsNullOrEmpty(licensee))
                    rows.Add(Item.CreateFullWidthText(GridFont, licensee, Alignment.Centre, true));
                foreach (string tagLine in TagLines ?? new string[0])
                    rows.Add(Item.CreateFullWidthText(GridFont, tagLine, Alignment.Centre, true));
                if (IncludeJobTime)
                    rows.Add(Item.CreateFullWidthText(GridFont, "Printed " + DateTime.Now.ToString("d MMMM yyyy HH:mm:ss"), Alignment.Centre, true));
                // The gap goes above the footer only when there is a footer.
                if (rows.Count > 0)
                    rows.Insert(0, Gap);
                return rows.ToArray();
            }
        }

        private int Height(Item[][] rows)
        {
            int height = 0;
            foreach (Item[] row in rows)
                height += RowHeight(row);
            return height;
        }

        private Item[] PageNumberRow(int pageNo, int pages)
        {
            return Item.CreateFullWidthText(GridFont, "Page " + pageNo + " of " + pages, Alignment.Right, true);
        }

        /// <summary>
        /// These fields are working state for a single CreatePages call and are cleared at its end.
        /// </summary>
        private List<List<Item[]>> pages;
        private int used, available;

        private void NewPage()
        {
            pages.Add(new List<Item[]>());
            used = 0;
        }

        private void PlaceRows(Item[][] rows)
        {
            foreach (Item[] row in rows)
            {
                int height = RowHeight(row);
                // The used > 0 test lets a row taller than the space still go on an empty page.
                // Without it, such a row would start blank pages forever.
                if (used > 0 && used + height > available)
                    NewPage();
                pages[pages.Count - 1].Add(row);
                used += height;
            }
        }

        /// <summary>
        /// A block that does not fit below what is on the page starts a new one; a group going on
        /// over the break repeats its column titles there.
        /// </summary>
        private void PlaceBlock(Item[][] block, Group continuing)
        {
            // A block is moved whole only when the page already holds something. A block taller
            // than a full page starts an empty page and then breaks row by row in PlaceRows.
            if (used > 0 && used + Height(block) > available)
            {
                NewPage();
                if (continuing != null)
                    PlaceRows(continuing.ContinuationTitles);
            }
            PlaceRows(block);
        }

        protected override Item[][][] CreatePages()
        {
            bool perPage = HeaderAndFooterArePerPage;
            bool continuous = Destination.Continuous;
            Item[][] header = Header ?? new Item[0][];
            // Footer is read once, so every page shows the same print time.
            Item[][] footer = Footer ?? new Item[0][];
            Group[] groups = Groups ?? new Group[0];

            available = PageHeight;
            // Sample numbers are used only to measure the page number row, whose height is taken
            // to be the same on every page. Math.Max keeps at least 1 when the header and footer
            // fill the page, and then each row gets a page of its own.
            if (perPage)
                available = Math.Max(1, PageHeight - Height(header) - Height(footer) - (continuous ? 0 : RowHeight(PageNumberRow(1, 1))));
            pages = new List<List<Item[]>>();
            NewPage();

            // Without per-page header and footer, they flow as ordinary rows across the full
            // PageHeight, once for the whole job.
            if (!perPage)
                PlaceRows(header);
            for (int i = 0; i < groups.Length; i++)
            {
                // There is no gap or break before the first group or at the top of a page. The gap
                // goes in only if it fits, so a page never breaks on a gap alone.
                if (i > 0 && used > 0)
                {
                    if (NewPageAfterEachGroup)
                        NewPage();
                    else if (used + RowHeight(Gap) <= available)
                        PlaceRows(new Item[][] { Gap });
                }
                List<Item[][]> blocks = groups[i].CreateBlocks();
                // Only later blocks repeat the column titles over a break. The first block carries
                // the group's titles itself.
                for (int j = 0; j < blocks.Count; j++)
                    PlaceBlock(blocks[j], j > 0 ? groups[i] : null);
            }
            if (!perPage)
                PlaceRows(footer);

            // The page count is known only once every row is placed, so the header, footer and
            // "Page n of m" are added in this second pass.
            List<Item[][]> result = new List<Item[][]>();
            for (int pageNo = 0; pageNo < pages.Count; pageNo++)
            {
                List<Item[]> rows = new List<Item[]>();
                if (perPage)
                    rows.AddRange(header);
                rows.AddRange(pages[pageNo]);
                if (perPage)
                {
                    if (!continuous)
                    {
                        // The footer sits at the bottom of the page.
                        int spare = available - Height(pages[pageNo].ToArray());
                        // Spare is the part of the body space left unused on this page. It is zero
                        // or less when a row taller than the space was placed.
                        if (spare > 0)
                            rows.Add(new Item[] { Item.CreateHeightSpacer(spare) });
                    }
                    rows.AddRange(footer);
                    if (!continuous)
                        rows.Add(PageNumberRow(pageNo + 1, pages.Count));
                }
                result.Add(rows.ToArray());
            }
            pages = null;
            return result.ToArray();
        }
    }
}
