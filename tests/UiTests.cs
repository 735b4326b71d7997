using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Metin2Launcher.UI;
using Xunit;

namespace Metin2Launcher.Tests
{
    public class UiTests
    {
        // A clickable widget that counts its paints and clicks.
        private sealed class Probe : Widget
        {
            public int Paints, Clicks;

            public Probe(Rectangle bounds)
            {
                Bounds = bounds;
                Clickable = true;
                Click += (s, e) => Clicks++;
            }

            public override void Paint(Graphics g) { Paints++; }
        }

        // The scene's own mouse handlers, as a user's press or release calls them.
        private static void Mouse(Scene scene, string handler, int x, int y)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                           .Invoke(scene, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        private static void PressRelease(Scene scene, Point down, Point up)
        {
            Mouse(scene, "OnMouseDown", down.X, down.Y);
            Mouse(scene, "OnMouseUp", up.X, up.Y);
        }

        [Fact]
        public void ClickNeedsPressAndReleaseOnOneEnabledVisibleWidget()
        {
            using (var scene = new Scene { Size = new Size(200, 100) })
            {
                var a = new Probe(new Rectangle(0, 0, 50, 50));
                var b = new Probe(new Rectangle(60, 0, 50, 50));
                scene.Add(a, b);

                PressRelease(scene, new Point(10, 10), new Point(20, 20));
                Assert.Equal(1, a.Clicks);

                // Released over another widget: neither clicks.
                PressRelease(scene, new Point(10, 10), new Point(70, 10));
                Assert.Equal(1, a.Clicks);
                Assert.Equal(0, b.Clicks);

                a.Enabled = false;
                PressRelease(scene, new Point(10, 10), new Point(10, 10));
                b.Visible = false;
                PressRelease(scene, new Point(70, 10), new Point(70, 10));
                Assert.Equal(1, a.Clicks);
                Assert.Equal(0, b.Clicks);
            }
        }

        [Fact]
        public void ClearedChildrenNoLongerPaintOrClick()
        {
            using (var scene = new Scene { Size = new Size(200, 100) })
            {
                var group = new WidgetGroup();
                var row = new Probe(new Rectangle(10, 10, 80, 30));
                group.Add(row);
                scene.Add(group);
                scene.Snapshot(0).Dispose();
                Assert.Equal(1, row.Paints);

                // Pressed when the rows are rebuilt: the release must not reach the old row.
                Mouse(scene, "OnMouseDown", 20, 20);
                group.ClearChildren();
                Mouse(scene, "OnMouseUp", 20, 20);
                // The press and the removal left the row's area dirty; composing it again
                // must not paint the removed row.
                scene.Snapshot(0).Dispose();
                PressRelease(scene, new Point(20, 20), new Point(20, 20));

                Assert.Empty(group.Children);
                Assert.Equal(1, row.Paints);
                Assert.Equal(0, row.Clicks);
            }
        }
    }
}
