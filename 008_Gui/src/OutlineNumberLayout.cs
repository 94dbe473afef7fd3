/*
 * Parses a label's markup text into one line of rich text, splits it into per-letter visuals, and
 * hosts them as this element's visual children. LoadTextBlock must run first, because
 * LayoutAlongPath walks the letters it creates. For each letter, the rotate and translate parts of
 * its transform are set from the point and tangent found on the path.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Xml.Linq;
using MineTro.Gui.Controls.FlexibleLine;
using MineTro.Data;
using MineTro.Gui.Controls.RichTextRender;
using MineTro.Utils;
using MineTro.Wpf.FlexibleLine;
using MineTro.Gui;

class OutlineNumberLayout : FrameworkElement
{
    VisualCollection _collection;
    /// <summary>
    /// Holds one entry per letter and is null until LoadTextBlock runs, so LayoutAlongPath called
    /// earlier fails in its loop.
    /// </summary>
    List<VisualInfo> _infos;
    PathGeometry _pathUsedToRender;

    public OutlineNumberLayout()
    {
        this._collection = new VisualCollection(this);
    }

    public void LoadTextBlock(TextBlock textTemplate, FlowDirection defaultFlowDirection)
    {
        // The text is wrapped in a root element and parsed as XML, so it must be a well-formed
        // fragment; a bare '<' or '&' makes the parse throw.
        XElement xText = XElement.Parse( "<Paragraph>" + textTemplate.Text + "</Paragraph>");

        GenericTextRunProperties textRunProperties = new GenericTextRunProperties(
            new Typeface(
            textTemplate.FontFamily,
            textTemplate.FontStyle,
            textTemplate.FontWeight,
            textTemplate.FontStretch),
            textTemplate.FontSize, 0, null, textTemplate.Foreground, textTemplate.Background,
            BaselineAlignment.Baseline, Thread.CurrentThread.CurrentUICulture);

        List<NMRichTextParagraph> outParagraphs = new List<NMRichTextParagraph>();
        RichTextParser.Parse(xText.Nodes(), textRunProperties, null, outParagraphs, new List<LineLayout>(), null, null, defaultFlowDirection, false, false);
        // Only the first parsed paragraph is used, and First throws if the parser produced none.
        var paragraph = outParagraphs.First();
        NMRichTextParagraph nmRichTextParagraph = paragraph;
        // The large width keeps the paragraph on a single formatted line, which the per-line split
        // below works on.
        TextLine line = TextFormatter.Create().FormatLine(new ParagraphTextSource(nmRichTextParagraph), 0, 35000d, nmRichTextParagraph.ParagraphProperties, null);
        _infos = FlexibleLabelRenderer.CreateVisualsForOneLine(line, 0, nmRichTextParagraph);
        Canvas panel = new Canvas();

        // Old letter visuals are dropped before the new ones are added, so reloading never
        // duplicates children.
        this._collection.Clear();

        foreach (var visInfo in this._infos)
        {
            this._collection.Add((System.Windows.Media.Visual)visInfo.Visual);
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
    }
    /// <summary>
    /// Перемещает точку-основу визуального объекта. Предполагается, что буква, которая будет перемещаться,
    /// выцентрована по оси осевой линии текста, и центр выцентрован по базовой линии буквы.
    /// Смещение точки-основы зависит от угла поворота буквы.
    /// </summary>
    /// <param name="translateTransform">Транформ, который меняет точку-основу.</param>
    /// <param name="angle">Угол в радианах, на который будет повернут визуальный объект, использованный в 
    /// поворотной трансформации.</param>
    /// <param name="originalCenter">Расстояние от базовой линии буквы до центра поворота.</param>
    void MoveOriginPointToCenterForRotate(TranslateTransform translateTransform, double angle, double originalCenter)
    {
        // At angle 0 the letter moves up by originalCenter with no sideways shift, while at pi/2
        // the whole shift goes to X and Y is unchanged.
        var yShift = Math.Cos(angle) * originalCenter;
        {
            var xShift = Math.Sin(angle) * originalCenter;
            translateTransform.X += xShift;
        }
        translateTransform.Y -= yShift;
    }

    protected override int VisualChildrenCount
    {
        get
        {
            return this._collection.Count;
        }
    }

    protected override System.Windows.Media.Visual GetVisualChild(int index)
    {
        if (index < 0 || index >= this.VisualChildrenCount)
        {
            throw new ArgumentOutOfRangeException("index");
        }
        return this._collection[index];
    }

    public void LayoutAlongPath(PathFigure pathFigure, double offset)
    {
        RenderingHelper.InvalidateRender(this);

        var length = MineTro.Wpf.FlexibleLine.FlexibleLineHelper.GetPathFigureLength(pathFigure);
        // A zero length makes every fraction below infinite or NaN, and the break only pauses an
        // attached debugger while layout carries on.
        if (length == 0 && Debugger.IsAttached)
            Debugger.Break();

        this._pathUsedToRender = new PathGeometry(new[] { pathFigure });

        foreach (VisualInfo info in this._infos) 
        {
            DrawingVisual visual = (DrawingVisual)info.Visual;

            Rect rect = info.OriginalRectangle;              
            double centerOfLetter = rect.X + info.OriginalRectangle.Width / 2;
            Point p, tang;
            // The fraction is the letter's center plus the offset, divided by the path length:
            // center 10, offset 40 and length 200 give 0.25.
            this._pathUsedToRender.GetPointAtFractionLength((centerOfLetter+offset)/ length, out p, out tang);
            var tab = visual.Transform as TransformGroup;
            // These casts need each transform to be a group with a rotate at index 1 and a
            // translate at index 2, and any other shape throws.
            RotateTransform r = (RotateTransform)tab.Children[1];
            TranslateTransform t = (TranslateTransform)tab.Children[2];

            // The tangent (0, 1) gives 90 degrees, so each letter turns with the curve.
            r.Angle = Math.Atan2(tang.Y, tang.X) * 180 / Math.PI;
            // выцентровываем его относительно осевой линии текста и базовой линии буквы
            r.CenterX = info.OriginalRectangle.Width / 2;
            r.CenterY = info.Baseline;
            t.X = p.X - info.OriginalRectangle.Width / 2;
            t.Y = p.Y - info.Baseline;

            // двигаем букву относительно точки p, наложенной на базовую линию единиц строки/шрифта

            var originalCenter = info.OriginalRectangle.Height * FlexibleLabelModel.TextRotateCenterInPercent;
            // The angle goes back to radians for the helper, which shifts the origin at right
            // angles to the tangent.
            MoveOriginPointToCenterForRotate(t, r.Angle/180*Math.PI, originalCenter);
        }           
    }
}
