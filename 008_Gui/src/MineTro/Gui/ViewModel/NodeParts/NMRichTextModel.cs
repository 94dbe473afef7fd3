using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Xml.Linq;
using MineTro.Data;
using MineTro.Gui.Controls.RichTextRender;
using MineTro.Gui.ViewModel.Shapes;
using MineTro.Utils;

namespace MineTro.Gui.ViewModel.NodeParts
{
    /// <summary>
    /// The text part of a topic: parses the topic's rich text, wraps it at the text width the
    /// topic's layout gives (or at most MaxPossibleWidth) and reports the size it needs.
    /// </summary>
    public class NMRichTextModel : INodePart, IAutomaticColorResolver
    {
        /// <summary>
        /// The space kept between the text and the edges of the part.
        /// </summary>
        public static readonly Thickness textInnerThickness = new Thickness(4, 2, 4, 2);

        private readonly ITopicShapeModel _shape;
        private readonly FlowDirection _flowDirection;
        private readonly List<NMRichTextParagraph> _paragraphs = new List<NMRichTextParagraph>();
        private readonly List<LineLayout> _links = new List<LineLayout>();
        private Size _size;
        private double _textHeight;
        private double _firstLineHeight;

        public NMRichTextModel(ITopicShapeModel shape, TopicNode topicNode, FlowDirection flowDirection, bool enableAutoUpdate = true)
        {
            _shape = shape;
            TopicNode = topicNode;
            _flowDirection = flowDirection;
            EnableAutoUpdate = enableAutoUpdate;
            if (enableAutoUpdate)
            {
                TopicNode.Topic.TextChanged += OnTopicTextChanged;
                TopicNode.View.IsEditingChanged += OnIsEditingChanged;
            }
            UpdateInner();
        }

        public event EventHandler SizeChanged;

        public event EventHandler TextInfoChanged;

        public event EventHandler IsEditingChanged;

        public TopicNode TopicNode { get; private set; }

        public bool EnableAutoUpdate { get; private set; }

        public Point Location { get; set; }

