/*
 * Stack panel for items controls that can lay out its children in the order of an attached SortKey
 * and that drops repeated or headerless HeaderedItemsControl containers. Setting SortKey on an
 * element marks the nearest SortableStackPanel ancestor dirty, so ArrangeOverride stacks a sorted
 * copy of the children instead of their real order. Visual-child changes queue SortItems, which
 * removes one duplicate header container and regenerates containers for the owner's items.
 * OnItemsChanged handles Add and Remove itself and leaves other actions to the base panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace MineTro.Wpf.Controls {
    public class SortableStackPanel : VirtualizingStackPanel {
        /// <summary>
        /// Default -1 matches what GetSortKey returns for null. The callback starts at the
        /// element's visual parent and stops at the first SortableStackPanel found. It always sets
        /// that panel's flag but invalidates arrange only when the panel has two or more children,
        /// since one child has nothing to reorder.
        /// </summary>
        public static readonly DependencyProperty SortKeyProperty = DependencyProperty.RegisterAttached(
            "SortKey",
            typeof (int),
            typeof (SortableStackPanel),
            new PropertyMetadata(-1, (a, b) => {
                                         DependencyObject i = VisualTreeHelper.GetParent(a);
                                         while(i != null) {
                                             var t = i as SortableStackPanel;
                                             if(t != null) {
                                                 t._dirtySort = true;
                                                 if(t.Children.Count > 1) {
                                                     t.InvalidateArrange();
                                                 }
                                                 break;
                                             }
                                             i = VisualTreeHelper.GetParent(i);
                                         }
                                     })
            );

        /// <summary>
        /// Set only by the SortKey callback; when true, ArrangeOverride sorts its copy of the
        /// children by key before stacking them.
        /// </summary>
        private bool _dirtySort;

        public static int GetSortKey(DependencyObject obj) {
            if(obj == null) return -1;
            return (int) obj.GetValue(SortKeyProperty);
        }

        public static void SetSortKey(DependencyObject obj, int value) {
            obj.SetValue(SortKeyProperty, value);
        }

        /// <summary>
        /// Returns early until the generator reports ContainersGenerated, so children are not
        /// edited while containers are still being produced.
        /// </summary>
        void SortItems() {
            var generator = ItemContainerGenerator;

            if(generator == null) return;
            if((generator as System.Windows.Controls.ItemContainerGenerator).Status != GeneratorStatus.ContainersGenerated) return;

            bool removed = false;
            // remove empty headers
            int count = InternalChildren.Count;

            // Scans from the second child and removes at most one container per call: a
            // HeaderedItemsControl whose Header is null or is the same object as the previous
            // child's Header. The break keeps indexes valid after the removal.
            for(int i = 0; i < count; i++) {
                var hic = InternalChildren[i] as HeaderedItemsControl;
                if(hic != null && i > 0) {
                    var bhic = InternalChildren[i - 1] as HeaderedItemsControl;
                    if(hic.Header == null || (bhic != null && hic.Header == bhic.Header)) {
                        // Remove this child
                        var pos = generator.GeneratorPositionFromIndex(i);
                        // An offset of 0 means the index maps directly to a generated item, so
                        // only then is the generator told to drop it; the visual child is removed
                        // either way.
                        if(pos.Offset == 0) { // Do not remove element which has generated new contentpresenter
                            generator.Remove(pos, 1);
                        }
                        RemoveInternalChildRange(i, 1);
                        removed = true;
                        break;
                    }
                }
            }

            // With nothing removed there is no gap to fill, so regeneration is skipped.
            if(!removed) return;

            var owner = ItemsControl.GetItemsOwner(this);

            GeneratorPosition start = generator.GeneratorPositionFromIndex(0);
            // Walks every item of the owning ItemsControl from the first position, allowing
            // already-realized containers. Only freshly created containers (ct true) are prepared
            // and then inserted at the item's index, or appended when that index is past the end.
            using(generator.StartAt(start, GeneratorDirection.Forward, true)) {
                for(int i = 0; i < owner.Items.Count; i++) {
                    bool ct;
                    var v = generator.GenerateNext(out ct) as UIElement;
                    if(ct) {
                        generator.PrepareItemContainer(v);
                        if(i >=InternalChildren.Count) {
                            AddInternalChild(v);
                        } else {
                            InsertInternalChild(i, v);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ascending order by key difference: keys 2 and 5 give -3, placing a before b. Children
        /// without a key use -1 and so come before key 0.
        /// </summary>
        int SortChildren(UIElement a, UIElement b) {
            var sortKeyA = GetSortKey(a);
            var sortKeyB = GetSortKey(b);
            return sortKeyA - sortKeyB;
        }

        protected override Size ArrangeOverride(Size arrangeSize) {
            // Sorting a copy changes only the order children are laid out in, not their order in
            // Children.
            var k = Children.ToEnumerable().ToList();

            if(_dirtySort) {
                k.Sort(SortChildren);
            }
            var rect = new Rect(arrangeSize);

            // offset holds the previous child's extent along the stack axis, so each rect starts
            // where the last one ended. Horizontally, widths 30 and 50 place children at X 0 and X
            // 30. The cross dimension uses the larger of the panel size and the child's own.
            double offset = 0;
            foreach(var c in k) {
                if(c == null)
                    continue;
                if(Orientation == Orientation.Horizontal) {
                    rect.X += offset;
                    offset = c.DesiredSize.Width;
                    rect.Width = c.DesiredSize.Width;
                    rect.Height = Math.Max(arrangeSize.Height, c.DesiredSize.Height);
                } else {
                    rect.Y += offset;
                    offset = c.DesiredSize.Height;
                    rect.Height = c.DesiredSize.Height;
                    rect.Width = Math.Max(arrangeSize.Width, c.DesiredSize.Width);
                }
                c.Arrange(rect);
            }

            return arrangeSize;
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved) {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // SortItems is queued at Background priority rather than run here, so it runs after
            // higher-priority dispatcher work such as layout and rendering instead of editing
            // children during this change.
            Dispatcher.BeginInvoke(new Action(() => {
                SortItems();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Add and Remove are handled here without calling the base method; all other actions go to
        /// the base panel.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args) {
            var container = ItemsControl.GetItemsOwner(this);
            switch(args.Action) {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add: {
                    int updatedVisibility = this.Children.Count;
                    int startIndex = 0;
                    bool hasFoundStartIndex = false;
                    // An Add is processed only when there are no children yet or the first child
                    // is visible; otherwise the change is ignored.
                    if(updatedVisibility > startIndex) {
                        bool visible = this.Children[0].IsVisible;
                        if(visible) {
                            hasFoundStartIndex = true;
                        }
                    }
                    var children = InternalChildren.ToEnumerable().ToList();

                    var generator = ItemContainerGenerator;
                        
                    if(hasFoundStartIndex || this.Children.Count == 0) {
                        var position = generator.GeneratorPositionFromIndex(0);
                        // Same regeneration as in SortItems: every item index is visited, and only
                        // newly realized containers are prepared and inserted.
                        using(generator.StartAt(position, GeneratorDirection.Forward, true)) {
                            for(int i = 0; i < container.Items.Count; i++) {
                                bool cont;
                                var v = generator.GenerateNext(out cont) as UIElement;
                                if(cont) {
                                    generator.PrepareItemContainer(v);
                                    if(i >= children.Count) {
                                        AddInternalChild(v);
                                    } else {
                                        InsertInternalChild(i, v);
                                    }
                                }
                            }
                        }

                        // Remove extra rubbish
                        if(InternalChildren.Count > container.Items.Count) { 
                            int start = container.Items.Count; // old items might not be containers
                            int count = InternalChildren.Count; 
                            int items = container.Items.Count;

                            // Trims surplus children from the end back to the item count; for
                            // example, 7 children for 5 items removes indexes 6 and then 5. The
                            // generator entry is dropped only when the position maps to a known
                            // index, that is, Index is not -1.
                            for(int i = InternalChildren.Count - 1; i >= start; i--) {
                                var pos = generator.GeneratorPositionFromIndex(i);
                                if(pos.Index != -1) {
                                    generator.Remove(pos, 1);
                                }
                                RemoveInternalChildRange(i, 1);
                            }
                        }
                    }
                } break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove: {
                   // remove mapping for removed container
                    var children = InternalChildren.ToEnumerable().ToList();

                    // Iterates a snapshot so that removing from InternalChildren does not disturb
                    // the loop. Non-headered children and headerless ones always stay. A headered
                    // one stays only if its Header is the same object as one of the owner's
                    // remaining items.
                    foreach(var v in children) {
                        var hic = v as HeaderedItemsControl;
                        bool found = hic == null || !hic.HasHeader;
                        if(hic != null && hic.HasHeader) {
                            foreach(var i in container.Items) {
                                if(i == hic.Header) {
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if(!found) {
                            // The index is looked up again because earlier removals in this loop
                            // shift positions.
                            int i = InternalChildren.IndexOf(v);
                            RemoveInternalChildRange(i, 1);
                        }
                    }
                } break;
                default: {
                    base.OnItemsChanged(sender, args);
                } break;
            }
        }
    }
}
