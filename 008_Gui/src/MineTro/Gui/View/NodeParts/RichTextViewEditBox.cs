/*
 * Rich text box for editing a topic node's text, raising TextInfoChanged after every text change
 * and when asked. All boxes share one static command popup whose target is the box that last got
 * keyboard focus; Dispose releases it only if this box still holds it. Callers may queue a click
 * point or caret offset before the box loads, and Loaded re-adds the command bindings and applies
 * one queued request. A paste sets a flag so the next text change re-imports formatting
 * attributes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MineTro.Data;
using System.Collections.Generic;
using MineTro.Gui.Controls;
using MineTro.Search;
using MineTro.Utils;

namespace MineTro.Gui.View.NodeParts
{
    public class RichTextViewEditBox : RichTextBox, IDisposable
    {
        /// <summary>
        /// This event get fired when the text content get changed.
        /// </summary>
        public event EventHandler TextInfoChanged;

        /// <summary>
        /// TopicNode attached to the editor box
        /// </summary>
        public TopicNode TopicNode { get; set; }

        /// <summary>
        /// Throws NullReferenceException while TopicNode is unset.
        /// </summary>
        public Topic Topic
        {
            get { return TopicNode.Topic; }
        }

        public RichTextViewEditBox(INMTextFormatEditTarget editTarget)
        {
            editTarget_ = editTarget;
            AutomaticColorResolver = new GenericAutomaticColorResolver(() => Brushes.Black);
            Loaded += RichTextViewEditBox_Loaded;
            DataObject.AddPastingHandler(this, RichTextViewEditBox_Paste);

            // A new box claims the shared popup only when no box holds it; later focus changes
            // reassign it.
            if (commandBinding.RichTextBoxTarget == null)
                commandBinding.RichTextBoxTarget = this;
            RequestBringIntoView += RichTextViewEditBox_RequestBringIntoView;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            commandBinding.RichTextBoxTarget = this;
        }

        private bool isRequestingBringIntoView;

        private bool IsRequestingBringIntoView
        {
            get { return isRequestingBringIntoView; }
            set { isRequestingBringIntoView = value; }
        }

        void RichTextViewEditBox_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Empty target rectangles are left unhandled, so default scrolling deals with them.
            if (e.TargetRect.IsEmpty)
                return;
            // BringIntoView below raises this event again on the same box. The guard lets that
            // inner request pass unhandled, while the outer one is marked handled and replaced.
            if (IsRequestingBringIntoView)
                return;

            IsRequestingBringIntoView = true;

            try
            {
                e.Handled = true;
                BringIntoView( e.TargetRect.GetInflated( 20 ) );
            }
            finally
            {
                IsRequestingBringIntoView = false;
            }

        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Controls.RichTextBox.TextChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Mirrors the caret's Run weight and style into its NM attributes as the strings
            // "true" or "false". This is skipped when the caret's parent is not a Run.
            var selectedItem = CaretPosition.Parent as Run;
            if (selectedItem != null)
            {
                var attr = NMTextAttributes.GetNMAttributes(selectedItem);
                attr.Bold = selectedItem.FontWeight == FontWeights.Bold ? "true" : "false";
                attr.Italic = selectedItem.FontStyle == FontStyles.Italic ? "true" : "false";
            }

            if (pastePerforming)
            {
                // The flag is cleared before importing, so text changes caused by the import
                // itself do not import again. The import runs once per paste.
                pastePerforming = false;
                var converter = new NMRichTextConverter(TopicNode, false);
                converter.ImportAttributes(Document); 
            }
            base.OnTextChanged(e);
            // Raised after base handling, so listeners see the completed change.
            TextInfoChanged.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the Paste event of the RichTextViewEditBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DataObjectPastingEventArgs"/> instance containing the event data.</param>
        private void RichTextViewEditBox_Paste(object sender, DataObjectPastingEventArgs e)
        {
            // Only marks the paste; the pasted data is neither inspected nor changed here.
            pastePerforming = true;
        }

        private void RichTextViewEditBox_Loaded(object sender, RoutedEventArgs e)
        {
            // this will re-apply commands with new data
            RichTextEditBoxCommandBinding.AddCommandBindings(this, new DirectValueProvider<IEnumerable<INMTextFormatEditTarget>>(new [] { editTarget_}));

            // A pending click point wins over a pending offset. Because of the return, an offset
            // queued alongside it stays pending until a later Loaded.
            if (selectTextIfViewBecomeFocused.HasValue)
            {
                var p = selectTextIfViewBecomeFocused.Value;

                MoveCursorPosition(p);

                selectTextIfViewBecomeFocused = null;
                return;
            }

            if (selectCursorPositionIfIfViewBecomeFocused.HasValue)
            {
                MoveCursorPosition(selectCursorPositionIfIfViewBecomeFocused.Value);
                selectCursorPositionIfIfViewBecomeFocused = null;
                return;
            }

            // With nothing queued and no selection, the whole text is selected.
            if (Selection.IsEmpty)
            {
                this.SelectAll();
            }
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // A non-empty selection is kept. Otherwise the caret jumps to the mouse position,
            // snapped to the nearest text, so menu commands act there.
            if (!Selection.IsEmpty) return;
            var ptr = Mouse.GetPosition( this );

            var tp = GetPositionFromPoint(ptr, true);
            if (tp != null)
                CaretPosition = tp;            
        }

        /// <summary>
        /// Gets or sets the automatic color resolver.
        /// </summary>
        /// <value>The automatic color resolver.</value>
        public IAutomaticColorResolver AutomaticColorResolver { get; set; }

        /// <summary>
        /// Pending caret requests set before loading; each is consumed once by the Loaded handler.
        /// </summary>
        private Point? selectTextIfViewBecomeFocused = null;
        private int? selectCursorPositionIfIfViewBecomeFocused = null;

        private INMTextFormatEditTarget editTarget_;

        /// <summary>
        /// Static, so one popup instance serves every box in the process.
        /// </summary>
        private static RichTextEditCommandPopup commandBinding = new RichTextEditCommandPopup();
        /// <summary>
        /// Set by the pasting handler and cleared by the next OnTextChanged.
        /// </summary>
        private bool pastePerforming;

        /// <summary>
        /// call TextInfoChanged event handler
        /// </summary>
        internal void RaiseTextInfoChanged()
        {
            TextInfoChanged.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the point where the caret is placed once the box is loaded
        /// </summary>
        internal void SetPendingClickPoint(Point p)
        {
            selectTextIfViewBecomeFocused = p;
        }

        internal void SetPendingCaretOffset(int cursorPosition)
        {
            selectCursorPositionIfIfViewBecomeFocused = cursorPosition;
        }

        private void MoveCursorPosition(int cursorPosition)
        {
            // Offset 0 is the first insertion position after ContentStart, and each further unit
            // is one more insertion position. For example, offset 3 makes four forward steps. If
            // the document runs out first, the caret is left where it was.
            var tp = Document.ContentStart;
            tp = tp.GetNextInsertionPosition(LogicalDirection.Forward);
            for (var n = 0; n < cursorPosition && tp != null; n++)
            {
                tp = tp.GetNextInsertionPosition(LogicalDirection.Forward);
            }

            if (tp != null)
            {
                CaretPosition = tp;
            }

        }

        /// <summary>
        /// Moves the caret to a specified point
        /// </summary>
        /// <param name="p">Point to move the caret to</param>
        private void MoveCursorPosition(Point p)
        {
            var tp = GetPositionFromPoint(p, true);
            if (tp != null)
            {
                CaretPosition = tp;
            }
        }

        /// <summary>
        /// Same effect as RaiseTextInfoChanged.
        /// </summary>
        internal void NotifyTextInfoChanged()
        {
            TextInfoChanged.RaiseEvent(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            DataObject.RemovePastingHandler(this, RichTextViewEditBox_Paste);
            if (ReferenceEquals(commandBinding.RichTextBoxTarget, this))
                commandBinding.RichTextBoxTarget = null;
        }

        internal void InsertParagraphAtCaret()
        {
            var selStart = this.CaretPosition;
            // InsertParagraphBreak splits the paragraph at the caret, and the caret moves to the
            // start of the new paragraph.
            this.CaretPosition = selStart.InsertParagraphBreak();
        }

        internal void SelectSearchResult(SearchResultDescriptor searchResultDescriptor)
        {
            // Start and Start + Length are counted in GetPoint's units from the document start.
            Selection.Select(GetPoint(Document.ContentStart, searchResultDescriptor.Start), GetPoint(Document.ContentStart, searchResultDescriptor.Start + searchResultDescriptor.Length));
        }

        /// <summary>
        /// Walks forward one symbol at a time, counting a step only when the symbol behind the
        /// pointer is text, or when nothing is behind it at the document start. Element tags are
        /// passed without counting. For x = 2 over a paragraph holding the run "ab": the start
        /// position counts 1, the two tags count nothing, and the position after 'a' counts 2. The
        /// pointer returned then sits after 'b'. When x is zero or less, start is returned
        /// unchanged.
        /// </summary>
        public static TextPointer GetPoint(TextPointer start, int x)
        {
            var intermediatePointer = start;
            int n = 0;
            while (n < x && intermediatePointer != null)
            {
                if (intermediatePointer.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.Text ||
                    intermediatePointer.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.None)
                {
                    n++;
                }

                if (intermediatePointer.GetPositionAtOffset(1, LogicalDirection.Forward) == null)
                {
                    // At the end of the content, the last valid pointer is returned even if fewer
                    // than x steps were counted.
                    return intermediatePointer;
                }
                intermediatePointer = intermediatePointer.GetPositionAtOffset(1, LogicalDirection.Forward);
            }
            return intermediatePointer;
        }
    }
}
