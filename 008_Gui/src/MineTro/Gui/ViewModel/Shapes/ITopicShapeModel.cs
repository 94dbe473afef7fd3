/*
 * Defines the shape model of a topic: its outline and hit-test polygons, geometry, bounding
 * rectangles, center and connection points, plus hosting of attached parts such as plugin panels,
 * action items and plugin indicators. Listeners hear of changes through the OnModelChanged and
 * VisualChanged events. MoveAttachedPartsFrom takes a previous model as its source.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using MineTro.Extensibility;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Utils;
using System.Windows.Controls;

namespace MineTro.Gui.ViewModel.Shapes
{
    /// <summary>
    /// Says why the model changed, setting an expand or collapse apart from every other cause; it
    /// is read through ChangingReason.
    /// </summary>
    public enum ModelChangingReason
    {
        Other,
        ExpandedOrCollapsed
    }
    public interface ITopicShapeModel
    {
        event EventHandler OnModelChanged;
        event EventHandler VisualChanged;

        IEnumerable<Polygon> Polygons { get; }
        IEnumerable<Polygon> HitTestPolygons { get; }

        Rect VisualRect { get; }
        Rect HitTestRect { get; }
        Rect MainContentRect { get; }

        Vector AnchorPointVector { get; }
        System.Windows.Media.Geometry Geometry { get; }

        Point Center { get; }

        Point GetConnectionPoint(ConnectionPoints connectionPointID);

        Point GetConnectionPointForChildrenOrigin(ConnectionPoints connectionPointID);

        void AddPluginPanel(PluginPanelLocation location, System.Windows.UIElement panel);
        void RemovePluginPanel(PluginPanelLocation pluginPanelLocation, System.Windows.UIElement uIElement);

        void AddActionItem(System.Windows.UIElement content);

        void RemoveActionItem(System.Windows.UIElement uIElement);

        void AddPluginIndicator(IPluginIndicator indicator);
        void RemovePluginIndicator(IPluginIndicator indicator);

        void SelectIndicator(string id);

        void InvalidateRender();

        Brush AutomaticTextBrush { get; }

        bool UpdateImmediately { get; }

        /// <summary>
        /// Takes one PartsEnum member, such as Text or Expander, to name the part to refresh.
        /// </summary>
        void RefreshPart(NodeParts.PartsEnum partsEnum);

        System.Windows.Media.Geometry GetMaskGeometry();
        void MoveAttachedPartsFrom(ITopicShapeModel prevModel);

        ModelChangingReason ChangingReason { get; }

        System.Windows.Media.Geometry GetClosedGemetry();

        /// <summary>
        /// Null means no preferred direction for a connector coming into this shape.
        /// </summary>
        Vector? PerferConnectorConnectInVector { get; }
    }
}
