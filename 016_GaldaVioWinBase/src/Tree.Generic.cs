/*
 * Draws a tree as rows of buttons inside a scrolling panel. SetData flattens the TreeNode
 * hierarchy depth first into the buttons list, reusing existing rows and marking surplus ones
 * unused. Layout then stacks each visible row below the previous one. A row shows only when every
 * ancestor is expanded, and its depth sets its indent. In Select mode the action button records a
 * value, and in DrillDown mode it calls the node's delegate. The current value survives SetData
 * and is matched again by equality.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using GaldaVio.Base;

namespace GaldaVio.WinBase {
    public class Tree<T> : Control {

        public delegate void TreeDrillDownDelegate(T data);

        public enum TreeMode {
            None,
            Select,
            DrillDown,
        }

        /// <summary>
        /// Resize never makes the panel shorter than this many pixels.
        /// </summary>
        private const int MinHeight = 80;

        private const int IndentWidth = 50;
        private const int LabelWidth = 400;

        private const int HorizGap = 2;
        private const int VertGap = 5;

        private Panel panel;
        /// <summary>
        /// An absolute height wins over a percentage of the bounds; with neither set, the panel
        /// takes the full bounds height.
        /// </summary>
        private int _nHeightAbsolute;
        private int _nHeightPercent;

        private TreeMode mode;

        private T currentValue;
        private TreeButton selected;

        private List<TreeButton> buttons = new List<TreeButton>();

        private bool required = true;
        
        public Tree(LayoutBase layoutBase) : base(layoutBase) {
            panel = new Panel();
            panel.BackColor = WinApplication.BackColourEnabled;
            panel.AutoScroll = true;
            
            AddWinFormsControl(panel);

            FinishedAddingWinFormsControls();
        }

        protected override int Resize(Rectangle bounds) {
            panel.Location = bounds.Location;
            panel.Width = bounds.Width;
            int height;
            if (_nHeightAbsolute > 0) {
                height = _nHeightAbsolute;
            }
            else if (_nHeightPercent > 0) {
                // Example: 25 percent of bounds 400 high gives 100, while 10 percent gives 40,
                // which MinHeight raises to 80.
                height = (_nHeightPercent * bounds.Height) / 100;
            }
            else {
                height = bounds.Height;
            } 
            height = Math.Max(height, MinHeight);
            panel.Height = height;

            return height;
        }

        public void SetHeightAbsolute(int nHeight) {
            _nHeightAbsolute = nHeight;
        }
        public void SetHeightPercentage(int percent) {
            _nHeightPercent = percent;
        }

        protected override void DoClear() {
            // Clears the value and the selection mark but keeps the rows as they are.
            currentValue = default(T);
            selected = null;
            Layout();
        }

        public bool Required {
            get { return this.required; }
            set { this.required = value; }
        }


        public override bool SetFocus() {
            return panel.Focus();
        }

        protected override void SetVisible(bool visible) {
            panel.Visible = visible;
        }

        protected override void SetEnabled(bool enabled) {
            panel.Enabled = enabled;
        }

        public TreeMode Mode {
            set {
                mode = value;
            }
        }

        public void SetData(TreeNode[] rootNodes) {
            // Rows are filled from index 0, and next is the number used. Rows past it hold an
            // earlier, larger tree and are marked unused. Example: 6 rows before and 4 nodes now
            // gives next = 4, so rows 4 and 5 are hidden.
            int next = AddNodes(null, rootNodes, 0);

            for (int i = next; i < buttons.Count; i++) {
                buttons[i].NullDetails();
            }

            // The mark is reset and then restored by matching the kept value against the new rows'
            // data.
            selected = null;
            Value = currentValue;
            
            Layout();
        }

        /// <summary>
        /// Returns how many rows this subtree used, counting each node and, recursively, its
        /// descendants, so each sibling starts after the whole previous subtree. Example: roots A
        /// (children B, C) and D fill rows 0 to 3 as A, B, C, D and return 4.
        /// </summary>
        private int AddNodes(TreeButton parentButton, TreeNode[] nodes, int startButtonPtr) {
            int count = 0;
            foreach (TreeNode node in nodes) {
                TreeButton button;
                // Reuses the row at this position or appends a new one; rows are never removed
                // from the list.
                if (buttons.Count > startButtonPtr + count) {
                    button = buttons[startButtonPtr + count];
                }
                else {
                    button = new TreeButton(this);
                    buttons.Add(button);
                }
                button.SetDetails(parentButton, node);
                count++;

                count += AddNodes(button, node.ChildNodes, startButtonPtr + count);
            }
            return count;
        }

        private void Layout() {
            // Each row returns its height plus the gap, or 0 when hidden, so hidden rows take no
            // space; the first row starts at VertGap.
            int rowTop = VertGap;
            foreach (TreeButton button in buttons) {
                rowTop += button.Layout(rowTop);
            }
        }

        protected internal override bool Validate() {
            bool valid = true;

            // A value counts as missing only when it is null, so for a value type default(T)
            // passes this check.
            if (Required && currentValue == null) {
                ValidationError = "Please select a value in the tree.";
                valid = false;
            }
            return valid;
        }

        public T Value {
            get {
                return currentValue;
            }
            set {
                // The value is stored whether or not a row carries it. The first matching row in
                // depth-first order is marked, and the rows are laid out again.
                currentValue = value;
                foreach (TreeButton button in buttons) {
                    // Only buttons in use can match; null Data is compared safely.
                    if (button.InUse && EqualityComparer<T>.Default.Equals(button.Data, value)) {
                        selected = button;
                        Layout();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Description of one node built by the caller. ExpandedInitially defaults to true, so a
        /// tree starts fully open unless a node says otherwise.
        /// </summary>
        public class TreeNode
        {
            private string name;

            private T data;
            private TreeDrillDownDelegate drillDownDelegate;
            
            private Color? foreColour;

            private bool expandedInitially = true;

            private string image;

            private List<TreeNode> childNodes = new List<TreeNode>();
                
            public TreeNode(string name, T data) {
                this.name = name;
                this.data = data;
            }

            public TreeDrillDownDelegate DrillDownDelegate {
                get { return this.drillDownDelegate; }
                set { this.drillDownDelegate = value; }
            }

            public void AddChildNode(TreeNode node) {
                childNodes.Add(node);
            }
            public void AddChildNodes(TreeNode[] nodes) {
                childNodes.AddRange(nodes);
            }

            public string Name {
                get { return name; }
            }

            public Color? ForeColour {
                get { return foreColour; }
                set { foreColour = value; }
            }

            public bool ExpandedInitially {
                get {
                    return expandedInitially;
                }
                set {
                    expandedInitially = value;
                }
            }

            public string Image {
                get {
                    return image;
                }
                set {
                    image = value;
                }
            }

            public T Data {
                get {
                    return this.data;
                }
            }

            public TreeNode[] ChildNodes {
                get {
                    // Returns a copy, so changing the array does not alter the node's children.
                    return childNodes.ToArray();
                }
            }
        }

        /// <summary>
        /// One reused row of three buttons: expand toggle, label and action button. inUse tells
        /// whether the row holds a node from the latest SetData.
        /// </summary>
        private class TreeButton {
            
            private Tree<T> tree;
            private bool inUse;

            private TreeButton parentButton;
            private SiButton expandButton;
            private SiButton label;
            private SiButton actionButton;

            private T data;
            private TreeDrillDownDelegate drillDownDelegate;

            private bool expanded;

            public TreeButton(Tree<T> tree) {
                this.tree = tree;
                
                expandButton = new SiButton();
                this.tree.panel.Controls.Add(expandButton);
                this.tree.LayoutBase.ContainingView.Application.AddActionsToControl(expandButton);
                expandButton.Click += new EventHandler(expandButton_Click);
                
                label = new SiButton();
                this.tree.panel.Controls.Add(label);
                this.tree.LayoutBase.ContainingView.Application.AddActionsToControl(label);
                
                actionButton = new SiButton();
                this.tree.panel.Controls.Add(actionButton);
                this.tree.LayoutBase.ContainingView.Application.AddActionsToControl(actionButton);
                actionButton.Click += new EventHandler(actionButton_Click);
            }

            private void expandButton_Click(object sender, EventArgs e) {
                // Only this row's flag changes; descendants keep their own flags, so reopening a
                // branch restores its inner state.
                expanded = !expanded;
                tree.Layout();
            }

            private void actionButton_Click(object sender, EventArgs e) {
                switch (tree.mode) {
                case TreeMode.Select:
                    // Writes the tree's value and mark directly, then lays out again so the mark
                    // image moves to this row.
                    tree.currentValue = data;
                    tree.selected = this;
                    tree.Layout();
                    break;
                case TreeMode.DrillDown:
                    if (drillDownDelegate != null) {
                        tree.LayoutBase.ContainingView.Application.ClearMessages();
                        drillDownDelegate(data);
                    }
                    break;
                }
                
            }

            public void NullDetails() {
                // Clearing the parent stops an unused row from being counted as another row's
                // child when anyChildren is worked out. The row hides at the next Layout.
                inUse = false;
                parentButton = null;
            }

            public void SetDetails(TreeButton parentButton, TreeNode node) {
                inUse = true;

                this.parentButton = parentButton;
                this.data = node.Data;
                this.drillDownDelegate = node.DrillDownDelegate;
                
                label.Text = node.Name;
                // A node with no colour or image shows the inherited colour and no image, as a new
                // row does.
                if (node.ForeColour.HasValue) {
                    label.ForeColor = node.ForeColour.Value;
                }
                else {
                    label.ResetForeColor();
                }
                if (!string.IsNullOrEmpty(node.Image)) {
                    label.Image = System.Drawing.Image.FromStream(Base.Application.GetResourceStream(node.Image));
                }
                else {
                    label.Image = null;
                }

                // Expansion is reset from the node on every SetData, so toggles made by the user
                // do not survive a reload.
                expanded = node.ExpandedInitially;
            }

            public T Data {
                get {
                    return data;
                }
            }

            public bool InUse {
                get {
                    return inUse;
                }
            }
            
            /// <summary>
            /// Walks up the parent chain: each step adds one indent level, and any collapsed
            /// ancestor hides the row. Example: a grandchild with an open grandparent and a
            /// collapsed parent gets indent 2 and stays hidden.
            /// </summary>
            public int Layout(int rowTop) {
                bool visible = false;
                bool anyChildren = false;

                int indent = 0;
                if (inUse) {
                    visible = true;
                    TreeButton testForParent = this;
                    while ((testForParent = testForParent.parentButton) != null) {
                        if (!testForParent.expanded) {
                            visible = false;
                        }
                        indent++;
                    }

                    if (visible) {
                        // Children are found by scanning every row for one whose parent is this
                        // row, so the expand button shows only for rows with in-use children.
                        foreach (TreeButton button in tree.buttons) {
                            if (button.parentButton == this) {
                                anyChildren = true;
                                break;
                            }
                        }
                    }
                }
                
                // sort 4 the buttons

                bool show = false;
                string actionButtonImageFile = null;

                if (visible) {
                    // Select mode always shows the action button and gives only the selected row
                    // an image. DrillDown shows it only when the node has a delegate. None shows
                    // it nowhere.
                    switch (tree.mode) {
                        case TreeMode.Select:
                            show = true;
                            if (tree.selected == this) {
                                actionButtonImageFile = "True.gif";
                            }
                            break;
                        case TreeMode.DrillDown:
                            if (drillDownDelegate != null) {
                                show = true;
                                actionButtonImageFile = "Forward.gif";
                            }
                            break;
                    }
                }

                expandButton.Visible = visible && anyChildren;
                label.Visible = visible;
                actionButton.Visible = visible && show;

                if (!visible) { // the actual size of the button is irrelevant
                    return 0;
                }
                else {
                    expandButton.Top = rowTop;
                    // Example: depth 2 puts the expand button at 2 + 2 * 50 = 102 pixels. The
                    // label starts 2 pixels to its right, and the action button follows the
                    // 400-pixel label after another 2.
                    expandButton.Left = HorizGap + indent * IndentWidth;
                    expandButton.Width = 30;
                    expandButton.Image = System.Drawing.Image.FromStream(Base.Application.GetResourceStream(expanded ? "TreeMinus.gif" : "TreePlus.gif"));

                    label.Top = rowTop;
                    label.Left = expandButton.Right + HorizGap;
                    label.Width = LabelWidth;

                    actionButton.Top = rowTop;
                    actionButton.Width = 30;
                    actionButton.Left = label.Right + HorizGap;

                    if (!string.IsNullOrEmpty(actionButtonImageFile)) {
                        actionButton.Image = System.Drawing.Image.FromStream(Base.Application.GetResourceStream(actionButtonImageFile));
                    }
                    else {
                        actionButton.Image = null;
                    }

                    // The row height is taken from the expand button, whose height is not set
                    // here.
                    return expandButton.Height + VertGap;
                }
            }
        }
    }
}
