/*
 * Keeps one paragraph's properties and an ordered list of runs, and maps between character offsets
 * and runs. Each global TextRun counts as its Length characters, and every other entry, such as an
 * EmbeddedImage, counts as one. GetRunAtOffset, TextLength and GetOffsetOf all use this rule, so
 * they agree as long as the list is not changed between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.TextFormatting;

namespace MineTro.Gui.Controls.RichTextRender
{
    public class NMRichTextParagraph
    {
        public GenericTextParagraphProperties ParagraphProperties
        {
            get
            {
                return _paragraphProperties;
            }
        }

        public List<object> TextRunList
        {
            get
            {
                return textRunList;
            }
        }

        private List<object> textRunList = new List<object>();

        private GenericTextParagraphProperties _paragraphProperties;

        public NMRichTextParagraph(GenericTextParagraphProperties paragrapProperties)
        {
            _paragraphProperties = paragrapProperties;
        }

        /// <summary>
        /// Walks the runs while adding up a start offset, and returns the first run whose span
        /// contains index, putting index minus that run's start into offsetInsideRun. Example: with
        /// runs of length 3, an image, then length 4, index 4 skips 3 and then 1 and lands in the
        /// third run at offset 0, while index 3 returns the image. Any index at or past the total
        /// length gives null and offset 0.
        /// </summary>
        internal object GetRunAtOffset(int index, out int offsetInsideRun)
        {
            int curIndex = 0;
            foreach (var run in textRunList)
            {
                var textRun = run as global::TextRun;
                if (textRun != null)
                {
                    if (textRun.Length + curIndex <= index)
                    {
                        curIndex += textRun.Length;
                    }
                    else
                    {
                        offsetInsideRun = index - curIndex;
                        return textRun;
                    }
                    continue;
                }

                // Any entry that is not a TextRun takes up exactly one position.
                var image = run as global::EmbeddedImage;
                if (curIndex + 1 <= index)
                {
                    curIndex += 1;
                }
                else
                {
                    offsetInsideRun = 0;
                    return image;
                }
            }
            offsetInsideRun = 0;
            return null;
        }

        public int TextLength
        {
            get
            {
                return this.GetParagraphLength();
            }
        }

        /// <summary>
        /// Recomputed on every call by summing the whole list, so the cost grows with the number of
        /// runs.
        /// </summary>
        private int GetParagraphLength()
        {
            int sum = 0;
            foreach (var run in textRunList)
            {
                if (run is global::TextRun)
                {
                    sum += ((global::TextRun)run).Length;
                }
                else
                {
                    sum += 1;
                }
            }
            return sum;
        }

        /// <summary>
        /// Sums the lengths of the entries before the given run, comparing by reference. If run is
        /// not in the list, the loop reaches the end and the result equals the paragraph's total
        /// length, the same value as TextLength.
        /// </summary>
        internal int GetOffsetOf(object run)
        {
            int offset = 0;
            int index = 0;
            while (index < textRunList.Count)
            {
                if (run == textRunList[index])
                {
                    return offset;
                }
                if (textRunList[index] is global::TextRun)
                {
                    offset += ((global::TextRun)textRunList[index]).Length;
                }
                else
                {
                    offset++;
                }

                index++;
            }
            return offset;
        }
    }
}
