/*
 * Defines the launcher's colour palette and a set of small widgets that paint themselves inside
 * the bounds their parent gives them. They draw through the shared Draw, Measure, Shapes and Fonts
 * helpers. The interactive widgets turn on Clickable so the scene's hit test can find them, and
 * read Hovered and Enabled to pick their colours. TextWidget and LogoMark call Changed when their
 * content changes; the other widgets' properties do not. LogoMark renders its gold wordmark once
 * into a cached bitmap and renders it again only when its size or text changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Metin2Launcher.UI
{
    // The palette, written as 0xRRGGBB.
    internal static class Theme
    {
        /// <summary>
        /// Splits 0xRRGGBB into bytes with full alpha. For example, 0x0D0A08 gives R=13, G=10, B=8.
        /// </summary>
        private static Color Hex(int rgb) { return Color.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF); }

        public static readonly Color Ink      = Hex(0x0D0A08);
        public static readonly Color InkEdge  = Hex(0x0A0806);
        public static readonly Color Panel    = Hex(0x1E1813);
        public static readonly Color PanelHi  = Hex(0x2A2119);
        public static readonly Color Slot     = Hex(0x120E0A);
        public static readonly Color Line     = Hex(0x463829);
        public static readonly Color LineHi   = Hex(0x5A4733);
        public static readonly Color Frame    = Hex(0x725B42);

        public static readonly Color Cream    = Hex(0xECDCBC);
        public static readonly Color Muted    = Hex(0xB3A389);
        public static readonly Color Dim      = Hex(0x8C7D68);

        public static readonly Color Bronze   = Hex(0xC08A4C);
        public static readonly Color BronzeHi = Hex(0xDCAA6A);

        public static readonly Color GoldTop    = Hex(0xF6E9CC);
        public static readonly Color GoldMid    = Hex(0xD8BF93);
        public static readonly Color GoldBottom = Hex(0x9F8158);

        public static readonly Color EmberTop    = Hex(0xA73B2B);
        public static readonly Color EmberBottom = Hex(0x8A2F22);
        public static readonly Color EmberHiTop    = Hex(0xC04733);
        public static readonly Color EmberHiBottom = Hex(0x9F3727);
        public static readonly Color EmberEdge   = Hex(0xC5654C);

        public static readonly Color OutlineTop    = Hex(0x3A2E22);
        public static readonly Color OutlineBottom = Hex(0x261E17);

        public static readonly Color EmeraldText = Hex(0x6EE7B7);
        public static readonly Color EmeraldDot  = Hex(0x34D399);
        /// <summary>
        /// The Fill and Edge colours that take an explicit alpha, such as 38 or 76 out of 255, are
        /// translucent tints meant to lie over darker panels.
        /// </summary>
        public static readonly Color EmeraldFill = Color.FromArgb(38, 16, 185, 129);
        public static readonly Color EmeraldEdge = Color.FromArgb(76, 16, 185, 129);

        public static readonly Color SkyText  = Hex(0x7DD3FC);
        public static readonly Color SkyFill  = Color.FromArgb(38, 14, 165, 233);
        public static readonly Color AmberText = Hex(0xFCD34D);
        public static readonly Color AmberFill = Color.FromArgb(38, 245, 158, 11);
        public static readonly Color BronzeFill = Color.FromArgb(46, 192, 138, 76);

        public static readonly Color Danger     = Hex(0xC4513F);
        public static readonly Color DangerText = Hex(0xF08C78);
    }

    // A text widget drawn within its bounds; the parent's layout owns the rectangle.
    internal class TextWidget : Widget
    {
        /// <summary>
        /// Never null; the setter maps null to an empty string, so Paint always has text to pass
        /// on.
        /// </summary>
        private string _text = "";
        private Color _color = Theme.Muted;

        public Font Font { get; set; }
        public StringAlignment Align { get; set; }
        public StringAlignment LineAlign { get; set; }
        public bool Wrap { get; set; }

        public string Text
        {
            get { return _text; }
            // Setting the same text again does nothing, so Changed is not called.
            set { value = value ?? ""; if (_text == value) return; _text = value; Changed(false); }
        }

        public Color ForeColor
        {
            get { return _color; }
            set { if (_color == value) return; _color = value; Changed(false); }
        }

        // When set, the text in this colour replaces <see cref="ForeColor"/> while the
        // pointer is over the widget.
        public Color HoverColor { get; set; }

        public TextWidget()
        {
            Font = Fonts.Small;
            LineAlign = StringAlignment.Center;
        }

        public override void Paint(Graphics g)
        {
            // Hover colour applies only when one was set, otherwise the normal colour is used.
            var color = Hovered && !HoverColor.IsEmpty ? HoverColor : _color;
            Draw.Text(g, _text, Font, color, Bounds, Align, LineAlign, Wrap);
        }
    }

    // A small label with tracked-out letters.
    internal sealed class Eyebrow : Widget
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        public float Tracking { get; set; }

        public Eyebrow()
        {
            Color = Theme.BronzeHi;
            // Letter spacing passed to Draw.Tracked; the text starts at the left edge of the
            // bounds, with no centring.
            Tracking = 2.6f;
            Font = Fonts.Eyebrow;
        }

        public Font Font { get; set; }

        public override void Paint(Graphics g)
        {
            Draw.Tracked(g, Text, Font, Color, Bounds.X, Bounds.Y, Bounds.Height, Tracking);
        }
    }

    // A bitmap that already carries its own alpha; drawn as-is, resampled to Bounds.
    internal sealed class ImageWidget : Widget
    {
        public Image Image { get; set; }

        public override void Paint(Graphics g)
        {
            // Stretched to fill Bounds whatever the image's own size is. With no image, nothing is
            // drawn.
            if (Image != null) g.DrawImage(Image, Bounds);
        }
    }

    // The gold wordmark, rendered once from the brand font's outline and cached.
    internal sealed class LogoMark : Widget
    {
        private string _text = "";
        private Bitmap _cache;

        public string Text
        {
            get { return _text; }
            // Any assignment, even of the same text, throws the cached render away and forces a
            // rebuild on the next Paint.
            set { _text = value ?? ""; if (_cache != null) _cache.Dispose(); _cache = null; Changed(false); }
        }
        public float EmSize { get; set; }
        public float Tracking { get; set; }

        public LogoMark()
        {
            EmSize = 88f;
            Tracking = 3.5f;
        }

        private GraphicsPath BuildPath()
        {
            var path = new GraphicsPath();
            using (var font = ElnoTra.Lake.Display(EmSize))
            {
                float x = 0f;
                // Each character is added on its own so Tracking pixels can be inserted after its
                // measured width. This gives letter spacing that a single AddString call would
                // not.
                foreach (char c in _text)
                {
                    var glyph = c.ToString();
                    path.AddString(glyph, font.FontFamily, (int)font.Style, EmSize, new PointF(x, 0f),
                        StringFormat.GenericTypographic);
                    x += Measure.Text(glyph, font).Width + Tracking;
                }
            }
            return path;
        }

        // Renders the wordmark into its own bitmap in layers:
        //   1. A soft shadow of widening translucent strokes offset down, then a dark
        //      copy of the glyphs offset down at ~66% opacity.
        //   2. The gold vertical gradient fill.
        //   3. A thin dark edge.
        private Bitmap Render()
        {
            var bitmap = new Bitmap(Math.Max(1, Bounds.Width), Math.Max(1, Bounds.Height), PixelFormat.Format32bppPArgb);
            using (var g = Graphics.FromImage(bitmap))
            using (var path = BuildPath())
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                var bounds = path.GetBounds();
                using (var offset = new Matrix())
                {
                    // Moves the outline so it starts 10 pixels from the bitmap's left edge and is
                    // centred vertically in the widget's height.
                    offset.Translate(10 - bounds.X, (Bounds.Height - bounds.Height) / 2f - bounds.Y);
                    path.Transform(offset);
                }
                bounds = path.GetBounds();

                // Six strokes of width 12, 10, 8, 6, 4 and 2, each at alpha 20, all shifted 4
                // pixels down. Where they overlap the shadow gets darker towards the glyphs,
                // giving a soft falloff.
                for (int i = 12; i >= 2; i -= 2)
                {
                    using (var shadow = new Pen(Color.FromArgb(20, 0, 0, 0), i) { LineJoin = LineJoin.Round })
                    using (var shifted = new GraphicsPath(path.PathPoints, path.PathTypes))
                    using (var down = new Matrix())
                    {
                        down.Translate(0f, 4);
                        shifted.Transform(down);
                        g.DrawPath(shadow, shifted);
                    }
                }
                using (var shifted = new GraphicsPath(path.PathPoints, path.PathTypes))
                using (var down = new Matrix())
                using (var dark = new SolidBrush(Color.FromArgb(0xAA, 0, 0, 0)))
                {
                    down.Translate(0f, 3);
                    shifted.Transform(down);
                    g.FillPath(dark, shifted);
                }

                // The gradient box reaches one pixel past the glyphs at top and bottom, so the
                // stops cover the whole fill.
                using (var gradient = new LinearGradientBrush(
                    new RectangleF(bounds.X, bounds.Y - 1, bounds.Width, bounds.Height + 2),
                    Theme.GoldTop, Theme.GoldBottom, LinearGradientMode.Vertical))
                {
                    gradient.InterpolationColors = new ColorBlend
                    {
                        Colors    = new[] { Theme.GoldTop, Theme.GoldMid, Theme.GoldBottom },
                        Positions = new[] { 0f, 0.48f, 1f },
                    };
                    g.FillPath(gradient, path);
                }
                using (var edge = new Pen(Color.FromArgb(90, 0x3C, 0x2A, 0x16), 1f) { LineJoin = LineJoin.Round })
                    g.DrawPath(edge, path);
            }
            return bitmap;
        }

        public override void Paint(Graphics g)
        {
            // Renders only when the cache is missing or the bounds changed size; moving the widget
            // reuses the cache.
            if (_cache == null || _cache.Width != Bounds.Width || _cache.Height != Bounds.Height)
            {
                if (_cache != null) _cache.Dispose();
                _cache = Render();
            }
            // Drawn at native size because the cache already matches Bounds.
            g.DrawImageUnscaled(_cache, Bounds.Location);
        }
    }

    // A centred diamond shard between two lines that fade at their outer ends.
    internal sealed class DiamondRule : Widget
    {
        public override void Paint(Graphics g)
        {
            float cy = Bounds.Y + Bounds.Height / 2f, cx = Bounds.X + Bounds.Width / 2f;
            using (var left = new LinearGradientBrush(new RectangleF(Bounds.X, cy - 1, Bounds.Width / 2f, 2),
                                                      Color.FromArgb(0, Theme.Bronze),
                                                      Color.FromArgb(170, Theme.Bronze), LinearGradientMode.Horizontal))
            using (var right = new LinearGradientBrush(new RectangleF(cx, cy - 1, Bounds.Width / 2f, 2),
                                                       Color.FromArgb(170, Theme.Bronze),
                                                       Color.FromArgb(0, Theme.Bronze), LinearGradientMode.Horizontal))
            {
                // Each line stops 10 pixels short of the centre, leaving a gap for the diamond.
                // Alpha runs from 0 at the outer end to 170 at the inner end.
                g.FillRectangle(left, Bounds.X, cy, Bounds.Width / 2f - 10, 1);
                g.FillRectangle(right, cx + 10, cy, Bounds.Width / 2f - 10, 1);
            }
            Shapes.Diamond(g, cx, cy, 4.5f, Color.Empty, Theme.Bronze);
        }
    }

    // A header nav label with tracked-out text: cream at rest, gold with a thin
    // underline on hover.
    internal sealed class NavLink : Widget
    {
        private const float Tracking = 1.1f;  // px between glyphs

        public string Text { get; set; }

        public NavLink() { Clickable = true; }

        // Width needed to keep this label on one line: the tracked text plus padding.
        public int FitWidth()
        {
            // The 22 pixels of padding are added to the tracked text width.
            return (int)Measure.Tracked(Text, Fonts.Nav, Tracking) + 22;
        }

        public override void Paint(Graphics g)
        {
            var color = Hovered ? Theme.GoldTop : Theme.Cream;
            float textWidth = Measure.Tracked(Text, Fonts.Nav, Tracking);
            // Centres the tracked text inside the bounds; the underline reuses the same x and
            // width.
            float x = Bounds.X + (Bounds.Width - textWidth) / 2f;
            Draw.Tracked(g, Text, Fonts.Nav, color, x, Bounds.Y, Bounds.Height, Tracking);
            if (Hovered)
                using (var line = new SolidBrush(Theme.BronzeHi))
                    g.FillRectangle(line, x, Bounds.Bottom - 8, textWidth, 1.5f);
        }
    }

    // A small glyph button, optionally framed, highlighted on hover.
    internal sealed class IconButton : Widget
    {
        public string Glyph { get; set; }
        public bool Danger { get; set; }
        public bool Framed { get; set; }
        public float GlyphSize { get; set; }

        public IconButton()
        {
            Clickable = true;
            GlyphSize = 11f;
        }

        public override void Paint(Graphics g)
        {
            // Disabled buttons never light up, even under the pointer.
            bool lit = Hovered && Enabled;
            // The half-pixel offset puts one-pixel strokes on pixel centres, and the one-pixel
            // shrink keeps the outline inside Bounds.
            var rect = new RectangleF(Bounds.X + 0.5f, Bounds.Y + 0.5f, Bounds.Width - 1, Bounds.Height - 1);
            using (var path = Shapes.RoundedRect(rect, 3))
            {
                if (Framed)
                {
                    using (var fill = new LinearGradientBrush(rect,
                        lit ? Theme.LineHi : Theme.OutlineTop, Theme.OutlineBottom, LinearGradientMode.Vertical))
                        g.FillPath(fill, path);
                    using (var edge = new Pen(lit ? Theme.Bronze : Theme.Frame)) g.DrawPath(edge, path);
                }
                else if (lit)
                {
                    using (var fill = new SolidBrush(Danger
                        ? Theme.EmberTop
                        : Color.FromArgb(70, Theme.LineHi))) g.FillPath(fill, path);
                }
            }
            // Glyph colour: Dim when disabled, GoldTop when lit, Cream otherwise.
            var color = !Enabled ? Theme.Dim : lit ? Theme.GoldTop : Theme.Cream;
            Draw.Glyph(g, Glyph, GlyphSize, color, rect);
        }
    }
}
