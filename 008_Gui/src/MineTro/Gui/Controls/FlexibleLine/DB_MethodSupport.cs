/*
 * Holds the data types for a text layout split into lines. VisualInfo records an embedded visual's
 * rectangle and baseline, and TextLayoutPlan describes one laid-out line of a paragraph: its first
 * character, character count, curves and visuals. PlanTextEventArg carries an old and a new
 * layout, each keyed by paragraph and mapping to that paragraph's array of line plans. A paragraph
 * counts as wrapped when its array holds more than one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MineTro.Gui.Controls.RichTextRender;

namespace MineTro.Gui.Controls.FlexibleLine
{
    public class VisualInfo
    {
        public object Visual { get; set; }
        public Rect OriginalRectangle { get; set; }
        public double Baseline { get; set; }
        public object TextRun { get; set; }
    }
    public class TextLayoutPlan
    {
        private NMRichTextParagraph _TextParagraph;

        public TextLayoutPlan()
        {
            // Starts with an empty array so callers can enumerate Visuals without checking for
            // null.
            this.Visuals = new VisualInfo[] { };
        }

        public NMRichTextParagraph TextParagraph
        {
            get { return _TextParagraph; }
            set { _TextParagraph = value; }
        }
        public int StartTextPosition { get; set; }
        public int CharCount { get; set; }
        public double TextAreaLength { get; set; }
        public double Height { get; set; }
        public PathFigure BaseCurve { get; set; }
        public PathFigure TextCurve { get; set; }
        public double LineLength { get; set; }
        public VisualInfo[] Visuals { get; set; }
    }

    public class PlanTextEventArg : EventArgs
    {
        public bool IsCanceled { get; set; }
        public Dictionary<NMRichTextParagraph, TextLayoutPlan[]> OldPlan { get; set; }
        public Dictionary<NMRichTextParagraph, TextLayoutPlan[]> NewPlan { get; set; }
        /// <summary>
        /// Flattens every paragraph's lines in the dictionary's enumeration order; OldPlan must be
        /// set before this is enumerated.
        /// </summary>
        public IEnumerable<TextLayoutPlan> OldLines {
            get
            {
                foreach (TextLayoutPlan[] paragraph in OldPlan.Values)
                    foreach (TextLayoutPlan line in paragraph) yield return line;
            }
        }
        public IEnumerable<TextLayoutPlan> NewLines
        {
            get
            {
                foreach (TextLayoutPlan[] paragraph in NewPlan.Values)
                    foreach (TextLayoutPlan line in paragraph) yield return line;
            }
        }
        /// <summary>
        /// Arrays of length 0 or 1 are not wrapped, so only paragraphs split over two or more lines
        /// are returned.
        /// </summary>
        public IEnumerable<NMRichTextParagraph> GetWrapedParagraphOfOldPlan()
        {
            return OldPlan.Keys.Where(e => OldPlan[e].Length > 1);
        }

        public IEnumerable<NMRichTextParagraph> GetWrapedParagraphOfNewPlan()
        {
            return NewPlan.Keys.Where(e => NewPlan[e].Length > 1);
        }
        /// <summary>
        /// For example, a paragraph with 1 line in the old plan and 3 in the new is returned, as is
        /// one missing from the old plan with 2 lines; one with 2 lines in both is not. The old
        /// wrapped set is recomputed for each candidate.
        /// </summary>
        public IEnumerable<NMRichTextParagraph> GetNewlyWrapedParagraphs()
        {
            return GetWrapedParagraphOfNewPlan().Where(e => !GetWrapedParagraphOfOldPlan().Contains(e));
        }
    }


}
