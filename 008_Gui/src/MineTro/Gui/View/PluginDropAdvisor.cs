using System.Linq;
using System.Windows;
using MineTro.Data;
using MineTro.Extensibility;

namespace MineTro.Gui.View
{
    /// <summary>
    /// Hands what is dropped on a topic of the map to the first enabled plug-in that accepts it.
    /// </summary>
    public class PluginDropAdvisor
    {
        private readonly MapView _mapView;

        public PluginDropAdvisor(MapView mapView)
        {
            _mapView = mapView;
            _mapView.AllowDrop = true;
            _mapView.DragOver += OnDragOver;
            _mapView.Drop += OnDrop;
        }

        private IDropHandler GetHandler(DragEventArgs e, out TopicNode target)
        {
            target = null;
            var mapVisual = _mapView.MapVisual;
            if (e.Handled || mapVisual == null || mapVisual.Map == null)
                return null;

            target = mapVisual.HitTest(e.GetPosition(mapVisual));
            if (target == null)
                return null;

            return mapVisual.Map.EnabledPlugins.OfType<IDropHandler>().FirstOrDefault(handler => handler.CanAccept(e.Data));
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            TopicNode target;
            if (GetHandler(e, out target) == null)
                return;

            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            TopicNode target;
            var handler = GetHandler(e, out target);
            if (handler == null)
                return;

            handler.OnDrop(target, e);
            e.Handled = true;
        }
    }
}