        public Size Size
        {
            get { return _size; }
            private set
            {
                if (_size != value)
                {
                    _size = value;
                    SizeChanged.RaiseEvent(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The widest that text grows before it wraps, when the topic gives no text width.
        /// </summary>
        public double MaxPossibleWidth
        {
            get { return 300d; }
        }

        /// <summary>
        /// The lowest the part can be made: one line of text.
        /// </summary>
        public double TextMinHeight
        {
            get { return _firstLineHeight + textInnerThickness.Top + textInnerThickness.Bottom; }
        }

        /// <summary>
        /// The distance from the top of the part to the top of the text, which is centred in the part.
        /// </summary>
        public double TextInnerTopPosition { get; private set; }

        public IEnumerable<NMRichTextParagraph> FormattedParagraphs
        {
            get { return _paragraphs; }
        }

        public XElement TextXML
        {
            get { return TopicNode.Topic.NMText; }
        }

        public IColorSetProvider ColorSetProvider
        {
            get { return TopicNode.Map; }
        }

        public FontFamily FontFamily
        {
            get { return TopicNode.View.TopicNodeStyle.TextStyle.CurrentFontFamily; }
        }

        public double FontSize
        {
            get { return TopicNode.View.TopicNodeStyle.TextStyle.FontSize == 0 ? 12 : TopicNode.View.TopicNodeStyle.TextStyle.FontSize; }
        }

        public FontWeight FontWeight
        {
            get { return TopicNode.View.TopicNodeStyle.TextStyle.FontWeight; }
        }

        public FontStyle FontStyle
        {
            get { return TopicNode.View.TopicNodeStyle.TextStyle.FontStyle; }
        }

        public Brush Foreground
        {
            get { return GetAutomaticColor(); }
        }

        public Brush GetAutomaticColor()
        {
            return _shape.AutomaticTextBrush;
        }

        public Brush GetBackgroundBrush()
        {
            return Brushes.Transparent;
        }

        /// <summary>
        /// Parses the topic's text again and recalculates the size.
        /// </summary>
        public void UpdateInner()
        {
            _paragraphs.Clear();
            _links.Clear();
            var properties = new GenericTextRunProperties(new Typeface(FontFamily, FontStyle, FontWeight, FontStretches.Normal), FontSize, 0, null, Foreground, null, BaselineAlignment.Baseline, System.Threading.Thread.CurrentThread.CurrentCulture);
            RichTextParser.Parse(TextXML == null ? new XNode[0] : TextXML.Nodes(), properties, null, _paragraphs, _links, ColorSetProvider, this, _flowDirection, false, false);
            RecalculateSize();
            TextInfoChanged.RaiseEvent(this, EventArgs.Empty);
        }

        public void SetNMTextWithUndo(UndoManager undoManager, XElement nmText)
        {
            using (undoManager.BeginGroup())
            {
                TopicNode.Topic.NMText = nmText;
            }
        }

        /// <summary>
        /// The narrowest the text can be made: the width of its widest word.
        /// </summary>
        public double GetMinTextWidth()
        {
            double width = 0;
            TextFormatter formatter = TextFormatter.Create();
            foreach (NMRichTextParagraph paragraph in _paragraphs)
            {
                int start = 0;
                while (start < paragraph.TextLength)
                {
                    using (TextLine line = formatter.FormatLine(new ParagraphTextSource(paragraph), start, 1, paragraph.ParagraphProperties, null))
                    {
                        width = Math.Max(width, line.Width);
                        start += Math.Max(1, line.Length);
                    }
                }
            }
            return width;
        }

        /// <summary>
        /// Measures the text at its width and sets the part's size, and the link areas for GetLinkForPosition.
        /// </summary>
        public void RecalculateSize()
        {
            TextFormatter formatter = TextFormatter.Create();
            double width = TopicNode.View.TopicShapeLayout.TextWidth;
            if (double.IsNaN(width))
            {
                width = 0;
                foreach (NMRichTextParagraph paragraph in _paragraphs)
                {
                    using (TextLine line = formatter.FormatLine(new ParagraphTextSource(paragraph), 0, 300000, paragraph.ParagraphProperties, null))
                    {
                        width = Math.Max(width, line.WidthIncludingTrailingWhitespace);
                    }
                }
                width = Math.Min(width, MaxPossibleWidth);
            }

            foreach (LineLayout link in _links)
            {
                link.CharacterBounds.Clear();
            }
            double y = 0;
            foreach (NMRichTextParagraph paragraph in _paragraphs)
            {
                int start = 0;
                do
                {
                    using (TextLine line = formatter.FormatLine(new ParagraphTextSource(paragraph), start, Math.Max(1, width + 1), paragraph.ParagraphProperties, null))
                    {
                        if (y == 0)
                        {
                            _firstLineHeight = line.Height;
                        }
                        AddLinkBounds(paragraph, line, start, y);
                        start += line.Length;
                        y += line.Height;
                    }
                }
                while (start < paragraph.TextLength);
            }
            _textHeight = y;

            double height = Math.Max(y, double.IsNaN(TopicNode.View.TopicShapeLayout.PreferTextHeight) ? 0 : TopicNode.View.TopicShapeLayout.PreferTextHeight);
            TextInnerTopPosition = (height - y) / 2;
            Size = new Size(width + textInnerThickness.Left + textInnerThickness.Right, height + textInnerThickness.Top + textInnerThickness.Bottom);
        }

        /// <summary>
        /// Makes the part as high as the row it stands in, with the text centred.
        /// </summary>
        public void SetMaxHeight(double height)
        {
            if (height > Size.Height)
            {
                TextInnerTopPosition = (height - textInnerThickness.Top - textInnerThickness.Bottom - _textHeight) / 2;
                Size = new Size(Size.Width, height);
            }
        }

        internal LineLayout GetLinkForPosition(Point position)
        {
            var inText = new Point(position.X, position.Y - TextInnerTopPosition);
            return _links.FirstOrDefault(link => link.CharacterBounds.Any(bounds => bounds.Contains(inText)));
        }

        private void AddLinkBounds(NMRichTextParagraph paragraph, TextLine line, int lineStart, double y)
        {
            int offset = 0;
            foreach (object run in paragraph.TextRunList)
            {
                var textRun = run as global::TextRun;
                int length = textRun != null ? textRun.Length : 1;
                int start = Math.Max(offset, lineStart);
                int end = Math.Min(offset + length, lineStart + line.Length);
                LineLayout link = end > start ? _links.FirstOrDefault(l => l.Runs.Contains(run)) : null;
                if (link != null)
                {
                    foreach (TextBounds bounds in line.GetTextBounds(start, end - start))
                    {
                        Rect rect = bounds.Rectangle;
                        rect.Offset(textInnerThickness.Left, textInnerThickness.Top + y);
                        link.CharacterBounds.Add(rect);
                    }
                }
                offset += length;
            }
        }

        private void OnTopicTextChanged(object sender, EventArgs e)
        {
            UpdateInner();
        }

        private void OnIsEditingChanged(object sender, EventArgs e)
        {
            IsEditingChanged.RaiseEvent(this, EventArgs.Empty);
        }
    }
}
