/*
 * Hosts any WinForms UserControl as a layout control, forwarding visibility, enabling, focus and
 * sizing to it. The constructor registers the inner control, passes each of its direct child
 * controls to the application's AddActionsToControl, and then shows it. Clearing does nothing
 * unless a ClearDelegate has been supplied.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
    public class CustomControl<T> : Control where T: UserControl
    {
        private T innerControl;
        private bool maxHeight;

        public CustomControl(LayoutBase layoutBase, T innerControl, bool maxHeight)
            : base(layoutBase)
        {
            this.innerControl = innerControl;
            AddWinFormsControl(innerControl);

            FinishedAddingWinFormsControls();

            // make sure message handlers get passed down
            foreach (System.Windows.Forms.Control control in innerControl.Controls)
            {
                // Only the inner control's direct children are covered here; controls nested
                // deeper are not visited.
                layoutBase.ContainingView.Application.AddActionsToControl(control);
            }

            this.maxHeight = maxHeight;

            this.innerControl.Show();
        }

        public delegate void ClearCustomControlDelegate();
        private ClearCustomControlDelegate clearDelegate;

        protected override void DoClear()
        {
            if (clearDelegate != null)
            {
                clearDelegate();
            }
        }

        /// <summary>
        /// Always valid; no validation is done for the inner control here.
        /// </summary>
        protected internal override bool Validate()
        {
            return true;
        }

        public T InnerControl
        {
            get
            {
                return innerControl;
            }
        }

        /// <summary>
        /// With maxHeight the control takes all the height offered; otherwise it keeps its own
        /// current height, and only width and position follow the layout. The returned height tells
        /// the layout how much was used.
        /// </summary>
        protected override int Resize(Rectangle bounds)
        {
            int height;
            if (maxHeight)
            {
                height = bounds.Height;
            }
            else
            {
                height = innerControl.Height;
            }
            innerControl.SetBounds(bounds.X, bounds.Y, bounds.Width, height);
            return height;
        }

        protected override void SetVisible(bool visible)
        {
            innerControl.Visible = visible;
        }

        protected override void SetEnabled(bool enabled)
        {
            innerControl.Enabled = enabled;
        }

        public override bool SetFocus()
        {
            return innerControl.Focus();
        }

        public ClearCustomControlDelegate ClearDelegate
        {
            set
            {
                clearDelegate = value;
            }
        }
    }
}
