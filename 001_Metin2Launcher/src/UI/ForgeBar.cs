using System.Drawing;
using System.Drawing.Drawing2D;

namespace Metin2Launcher.UI
{
    // Patch progress bar: a slot being forged, filling toward 100 with a
    // gleam while it works. Hairline ends, so it reads as a precise
    // instrument rather than a chunky progress bar. Thin mode is a plain
    // muted fill without frame or animation.
    internal sealed class ForgeBar : Widget
    {
        private int _value;

        public bool Thin { get; set; }

        public int Value
        {
            get { return _value; }
            set
            {
                // Values are clamped to 0..100 before the change check, so 150 and 100 count as
                // equal.
                value = System.Math.Max(0, System.Math.Min(100, value));
                if (_value == value) return;
                _value = value;
                Changed(false);
            }
        }

        /// <summary>
        /// Animates only while partly full and not thin; empty, full and thin bars repaint only on
        /// value changes.
        /// </summary>
        public override bool Animated { get { return !Thin && _value > 0 && _value < 100; } }

        /// <summary>
        /// Interior width excludes the 1 px frame each side: a 202 px bar at 50 fills 100 px.
        /// </summary>
        private float FillWidth { get { return (Bounds.Width - 2) * _value / 100f; } }

        public override void Paint(Graphics g)
        {
            var box = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width - 1, Bounds.Height - 1);

            using (var back = new SolidBrush(Theme.Slot))
                g.FillRectangle(back, box);
            if (!Thin)
                using (var pen = new Pen(Theme.Line))
                    g.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);

            if (_value <= 0) return;

            var fill = new RectangleF(Bounds.X + 1, Bounds.Y + 1, FillWidth, Bounds.Height - 2);
            if (Thin)
            {
                using (var brush = new SolidBrush(Theme.Muted))
                    g.FillRectangle(brush, fill);
                return;
            }

            using (var brush = new LinearGradientBrush(
                new RectangleF(fill.X, fill.Y - 1, System.Math.Max(1, fill.Width), fill.Height + 2),
                Theme.BronzeHi, Theme.GoldBottom, LinearGradientMode.Vertical))
                g.FillRectangle(brush, fill);
            using (var glint = new SolidBrush(Color.FromArgb(120, Theme.GoldTop)))
                g.FillRectangle(glint, fill.X, fill.Y, fill.Width, 1);

            // A tiny forge head at the leading edge while it works; full bars
            // stay clean.
            if (_value < 100)
                Shapes.Diamond(g, fill.Right, Bounds.Y + Bounds.Height / 2f - 0.5f, Bounds.Height / 2f + 1.5f,
                    Theme.GoldTop, Theme.InkEdge);
        }

        public override void PaintAnimated(Graphics g, double seconds)
        {
            var fill = new Rectangle(Bounds.X + 1, Bounds.Y + 1, (int)FillWidth, Bounds.Height - 2);
            // Fills 4 px or narrower get no shine.
            if (fill.Width > 4)
                Shine.Paint(g, fill, seconds, 2.2, Color.FromArgb(120, Theme.GoldTop));
        }
    }
}
