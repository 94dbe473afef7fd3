using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace MineTro.Gui.Controls.RichTextRender
{
    /// <summary>
    /// Text run properties that hold the values they are given, for the rich text renderers.
    /// </summary>
    public class GenericTextRunProperties : TextRunProperties
    {
        private Typeface _typeface;
        private double _emSize;
        private double _emHintingSize;
        private TextDecorationCollection _textDecorations;
        private Brush _foregroundBrush;
        private Brush _backgroundBrush;
        private BaselineAlignment _baselineAlignment;
        private CultureInfo _culture;

        public GenericTextRunProperties(Typeface typeface, double size, double hintingSize, TextDecorationCollection textDecorations,
            Brush foregroundBrush, Brush backgroundBrush, BaselineAlignment baselineAlignment, CultureInfo culture)
        {
            _typeface = typeface;
            _emSize = size;
            _emHintingSize = hintingSize;
            _textDecorations = textDecorations;
            _foregroundBrush = foregroundBrush;
            _backgroundBrush = backgroundBrush;
            _baselineAlignment = baselineAlignment;
            _culture = culture;
        }

        public override Typeface Typeface { get { return _typeface; } }

        public override double FontRenderingEmSize { get { return _emSize; } }

        public override double FontHintingEmSize { get { return _emHintingSize; } }

        public override TextDecorationCollection TextDecorations { get { return _textDecorations; } }

        public override Brush ForegroundBrush { get { return _foregroundBrush; } }

        public override Brush BackgroundBrush { get { return _backgroundBrush; } }

        public override BaselineAlignment BaselineAlignment { get { return _baselineAlignment; } }

        public override CultureInfo CultureInfo { get { return _culture; } }

        public override TextRunTypographyProperties TypographyProperties { get { return null; } }

        public override TextEffectCollection TextEffects { get { return null; } }

        public override NumberSubstitution NumberSubstitution { get { return null; } }

        public void SetFontRenderingEmSize(double emSize)
        {
            _emSize = emSize;
        }

        public void SetForegroundBrush(Brush foregroundBrush)
        {
            _foregroundBrush = foregroundBrush;
        }

        public void SetTextDecorations(TextDecorationCollection textDecorations)
        {
            _textDecorations = textDecorations;
        }
    }
}
