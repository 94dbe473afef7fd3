/*
 * A list box that shows the NMList<NMColor> from its data context and lets the user reorder colors
 * by dragging them or take in a color dragged into it. A press followed by more than 5 px of
 * movement picks the color under the press point and calls StartDrag. StartDrag opens an undo
 * group and runs the blocking DoDragDrop. While the drag runs, OnQueryContinueDrag polls the
 * cursor and UpdateSystemDraging finds the hovered color, auto-scrolls and calls Update, which
 * edits the list in place so the change shows live. CurrentDragedColor, LastDragedColor and
 * ItemInserAfter carry the drag state between these calls; escape or release clears the dragged
 * color and disposes the undo group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Gui.Controls
{
    public class ColorArrayList : ListBox
    {
        #region External Variables and Properties
        /// <summary>
        /// Cached by PrepareContainerForItemOverride; CheckScroll and OnQueryContinueDrag read it,
        /// so it stays null until at least one item container has been prepared.
        /// </summary>
        private ScrollViewer scrollView;
        public ScrollViewer ScrollView
        {
            get { return scrollView; }
            private set { scrollView = value; }
        }
        #endregion

        //how long between insertion (to not fast insertion)
        private TimeSpan EscapeTime = TimeSpan.FromMilliseconds(300);

        private IUndoSource currentUndoSource;
        public IUndoSource CurrentUndoSource
        {
            get { return currentUndoSource; }
            set { currentUndoSource = value; }
        }

        private UndoManagerGroup UndoManagerGroup { get; set; }

        /// <summary>
        /// Point of the last left press in control coordinates; null means no drag is pending, so
        /// the mouse-move threshold check is skipped.
        /// </summary>
        private Point? MouseDownPosition;
        private NMColor CurrentDragedColor;
        /// <summary>
        /// Set by GetActualColor: true when the pointer is above the hovered item or in its upper
        /// half, false in the lower half or below all items.
        /// </summary>
        private bool ItemInserAfter;
        private NMList<NMColor> Colors;
        private NMColor LastDragedColor;
        /// <summary>
        /// Time of the last auto-scroll, used with EscapeTime to scroll at most once per 300 ms.
        /// </summary>
        private DateTime LastUpdate;

        public ColorArrayList()
        {
            // Must be allowed
            AllowDrop = true;

            // A data context that is not an NMList<NMColor> leaves both Colors and ItemsSource
            // null, so the list always shows the same collection the drag code edits.
            DataContextChanged += (se, ea) =>
            {
                NMList<NMColor> data = ea.NewValue as NMList<NMColor>;
                this.Colors = data;
                this.ItemsSource = data;
            };
        }

        //call when update is need as color inset or removeing is posible
        private void Update()
        {
            //its all
            if (CurrentDragedColor == null) return;

            //are we draging new element from palete?
            if (LastDragedColor != null)
            {
                //if color is new
                int currentPosition = this.Colors.IndexOf(CurrentDragedColor);
                // Taken from the list by GetActualColor, so it is a valid index whenever
                // LastDragedColor is non-null.
                int curretHoverPosition = this.Colors.IndexOf(LastDragedColor);

                //nothing change
                if (currentPosition == curretHoverPosition || curretHoverPosition == this.Colors.Count) return;
                
                // A negative index means the color is not in the list yet, e.g. it was dragged in
                // from outside or removed when the pointer left the control.
                if (currentPosition < 0)
                {
                    //insert after the hovered color, unless hovering the upper half of the first one
                    if (!ItemInserAfter || curretHoverPosition != 0)
                    {
                        // Example: hovering the lower half of index 2 inserts at 3; the upper half
                        // of index 0 inserts at 0, so a new color can become first.
                        curretHoverPosition++;
                    }
                    this.Colors.Insert(curretHoverPosition, CurrentDragedColor);
                }
                else
                {
                    // The color is already in the list, so it is moved to the hovered slot instead
                    // of being inserted a second time.
                    this.Colors.MoveElement(currentPosition, curretHoverPosition);
                }
                
                this.SelectedIndex = curretHoverPosition;
                return;
            }
            else
            {
                // Reached when no hovered color was found, which GetActualColor reports only for
                // an empty list, so the dragged color ends up last.
                if (this.Colors.IndexOf(CurrentDragedColor) >= 0)
                {
                    this.Colors.MoveElement(this.Colors.IndexOf(CurrentDragedColor), this.Colors.Count - 1);
                }
                else
                {
                    this.Colors.Add(CurrentDragedColor);
                }
            }
            //selcting draged one
            this.SelectedItem = CurrentDragedColor;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Walks up the visual tree from the item's panel until a ScrollViewer is found or the
            // root is passed; the first one found is cached for auto-scroll and cursor conversion.
            var parentPanel = VisualTreeHelper.GetParent(element) as Panel;
            DependencyObject dObject = parentPanel;
            while (dObject != item)
            {
                if (dObject == null) break;

                var scwon = dObject as ScrollViewer;
                if (scwon != null)
                {
                    ScrollView = scwon;
                    break;
                }
                dObject = VisualTreeHelper.GetParent(dObject);
            }
            base.PrepareContainerForItemOverride(element, item);
        }

        //this function make sure,that when draging is drawed to another place of control,its moved
        private void UpdateSystemDraging(Point position, Point scrollPosition)
        {
            if (CurrentDragedColor == null) return;
            Rect controlPosition = new Rect(new Size(this.ActualWidth, this.ActualHeight));
            // Bounds are in control coordinates starting at (0,0), matching the point converted
            // with PointFromScreen.
            if (!controlPosition.Contains(position))
            {
                //if its insert (in before stage),then just remove it,if its append (after double click for exemple==null:)
                bool isContain = Colors.Contains(CurrentDragedColor);
                if (isContain)
                {
                    // Taking the color out while the pointer is outside lets Update insert it
                    // again at the new spot when the pointer returns, because its index is then
                    // negative.
                    Colors.Remove(CurrentDragedColor);
                }
                return;
            }
            //get actual color under it
            LastDragedColor = GetActualColor(position, out ItemInserAfter) as NMColor;
            if (LastDragedColor != null)
                CheckScroll(scrollPosition, LastDragedColor);
            //make update
            Update();
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                CurrentDragedColor = null;

                if (UndoManagerGroup != null)
                {
                    UndoManagerGroup.Dispose();
                }
            }
            else if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) == DragDropKeyStates.LeftMouseButton)
            {
                e.Action = DragAction.Continue;
                //so we are debithink the pseudo drag,so the item can be draged from side of control (its not posible normaly)
                MineTro.Utils.Win32.POINT cursorPosition;
                // The cursor is read from the OS instead of the drag event, so the list keeps
                // updating even where no DragOver reaches this control; the same screen point is
                // converted for the control and for the scroll viewer.
                if (MineTro.Utils.Win32.User32.GetCursorPos(out cursorPosition))
                {
                    Point conv = new Point(cursorPosition.x, cursorPosition.y);
                    // ScrollView must have been cached by then, since its coordinates drive
                    // CheckScroll's edge tests.
                    UpdateSystemDraging(PointFromScreen(conv), ScrollView.PointFromScreen(conv));
                }
            }
            else
            {
                // Releasing the button ends the drag with the list already in its final order,
                // because Update applied every step live.
                e.Action = DragAction.Drop;
                CurrentDragedColor = null;

                if (UndoManagerGroup != null)
                {
                    UndoManagerGroup.Dispose();
                }
            }

            e.Handled = true;
        }

        private void CheckScroll(Point mouse, NMColor actualHovered)
        {
            // Throttle: with the 300 ms EscapeTime, holding the pointer near an edge scrolls at
            // most one item per 300 ms.
            if (DateTime.Now - LastUpdate < EscapeTime) return;
            LastUpdate = DateTime.Now;
            UIElement element = ItemContainerGenerator.ContainerFromItem(actualHovered) as UIElement;
            if (element == null) return;
            int index = Colors.IndexOf(actualHovered);
            // Auto-scroll bands are one item height wide at each edge of the viewer. Example:
            // items 20 high in a 200 high viewer scroll up when Y < 20 and down when Y > 180.
            if (mouse.Y < element.DesiredSize.Height)
            {
                if (index > 0)
                {
                    ScrollIntoView(Colors[index - 1]);
                }
            }
            if (mouse.Y > ScrollView.ActualHeight - element.DesiredSize.Height)
            {
                if (index < Colors.Count-1)
                {
                    ScrollIntoView(Colors[index + 1]);
                }
                else
                {
                    // At the last item there is no next one, so the hovered item itself is brought
                    // fully into view.
                    ScrollIntoView(actualHovered);
                }
            }
        }

        //ensure that specific color (draging one) will be called if need
        protected override void OnDragEnter(DragEventArgs e)
        {
            // A color dragged in from elsewhere becomes the current dragged color; it is not yet
            // in the list, so Update will insert rather than move it.
            CurrentDragedColor = e.Data.GetData(typeof (NMColor)) as NMColor;
            base.OnDragEnter(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            MouseDownPosition = e.GetPosition(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!MouseDownPosition.HasValue)
            {
                return;
            }

            Vector diff = e.GetPosition(this) - MouseDownPosition.Value;

            // The 5 px threshold keeps plain clicks and small jitters from starting a drag.
            if (diff.Length > 5)
            {
                // Identify the item that is dragged.
                bool where;
                var color = GetActualColor(MouseDownPosition.Value, out where) as NMColor;

                // Cleared before the drag starts, so one press starts at most one drag even though
                // DoDragDrop blocks inside this handler.
                MouseDownPosition = null;

                // Return if there is no color to drag.
                if (color == null) return;

                CurrentDragedColor = color;

                // Initialize the drag & drop operation.
                StartDrag(color);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            MouseDownPosition = null;
        }

        private object GetActualColor(Point p, out bool where)
        {
            int i = 0;
            //find element where we are hovering,ez
            while (i<Colors.Count)
            {
                // Containers of items that are not realized are null and skipped, so only
                // generated rows can be hit.
                UIElement element = ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                //normaly this should never happend,if so,there is somtething strange
                //but lets count with it
                if (element == null)
                {
                    i++;
                    continue;
                }
                    
                //get me where it is
                Point elementTop = element.TranslatePoint(new Point(0, 0), this);
                // The point lies above this item, e.g. in a gap or above the first row, and is
                // reported as the upper side of it.
                if (elementTop.Y > p.Y)
                {
                    where = true;
                    return Colors[i];
                }
                // The bottom edge is the item's top-left plus DesiredSize, so the point is inside
                // this row.
                if (element.TranslatePoint(element.DesiredSize.ToPoint(), this).Y > p.Y)
                {
                    Point pos = this.TranslatePoint(p, element);
                    if (pos.Y < element.DesiredSize.Height/2)
                    {
                        where = true;
                    }
                    else
                    {
                        where = false;
                    }
                    return Colors[i];
                }
                i++;
            }

            where = false;
            // Below every row: the last color with the lower side, or null for an empty list.
            return Colors.LastOrDefault();
        }

        public int GetCurrentInsertPosition()
        {
            int position = this.SelectedIndex;
            const int selectedIndexAutoAssigned = -1;

            // Check if anything is currently selected.
            if (position == selectedIndexAutoAssigned) return -1;
            // Example: with 5 items, selecting index 4 returns 4 and selecting index 1 returns 2.
            if (this.SelectedIndex == this.Items.Count - 1) return this.Items.Count - 1;
            return this.SelectedIndex + 1;
        }

        internal void StartDrag(NMColor draged)
        {
            LastDragedColor = null;

            if (CurrentUndoSource != null)
            {
                // Every list edit made during the drag goes into this one "Drag color" undo group,
                // which OnQueryContinueDrag disposes on drop or escape.
                this.UndoManagerGroup = UndoManager.BeginGroup(CurrentUndoSource, "Drag color");
            }

            // Blocks until the drag ends; OnQueryContinueDrag does the list updates while it runs.
            DragDrop.DoDragDrop(this, draged, DragDropEffects.Move);
        }
    }
}
