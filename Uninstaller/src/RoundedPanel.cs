/*
 * A Panel that paints itself as a rounded rectangle with 12-pixel corner arcs. It fills with
 * BackColor and outlines in BorderColor, and the area outside the corners is cleared to the
 * parent's background so the corners blend in.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal sealed class RoundedPanel : Panel
{
    internal RoundedPanel()
    {
        // Double buffering and a redraw on every resize make the whole rounded shape repaint at
        // each new size.
        DoubleBuffered = true;
        ResizeRedraw = true;
    }

    public Color BorderColor { get; set; }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        const int diameter = 12;
        // Width - 1 and Height - 1 keep the one-pixel outline's right and bottom edges inside the
        // control.
        var bounds = new Rectangle(0, 0, Width - 1, Height - 1);
        // With no parent, the panel's own BackColor fills the corners.
        e.Graphics.Clear((Parent ?? this).BackColor);
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using (var path = new GraphicsPath())
        using (var fill = new SolidBrush(BackColor))
        using (var border = new Pen(BorderColor))
        {
            // Four quarter arcs run clockwise from the top-left at 180 degrees. AddArc joins each
            // arc to the one before with a straight edge, and CloseFigure adds the last, left
            // edge.
            path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180, 90);
            path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270, 90);
            path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0, 90);
            path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            e.Graphics.FillPath(fill, path);
            e.Graphics.DrawPath(border, path);
        }
    }
}
