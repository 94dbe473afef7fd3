using System;
using System.Text;
using System.Windows.Media.TextFormatting;

namespace MineTro.Gui.Controls.RichTextRender
{
    /// <summary>
    /// Serves the runs of one parsed paragraph to the WPF text formatter: text runs as characters,
    /// line breaks as end of line, embedded images as they are.
    /// </summary>
    public class ParagraphTextSource : TextSource
    {
        public ParagraphTextSource(NMRichTextParagraph textParagraph)
        {
            TextParagraph = textParagraph;
        }

        public NMRichTextParagraph TextParagraph { get; private set; }

        public override System.Windows.Media.TextFormatting.TextRun GetTextRun(int textSourceCharacterIndex)
        {
            int offsetInsideRun;
            object run = TextParagraph.GetRunAtOffset(textSourceCharacterIndex, out offsetInsideRun);
            var textRun = run as global::TextRun;
            if (textRun != null)
            {
                if (textRun.IsLineBreak)
                    return new TextEndOfLine(1);
                return new TextCharacters(textRun.Text, offsetInsideRun, textRun.Length - offsetInsideRun, textRun.TextRunProperties);
            }
            var image = run as global::EmbeddedImage;
            if (image != null)
                return image;
            return new TextEndOfParagraph(1);
        }

        public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit)
        {
            var text = new StringBuilder();
            foreach (var run in TextParagraph.TextRunList)
            {
                if (text.Length >= textSourceCharacterIndexLimit)
                    break;
                var textRun = run as global::TextRun;
                text.Append(textRun != null && !textRun.IsLineBreak ? textRun.Text : "\n");
            }
            int length = Math.Min(text.Length, textSourceCharacterIndexLimit);
            var range = new CharacterBufferRange(text.ToString(0, length), 0, length);
            return new TextSpan<CultureSpecificCharacterBufferRange>(length, new CultureSpecificCharacterBufferRange(null, range));
        }

        public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex)
        {
            return textSourceCharacterIndex;
        }
    }
}
