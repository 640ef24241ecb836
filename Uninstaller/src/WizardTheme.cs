/*
 * Darkens a light WinForms control tree by recursion. A bright background (brightness above 0.5)
 * gets lightness 0.1 to 0.2, dark text gets 0.7 to 0.92, and a bright RoundedPanel border gets
 * 0.3. Invert keeps hue, saturation and alpha, mirrors the HSL lightness, clamps it, and converts
 * back to RGB.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal static class WizardTheme
{
    internal static void Apply(Control control)
    {
        if (control.BackColor.GetBrightness() > 0.5F) { control.BackColor = Invert(control.BackColor, 0.1F, 0.2F); }
        if (control.ForeColor.GetBrightness() < 0.5F) { control.ForeColor = Invert(control.ForeColor, 0.7F, 0.92F); }
        var rounded = control as RoundedPanel;
        if (rounded != null && rounded.BorderColor.GetBrightness() > 0.5F) { rounded.BorderColor = Invert(rounded.BorderColor, 0.3F, 0.3F); }
        foreach (Control child in control.Controls) { Apply(child); }
    }

    static Color Invert(Color color, float darkest, float lightest)
    {
        // Example: white has brightness 1, which mirrors to 0 and is clamped to 0.1. Its
        // saturation is 0, so chroma is 0 and least is 0.1, and each channel becomes round(25.5) =
        // 26.
        float lightness = Math.Max(darkest, Math.Min(lightest, 1F - color.GetBrightness()));
        float chroma = (1F - Math.Abs(2F * lightness - 1F)) * color.GetSaturation();
        float hue = color.GetHue() / 60F;
        float middle = chroma * (1F - Math.Abs(hue % 2F - 1F));
        float least = lightness - chroma / 2F;
        // The hue is split into six 60-degree sectors. Each sector picks which channel gets the
        // full chroma, which gets middle, and which gets zero.
        int sector = (int)hue % 6;
        float red = sector == 0 || sector == 5 ? chroma : sector == 1 || sector == 4 ? middle : 0F;
        float green = sector == 1 || sector == 2 ? chroma : sector == 0 || sector == 3 ? middle : 0F;
        float blue = sector == 3 || sector == 4 ? chroma : sector == 2 || sector == 5 ? middle : 0F;
        return Color.FromArgb(color.A, (int)Math.Round((red + least) * 255F), (int)Math.Round((green + least) * 255F), (int)Math.Round((blue + least) * 255F));
    }
}
