// Stand-in for LanmeVo.Controls DropDownPanel (not served by any package registry): a panel with a
// header line that collapses it to the header and opens it again when clicked, and a container that
// stacks such panels top to bottom. Written from ReaderUI's use of them, on plain panels.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanmeVo.Controls.DropDownPanel
{
    /// <summary>
    /// Stacks its panels top to bottom, in the order they were added, each as wide as the container;
    /// the stack is laid out again whenever a panel collapses or opens.
    /// </summary>
    public class DropDownContainer : Panel
    {
        public DropDownContainer()
        {
            AutoScroll = true;
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is DropDownPanel panel)
                panel.PanelCollapsed += (sender, args) => PerformLayout();
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int top = AutoScrollPosition.Y;
            for (int i = 0; i < Controls.Count; i++)
            {
                Control control = Controls[i];
                control.SetBounds(0, top, ClientSize.Width, control.Height);
                top += control.Height;
            }
        }
    }

    /// <summary>
    /// A panel whose Text is shown in a header line; a click on the header collapses the panel to the
    /// header or opens it to its former height, and raises PanelCollapsed.
    /// </summary>
    public class DropDownPanel : Panel
    {
        private const int HeaderHeight = 20;
        private readonly Label _header;
        private int _expandedHeight;
        private bool _collapsed;

        public event EventHandler PanelCollapsed;

        public DropDownPanel()
        {
            _header = new Label
            {
                Dock = DockStyle.Top,
                Height = HeaderHeight,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font(Font, FontStyle.Bold),
                BackColor = SystemColors.ControlLight,
                Cursor = Cursors.Hand
            };
            _header.Click += (sender, e) => Collapsed = !Collapsed;
            Controls.Add(_header);
        }

        public override string Text
        {
            get => _header.Text;
            set => _header.Text = value;
        }

        public bool Collapsed
        {
            get => _collapsed;
            set
            {
                if (_collapsed == value)
                    return;
                _collapsed = value;
                if (value)
                {
                    _expandedHeight = Height;
                    Height = HeaderHeight;
                }
                else
                {
                    Height = _expandedHeight;
                }
                PanelCollapsed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
