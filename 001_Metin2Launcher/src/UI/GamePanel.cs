using System.Drawing;
using System.Drawing.Drawing2D;

namespace Metin2Launcher.UI
{
    // A column of the hero deck: translucent dark fill, hairline
    // bronze frame with corner stars, top glow inside, divider + heading.
    internal sealed class GamePanel : Widget
    {
        public string Heading { get; set; }

        public override void Paint(Graphics g)
        {
            var fill = new RectangleF(Bounds.X + 0.5f, Bounds.Y + 0.5f, Bounds.Width - 1, Bounds.Height - 1);

            // Frosted: thicken the hero's own glass so the live world behind
            // carries a little less than the band.
            using (var glass = new SolidBrush(Color.FromArgb(226, Theme.Panel)))
                g.FillRectangle(glass, fill);

            // The glow brush spans 74 px but only 73 are filled, so the fill never reaches the
            // brush's wrapping edge.
            using (var glow = new LinearGradientBrush(
                new RectangleF(fill.X, fill.Y, fill.Width, 74),
                Color.FromArgb(70, Theme.OutlineTop),
                Color.Transparent,
                LinearGradientMode.Vertical))
                g.FillRectangle(glow, fill.X, fill.Y, fill.Width, 73);

            // An ink frame sits under the bronze one so the panel never
            // reads as borderless against the dark backdrop.
            using (var shade = new Pen(Theme.InkEdge))
                g.DrawRectangle(shade, Bounds.X - 1, Bounds.Y - 1, Bounds.Width + 1, Bounds.Height + 1);
            using (var border = new Pen(Theme.LineHi))
                g.DrawRectangle(border, fill.X, fill.Y, fill.Width, fill.Height);
            using (var inner = new Pen(Color.FromArgb(230, Theme.PanelHi)))
                g.DrawRectangle(inner, fill.X + 1, fill.Y + 1, fill.Width - 2, fill.Height - 2);

            Shapes.Diamond(g, Bounds.X + 1, Bounds.Y + 1, 3.5f, Theme.Bronze, Theme.InkEdge);
            Shapes.Diamond(g, Bounds.Right - 1, Bounds.Y + 1, 3.5f, Theme.Bronze, Theme.InkEdge);

            if (!string.IsNullOrEmpty(Heading))
            {
                Draw.Text(g, Heading, Fonts.PanelTitle, Theme.GoldMid,
                    new RectangleF(Bounds.X + 14, Bounds.Y + 8, Bounds.Width - 100, 26), StringAlignment.Near, StringAlignment.Center, false);

                int dividerX = Bounds.X + 14;
                int dividerY = Bounds.Y + 36;
                // Fades from Line to transparent left-to-right across the panel, 14 px in from
                // each side.
                using (var dividerBrush = new LinearGradientBrush(
                    new RectangleF(dividerX, dividerY, Bounds.Width - 28, 1),
                    Theme.Line, Color.FromArgb(0, Theme.Line), LinearGradientMode.Horizontal))
                    g.FillRectangle(dividerBrush, dividerX, dividerY, Bounds.Width - 28, 1);
            }
        }
    }
}
