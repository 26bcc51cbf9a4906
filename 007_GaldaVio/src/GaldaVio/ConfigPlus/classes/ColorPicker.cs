using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus.classes
{
    public class ColorPicker : ComboBox
    {
        public ColorPicker()
        {
            // Indicate that this ComboBox will do its own drawing.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            // Every row is painted by OnDrawItem, so every entry in Items must be a ColorInfo or
            // the cast there throws.
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.DrawItem += new DrawItemEventHandler(OnDrawItem);
        }

        // Create the supported items.
        public void AddStandardColors()
        {
            this.Items.Clear();
            this.Items.Add(new ColorInfo("0 - Red", Color.Red));
            this.Items.Add(new ColorInfo("1 - Blue", Color.Blue));
        }

        // Draw an item.
        protected void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            // Stop if this item isn't valid.
            if (e.Index < 0) return;

            // Blank the background.
            e.DrawBackground();

            // Get the ColorInfo object for this item.
            ColorInfo info = (ColorInfo)this.Items[e.Index];

            // Draw the color.
            Rectangle rect = new Rectangle(
                e.Bounds.X + 2,
                e.Bounds.Y + 2,
                18,
                e.Bounds.Height - 5);
            e.Graphics.FillRectangle(new SolidBrush(info.Color), rect);
            e.Graphics.DrawRectangle(SystemPens.WindowText, rect);

            // Draw the text.
            Brush brush = ((e.State & DrawItemState.Selected) > 0)
                ? SystemBrushes.HighlightText
                : SystemBrushes.WindowText;
            e.Graphics.DrawString(info.Text, this.Font, brush,
                e.Bounds.X + rect.X + rect.Width + 2,
                e.Bounds.Y + (e.Bounds.Height - this.Font.Height) / 2);

            // Draw the focus cue.
            if ((e.State & DrawItemState.NoFocusRect) == 0)
                e.DrawFocusRectangle();
        }

        // A class to hold the information we want in the ComboBox items.
        public class ColorInfo
        {
            public string Text { get; set; }
            public Color Color { get; set; }

            public ColorInfo(string text, Color color)
            {
                this.Text = text;
                this.Color = color;
            }
        }

        // A utility function to return the selected ColorInfo object.
        new public ColorInfo SelectedItem
        {
            get { return (ColorInfo)base.SelectedItem; }
            set { base.SelectedItem = value; }
        }

        // Set or get the selected text.
        public string SelectedText
        {
            get
            {
                // With no selection an empty string is returned instead of throwing.
                if (this.SelectedIndex < 0) return "";
                return this.SelectedItem.Text;
            }
            set
            {
                // The first item with exactly equal text is selected; if none matches, the
                // selection stays as it was.
                for (int i = 0; i < Items.Count; i++)
                {
                    ColorInfo item = (ColorInfo)this.Items[i];
                    if (item.Text == value)
                    {
                        this.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        // Set or get the selected value.
        public Color SelectedValue
        {
            get
            {
                // White stands for no selection; neither standard item is White.
                if (this.SelectedIndex < 0) return Color.White;
                return this.SelectedItem.Color;
            }
            set
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    ColorInfo item = (ColorInfo)this.Items[i];
                    // Color equality also compares the name, so Color.FromArgb(255, 0, 0) does not
                    // match the Color.Red item.
                    if (item.Color == value)
                    {
                        this.SelectedIndex = i;
                        return;
                    }
                }
            }
        }
    }
}
