/*
 * Draws the launcher's widget tree itself and routes the mouse to it, with no Win32 child
 * controls. Widgets call MarkDirty, which adds their area to a dirty rectangle. On the next paint,
 * Compose redraws only that area into a persistent bitmap, with the background first and then the
 * tree. OnPaint copies that bitmap to the screen and then draws the overlay, which is embers,
 * per-widget animation and the hover tooltip, straight onto the screen each frame. The overlay
 * never enters the composed bitmap. EmberField simulates and draws the particles from pre-baked
 * sprites.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Metin2Launcher.UI
{
    // Owns the widget tree and draws it itself: widgets paint into one composed bitmap
    // that the control blits, rather than being Win32 controls.
    internal sealed class Scene : Control
    {
        /// <summary>
        /// Invisible container whose children are the top-level widgets; painting and hit-testing
        /// both recurse from here.
        /// </summary>
        private readonly Widget _root = new WidgetGroup();
        private readonly EmberField _embers;
        /// <summary>
        /// While enabled, each tick advances the embers by the real elapsed time and invalidates
        /// the whole control, so the overlay is redrawn at about 30 frames per second.
        /// </summary>
        private readonly Timer _frameTimer = new Timer { Interval = FrameMs };
        private readonly DateTime _started = DateTime.UtcNow;
        private DateTime _lastFrame = DateTime.UtcNow;
        private Bitmap _background;
        private Bitmap _composed;
        /// <summary>
        /// Union of all areas marked since the last Compose; empty means the composed bitmap is up
        /// to date.
        /// </summary>
        private Rectangle _dirty;
        private Widget _hover;
        private Widget _pressed;
        private bool _animate;

        private const int FrameMs = 33; // ~30 FPS.

        /// <summary>
        /// Read once at construction, so a change to the system animation setting is not picked up
        /// while the control lives.
        /// </summary>
        public bool DecorationAllowed { get; } = MotionAllowed();

        public Scene()
        {
            // Opaque and AllPaintingInWmPaint skip background erasing, because every paint covers
            // its clip from the composed bitmap.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            _root.Attach(this);
            _embers = new EmberField();
            _frameTimer.Tick += delegate
            {
                var now = DateTime.UtcNow;
                _embers.Advance((now - _lastFrame).TotalSeconds);
                _lastFrame = now;
                Invalidate();
            };
        }

        public Rectangle EmberArea { get { return _embers.Area; } set { _embers.Area = value; } }

        public void Add(params Widget[] widgets) { _root.Add(widgets); }

        public void SetBackground(Image image)
        {
            if (_background != null) _background.Dispose();
            // The image is scaled once to the current client size, because Compose copies from
            // this bitmap pixel for pixel using the same rectangle as source and destination.
            _background = new Bitmap(Math.Max(1, Width), Math.Max(1, Height), PixelFormat.Format32bppPArgb);
            using (var g = Graphics.FromImage(_background))
            {
                g.Clear(Theme.Ink);
                if (image != null)
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, 0, 0, Width, Height);
                }
            }
            MarkDirty(ClientRectangle);
        }

        public bool Animate
        {
            get { return _animate; }
            set
            {
                // Requests to animate are dropped when system motion is disallowed, so the timer
                // never starts in that case.
                value = value && DecorationAllowed;
                if (_animate == value) return;
                _animate = value;
                // Resetting the last-frame time keeps the first tick from counting the whole idle
                // period as elapsed.
                _lastFrame = DateTime.UtcNow;
                _frameTimer.Enabled = value;
                Invalidate();
            }
        }

        internal void MarkDirty(Rectangle rect)
        {
            // Grows the area by one pixel on each side and clips it to the client, so
            // (10,10,20,20) becomes (9,9,22,22). An area fully outside the control is ignored.
            rect.Inflate(1, 1);
            rect.Intersect(ClientRectangle);
            if (rect.IsEmpty) return;
            _dirty = _dirty.IsEmpty ? rect : Rectangle.Union(_dirty, rect);
            Invalidate(rect);
        }

        internal void Forget(Widget widget)
        {
            // Clears any stored reference to the widget, so later mouse events and tooltip
            // painting no longer reach it.
            if (_pressed == widget) _pressed = null;
            if (_hover == widget) { _hover = null; Cursor = Cursors.Default; }
        }

        private static void PrepareGraphics(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        }

        // Repaint only what changed, into one persistent bitmap.
        private void Compose()
        {
            // A missing or resized bitmap is recreated and the whole client marked dirty, because
            // the old pixels no longer line up.
            if (_composed == null || _composed.Width != Width || _composed.Height != Height)
            {
                if (_composed != null) _composed.Dispose();
                _composed = new Bitmap(Math.Max(1, Width), Math.Max(1, Height), PixelFormat.Format32bppPArgb);
                _dirty = ClientRectangle;
            }
            if (_dirty.IsEmpty) return;

            using (var g = Graphics.FromImage(_composed))
            {
                g.SetClip(_dirty);
                if (_background != null)
                {
                    // SourceCopy replaces the dirty pixels outright instead of blending the
                    // background over last frame's content.
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.DrawImage(_background, _dirty, _dirty, GraphicsUnit.Pixel);
                    g.CompositingMode = CompositingMode.SourceOver;
                }
                else g.Clear(Theme.Ink);
                PrepareGraphics(g);

                PaintTree(g, _root, _dirty);

                // The one-pixel frame is redrawn on every compose; the clip limits it to the dirty
                // part.
                using (var border = new Pen(Theme.Line))
                    g.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
            }
            _dirty = Rectangle.Empty;
        }

        private static void PaintTree(Graphics g, Widget widget, Rectangle clip)
        {
            if (!widget.Visible) return;
            // Widgets with empty bounds, such as groups, are always painted. Children are painted
            // after their parent, so they end up on top.
            if (widget.Bounds.IsEmpty || widget.Bounds.IntersectsWith(clip)) widget.Paint(g);
            foreach (var child in widget.Children) PaintTree(g, child, clip);
        }

        /// <summary>
        /// Runs every frame on the screen graphics, only for visible widgets flagged Animated; the
        /// result is never stored.
        /// </summary>
        private void PaintAnimatedTree(Graphics g, Widget widget, double seconds)
        {
            if (!widget.Visible) return;
            if (widget.Animated) widget.PaintAnimated(g, seconds);
            foreach (var child in widget.Children) PaintAnimatedTree(g, child, seconds);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Compose();
            var g = e.Graphics;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            // Only the invalidated area is copied from the composed bitmap; NearestNeighbor keeps
            // the 1:1 copy exact. The bitmap is opaque, so a plain draw copies it as SourceCopy
            // would; SourceCopy onto the double buffer paints black under Mono.
            g.DrawImage(_composed, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
            // The overlay time counts from construction, while the ember motion runs on per-tick
            // deltas.
            PaintOverlay(g, (DateTime.UtcNow - _started).TotalSeconds);
        }

        // Embers and per-widget animation while animating, then the hovered widget's
        // tooltip above them.
        private void PaintOverlay(Graphics g, double seconds)
        {
            PrepareGraphics(g);
            if (_animate)
            {
                _embers.Paint(g);
                PaintAnimatedTree(g, _root, seconds);
            }
            if (_hover != null && !string.IsNullOrEmpty(_hover.Tip)) PaintTip(g, _hover);
        }

        private void PaintTip(Graphics g, Widget widget)
        {
            // The tooltip is text width plus 18 by 26 pixels and is centred over the widget, kept
            // 6 pixels inside the control's sides. For a widget at X=100 with width 40 and text 60
            // wide, width is 78 and left is 120-39=81.
            var size = Measure.Text(widget.Tip, Fonts.Small);
            int width = (int)size.Width + 18, height = 26;
            int left = Math.Max(6, Math.Min(Width - width - 6, widget.Bounds.X + widget.Bounds.Width / 2 - width / 2));
            int top = widget.Bounds.Y - height - 6;
            // When there is no room above, meaning fewer than 4 pixels from the top, the tip goes
            // 6 pixels below the widget.
            if (top < 4) top = widget.Bounds.Bottom + 6;
            using (var path = Shapes.RoundedRect(new RectangleF(left + 0.5f, top + 0.5f, width, height), 3))
            {
                using (var fill = new SolidBrush(Theme.PanelHi))
                using (var pen = new Pen(Theme.Frame))
                {
                    g.FillPath(fill, path);
                    g.DrawPath(pen, path);
                }
            }
            Draw.Text(g, widget.Tip, Fonts.Small, Theme.Cream,
                new RectangleF(left, top, width, height), StringAlignment.Center, StringAlignment.Center, false);
        }

        // A complete picture of the launcher at an ember frame.
        public Bitmap Snapshot(double seconds)
        {
            Compose();
            // The copy keeps the snapshot separate from the composed bitmap, so drawing the
            // overlay leaves the screen cache untouched.
            var result = new Bitmap(_composed);
            using (var g = Graphics.FromImage(result))
            {
                var previous = _animate;
                // Animation is forced on for this one draw if allowed, then restored.
                _animate = DecorationAllowed;
                // 300 steps of 33 ms simulate about 9.9 seconds, which spreads the live ember
                // field across its cycle. This changes the state the screen shows afterwards.
                for (int i = 0; i < 300; i++) _embers.Advance(FrameMs / 1000.0);
                PaintOverlay(g, seconds);
                _animate = previous;
            }
            return result;
        }

        // ------------------------------------------------------------ mouse

        private Widget HitTest(Widget widget, Point p)
        {
            if (!widget.Visible) return null;
            // Children are tested last-to-first because later children are painted on top. A
            // non-clickable widget never matches, although its children can.
            for (int i = widget.Children.Count - 1; i >= 0; i--)
            {
                var child = HitTest(widget.Children[i], p);
                if (child != null) return child;
            }
            return widget.Clickable && widget.Bounds.Contains(p) ? widget : null;
        }

        private void SetHover(Widget widget)
        {
            if (_hover == widget) return;
            // Whether the old widget had a tooltip is captured before hover moves, so a vanishing
            // tip still triggers a repaint.
            bool hadTip = !string.IsNullOrEmpty(_hover != null ? _hover.Tip : null);
            if (_hover != null)
            {
                _hover.Hovered = false;
                // Leaving a widget also drops its pressed look. _pressed itself is kept, so
                // OnMouseUp still resets the widget without clicking if the pointer is outside.
                _hover.Pressed = false;
                _hover.Changed(false);
            }
            _hover = widget;
            if (widget != null)
            {
                widget.Hovered = true;
                widget.Changed(false);
            }
            Cursor = widget != null && widget.Enabled ? Cursors.Hand : Cursors.Default;
            // Tooltips live only in the overlay, which dirty tracking does not cover, so showing
            // or hiding one needs a full invalidate.
            if (hadTip || !string.IsNullOrEmpty(widget != null ? widget.Tip : null)) Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            SetHover(HitTest(_root, e.Location));
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            SetHover(null);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            var widget = HitTest(_root, e.Location);
            if (widget == null)
            {
                // No borders or title bar: a drag on bare Ink moves the window.
                var form = FindForm();
                if (form != null)
                {
                    // Releasing the mouse capture first lets the window manager take the faked
                    // title-bar press and run its move loop. Where user32 is missing (Mono) the
                    // window simply stays put.
                    try
                    {
                        NativeMethods.ReleaseCapture();
                        // The window receives what looks like a left press on its caption, which
                        // starts the system's drag-to-move.
                        NativeMethods.SendMessage(form.Handle, NativeMethods.WM_NCLBUTTONDOWN, NativeMethods.HTCAPTION, 0);
                    }
                    catch
                    {
                    }
                }
                return;
            }
            _pressed = widget;
            widget.Pressed = true;
            widget.Changed(false);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var widget = _pressed;
            _pressed = null;
            if (widget == null) return;
            widget.Pressed = false;
            widget.Changed(false);
            // A click fires only if the left button is released inside the same widget that
            // received the press, and that widget is still enabled and visible.
            if (e.Button == MouseButtons.Left && widget.Enabled && widget.Visible &&
                widget.Bounds.Contains(e.Location)) widget.RaiseClick();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _frameTimer.Dispose();
                if (_composed != null) _composed.Dispose();
                if (_background != null) _background.Dispose();
                _embers.Dispose();
            }
            base.Dispose(disposing);
        }

        private static class NativeMethods
        {
            public const int WM_NCLBUTTONDOWN = 0xA1, HTCAPTION = 2;
            public const uint SPI_GETCLIENTAREAANIMATION = 0x1042;

            [DllImport("user32.dll")] public static extern bool ReleaseCapture();
            [DllImport("user32.dll")] public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool SystemParametersInfo(uint action, uint param, [MarshalAs(UnmanagedType.Bool)] ref bool value, uint winIni);
        }

        private static bool MotionAllowed()
        {
            try
            {
                bool allowed = true;
                // A failed call leaves the setting unknown and returns true. Otherwise the
                // system's client-area animation flag decides.
                return !NativeMethods.SystemParametersInfo(NativeMethods.SPI_GETCLIENTAREAANIMATION, 0, ref allowed, 0) || allowed;
            }
            catch
            {
                return true;
            }
        }
    }

    // Ember particles: 26 small glows rising over the background, drawn from
    // pre-rendered sprites in three sizes and eight opacity levels.
    internal sealed class EmberField : IDisposable
    {
        /// <summary>
        /// Fixed ember count; all loops below run over exactly this many slots.
        /// </summary>
        private const int Count = 26;
        private struct Ember
        {
            public float X, Y, Speed, Drift, Phase, Life, Age;
            public int Sprite;
        }

        public Rectangle Area { get; set; }

        private readonly Ember[] _embers = new Ember[Count];
        /// <summary>
        /// Indexed by sprite size (0 to 2) and by opacity level minus one.
        /// </summary>
        private readonly Bitmap[,] _sprites = new Bitmap[3, Levels];
        private readonly Random _random = new Random();

        private const int Levels = 8; // alpha frames per sprite

        public EmberField()
        {
            int[] sizes = { 7, 10, 14 };
            for (int sizeIndex = 0; sizeIndex < 3; sizeIndex++)
                for (int frame = 0; frame < Levels; frame++)
                    _sprites[sizeIndex, frame] = MakeSprite(sizes[sizeIndex], (frame + 1) / (float)Levels);
            // Every ember starts expired, so the first Advance spawns it.
            for (int i = 0; i < Count; i++) { _embers[i].Life = 0f; _embers[i].Age = 1f; }
        }

        // A radial glow baked once per size and opacity: a warm core fading to a clear edge.
        private static Bitmap MakeSprite(int size, float alpha)
        {
            var bitmap = new Bitmap(size, size, PixelFormat.Format32bppPArgb);
            using (var g = Graphics.FromImage(bitmap))
            using (var path = new GraphicsPath())
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                path.AddEllipse(0, 0, size, size);
                using (var brush = new PathGradientBrush(path))
                {
                    brush.CenterColor = Color.FromArgb((int)(alpha * 245), 255, 214, 150);
                    brush.SurroundColors = new[] { Color.FromArgb(0, 214, 96, 40) };
                    brush.FocusScales = new PointF(0.12f, 0.12f);
                    g.FillPath(brush, path);
                }
            }
            return bitmap;
        }

        private void Respawn(ref Ember e)
        {
            e.X = Area.X + (float)_random.NextDouble() * Area.Width;
            // Spawns in the bottom 35% of the area at a random X and rises from there.
            e.Y = Area.Bottom - (float)_random.NextDouble() * Area.Height * 0.35f;
            e.Speed = 10f + (float)_random.NextDouble() * 22f;
            e.Drift = 4f + (float)_random.NextDouble() * 16f;
            e.Phase = (float)(_random.NextDouble() * Math.PI * 2);
            e.Life = 6f + (float)_random.NextDouble() * 10f;
            e.Age = 0f;
            e.Sprite = _random.Next(3);
        }

        public void Advance(double seconds)
        {
            if (Area.IsEmpty) return;
            // A step is capped at 0.25 seconds, so a stall or a long pause moves embers at most
            // that far.
            float dt = (float)Math.Min(seconds, 0.25);
            for (int i = 0; i < Count; i++)
            {
                // Ember is a struct, so the copy is changed and written back at the end of the
                // loop.
                Ember e = _embers[i];
                e.Age += dt;
                if (e.Age >= e.Life)
                {
                    Respawn(ref e);
                    // The new ember starts at a random point within the first 60% of its life, so
                    // respawns don't all begin faded out together.
                    e.Age = (float)_random.NextDouble() * e.Life * 0.6f;
                }
                e.Y -= e.Speed * dt;
                _embers[i] = e;
            }
        }

        public void Paint(Graphics g)
        {
            if (Area.IsEmpty) return;
            var previous = g.InterpolationMode;
            g.InterpolationMode = InterpolationMode.Bilinear;
            for (int i = 0; i < Count; i++)
            {
                var e = _embers[i];
                if (e.Life <= 0f) continue;
                float t = e.Age / e.Life;
                // Opacity ramps up over the first 20% of life (t*5) and down over the last 40%
                // ((1-t)*2.5). At t=0.5 the result is min(2.5, 1, 1.25) = 1.
                float fade = Math.Min(t * 5f, Math.Min(1f, (1f - t) * 2.5f));
                float flicker = 0.75f + 0.25f * (float)Math.Sin(e.Age * 3.1 + e.Phase);
                // With fade and flicker both at 1 the result is int(0.85*8)=6, so sprite index 5.
                // Embers that round to 0 are skipped.
                int level = (int)(fade * flicker * 0.85f * Levels);
                if (level <= 0) continue;
                // Sideways sway of up to Drift pixels; only Y is stored in the simulation.
                float x = e.X + (float)Math.Sin(e.Age * 0.8 + e.Phase) * e.Drift;
                g.DrawImage(_sprites[e.Sprite, Math.Min(level, Levels) - 1], x, e.Y);
            }
            g.InterpolationMode = previous;
        }

        public void Dispose()
        {
            foreach (var sprite in _sprites)
                if (sprite != null) sprite.Dispose();
        }
    }
}
