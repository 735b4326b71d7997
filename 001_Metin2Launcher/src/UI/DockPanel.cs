using System.Drawing;

namespace Metin2Launcher.UI
{
    // The ornate Control Center: one translucent dark body across the hero,
    // delicate gold rule lines between its sections — never boxed panels.
    internal sealed class DockPanel : Widget
    {
        public override void Paint(Graphics g)
        {
            // Faint top-to-bottom fade so the dock breathes against the
            // band instead of sitting as a flat dark slab.
            using (var fill = new System.Drawing.Drawing2D.LinearGradientBrush(
                new RectangleF(Bounds.X, Bounds.Y - 1, Bounds.Width, Bounds.Height + 2),
                Color.FromArgb(240, 26, 20, 15), Color.FromArgb(252, Theme.Ink),
                System.Drawing.Drawing2D.LinearGradientMode.Vertical))
                g.FillRectangle(fill, Bounds);

            // The top rule is two halves fading outward from full bronze at the centre, where the
            // star sits.
            float mid = Bounds.X + Bounds.Width / 2f;
            using (var leftEdge = new System.Drawing.Drawing2D.LinearGradientBrush(
                new RectangleF(Bounds.X - 1, Bounds.Y, Bounds.Width / 2f + 2, 1),
                Color.FromArgb(40, Theme.Bronze), Theme.Bronze, System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
            using (var rightEdge = new System.Drawing.Drawing2D.LinearGradientBrush(
                new RectangleF(mid - 1, Bounds.Y, Bounds.Width / 2f + 2, 1),
                Theme.Bronze, Color.FromArgb(40, Theme.Bronze), System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
            {
                g.FillRectangle(leftEdge, Bounds.X, Bounds.Y, Bounds.Width / 2f, 1);
                g.FillRectangle(rightEdge, mid, Bounds.Y, Bounds.Width / 2f, 1);
            }

            Shapes.Diamond(g, mid, Bounds.Y + 0.5f, 4f, Theme.BronzeHi, Theme.InkEdge);
        }
    }
}
