/*
 * Paints a countdown card: a translucent ink box with a bronze frame, a diamond centred on its top
 * edge, a centred title line and a larger time line below. The Title and Time setters call
 * Changed(false) only when the text really changes.
 */
using System.Drawing;

namespace Metin2Launcher.UI
{
    // A live timer: ornamented frame with a gold star at the top centre,
    // event name over a large gold countdown (server time).
    internal sealed class LaunchCard : Widget
    {
        private string _title = "";
        private string _time = "";

        public string Title
        {
            get { return _title; }
            set { if (_title != value) { _title = value; Changed(false); } }
        }

        public string Time
        {
            get { return _time; }
            set { if (_time != value) { _time = value; Changed(false); } }
        }

        public override void Paint(Graphics g)
        {
            // The half-pixel inset keeps the 1 px frame crisp and inside Bounds.
            var fill = new RectangleF(Bounds.X + 0.5f, Bounds.Y + 0.5f, Bounds.Width - 1, Bounds.Height - 1);

            using (var brush = new SolidBrush(Color.FromArgb(214, Theme.Ink)))
                g.FillRectangle(brush, fill);
            using (var pen = new Pen(Theme.Bronze))
                g.DrawRectangle(pen, fill.X, fill.Y, fill.Width, fill.Height);

            // The diamond is centred on the top frame line, so it overlaps the edge.
            Shapes.Diamond(g, Bounds.X + Bounds.Width / 2f, Bounds.Y + 1, 4f, Theme.BronzeHi, Theme.InkEdge);

            Draw.Text(g, _title, Fonts.Eyebrow, Theme.BronzeHi,
                new RectangleF(Bounds.X + 10, Bounds.Y + 9, Bounds.Width - 20, 18), StringAlignment.Center, StringAlignment.Center, false);
            Draw.Text(g, _time, Fonts.Timer, Theme.GoldTop,
                new RectangleF(Bounds.X + 6, Bounds.Y + 28, Bounds.Width - 12, 34), StringAlignment.Center, StringAlignment.Center, false);
        }
    }
}
