using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Metin2Launcher.UI
{
    // A news-deck tile: the framed promo image covering the frame (its own
    // campaign banner, or the fallback) under a darkening scrim, a
    // post chip, the headline, an optional two-line summary, and the
    // per-image dot indicators. The cover is scaled once into a cached
    // bitmap, rebuilt only when the image changes.
    internal sealed class FeatureCard : Widget
    {
        private const int DotGap = 6;

        private Image _image;
        private Bitmap _scaled;
        private string _badge = "";
        private Color _badgeFill = Theme.BronzeFill;
        private Color _badgeText = Theme.BronzeHi;
        private string _title = "";
        private string _summary = "";
        private int _dotCount;
        private int _activeDot;

        public Image FallbackImage { get; set; }

        // Announcements can be several: each gets its own image and its
        // own dot, clicked dots call here with the chosen index.
        public event Action<int> DotClicked;

        public FeatureCard()
        {
            Clickable = true;
        }

        public void SetSlide(Image image, string badge, Color badgeFill, Color badgeText,
            string title, string summary, int dotCount, int activeDot)
        {
            // The cached cover is dropped only when a different image object arrives; re-sending
            // the same image keeps it.
            if (!ReferenceEquals(_image, image))
            {
                _image = image;
                _scaled?.Dispose();
                _scaled = null;
            }

            _badge = badge ?? "";
            _badgeFill = badgeFill;
            _badgeText = badgeText;
            _title = title ?? "";
            _summary = summary ?? "";
            _dotCount = dotCount;
            _activeDot = activeDot;
            Changed(false);
        }

        private Rectangle DotRect(int i)
        {
            // The active dot is 16 px wide, the others 6 px.
            int DotWidth(int k) { return k == _activeDot ? 16 : 6; }
            // Total strip width: three dots with one active gives 6·2 + 16 + 6 + 6 = 40 px,
            // right-aligned 12 px from the edge.
            int total = DotGap * (_dotCount - 1);
            for (int k = 0; k < _dotCount; k++) total += DotWidth(k);

            int x = Bounds.Right - 12 - total;
            for (int k = 0; k < i; k++) x += DotWidth(k) + DotGap;
            return new Rectangle(x, Bounds.Y + 13, DotWidth(i), 3);
        }

        // Returns true when a dot was clicked.
        public bool HandleDots(Point p)
        {
            // A single dot (or none) is neither drawn nor clickable.
            for (int i = 0; i < _dotCount && _dotCount > 1; i++)
            {
                var r = DotRect(i);
                // Grows each 3 px tall dot to 21 px and its width by 6, so small dots are easy to
                // hit.
                r.Inflate(3, 9);
                if (!r.Contains(p)) continue;

                DotClicked?.Invoke(i);
                return true;
            }
            return false;
        }

        private Bitmap ScaledCover()
        {
            Image source = _image ?? FallbackImage;
            // With neither image nor fallback the card paints a flat PanelHi fill.
            if (source == null) return null;
            // The cache is sized to Bounds when built; a later size change is not picked up until
            // the image changes.
            if (_scaled != null) return _scaled;

            _scaled = new Bitmap(Bounds.Width, Bounds.Height, PixelFormat.Format32bppPArgb);

            // cover: fill the box, crop the overflow.
            using (Graphics g = Graphics.FromImage(_scaled))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                // Cover scaling takes the larger ratio: a 400×200 image in a 300×300 box scales by
                // 1.5 to 600×300, cropping 150 px per side.
                float scale = Math.Max(
                    (float)Bounds.Width / source.Width,
                    (float)Bounds.Height / source.Height);
                float w = source.Width * scale;
                float h = source.Height * scale;
                g.DrawImage(source, (Bounds.Width - w) / 2, (Bounds.Height - h) / 2, w, h);

                // A light veil over the whole photo that deepens toward the
                // bottom, where the headline and summary sit.
                using (var scrim = new System.Drawing.Drawing2D.LinearGradientBrush(
                    new RectangleF(0, -1, Bounds.Width, Bounds.Height + 2),
                    Color.FromArgb(70, Theme.Ink), Color.FromArgb(240, Theme.Ink),
                    System.Drawing.Drawing2D.LinearGradientMode.Vertical))
                {
                    // The blend darkens slowly to 35 % height then steeply toward the bottom text.
                    var blend = new System.Drawing.Drawing2D.ColorBlend();
                    blend.Colors = new[] { Color.FromArgb(70, Theme.Ink), Color.FromArgb(120, Theme.Ink), Color.FromArgb(244, Theme.Ink) };
                    blend.Positions = new[] { 0f, 0.35f, 1f };
                    scrim.InterpolationColors = blend;
                    g.FillRectangle(scrim, 0, 0, Bounds.Width, Bounds.Height);
                }
            }

            return _scaled;
        }

        public override void Paint(Graphics g)
        {
            Bitmap scaled = ScaledCover();
            if (scaled != null)
            {
                // The cover is pre-scaled to exactly Bounds.Width ×
                // Bounds.Height, so the pixels are 1:1 — an unscaled draw
                // is both faster and perfectly sharp.
                g.DrawImageUnscaled(scaled, Bounds.Location);
            }
            else
            {
                using (var brush = new SolidBrush(Theme.PanelHi))
                    g.FillRectangle(brush, Bounds);
            }

            using (var pen = new Pen(Hovered ? Theme.Bronze : Theme.Line))
                g.DrawRectangle(pen, Bounds.X, Bounds.Y, Bounds.Width - 1, Bounds.Height - 1);

            if (!string.IsNullOrEmpty(_badge))
                Chip.Paint(g, _badge, _badgeFill, _badgeText, Bounds.X + 10, Bounds.Y + 9);

            // Text block, bottom-anchored with real margins. A headline too
            // wide for one line gets a second line.
            int textWidth = Bounds.Width - 22;
            // With no summary the title sits right on the bottom margin.
            int summaryH = string.IsNullOrEmpty(_summary) ? 0 : 36;
            int bottom = Bounds.Bottom - 8 - summaryH;
            // A headline wider than one line gets 46 px for two lines; otherwise 24.
            int titleH = Measure.Text(_title, Fonts.SlideTitle).Width > textWidth ? 46 : 24;
            Draw.Text(g, _title, Fonts.SlideTitle, Theme.GoldTop,
                new RectangleF(Bounds.X + 11, bottom - titleH - 2, textWidth, titleH),
                StringAlignment.Near, StringAlignment.Far, true);
            if (summaryH > 0)
                Draw.Text(g, _summary, Fonts.Small, Theme.Cream,
                    new RectangleF(Bounds.X + 11, bottom, textWidth, summaryH),
                    StringAlignment.Near, StringAlignment.Near, true);

            for (int i = 0; i < _dotCount && _dotCount > 1; i++)
            {
                using (var brush = new SolidBrush(i == _activeDot ? Theme.BronzeHi : Color.FromArgb(150, Theme.Muted)))
                    g.FillRectangle(brush, DotRect(i));
            }
        }
    }

    internal static class Chip
    {
        // A small framed pill chip; returns the painted width.
        public static float Paint(Graphics g, string text, Color fill, Color color, float x, float y, float height = 19f)
        {
            // Pill width is the text plus 7 px padding each side; the return lets callers place
            // text after it.
            float w = Measure.Text(text, Fonts.Tiny).Width + 14;
            var rect = new RectangleF(x, y, w, height);

            using (System.Drawing.Drawing2D.GraphicsPath path = Shapes.RoundedRect(rect, height / 2))
            {
                using (var dark = new SolidBrush(Color.FromArgb(235, Theme.Ink)))
                    g.FillPath(dark, path);
            }
            using (System.Drawing.Drawing2D.GraphicsPath path = Shapes.RoundedRect(rect, height / 2))
            using (var brush = new SolidBrush(fill))
            using (var border = new Pen(Color.FromArgb(110, color)))
            {
                g.FillPath(brush, path);
                g.DrawPath(border, path);
            }

            Draw.Text(g, text, Fonts.Tiny, color, rect, StringAlignment.Center, StringAlignment.Center, false);
            return w;
        }
    }
}
