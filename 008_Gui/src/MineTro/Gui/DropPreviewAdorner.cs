using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MineTro.Gui
{
    /// <summary>
    /// Lays a preview element (the drop indicator) over the adorned topic, moved by
    /// LocationOffset. Clearing Children frees the preview for another adorner and takes this one
    /// out of the adorner layer.
    /// </summary>
    public class DropPreviewAdorner : Adorner
    {
        private readonly UIElementCollection _children;
        private Vector _locationOffset;

        public DropPreviewAdorner(UIElement preview, UIElement adornedElement)
            : base(adornedElement)
        {
            _children = new UIElementCollection(this, this);
            _children.Add(preview);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(adornedElement);
            if (layer != null)
                layer.Add(this);
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        public Vector LocationOffset
        {
            get { return _locationOffset; }
            set
            {
                _locationOffset = value;
                InvalidateArrange();
            }
        }

        protected override int VisualChildrenCount
        {
            get { return _children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _children[index];
        }

        protected override Size MeasureOverride(Size constraint)
        {
            foreach (UIElement child in _children)
                child.Measure(constraint);
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in _children)
                child.Arrange(new Rect(new Point(_locationOffset.X, _locationOffset.Y), child.DesiredSize));
            return finalSize;
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (_children != null && _children.Count == 0)
            {
                AdornerLayer layer = VisualTreeHelper.GetParent(this) as AdornerLayer;
                if (layer != null)
                    layer.Remove(this);
            }
        }
    }
}
