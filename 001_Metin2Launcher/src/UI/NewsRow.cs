/*
 * Paints one news line: a category chip on the left, a timestamp measured and placed flush right,
 * and the headline in the space between. Hover and selection shade the row, and Selected also
 * draws a left bar. The Selected setter calls Changed(false) only when the value flips.
 */
using System.Drawing;

namespace Metin2Launcher.UI
{
    // A news ticker line: category chip, headline, right-aligned timestamp.
    internal sealed class NewsRow : Widget
    {
        private bool _selected;

        public string Text { get; set; }
        public string Category { get; set; }
        public string When { get; set; }
        public Color CategoryFill { get; set; } = Theme.BronzeFill;
        public Color CategoryText { get; set; } = Theme.BronzeHi;

        public bool Selected
        {
            get { return _selected; }
            set { if (_selected != value) { _selected = value; Changed(false); } }
        }

        public NewsRow()
        {
            Clickable = true;
        }

        public override void Paint(Graphics g)
        {
            if (Hovered || _selected)
            {
                // Hover wins over selection, alpha 180 against 110.
                using (var brush = new SolidBrush(Color.FromArgb(Hovered ? 180 : 110, Theme.PanelHi)))
                    g.FillRectangle(brush, Bounds);
            }
            if (_selected)
            {
                // The selection bar is 2 px wide, inset 5 px at the top and bottom.
                using (var brush = new SolidBrush(Theme.BronzeHi))
                    g.FillRectangle(brush, Bounds.X, Bounds.Y + 5, 2, Bounds.Height - 10);
            }

            // The chip is centred vertically for its default 19 px height, and its returned width
            // places the headline.
            float chipW = Chip.Paint(g, Category, CategoryFill, CategoryText, Bounds.X + 9, Bounds.Y + (Bounds.Height - 19) / 2f);

            float whenW = Measure.Text(When, Fonts.Small).Width;
            // The timestamp box starts at Right - width - 8 with 2 px of slack.
            Draw.Text(g, When, Fonts.Small, Theme.Muted,
                new RectangleF(Bounds.Right - whenW - 8, Bounds.Y, whenW + 2, Bounds.Height),
                StringAlignment.Near, StringAlignment.Center, false);

            float textX = Bounds.X + 9 + chipW + 8;
            // The headline runs from 8 px after the chip to 6 px before the timestamp box.
            Draw.Text(g, Text, Fonts.Body, Hovered ? Theme.GoldTop : Theme.Cream,
                new RectangleF(textX, Bounds.Y, Bounds.Right - whenW - 14 - textX, Bounds.Height),
                StringAlignment.Near, StringAlignment.Center, false);
        }
    }
}
