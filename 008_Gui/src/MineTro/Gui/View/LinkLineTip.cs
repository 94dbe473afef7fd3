using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.Gui.View
{
    /// <summary>
    /// The tip that follows the mouse over the map while a link line is being drawn; Escape leaves the mode.
    /// </summary>
    public class LinkLineTip
    {
        private readonly MapVisual _mapVisual;
        private readonly Border _tip;

        public LinkLineTip(MapVisual mapVisual)
        {
            _mapVisual = mapVisual;
            _tip = new Border
                       {
                           Background = SystemColors.InfoBrush,
                           BorderBrush = Brushes.Gray,
                           BorderThickness = new Thickness(1),
                           Padding = new Thickness(4, 2, 4, 2),
                           IsHitTestVisible = false,
                           Child = new TextBlock { Text = MineTro.GUI.MsgStr.LinkLine }
                       };
        }

        public event EventHandler<GenericEventArgs<TopicNode>> ExitEvent;

        public void Show()
        {
            if (_tip.Parent == null)
                _mapVisual.AddTopLayerChild(_tip);
            _mapVisual.MouseMove += OnMouseMove;
            _mapVisual.PreviewKeyDown += OnPreviewKeyDown;
        }

        public void Hide()
        {
            _mapVisual.MouseMove -= OnMouseMove;
            _mapVisual.PreviewKeyDown -= OnPreviewKeyDown;
            _mapVisual.RemoveTopLayerChild(_tip);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(_mapVisual);
            Canvas.SetLeft(_tip, position.X + 16);
            Canvas.SetTop(_tip, position.Y + 16);
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
                return;

            e.Handled = true;
            Hide();
            if (ExitEvent != null)
                ExitEvent(this, new GenericEventArgs<TopicNode>(null));
        }
    }
}
