using System;
using System.Collections.Generic;
using System.Drawing;

namespace GaldaVio.Base
{
    /// <summary>
    /// A print job: pages made of rows of items. Sizes and positions are in hundredths of an inch
    /// on the printable area at a 100% font scale; a larger scale makes the logical page smaller
    /// and draws everything bigger. A row lays its items out left to right and is as high as its
    /// tallest item; items placed "at" a position, boxes and background images take no room in
    /// the row. The job draws its pages to a Windows printer, as plain text to a fast printer or a
    /// serial port, or into a PDF (file or stream), as its PrintJobParameters say.
    /// </summary>
    public abstract class PrintJobBase
    {
        public enum Align
        {
            Left,
            Centre,
            Right,
            /// <summary>
            /// An alias with the same value, so either spelling compares equal.
            /// </summary>
            Center = Centre
        }

        /// <summary>
        /// Which edges of an item get a line. A null Borders means none.
        /// </summary>
        public class Borders
        {
            public Borders(bool top, bool bottom, bool left, bool right)
            {
                Top = top;
                Bottom = bottom;
                Left = left;
                Right = right;
            }

            public bool Top { get; private set; }
            public bool Bottom { get; private set; }
            public bool Left { get; private set; }
            public bool Right { get; private set; }

            public static Borders All { get { return new Borders(true, true, true, true); } }
            public static Borders BottomOnly { get { return new Borders(false, true, false, false); } }
        }

        internal enum ItemKind { Text, Spacer, Gap, Image, TextAt, BoxAt, Background }

        /// <summary>
        /// One thing on a page. A width below zero takes the rest of the row.
        /// </summary>
        public class Item
        {
            internal ItemKind Kind;
            internal Font Font;
            internal string Text;
            internal Alignment Alignment;
            /// <summary>
            /// -1 by default, meaning the item takes the rest of the row.
            /// </summary>
            internal int Width = -1;
            internal int X, Y, Height;
            internal int? ImageWidth;
            internal Image Image;
            internal Borders Borders;
            internal bool SuppressBorders;
            internal Color? BackColour;

            private Item(ItemKind kind)
            {
                Kind = kind;
            }

            /// <summary>
            /// Positioned items are skipped by Place, so they add neither width nor height to their
            /// row.
            /// </summary>
            internal bool IsPositioned
            {
                get { return Kind == ItemKind.TextAt || Kind == ItemKind.BoxAt || Kind == ItemKind.Background; }
            }

            public static Item[] CreateFullWidthText(Font font, string text, Alignment alignment, bool suppressBorders)
            {
                return new Item[] { CreateText(font, text, alignment, -1, suppressBorders) };
            }

            public static Item[] CreateFullWidthText(Font font, string text, Align align, bool suppressBorders)
            {
                // The Align value is converted to Alignment by its number.
                return CreateFullWidthText(font, text, (Alignment)align, suppressBorders);
            }

            public static Item CreateText(Font font, string text, Alignment alignment, int width, bool suppressBorders = false, Borders borders = null)
            {
                return new Item(ItemKind.Text) { Font = font, Text = text ?? string.Empty, Alignment = alignment, Width = width, SuppressBorders = suppressBorders, Borders = borders };
            }

            public static Item CreateText(Font font, string text, Align align, int width, bool suppressBorders = false, Borders borders = null)
            {
                return CreateText(font, text, (Alignment)align, width, suppressBorders, borders);
            }

            public static Item CreateWidthSpacer(int width, Borders borders = null, bool suppressBorders = false)
            {
                return new Item(ItemKind.Spacer) { Width = width, Borders = borders, SuppressBorders = suppressBorders };
            }

            public static Item[] CreateFullWidthImage(Image image, Alignment alignment, bool suppressBorders)
            {
                return new Item[] { new Item(ItemKind.Image) { Image = image, Alignment = alignment, SuppressBorders = suppressBorders } };
            }

            /// <summary>
            /// The image is stretched over the whole printable area, under everything else.
            /// </summary>
            public static Item[] CreateBackgroundImage(Image image)
            {
                return new Item[] { new Item(ItemKind.Background) { Image = image, SuppressBorders = true } };
            }

