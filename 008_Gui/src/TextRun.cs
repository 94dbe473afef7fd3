/*
 * Represents a span of paragraph text with its run properties and source XML node, or a line break
 * made with the boolean constructor. Paragraph offset calculations depend on Length: a line break
 * counts as one character, and any other run counts as its text's length.
 */
using System.Xml.Linq;
using MineTro.Gui.Controls.RichTextRender;

internal class TextRun
{
    internal GenericTextRunProperties TextRunProperties
    {
        get
        {
            return _textRunProperties;
        }
    }

    public TextRun(GenericTextRunProperties textRunProperties, string text, XElement runNode)
    {
        _textRunProperties = textRunProperties;
        _text = text;
        RunNode = runNode;
    }

    /// <summary>
    /// Leaves the properties, text and node unset and stores only the line-break flag.
    /// </summary>
    public TextRun(bool isLineBreak)
    {
        IsLineBreak = isLineBreak;
    }

    public XElement RunNode { get; private set; }

    public string Text
    {
        get
        {
            return _text;
        }
        set
        {
            _text = value;
        }
    }

    public int Length
    {
        get
        {
            if (!_isLineBreak)
            {
                return _text.Length;
            }
            return 1;
        }
    }

    public bool IsLineBreak
    {
        get { return _isLineBreak; }
        set { _isLineBreak = value; }
    }

    private GenericTextRunProperties _textRunProperties;
    private string _text;
    private bool _isLineBreak;
}
