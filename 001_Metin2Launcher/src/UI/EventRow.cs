/*
 * Paints one event row in two layouts. An inactive row has a hollow bronze diamond with the title
 * over the date. The Active row is drawn on an emerald box with a dot, a tracked caption, then the
 * title left and the date right-aligned on one line.
 */
using System.Drawing;

namespace Metin2Launcher.UI
{
    // A portal event row: diamond + title + date range; the event running
    // right now gets the emerald treatment and a status dot.
    internal sealed class EventRow : Widget
    {
        public string Text { get; set; }
        public string When { get; set; }
        public string ActiveCaption { get; set; } = "ŞU AN AKTİF";
        public bool Active { get; set; }

        /// <summary>
        /// These heights match the layouts: the active text line spans Y+21 to Y+45 below its
        /// caption, and the plain date line ends at Y+37.
        /// </summary>
        public static int HeightFor(bool active) { return active ? 50 : 38; }

        public override void Paint(Graphics g)
        {
            if (Active)
            {
                var fill = new RectangleF(Bounds.X + 0.5f, Bounds.Y + 0.5f, Bounds.Width - 1, Bounds.Height - 1);
                using (var brush = new SolidBrush(Theme.EmeraldFill))
                    g.FillRectangle(brush, fill);
                using (var border = new Pen(Theme.EmeraldEdge))
                    g.DrawRectangle(border, fill.X, fill.Y, fill.Width, fill.Height);

                using (var dot = new SolidBrush(Theme.EmeraldDot))
                    g.FillEllipse(dot, Bounds.X + 10, Bounds.Y + 9, 6, 6);
                Draw.Tracked(g, ActiveCaption, Fonts.Tiny, Theme.EmeraldText, Bounds.X + 21, Bounds.Y + 4, 16, 0.8f);
                // The active line splits 62/38. At width 300 the title gets 186 px from X+10, and
                // the date starts at X+196 with 94 px, right-aligned.
                Draw.Text(g, Text, Fonts.Strong, Theme.Cream,
                    new RectangleF(Bounds.X + 10, Bounds.Y + 21, Bounds.Width * 0.62f, 24), StringAlignment.Near, StringAlignment.Center, false);
                Draw.Text(g, When, Fonts.Small, Theme.EmeraldText,
                    new RectangleF(Bounds.X + Bounds.Width * 0.62f + 10, Bounds.Y + 21, Bounds.Width * 0.38f - 20, 24),
                    StringAlignment.Far, StringAlignment.Center, false);
                // Returning here skips the inactive layout below.
                return;
            }

            Shapes.Diamond(g, Bounds.X + 7, Bounds.Y + 12, 3.2f, Color.Empty, Theme.Bronze);
            Draw.Text(g, Text, Fonts.Body, Theme.Cream, new RectangleF(Bounds.X + 18, Bounds.Y + 1, Bounds.Width - 22, 21), StringAlignment.Near, StringAlignment.Center, false);
            Draw.Text(g, When, Fonts.Small, Theme.Muted, new RectangleF(Bounds.X + 18, Bounds.Y + 19, Bounds.Width - 22, 18), StringAlignment.Near, StringAlignment.Center, false);
        }
    }
}
