/*
 * Draws its background image at the left edge, centred vertically, and draws nothing when no
 * background image is set.
 */
using System.Drawing;

public class DisabledLabel : DrawingArea
{
    protected override void OnDraw()
    {
        var image = BackgroundImage;
        if (image == null) { return; }

        var imageWidth = image.Size.Width;
        var imageHeight = image.Size.Height;
        // For example, a height of 30 with a 16-pixel image gives a top of 7.
        var imageTop = (int)System.Math.Round((Height - imageHeight) / 2.0, 0);
        var bitmap_rect = new Rectangle(0, imageTop, imageWidth, imageHeight);
        Graphics.DrawImage(image, bitmap_rect);
    }
}
