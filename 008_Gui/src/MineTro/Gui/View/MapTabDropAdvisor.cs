/*
 * Drop-target side of dragging map tabs. It reorders maps in the shown document while a move drag
 * passes over tabs. On drop it either moves the map or pastes a copy into the current document,
 * bringing its theme along. The constructor subscribes to DragDropManager.DraggingStarted; only
 * for data in the map-tab format does the advisor register itself on the TabControl and open an
 * undo group, which OnDropCompleted(sender, e) closes. Tab positions come from the TabControl's
 * generated TabItem containers, compared against the mouse by each tab's horizontal midpoint, so
 * TabControl and DocViewer must be set before a drag starts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

using DevComponents.WpfDock.Primitives;

using MineTro.Utils;
using MineTro.Data;
using MineTro.Wpf.DragAndDrop;

namespace MineTro.Gui.View
{
    public class MapTabDropAdvisor : IDropTargetAdvisor
    {
        #region Fields

        private TabControl _TabControl;

        private DocumentView _DocView;

        private UIElement _TargetUI;

        #endregion

        #region Properties

        public TabControl TabControl
        {
            get
            {
                return this._TabControl;
            }

            internal set
            {
                this._TabControl = value;
            }
        }

        public DocumentView DocViewer
        {
            get
            {
                return this._DocView;
            }

            internal set
            {
                this._DocView = value;
            }
        }

        public MapTabDropAdvisor()
        {
            // Every drag start in the application reaches OnDraggingStarted, which decides for
            // each drag whether this advisor takes part.
            DragDropManager.DraggingStarted += this.OnDraggingStarted;
        }

        void OnDraggingStarted(object sender, EventArgs e)
        {
            // The event arguments carry the drag's data object. When the value is not an
            // IDataObject, data is null and the handler does nothing.
            IDataObject data = ((GenericEventArgs<object>)e).Value as IDataObject;

            if (data != null)
            {
                // Any drag that is not a map-tab drag detaches this advisor, so the TabControl
                // does not accept it.
                if (!data.GetDataPresent(MapTabDragAdvisor.MapDataFormat.Name))
                {
                    // Remove the drop target.
                    DragDropManager.SetDropTargetAdvisor(this.TabControl, null);
                    return;
                }

                // HACK to retain the undo changes
                if (this.DocViewer.Document != null)
                {
                    // The group opened here spans the whole drag, so the reorders made during the
                    // drag in IsValidDataObject and the final drop are grouped under "Move Tab".
                    UndoManager.BeginGroup(this.DocViewer.Document, "Move Tab");
                }

                DragDropManager.SetDropTargetAdvisor(this.TabControl, this);

                // Subscribed for each drag and removed inside the handler itself, so the handler
                // runs once for each map-tab drag.
                DragDropManager.DropCompleted += this.OnDropCompleted;
            }
        }

        void OnDropCompleted(object sender, EventArgs e)
        {
            // Unsubscribing first makes the handler one-shot; the next map-tab drag subscribes it
            // again.
            DragDropManager.DropCompleted -= this.OnDropCompleted;
            if (this.DocViewer.Document != null)
            {
                this.DocViewer.Document.UndoManager.EndGroup();
            }
        }

        public bool ApplyMouseOffset
        {
            get
            {
                return false;
            }
        }

        public UIElement TargetUI
        {
            get
            {
                return this._TargetUI;
            }

            set
            {
                this._TargetUI = value;
            }
        }

        public UIElement GetTopContainer()
        {
            return this.DocViewer.SelectedView;
        }

        public bool IsValidDataObject(System.Windows.DragEventArgs e, out UIElement preferTarget)
        {
            // The TabControl is always the preferred target, whatever element lies under the
            // mouse.
            preferTarget = this.TabControl;
            System.Windows.Controls.TabControl target = this.TabControl;

            // A payload in another format also detaches the advisor, the same as in
            // OnDraggingStarted.
            if (!e.Data.GetDataPresent(MapTabDragAdvisor.MapDataFormat.Name))
            {
                DragDropManager.SetDropTargetAdvisor(target, null);
                return false;
            }

            // Only move drags reorder during the drag. Copy and other effects are accepted without
            // changing the collection.
            if (e.Effects != DragDropEffects.Move)
            {
                return true;
            }

            // Resolves to a Map only over an element that carries a map as drag data. Anywhere
            // else the drop stays valid but nothing moves.
            Map overMap = DragDropManager.GetDragData(e.OriginalSource as DependencyObject) as Map;

            if (overMap == null)
            {
                return true;
            }

            Map draggedMap = GetItem(e.Data);

            // Hovering over the dragged tab itself, or over a tab of another document, leaves the
            // order unchanged.
            if (draggedMap == overMap || draggedMap.Document != overMap.Document)
            {
                return true;
            }

            // The dragged and hovered indices are passed to MoveElement, so the tab order changes
            // while the mouse is still held, before any drop.
            int sourceIndex = draggedMap.Document.Maps.IndexOf(draggedMap);
            int targetIndex = draggedMap.Document.Maps.IndexOf(overMap);

            this.DocViewer.Document.Maps.MoveElement(sourceIndex, targetIndex);

            // Each tab border's margin binding is rebuilt after the reorder.
            this.SetMargins();

            return true;
        }

        public void OnDropCompleted(UIElement target, DragEventArgs e, Point dropPoint)
        {
            // The array was built by MapTabDragAdvisor.GetDataObject as map, then theme.
            object[] dragData = e.Data.GetData(MapTabDragAdvisor.MapDataFormat.Name)
                as object[];

            Map tabItem = dragData[0] as Map;

            Theme tabTheme = dragData[1] as Theme;

            // A map with no document gets source index 0. Such a map always takes the copy branch
            // below.
            int sourceIndex = tabItem.Document == null
                ? 0 : tabItem.Document.Maps.IndexOf(tabItem);
            // Ranges from 0 to Maps.Count, where Count means after the last tab.
            int targetIndex = this.GetTargetIndex(e);

            // A Copy effect, a map with no document, or a map from another document all paste a
            // copy instead of moving.
            if (e.Effects == DragDropEffects.Copy ||
                    tabItem.Document == null ||
                    tabItem.Document != this.DocViewer.Document)
            {
                // if cross document just simulate a copy / paste.
                string xml = tabItem.XmlCopy();

                // Pasting, repositioning and saving the theme share one undo group, which ends
                // when the using block disposes it. IndexOf finds wherever Paste placed the new
                // map, and MoveElement then puts it at the target index.
                using (UndoManagerGroup group = UndoManager.BeginGroup(
                    this.DocViewer.Document))
                {
                    Map copyCandidate = Map.Paste(this.DocViewer.Document, xml);

                    this.DocViewer.Document.Maps.MoveElement(
                        this.DocViewer.Document.Maps.IndexOf(copyCandidate),
                        targetIndex);

                    // The theme is saved only when the target document has none with the same Id,
                    // so a shared theme is not stored twice.
                    if (tabTheme != null && !this.DocViewer.Document.HasTheme(tabTheme.Id))
                    {
                        this.DocViewer.Document.SaveTheme(tabTheme);
                    }
                }

                
                // Selects the tab at the index where the copy was placed.
                this.TabControl.SelectedIndex = targetIndex;
            }
            else
            {
                if (tabItem.Document == this.DocViewer.Document)
                {
                    // The target index counts positions with the source still in place, and
                    // positions past the source drop by one once it is taken out. For example,
                    // source 1 dropped before tab 4 gives targetIndex 4, which becomes 3.
                    if (targetIndex > sourceIndex)
                    {
                        targetIndex--;
                    }

                    this.DocViewer.Document.Maps.MoveElement(sourceIndex, targetIndex);
                }
            }

            this.SetMargins();
        }

        public UIElement GetVisualFeedback(IDataObject obj)
        {
            // Feedback is a small white, rounded label showing the map's name. A map with no
            // document, or missing data, shows no feedback.
            Map tabItem = GetItem(obj);

            if (tabItem == null)
            {
                return null;
            }

            Document parent = tabItem.Document;

            if (parent != null)
            {
                Border feedback = new Border();
                feedback.CornerRadius = new CornerRadius(3.0);
                feedback.BorderThickness = new Thickness(2);
                feedback.Padding = new Thickness(1);
                feedback.BorderBrush = Brushes.Black;
                feedback.Background = Brushes.White;
                feedback.Opacity = 0.9;
                feedback.VerticalAlignment = VerticalAlignment.Center;

                feedback.Child = new TextBlock() { Text = tabItem.Name };

                return feedback;
            }

            return null;
        }

        /// <summary>
        /// Reads the map from index 0 of the map-and-theme array.
        /// </summary>
        static Map GetItem(IDataObject e)
        {
            object[] dragData = e.GetData(MapTabDragAdvisor.MapDataFormat.Name)
                as object[];

            return dragData[0] as Map;
        }

        public Adorner GetTargetAdorner(UIElement target, IDataObject obj)
        {
            return null;
        }

        public Point GetDropLocation(UIElement target,
            Point suggestedPoint, DragEventArgs e)
        {
            // A copy within the same document is shown at the suggested point offset by (0, 20).
            // Every other case falls through to placement by tab.
            switch (e.Effects)
            {
                case DragDropEffects.Copy:
                {
                    Map data = GetItem(e.Data);

                    Document document = data.Document;
                    Document currentDocument = this.DocViewer.Document;

                    if (document == currentDocument)
                    {
                        return suggestedPoint.CreateWithOffset(0, 20);
                    }
                }
                break;
            }

            Point point = suggestedPoint;

            int targetIndex = this.GetTargetIndex(e);

            // Past the last tab, the drop point is the top-right corner of the last tab.
            if (this.DocViewer.Document == null || targetIndex >= this.DocViewer.Document.Maps.Count)
            {
                TabItem item = (TabItem)TabControl.ItemContainerGenerator.
                    ContainerFromIndex(this.DocViewer.Document.Maps.Count - 1);
                Rect itemRect = this.GetTabRect(item, target);
                point = new Point(itemRect.Right, itemRect.Y);
            }
            else
            {

                TabItem item = (TabItem)TabControl.ItemContainerGenerator.
                    ContainerFromIndex(targetIndex);

                Rect itemRect = this.GetTabRect(item, target);

                // Otherwise the drop point is the top-left corner of the tab the drop would land
                // before.
                point = itemRect.Location;
            }

            // Computed in the target's coordinates, then translated into the TabControl's.
            return target.TranslatePoint(point, this.TabControl);
        }

        public void OnDropCancelled()
        {
        }

        private Rect GetTabRect(TabItem item, UIElement target)
        {
            if (item == null)
            {
                // A null container gives a rectangle at (-1000, -1000), which puts the drop point
                // far outside the visible area.
                return new Rect(-1000, -1000, 0, 0);
            }
            return new Rect(item.TranslatePoint(new Point(0, 0), target), item.RenderSize);

        }

        private int GetTargetIndex(DragEventArgs e)
        {
            // Scans the tabs left to right and returns the first one whose horizontal midpoint
            // lies right of the mouse. For example, 10 units into a 60-wide tab i gives 10 < 30,
            // so i; at 40 units the scan moves on to i + 1.
            for (int i = 0; i < this.DocViewer.Document.Maps.Count; ++i)
            {
                TabItem item = (TabItem)TabControl.ItemContainerGenerator
                    .ContainerFromIndex(i);

                Point p = e.GetPosition(item);

                Rect r = new Rect(new Point(0, 0), item.RenderSize);

                if (p.X < r.X + r.Width / 2)
                {
                    return i;
                }
            }

            // The mouse is right of every midpoint, so Count is returned, meaning after the last
            // tab.
            return this.DocViewer.Document.Maps.Count;
        }

        private void SetMargins()
        {
            for (int i = 0; i < this.DocViewer.Document.Maps.Count; ++i)
            {
                TabItem item = (TabItem)TabControl.ItemContainerGenerator
                    .ContainerFromIndex(i);

                // The template part named outerBorder. Tabs whose template lacks it, or where it
                // is not a DocumentTabBorder, are skipped.
                DocumentTabBorder border = item.Template.FindName("outerBorder", item)
                    as DocumentTabBorder;

                if (border != null)
                {
                    // Binds Margin to the border itself through TabItemMarginConverter, so the
                    // converter derives the margin from the border object.
                    border.SetBinding(DocumentTabBorder.MarginProperty, new Binding()
                    {
                        Source = border,
                        Converter = new TabItemMarginConverter()
                    });
                }
            }
        }

        #endregion
    }
}
