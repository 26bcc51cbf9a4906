using System.Drawing;
using System.Windows.Forms;

namespace ListBoxWithToolTip
{
    /// <summary>
    /// A list box that shows the tooltip of the item under the mouse, for items that implement
    /// IToolTipDisplayer.
    /// </summary>
    public class ToolTipListBox : ListBox
    {
        private readonly ToolTip _toolTip = new ToolTip();
        private int _toolTipIndex = -1;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var index = IndexFromPoint(e.Location);
            if (index == _toolTipIndex)
                return;
            _toolTipIndex = index;
            var text = index >= 0 && index < Items.Count ? (Items[index] as IToolTipDisplayer)?.GetToolTipText() : null;
            if (string.IsNullOrEmpty(text))
                _toolTip.Hide(this);
            else
                _toolTip.Show(text, this, new Point(e.X + 12, e.Y + 16));
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            _toolTipIndex = -1;
            _toolTip.Hide(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _toolTip.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// An item of a ToolTipListBox: the text shown in the list and its tooltip.
    /// </summary>
    public class ListBoxItem : IToolTipDisplayer
    {
        public ListBoxItem(string text, string toolTipText)
        {
            Text = text;
            ToolTipText = toolTipText;
        }

        public string Text { get; }

        public string ToolTipText { get; }

        public string GetToolTipText()
        {
            return ToolTipText;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
