/*
 * Holds the shared palette, two UI fonts, an embedded display face and a diamond-drawing helper,
 * plus four controls that draw themselves with them: a button, a page tab, a drag slider and a
 * drop-down list. The button, tab and slider turn on UserPaint with double buffering and call
 * Invalidate whenever hover, selection or value changes, so OnPaint redraws from current state.
 * The combo keeps native painting and draws its arrow box and border over it after each paint
 * message. The display font is loaded from an embedded resource the first time Display succeeds
 * and is then reused from a shared collection.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ElnoTra
{
    // One place for the look: a warm near-black, bronze as the primary accent,
    // and dull ember only for the things that ask you to act.
    internal static class Lake
    {
        public static readonly Color Ink = Color.FromArgb(13, 10, 8);
        public static readonly Color InkEdge = Color.FromArgb(10, 8, 6);
        public static readonly Color Panel = Color.FromArgb(30, 24, 19);
        public static readonly Color PanelHi = Color.FromArgb(42, 33, 25);
        public static readonly Color Slot = Color.FromArgb(18, 14, 10);
        public static readonly Color Line = Color.FromArgb(70, 56, 41);
        public static readonly Color LineHi = Color.FromArgb(90, 71, 51);
        public static readonly Color Frame = Color.FromArgb(114, 91, 66);
        public static readonly Color Cream = Color.FromArgb(236, 220, 188);
        public static readonly Color Muted = Color.FromArgb(179, 163, 137);
        public static readonly Color Bronze = Color.FromArgb(192, 138, 76);
        public static readonly Color BronzeHi = Color.FromArgb(220, 170, 106);
        public static readonly Color GoldTop = Color.FromArgb(246, 233, 204);
        public static readonly Color GoldMid = Color.FromArgb(216, 191, 147);
        public static readonly Color GoldBottom = Color.FromArgb(159, 129, 88);
        public static readonly Color EmberTop = Color.FromArgb(167, 59, 43);
        public static readonly Color EmberBottom = Color.FromArgb(138, 47, 34);
        public static readonly Color EmberEdge = Color.FromArgb(197, 101, 76);
        public static readonly Color OutlineTop = Color.FromArgb(58, 46, 34);
        public static readonly Color OutlineBottom = Color.FromArgb(38, 30, 23);
        public static readonly Color Good = Color.FromArgb(110, 231, 183);
        public static readonly Color Bad = Color.FromArgb(240, 140, 120);

        /// <summary>
        /// Shared instances that the controls assign directly as their Font.
        /// </summary>
        public static readonly Font Body = new Font("Segoe UI", 9.75f);
        public static readonly Font Strong = new Font("Segoe UI Semibold", 9.75f);

        /// <summary>
        /// Stays empty until Display loads the embedded face; while it is empty each Display call
        /// tries the load again.
        /// </summary>
        private static readonly PrivateFontCollection Fonts = new PrivateFontCollection();

        // The display face: Cinzel from the embedded resources, or Georgia when
        // it cannot be loaded.
        public static Font Display(float pixels)
        {
            // Sizes are in pixels (GraphicsUnit.Pixel), not points, in both this branch and the
            // fallback.
            if (Fonts.Families.Length == 0)
                try
                {
                    byte[] bytes = LoadBytes("Cinzel-Bold.ttf");
                    // AddMemoryFont reads the font through an unmanaged pointer, so the managed
                    // bytes are first copied into a CoTaskMem block.
                    IntPtr mem = Marshal.AllocCoTaskMem(bytes.Length);
                    Marshal.Copy(bytes, 0, mem, bytes.Length);
                    Fonts.AddMemoryFont(mem, bytes.Length);
                }
                catch
                {
                    // Any failure in reading, copying or adding gives a bold Georgia of the same
                    // pixel size; the collection stays empty, so the next call retries.
                    return new Font("Georgia", pixels, FontStyle.Bold, GraphicsUnit.Pixel);
                }
            return new Font(Fonts.Families[0], pixels, FontStyle.Bold, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Reads a whole embedded resource into an array; the name is passed unchanged to
        /// GetManifestResourceStream.
        /// </summary>
        public static byte[] LoadBytes(string name)
        {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        // A four-point diamond, filled and outlined.
        public static void Diamond(Graphics g, float cx, float cy, float r, Color fill, Color edge)
        {
            // Tips run top, right, bottom, left at distance r from the centre: cx 50, cy 10, r 7
            // gives (50,3), (57,10), (50,17), (43,10).
            PointF[] pts = new PointF[]
            {
                new PointF(cx, cy - r), new PointF(cx + r, cy), new PointF(cx, cy + r), new PointF(cx - r, cy)
            };
            using (SolidBrush b = new SolidBrush(fill)) g.FillPolygon(b, pts);
            using (Pen pen = new Pen(edge)) g.DrawPolygon(pen, pts);
        }
    }

    /// <summary>
    /// A flat button painted as a vertical gradient with a one-pixel border; Primary switches it to
    /// the ember colours.
    /// </summary>
    internal sealed class LakeButton : Control
    {
        private bool _hover;
        public bool Primary { get; set; }

        public LakeButton()
        {
            // With UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer, OnPaint draws
            // everything into a buffer with no separate background erase; ResizeRedraw repaints on
            // resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                   | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
            Font = Lake.Strong;
        }

        protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); _hover = false; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Width-1 and Height-1 keep the one-pixel border's right and bottom edges inside the
            // client area.
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            // Hover lightens only the top colour of the gradient; on non-primary buttons the
            // border also turns bronze.
            Color top = Primary ? (_hover ? Color.FromArgb(192, 71, 51) : Lake.EmberTop)
                                : (_hover ? Lake.LineHi : Lake.OutlineTop);
            Color bottom = Primary ? Lake.EmberBottom : Lake.OutlineBottom;

            using (LinearGradientBrush b = new LinearGradientBrush(new Rectangle(0, 0, Width, Height), top, bottom,
                                                                   LinearGradientMode.Vertical))
                g.FillRectangle(b, r);
            using (Pen pen = new Pen(Primary ? Lake.EmberEdge : (_hover ? Lake.Bronze : Lake.Frame)))
                g.DrawRectangle(pen, r);
            TextRenderer.DrawText(g, Text, Font, r, Lake.Cream,
                                  TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    // A page tab: no borders on the control itself, only the bronze underline
    // under the selected one, so the tab strip reads as part of the page.
    internal sealed class LakeTab : Control
    {
        private bool _selected;
        private bool _hover;

        /// <summary>
        /// The setter repaints even when the value is unchanged.
        /// </summary>
        public bool Selected { get { return _selected; } set { _selected = value; Invalidate(); } }

        public LakeTab()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                   | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
            Font = Lake.Strong;
            BackColor = Lake.Ink;
        }

        protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); _hover = false; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Clearing to BackColor leaves no frame; the text turns gold when selected or hovered.
            e.Graphics.Clear(BackColor);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle,
                                  _selected || _hover ? Lake.GoldTop : Lake.Muted,
                                  TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            // A 2-pixel bar inset 8 pixels on each side: a 100×30 tab gets a bar from x 8 to 92 on
            // rows 27 and 28.
            if (_selected)
                using (SolidBrush b = new SolidBrush(Lake.BronzeHi))
                    e.Graphics.FillRectangle(b, 8, Height - 3, Width - 16, 2);
        }
    }

    // A range slider: a track with a diamond thumb, dragged with the mouse.
    internal sealed class LakeSlider : Control
    {
        /// <summary>
        /// Kept within 0..Maximum by the Value setter.
        /// </summary>
        private int _value;

        public event EventHandler ValueChanged;

        public int Value
        {
            get { return _value; }
            set
            {
                // Clamping happens before the comparison, so a value that clamps to the current
                // one raises nothing; ValueChanged fires only on a real change, after the repaint
                // is queued.
                value = Math.Max(0, Math.Min(Maximum, value));
                if (_value == value) return;
                _value = value;
                Invalidate();
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            }
        }

        public int Maximum { get; set; } = 100;

        public LakeSlider()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                   | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        private void SetFromMouse(int x)
        {
            // The track spans x 8 to Width-8, as in OnPaint, and x maps linearly onto 0..Maximum:
            // Width 216, Maximum 100, x 108 gives 100*100/200 = 50; x 4 gives -2, which the setter
            // clamps to 0.
            int usable = Width - 16;
            Value = (int)Math.Round((x - 8) * (double)Maximum / usable);
        }

        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); if (e.Button == MouseButtons.Left) SetFromMouse(e.X); }
        /// <summary>
        /// Moves change the value only while the left button is held, so the thumb follows a drag.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); if (e.Button == MouseButtons.Left) SetFromMouse(e.X); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            float mid = Height / 2f;
            RectangleF track = new RectangleF(8, mid - 3, Width - 16, 6);
            using (SolidBrush b = new SolidBrush(Lake.Slot)) g.FillRectangle(b, track);

            // The thumb's centre: track width 200, value 25, Maximum 100 gives 8 + 50 = 58.
            float fillEnd = track.X + track.Width * _value / Maximum;
            // Nothing is filled at value 0. The brush rectangle is slightly larger than the filled
            // area, so the fill lies wholly inside it and the gradient does not repeat.
            if (fillEnd > track.X)
                using (LinearGradientBrush b = new LinearGradientBrush(
                           new RectangleF(track.X, track.Y - 1, fillEnd - track.X + 1, track.Height + 2),
                           Lake.BronzeHi, Lake.GoldBottom, LinearGradientMode.Vertical))
                    g.FillRectangle(b, track.X, track.Y, fillEnd - track.X, track.Height);
            using (Pen pen = new Pen(Lake.Line)) g.DrawRectangle(pen, track.X, track.Y, track.Width, track.Height);

            // Drawn last so it sits over the track; radius 7 is less than the 8-pixel inset, so at
            // either end the thumb stays inside the control.
            Lake.Diamond(g, fillEnd, mid, 7f, Lake.GoldTop, Lake.InkEdge);
        }
    }

    /// <summary>
    /// A drop-down list that draws its own items and paints its arrow box and border over the
    /// native frame.
    /// </summary>
    internal sealed class LakeCombo : ComboBox
    {
        public LakeCombo()
        {
            // DropDownList with OwnerDrawFixed sends both list rows and the closed box's text to
            // OnDrawItem, each 20 pixels high.
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawFixed;
            FlatStyle = FlatStyle.Flat;
            BackColor = Lake.Slot;
            ForeColor = Lake.Cream;
            Font = Lake.Body;
            ItemHeight = 20;
            MaxDropDownItems = 12;
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg != 0x000F) return; // WM_PAINT: draw the arrow box and border over the default look

            // Drawn after the base paint, so it covers the native arrow area with a 22-pixel box,
            // adds a border, and centres a bronze down triangle 11 pixels from the right edge.
            using (Graphics g = Graphics.FromHwnd(Handle))
            {
                using (SolidBrush b = new SolidBrush(Lake.OutlineTop)) g.FillRectangle(b, Width - 22, 0, 22, Height);
                using (Pen pen = new Pen(Lake.Frame)) g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                float cx = Width - 11, cy = Height / 2f;
                using (SolidBrush b = new SolidBrush(Lake.BronzeHi))
                    g.FillPolygon(b, new PointF[] { new PointF(cx - 4, cy - 2), new PointF(cx + 4, cy - 2), new PointF(cx, cy + 3) });
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Excluding ComboBoxEdit keeps the closed box in the slot colour even when it is
            // focused, so only list rows get the highlight.
            bool selected = (e.State & DrawItemState.Selected) != 0 && (e.State & DrawItemState.ComboBoxEdit) == 0;
            using (SolidBrush b = new SolidBrush(selected ? Lake.LineHi : Lake.Slot))
                e.Graphics.FillRectangle(b, e.Bounds);
            // Index is -1 when no item is selected; then only the background is painted.
            if (e.Index >= 0)
                TextRenderer.DrawText(e.Graphics, Items[e.Index].ToString(), Font, e.Bounds, Lake.Cream,
                                      TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        }
    }
}
