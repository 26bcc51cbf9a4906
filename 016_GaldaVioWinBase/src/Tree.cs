/*
 * Shows a hierarchy of named nodes as rows of buttons inside a scrolling panel, each with an
 * expand/collapse toggle, a label and optional action buttons. SetData flattens the nodes
 * depth-first into a reusable list of TreeButton rows, reusing rows from earlier calls and marking
 * leftovers unused. Layout walks that list in order, giving each visible row its indent and
 * vertical position. A row is visible only while all its ancestors are expanded, and clicking a
 * toggle flips that row and lays out the whole tree again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
    public class Tree : Control
    {
        /// <summary>
        /// Minimum panel height in pixels, whatever height is configured.
        /// </summary>
        private const int MinHeight = 80;

        // layout parameters
        private const int IndentWidth = 50;
        /// <summary>
        /// Row geometry in pixels: label width and the horizontal and vertical gaps.
        /// </summary>
        private const int LabelWidth = 400;
        private const int HorizGap = 2;
        private const int VertGap = 5;

        /// <summary>
        /// Plain description of one node, built by callers and read by SetData; Actions and
        /// ChildNodes return copies of the internal lists.
        /// </summary>
        public class TreeNode
        {
            string name;
            string image;
            List<TreeAction> actions = new List<TreeAction>();
            Color? foreColour = null;
            /// <summary>
            /// Nodes start expanded unless set otherwise.
            /// </summary>
            bool expandedInitially = true;
            List<Tree.TreeNode> childNodes = new List<Tree.TreeNode>();

            public TreeNode(string name)
            {
                this.name = name;
            }

            public void AddAction(TreeAction action)
            {
                actions.Add(action);
            }

            public void AddChildNode(TreeNode node)
            {
                childNodes.Add(node);
            }

            public void AddChildNodes(TreeNode[] nodes)
            {
                childNodes.AddRange(nodes);
            }

            public string Name
            {
                get
                {
                    return name;
                }
            }

            public Color? ForeColour
            {
                get
                {
                    return foreColour;
                }
                set
                {
                    foreColour = value;
                }
            }

            public bool ExpandedInitially
            {
                get
                {
                    return expandedInitially;
                }
                set
                {
                    expandedInitially = value;
                }
            }

            public string Image
            {
                get
                {
                    return image;
                }
                set
                {
                    image = value;
                }
            }

            public TreeAction[] Actions
            {
                get
                {
                    return actions.ToArray();
                }
            }

            public TreeNode[] ChildNodes
            {
                get
                {
                    return childNodes.ToArray();
                }
            }
        }

        /// <summary>
        /// A button shown to the right of a node's label, holding its image, tooltip title and the
        /// delegate run on click.
        /// </summary>
        public class TreeAction
        {
            public TreeAction(string title, string image, TreeActionDelegate action)
            {
                Title = title;
                Image = image;
                Action = action;
            }

            public string Title
            {
                get;
                private set;
            }

            public string Image
            {
                get;
                private set;
            }

            public delegate void TreeActionDelegate();

            public TreeActionDelegate Action
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// One reusable row. parentButton links it to its parent row in the flat list, which is how
        /// Layout finds its depth, its visibility and whether it has children.
        /// </summary>
        private class TreeButton
        {
            private Tree tree;
            /// <summary>
            /// False for pooled rows not used by the current data; Layout hides them.
            /// </summary>
            private bool inUse;
            private TreeButton parentButton;
            private SiButton expandButton;
            private SiButton label;
            private TreeAction[] actions;
            private List<SiButton> actionButtons = new List<SiButton>();
            private bool expanded;

            public TreeButton(Tree tree)
            {
                this.tree = tree;

                expandButton = new SiButton();
                this.tree.panel.Controls.Add(expandButton);
                this.tree.LayoutBase.ContainingView.Application.AddActionsToControl(expandButton);
                expandButton.Click += expandButton_Click;

                label = new SiButton();
                this.tree.panel.Controls.Add(label);
                this.tree.LayoutBase.ContainingView.Application.AddActionsToControl(label);
            }

            /// <summary>
            /// Only this row's expanded flag changes; the whole tree is laid out again so the rows
            /// below shift.
            /// </summary>
            void expandButton_Click(object sender, EventArgs e)
            {
                expanded = !expanded;
                tree.Layout();
            }

            /// <summary>
            /// Maps the clicked button back to its index in actions; application messages are
            /// cleared before the action runs.
            /// </summary>
            void actionButton_Click(object sender, EventArgs e)
            {
                for (int x = 0; x < actionButtons.Count; x++)
                {
                    if (actionButtons[x] == sender)
                    {
                        this.tree.LayoutBase.ContainingView.Application.ClearMessages();
                        this.actions[x].Action.Invoke();
                    }
                }
            }

            /// <summary>
            /// Keeps the row's controls and only marks it unused and detached from any parent.
            /// </summary>
            public void NullDetails()
            {
                inUse = false;
                parentButton = null;
            }

            /// <summary>
            /// Refills a pooled row from a node, resetting its expanded state to the node's initial
            /// value on every SetData. Action buttons are created only when this row has never had
            /// that many, so surplus buttons from an earlier node stay and are hidden by Layout.
            /// Images are loaded from application resources by name.
            /// </summary>
            public void SetDetails(TreeButton parentButton, TreeNode node)
            {
                inUse = true;

                this.parentButton = parentButton;

                label.Text = node.Name;

                // With no colour set, the label goes back to the colour it inherits, as a new row
                // has.
                if (node.ForeColour != null)
                {
                    label.ForeColor = node.ForeColour.Value;
                }
                else
                {
                    label.ResetForeColor();
                }

                // With no image set, the label shows no image.
                if (!String.IsNullOrEmpty(node.Image))
                {
                    label.Image = System.Drawing.Image.FromStream(GaldaVio.Base.Application.GetResourceStream(node.Image));
                }
                else
                {
                    label.Image = null;
                }

                expanded = node.ExpandedInitially;

                // set up action buttons
                this.actions = node.Actions;
                for (int x = 0; x < actions.Length; x++)
                {
                    if (actionButtons.Count == x)
                    {
                        SiButton button = new SiButton();
                        actionButtons.Add(button);
                        tree.panel.Controls.Add(button);
                        tree.LayoutBase.ContainingView.Application.AddActionsToControl(button);
                        button.Click += actionButton_Click;
                    }

                    actionButtons[x].ExtraToolTip = actions[x].Title;
                    actionButtons[x].Image = System.Drawing.Image.FromStream(GaldaVio.Base.Application.GetResourceStream(actions[x].Image));
                }
            }

            /// <summary>
            /// Returns the height the row used, or 0 when it is hidden, so the caller can stack
            /// rows.
            /// </summary>
            public int Layout(int rowTop)
            {
                // determine if this is visible
                bool visible = false;
                bool expandable = false;
                int depth = 0;
                if (inUse)
                {
                    visible = true;
                    // Walks up every ancestor: any collapsed one hides this row, and each step
                    // adds one to the depth used for indenting, so a grandchild is indented 2*50
                    // pixels.
                    TreeButton parentCheck = this;
                    while ((parentCheck = parentCheck.parentButton) != null)
                    {
                        if (!parentCheck.expanded)
                        {
                            visible = false;
                        }

                        depth++;
                    }

                    // can we expand the control?
                    if (visible)
                    {
                        // A row is expandable when some row in the list names it as parent; this
                        // scans the whole list for each visible row.
                        foreach (TreeButton button in tree.buttons)
                        {
                            if (button.parentButton == this)
                            {
                                expandable = true;
                                break;
                            }
                        }
                    }
                }

                // Hidden rows hide all their controls, including action buttons left over from
                // earlier nodes.
                expandButton.Visible = visible && expandable;
                label.Visible = visible;
                for (int x = 0; x < actionButtons.Count; x++)
                {
                    actionButtons[x].Visible =
                        visible && actions.Length > x;
                }

                if (!visible)
                {
                    return 0;
                }
                expandButton.Top = rowTop;
                expandButton.Left = HorizGap + depth * IndentWidth;
                expandButton.Width = 30;
                // The toggle image is reloaded from resources on every layout to match the
                // expanded state.
                expandButton.Image = System.Drawing.Image.FromStream(GaldaVio.Base.Application.GetResourceStream(expanded ? "TreeMinus.gif" : "TreePlus.gif"));

                label.Top = rowTop;
                label.Left = expandButton.Right + HorizGap;
                label.Width = LabelWidth;

                // Action buttons sit after the label, 30 pixels wide on a 32-pixel stride.
                int right = label.Right + HorizGap;
                foreach (SiButton actionButton in actionButtons)
                {
                    if (actionButton.Visible)
                    {
                        actionButton.Top = rowTop;
                        actionButton.Width = 30;
                        actionButton.Left = right;
                        right += 32;
                    }
                }

                // return height
                return expandButton.Height + VertGap;
            }
        }

        private System.Windows.Forms.Panel panel;

        public Tree(LayoutBase layoutBase)
            : base(layoutBase)
        {
            panel = new System.Windows.Forms.Panel();
            panel.BackColor = WinApplication.BackColourEnabled;
            panel.BorderStyle = BorderStyle.FixedSingle;
            panel.AutoScroll = true;
            AddWinFormsControl(panel);
            FinishedAddingWinFormsControls();
        }

        List<TreeButton> buttons = new List<TreeButton>();

        /// <summary>
        /// An absolute height wins over a percentage, which wins over the full bounds, and the
        /// result is at least MinHeight. 50 percent of 300 gives 150, while 50 percent of 100 gives
        /// 50, which is raised to 80.
        /// </summary>
        protected override int Resize(Rectangle bounds)
        {
            panel.Location = bounds.Location;
            panel.Width = bounds.Width;
            int height;
            if (_nHeightAbsolute > 0)
            {
                height = _nHeightAbsolute;
            }
            else if (_nHeightPercent > 0)
            {
                height = (_nHeightPercent * bounds.Height) / 100;
            }
            else
            {
                height = bounds.Height;
            }
            height = Math.Max(height, MinHeight);
            panel.Height = height;
            
            return height;
        }

        private int _nHeightAbsolute;

        public void SetHeightAbsolute(int nHeight)
        {
            _nHeightAbsolute = nHeight;
        }

        private int _nHeightPercent;

        public void SetHeightPercentage(int percent)
        {
            _nHeightPercent = percent;
        }

        /// <summary>
        /// Clearing is SetData with no roots, which marks every row unused and hides it.
        /// </summary>
        protected override void DoClear()
        {
            SetData(new TreeNode[0]);
        }

        private bool required = true;
        public bool Required
        {
            get
            {
                return required;
            }
            set
            {
                required = value;
            }
        }

        public override bool SetFocus()
        {
            return panel.Focus();
        }

        protected override void SetVisible(bool visible)
        {
            panel.Visible = visible;
        }

        protected override void SetEnabled(bool enabled)
        {
            panel.Enabled = enabled;
        }

        /// <summary>
        /// AddNodes returns how many rows the new data used; rows from that index on are released.
        /// </summary>
        public void SetData(TreeNode[] rootNodes)
        {
            Int32 endOfButtonPtr = AddNodes(null, rootNodes, 0);
            for (int x = endOfButtonPtr; x < buttons.Count; x++)
            {
                buttons[x].NullDetails();
            }
            Layout();
        }

        /// <summary>
        /// Assigns rows in preorder from startButtonPtr and returns how many rows this call and its
        /// descendants used. Roots A (children B, C) and D give A=0, B=1, C=2, D=3, and the
        /// top-level call returns 4. Missing rows are created and appended.
        /// </summary>
        private Int32 AddNodes(TreeButton parentButton, TreeNode[] nodes, Int32 startButtonPtr)
        {
            Int32 nAdded = 0;
            foreach (TreeNode node in nodes)
            {
                TreeButton button;
                if (buttons.Count > startButtonPtr + nAdded)
                {
                    button = buttons[startButtonPtr + nAdded];
                }
                else
                {
                    button = new TreeButton(this);
                    buttons.Add(button);
                }
                button.SetDetails(parentButton, node);
                nAdded++;

                nAdded += AddNodes(button, node.ChildNodes, startButtonPtr + nAdded);
            }
            return nAdded;
        }

        private void Layout()
        {
            // AutoScrollPosition.Y is zero or negative when scrolled, so rows are placed relative
            // to the current scroll offset.
            int rowTop = panel.AutoScrollPosition.Y + VertGap;
            foreach (TreeButton button in buttons)
            {
                rowTop += button.Layout(rowTop);
            }
        }

        protected internal override bool Validate()
        {
            return true;
        }
    }
}
