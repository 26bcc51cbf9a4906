// Stand-in for ObjectListView and FastObjectListView (BrightIdeasSoftware), which no package registry
// serves: a details ListView that shows a list of model objects, one row each, the cells taken from
// the visible columns' aspects. It sorts by a clicked column, selects by model object, raises
// FormatCell for each cell, colours alternate rows, shows a message while empty, and saves/restores
// its column layout. Written from ConfigPlus's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class ObjectListView : ListView, System.ComponentModel.ISupportInitialize
    {
        /// <summary>
        /// What a right click on the header offers for choosing columns.
        /// </summary>
        public enum ColumnSelectBehaviour
        {
            None,
            InlineMenu,
            Submenu,
            ModelDialog
        }

        private const int StateMagic = 0x4F4C5653; // "OLVS"
        private const int StateVersion = 1;

        private List<object> _objects = new List<object>();
        private readonly Label _emptyListLabel;
        private IOverlay _emptyListMsgOverlay = new TextOverlay();
        private Font _emptyListMsgFont;

        public ObjectListView()
        {
            View = View.Details;
            FullRowSelect = true;
            AllColumns = new List<OLVColumn>();
            _emptyListLabel = new Label
            {
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.Transparent,
                Visible = false,
            };
            Controls.Add(_emptyListLabel);
            ColumnClick += _onColumnClick;
            Resize += (sender, e) => _updateEmptyListMessage();
        }

        #region Columns

        /// <summary>
        /// Every column the list knows, shown or not.
        /// </summary>
        public List<OLVColumn> AllColumns { get; set; }

        /// <summary>
        /// Shows the columns of AllColumns whose IsVisible is set, and rebuilds the rows.
        /// </summary>
        public void RebuildColumns()
        {
            BeginUpdate();
            try
            {
                var order = Columns.Cast<ColumnHeader>().OfType<OLVColumn>()
                    .ToDictionary(c => c, c => c.DisplayIndex);
                Columns.Clear();
                var visible = AllColumns.Where(c => c.IsVisible)
                    .Select((c, i) => new { Column = c, Position = order.TryGetValue(c, out var d) ? d : int.MaxValue, Index = i })
                    .OrderBy(x => x.Position).ThenBy(x => x.Index)
                    .Select(x => x.Column).ToList();
                foreach (var column in visible)
                    Columns.Add(column);
                if (PrimarySortColumn != null && !PrimarySortColumn.IsVisible)
                    PrimarySortColumn = null;
                BuildList();
            }
            finally
            {
                EndUpdate();
            }
        }

        public OLVColumn GetColumn(int index)
        {
            return index >= 0 && index < Columns.Count ? Columns[index] as OLVColumn : null;
        }

        #endregion

        #region Model objects

        /// <summary>
        /// The model objects shown, in the order given.
        /// </summary>
        public IEnumerable Objects
        {
            get => _objects;
            set => SetObjects(value);
        }

        public int GetItemCount() => Items.Count;

        public void SetObjects(IEnumerable collection)
        {
            _objects = collection == null ? new List<object>() : collection.Cast<object>().ToList();
            BuildList();
        }

        public void AddObject(object modelObject)
        {
            if (modelObject == null)
                return;
            _objects.Add(modelObject);
            BuildList();
        }

        public void AddObjects(ICollection modelObjects)
        {
            if (modelObjects == null)
                return;
            _objects.AddRange(modelObjects.Cast<object>());
            BuildList();
        }

        public void RemoveObject(object modelObject)
        {
            if (_objects.Remove(modelObject))
                BuildList();
        }

        public void ClearObjects()
        {
            _objects = new List<object>();
            BuildList();
        }

        public object GetModelObject(int index)
        {
            return index >= 0 && index < Items.Count ? ((OLVListItem)Items[index]).RowObject : null;
        }

        /// <summary>
        /// Rebuilds the rows from the model objects, sorted by the sort column if there is one,
        /// keeping the selected model object selected.
        /// </summary>
        public void BuildList()
        {
            var selected = SelectedObject;
            var rows = (IEnumerable<object>)_objects;
            if (PrimarySortColumn != null && PrimarySortOrder != SortOrder.None)
            {
                var column = PrimarySortColumn;
                var comparer = Comparer<object>.Create(_compareValues);
                rows = PrimarySortOrder == SortOrder.Ascending
                    ? rows.OrderBy(column.GetValue, comparer)
                    : rows.OrderByDescending(column.GetValue, comparer);
            }

            BeginUpdate();
            try
            {
                Items.Clear();
                var columns = Columns.Cast<ColumnHeader>().Select(c => c as OLVColumn).ToList();
                var index = 0;
                var items = new List<ListViewItem>();
                foreach (var model in rows)
                    items.Add(_makeItem(model, columns, index++));
                Items.AddRange(items.ToArray());
                if (selected != null)
                    SelectedObject = selected;
            }
            finally
            {
                EndUpdate();
            }
            _updateEmptyListMessage();
        }

        private OLVListItem _makeItem(object model, List<OLVColumn> columns, int rowIndex)
        {
            var cells = new OLVListSubItem[Math.Max(1, columns.Count)];
            for (var i = 0; i < cells.Length; i++)
            {
                var column = i < columns.Count ? columns[i] : null;
                var value = column?.GetValue(model);
                cells[i] = new OLVListSubItem(value, column != null ? column.ValueToString(value) : model?.ToString() ?? string.Empty);
            }

            var item = new OLVListItem(model, cells) { UseItemStyleForSubItems = false };
            if (UseAlternatingBackColors && rowIndex % 2 == 1)
            {
                item.BackColor = AlternateRowBackColor;
                foreach (var cell in cells)
                    cell.BackColor = AlternateRowBackColor;
            }

            var rowArgs = new FormatRowEventArgs { ListView = this, Item = item, RowIndex = rowIndex, DisplayIndex = rowIndex };
            OnFormatRow(rowArgs);
            if (UseCellFormatEvents)
            {
                for (var i = 0; i < columns.Count; i++)
                {
                    OnFormatCell(new FormatCellEventArgs
                    {
                        ListView = this,
                        Item = item,
                        RowIndex = rowIndex,
                        DisplayIndex = rowIndex,
                        ColumnIndex = i,
                        Column = columns[i],
                        SubItem = cells[i],
                    });
                }
            }
            return item;
        }

        private static int _compareValues(object x, object y)
        {
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return 1;
            if (x.GetType() == y.GetType() && x is IComparable comparable)
                return comparable.CompareTo(y);
            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion

        #region Sorting

        public OLVColumn PrimarySortColumn { get; set; }

        public SortOrder PrimarySortOrder { get; set; }

        public void Sort(OLVColumn column, SortOrder order)
        {
            PrimarySortColumn = column;
            PrimarySortOrder = column == null ? SortOrder.None : order;
            BuildList();
        }

        private void _onColumnClick(object sender, ColumnClickEventArgs e)
        {
            var column = GetColumn(e.Column);
            if (column == null || !column.Sortable)
                return;
            var order = column == PrimarySortColumn && PrimarySortOrder == SortOrder.Ascending
                ? SortOrder.Descending
                : SortOrder.Ascending;
            Sort(column, order);
        }

        #endregion

        #region Selection

        public int SelectedIndex
        {
            get
            {
                for (var i = 0; i < Items.Count; i++)
                {
                    if (Items[i].Selected)
                        return i;
                }
                return -1;
            }
            set
            {
                foreach (ListViewItem item in Items)
                    item.Selected = false;
                if (value >= 0 && value < Items.Count)
                {
                    Items[value].Selected = true;
                    Items[value].Focused = true;
                }
            }
        }

        public OLVListItem SelectedItem
        {
            get => SelectedIndex >= 0 ? (OLVListItem)Items[SelectedIndex] : null;
            set => SelectedIndex = value == null ? -1 : value.Index;
        }

        public object SelectedObject
        {
            get => SelectedItem?.RowObject;
            set
            {
                var index = -1;
                for (var i = 0; i < Items.Count && value != null; i++)
                {
                    if (Equals(((OLVListItem)Items[i]).RowObject, value))
                    {
                        index = i;
                        break;
                    }
                }
                SelectedIndex = index;
            }
        }

        public IList SelectedObjects =>
            Items.Cast<OLVListItem>().Where(i => i.Selected).Select(i => i.RowObject).ToList();

        #endregion

        #region Formatting

        public event EventHandler<FormatRowEventArgs> FormatRow;
        public event EventHandler<FormatCellEventArgs> FormatCell;

        protected virtual void OnFormatRow(FormatRowEventArgs args) => FormatRow?.Invoke(this, args);
        protected virtual void OnFormatCell(FormatCellEventArgs args) => FormatCell?.Invoke(this, args);

        public bool UseCellFormatEvents { get; set; }
        public bool UseAlternatingBackColors { get; set; }
        public Color AlternateRowBackColor { get; set; } = Color.Empty;

        #endregion

        #region Empty list message

        public string EmptyListMsg
        {
            get => (_emptyListMsgOverlay as TextOverlay)?.Text;
            set
            {
                if (_emptyListMsgOverlay is TextOverlay overlay)
                    overlay.Text = value;
                _updateEmptyListMessage();
            }
        }

        public Font EmptyListMsgFont
        {
            get => _emptyListMsgFont;
            set
            {
                _emptyListMsgFont = value;
                _updateEmptyListMessage();
            }
        }

        public IOverlay EmptyListMsgOverlay
        {
            get => _emptyListMsgOverlay;
            set
            {
                _emptyListMsgOverlay = value;
                _updateEmptyListMessage();
            }
        }

        private void _updateEmptyListMessage()
        {
            if (_emptyListLabel == null)
                return;
            // In this stub an overlay that is not a TextOverlay shows nothing. The real list draws
            // any IOverlay when it is empty.
            var overlay = _emptyListMsgOverlay as TextOverlay;
            var show = Items.Count == 0 && !string.IsNullOrEmpty(overlay?.Text);
            if (show)
            {
                _emptyListLabel.Text = overlay.Text;
                _emptyListLabel.Font = overlay.Font ?? _emptyListMsgFont ?? Font;
                _emptyListLabel.ForeColor = overlay.TextColor;
                _emptyListLabel.BackColor = overlay.BackColor.IsEmpty ? Color.Transparent : overlay.BackColor;
                _emptyListLabel.SetBounds(0, ClientSize.Height / 3, ClientSize.Width, Math.Max(30, ClientSize.Height / 3));
                _emptyListLabel.BringToFront();
            }
            _emptyListLabel.Visible = show;
        }

        #endregion

        #region State

        /// <summary>
        /// The column layout (visibility, order, widths) and sort, to give back to RestoreState.
        /// </summary>
        public byte[] SaveState()
        {
            // The byte layout is this stub's own. State bytes saved by the real ObjectListView
            // fail the magic check in RestoreState here, which then returns false.
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(StateMagic);
                writer.Write(StateVersion);
                writer.Write(AllColumns.Count);
                foreach (var column in AllColumns)
                {
                    writer.Write(column.IsVisible);
                    writer.Write(column.Width);
                    writer.Write(column.ListView == this ? column.DisplayIndex : -1);
                }
                writer.Write(PrimarySortColumn == null ? -1 : AllColumns.IndexOf(PrimarySortColumn));
                writer.Write((int)PrimarySortOrder);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Applies a layout made by SaveState; false (and nothing changed) when the bytes are not
        /// one of this list's states.
        /// </summary>
        public bool RestoreState(byte[] state)
        {
            if (state == null)
                return false;
            bool[] visible;
            int[] widths, positions;
            int sortColumn, sortOrder;
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(state)))
                {
                    if (reader.ReadInt32() != StateMagic || reader.ReadInt32() != StateVersion)
                        return false;
                    var count = reader.ReadInt32();
                    if (count != AllColumns.Count)
                        return false;
                    visible = new bool[count];
                    widths = new int[count];
                    positions = new int[count];
                    for (var i = 0; i < count; i++)
                    {
                        visible[i] = reader.ReadBoolean();
                        widths[i] = reader.ReadInt32();
                        positions[i] = reader.ReadInt32();
                    }
                    sortColumn = reader.ReadInt32();
                    sortOrder = reader.ReadInt32();
                }
            }
            catch (Exception)
            {
                return false;
            }

            BeginUpdate();
            try
            {
                for (var i = 0; i < AllColumns.Count; i++)
                {
                    AllColumns[i].IsVisible = visible[i];
                    AllColumns[i].Width = widths[i];
                }
                Columns.Clear();
                foreach (var i in Enumerable.Range(0, AllColumns.Count).Where(i => visible[i])
                             .OrderBy(i => positions[i] < 0 ? int.MaxValue : positions[i]).ThenBy(i => i))
                    Columns.Add(AllColumns[i]);
                PrimarySortColumn = sortColumn >= 0 && sortColumn < AllColumns.Count && visible[sortColumn] ? AllColumns[sortColumn] : null;
                PrimarySortOrder = PrimarySortColumn == null ? SortOrder.None : (SortOrder)sortOrder;
                BuildList();
            }
            finally
            {
                EndUpdate();
            }
            return true;
        }

        #endregion

        #region Designer initialisation

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        #endregion

        #region Settings the list keeps

        /// <summary>
        /// The list builds real rows; the virtual mode of the model is not used.
        /// </summary>
        public new bool VirtualMode { get; set; }

        /// <summary>
        /// In this stub these flags are only stored and nothing reads them. The real ObjectListView
        /// acts on them: it highlights the hot row, filters, shows the filter indicator, tints the
        /// sort column, and so on.
        /// </summary>
        public bool UseHotItem { get; set; }
        public bool UseTranslucentHotItem { get; set; }
        public bool UseTranslucentSelection { get; set; }
        public bool UseFilterIndicator { get; set; }
        public bool UseFiltering { get; set; }
        public bool UseExplorerTheme { get; set; }
        public bool TintSortColumn { get; set; }
        public bool ShowCommandMenuOnRightClick { get; set; }
        public bool IsSearchOnSortColumn { get; set; }
        public bool IncludeColumnHeadersInCopy { get; set; }
        public bool CellEditUseWholeCell { get; set; }
        /// <summary>
        /// This stub never shows a header context menu, whatever value is set here. The real list
        /// offers column choice when the header is right-clicked.
        /// </summary>
        public ColumnSelectBehaviour SelectColumnsOnRightClickBehaviour { get; set; } = ColumnSelectBehaviour.InlineMenu;

        public string MenuLabelSortAscending { get; set; } = "Sort ascending by '{0}'";
        public string MenuLabelSortDescending { get; set; } = "Sort descending by '{0}'";
        public string MenuLabelGroupBy { get; set; } = "Group by '{0}'";
        public string MenuLabelLockGroupingOn { get; set; } = "Lock grouping on '{0}'";
        public string MenuLabelUnlockGroupingOn { get; set; } = "Unlock grouping from '{0}'";
        public string MenuLabelTurnOffGroups { get; set; } = "Turn off groups";
        public string MenuLabelUnsort { get; set; } = "Unsort";
        public string MenuLabelColumns { get; set; } = "Columns";
        public string MenuLabelSelectColumns { get; set; } = "Select Columns...";
        public string MenuLabelMoveUp { get; set; } = "Move Up";
        public string MenuLabelMoveDown { get; set; } = "Move Down";
        public string MenuLabelShow { get; set; } = "Show";
        public string MenuLabelHide { get; set; } = "Hide";
        public string MenuLabelOk { get; set; } = "OK";
        public string MenuLabelCancel { get; set; } = "Cancel";
        public string MenuLabelColumnSelection { get; set; } = "Column selection";
        public string MenuLabelColumnSelectionTitle { get; set; } = "Choose the columns you want to see in this list.";

        #endregion
    }

    /// <summary>
    /// The same list view; the rows are built as for ObjectListView.
    /// </summary>
    public class FastObjectListView : ObjectListView
    {
    }
}
