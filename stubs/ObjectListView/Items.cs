// Stand-in for ObjectListView's rows, cells, events and overlays (BrightIdeasSoftware), which no
// package registry serves. Written from ConfigPlus's callers.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// A row of an ObjectListView: a ListViewItem that knows its model object.
    /// </summary>
    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject, OLVListSubItem[] cells)
            : base(cells, -1)
        {
            RowObject = rowObject;
        }

        public object RowObject { get; }
    }

    /// <summary>
    /// A cell of an OLVListItem, with the value it shows.
    /// </summary>
    public class OLVListSubItem : ListViewItem.ListViewSubItem
    {
        public OLVListSubItem(object modelValue, string text)
        {
            ModelValue = modelValue;
            Text = text;
        }

        public object ModelValue { get; }
    }

    /// <summary>
    /// Arguments of FormatRow: the row that is about to be shown.
    /// </summary>
    public class FormatRowEventArgs : EventArgs
    {
        public ObjectListView ListView { get; internal set; }
        public OLVListItem Item { get; internal set; }
        public object Model => Item?.RowObject;
        public int RowIndex { get; internal set; }
        public int DisplayIndex { get; internal set; }
    }

    /// <summary>
    /// Arguments of FormatCell: the cell that is about to be shown; its SubItem can be changed.
    /// </summary>
    public class FormatCellEventArgs : FormatRowEventArgs
    {
        public int ColumnIndex { get; internal set; }
        public OLVColumn Column { get; internal set; }
        public OLVListSubItem SubItem { get; internal set; }
        public object CellValue => SubItem?.ModelValue;
    }

    /// <summary>
    /// Something drawn over the list view.
    /// </summary>
    public interface IOverlay
    {
    }

    /// <summary>
    /// A text drawn over the list view (the empty-list message).
    /// </summary>
    public class TextOverlay : IOverlay
    {
        public string Text { get; set; }
        public Font Font { get; set; }
        public Color TextColor { get; set; } = Color.DarkBlue;
        public Color BackColor { get; set; } = Color.Empty;
        public Color BorderColor { get; set; } = Color.Empty;
        public float BorderWidth { get; set; }
        public int Rotation { get; set; }
        public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleCenter;
    }
}
