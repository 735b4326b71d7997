/*
 * Paints an emerald diamond seal centred in its bounds: a filled diamond, an outline diamond inset
 * 4 inside it, and a glyph drawn over the whole bounds.
 */
using System.Drawing;

namespace Metin2Launcher.UI
{
    // Emerald quest-status seal, for "verifying" / "verified" notes.
    internal sealed class CheckSeal : Widget
    {
        public override void Paint(Graphics g)
        {
            float cx = Bounds.X + Bounds.Width / 2f;
            float cy = Bounds.Y + Bounds.Height / 2f;
            // Only the width sets the radius, 2 px short of half, so a 24-wide seal gets r = 10.
            float r = Bounds.Width / 2f - 2;

            Shapes.Diamond(g, cx, cy, r, Theme.EmeraldFill, Theme.EmeraldEdge);
            Shapes.Diamond(g, cx, cy, r - 4, Color.Empty, Theme.EmeraldEdge);
            Draw.Glyph(g, "\uE73E", 16f, Theme.EmeraldText, Bounds);
        }
    }
}
