/*
 * Shows a picture in a PictureBox that spans the layout width and is exactly as tall as the image,
 * or zero height when none is set. It never fails validation and ignores enabling.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
    public class Image : Control
    {
        private PictureBox imageControl;

        public Image(LayoutBase layoutBase)
            : base(layoutBase)
        {
            imageControl = new PictureBox();
            AddWinFormsControl(imageControl);
            FinishedAddingWinFormsControls();
        }

        protected override void DoClear()
        {
        }

        protected internal override bool Validate()
        {
            return true;
        }

        public override bool SetFocus()
        {
            return imageControl.Focus();
        }

        protected override void SetVisible(bool visible)
        {
            imageControl.Visible = visible;
        }

        protected override void SetEnabled(bool enabled)
        {
            // no point enabling an image
        }

        /// <summary>
        /// Height follows the image's pixel height, not the bounds: a 120-pixel-high image in
        /// 400-pixel bounds returns 120, and the layout uses the returned value.
        /// </summary>
        protected override int Resize(Rectangle bounds)
        {
            imageControl.Location = bounds.Location;
            imageControl.Width = bounds.Width;
            if (imageControl.Image == null)
            {
                imageControl.Height = 0;
            }
            else
            {
                imageControl.Height = imageControl.Image.Height;
            }
            return imageControl.Height;
        }

        /// <summary>
        /// Set the image data
        /// </summary>
        public System.Drawing.Image ActualImage
        {
            set
            {
                // Setting the image does not resize the box by itself; the new height takes effect
                // on the next Resize.
                imageControl.Image = value;
            }
        }
    }
}
