using System.Windows;
using MineTro.Data;
using MineTro.Gui.Controls;
using MineTro.Utils;

namespace MineTro.Gui
{
    /// <summary>
    /// Drops an adornment (dragged from an adornment visual or the media library) on the topic under the mouse.
    /// </summary>
    public class AdornmentDragDropHelper
    {
        private readonly TopicNodeDragAndDropAdvisor _advisor;

        public AdornmentDragDropHelper(TopicNodeDragAndDropAdvisor advisor)
        {
            _advisor = advisor;
        }

        public UIElement VisualFeedback { get; private set; }

        private TopicNode GetTarget(DragEventArgs e)
        {
            var mapVisual = _advisor.TargetMapView.MapVisual;
            return mapVisual == null ? null : mapVisual.HitTest(e.GetPosition(mapVisual));
        }

        public bool CheckData(DragEventArgs e)
        {
            var source = e.Data.GetData(MineTro.Controller.DataCommands.NM5AdornmentFormat.Name) as AdornmentVisual;
            if (VisualFeedback == null && source != null && source.Adornment != null)
                VisualFeedback = new AdornmentVisual { Adornment = new Adornment { ResourceId = source.Adornment.ResourceId } };

            bool canDrop = source != null && GetTarget(e) != null;
            e.Effects = canDrop ? DragDropEffects.Copy : DragDropEffects.None;
            return canDrop;
        }

        public void DoDropCompleted(DragEventArgs e)
        {
            VisualFeedback = null;
            var source = e.Data.GetData(MineTro.Controller.DataCommands.NM5AdornmentFormat.Name) as AdornmentVisual;
            TopicNode target = GetTarget(e);
            if (source == null || source.Adornment == null || target == null)
                return;

            using (UndoManager.BeginGroup(target))
                target.Topic.Adornments.Add(new Adornment { ResourceId = source.Adornment.ResourceId });
        }
    }
}