            public static Item CreateBoxAt(int x, int y, int width, int height)
            {
                return new Item(ItemKind.BoxAt) { X = x, Y = y, Width = width, Height = height, SuppressBorders = true };
            }

            /// <summary>
            /// One line of text whose top is at y; x is its left edge, centre or right edge as the
            /// alignment says.
            /// </summary>
            public static Item CreateTextAt(Font font, string text, Align align, int x, int y)
            {
                return new Item(ItemKind.TextAt) { Font = font, Text = text ?? string.Empty, Alignment = (Alignment)align, X = x, Y = y, SuppressBorders = true };
            }

            internal static Item CreateImage(Image image, Alignment alignment, int width, int? imageWidth, Borders borders)
            {
                return new Item(ItemKind.Image) { Image = image, Alignment = alignment, Width = width, ImageWidth = imageWidth, Borders = borders };
            }

            internal static Item CreateGap()
            {
                return new Item(ItemKind.Gap) { SuppressBorders = true };
            }

            internal static Item CreateHeightSpacer(int height)
            {
                return new Item(ItemKind.Spacer) { Height = height, SuppressBorders = true };
            }
        }

        private class Placed
        {
            public Item Item;
            public float X, Width, Height;
            public string[] Lines;
        }

        private const string FontFamilyName = "Arial";

        private readonly List<string> errors = new List<string>();
        private PrintDestination destination;

        protected PrintJobBase(Application application, PrintJobParameters printJobParameters)
        {
            Application = application;
            PrintJobParameters = printJobParameters;
            // Sizes are in points, at 100% before the job's scale is applied.
            GridFont = new Font(FontFamilyName, 8);
            GridTitleFont = new Font(FontFamilyName, 8, FontStyle.Bold);
            GroupHeaderTitleFont = new Font(FontFamilyName, 10, FontStyle.Bold);
            MinorTitleFont = new Font(FontFamilyName, 11, FontStyle.Bold);
            TitleFont = new Font(FontFamilyName, 14, FontStyle.Bold);
        }

        protected Application Application { get; private set; }

        protected PrintJobParameters PrintJobParameters { get; private set; }

        public Font GridFont { get; private set; }
        public Font GridTitleFont { get; private set; }
        public Font GroupHeaderTitleFont { get; private set; }
        public Font MinorTitleFont { get; private set; }
        public Font TitleFont { get; private set; }

        public int PageWidth { get { return Destination.PageWidth; } }

        public int PageHeight { get { return Destination.PageHeight; } }

        /// <summary>
        /// Slip printers and other paper under 4 inches wide.
        /// </summary>
        public bool NarrowPaper { get { return PageWidth < 400; } }

        /// <summary>
        /// What went wrong without stopping the job (an image that could not be read, a PDF that
        /// could not be opened). Empty until the job has printed.
        /// </summary>
        public string[] Errors { get { return errors.ToArray(); } }

        /// <summary>
        /// A blank row, half a line high.
        /// </summary>
        protected Item[] Gap { get { return new Item[] { Item.CreateGap() }; } }

        protected abstract Item[][][] CreatePages();

        /// <summary>
        /// Builds the pages and sends them to the destination. A destination that cannot be used
        /// (no printer chosen, unknown printer or port) throws.
        /// </summary>
        public void Print()
        {
            // Errors are cleared at each print, so they only describe the latest run.
            errors.Clear();
            Item[][][] pages = CreatePages();
            Destination.Output(this, pages);
        }

        protected internal void AddError(string error)
        {
            // Duplicates are dropped, so the same unreadable image on every page is reported once.
            if (!errors.Contains(error))
                errors.Add(error);
        }

        protected internal void AddErrors(IEnumerable<string> errors)
        {
            foreach (string error in errors)
                AddError(error);
        }

        internal PrintDestination Destination
        {
            get
            {
                // The destination is made on first use and then kept, so PageWidth and PageHeight
                // also create it.
                if (destination == null)
                    destination = PrintDestination.Create(Application, PrintJobParameters);
                return destination;
            }
        }

