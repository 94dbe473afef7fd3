/*
 * Renders one presentation slide of a document into a frozen bitmap. DrawSnapshot opens a
 * cancellable OperationContext, clears ContextRelatedProperty data and calls CreateSnapshotView.
 * That method resolves the slide's topic ids and flags topics shown or hidden through
 * ContextRelatedProperty. It then lays out a non-interactive MapVisual of the first top-level
 * topic's map, crops it with a ScrollViewer to bounds matched to the target aspect ratio, and
 * scales it into a Viewbox of the target size. The Viewbox is rendered to a RenderTargetBitmap,
 * which is raised through DrawingFinished and returned, after which the context data is cleared
 * again and a collection may be forced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MineTro;
using MineTro.Data;
using MineTro.Gui.View;
using MineTro.Utils;

namespace MineTro.Gui.Presentation
{
    public class SnapshotRender
    {
        private readonly MineTro.Data.PresentationSlide presentationSlide;
        private readonly Document document;

        public event EventHandler<GenericEventArgs<BitmapSource>> DrawingFinished;
        /// <summary>
        /// Target size of the snapshot; it is the Viewbox layout size and, divided by 0x60 and
        /// multiplied by dpiX/dpiY, the bitmap's pixel size.
        /// </summary>
        private Size size;
        private double dpiX;
        private double dpiY;

        public static double RecommendedSnapshotWidth { get; private set; }
        public static double RecommendedSnapshotHeight { get; private set; }
        public static Size RecommendedSnapshotSize { get; private set; }

        static SnapshotRender()
        {
            RecommendedSnapshotWidth = 600;
            // Keeps the primary screen's aspect ratio: on a 1920×1080 screen the height is 600 ×
            // 1080 / 1920 = 337.5.
            RecommendedSnapshotHeight = RecommendedSnapshotWidth * SystemParameters.PrimaryScreenHeight / SystemParameters.PrimaryScreenWidth;
            RecommendedSnapshotSize = new Size(RecommendedSnapshotWidth, RecommendedSnapshotHeight);
        }

        public MineTro.Data.PresentationSlide PresentationSlide
        {
            get { return presentationSlide; }
        }

        private bool cancelled;
        public bool IsCancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }

        public long Version { get; private set; }

        public bool RemoveTopicsNotInSlides { get; set; }

        public bool IncludeBackground { get; set; }

        public bool IsBackgroundBlack { get; set; }

        public SnapshotRender(Document document, MineTro.Data.PresentationSlide data, Size size, double dpiX, double dpiY, long version)
        {
            this.document = document;
            this.presentationSlide = data;
            Version = version;
            this.size = size;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            // Defaults: hide topics outside the slide, draw the map background, and use a
            // non-black background, which is only applied when the background is left out.
            RemoveTopicsNotInSlides = true;
            IncludeBackground = true;
            IsBackgroundBlack = false;
        }

        public BitmapSource DrawSnapshot()
        {
            try
            {
                // The context polls IsContextCancelled, so setting IsCancelled while drawing makes
                // the OperationContext.IsCancelled checks here and in CreateSnapshotView return
                // null instead of a bitmap.
                using (new OperationContext(IsContextCancelled))
                {
                    // The visibility flags set by CreateSnapshotView live in
                    // ContextRelatedProperty; clearing here and again in finally keeps flags from
                    // an earlier or failed snapshot out of this one and the next.
                    ContextRelatedProperty.ClearData();
                    var snapshot = CreateSnapshotView();
                    if (OperationContext.IsCancelled)
                        return null;
                    // Pixel size is the layout size divided by 0x60 (96) and multiplied by the
                    // DPI: a 600-wide snapshot at dpiX 96 gives 600 pixels, at 192 gives 1200, and
                    // the int cast below truncates fractions.
                    var scaledSize = new Size(size.Width / 0x60 * dpiX, size.Height / 0x60 * dpiY);
                    var renderTargetBitmap = new RenderTargetBitmap((int)scaledSize.Width, (int)scaledSize.Height, dpiX,
                        dpiY, PixelFormats.Pbgra32);
                    renderTargetBitmap.Render(snapshot);
                    // Freezing makes the bitmap read-only so event handlers and callers on other
                    // threads can use it.
                    renderTargetBitmap.Freeze();
                    this.DrawingFinished.RaiseEvent(this, new GenericEventArgs<BitmapSource>(renderTargetBitmap));
                    return renderTargetBitmap;
                }
            }
            finally
            {
                ContextRelatedProperty.ClearData();
                GarbageCollect();
            }
        }

        private static void GarbageCollect()
        {
            // A collection is forced only when the working set exceeds 419,430,400 bytes; smaller
            // footprints are left to the normal collector.
            var lastSize = Process.GetCurrentProcess().WorkingSet64;
            if (lastSize > 1024 * 1024 * 400) //400 Mb
            {
                GCHelper.ForceGC();
            }
        }

        public Viewbox CreateSnapshotView()
        {
            // Deferred query: each enumeration of visibleTopics re-resolves every id through
            // GetTopicNodeWithIdOrThrow, which throws when an id matches nothing.
            var visibleTopics = from topicNodeId in this.PresentationSlide.TopicNodeIds
                                select GetTopicNodeWithIdOrThrow(topicNodeId);
            // Keeps only the topmost slide topics, those with no ancestor also in the slide, so
            // each shown subtree is processed once from its highest node.
            var toTakeIn = visibleTopics.Where(it => it.ParentHierarchy.FirstOrDefault(p => visibleTopics.Contains(p)) == null);
            foreach (var toSnapshot in toTakeIn)
            {
                // Order matters: collapsed topics are hidden and the subtree shown first, then
                // SetVisibility hides unrelated siblings along the ancestry.
                HideCollapsedTopics(toSnapshot, PresentationSlide.CollapsedTopicIds);
                SetVisibility(toSnapshot, visibleTopics);
            }

            //Create Map Ghost
            var ghost = new MapVisual(toTakeIn.First().Map, false, false) { EnableUserInteraction = false };
            // The ghost's map comes from the first top-level topic, so First above throws
            // InvalidOperationException when the slide lists no topic ids.
            ghost.HorizontalAlignment = HorizontalAlignment.Left;
            ghost.VerticalAlignment = VerticalAlignment.Top;

            if (!IncludeBackground)
            {
                // Only when the background is left out are the black flag applied and the markers
                // collapsed and repositioned.
                ghost.ViewModel.RenderBackground = false;
                ghost.ViewModel.IsBlackBackground = this.IsBackgroundBlack;
                ghost.ViewModel.Root.CollapseMarkers();
                ghost.ViewModel.Root.PositionsAndAttractMarkers();
            }
            var ghostLayout = ghost;

            if (RemoveTopicsNotInSlides)
            {
                ghostLayout.RemoveTopicsWhichAreNotVisible(visibleTopics);
            }

            //Layout the Ghost with a lot of space : )
            var size = new Size(double.MaxValue, double.MaxValue);
            // Arranged in an unbounded rect so the map's layout is not limited by the snapshot
            // size.
            ghostLayout.Arrange(new Rect(size));

            //Centering the ghost and crop it to the right dimension
            if (OperationContext.IsCancelled)
                return null;
            var bounds = ghostLayout.GetBoundsOfVisibleTopics(visibleTopics);
            if (!bounds.IsEmpty)
            {
                // The shorter side grows around its centre to reach the target ratio: bounds
                // 400×100 for a 600×300 target have ratio 4 > 2, so height becomes 400 × 300 / 600
                // = 200 and Y moves up by 50.
                if (bounds.Width / bounds.Height > this.size.Width / this.size.Height)
                {
                    var newHeight = bounds.Width * this.size.Height / this.size.Width;
                    bounds.Y -= (newHeight - bounds.Height) / 2;
                    bounds.Height = newHeight;
                }
                else
                {
                    var newWith = bounds.Height * this.size.Width / this.size.Height;
                    bounds.X -= (newWith - bounds.Width) / 2;
                    bounds.Width = newWith;
                }
            }
            else
            {
                // With nothing visible the crop starts as an empty rect at the origin and only the
                // inflation below gives it size.
                bounds = new Rect(0, 0, 0, 0);
            }
            var increment = MapView.GetZoomSettings(this.PresentationSlide.ZoomSetting).Item1;
            // Inflate adds the zoom margin to each side, scaled by height/width vertically so the
            // ratio set above is kept: margin 20 on a 600×300 target adds 40 to the width and 20
            // to the height.
            bounds.Inflate(increment, increment * this.size.Height / this.size.Width);

            // The ScrollViewer, sized to the bounds with hidden bars, acts as a crop window over
            // the ghost, and the ScrollBy below positions that window.
            var sv = new ScrollViewer();
            sv.Content = ghostLayout;
            sv.Height = bounds.Height;
            sv.Width = bounds.Width;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            sv.HorizontalAlignment = HorizontalAlignment.Center;
            sv.VerticalAlignment = VerticalAlignment.Center;
            sv.Arrange(new Rect(bounds.Size));
            sv.UpdateLayout();

            sv.ScrollBy(new Vector(ghostLayout.DesiredSize.Width / 2, ghostLayout.DesiredSize.Height / 2) + bounds.TopLeft.ToVector());

            var snapshot = new Viewbox();
            snapshot.Child = sv;
            // Uniform stretch scales the crop window to the snapshot size; because the bounds
            // already have the target ratio, it fills the whole area.
            snapshot.Stretch = Stretch.Uniform;
            snapshot.Height = this.size.Height;
            snapshot.Width = this.size.Width;
            snapshot.Arrange(new Rect(new Size(this.size.Width, this.size.Height)));
            snapshot.UpdateLayout();
            return snapshot;
        }

        /// <summary>
        /// Hides the siblings along the ancestry of the node that lead to no visible topic and shows the ancestors.
        /// </summary>
        private void SetVisibility(TopicNode node, IEnumerable<TopicNode> visibles)
        {
            // The recursion climbs the ancestry and stops at the root, which has no parent.
            if (node.ParentTopicNode == null) return;
            foreach (var sibling in node.ParentTopicNode.SubTopics)
            {
                if (sibling == node)
                    continue;
                //Siblings that are shown or lead to a shown topic stay as they are...
                if (sibling.IsBoundary || visibles.Contains(sibling) || visibles.FirstOrDefault(it => it.ParentHierarchy.Contains(sibling)) != null)
                    continue;

                //...all others are hidden
                ContextRelatedProperty.SetValue<bool>(sibling.View, ResourceStrings.GetDecodedString(21589), false);
            }

            ContextRelatedProperty.SetValue<bool>(node.ParentTopicNode.View, ResourceStrings.GetDecodedString(21589), true);

            SetVisibility(node.ParentTopicNode, visibles);
        }

        private void HideCollapsedTopics(TopicNode node, string[] collapsedIds)
        {
            // Every collapsed id is hidden document-wide first; an id that resolves to nothing
            // throws through GetTopicNodeWithIdOrThrow.
            foreach (var id in collapsedIds)
            {
                var collapsed = GetTopicNodeWithIdOrThrow(id);
                ContextRelatedProperty.SetValue<bool>(collapsed.View, ResourceStrings.GetDecodedString(21589), false);
            }
            // Then the node's subtree is flagged visible, but a collapsed node keeps its hidden
            // flag and its descendants are not visited.
            CurrentVisibleTopic(node, collapsedIds);
        }

        private TopicNode GetTopicNodeWithIdOrThrow(string id)
        {
            // Maps are searched in document order, topic nodes before link lines, and the first
            // match wins; an id found nowhere throws ApplicationException with the id appended to
            // the message.
            foreach (var map in document.Maps)
            {
                var node = map.GetTopicNodeWithIdOrDefault(id);
                if (node != null)
                {
                    return node;
                }
                if (map.LinkLines != null)
                {
                    node = map.LinkLines.FirstOrDefault(it => it.Id == id);
                    if (node != null)
                    {
                        return node;
                    }
                }
            }
            throw new ApplicationException(ResourceStrings.GetDecodedString(21568) + id);
        }

        private void CurrentVisibleTopic(TopicNode node, string[] collapsedIds)
        {
            // Pre-order walk: a collapsed node is neither flagged nor descended into.
            if (collapsedIds.Contains(node.Id)) return;
            ContextRelatedProperty.SetValue<bool>(node.View, ResourceStrings.GetDecodedString(21589), true);
            foreach (var p in node.SubTopics)
            {
                CurrentVisibleTopic(p, collapsedIds);
            }
        }

        private bool IsContextCancelled()
        {
            // Handed to OperationContext as its cancellation check, so IsCancelled is read at each
            // check rather than captured once.
            return IsCancelled;
        }
    }
}
