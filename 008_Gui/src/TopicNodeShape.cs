/*
 * Lays out the parts of a topic node (images, icons, text, panels, expander) in local coordinates,
 * derives its bounding rectangles and hit-test polygons, and turns resize drags into sizes and
 * paddings stored in Model.View.TopicShapeLayout. CalculateGeometry is the entry point: it sizes
 * and places the content parts, measures the main content rectangle, asks the subclass for the
 * outline and polygons, then adds rectangles for the panels and the expander. The resize methods
 * do not move parts themselves; they write layout values that the next geometry pass reads. Every
 * entry point wraps its writes between SuspendChangeEvent and a finally that resumes or cancels
 * change events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Gui.ViewModel.Shapes;

/// <summary>
/// Base for topic shapes whose subclasses supply only the outline through CalculateShapeGeometry;
/// part placement, rectangles and resize handling live here and work on the shared Parts
/// dictionary.
/// </summary>
abstract class TopicNodeShape : ShapeBase
{
    #region Static Fields

    #region Layout Settings

    /// <summary>
    /// Only the horizontal values are non-zero: Left is the starting x of the content row and Right
    /// is added to the main content width.
    /// </summary>
    static readonly Thickness MIN_GEOMETRY_MARGIN = new Thickness(3, 0, 3, 0);

    /// <summary>
    /// Left-to-right order of the single content row; the row height is the tallest of these parts,
    /// while the top and bottom images sit above and below the row.
    /// </summary>
    static readonly PartsEnum[] CONTENT_PART_ORDER = new[] {
        PartsEnum.CheckBox,
        PartsEnum.PriorityIcon,
        PartsEnum.PercentageCompleteIcon,
        PartsEnum.SeparateLine,
        PartsEnum.Adornments,
        PartsEnum.LeftImage,
        PartsEnum.OutlineNumber,
        PartsEnum.Text,
        PartsEnum.RightImage,
        PartsEnum.PluginIndicators,
        };
    /// <summary>
    /// Parts whose rectangles make up the main content rectangle; panels and the expander are
    /// absent, so they can extend outside it.
    /// </summary>
    public static PartsEnum[] AllParts = new[] {
        PartsEnum.TopImage,
        PartsEnum.CheckBox,
        PartsEnum.PriorityIcon,
        PartsEnum.PercentageCompleteIcon,
        PartsEnum.SeparateLine,
        PartsEnum.Adornments,
        PartsEnum.LeftImage,
        PartsEnum.OutlineNumber,
        PartsEnum.Text,
        PartsEnum.RightImage,
        PartsEnum.PluginIndicators,
        PartsEnum.BottomImage
 };
    /// <summary>
    /// For a sub topic these parts are aligned to the bottom of the text row instead of centred in
    /// it.
    /// </summary>
    static readonly PartsEnum[] CONTENT_PART_ORDER_HORIZONTAL = new[] {
        PartsEnum.CheckBox,
        PartsEnum.PriorityIcon,
        PartsEnum.PercentageCompleteIcon,
        PartsEnum.SeparateLine,
        PartsEnum.Adornments,
        PartsEnum.PluginIndicators,
    };

    static readonly PartsEnum[] CONTENT_PART_ORDER_VERTICAL = new[] {
        PartsEnum.LeftImage,
        PartsEnum.RightImage,
        PartsEnum.Text
    };
    static readonly PartsEnum[] CONTENT_PART_ORDER_VERTICAL2 = new[] {
        PartsEnum.TopImage,
        PartsEnum.BottomImage,
        PartsEnum.Text
    };

    #endregion

    #endregion

    /// <summary>
    /// Set once in the constructor; it switches the CONTENT_PART_ORDER_HORIZONTAL parts to bottom
    /// alignment.
    /// </summary>
    bool m_IsSubTopic;

    /// <summary>
    /// Called after MainContentRect has been set, so implementations can build the outline from it;
    /// the returned geometry is frozen afterwards.
    /// </summary>
    protected abstract void CalculateShapeGeometry(out System.Windows.Media.Geometry geometry, out IEnumerable<Polygon> polygons);

    public TopicNodeShape(TopicNode node, FlowDirection flow, bool atBottomLine, bool isSubTopic = false)
        : base(node, flow, atBottomLine)
    {
        m_IsSubTopic = isSubTopic;
    }

    /// <summary>
    /// Runs in two phases: sizing with change events suspended, then positioning every part
    /// relative to the top-left of the content.
    /// </summary>
    void calculateContentGeometry()
    {
        // Image parts get their main-content heights before any of them is sized to content.
        OnHeightConvergenced();
        var imageHeight = 0.0d;
        var textRowHeight = 0.0;
        var bottomImageheight = 0.0;
        var preferWidth = 0.0;
        try
        {
            SuspendChangeEvent();

            #region size

            // Top and bottom images are sized first because their heights push the text row and
            // the bottom image downwards.
            if (Parts.ContainsKey(PartsEnum.TopImage))
            {
                ((IImageNodePart)Parts[PartsEnum.TopImage]).SizeToContent();
                imageHeight = Parts[PartsEnum.TopImage].Size.Height;
            }
            if (Parts.ContainsKey(PartsEnum.BottomImage))
            {
                ((IImageNodePart)Parts[PartsEnum.BottomImage]).SizeToContent();
                bottomImageheight = Parts[PartsEnum.BottomImage].Size.Height;
            }

            // First pass measures every row part and keeps the tallest; e.g. a 16-high checkbox
            // and 40-high text give textRowHeight 40.
            foreach (var part in CONTENT_PART_ORDER)
            {
                if (Parts.ContainsKey(part))
                {
                    if (Parts[part] is IImageNodePart)
                        ((IImageNodePart)Parts[part]).SizeToContent();

                    if (Parts[part] is NMRichTextModel) ((NMRichTextModel)Parts[part]).RecalculateSize();

                    textRowHeight = Math.Max(textRowHeight, Parts[part].Size.Height);
                }
            }

            // A separate pass is needed because the final row height is only known after all parts
            // are measured; images and text are then stretched or capped to it.
            foreach (var part in CONTENT_PART_ORDER)
            {
                if (Parts.ContainsKey(part))
                {
                    var partInstance = Parts[part];
                    if (partInstance is IImageNodePart) ((IImageNodePart)partInstance).SetMainContentHeight(textRowHeight);
                    if (partInstance is NMRichTextModel) ((NMRichTextModel)partInstance).SetMaxHeight(textRowHeight);
                }
            }

            // When no text width is fixed (NaN) the text column is made at least as wide as the
            // wider of the top and bottom images; otherwise preferWidth starts at 0.
            if (double.IsNaN(Model.View.TopicShapeLayout.TextWidth))
            {
                var imageWidth = Parts.ContainsKey(PartsEnum.BottomImage) ? Parts[PartsEnum.BottomImage].Size.Width : 0.0;
                imageWidth = Math.Max(imageWidth, Parts.ContainsKey(PartsEnum.TopImage) ? Parts[PartsEnum.TopImage].Size.Width : 0.0);

                preferWidth = Math.Max(imageWidth, preferWidth);
            }
            #endregion
        }
        finally
        {
            CancelChangeEvent();
        }
        #region layout
        // offsetX advances left to right as each present part is placed.
        var offsetX = MIN_GEOMETRY_MARGIN.Left;
        var offsetY = 0.0d;
        foreach (var part in CONTENT_PART_ORDER)
        {
            // offsetY holds an x coordinate: where the outline-number-plus-text column starts,
            // used later to centre the top and bottom images over that column.
            if (part == PartsEnum.OutlineNumber)
            {
                offsetY = offsetX;
            }

            if (Parts.ContainsKey(part))
            {
                // y is the top margin plus the top image height plus the spare row height (all of
                // it, or half of it when centred); e.g. imageHeight 30, row 40, part 16 gives 54
                // bottom-aligned or 42 centred.
                if (Array.IndexOf(CONTENT_PART_ORDER_HORIZONTAL, part) >= 0 && m_IsSubTopic)
                    Parts[part].Location = new Point(offsetX, MIN_GEOMETRY_MARGIN.Top + imageHeight + (textRowHeight - Parts[part].Size.Height));
                else
                    Parts[part].Location = new Point(offsetX, MIN_GEOMETRY_MARGIN.Top + imageHeight + (textRowHeight - Parts[part].Size.Height) / 2);

                // The text advances offsetX so that number plus text fill preferWidth; e.g.
                // preferWidth 120, number 20, text 60 advances by 100, while text 110 raises
                // preferWidth to 130 and advances by 110.
                if (part == PartsEnum.Text)
                {

                    var numberWidth = Parts.ContainsKey(PartsEnum.OutlineNumber) ? Parts[PartsEnum.OutlineNumber].Size.Width : 0;

                    if (Parts[PartsEnum.Text].Size.Width + numberWidth >= preferWidth)
                    {
                        preferWidth = Parts[PartsEnum.Text].Size.Width + numberWidth;
                        offsetX += Parts[PartsEnum.Text].Size.Width;
                    }
                    else
                    {
                        offsetX += preferWidth - numberWidth;
                    }
                }
                else
                {
                    offsetX += Parts[part].Size.Width;
                }

            }
        }

        // Top and bottom images are given the final column width and centred over the
        // number-and-text column starting at offsetY.
        if (Parts.ContainsKey(PartsEnum.TopImage))
        {
            ((IImageNodePart)Parts[PartsEnum.TopImage]).SetWidth(preferWidth);
            Parts[PartsEnum.TopImage].Location = new Point(offsetY + (preferWidth - Parts[PartsEnum.TopImage].Size.Width) / 2, MIN_GEOMETRY_MARGIN.Top);
        }
        if (Parts.ContainsKey(PartsEnum.BottomImage))
        {
            ((IImageNodePart)Parts[PartsEnum.BottomImage]).SetWidth(preferWidth);
            // The bottom image sits directly under the text row.
            Parts[PartsEnum.BottomImage].Location = new Point(offsetY + (preferWidth - Parts[PartsEnum.BottomImage].Size.Width) / 2, MIN_GEOMETRY_MARGIN.Top + imageHeight + textRowHeight);
        }

        // Measured here so the indicator panel below can be centred on the content width.
        Rect mainContentRect = calculateMainContentRect();

        if (Parts.ContainsKey(PartsEnum.TopPlugInPanels))
        {
            // Top plug-in panels are placed entirely above the origin, with a negative y equal to
            // their height.
            Parts[PartsEnum.TopPlugInPanels].Location = new Point(0, -Parts[PartsEnum.TopPlugInPanels].Size.Height);
        }

        // Running y for stacking panels under the content: margin, top image, text row and bottom
        // image.
        var lastContentChildOffsetY = imageHeight + textRowHeight + bottomImageheight + MIN_GEOMETRY_MARGIN.Top;

        if (Parts.ContainsKey(PartsEnum.PluginIndicatorPanel))
        {
            var part = Parts[PartsEnum.PluginIndicatorPanel];
            var w = part.Size.Width;
            var h = part.Size.Height;
            // Centred horizontally on the main content width, then the next panels go below it.
            var locationX = mainContentRect.Width / 2 - w / 2;
            part.Location = new Point(locationX, lastContentChildOffsetY);
            lastContentChildOffsetY += h;
        }

        // With both present, if their combined width exceeds the row width they are centred as a
        // pair; e.g. row 100, widths 80 and 60 give x -20 and 60. Otherwise panels start at 0 and
        // action items are right-aligned to the row.
        if (Parts.ContainsKey(PartsEnum.BottomPlugPanels) && Parts.ContainsKey(PartsEnum.ActionItems))
        {
            var width = Parts[PartsEnum.BottomPlugPanels].Size.Width + Parts[PartsEnum.ActionItems].Size.Width;
            if (width > offsetX)
            {
                Parts[PartsEnum.BottomPlugPanels].Location = new Point(-(width - offsetX) / 2, lastContentChildOffsetY);
                Parts[PartsEnum.ActionItems].Location = new Point(Parts[PartsEnum.BottomPlugPanels].Location.X + Parts[PartsEnum.BottomPlugPanels].Size.Width, lastContentChildOffsetY);
            }
            else
            {
                Parts[PartsEnum.BottomPlugPanels].Location = new Point(0, lastContentChildOffsetY);
                Parts[PartsEnum.ActionItems].Location = new Point(offsetX - Parts[PartsEnum.ActionItems].Size.Width, lastContentChildOffsetY);
            }
        }
        else
        {
            if (Parts.ContainsKey(PartsEnum.BottomPlugPanels))
            {
                Parts[PartsEnum.BottomPlugPanels].Location = new Point(0, lastContentChildOffsetY);
            }

            if (Parts.ContainsKey(PartsEnum.ActionItems))
            {
                Parts[PartsEnum.ActionItems].Location = new Point(offsetX - Parts[PartsEnum.ActionItems].Size.Width, lastContentChildOffsetY);
            }
        }
        #endregion
    }

    /// <summary>
    /// Without a text part nothing is updated; otherwise each present image part receives
    /// GetTextSizeForImage for its side, and each of those parts is cast to IImageNodePart.
    /// </summary>
    void OnHeightConvergenced()
    {
        if (!Parts.ContainsKey(PartsEnum.Text)) return;
        SuspendChangeEvent();
        try
        {
            var images = new PartsEnum[] {
            PartsEnum.LeftImage, 
            PartsEnum.RightImage, 
            PartsEnum.TopImage, 
            PartsEnum.BottomImage };

            foreach (var image in images)
                if (Parts.ContainsKey(image))
                    ((IImageNodePart)Parts[image]).m_Matrics4Printing_MainContentHeight = GetTextSizeForImage(image);
        }
        finally
        {
            CancelChangeEvent();
        }
    }
    /// <summary>
    /// Cached through IsGeometryValid, so callers must clear that flag for a new pass. The order
    /// matters: content placement, MainContentRect, subclass outline and hit-test polygons,
    /// expander placement, then extra polygons, so every rectangle uses the locations just
    /// computed.
    /// </summary>
    internal override void CalculateGeometry()
    {
        if (IsGeometryValid) return;

        calculateContentGeometry();
        IsGeometryValid = true;
        var mainContentRect = calculateMainContentRect();
        MainContentRect = mainContentRect;

        CalculateShapeGeometry(out var geometry, out var polygons);

        SetHitTestPolygons(polygons);
        Geometry = geometry;

        CalculateGeometryExtra();
        // If the subclass returned no polygons, Polygons is not reassigned here and VisualRect is
        // built from whatever it already holds.
        if (HitTestPolygons != null)
        {
            Polygons = HitTestPolygons.Union(GetExtraPolygons()).ToArray();
        }
        VisualRect = calculateVisualRect(Polygons);
        // Freezing makes the geometry read-only, so a later pass must assign a new geometry.
        Geometry.Freeze();

    }

    /// <summary>
    /// Places the expander against the connection point for the layout orientation so it sits
    /// outside the shape; e.g. point (200,50) with a 10x10 expander and Left orientation gives
    /// (190,45).
    /// </summary>
    void CalculateGeometryExtra()
    {
        if (!Parts.ContainsKey(PartsEnum.Expander)) return;

        var orientation = Model.View.AxisLayoutSettings.Orientation;
        var point = GetConnectionPoint(GetConnectionIDFromLayoutOrientation(orientation));
        var p = Parts[PartsEnum.Expander];
        switch (orientation)
        {
            case MineTro.Data.AxisLayoutSettings.LayoutOrientation.Right:
                point.Y -= p.Size.Height / 2;

                break;
            case MineTro.Data.AxisLayoutSettings.LayoutOrientation.Down:
                point.X -= p.Size.Width/2;
                break;
            case MineTro.Data.AxisLayoutSettings.LayoutOrientation.Left:
                point.X -= p.Size.Width;
                point.Y -= p.Size.Height / 2;
                break;
            case MineTro.Data.AxisLayoutSettings.LayoutOrientation.Up:
                point.X -= p.Size.Width / 2;
                point.Y -= p.Size.Height;
                break;
        }
        p.Location = point;
    }

    /// <summary>
    /// Also refreshes HitTestRect from the same polygons, so the two always agree.
    /// </summary>
    protected void SetHitTestPolygons(IEnumerable<Polygon> hitTestPolygons)
    {
        HitTestPolygons = hitTestPolygons;

        HitTestRect = calculateVisualRect(HitTestPolygons);
    }

    /// <summary>
    /// Union of the polygon bounds; null or empty input yields Rect.Empty.
    /// </summary>
    Rect calculateVisualRect(IEnumerable<Polygon> polygons)
    {
        Rect rect = Rect.Empty;
        if (polygons != null)
        {
            foreach (var polygon in polygons) rect.Union(polygon.GetBounds());
        }
        return rect;
    }

    /// <summary>
    /// Builds axis-aligned rectangles for the panels and expander that are present; the expander
    /// rectangle is pinned through PolygonArranger.
    /// </summary>
    IEnumerable<Polygon> GetExtraPolygons()
    {
        var polygons = new List<Polygon>();
        var ids = new[] { PartsEnum.TopPlugInPanels, PartsEnum.BottomPlugPanels, PartsEnum.ActionItems, PartsEnum.PluginIndicatorPanel, PartsEnum.Expander };
        foreach (var id in ids)
        {
            if (Parts.ContainsKey(id))
            {
                var part = Parts[id];
                var polygon = new Polygon(new[]
                {
                    part.Location, new Point(part.Location.X + part.Size.Width, part.Location.Y),
                    new Point(part.Location.X+part.Size.Width, part.Location.Y+part.Size.Height),
                    new Point(part.Location.X,part.Location.Y+part.Size.Height)

                });

                if (id == PartsEnum.Expander) PolygonArranger.SetPinned(polygon, true);
                polygons.Add(polygon);
            }
        }
        return polygons;
    }

    /// <summary>
    /// Starting from a zero-size rect at the origin means the result always contains (0,0) even
    /// when no part is present; the right and bottom margins are then added to the union.
    /// </summary>
    Rect calculateMainContentRect()
    {
        double x = 0, y = 0, w = 0, h = 0;
        Rect mainContentRect = new Rect(x, y, w, h);

        #region evaluation
        PartsEnum[] registeredParts = AllParts;


        foreach (var key in registeredParts)
        {
            if (Parts.ContainsKey(key))
            {
                var p = Parts[key];
                var rect = new Rect(p.Location, p.Size);
                mainContentRect = Rect.Union(mainContentRect, rect);
            }
        }

        mainContentRect.Width += MIN_GEOMETRY_MARGIN.Right;
        mainContentRect.Height += MIN_GEOMETRY_MARGIN.Bottom;
        return mainContentRect;


        #endregion
    }

    /// <summary>
    /// Only a changed dimension is redistributed, and the suspended change is reported only when at
    /// least one dimension differs.
    /// </summary>
    internal void UpdateForSizeChange(Size oldSize, Size newSize)
    {
        var isWidthChanged = oldSize.Width != newSize.Width;
        var isHeightChanged = oldSize.Height != newSize.Height;
        try
        {
            SuspendChangeEvent();
            if (isWidthChanged) SetGeoWidth(oldSize.Width, newSize.Width);
            if (isHeightChanged) SetGeoHeight(oldSize.Height, newSize.Height);
            if (isHeightChanged || isWidthChanged)
                NotifyChangedDuringSuspend();

        }
        finally
        {
            ResumeChangeEvent();
        }
    }

    /// <summary>
    /// Spreads a new width over the text and the left and right images in proportion to their
    /// current widths, keeping all other row parts fixed. E.g. MainContentRect width 200, text 100,
    /// left image 50 with no padding: total 150, fixed 50; newWidth 260 gives ratio 1.4, so text
    /// 140 and image 70.
    /// </summary>
    private void SetGeoWidth(double oldWidth, double newWidth)
    {
        var richTextModel = Parts.ContainsKey(PartsEnum.Text) ? Parts[PartsEnum.Text] as NMRichTextModel : null;
        var leftImageModel = Parts.ContainsKey(PartsEnum.LeftImage) ? Parts[PartsEnum.LeftImage] as IImageNodePart : null;
        var rightImageModel = Parts.ContainsKey(PartsEnum.RightImage) ? Parts[PartsEnum.RightImage] as IImageNodePart : null;
        // True when the shape is being made narrower.
        var isAbsorbChanged = oldWidth > newWidth;
        // Projected text width after scaling by newWidth / oldWidth, used to test the text against
        // its limits.
        var distanceChanged = richTextModel == null ? 0.0 : richTextModel.Size.Width * newWidth / oldWidth;
        // When shrinking, the test is made on the projected width rather than the current one.
        var isOriginalRichTestNotits_RichTextMihWidth = richTextModel != null && richTextModel.Size.Width < richTextModel.MaxPossibleWidth;
        if (isAbsorbChanged && richTextModel != null)
            isOriginalRichTestNotits_RichTextMihWidth = distanceChanged < richTextModel.MaxPossibleWidth;
        var hasImage = Parts.ContainsKey(PartsEnum.BottomImage) || Parts.ContainsKey(PartsEnum.TopImage);
        // A side image takes part when growing, or when shrinking and its width without padding is
        // still above its layout minimum.
        var treatAsLeftImageComponent = leftImageModel != null && (!isAbsorbChanged || (leftImageModel.Size.Width - PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.LeftImage.Padding)) > leftImageModel.GetLayoutMinWidth());
        var treatAsRightImageComponent = rightImageModel != null && (!isAbsorbChanged || (rightImageModel.Size.Width - PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.RightImage.Padding)) > rightImageModel.GetLayoutMinWidth());

        // Text is left out only when it is at its maximum or shrinking while a side image takes
        // part and no top or bottom image exists.
        var drawRichTextClingly =
        richTextModel != null
        && (!((!isOriginalRichTestNotits_RichTextMihWidth || isAbsorbChanged) && (treatAsLeftImageComponent || treatAsRightImageComponent)) || hasImage);
        var richTextMinWidth = richTextModel == null ? 0 : (richTextModel).GetMinTextWidth();
        // When shrinking would take the text to its minimum width or below, the text no longer
        // absorbs the change.
        if (distanceChanged <= richTextMinWidth)
        {
            if (isAbsorbChanged) drawRichTextClingly = false;
        }

        var totalWidth = 0.0;
        if (drawRichTextClingly)
        {
            totalWidth += richTextModel.Size.Width;
            // With text taking part and no top or bottom image, the text alone absorbs the width
            // change.
            if (!hasImage)
            {
                treatAsLeftImageComponent = false;
                treatAsRightImageComponent = false;
            }
        }

        totalWidth += treatAsLeftImageComponent ? Parts[PartsEnum.LeftImage].Size.Width - PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.LeftImage.Padding) : 0;
        totalWidth += treatAsRightImageComponent ? Parts[PartsEnum.RightImage].Size.Width - PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.RightImage.Padding) : 0;

        // With nothing to scale, the requested width is stored directly as the text width.
        if (totalWidth == 0.0)
        {
            Model.View.TopicShapeLayout.TextWidth = newWidth;
            return;
        }

        // subtraction is the width left for the scaled parts once the fixed parts are kept; ratio
        // is how much each scaled part grows or shrinks.
        var subtraction = newWidth - (MainContentRect.Width - totalWidth);
        var ratio = subtraction / totalWidth;

        if (treatAsLeftImageComponent) Model.View.TopicShapeLayout.LeftImage.Width = Math.Max(leftImageModel.GetLayoutMinWidth(), ratio * (Parts[PartsEnum.LeftImage].Size.Width - PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.LeftImage.Padding)));
        if (drawRichTextClingly) Model.View.TopicShapeLayout.TextWidth = Math.Max(ratio * richTextModel.Size.Width, richTextModel.GetMinTextWidth());
        if (treatAsRightImageComponent) Model.View.TopicShapeLayout.RightImage.Width = Math.Max(rightImageModel.GetLayoutMinWidth(), ratio * (Parts[PartsEnum.RightImage].Size.Width - PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.RightImage.Padding)));
    }

    /// <summary>
    /// Spreads a new height in proportion over the top image, bottom image and, where it counts as
    /// main content, the text. E.g. height 100, top image 40, text 30, bottom image 30, no side
    /// images: the text is fixed, total 70, newHeight 170 gives ratio 2, so images 80 and 60.
    /// </summary>
    private void SetGeoHeight(double oldHeight, double newHeight)
    {
        var topImageModel = Parts.ContainsKey(PartsEnum.TopImage) ? Parts[PartsEnum.TopImage] as IImageNodePart : null;
        var bottomImageModel = Parts.ContainsKey(PartsEnum.BottomImage) ? Parts[PartsEnum.BottomImage] as IImageNodePart : null;
        // The text row scales only when there are no top or bottom images or a side image exists;
        // otherwise only the top and bottom images change.
        var treatAsMainContentChanged = (!Parts.ContainsKey(PartsEnum.TopImage) && !Parts.ContainsKey(PartsEnum.BottomImage)) || Parts.ContainsKey(PartsEnum.LeftImage) || Parts.ContainsKey(PartsEnum.RightImage);
        var totalHeight = MainContentRect.Height;
        if (!treatAsMainContentChanged) if (Parts.ContainsKey(PartsEnum.Text)) totalHeight -= Parts[PartsEnum.Text].Size.Height;
        if (Parts.ContainsKey(PartsEnum.TopImage))
            totalHeight -= PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.TopImage.Padding);
        if (Parts.ContainsKey(PartsEnum.BottomImage))
            totalHeight -= PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.BottomImage.Padding);

        var subtraction = newHeight - (MainContentRect.Height - totalHeight);
        var ratio = subtraction / totalHeight;
        if (Parts.ContainsKey(PartsEnum.TopImage)) Model.View.TopicShapeLayout.TopImage.Height = Math.Max(topImageModel.GetLayoutMinHeight(), ratio * (Parts[PartsEnum.TopImage].Size.Height - PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.TopImage.Padding)));

        if (Parts.ContainsKey(PartsEnum.Text) && treatAsMainContentChanged)
        {
            var richText = Parts[PartsEnum.Text] as NMRichTextModel;
            Model.View.TopicShapeLayout.PreferTextHeight = ratio * richText.Size.Height;
        }

        if (Parts.ContainsKey(PartsEnum.BottomImage)) Model.View.TopicShapeLayout.BottomImage.Height = Math.Max(bottomImageModel.GetLayoutMinHeight(), ratio * (Parts[PartsEnum.BottomImage].Size.Height - PartDoubleValuePaddingToZero(Model.View.TopicShapeLayout.BottomImage.Padding)));
    }

    /// <summary>
    /// NaN marks an unset padding and counts as 0 in every size calculation here.
    /// </summary>
    private double PartDoubleValuePaddingToZero(double value)
    {
        if (Double.IsNaN(value)) return 0;
        return value;
    }
    #region padding and lock text width and lock text height

    /// <summary>
    /// Maps an image part to its ImageLayout; any other part throws, which the shift and resize
    /// methods rely on for non-image parts.
    /// </summary>
    ImageLayout GetImageLayoutFromPart_ElsePosibleCauseException(PartsEnum image)
    {
        switch (image)
        {
            case PartsEnum.LeftImage:
                return Model.View.TopicShapeLayout.LeftImage;
            case PartsEnum.TopImage:
                return Model.View.TopicShapeLayout.TopImage;
            case PartsEnum.RightImage:
                return Model.View.TopicShapeLayout.RightImage;
            case PartsEnum.BottomImage:
                return Model.View.TopicShapeLayout.BottomImage;
            default:
                throw new Exception(ResourceStrings.GetDecodedString(32495)+image);
        }
    }
    /// <summary>
    /// Moves delta of height from rightTextContent to image: the first grows by delta and the
    /// second shrinks by it. Every limit is checked before anything is written, so either both
    /// change or neither does.
    /// </summary>
    internal void ShiftPartHeights(PartsEnum image, PartsEnum rightTextContent, double delta)
    {

        try
        {
            SuspendChangeEvent();
            if (Parts[image] is IImageNodePart && !((IImageNodePart)Parts[image]).CanChangeHeight(delta)) return;
            // Text parts may not go below the minimum row height derived from the text and side
            // images.
            if (Parts[image] is NMRichTextModel && (Parts[image].Size.Height + delta) < GetMinTextRowHeight_v()) return;
            if (Parts[rightTextContent] is IImageNodePart && !((IImageNodePart)Parts[rightTextContent]).CanChangeHeight(-delta)) return;
            if (Parts[rightTextContent] is NMRichTextModel && (Parts[rightTextContent].Size.Height - delta) < GetMinTextRowHeight_v()) return;
            if (Parts[image] is IImageNodePart)
            {
                var imageLayout = GetImageLayoutFromPart_ElsePosibleCauseException(image);
                var imageInstance = ((IImageNodePart)Parts[image]);
                // Stored image heights exclude padding, so the padding is taken off the current
                // size.
                imageLayout.Height = (Parts[image].Size.Height - imageInstance.GetPadding() + delta);
            }
            if (Parts[image] is NMRichTextModel)
            {
                Model.View.TopicShapeLayout.PreferTextHeight = (Parts[image].Size.Height + delta);
            }
            if (Parts[rightTextContent] is IImageNodePart)
            {
                var imageLayout = GetImageLayoutFromPart_ElsePosibleCauseException(rightTextContent);
                var imageInstance = ((IImageNodePart)Parts[rightTextContent]);
                imageLayout.Height = (Parts[rightTextContent].Size.Height - imageInstance.GetPadding() - delta);
            }
            if (Parts[rightTextContent] is NMRichTextModel)
            {
                // An existing preferred text height is reduced by delta; only when it is unset is
                // the current text height used as the base.
                if (Double.IsNaN(Model.View.TopicShapeLayout.PreferTextHeight))
                {
                    Model.View.TopicShapeLayout.PreferTextHeight = Parts[rightTextContent].Size.Height - delta;
                }
                else
                {
                    Model.View.TopicShapeLayout.PreferTextHeight = Model.View.TopicShapeLayout.PreferTextHeight - delta;
                }
            }
        }
        finally
        {
            ResumeChangeEvent();
        }
    }

    /// <summary>
    /// The largest of the text minimum height and the side images' layout minimum heights; any
    /// present part that is not text is used as an IImageNodePart.
    /// </summary>
    double GetMinTextRowHeight_v()
    {
        var min = 0.0;

        foreach (var part in new[] { PartsEnum.LeftImage, PartsEnum.RightImage, PartsEnum.Text })
        {
            if (Parts.ContainsKey(part))
            {
                if (Parts[part] is NMRichTextModel)
                    min = Math.Max(min, ((NMRichTextModel)Parts[part]).TextMinHeight);
                else
                    min = Math.Max(min, (Parts[part] as IImageNodePart).GetLayoutMinHeight());
            }

        }
        return min;
    }

    /// <summary>
    /// Width counterpart of ShiftPartHeights: image gains delta, rightTextContent loses it, and all
    /// limits are checked before writing.
    /// </summary>
    internal void ShiftPartWidths(PartsEnum image, PartsEnum rightTextContent, double delta)
    {

        try
        {
            SuspendChangeEvent();
            if (Parts[image] is IImageNodePart)
            {
                // Looking up the layout here also makes a non-image part throw before any width is
                // changed.
                var imageLayout = GetImageLayoutFromPart_ElsePosibleCauseException(image);
                var imageInstance = ((IImageNodePart)Parts[image]);
                if (!imageInstance.CanChangeWidth(delta)) return;
            }
            if (Parts[image] is NMRichTextModel && (Parts[image].Size.Width + delta) < (Parts[image] as NMRichTextModel).GetMinTextWidth()) return;
            if (Parts[rightTextContent] is IImageNodePart)
            {
                var imageLayout = GetImageLayoutFromPart_ElsePosibleCauseException(rightTextContent);
                var imageInstance = ((IImageNodePart)Parts[rightTextContent]);
                if (!imageInstance.CanChangeWidth(-delta)) return;
            }
            if (Parts[rightTextContent] is NMRichTextModel && Parts[rightTextContent].Size.Width - delta < (Parts[rightTextContent] as NMRichTextModel).GetMinTextWidth()) return;
            if (Parts[image] is IImageNodePart)
            {
                var imageLayout = GetImageLayoutFromPart_ElsePosibleCauseException(image);
                var imageInstance = ((IImageNodePart)Parts[image]);
                imageLayout.Width = (Parts[image].Size.Width - imageInstance.GetPadding() + delta);
            }
            if (Parts[image] is NMRichTextModel)
            {
                Model.View.TopicShapeLayout.TextWidth = (Parts[image].Size.Width + delta);
            }
            if (Parts[rightTextContent] is IImageNodePart)
            {
                var imageLayout = GetImageLayoutFromPart_ElsePosibleCauseException(rightTextContent);
                var imageInstance = ((IImageNodePart)Parts[rightTextContent]);
                imageLayout.Width = (Parts[rightTextContent].Size.Width - imageInstance.GetPadding() - delta);
            }
            if (Parts[rightTextContent] is NMRichTextModel)
            {
                Model.View.TopicShapeLayout.TextWidth = (Parts[rightTextContent].Size.Width - delta);
            }
        }
        finally
        {
            ResumeChangeEvent();
        }
    }

    /// <summary>
    /// Trades image height for padding: the height drops by delta and the padding grows by it, so
    /// the part's total height stays the same. delta is first capped so the hard layout height
    /// stays at or above its minimum.
    /// </summary>
    internal void ResizeImageVertically(PartsEnum image, double delta)
    {

        try
        {
            SuspendChangeEvent();
            var imageInstance = (Parts[image] as IImageNodePart);
            var imageLayout = GetImageLayoutFromPart_ElsePosibleCauseException(image);
            var hardLayoutSize = imageInstance.HardLayoutSize;
            if (hardLayoutSize.Height - delta < imageInstance.GetLayoutMinHeight()) delta = hardLayoutSize.Height - imageInstance.GetLayoutMinHeight();
            if (Double.IsNaN(imageLayout.Padding))
            {
                // With no padding set, only a positive delta, which creates padding, is accepted.
                if (delta <= 0) return;
            }
            else
            {
                // Padding cannot go negative; e.g. padding 10 and delta -15 becomes delta -10,
                // leaving padding 0 and the height 10 larger.
                if ((imageLayout.Padding + delta) < 0)
                {
                    if (imageLayout.Padding == 0) return;
                    else delta = -imageLayout.Padding;
                }
            }
            imageLayout.Height = (Parts[image].Size.Height - PartDoubleValuePaddingToZero(imageLayout.Padding) - delta);
            imageLayout.Padding = (PartDoubleValuePaddingToZero(imageLayout.Padding) + delta);
        }
        finally
        {
            ResumeChangeEvent();
        }
    }

    /// <summary>
    /// Same trade as ResizeImageVertically, applied to width and padding, with the same NaN and
    /// negative-padding rules.
    /// </summary>
    internal void ResizeImageHorizontally(PartsEnum image, double delta)
    {

        try
        {
            SuspendChangeEvent();
            var imageInstance = (Parts[image] as IImageNodePart);
            var imageLayout = GetImageLayoutFromPart_ElsePosibleCauseException(image);
            var hardLayoutSize = imageInstance.HardLayoutSize;
            if (hardLayoutSize.Width - delta < imageInstance.GetLayoutMinWidth()) delta = hardLayoutSize.Width - imageInstance.GetLayoutMinWidth();
            if (Double.IsNaN(imageLayout.Padding))
            {
                if (delta <= 0) return;
            }
            else
            {
                if ((imageLayout.Padding + delta) < 0)
                {
                    if (imageLayout.Padding == 0) return;
                    else delta = -imageLayout.Padding;
                }
            }
            imageLayout.Width = (Parts[image].Size.Width - PartDoubleValuePaddingToZero(imageLayout.Padding) - delta);
            imageLayout.Padding = (PartDoubleValuePaddingToZero(imageLayout.Padding) + delta);
        }
        finally
        {
            ResumeChangeEvent();
        }
    }
    #endregion
}
