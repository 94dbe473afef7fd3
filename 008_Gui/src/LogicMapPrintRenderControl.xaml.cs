/*
 * Renders a map's topic tree as an indented outline for printing and splits the result into
 * page-sized slices. The constructor attaches an OutsideRenderingCanvas child, and that child's
 * rendering event drives DrawIntoImage. DrawIntoImage walks the tree from the root through
 * RenderTopic, RenderTopicText, RenderNote and RenderText, drawing triangles, text and note boxes.
 * During that walk it records each drawn line's top in _offsetOfEveryTexts and each topic band's
 * bottom in _offsetOfBackground. OnRender paints stripes from the band bottoms, and SplitIntoLines
 * turns the line tops into LayoutLine slices, so both depend on a completed render pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using MineTro.Utils;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Imaging;
using MineTro.Gui;
using MineTro.Gui.Controls.RichTextRender;
using System.Xml.Linq;
using MineTro.Data;

/// <summary>
/// One vertical slice of the rendered outline, as built by SplitIntoLines: StartIndex is the
/// caller's start number plus the slice's position, Start is its top offset, and Height runs to the
/// next slice's start or to the content bottom.
/// </summary>
class LayoutLine
{
    public int StartIndex { get; set; }
    public int SpanCount { get; set; }
    public double Height { get; set; }
    public double Start { get; set; }
}

// UI for printing logic map.
// 可打印的思维导图画布的后代类.
class TopicCanvas : Canvas, IAutomaticColorResolver
{
    /// <summary>
    /// Extra indentation each nesting level adds beyond the parent's text start.
    /// </summary>
    private const double TopicOffset = 25;
    /// <summary>
    /// Horizontal shift of the note box from the topic's text start; the note icon is drawn 16 left
    /// of the box edge.
    /// </summary>
    private const double TopicNoteOffset = 10;
    /// <summary>
    /// Gap added below each topic's text and note before the next topic; the stripe boundary sits
    /// halfway into it.
    /// </summary>
    private const double TopicInnerTextTopMargin = 6;

    private Map _hostMap;
    /// <summary>
    /// Total content height returned by the last DrawIntoImage pass; it is zero until the first
    /// pass.
    /// </summary>
    private double _designRectWidth;
    private double _designRectHeight;

    OutsideRenderingCanvas _outsideRenderingCanvas;
    FlowDirection _flowDirection;
    TextFormatter textFormatter;
    /// <summary>
    /// Note icon, loaded once by GetBitmapImage and reused.
    /// </summary>
    BitmapImage biv;

    /// <summary>
    /// When true (the constructor default), RenderText forces every text run to size 14, overriding
    /// the topic's own size and the note's 11.
    /// </summary>
    public bool ScaleFontSize { get; set; }
    public bool ShowStripes { get; set; }
    public bool ShowNotes { get; set; }

    /// <summary>
    /// Top of every line drawn during the last pass, in drawing order; SplitIntoLines uses these as
    /// candidate page breaks.
    /// </summary>
    List<double> _offsetOfEveryTexts = new List<double>();
    /// <summary>
    /// Bottom boundary of each topic's band, in pre-order of the tree; OnRender paints stripes
    /// between consecutive entries.
    /// </summary>
    List<double> _offsetOfBackground = new List<double>();

    // 初始化 TopicCanvas 类的新实例.
    public TopicCanvas(Map map, double designRectWidth, FlowDirection flowDirection)
    {
        ScaleFontSize = true;
        this._hostMap = map;
        this._designRectWidth = designRectWidth;
        this._flowDirection = flowDirection;
        textFormatter = TextFormatter.Create();

        _outsideRenderingCanvas = new OutsideRenderingCanvas();
        this.Children.Add(_outsideRenderingCanvas);
        // Drawing happens in the child's rendering callback, so the offset lists and
        // _designRectHeight are filled only after that child renders.
        _outsideRenderingCanvas.OnRendering += new EventHandler<GenericEventArgs<DrawingContext>>(DrawIntoImage);
    }

    private void DrawIntoImage(object sender, GenericEventArgs<DrawingContext> e)
    {
        // Both lists are appended during the walk, so they are cleared first to keep entries from
        // an earlier pass out.
        _offsetOfEveryTexts.Clear();
        _offsetOfBackground.Clear();
        // The root starts 3 below the top with a 5 indent, and the bottom of the last rendered
        // topic becomes the content height.
        _designRectHeight = RenderTopic(e.Value, _hostMap.RootTopic, 3, 5);
    }

    protected override Size MeasureOverride(Size constraint)
    {
        base.MeasureOverride(constraint);
        // Reports the design width and the last content height plus a fixed 10000.
        return new Size(_designRectWidth, _designRectHeight + 10000);
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (ShowStripes)
        {
            Brush brushEvenLine = Brushes.White;
            Brush brushOddLine = new SolidColorBrush(Color.FromArgb(0xff, 0xee, 0xee, 0xee));
            brushOddLine.Freeze();

            // The first band, from 0 to the first boundary, is white; after that the bands
            // alternate with light gray.
            bool isOddLine = false;
            double last = 0;
            foreach (double line in _offsetOfBackground)
            {
                dc.DrawRectangle(isOddLine ? brushOddLine : brushEvenLine, null, new Rect(new Point(0, last), new Point(_designRectWidth, line)));
                last = line;
                isOddLine = !isOddLine;
            }
        }
    }

    private double RenderTopic(DrawingContext dc, TopicNode topicNode, double top, double textIndentWidth)
    {
        double nodeOriginSize = 0;

        // Boundary and shape children are neither drawn nor counted; the query is evaluated again
        // in the loop below.
        IEnumerable<TopicNode> subtopics = topicNode.SubTopics.Where(n => !n.IsBoundary && !n.IsShape);

        if (!MineTro.ExtensionMethods.IsEmpty(subtopics))
        {
            // Topics with drawable children get a 14-wide gray downward triangle; leaf topics get
            // none, so their text starts 14 further left.
            nodeOriginSize = 14;
            PathGeometry rootDescription = new PathGeometry();
            // 初始化一个指定大小的正三角形.
            var triangleDescriptor = new Point[]
                    {
                        new Point(0,0),
                        new Point(nodeOriginSize,0),
                        new Point(nodeOriginSize/2,nodeOriginSize*Math.Sin(Math.PI/3))
                    };
            PathFigure fig = new PathFigure();
            // 设置初始路径. 原点起始点.
            fig.StartPoint = new Point(triangleDescriptor[0].X, triangleDescriptor[0].Y);
            fig.IsClosed = true;
            // 生成三个点之间的路径.
            // q1-q2-q3-q1
            fig.Segments.Add(new LineSegment(new System.Windows.Point(triangleDescriptor[1].X, triangleDescriptor[1].Y), true));
            fig.Segments.Add(new LineSegment(new System.Windows.Point(triangleDescriptor[2].X, triangleDescriptor[2].Y), true));

            // 设置起始坐标.
            rootDescription.Figures.Add(fig);
            // Vertically centres the triangle's height, 14·sin60 ≈ 12.12, inside a 14 box, which
            // places it about 0.94 below top.
            rootDescription.Transform = new TranslateTransform(textIndentWidth, top + (nodeOriginSize - nodeOriginSize * Math.Sin(Math.PI / 3)) / 2);

            dc.DrawGeometry(Brushes.Gray, null, rootDescription);
        }

        // Text starts 3 past the triangle area: a root with children gets 5 + 14 + 3 = 22, and its
        // children are indented to 22 + 25 = 47.
        double uniformNodeWidth = textIndentWidth + nodeOriginSize + 3;

        // 渲染文字.
        double thisTop = RenderTopicText(dc, topicNode, top, uniformNodeWidth);

        XElement noteElement = GetTopicNote(topicNode);
        // A note is drawn only when notes are enabled and the topic has a non-empty first note
        // element.
        if (ShowNotes && ((!(noteElement == null)) && (!noteElement.IsEmpty)))
        {
            thisTop = RenderNote(dc, topicNode, thisTop, uniformNodeWidth);
        }

        // 文本高度增设.
        thisTop += TopicInnerTextTopMargin;

        // 背景设置.
        _offsetOfBackground.Add(thisTop - 3);

        // 子节点的绘制.
        foreach (TopicNode subtopic in subtopics)
        {
            // Each child starts where the previous subtree ended, so the recursion returns the
            // bottom of the whole subtree. The stripe boundary recorded above sits 3 above the
            // parent's bottom, halfway into its 6 gap.
            thisTop = RenderTopic(dc, subtopic, thisTop, uniformNodeWidth + TopicOffset);
        }

        return thisTop;
    }

    private double RenderTopicText(DrawingContext dc, TopicNode topicNode, double top, double left)
    {
        // 预留文本大小设置.
        double remainingWidth = _designRectWidth - left;

        // The text may use the width remaining to the right edge, and its height is added to top
        // to give the bottom.
        Size renderSize = RenderText(dc, topicNode, top, left, remainingWidth, GetDefaultProperties(topicNode), topicNode.Topic.NMText);
        return renderSize.Height + top;
    }

    private double RenderNote(DrawingContext dc, TopicNode topicNode, double top, double textIndentWidth)
    {
        // 初始高度设置.
        double noteTop = top;

        const double TopicNoteMargin = 5;

        // 备注长度计算.
        double noteWidth = _designRectWidth - textIndentWidth - (TopicNoteMargin * 2) - 20;
        // 添加图片.
        {
            {
                // The icon is a 14 by 14 square placed 6 left of the box edge (10 − 16) and 5
                // below its top.
                biv = GetBitmapImage();

                dc.DrawImage(biv, new Rect(textIndentWidth + TopicNoteOffset - 16, top + TopicNoteMargin, 14, 14));
            }
        }

        var defaultProperties = GetDefaultProperties(topicNode);
        defaultProperties.SetFontRenderingEmSize(11);
        // This pass has no drawing context, so it only measures the note; the box can then be
        // sized before the text is drawn on top, and no line offsets are recorded.
        Size renderSize = RenderText(null, topicNode, top, 0, noteWidth, defaultProperties, GetTopicNote(topicNode));
        // The returned bottom covers the text plus a 5 margin above and below; for example, text
        // 30 tall gives top + 40.
        noteTop += renderSize.Height + TopicNoteMargin * 2;

        {
            // 突出备注文本.
            dc.DrawRoundedRectangle(Brushes.LemonChiffon, new Pen(Brushes.Black, 0.5), new Rect(textIndentWidth + TopicNoteOffset, top, renderSize.Width + TopicNoteMargin * 2, renderSize.Height + TopicNoteMargin * 2), 5, 5);
        }

        // 添加文本备注.
        RenderText(dc, topicNode, top + TopicNoteMargin, textIndentWidth + TopicNoteMargin + TopicNoteOffset, noteWidth, defaultProperties, GetTopicNote(topicNode));
        // 添加备注文本完毕.
        return noteTop;
    }

    // 获取备注的图片.
    private BitmapImage GetBitmapImage()
    {
        // The image is loaded once and frozen, so later calls and passes reuse the same instance.
        if (biv == null)
        {
            biv = new BitmapImage();
            biv.BeginInit();
            biv.UriSource = new Uri("pack://application:,,,/MineTro3;component/Resources/note16.png");
            biv.EndInit();
            biv.Freeze();
        }
        return biv;
    }

    /// <summary>
    /// Returns the first child element of the topic's notes, or null when there is no topic or no
    /// notes, or when the notes have no content.
    /// </summary>
    private static XElement GetTopicNote(TopicNode topicNode)
    {
        Topic topic = topicNode.Topic;
        if (topic != null)
        {
            if (!(topicNode.Topic.Notes == null))
            {
                if (!topicNode.Topic.Notes.IsEmpty)
                    return topicNode.Topic.Notes.Elements().First();
            }
        }
        return null;
    }

    // 获取每行的总高度和总宽度.
    private Size RenderText(DrawingContext dc, TopicNode topicNode, double top, double left, double areaWidth, GenericTextRunProperties defaultProperties, XElement textXml)
    {
        // Parses the XML into paragraphs, then lays each paragraph out line by line with the
        // shared TextFormatter; with a null dc it only measures. Returns the widest line and the
        // summed line heights.
        List<NMRichTextParagraph> richTextParagraphList = new List<NMRichTextParagraph>();
        List<LineLayout> lineNodeList = new List<LineLayout>();

        // 将XElement里的xml组件取出.
        IEnumerable<XNode> xNodeList = (!(textXml == null)) ? textXml.Nodes() : new XNode[] { };

        // 解析文本.
        // 将解析好的文本置入richTextParagraphList.
        RichTextParser.Parse(xNodeList, defaultProperties, null, richTextParagraphList, lineNodeList, topicNode.Map, this, _flowDirection, false, false);

        // 初始化文本宽度.
        double maxWidth = 0;

        // 对初始坐标的索引.
        double currentTop = top;
        foreach (NMRichTextParagraph paragraph in richTextParagraphList)
        {
            // 获取每个字符的格式, 每段落存在richTextParagraphList.
            // 返回包含文本字符格式的字符源.
            ParagraphTextSource source = new ParagraphTextSource(paragraph);
            // Character index into the paragraph's text source; each formatted line advances it by
            // that line's length.
            int li = 0;

            // 设置段落对齐方式.
            paragraph.ParagraphProperties.SetTextAlignment(TextAlignment.Left);
            if (ScaleFontSize)
            {
                foreach (var grp in paragraph.TextRunList)
                {
                    TextRun cei = grp as TextRun;
                    if (cei != null)
                    {
                        cei.TextRunProperties.SetFontRenderingEmSize(14);
                    }
                }
            }

            // 绘制文本, 起点在(left,currentTop).
            while (true)
            {
                TextLineBreak textLineBreak = null;
                // 使用FormatLine()通过textFormatter进行文本布局.
                // 结果存入line(TextLine对象).
                using (TextLine line = textFormatter.FormatLine(source, li, areaWidth,
                    paragraph.ParagraphProperties, textLineBreak))
                {
                    // 在当前画布上进行绘制.
                    if (dc != null)
                    {
                        // Only drawn lines are recorded, so RenderNote's measuring pass adds
                        // nothing while its drawing pass does.
                        _offsetOfEveryTexts.Add(currentTop);
                        line.Draw(dc, new Point(left, currentTop), InvertAxes.None);
                    }

                    currentTop += line.TextHeight;
                    li += line.Length;
                    textLineBreak = line.GetTextLineBreak();

                    //使用Math.Max()求最大值.
                    maxWidth = Math.Max(maxWidth, line.WidthIncludingTrailingWhitespace);
                }
                // The loop stops only once the index has moved past the paragraph's text length.
                if (li > paragraph.TextLength)
                {
                    break;
                }
            }

        }

        // 返回高度和宽度组成的Size.
        return new Size(maxWidth, currentTop - top);
    }

    // 渲染文本字体的相关属性(字类型/字体样式/字重).
    GenericTextRunProperties GetDefaultProperties(TopicNode topicNode)
    {
        // 设置字体样式.
        Typeface typeface = new Typeface(topicNode.View.TopicNodeStyle.TextStyle.CurrentFontFamily,
            topicNode.View.TopicNodeStyle.TextStyle.FontStyle,
            topicNode.View.TopicNodeStyle.TextStyle.FontWeight,
            FontStretches.Normal);

        // 设置其他字体属性.
        double emSize;
        // A font size of 0 falls back to 12.
        if (topicNode.View.TopicNodeStyle.TextStyle.FontSize == 0)
        {
            emSize = 12;
        }
        else
        {
            emSize = topicNode.View.TopicNodeStyle.TextStyle.FontSize;
        }

        {
            GenericTextRunProperties defaultProperties = new GenericTextRunProperties(typeface, emSize, 0, null, GetTextColor(topicNode), null, BaselineAlignment.Baseline, System.Threading.Thread.CurrentThread.CurrentCulture);

            return defaultProperties;
        }
    }

    // 设置字体颜色.
    // 自动强转黑色.
    private Brush GetTextColor(TopicNode topicNode)
    {
        // Automatic font colors become black and other colors come from the topic's style.
        if (topicNode.View.TopicNodeStyle.TextStyle.FontColor.IsAutomatic)
        {
            return Brushes.Black;
        }
        else
        {
            return topicNode.View.TopicNodeStyle.TextStyle.CurrentFontColor;
        }
    }


    /// <summary>
    /// Needs at least one recorded line from a prior render pass, because Last() throws on an empty
    /// list.
    /// </summary>
    public List<LayoutLine> SplitIntoLines(double height, int s)
    {
        List<double> offsetOfBackground = _offsetOfEveryTexts;

        List<double> distance = new List<double>();
        // 从第一个开始生成,总数减1的下标偏移列表.
        for (int x = 0; x < offsetOfBackground.Count - 1; x++)
        {
            distance.Add(offsetOfBackground[x + 1] - offsetOfBackground[x]);
        }

        // The last line's extent runs to the content bottom.
        distance.Add(_designRectHeight - offsetOfBackground.Last());

        List<LayoutLine> listOfPagesList = new List<LayoutLine>();

        double last = 0;

        int zi = 0;
        while (zi < offsetOfBackground.Count)
        {
            // A page closes when line zi's bottom lies more than height below the page start, and
            // the next page begins at that line's top. With tops 0, 40, 80, 120, content height
            // 150 and height 100, zi = 2 gives 120 > 100, producing {Start 0, Height 80}, and the
            // last page is {Start 80, Height 70}.
            if ((offsetOfBackground[zi] + distance[zi] - last) > height)
            {
                listOfPagesList.Add(new LayoutLine { StartIndex = s + listOfPagesList.Count, Start = last, Height = _offsetOfEveryTexts[zi] - last });

                last = offsetOfBackground[zi];
            }
            zi++;
        }

        // The remainder from the last break to the content bottom always forms the final slice,
        // even when no break occurred.
        LayoutLine lastpage = new LayoutLine { StartIndex = s + listOfPagesList.Count, Start = last, Height = _designRectHeight - last };
        listOfPagesList.Add(lastpage);

        return listOfPagesList;
    }

    /// <summary>
    /// Automatic colors resolve to black, matching GetTextColor, and this canvas is passed to the
    /// rich-text parser as its resolver.
    /// </summary>
    public Brush GetAutomaticColor()
    {
        return Brushes.Black;
    }
}
