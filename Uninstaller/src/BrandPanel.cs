/*
 * Builds the 218 by 540 pixel dark side strip of the uninstall wizard: a 48-pixel logo, the
 * product name, a subtitle and four numbered step labels stacked 40 pixels apart. SetActive marks
 * one step as current by making it bold and bright, dimming the rest and moving a thin accent bar
 * beside it.
 */
using System.Drawing;
using System.Windows.Forms;

internal sealed class BrandPanel : Panel
{
    readonly Label[] steps;
    readonly Panel marker;

    internal BrandPanel(Image logo)
    {
        Location = new Point(0, 0);
        Size = new Size(218, 540);
        BackColor = Color.FromArgb(22, 19, 27);
        Controls.Add(new PictureBox { Location = new Point(24, 30), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.Zoom, Image = logo });
        Controls.Add(new Label { Text = "MIVORIA Manager", Location = new Point(22, 90), Size = new Size(180, 28), Font = new Font("Segoe UI", 12F, FontStyle.Bold), ForeColor = Color.FromArgb(236, 235, 235) });
        Controls.Add(new Label { Text = "Kaldırma sihirbazı", Location = new Point(24, 118), Size = new Size(180, 22), ForeColor = Color.FromArgb(142, 139, 139) });
        // A 4 by 30 accent bar, as tall as a step label. It stays at the top-left corner until
        // SetActive first moves it.
        marker = new Panel { Size = new Size(4, 30), BackColor = Color.FromArgb(112, 49, 165) };
        Controls.Add(marker);
        steps = new Label[4];
        string[] names = ["Hoş geldin", "Kaldırma", "Temizlik", "Tamamlandı"];
        for (int index = 0; index < steps.Length; index++)
        {
            // Each label shows its 1-based number, three spaces, then the name. Index 1, for
            // example, reads "2   " plus the second name and sits at y = 180 + 40 = 220.
            steps[index] = new Label { Text = (index + 1) + "   " + names[index], Location = new Point(24, 180 + index * 40), Size = new Size(180, 30), TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(steps[index]);
        }
    }

    internal void SetActive(int step)
    {
        for (int index = 0; index < steps.Length; index++)
        {
            steps[index].Font = new Font("Segoe UI", 10F, index == step ? FontStyle.Bold : FontStyle.Regular);
            steps[index].ForeColor = index == step ? Color.FromArgb(236, 235, 235) : Color.FromArgb(142, 139, 139);
        }
        // The bar takes the label's Top, so it lines up with the 30-pixel label. A step outside 0
        // to 3 throws an IndexOutOfRangeException here, after the loop has already drawn every
        // label as inactive.
        marker.Location = new Point(0, steps[step].Top);
    }
}
