/*
 * Base panel for custom-drawn controls. On each paint it stores the paint Graphics in a field,
 * sets anti-aliased, high-quality rendering modes on it, and then calls the subclass's OnDraw,
 * which draws through that field. The protected DrawText overloads fill in defaults (Microsoft
 * Sans Serif, 8.25, regular, black) and forward to the static DrawText, which also works with any
 * Graphics passed in. The field only refers to a live Graphics during a paint pass, so the
 * instance overloads belong inside OnDraw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

public abstract class DrawingArea : Panel
{
    protected Graphics Graphics;

    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;
            // Adds extended window style 0x20, as the inline note names it, to the window's
            // creation parameters.
            cp.ExStyle |= 0x20; // WS_EX_TRANSPARENT
            return cp;
        }
    }

    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
        // With a Transparent back colour no background fill is done, so only what OnDraw paints
        // covers the area.
        if (BackColor == Color.Transparent) { return; }
        base.OnPaintBackground(pevent);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Reassigned on every paint, because the Graphics from PaintEventArgs is only valid for
        // this paint pass.
        Graphics = e.Graphics;
        Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
        Graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
        Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        Graphics.SmoothingMode = SmoothingMode.HighQuality;
        OnDraw();
    }

    protected abstract void OnDraw();

    protected void DrawText(string text, Point position)
    {
        DrawText(Graphics, text, "Microsoft Sans Serif", 8.25f, FontStyle.Regular, Brushes.Black, position);
    }

    protected void DrawText(string text, Brush color, Point position)
    {
        DrawText(Graphics, text, "Microsoft Sans Serif", 8.25f, FontStyle.Regular, color, position);
    }

    protected void DrawText(string text, FontStyle style, Point position)
    {
        DrawText(Graphics, text, "Microsoft Sans Serif", 8.25f, style, Brushes.Black, position);
    }

    protected void DrawText(string text, FontStyle style, Brush color, Point position)
    {
        DrawText(Graphics, text, "Microsoft Sans Serif", 8.25f, style, color, position);
    }

    protected void DrawText(string text, float fontSize, FontStyle style, Brush color, Point position)
    {
        DrawText(Graphics, text, "Microsoft Sans Serif", fontSize, style, color, position);
    }

    protected void DrawText(string text, string fontFamily, float fontSize, FontStyle style, Brush color, Point position)
    {
        DrawText(Graphics, text, fontFamily, fontSize, style, color, position);
    }

    public static void DrawText(Graphics graphics, string text, string fontFamily, float fontSize, FontStyle style, Brush color, Point position)
    {
        // Measures the text and draws it in a box of the rounded-up size at the given position;
        // for example, a 40.2 x 13.1 measurement gives a 41 x 14 layout rectangle.
        var font = new Font(fontFamily, fontSize, style);
        var textSize = graphics.MeasureString(text, font);
        var width = (int)Math.Ceiling(textSize.Width);
        var height = (int)Math.Ceiling(textSize.Height);
        var size = new Size(width, height);
        var layoutRectangle = new Rectangle(position, size);
        graphics.DrawString(text, font, color, layoutRectangle);
    }
}
