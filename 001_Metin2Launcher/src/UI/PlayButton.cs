using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Metin2Launcher.UI
{
    // The big start button: ember when the game can be played, outline for the
    // recoveries (retry, run as administrator), muted while patching. During the
    // auto-start countdown a ring at its right runs down around the seconds left.
    internal sealed class PlayButton : Widget
    {
        public enum Look { Ember, Outline, Busy }

        private string _text = "";
        private Look _variant = Look.Busy;
        private int _countdown;
        private int _countdownTotal;

        public PlayButton() { Clickable = true; }

        public string Text
        {
            get { return _text; }
            set { value = value ?? ""; if (_text == value) return; _text = value; Changed(false); }
        }

        public Look Variant
        {
            get { return _variant; }
            set { if (_variant == value) return; _variant = value; Changed(false); }
        }

        // Seconds left; 0 hides the ring.
        public int Countdown
        {
            get { return _countdown; }
            set { if (_countdown == value) return; _countdown = value; Changed(false); }
        }

        public int CountdownTotal
        {
            get { return _countdownTotal; }
            set { if (_countdownTotal == value) return; _countdownTotal = value; Changed(false); }
        }

        public override void Paint(Graphics g)
        {
            bool lit = Hovered && Enabled;
            var rect = new RectangleF(Bounds.X + 0.5f, Bounds.Y + 0.5f, Bounds.Width - 1, Bounds.Height - 1);
            Color top, bottom, edge, text;
            switch (_variant)
            {
                case Look.Ember:
                    top = lit ? Theme.EmberHiTop : Theme.EmberTop;
                    bottom = lit ? Theme.EmberHiBottom : Theme.EmberBottom;
                    edge = Theme.EmberEdge;
                    text = Theme.Cream;
                    break;
                case Look.Outline:
                    top = lit ? Theme.LineHi : Theme.OutlineTop;
                    bottom = Theme.OutlineBottom;
                    edge = lit ? Theme.BronzeHi : Theme.Bronze;
                    text = lit ? Theme.GoldTop : Theme.Cream;
                    break;
                default:
                    top = Theme.PanelHi;
                    bottom = Theme.Panel;
                    edge = Theme.Line;
                    text = Theme.Muted;
                    break;
            }
            // A disabled button keeps its shape but loses its colour and light.
            if (!Enabled && _variant != Look.Busy)
            {
                top = Theme.PanelHi;
                bottom = Theme.Panel;
                edge = Theme.Line;
                text = Theme.Dim;
            }

            using (var path = Shapes.RoundedRect(rect, 4))
            {
                using (var fill = new LinearGradientBrush(
                    new RectangleF(rect.X, rect.Y - 1, rect.Width, rect.Height + 2), top, bottom, LinearGradientMode.Vertical))
                    g.FillPath(fill, path);
                using (var pen = new Pen(edge)) g.DrawPath(pen, path);
            }
            // A one-pixel highlight under the top edge gives the ember face its bevel.
            if (_variant == Look.Ember && Enabled)
                using (var glint = new Pen(Color.FromArgb(70, Theme.GoldTop)))
                    g.DrawLine(glint, rect.X + 4, rect.Y + 1.5f, rect.Right - 4, rect.Y + 1.5f);

            var label = rect;
            if (_countdown > 0 && _countdownTotal > 0)
            {
                // The ring takes the right end; the label centres in what is left.
                float size = Math.Min(34, rect.Height - 20);
                var ring = new RectangleF(rect.Right - size - 16, rect.Y + (rect.Height - size) / 2f, size, size);
                using (var track = new Pen(Color.FromArgb(70, Theme.Ink), 3f)) g.DrawEllipse(track, ring);
                float sweep = 360f * Math.Min(_countdown, _countdownTotal) / _countdownTotal;
                using (var arc = new Pen(Theme.GoldTop, 3f)) g.DrawArc(arc, ring, -90, sweep);
                Draw.Text(g, _countdown.ToString(), Fonts.Strong, Theme.GoldTop, ring,
                    StringAlignment.Center, StringAlignment.Center, false);
                label = new RectangleF(rect.X, rect.Y, ring.X - 8 - rect.X, rect.Height);
            }
            Draw.Text(g, _text, Fonts.ButtonTitle, text, label, StringAlignment.Center, StringAlignment.Center, false);
        }
    }
}
