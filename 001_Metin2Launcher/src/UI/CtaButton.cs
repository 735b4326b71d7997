/*
 * Paints framed buttons in two layouts and adds a moving gold sweep to the featured one. Every
 * button gets a rounded outline whose vertical gradient and border colour change on hover. A
 * Feature button stacks an icon tile, a subtitle over a title and a trailing glyph, then returns
 * early. Any other button centres its icon and label as one group. Animated is true only for
 * Feature buttons, and PaintAnimated passes the bounds to Shine, which draws a clipped band for
 * the first 1.1 s of each period and restores the graphics state afterwards.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Metin2Launcher.UI
{
    // Side buttons and the website pill: ghost outline, lift on hover.
    // Feature: the stronger hero CTA: a bronze-framed block carrying an icon tile,
    // a sub-line caption and the open-in-new arrow.
    internal sealed class CtaButton : Widget
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Glyph { get; set; }
        public Image Icon { get; set; }
        public bool Feature { get; set; }

        public CtaButton()
        {
            Clickable = true;
        }

        public override bool Animated { get { return Feature; } }

        public override void Paint(Graphics g)
        {
            // The half-pixel inset puts the 1 px stroke on pixel centres, and shrinking by 1 keeps
            // the right and bottom edges inside Bounds.
            var fill = new RectangleF(Bounds.X + 0.5f, Bounds.Y + 0.5f, Bounds.Width - 1, Bounds.Height - 1);

            using (GraphicsPath path = Shapes.RoundedRect(fill, 3f))
            {
                // On hover the gradient moves one step lighter: the top becomes LineHi and the
                // bottom takes the resting top colour.
                using (var brush = new LinearGradientBrush(
                    fill,
                    Hovered ? Theme.LineHi : Theme.OutlineTop,
                    Hovered ? Theme.OutlineTop : Theme.OutlineBottom,
                    LinearGradientMode.Vertical))
                    g.FillPath(brush, path);

                // Border priority is hover, then Feature, then the plain frame.
                using (var pen = new Pen(Hovered ? Theme.BronzeHi : (Feature ? Theme.Bronze : Theme.Frame)))
                    g.DrawPath(pen, path);
            }

            if (Feature)
            {
                // Icon tile.
                var tile = new RectangleF(Bounds.X + 6, Bounds.Y + 6, Bounds.Height - 12, Bounds.Height - 12);
                // The tile is a square of side Height - 12 inset by 6, so a 48-high button gets a
                // 36 px tile.
                using (GraphicsPath path = Shapes.RoundedRect(tile, 2f))
                using (var brush = new LinearGradientBrush(tile, Theme.BronzeHi, Theme.Bronze, LinearGradientMode.Vertical))
                    g.FillPath(brush, path);
                Draw.Glyph(g, Glyph, 18f, Theme.Ink, tile);

                float textX = tile.Right + 11;
                // The text column stops 28 px before the right edge, which leaves room for the
                // trailing glyph drawn at Right - 28.
                float textWidth = Bounds.Right - textX - 28;
                Draw.Text(g, Subtitle, Fonts.Tiny, Theme.BronzeHi,
                    new RectangleF(textX, Bounds.Y + 5, textWidth, 16), StringAlignment.Near, StringAlignment.Center, false);
                Draw.Text(g, Title, Fonts.ButtonTitle, Theme.Cream,
                    new RectangleF(textX, Bounds.Y + 20, textWidth, 22), StringAlignment.Near, StringAlignment.Center, false);

                Draw.Glyph(g, "\uE8A7", 12f, Hovered ? Theme.GoldTop : Theme.BronzeHi,
                    new RectangleF(Bounds.Right - 28, Bounds.Y, 22, Bounds.Height));
                return;
            }

            // Side buttons: label (and icon) centred as one group.
            bool hasIcon = Icon != null || !string.IsNullOrEmpty(Glyph);
            float labelW = Measure.Text(Title, Fonts.ButtonSmall).Width;
            int iconW = hasIcon ? 26 : 0;
            // The label and icon are centred together. For example, width 160, label 80 and an
            // icon give startX = X + (160 - 80 - 26) / 2 = X + 27.
            float startX = Bounds.X + (Bounds.Width - labelW - iconW) / 2f;

            // An Image takes precedence over a Glyph and is drawn 18×18, centred vertically.
            if (Icon != null)
            {
                g.DrawImage(Icon, startX, Bounds.Y + (Bounds.Height - 18) / 2f, 18, 18);
            }
            else if (iconW > 0)
            {
                Draw.Glyph(g, Glyph, 14f, Theme.Cream, new RectangleF(startX, Bounds.Y, 18, Bounds.Height));
            }
            // The label rectangle is 6 px wider than the measured text and starts after the icon
            // slot.
            Draw.Text(g, Title, Fonts.ButtonSmall, Theme.Cream,
                new RectangleF(startX + iconW, Bounds.Y, labelW + 6, Bounds.Height),
                StringAlignment.Near, StringAlignment.Center, false);
        }

        public override void PaintAnimated(Graphics g, double seconds)
        {
            // Feature strength gets the shine; the side buttons keep their
            // plain lift.
            Shine.Paint(g, Bounds, seconds, 5.5, Color.FromArgb(46, Theme.GoldTop));
        }
    }

    // The slow gold sweep that crosses featured buttons and the patch bar.
    internal static class Shine
    {
        public static void Paint(Graphics g, Rectangle bounds, double seconds, double period, Color color)
        {
            const double sweep = 1.1; // seconds of the period spent crossing
            // The value is the phase within the period in units of the sweep time. For example,
            // with period 5.5 at 12 s, 1.0 / 1.1 gives 0.91, so the band is drawn. At 13 s it is
            // 2.0 / 1.1 = 1.82, and nothing is drawn.
            double t = (seconds % period) / sweep;
            if (t >= 1) return;

            const float band = 74;
            // At t = 0 the band lies wholly left of the bounds, and at t = 1 wholly right of them.
            float x = (float)(bounds.X - band + (bounds.Width + band * 2) * t);

            // The clip is set inside a saved state, so it does not leak into later painting.
            GraphicsState state = g.Save();
            g.SetClip(bounds);
            using (var brush = new LinearGradientBrush(
                new RectangleF(x, bounds.Y, band, bounds.Height),
                Color.Transparent, color, 18f))
            {
                // The bell shape peaks the colour mid-band and fades it to transparent on both
                // sides.
                brush.SetSigmaBellShape(0.5f);
                g.FillRectangle(brush, x, bounds.Y, band, bounds.Height);
            }
            g.Restore(state);
        }
    }
}