        internal int RowHeight(Item[] row)
        {
            float height;
            Place(row, out height);
            // Rounded up, so a row 14.2 units high reserves 15.
            return (int)Math.Ceiling(height);
        }

        internal int TextWidth(Font font, string text)
        {
            float width = 0;
            // The width of multi-line text is that of its widest line. Removing \r makes CRLF and
            // LF text measure the same.
            foreach (string line in (text ?? string.Empty).Replace("\r", string.Empty).Split('\n'))
                width = Math.Max(width, Destination.TextWidth(font, line));
            return (int)Math.Ceiling(width);
        }

        private List<Placed> Place(Item[] row, out float height)
        {
            List<Placed> placed = new List<Placed>();
            float x = 0;
            height = 0;
            foreach (Item item in row)
            {
                if (item == null || item.IsPositioned)
                    continue;
                // A negative width takes what is left of the page width. For example, with
                // PageWidth 748, a 200-wide item followed by a -1 item gives the second one 548.
                // If earlier items overflow it gets 0, and so does any later -1 item.
                Placed p = new Placed { Item = item, X = x, Width = item.Width < 0 ? Math.Max(0, PageWidth - x) : item.Width };
                // For text, ItemHeight also fills p.Lines, which DrawPage uses to draw.
                p.Height = ItemHeight(p);
                placed.Add(p);
                x += p.Width;
                height = Math.Max(height, p.Height);
            }
            return placed;
        }

        private float ItemHeight(Placed p)
        {
            PrintDestination d = Destination;
            switch (p.Item.Kind)
            {
                case ItemKind.Text:
                    p.Lines = Wrap(p.Item.Font, p.Item.Text, p.Width - 2 * d.Padding);
                    // The height is the wrapped lines times the line height, plus the vertical
                    // padding above and below.
                    return p.Lines.Length * d.LineHeight(p.Item.Font) + 2 * d.VerticalPadding;
                case ItemKind.Image:
                    // Text-only destinations leave images out, so they take no height there.
                    return d.TextOnly ? 0 : ImageSize(p).Height + 2 * d.VerticalPadding;
                case ItemKind.Gap:
                    return d.GapHeight(GridFont);
                default:
                    // Spacers use Height, which is 0 for a width spacer.
                    return p.Item.Height;
            }
        }

        private SizeF ImageSize(Placed p)
        {
            Image image = p.Item.Image;
            // A zero width would otherwise divide by zero in the aspect ratio below.
            if (image == null || image.Width == 0)
                return SizeF.Empty;
            // The natural width is pixels × 100 / dpi, capped at the inner width. For example, 300
            // px at 150 dpi gives 200 units. An explicit ImageWidth is not capped, and a
            // resolution of 0 is treated as 1.
            float width = p.Item.ImageWidth ?? Math.Min(image.Width * 100f / Math.Max(1f, image.HorizontalResolution), p.Width - 2 * Destination.Padding);
            // The aspect ratio is kept. For example, a 300×150 image drawn 200 wide is 100 high.
            return new SizeF(width, width * image.Height / image.Width);
        }

