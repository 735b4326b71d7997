/*
 * Paints one stat: an optional glowing dot, a value, a tracked caption beneath it and an optional
 * divider. Each setter stores a new value and calls Changed(false) only when it differs from the
 * current one.
 */
using System.Drawing;

namespace Metin2Launcher.UI
{
    // One stat in the hero readout: optional status dot, value with the
    // caption under it, and a hairline rule down its right edge.
    internal sealed class FactItem : Widget
    {
        private string _value = "—";
        public string Value
        {
            get { return _value; }
            set { if (_value != value) { _value = value; Changed(false); } }
        }

        private string _caption = "";
        public string Caption
        {
            get { return _caption; }
            set { if (_caption != value) { _caption = value; Changed(false); } }
        }

        private Color _valueColor = Theme.Cream;
        public Color ValueColor
        {
            get { return _valueColor; }
            set { if (_valueColor != value) { _valueColor = value; Changed(false); } }
        }

        private Color _dot = Color.Empty;
        public Color Dot
        {
            get { return _dot; }
            set { if (_dot != value) { _dot = value; Changed(false); } }
        }

        public bool Divider { get; set; } = true;

        public override void Paint(Graphics g)
        {
            float x = Bounds.X;

            // An empty colour means no dot. Otherwise a 14 px glow and a 7 px core share the
            // centre (X+6, Y+15), and the value shifts right by 19.
            if (!_dot.IsEmpty)
            {
                using (var glow = new SolidBrush(Color.FromArgb(60, _dot)))
                    g.FillEllipse(glow, x - 1, Bounds.Y + 8, 14, 14);
                using (var brush = new SolidBrush(_dot))
                    g.FillEllipse(brush, x + 2.5f, Bounds.Y + 11.5f, 7, 7);
                x += 19;
            }

            Draw.Text(g, _value, Fonts.Fact, _valueColor,
                new RectangleF(x, Bounds.Y, Bounds.Right - x, 30), StringAlignment.Near, StringAlignment.Center, false);
            // The caption starts at Bounds.X whatever the dot, so it sits under the dot too.
            Draw.Tracked(g, _caption, Fonts.Tiny, Theme.Muted, Bounds.X, Bounds.Y + 30, 16, 1.4f);

            if (Divider)
            {
                // The divider is drawn 13 px outside the right edge, beyond Bounds, so
                // neighbouring items need that gap.
                using (var pen = new Pen(Color.FromArgb(120, Theme.Line)))
                    g.DrawLine(pen, Bounds.Right + 13, Bounds.Y + 5, Bounds.Right + 13, Bounds.Bottom - 3);
            }
        }
    }
}
