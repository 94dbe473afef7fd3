using System.Windows;
using System.Windows.Media.TextFormatting;

namespace MineTro.Gui.Controls.RichTextRender
{
    /// <summary>
    /// Paragraph properties that hold the values they are given, for the rich text renderers.
    /// </summary>
    public class GenericTextParagraphProperties : TextParagraphProperties
    {
        private FlowDirection _flowDirection;
        private TextAlignment _textAlignment;
        private bool _firstLineInParagraph;
        private bool _alwaysCollapsible;
        private TextRunProperties _defaultTextRunProperties;
        private TextWrapping _textWrap;
        private double _lineHeight;
        private double _indent;

        public GenericTextParagraphProperties(FlowDirection flowDirection, TextAlignment textAlignment, bool firstLineInParagraph,
            bool alwaysCollapsible, TextRunProperties defaultTextRunProperties, TextWrapping textWrap, double lineHeight, double indent)
        {
            _flowDirection = flowDirection;
            _textAlignment = textAlignment;
            _firstLineInParagraph = firstLineInParagraph;
            _alwaysCollapsible = alwaysCollapsible;
            _defaultTextRunProperties = defaultTextRunProperties;
            _textWrap = textWrap;
            _lineHeight = lineHeight;
            _indent = indent;
        }

        public override FlowDirection FlowDirection { get { return _flowDirection; } }

        public override TextAlignment TextAlignment { get { return _textAlignment; } }

        public override bool FirstLineInParagraph { get { return _firstLineInParagraph; } }

        public override bool AlwaysCollapsible { get { return _alwaysCollapsible; } }

        public override TextRunProperties DefaultTextRunProperties { get { return _defaultTextRunProperties; } }

        public override TextWrapping TextWrapping { get { return _textWrap; } }

        public override double LineHeight { get { return _lineHeight; } }

        public override double Indent { get { return _indent; } }

        public override TextMarkerProperties TextMarkerProperties { get { return null; } }

        public override double ParagraphIndent { get { return 0; } }

        public void SetTextAlignment(TextAlignment textAlignment)
        {
            _textAlignment = textAlignment;
        }
    }
}
