/*
 * Renders a topic label along a curve as child DrawingVisuals, one per glyph or embedded image,
 * and answers hover, Ctrl+click and caret lookups against them. RefreshNM runs a rebuild whenever
 * the model changes. It clears the children, then RefreshNM_ST formats each line plan with the WPF
 * TextFormatter and splits it into per-glyph visuals stored on the plan. RefreshNM_MT then rotates
 * and moves each visual onto its plan's curve and records link outlines on the matching
 * LineLayout. The two steps must run in that order because the second reads plan.Visuals and the
 * TransformGroup the first step attached to each visual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using MineTro.Gui.Controls.RichTextRender;
using System.Windows.Media.Effects;
using System.IO;
using MineTro.Extensibility;
using MineTro.Data;
using System.Windows.Input;
using MineTro.Wpf;
using MineTro.Wpf.FlexibleLine;
using MineTro.Utils;
using MineTro.Gui.View.NodeParts;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;


namespace MineTro.Gui.Controls.FlexibleLine
{
    /// <summary>
    /// A FrameworkElement whose visual children are the glyph visuals. Its own OnRender only paints
    /// an invisible hit area, and it must be disposed to detach from the model and topic node
    /// events it subscribes to.
    /// </summary>
    public class FlexibleLabelRenderer : FrameworkElement,IDisposable
    {
        /// <summary>
        /// Raised at the end of every successful rebuild in RefreshNM. The first rebuild runs
        /// inside the constructor, before any handler can be attached.
        /// </summary>
        public event EventHandler TextRendered;
        /// <summary>
        /// Owned child visuals. VisualChildrenCount and GetVisualChild expose them to WPF for
        /// rendering and hit testing, and they are rebuilt from scratch on every RefreshNM.
        /// </summary>
        VisualCollection visuals;
        FlexibleLabelModel model;
        Rect boundingRect = new Rect();
        public Rect BoundingRect { get { return boundingRect; } }
        public PathGeometry LabelAreaGeometry { get { return model.LabelAreaGeometry; } }
        public Polygon[] LableAreaGeometryPolygons { get { return model.LableAreaGeometryPolygons; } }
        /// <summary>
        /// Used as the desired size in MeasureOverride, so layout follows the label area geometry
        /// rather than the text.
        /// </summary>
        public Rect Bounds { get { return this.LabelAreaGeometry.Bounds; } }

        public FlexibleLabelModel FlexibleLabelModel { get {return this.model; } }
        public FlexibleLabelRenderer(FlexibleLabelModel model)
        {
            // The model must be assigned before RefreshNM and RefreshCursors run, because both
            // read it.
            this.model = model;
            visuals = new VisualCollection(this);
            // The same handler instances are removed again in Dispose.
            model.ModelChanged += new EventHandler(FlexibleLabelRenderer_ContentModified);
            model.TopicNode.PreviewIsSelectedChanged += TopicNode_PreviewIsSelectedChanged;
            // Builds the visuals once up front so the element has content before the first
            // ModelChanged arrives.
            RefreshNM();
            RefreshCursors();
        }

        void TopicNode_PreviewIsSelectedChanged(object sender, EventArgs e)
        {
            RefreshCursors();
        }

        private void RefreshCursors()
        {
            // An I-beam is shown only while the topic is selected, matching when a click can place
            // a caret.
            if (model.TopicNode.IsSelected)
                this.Cursor = System.Windows.Input.Cursors.IBeam;
            else
                this.Cursor = null;
        }


        void FlexibleLabelRenderer_ContentModified(object sender, EventArgs e)
        {
            // RefreshNM already invalidates after a successful rebuild. This extra call also
            // covers the early-return paths where the model could not be calculated.
            RefreshNM();
            RenderingHelper.InvalidateRender(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            // Link tooltips are suppressed while a button is held, so dragging or selecting does
            // not pop them up.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
                return;
            var point = e.GetPosition(this);
            var linkInfo = GetLinkInfoFromPoint(point);
            if (linkInfo != null)
            {
                var tp = this.ToolTip as ToolTip;
                // The tooltip's Tag remembers which LineLayout it was built for. A new tooltip is
                // created only when the pointer moves onto a different link, so moving within one
                // link keeps the same tooltip open.
                if (tp == null || tp.Tag != linkInfo)
                {
                    if (tp != null)
                        ((ToolTip)ToolTip).IsOpen = false;
                    var content = NMRichTextView.BuildToolTipContent(linkInfo);
                    tp = new ToolTip() { Content = content, Tag = linkInfo };
                    this.ToolTip = tp;
                }
                tp.IsOpen = true;
            }
            else
            {
                if (this.ToolTip != null)
                    ((ToolTip)ToolTip).IsOpen = false;
                ToolTip = null;
            }
        }

        /// <summary>
        /// Returns the first LineLayout that has a highlight outline containing the point. Outlines
        /// are filled in by RefreshNM_MT, so before the first layout, or when no run belongs to a
        /// LineLayout, this returns null.
        /// </summary>
        private LineLayout GetLinkInfoFromPoint(Point point)
        {
            foreach (var line in this.FlexibleLabelModel.Runs)
            {
                foreach (var geo in line.Highlights)
                    if (geo.FillContains(point))
                        return line;
            }
            return null;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Closes the tooltip and clears it. Ctrl+click reads the link from the tooltip's Tag,
            // so leaving the element also disarms navigation.
            if (ToolTip != null)
                ((ToolTip)ToolTip).IsOpen = false;
            ToolTip = null;
            base.OnMouseLeave(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Requires exactly Control. Ctrl+Shift or other combinations fall through to normal
            // click handling.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // The link followed is the one whose tooltip was last opened by
                // OnPreviewMouseMove, not a fresh hit test at the click point.
                var nmlink = ToolTip != null ? ((ToolTip)ToolTip).Tag as LineLayout : null;
                if (nmlink != null)
                {
                    // The LineLayout's LineText is used as the link URL.
                    NMLinkHelper.NavigateToLink(new NMLink() { Url = nmlink.LineText }, 
                        this.FlexibleLabelModel.TopicNode, Application.Current.MainWindow as IApplicationContext);
                    // Marking the event handled stops the base click handling, such as caret
                    // placement, from also running.
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Finds the glyph whose transformed centre is nearest the point and returns a caret index
        /// before or after it. Returns null when no plan has any visuals.
        /// </summary>
        public int? FindTextCaretPositionAtPoint(Point point)
        {
            double d = double.MaxValue;

            int textCursor = -1;
            // Paragraphs are visited in the reverse of the dictionary's key order, and
            // denotePosition accumulates offsets in that visiting order.
            var keys = this.FlexibleLabelModel.TextInfomation.Keys.Reverse();

            int denotePosition = 0;
            foreach (var par in keys)
            {
                var plans = this.FlexibleLabelModel.TextInfomation[par];
                foreach (var plan in plans)
                {
                    // Plans that have not been laid out by RefreshNM_ST have no Visuals and
                    // contribute no candidates.
                    if (plan.Visuals == null)
                        continue;
                    foreach (var visual in plan.Visuals)
                    {
                        var transform = ((DrawingVisual)visual.Visual).Transform;
                        var center = visual.OriginalRectangle.GetCenter();
                        var loc = visual.OriginalRectangle.TopLeft.ToVector();
                        // Subtracting the top-left from the centre gives the half-size point
                        // (Width/2, Height/2) in the visual's own coordinates. The visual's
                        // transform group then maps it onto the curve.
                        var drawPoint = center - loc;
                        drawPoint = transform.Transform(drawPoint);
                        var pointVec = drawPoint - point;
                        var distance = pointVec.Length;
                        if (distance < d)
                        {
                            d = distance;
                            // The index within the plan's visuals is added to the plan's start
                            // position inside its paragraph and to the running paragraph offset.
                            // Glyphs that produced no visual, such as blank text skipped in safe
                            // mode, are not counted in that index.
                            textCursor = plan.Visuals.IndexOf(visual) + plan.StartTextPosition + denotePosition;
                            // midU is the bottom centre of the glyph mapped onto the curve, and
                            // midT points from it toward the glyph centre, which is the glyph's
                            // local up direction.
                            Point midU = transform.Transform(new Point(visual.OriginalRectangle.Width / 2, visual.OriginalRectangle.Height));
                            var midT = drawPoint - midU;
                            var dif = point - midU;
                            // A positive signed angle from up to the click vector means the click
                            // is on the trailing side of the glyph, so the caret goes after it.
                            // For an unrotated glyph 10 wide and 20 high, midU is (5,20) and midT
                            // is (0,-10). A click at (8,12) gives dif (3,-8) and a cross product
                            // of 30, which is positive, so 1 is added.
                            if (Vector.AngleBetween(midT, dif) > 0)
                                textCursor += 1;
                        }
                    }
                }
                // The extra 1 counts one position between paragraphs on top of each paragraph's
                // text length.
                denotePosition += par.TextLength + 1;
            }
            if (textCursor >= 0)
                return textCursor;
            return null;
        }

        public double GetTextAreaDesireWidth()
        {
            // Measures unwrapped width. Each paragraph is formatted into one line at a width of
            // 300000, and the widest line including trailing whitespace is kept.
            TextFormatter formatter = TextFormatter.Create();
            double width = 0;
            for (var i = this.FlexibleLabelModel.Paragraph.Count - 1; i >= 0; i--)
            {
                var par = this.FlexibleLabelModel.Paragraph[i];
                var source = new ParagraphTextSource(par);
                TextLineBreak textLineBreak = null;
                using (TextLine textLine = formatter.FormatLine(source, 0, 300000d, par.ParagraphProperties, textLineBreak))
                {
                    width = Math.Max(width, textLine.WidthIncludingTrailingWhitespace);
                }
            }
            // The horizontal content margins are added once, after the maximum is taken.
            width += FlexibleLabelModel.ContentMargin.Left + FlexibleLabelModel.ContentMargin.Right;
            return width;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (LabelAreaGeometry == null)
                return;
            // A transparent fill is still hit-testable in WPF. Mouse events therefore fire
            // anywhere inside the label area, not only over glyph pixels.
            drawingContext.DrawGeometry(Brushes.Transparent, null, this.LabelAreaGeometry);
        }

        /// <summary>
        /// Draws a filled circle of the given radius. It does nothing when no context is supplied.
        /// </summary>
        private void DrawEllipse(DrawingContext context ,Point point, Brush pen,double radius=5)
        {
            if (context == null)
                return;
            context.DrawEllipse(pen, null, point, radius, radius);
        }

        /// <summary>
        /// Draws 5-unit black text at the point. It does nothing when no context is supplied.
        /// </summary>
        private void DrawText(DrawingContext context, Point point, Brush pen,string texts)
        {
            if (context == null)
                return;
            FormattedText text = new FormattedText(texts, System.Globalization.CultureInfo.GetCultureInfo("fr-fr"),
                FlowDirection.LeftToRight,
                new Typeface("Areil"), 5, Brushes.Black);
            context.DrawText(text, point);
        }

        void DrawLine(Point point1,Point point2,DrawingContext context,Pen pen=null)
        {
            if(context==null)
                return;
            // Falls back to a thin blue pen when none is given.
            context.DrawLine(pen == null ? new Pen(Brushes.Blue, 0.2) : pen, point1, point2);
        }

        void RefreshNM()
        {
            // Without a curve there is nothing to lay text on. The old visuals are kept.
            if (this.FlexibleLabelModel.CurveFigure == null)
                return;
            // An invalid model is recalculated first. If that fails, the method returns before
            // Clear, so the previous visuals stay on screen.
            if (!this.FlexibleLabelModel.IsValid)
                if (!this.FlexibleLabelModel.Calculate())
                    return;
            // Clear must come before RefreshNM_ST, which appends new visuals to the collection.
            Clear();
            RefreshNM_ST();
            // Must follow RefreshNM_ST because it positions plan.Visuals and reads their
            // TransformGroups, both created there.
            RefreshNM_MT();
            RenderingHelper.InvalidateRender(this);
            this.TextRendered.RaiseEvent(this,EventArgs.Empty);
        }

        void Clear()
        {
            visuals.Clear();
        }

        void RefreshNM_ST()
        {
            if (this.FlexibleLabelModel.Paragraph == null)
                return;
            if (this.FlexibleLabelModel.Paragraph.IsEmpty())
                return;
            if (this.FlexibleLabelModel.CurveFigure == null || this.FlexibleLabelModel.CurveFigure.Segments.IsEmpty())
                return;
            this.FlexibleLabelModel.IsSingleLine();
            // Nothing is built when the model produced no line plans for any paragraph.
            if (this.FlexibleLabelModel.TextInfomation.IsEmpty())
                return;
            TextFormatter formatter = TextFormatter.Create();
            foreach (var par in this.FlexibleLabelModel.Paragraph)
            {
                var plans = this.FlexibleLabelModel.TextInfomation[par];
                // The line break state is reset for each paragraph and carried from one plan to
                // the next within it, so each plan continues wrapping where the previous one
                // ended.
                TextLineBreak textLineBreak = null;
                foreach (var plan in plans)
                {
                    // A zero-length plan gets an empty array rather than null, so RefreshNM_MT can
                    // iterate every plan's Visuals.
                    if (plan.LineLength == 0d)
                    {
                        plan.Visuals = new VisualInfo[0];
                        continue;
                    }
                    // The available width comes from the plan's curve length and is clamped to at
                    // least 1, so the formatter never gets a zero or negative width.
                    using (TextLine textLine = formatter.FormatLine(new ParagraphTextSource(plan.TextParagraph), plan.StartTextPosition,
                        Math.Max(1d, FlexibleLabelModel.GetTextAreaWidth(plan.LineLength)), plan.TextParagraph.ParagraphProperties, textLineBreak))
                    {
                        var list = CreateVisualsForOneLine(textLine, plan.StartTextPosition, par);
                        foreach (var visualInfo in list)
                            visuals.Add((Visual)visualInfo.Visual);
                        plan.Visuals = list.ToArray();
                        // The break from this line seeds the next plan of the same paragraph.
                        textLineBreak = textLine.GetTextLineBreak();
                    }
                }
            }
        }

        public static List<VisualInfo> CreateVisualsForOneLine(TextLine line, int startTextPositionInParagraph, NMRichTextParagraph paragraph)
        {
            // Always uses the geometry-based safe mode.
            return CreateVisualsForOneLineSafeMode(line, startTextPositionInParagraph, paragraph);
        }

        /// <summary>
        /// Builds one visual per character from a single-character FormattedText. Its rectangle is
        /// the character's MinWidth by its FormattedText height.
        /// </summary>
        public static List<VisualInfo> CreateVisualsForOneLinePerformanceMode(TextLine line, int startTextPositionInParagraph, NMRichTextParagraph paragraph)
        {
            var result = new List<VisualInfo>();
            // current is the last paragraph index covered by this line, inclusive. A line of
            // length 5 starting at 10 gives 14.
            var current = line.Length + startTextPositionInParagraph - 1;
            int pos = 0;
            foreach (var item in paragraph.TextRunList)
            {
                var start = pos;
                if (item is TextRun)
                {
                    var run = item as TextRun;
                    pos += run.Length;
                    // Runs ending at or before the line start are skipped, but pos still advances
                    // past them.
                    if (pos <= startTextPositionInParagraph)
                        continue;
                    // The first run starting after the line's last index ends the scan.
                    if (start > current)
                        break;
                    var runStart = Math.Max(0, startTextPositionInParagraph - start);
                    var textLength = Math.Min(run.Length - runStart, current - runStart - start + 1);
                    for (int i = 0; i < textLength; i++)
                    {
                        var text = run.Text.Substring(runStart + i, 1);
                        var format = new FormattedText(text, run.TextRunProperties.CultureInfo, paragraph.ParagraphProperties.FlowDirection, run.TextRunProperties.Typeface,
                            run.TextRunProperties.FontRenderingEmSize, run.TextRunProperties.ForegroundBrush);
                        var offSet = GetWidth(line, start + runStart + i, textLength);
                        var baseOffset = line.Baseline - format.Baseline;
                        var bounds = new Rect(0, 0, format.MinWidth, format.Height);
                        var rect1 = new Rect(offSet, 0, bounds.Width, bounds.Height);
                        DrawingVisual drawingVisual = new DrawingVisual();
                        using (var dc = drawingVisual.RenderOpen())
                        {
                            if (run.TextRunProperties.BackgroundBrush != null)
                                dc.DrawRectangle(run.TextRunProperties.BackgroundBrush, null, new Rect(rect1.Size));
                            else
                                dc.DrawRectangle(Brushes.Transparent, null, new Rect(rect1.Size));
                            dc.DrawText(format, new Point(0, 0));
                            if (run.TextRunProperties.TextDecorations != null)
                            {
                                DrawDecoration(dc, baseOffset, rect1.Width, format, run.TextRunProperties.TextDecorations);
                            }
                        }
                        VisualInfo visualInfo = new VisualInfo();
                        visualInfo.Visual = drawingVisual;
                        visualInfo.OriginalRectangle = rect1;
                        visualInfo.Baseline = line.Baseline;
                        visualInfo.TextRun = item;
                        result.Add(visualInfo);
                        MakeTransform(drawingVisual);
                    }
                }
                else if (item is EmbeddedImage)
                {
                    var run = item as EmbeddedImage;
                    pos += run.Length;
                    if (pos <= startTextPositionInParagraph)
                        continue;
                    if (start > current)
                        break;
                    // Images keep their own drawing. Only their horizontal position comes from the
                    // line layout.
                    var offSet = GetWidth(line, start, run.Length);
                    DrawingVisual drawingVisual = new DrawingVisual();
                    Rect rect1;
                    using (var dc = drawingVisual.RenderOpen())
                    {
                        run.Draw(dc, new Point(0, 0), false, true);
                        rect1 = run.ComputeBoundingBox(false, true);
                    }
                    rect1.X += offSet;
                    // The image rectangle is moved down by its own height, and Baseline is set to
                    // 0 below, so RefreshNM_MT pivots the image about its top edge.
                    rect1.Y += rect1.Height;
                    VisualInfo visualInfo = new VisualInfo();
                    visualInfo.Visual = drawingVisual;
                    visualInfo.OriginalRectangle = rect1;
                    visualInfo.Baseline = 0;
                    visualInfo.TextRun = item;
                    result.Add(visualInfo);
                    MakeTransform(drawingVisual);
                }
                else
                {
                    // Any other item occupies a single text position.
                    pos++;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one visual per glyph. Each run's slice of the line is turned into geometry and
        /// split into glyph outlines, so every glyph can be rotated on its own.
        /// </summary>
        public static List<VisualInfo> CreateVisualsForOneLineSafeMode(TextLine line, int startTextPositionInParagraph, NMRichTextParagraph paragraph)
        {
            var result = new List<VisualInfo>();
            var current = line.Length + startTextPositionInParagraph - 1;
            int pos = 0;
            foreach (var item in paragraph.TextRunList)
            {
                var start = pos;
                if (item is TextRun)
                {
                    var run = item as TextRun;
                    pos += run.Length;
                    if (pos <= startTextPositionInParagraph)
                        continue;
                    if (start > current)
                        break;
                    var runStart = Math.Max(0, startTextPositionInParagraph - start);
                    var textLength = Math.Min(run.Length - runStart, current - runStart - start + 1);
                    // Only the part of the run that falls on this line is formatted, using the
                    // same runStart and textLength arithmetic as the per-character mode.
                    var text = run.Text.Substring(runStart, textLength);
                    var format = new FormattedText(text, run.TextRunProperties.CultureInfo, paragraph.ParagraphProperties.FlowDirection, run.TextRunProperties.Typeface,
                        run.TextRunProperties.FontRenderingEmSize, run.TextRunProperties.ForegroundBrush);
                    var offSet = GetWidth(line, start + runStart, textLength);
                    // baseOffset is the distance between the line's baseline and the formatted
                    // text's baseline. Adding it shifts the glyphs so their baseline matches the
                    // line's.
                    var baseOffset = line.Baseline - format.Baseline;
                    var textGeo = format.BuildGeometry(new Point());
                    // Text with empty geometry, such as only spaces, produces no visuals. pos has
                    // already advanced, so later runs stay aligned.
                    if (textGeo.Bounds.IsEmpty)
                        continue;
                    // The code expects BuildGeometry to return a group of groups, with one glyph
                    // outline per inner child. Any other child is skipped, breaking into an
                    // attached debugger first.
                    foreach (System.Windows.Media.Geometry g1 in ((GeometryGroup)textGeo).Children)
                    {
                        if (!(g1 is GeometryGroup))
                        {
                            if (System.Diagnostics.Debugger.IsAttached)
                                System.Diagnostics.Debugger.Break();
                            continue;
                        }
                        foreach (var item2 in ((GeometryGroup)g1).Children)
                        {
                            DrawingVisual drawingVisual = new DrawingVisual();
                            var bounds = item2.Bounds;
                            // The rectangle spans the glyph's width at its place in the line but
                            // the full line height, so every glyph cell on the line shares the
                            // same top and height.
                            var rect1 = new Rect(bounds.X + offSet, 0, bounds.Width, line.Height);
                            using (var dc = drawingVisual.RenderOpen())
                            {
                                if (run.TextRunProperties.BackgroundBrush != null)
                                    dc.DrawRectangle(run.TextRunProperties.BackgroundBrush, null, new Rect(rect1.Size));
                                else
                                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(rect1.Size));
                                // Moves the outline so its left edge sits at x 0 and its baseline
                                // lines up with the line's. The transform is set before Freeze
                                // because a frozen geometry can no longer be changed.
                                TranslateTransform tranform = new TranslateTransform(-bounds.TopLeft.X, baseOffset);
                                item2.Transform = tranform;
                                item2.Freeze();
                                dc.DrawGeometry(run.TextRunProperties.ForegroundBrush, null, item2);
                                if (run.TextRunProperties.TextDecorations != null)
                                {
                                    // The decoration is drawn under or through this one glyph
                                    // only, across its cell width.
                                    DrawDecoration(dc, baseOffset, rect1.Width, format, run.TextRunProperties.TextDecorations);
                                }
                            }
                            VisualInfo visualInfo = new VisualInfo();
                            visualInfo.Visual = drawingVisual;
                            visualInfo.OriginalRectangle = rect1;
                            visualInfo.Baseline = line.Baseline;
                            visualInfo.TextRun = item;
                            result.Add(visualInfo);
                            MakeTransform(drawingVisual);
                        }
                    }
                }
                else if (item is EmbeddedImage)
                {
                    var run = item as EmbeddedImage;
                    pos += run.Length;
                    if (pos <= startTextPositionInParagraph)
                        continue;
                    if (start > current)
                        break;
                    var offSet = GetWidth(line, start, run.Length);
                    DrawingVisual drawingVisual = new DrawingVisual();
                    Rect rect1;
                    using (var dc = drawingVisual.RenderOpen())
                    {
                        run.Draw(dc, new Point(0, 0), false, true);
                        rect1 = run.ComputeBoundingBox(false, true);
                    }
                    rect1.X += offSet;
                    rect1.Y += rect1.Height;
                    VisualInfo visualInfo = new VisualInfo();
                    visualInfo.Visual = drawingVisual;
                    visualInfo.OriginalRectangle = rect1;
                    visualInfo.Baseline =0 ;
                    visualInfo.TextRun = item;
                    result.Add(visualInfo);
                    MakeTransform(drawingVisual);
                }
                else
                {
                    pos++;
                }
            }
            return result;
        }

        /// <summary>
        /// Leaves every transform at identity. The order scale, rotate, translate is relied on by
        /// RefreshNM_MT, which fetches the rotate at index 1 and the translate at index 2.
        /// </summary>
        private static void MakeTransform(DrawingVisual drawingVisual)
        {
            TransformGroup group = new TransformGroup();
            group.Children.Add(new ScaleTransform());
            group.Children.Add(new RotateTransform());
            group.Children.Add(new TranslateTransform());
            drawingVisual.Transform = group;
        }

        private static void DrawDecoration(DrawingContext dc, double baseOffset, double width, FormattedText format, TextDecorationCollection decorations)
        {
            foreach (TextDecoration decoration in decorations)
            {
                double offset, thickness, y;
                // Strikethrough is handled separately, and every other location is drawn as an
                // underline below the baseline. With Height 20 and Baseline 16, the strikethrough
                // sits 12 below baseOffset and is about 1.33 thick, while the underline sits 18
                // below and is 2 thick. PenOffset then shifts each one by a fraction of the
                // height.
                if (decoration.Location == TextDecorationLocation.Strikethrough)
                {
                    offset = format.Baseline / 2 + format.Height / 5;
                    thickness = format.Height / 15;
                    y = baseOffset + offset + decoration.PenOffset * format.Height / 7;
                }
                else
                {
                    offset = format.Baseline + format.Height / 10;
                    thickness = format.Height / 10;
                    y = baseOffset + offset + decoration.PenOffset * format.Height / 16;
                }
                // Only the decoration pen's brush is kept. The thickness is derived from the font
                // height.
                var pen = new Pen(decoration.Pen.Brush, thickness);
                dc.DrawLine(pen, new Point(0, y), new Point(width, y));
            }
        }

        /// <summary>
        /// Returns the x position within the line where the given text range starts, from the union
        /// of its text bounds. If no bounds come back, the union stays Rect.Empty, whose Left is
        /// positive infinity.
        /// </summary>
        private static double GetWidth(TextLine line, int startPos, int length)
        {
            var bounds = line.GetTextBounds(startPos, length);
            var rect = Rect.Empty;
            foreach (var item in bounds)
                rect.Union(item.Rectangle);
            return rect.Left;
        }

        private void RefreshNM_MT()
        {
            if (this.FlexibleLabelModel.TextInfomation == null)
                return;

            foreach (var par in this.FlexibleLabelModel.TextInfomation.Keys)
            {
                // y is the paragraph's vertical text offset from the model. It is applied below as
                // a shift perpendicular to the curve.
                var y = this.FlexibleLabelModel.EstimateTextOffset(par.TextRunList);
                var p = this.FlexibleLabelModel.TextInfomation[par];
                foreach (var plan in p)
                {
                    // Curve length converts each glyph's x position into a fraction of the path.
                    var totalTextCurveLength = FlexibleLineHelper.GetPathFigureLength(plan.TextCurve);
                    var plans2 = plan.TextCurve;
                    PathGeometry geo = new PathGeometry(new PathFigure[] { plans2 });
                    var margin = FlexibleLabelModel.ContentMargin;
                    var offsetStartX = margin.Left;
                    foreach (var visual in plan.Visuals)
                    {
                        Point pos2, dir2;
                        var visualInstance = (DrawingVisual)visual.Visual;
                        var offSetValue = visual.OriginalRectangle.X + visual.OriginalRectangle.Width / 2;
                        // The glyph's centre, shifted by the left margin, becomes a fraction of
                        // the curve. A glyph at x 30 and 10 wide, with margin 5 and a curve of
                        // length 200, gives 40/200, which is 0.2, and this returns the point and
                        // tangent there.
                        geo.GetPointAtFractionLength((offSetValue + offsetStartX) / totalTextCurveLength, out pos2, out dir2);
                        var group = visualInstance.Transform as TransformGroup;
                        var rot = group.Children[1] as RotateTransform;
                        var off = group.Children[2] as TranslateTransform;
                        // The rotation follows the tangent direction in degrees and pivots about
                        // the glyph's bottom centre on its baseline. The translation then places
                        // that pivot exactly on the curve point.
                        rot.Angle = Math.Atan2(dir2.Y, dir2.X) * 180 / Math.PI;
                        rot.CenterX = visual.OriginalRectangle.Width / 2;
                        rot.CenterY = visual.Baseline;
                        off.X = pos2.X - visual.OriginalRectangle.Width / 2;
                        off.Y = pos2.Y - visual.Baseline;
                        // After placement, the glyph is pushed along the curve's normal by the
                        // paragraph offset plus the depth of the cell below the baseline.
                        OffsetDrawingVisual(off, rot.Angle / 180 * Math.PI, -y + (visual.OriginalRectangle.Height - visual.Baseline));

                        // Only visuals whose run belongs to a LineLayout get a hit outline.
                        var lineLayout = FindLineLayout(visual);
                        if (lineLayout != null)
                        {
                            Point p0 = new Point();
                            Rect rect = new Rect(p0, visual.OriginalRectangle.Size);
                            // The cell's four local corners are mapped through the full scale,
                            // rotate and translate group, giving the rotated quadrilateral the
                            // glyph covers on screen.
                            Point pStart = group.Transform(rect.TopLeft);
                            var pControl2 = group.Transform(rect.TopRight);
                            var pControl3 = group.Transform(rect.BottomRight);
                            var pControl4 = group.Transform(rect.BottomLeft);
                            PathSegment[] lineSegments = new PathSegment[1] { new PolyLineSegment(new Point[] { pControl2, pControl3, pControl4 }, true) };
                            PathFigure pathFigure = new PathFigure(pStart, lineSegments, true);
                            PathGeometry pathGeo = new PathGeometry();
                            pathGeo.Figures.Add(pathFigure);
                            // The outline is frozen once built. GetLinkInfoFromPoint later tests
                            // points against it with FillContains.
                            pathGeo.Freeze();
                            lineLayout.Highlights.Add(pathGeo);
                        }
                    }
                }
            }
        }

        LineLayout FindLineLayout(VisualInfo visualInfo)
        {
            // Returns null when no LineLayout lists this visual's run.
            return this.FlexibleLabelModel.Runs.FirstOrDefault(i => i.Runs.Contains(visualInfo.TextRun));
        }

        /// <summary>
        /// Moves the translation by distance along the normal of a direction given in radians. At
        /// angle 0 with distance 4, X is unchanged and Y drops by 4, moving the glyph up on screen.
        /// </summary>
        private void OffsetDrawingVisual(TranslateTransform transform, double angle, double distance)
        {
            var yv = Math.Cos(angle) * distance;
            var xv = Math.Sin(angle) * distance;
            transform.X += xv;
            transform.Y -= yv;
        }

        #region 可视对象容器
        protected override int VisualChildrenCount
        {
            get
            {
                return visuals.Count;
            }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= VisualChildrenCount)
            {
                // Indices outside the collection throw, following the WPF visual-child contract.
                throw new ArgumentOutOfRangeException(TriviaStrings.TextCaretIndexError);
            }

            return visuals[index];
        }
        #endregion

        protected override Size MeasureOverride(Size availableSize)
        {
            // The desired size comes only from the label area bounds, whatever space is available.
            return Bounds.Size;
        }

        #region IDisposable 成员

        public void Dispose()
        {
            // Removes the handlers added in the constructor, so the model and topic node no longer
            // call into this renderer.
            model.ModelChanged -= new EventHandler(FlexibleLabelRenderer_ContentModified);
            model.TopicNode.PreviewIsSelectedChanged -= TopicNode_PreviewIsSelectedChanged; ;
        }

        #endregion

        public Brush Foreground
        {
            get
            {
                return GetForegroundColor();
            }
        }
        private Brush GetForegroundColor()
        {
            // With an automatic font colour, the shape model's automatic text brush is used.
            // Otherwise the topic style's current font colour is used.
            if (this.FlexibleLabelModel.TopicNode.View.TopicNodeStyle.TextStyle.FontColor.IsAutomatic)
            {
                return this.FlexibleLabelModel.ShapeModel.AutomaticTextBrush;
            }
            else
            {
                return this.FlexibleLabelModel.TopicNode.View.TopicNodeStyle.TextStyle.CurrentFontColor;

            }
        }


        #region MeasureTextHeight

        /// <summary>
        /// 返回当文字宽度为指定宽度且高度自动增减时的测量高度。
        /// </summary>
        internal double MeasureTextHeight(double contentWidth)
        {
            // Wraps each paragraph at contentWidth and adds the TextHeight of every resulting
            // line.
            TextFormatter formatter = TextFormatter.Create();
            double Height = 0;
            foreach (var par in this.FlexibleLabelModel.Paragraph)
            {
                int ParCurTextIndex = 0;
                ParagraphTextSource source = new ParagraphTextSource(par);

                TextLineBreak textLineBreak = null;
                // A do-while ensures even an empty paragraph contributes at least one line of
                // height.
                do
                {
                    using (TextLine textLine = formatter.FormatLine(source, ParCurTextIndex, contentWidth, par.ParagraphProperties, textLineBreak))
                    {
                        Height += textLine.TextHeight;
                        ParCurTextIndex += textLine.Length;
                        textLineBreak = textLine.GetTextLineBreak();
                    }
                } while (ParCurTextIndex <= par.TextLength);
            }

            return Height;
        }

        #endregion
    }
}
