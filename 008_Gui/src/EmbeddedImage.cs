/*
 * Wraps a bitmap as a fixed-size object that a WPF TextFormatter can lay out inline with text,
 * where it takes up a single character position. Format reports the stored size as the width, the
 * height and the baseline, so the whole image sits above the baseline. Draw then turns the
 * baseline origin into a top-left corner.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using MineTro.Gui.Controls.RichTextRender;

internal class EmbeddedImage : TextEmbeddedObject
{
    public EmbeddedImage(BitmapImage image, Size size, GenericTextRunProperties property)
    {
        _size = size;
        _image = image;
        this._properties = property;
    }

    public override LineBreakCondition BreakAfter { get { return LineBreakCondition.BreakPossible; } }

    public override LineBreakCondition BreakBefore { get { return LineBreakCondition.BreakPossible; } }

    public override Rect ComputeBoundingBox(bool rightToLeft, bool sideways)
    {
        return new Rect(new Point(0, 0),_size);
    }

    public override void Draw(System.Windows.Media.DrawingContext drawingContext, Point origin, bool rightToLeft, bool sideways)
    {
        // The origin lies on the baseline, and the baseline equals the height (see Format), so
        // moving up by the height gives the top-left corner. For example, an origin Y of 40 with a
        // height of 16 draws from Y 24.
        var location = new Point(origin.X, origin.Y - _size.Height);
        drawingContext.DrawImage(_image,new Rect(location,_size));
    }

    public override TextEmbeddedObjectMetrics Format(double remainingParagraphWidth)
    {
        return new TextEmbeddedObjectMetrics(_size.Width, _size.Height, _size.Height);
    }

    public override bool HasFixedSize
    {
        get { return true; }
    }

    public override CharacterBufferReference CharacterBufferReference
    {
        get { return new CharacterBufferReference();}
    }

    public override int Length
    {
        // The length of 1 matches the one position that NMRichTextParagraph counts for each
        // non-TextRun entry.
        get { return 1; }
    }

    public override TextRunProperties Properties
    {
        get { return _properties; }
    }

    private BitmapImage _image;
    private Size _size;
    private GenericTextRunProperties _properties;
}