        private string[] Wrap(Font font, string text, float width)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Replace("\r", string.Empty).Split('\n'))
            {
                // A width of zero or less turns wrapping off, and a paragraph that fits stays
                // whole.
                if (width <= 0 || Destination.TextWidth(font, paragraph) <= width)
                {
                    lines.Add(paragraph);
                    continue;
                }
                string line = string.Empty;
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    // The first word always starts a line, so a single word wider than the space
                    // gets a line of its own and is clipped when drawn.
                    if (line.Length > 0 && Destination.TextWidth(font, candidate) > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = candidate;
                }
                lines.Add(line);
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Draws one page: background images first, then the rows from the top.
        /// </summary>
        internal void DrawPage(Item[][] page)
        {
            PrintDestination d = Destination;
            // Background images are drawn before any row, so everything else lands on top. They
            // are stretched to the whole logical page.
            foreach (Item[] row in page)
                foreach (Item item in row)
                    if (item != null && item.Kind == ItemKind.Background && item.Image != null && !d.TextOnly)
                        d.DrawImage(item.Image, 0, 0, PageWidth, PageHeight);

            // With the override on, every placed item is outlined unless it suppresses borders.
            bool outlineAll = Application != null && Application.PrintBordersOverride;
            float y = 0;
            foreach (Item[] row in page)
            {
                foreach (Item item in row)
                {
                    if (item == null)
                        continue;
                    // Positioned items use page coordinates, not the current row's y. They are
                    // drawn when their row is reached, so a later row's back colour can cover
                    // them.
                    if (item.Kind == ItemKind.BoxAt)
                        DrawBorders(Borders.All, item.X, item.Y, item.Width, item.Height);
                    else if (item.Kind == ItemKind.TextAt)
                    {
                        float width = d.TextWidth(item.Font, item.Text);
                        float x = item.Alignment == Alignment.Left ? item.X : item.Alignment == Alignment.Centre ? item.X - width / 2 : item.X - width;
                        // The clip width equals the measured width, so text placed this way is
                        // never clipped.
                        d.DrawText(item.Font, item.Text, x, item.Y, width);
                    }
                }
                float height;
                // Place repeats the layout RowHeight used, so the drawn rows take exactly the
                // heights the pages were built with.
                foreach (Placed p in Place(row, out height))
                {
                    if (p.Item.BackColour.HasValue && !d.TextOnly)
                        d.FillRectangle(p.Item.BackColour.Value, p.X, y, p.Width, height);
                    if (p.Item.Kind == ItemKind.Text)
                    {
                        float lineHeight = d.LineHeight(p.Item.Font);
                        for (int i = 0; i < p.Lines.Length; i++)
                            DrawAligned(p.Item.Font, p.Lines[i], p.Item.Alignment, p.X + d.Padding, y + d.VerticalPadding + i * lineHeight, p.Width - 2 * d.Padding);
                    }
                    else if (p.Item.Kind == ItemKind.Image && p.Item.Image != null && !d.TextOnly)
                    {
                        SizeF size = ImageSize(p);
                        float inner = p.Width - 2 * d.Padding;
                        // The image is aligned within the padded width. An explicit ImageWidth
                        // wider than that gives a negative offset for centre and right.
                        float x = p.X + d.Padding + (p.Item.Alignment == Alignment.Left ? 0 : p.Item.Alignment == Alignment.Centre ? (inner - size.Width) / 2 : inner - size.Width);
                        d.DrawImage(p.Item.Image, x, y + d.VerticalPadding, size.Width, size.Height);
                    }
                    // Borders use the row height too, so neighbouring cells share their top and
                    // bottom lines.
                    DrawBorders(p.Item.Borders, p.X, y, p.Width, height);
                    if (outlineAll && !p.Item.SuppressBorders)
                        DrawBorders(Borders.All, p.X, y, p.Width, height);
                }
                // Nothing here checks against PageHeight; each page given must already fit.
                y += height;
            }
        }

        private void DrawAligned(Font font, string text, Alignment alignment, float x, float y, float width)
        {
            float textWidth = Destination.TextWidth(font, text);
            // Text as wide as the space or wider starts at the left edge and is clipped by
            // DrawText. Decimal is placed like Right.
            if (textWidth < width)
            {
                if (alignment == Alignment.Centre)
                    x += (width - textWidth) / 2;
                else if (alignment == Alignment.Right || alignment == Alignment.Decimal)
                    x += width - textWidth;
            }
            Destination.DrawText(font, text, x, y, width);
        }

        private void DrawBorders(Borders borders, float x, float y, float width, float height)
        {
            // Text-only destinations draw no lines at all.
            if (borders == null || Destination.TextOnly)
                return;
            if (borders.Top)
                Destination.DrawLine(x, y, x + width, y);
            if (borders.Bottom)
                Destination.DrawLine(x, y + height, x + width, y + height);
            if (borders.Left)
                Destination.DrawLine(x, y, x, y + height);
            if (borders.Right)
                Destination.DrawLine(x + width, y, x + width, y + height);
        }
    }
}
