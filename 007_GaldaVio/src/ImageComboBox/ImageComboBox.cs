using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// A combo box whose items (DropDownItem) show a small image before their text.
    /// </summary>
    public class ImageComboBox : ComboBox
    {
        public ImageComboBox()
        {
            // Owner drawing is what makes OnDrawItem run, and the fixed mode gives every item the
            // same ItemHeight.
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();
            // The index is -1 when nothing is selected. The background is still painted in that
            // case.
            if (e.Index < 0 || e.Index >= Items.Count)
                return;

            var item = Items[e.Index];
            var image = (item as DropDownItem)?.Image;
            var textLeft = e.Bounds.Left + 2;
            if (image != null)
            {
                // The image is scaled to the row height minus 2, keeping its aspect. A 32x16 image
                // stays 32x16 in an 18-pixel row and becomes 16x8 in a 10-pixel row.
                var height = Math.Min(image.Height, e.Bounds.Height - 2);
                var width = image.Height > 0 ? image.Width * height / image.Height : image.Width;
                e.Graphics.DrawImage(image, e.Bounds.Left + 2, e.Bounds.Top + (e.Bounds.Height - height) / 2, width, height);
                textLeft += width + 4;
            }
            // The width is clamped at 0, so a narrow box with a wide image never yields a negative
            // rectangle.
            var textBounds = new Rectangle(textLeft, e.Bounds.Top, Math.Max(0, e.Bounds.Right - textLeft), e.Bounds.Height);
            TextRenderer.DrawText(e.Graphics, item.ToString(), e.Font ?? Font, textBounds, e.ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            base.OnDrawItem(e);
        }
    }

    /// <summary>
    /// An item of an ImageComboBox: its text and an optional image.
    /// </summary>
    public class DropDownItem
    {
        public DropDownItem(string value)
        {
            Value = value;
        }

        public DropDownItem(string value, Image image)
            : this(value)
        {
            Image = image;
        }

        public string Value { get; set; }

        public Image Image { get; set; }

        public override string ToString()
        {
            // A null value is shown as empty text.
            return Value ?? string.Empty;
        }
    }
}
