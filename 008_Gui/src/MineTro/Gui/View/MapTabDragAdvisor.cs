/*
 * Drag-source side of dragging map tabs. An element can start a drag only when its drag data is a
 * Map, and the payload is packed under a data format named after this class. The matching drop
 * advisor looks for the same format name to recognize map-tab drags, so both advisors depend on
 * MapDataFormat. The owner sets TabControl and DocViewer internally, and DocViewer must be set
 * before GetTopContainer is called.
 */
using System.Windows;
using System.Windows.Controls;
using MineTro.Data;
using MineTro.Wpf.DragAndDrop;

namespace MineTro.Gui.View
{
    public class MapTabDragAdvisor : IDragSourceAdvisor
    {
        #region Fields

        /// <summary>
        /// Registered once per type. Its Name is the key for both storing and reading the payload,
        /// so renaming this class changes the format the drop side looks for.
        /// </summary>
        internal static DataFormat MapDataFormat = DataFormats.GetDataFormat(typeof(MapTabDragAdvisor).FullName);

        private TabControl _TabControl;

        private DocumentView _DocView;

        private UIElement _SourceUI;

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

        #endregion

        #region IDragSourceAdvisor Members

        public UIElement SourceUI
        {
            get
            {
                return this._SourceUI;
            }

            set
            {
                this._SourceUI = value;
            }
        }

        public DragDropEffects SupportedEffects
        {
            // Every effect is offered. The drop side treats Copy and Move differently.
            get { return DragDropEffects.All; }
        }

        public DataObject GetDataObject(UIElement draggedElement)
        {
            Map tabItem = DragDropManager.GetDragData(draggedElement) as Map;
            // The payload is an object array holding the map at index 0 and its theme at index 1.
            // The drop advisor reads it by those positions, so the order must stay.
            return new DataObject(MapTabDragAdvisor.MapDataFormat.Name, new object[] { tabItem, tabItem.Theme });
        }

        public void FinishDrag(UIElement draggedElement, DragDropEffects finalEffects)
        {
        }

        public bool IsDraggable(UIElement dragElement)
        {
            Map tabItem = DragDropManager.GetDragData(dragElement) as Map;

            // Elements whose drag data is not a Map cannot be dragged.
            return !(tabItem == null);
        }

        public UIElement GetTopContainer()
        {
            return this.DocViewer.SelectedView;
        }

        public UIElement GetDraggableElementAtMousePosition()
        {
            return null;
        }

        #endregion
    }
}
