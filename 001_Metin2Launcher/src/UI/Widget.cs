using System;
using System.Collections.Generic;
using System.Drawing;

namespace Metin2Launcher.UI
{
    // A node of the scene's tree: a rectangle that paints itself into the scene's
    // composed bitmap. Every change goes through Changed, which marks the area dirty.
    internal abstract class Widget
    {
        private readonly List<Widget> _children = new List<Widget>();
        private Rectangle _bounds;
        private bool _visible = true;
        private bool _enabled = true;
        private Scene _scene;

        public event EventHandler Click;

        public Rectangle Bounds
        {
            get { return _bounds; }
            set
            {
                if (_bounds == value) return;
                // The old area is repainted too, or the widget would leave a copy of itself
                // behind.
                var old = _bounds;
                _bounds = value;
                if (_scene != null && !old.IsEmpty) _scene.MarkDirty(old);
                Changed(false);
            }
        }

        public bool Visible
        {
            get { return _visible; }
            // Children are shown and hidden with their parent, so their areas repaint as well.
            set { if (_visible == value) return; _visible = value; Changed(true); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { if (_enabled == value) return; _enabled = value; Changed(false); }
        }

        public bool Clickable { get; set; }
        // Set by the scene, which repaints the widget after changing them.
        public bool Hovered { get; set; }
        public bool Pressed { get; set; }
        public string Tip { get; set; }

        public IReadOnlyList<Widget> Children { get { return _children; } }

        public virtual bool Animated { get { return false; } }

        public virtual void Paint(Graphics g) { }

        // Drawn over the composed bitmap on every animation frame, never into it.
        public virtual void PaintAnimated(Graphics g, double seconds) { }

        public void Attach(Scene scene)
        {
            _scene = scene;
            foreach (var child in _children) child.Attach(scene);
        }

        public void Add(params Widget[] widgets)
        {
            foreach (var widget in widgets)
            {
                _children.Add(widget);
                if (_scene != null) widget.Attach(_scene);
                widget.Changed(true);
            }
        }

        public void ClearChildren()
        {
            foreach (var child in _children)
            {
                // The area is marked while the child is still attached; after that it must
                // not stay the scene's hovered or pressed widget.
                child.Changed(true);
                child.Detach();
            }
            _children.Clear();
        }

        private void Detach()
        {
            if (_scene != null) _scene.Forget(this);
            _scene = null;
            foreach (var child in _children) child.Detach();
        }

        // Marks the widget's area for repainting; deep takes in its children's areas too, for
        // changes that show, hide or remove a whole subtree.
        public void Changed(bool deep)
        {
            if (_scene == null) return;
            // Empty bounds are painted on every compose anyway and have no area to mark.
            if (!_bounds.IsEmpty) _scene.MarkDirty(_bounds);
            if (deep)
                foreach (var child in _children) child.Changed(true);
        }

        public void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    // Only holds children: it has no rectangle of its own and paints nothing.
    internal sealed class WidgetGroup : Widget
    {
    }
}
