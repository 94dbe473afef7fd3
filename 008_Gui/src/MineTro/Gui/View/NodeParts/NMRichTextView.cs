/*
 * Draws a topic's rich text on a canvas and puts an editable rich text box over it while the topic
 * is being edited. When the model allows auto update, the constructor subscribes to model events,
 * and the text, size and editing changes run through InvokeOrDispatch so that layout and drawing
 * happen on the UI thread. While editTextBox exists, OnRender draws nothing and the box shows a
 * document loaded from the model's XML. Edits in the box are written back to the topic as XML,
 * together with the caret offset, inside one undo group. Moving the pointer over a link shows a
 * tooltip whose Tag holds that link, and Ctrl+left click then navigates to it. Dispose removes the
 * edit box first and then detaches the model events.
 */
namespace MineTro.Gui.View.NodeParts
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;
    using Data;
    using Extensibility;
    using Gui.Controls;
    using Gui.Controls.FlexibleLine;
    using Gui.Controls.RichTextRender;
    using Search;
    using Utils;
    using ViewModel.NodeParts;

    /// <summary>
    /// Represents a canvas that renders the rich text of a topic.
    /// </summary>
    public class NMRichTextView : Canvas, IDisposable, INMTextFormatEditTarget
    {
        #region Private fields

        /// <summary>
        /// Non-null exactly while the editing UI is shown; CreateTextEditBox is the only place that
        /// assigns it, and DisposeTextEditBox is the only place that clears it.
        /// </summary>
        private RichTextViewEditBox editTextBox;
        private NMRichTextModel model;
        private bool isTopicSelected;

        #endregion

        #region Properties

        internal RichTextViewEditBox EditBox
        {
            get
            {
                return this.editTextBox;
            }
        }

        public NMRichTextModel TextModel
        {
            get
            {
                return this.model;
            }
        }
        
        /// <summary>
        /// Selecting shows an I-beam cursor and takes keyboard focus, but only away from the
        /// map-related elements listed, so focus held by any other control is left alone.
        /// Deselecting clears IsEditing and removes the box.
        /// </summary>
        public bool IsTopicSelected
        {
            get
            {
                return this.isTopicSelected;
            }

            set
            {
                this.isTopicSelected = value;

                if (value)
                {
                    this.Cursor = Cursors.IBeam;
                    if (Keyboard.FocusedElement is MapVisual || Keyboard.FocusedElement is NMRichTextView || Keyboard.FocusedElement is RichTextViewEditBox || Keyboard.FocusedElement is FlexibleLabelControl || Keyboard.FocusedElement is TopicNodePart || Keyboard.FocusedElement is ScrollViewer)
                    {
                        Keyboard.Focus(this);
                    }

                    // CreateTextEditBox returns at once when a box already exists, so selecting an
                    // already edited topic again does not build a second box.
                    if (this.TopicNode.View.IsEditing)
                    {
                        this.CreateTextEditBox();
                    }
                }
                else
                {
                    this.Cursor = null;
                    // DisposeTextEditBox returns early when there is no box, so it does no harm if
                    // clearing IsEditing also leads to a dispose.
                    this.TopicNode.View.IsEditing = false;
                    this.DisposeTextEditBox();
                }
            }
        }

        public TopicNode TopicNode
        {
            get
            {
                return this.model.TopicNode;
            }
        }

        #endregion

        #region Events

        public event EventHandler OnTextEditModeChanged;

        public event EventHandler OnTextUpdated;

        #endregion

        #region Constructors

        /// <summary>
        /// Event handlers are attached only when EnableAutoUpdate is set; otherwise the view never
        /// refreshes from the model and never forwards focus. Unregister in Dispose still runs, and
        /// removing a handler that was never added has no effect.
        /// </summary>
        public NMRichTextView(NMRichTextModel model)
        {
            this.model = model;

            if (model.EnableAutoUpdate)
            {
                this.Register();
            }

            // To enable WPF control event bubbling while NOT BEEING in Edit mode 
            this.Focusable = true;
            this.FocusVisualStyle = null;
        }

        /// <summary>
        /// Forwards focus to the edit box while it exists, so that keys typed after the canvas gets
        /// focus reach the box.
        /// </summary>
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (this.editTextBox != null)
            {
                this.editTextBox.Focus();
            }
        }

        #endregion

        #region Private methods

        private void Register()
        {
            this.GotFocus += this.OnGotFocus;
            this.model.TextInfoChanged += this.OnModelTextChanged;
            this.model.SizeChanged += this.OnSizeChanged;
            this.model.IsEditingChanged += this.OnIsEditingChanged;
        }

        private void Unregister()
        {
            this.GotFocus -= this.OnGotFocus;
            this.model.TextInfoChanged -= this.OnModelTextChanged;
            this.model.SizeChanged -= this.OnSizeChanged;
            this.model.IsEditingChanged -= this.OnIsEditingChanged;
        }

        #endregion

        #region PreviewEvents

        /// <summary>
        /// Override of the <see cref="FrameworkElement.OnPreviewKeyDown(KeyEventArgs)"/>
        /// When the topic is selected and not being edited, a letter or digit key starts the text editing.
        /// While editing, Enter, Escape or Insert end the editing and Ctrl+Enter inserts a new paragraph.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Key handling applies only to a selected topic; an unselected view lets the event
            // pass unchanged.
            if (!this.isTopicSelected)
            {
                return;
            }

            if (this.editTextBox == null)
            {
                // In the WPF Key enum, D0 to Z is one contiguous range holding the digits and then
                // the letters. With Ctrl held, editing does not start, so Ctrl shortcuts keep
                // working. The event is not marked handled, so after the box opens with all text
                // selected, the key keeps routing.
                if (((e.Key >= Key.D0 && e.Key <= Key.Z) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                    && System.Windows.Input.Keyboard.Modifiers.IsEqualToAny(new[] { ModifierKeys.None, ModifierKeys.Alt, ModifierKeys.Shift }))
                {
                    this.CreateTextEditBox();
                    this.editTextBox.SelectAll();
                }
            }
            else
            {
                // Because && binds tighter than ||, this reads as (Enter without Shift or Ctrl) or
                // Escape or Insert. Shift+Enter falls through to the box's own handling.
                if (e.Key == Key.Return && System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift && System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Control || e.Key == Key.Escape || e.Key == Key.Insert)
                {
                    // Insert ends editing at once and leaves the event unhandled.
                    if (e.Key == Key.Insert)
                    {
                        this.TopicNode.View.IsEditing = false;
                        this.DisposeTextEditBox();
                    }
                    else
                    {
                        // Enter and Escape are marked handled and the box is removed later at
                        // Background priority, after the current input has been processed, instead
                        // of inside the key handler.
                        this.Dispatcher.BeginInvoke(
                            (Action)(() =>
                                {
                                    this.TopicNode.View.IsEditing = false;
                                    this.DisposeTextEditBox();
                                }),
                            DispatcherPriority.Background);
                        e.Handled = true;
                    }
                }

                if (e.Key == Key.Return)
                {
                    // Ctrl+Enter is excluded above, so it reaches this point and adds a paragraph
                    // at the caret rather than ending the edit.
                    if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        this.editTextBox.InsertParagraphAtCaret();
                    }
                }
            }

            base.OnPreviewKeyDown(e);
        }

        private void OnIsEditingChanged(object sender, EventArgs e)
        {
            this.OnTextEditChanged();
        }

        private void OnTextEditChanged()
        {
            if (this.model.TopicNode.View.IsEditing)
            {
                this.CreateTextEditBox();
            }
            else
            {
                this.DisposeTextEditBox();
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            // While a button is held (for example during a drag), the current tooltip stays as it
            // is.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                // When button is pressed, do not change tooltip
                return;
            }

            // Yields the link layout under the pointer, or null when the pointer is not over a
            // link.
            var link = this.model.GetLinkForPosition(e.GetPosition(this));
            if (link == null)
            {
                // Close previous tooltip. Use ToolTip.IsOpen, because setting ToolTip=null does not immediatelly hide the tooltip.
                if (this.ToolTip != null)
                {
                    ((ToolTip)this.ToolTip).IsOpen = false;
                }

                this.ToolTip = null;
            }
            else
            {
                var toolTip = this.ToolTip as ToolTip;
                if (toolTip == null)
                {
                    // Create new ToolTip with new Tag
                    var content = BuildToolTipContent(link);
                    var newToolTip = new ToolTip() { Content = content, Tag = link };
                    toolTip = newToolTip;
                    this.ToolTip = toolTip;
                }
                else if (toolTip.Tag != link)
                {
                    // Close previous tooltip. Use ToolTip.IsOpen, because setting ToolTip=null does not immediatelly hide the tooltip.
                    if (this.ToolTip != null)
                    {
                        ((ToolTip)this.ToolTip).IsOpen = false;
                    }

                    // Create new ToolTip with new Tag
                    var content = BuildToolTipContent(link);
                    var newToolTip = new ToolTip() { Content = content, Tag = link };
                    toolTip = newToolTip;
                    this.ToolTip = toolTip;
                }

                toolTip.IsOpen = true;
            }
        }

        /// <summary>
        /// Builds the tooltip body. External links show their URL text above the bold hint, while
        /// internal hyperlinks show only the hint.
        /// </summary>
        internal static StackPanel BuildToolTipContent(LineLayout link)
        {
            var panel = new StackPanel();
            var nmLink = new NMLink() { Url = link.LineText };
            if (!nmLink.IsInternalHyperlink)
            {
                panel.Children.Add(new TextBlock() { Text = link.LineText });
            }

            panel.Children.Add(
                new TextBlock()
                    {
                        FontWeight = FontWeights.Bold, Text = "Click to open targetBeisei hyperlink".Localize()
                    });

            return panel;
        }

        /// <summary>
        /// Closes explicitly through IsOpen before clearing the property, for the same reason given
        /// in the mouse move handler.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Close tooltip
            if (this.ToolTip != null)
            {
                ((ToolTip)this.ToolTip).IsOpen = false;
            }

            this.ToolTip = null;

            base.OnMouseLeave(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
            {
                // The link to follow is taken from the tooltip's Tag, so Ctrl+click navigates only
                // while the mouse move handler has a link tooltip in place. Otherwise the click
                // goes to the base handling.
                var link = this.ToolTip != null ? ((ToolTip)this.ToolTip).Tag as LineLayout : null;
                if (link != null)
                {
                    NMLinkHelper.NavigateToLink(new NMLink() {Url = link.LineText}, this.TopicNode, System.Windows.Application.Current.MainWindow as IApplicationContext);
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Invokes specified action, if the dispatcher thread has access; otherwise, dispatches the operation to the Dispatcher.
        /// </summary>
        /// <param name="action">The action to be invoked.</param>
        private void InvokeOrDispatch(Action action)
        {
            // On the UI thread the action runs inline. From any other thread it is queued
            // asynchronously, so the caller returns before the action has run.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Model size changes may arrive off the UI thread, so the layout work is routed
            // through the dispatcher.
            this.InvokeOrDispatch(this.OnModelTextSizeChanged);
        }

        private void OnModelTextSizeChanged()
        {
            // Resizes the box to the new model size, then asks WPF to measure again, since
            // MeasureOverride reports the model size.
            if (this.editTextBox != null)
            {
                this.ResetTextEditBoxPositionSize();
            }

            this.InvalidateMeasure();
        }

        private void OnModelTextChanged(object sender, EventArgs e)
        {
            // IsTextChanging is read now rather than inside the queued action, because the flag
            // may have changed by the time a dispatched action runs.
            var containsXmlChange = this.TopicNode.Topic.IsTextChanging;
            this.InvokeOrDispatch(
                () =>
                {
                    this.ResetTextEditBoxPositionSize();
                    if (this.editTextBox != null)
                    {
                        // The box's document is reloaded from XML only while editing and only when
                        // the topic flagged a text change. Any other notification just resizes and
                        // redraws.
                        if (containsXmlChange)
                        {
                            this.ResetDocument();
                        }
                    }

                    this.InvalidateMeasure();
                    RenderingHelper.InvalidateRender(this);
                });
        }

        #endregion

        /// <summary>
        /// The size offered by the parent is ignored. Both measure and arrange always report the
        /// model's size, and children such as the edit box are laid out against that size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(this.model.Size);
            return this.model.Size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(this.model.Size);
            return this.model.Size;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // While editing, the edit box shows the text, so nothing is drawn underneath it.
            if (this.editTextBox != null)
            {
                return;
            }

            // Filling the whole area with a transparent brush makes the canvas hit-testable
            // everywhere, including gaps between lines, so mouse moves and clicks reach it.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(this.model.Size));

            // A printout that hides the topics' text marks their map so on the printing thread.
            if (ContextRelatedProperty.GetValue(this.TopicNode.Map, "HideTopicText", false))
                return;

            // A map-level flag chooses between the base panel rendering and the TextFormatter line
            // layout below.
            bool renderAsStrings = this.TopicNode.Map.GetValue<bool>("RenderAsStrings", false);
            if (renderAsStrings)
            {
                base.OnRender(drawingContext);
            }
            else
            {
                this.RenderTextFormatter(drawingContext);
            }

            // Raised after every completed render. It is not raised when drawing stops early for
            // editing or hidden text.
            this.OnTextUpdated.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Renders the strings with TextFormatter.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        private void RenderTextFormatter(DrawingContext drawingContext)
        {
            // Safe initialization of a formatter:
            var formatter = TextFormatter.Create();

            // Lines start at the left inset. The first line starts at the top inset plus the
            // model's inner top offset, which is the same offset ResetTextEditBoxPositionSize uses
            // for the box.
            Thickness textRenderSize = NMRichTextModel.textInnerThickness;
            var x = textRenderSize.Left;

            var y = textRenderSize.Top + this.model.TextInnerTopPosition;

            // Paragraphs are stacked with no extra spacing: each line moves y down by its
            // TextHeight.
            foreach (var textParagraph in this.model.FormattedParagraphs)
            {
                int textSourceStart = 0;

                // A do-while formats at least one line, so an empty paragraph with TextLength 0
                // still takes up one line of height.
                do
                {
                    TextLineBreak textLineBreak = null;
                    // Wrap width is the model width minus the left and right insets, plus one. For
                    // example, width 100 with insets 4 and 4 gives 93. The floor of 1 keeps the
                    // width positive for very small sizes.
                    double widthWithIndentation = Math.Max(
                        1,
                        this.model.Size.Width - NMRichTextModel.textInnerThickness.Left - NMRichTextModel.textInnerThickness.Right + 1);

                    using (var textLine = formatter.FormatLine(new ParagraphTextSource(textParagraph), textSourceStart, widthWithIndentation, textParagraph.ParagraphProperties, textLineBreak))
                    {
                        // Advancing by the line's length in characters moves to where the next
                        // line begins; the loop ends when the paragraph's text is used up.
                        textSourceStart += textLine.Length;

                        var point = new System.Windows.Point(x, y);

                        if (textLine.WidthIncludingTrailingWhitespace > textLine.Width
                            && textSourceStart >= textParagraph.TextLength)
                        {
                            if (textParagraph.ParagraphProperties.TextAlignment
                                == TextAlignment.Right)
                            {
                                point.X -= textLine.WidthIncludingTrailingWhitespace - textLine.Width;
                            }

                            if (textParagraph.ParagraphProperties.TextAlignment
                            == TextAlignment.Center)
                            {
                                point.X -= (textLine.WidthIncludingTrailingWhitespace - textLine.Width) / 2;
                            }
                        }

                        textLine.Draw(drawingContext, point, InvertAxes.None);

                        y += textLine.TextHeight;

                        textLineBreak = textLine.GetTextLineBreak();
                    }
                }
                while (textSourceStart < textParagraph.TextLength);
            }
        }

        #region Type creation

        private void CreateTextEditBox()
        {
            // A view that is not auto-updating never gets an edit box, and an existing box is
            // kept.
            if (!this.model.EnableAutoUpdate)
            {
                return;
            }

            if (this.editTextBox != null)
            {
                return;
            }

            // Zero padding, margin and border, no background and the model's font settings make
            // the box start at the canvas origin and show the text in the same font the model
            // uses.
            this.editTextBox = new RichTextViewEditBox(this)
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                FontFamily = this.model.FontFamily,
                FontStyle = this.model.FontStyle,
                FontWeight = this.model.FontWeight,
                Foreground = this.model.Foreground,
                Background = null,
                FontSize = this.model.FontSize,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BorderThickness = new Thickness(0, 0, 0, 0),
                TopicNode = this.model.TopicNode
            };

            // The document is loaded and the caret placed before TextInfoChanged is subscribed, so
            // filling the box does not trigger a write back to the topic.
            this.ResetDocument();
            this.ResetTextEditBoxPositionSize();

            var spellCheckEnabled = Settings.Shared.EnableSpellCheck;
            SpellCheck.SetIsEnabled(this.editTextBox, spellCheckEnabled);

            this.Children.Add(this.editTextBox);
            this.editTextBox.AutomaticColorResolver = (this.model);
            this.editTextBox.TextInfoChanged += this.OnEditTextChanged;
            this.editTextBox.Focus();
            // When opened by a left click still in progress over the view, the click point is
            // handed to the box so it can place the caret there. Otherwise all text is selected.
            if (this.IsMouseOver && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                this.editTextBox.SetPendingClickPoint(Mouse.GetPosition(this.editTextBox));
            }
            else
            {
                this.editTextBox.SelectAll();
            }

            // Redraw so that OnRender, which now returns early, no longer paints the formatted
            // text under the box.
            RenderingHelper.InvalidateRender(this);

            this.OnTextEditModeChanged.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reuses the box's current FlowDocument when there is one and replaces all its blocks with
        /// paragraphs converted from the model's XML.
        /// </summary>
        private void ResetDocument()
        {
            var converter = new NMRichTextConverter()
            {
                ColorSetProvider = this.model.ColorSetProvider,
                AutomaticColorResolver = this.model
            };

            IEnumerable<Paragraph> lines = converter.FromXml(this.model.TextXML);

            var doc = this.editTextBox.Document == null ? new FlowDocument() : this.editTextBox.Document;
            doc.Blocks.Clear();
            doc.Blocks.AddRange(lines);
            this.editTextBox.Document = doc;
            // Restores the caret from the offset stored by SetNodeTextFromEditTextBox. When that
            // offset lies past the new content (for example 500 in a 20-symbol document),
            // GetPositionAtOffset returns null and the caret goes to the start.
            var offset = this.editTextBox.Document.ContentStart.GetPositionAtOffset(this.TopicNode.View.CaretOffset);
            if (offset == null)
            {
                offset = this.editTextBox.Document.ContentStart;
            }

            this.editTextBox.CaretPosition = offset;
        }

        private void OnEditTextChanged(object sender, EventArgs e)
        {
            // While the topic's text is being changed, box updates are not written back, so the
            // change is not echoed into the topic again.
            if (this.TopicNode.Topic.IsTextChanging)
            {
                return;
            }

            this.SetNodeTextFromEditTextBox();
        }

        /// <summary>
        /// Resets the position and size of the text edit box to match the text model.
        /// </summary>
        private void ResetTextEditBoxPositionSize()
        {
            if (this.editTextBox == null)
            {
                return;
            }

            // A model with zero width or height collapses the box to 0 by 0 instead of leaving it
            // at its old size.
            if (this.model.Size.Height == 0 || this.model.Size.Width == 0)
            {
                this.editTextBox.Width = 0;
                this.editTextBox.Height = 0;
                return;
            }

            this.editTextBox.Width = this.model.Size.Width;

            // The box is inset by TextInnerTopPosition at the top and bottom. For example, height
            // 40 with offset 5 gives a box 30 high placed at y 5; its left edge stays at 0.
            this.editTextBox.Height = this.model.Size.Height - (this.model.TextInnerTopPosition * 2);

            Canvas.SetTop(this.editTextBox, this.model.TextInnerTopPosition);
        }

        private void DisposeTextEditBox()
        {
            if (this.editTextBox == null)
            {
                return;
            }

            this.Children.Remove(this.editTextBox);
            // The handler is detached before Dispose, so tearing down the box cannot write its
            // text back to the topic.
            this.editTextBox.TextInfoChanged -= this.OnEditTextChanged;
            this.editTextBox.Dispose();
            this.editTextBox = null;
            RenderingHelper.InvalidateRender(this);

            this.OnTextEditModeChanged.RaiseEvent(this, EventArgs.Empty);
            // A still-selected topic takes keyboard focus back from the removed box, except when a
            // menu item has focus, so an open menu keeps it.
            if (this.IsTopicSelected)
            {
                if (!(Keyboard.FocusedElement is MenuItem))
                {
                    Keyboard.Focus(this);
                }
            }
        }

        #endregion

        private void SetNodeTextFromEditTextBox()
        {
            // The new XML and the caret offset are both assigned inside one undo group.
            using (UndoManager.BeginGroup(this.TopicNode))
            {
                var converter = new NMRichTextConverter() { ColorSetProvider = this.model.ColorSetProvider };

                this.TopicNode.Topic.NMText = converter.ToXml(this.editTextBox.Document, ResourceStrings.GetDecodedString(32254));
                // The offset is measured in symbols from ContentStart, which is the same unit
                // ResetDocument passes to GetPositionAtOffset, so a reload puts the caret back in
                // the same place.
                this.TopicNode.View.CaretOffset = this.editTextBox.Document.ContentStart.GetOffsetToPosition(this.editTextBox.CaretPosition);
            }
        }

        #region INMTextSelectable

        /// <summary>
        /// Gets a value indicating whether the presentation that implements this interface
        /// is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.model.TopicNode.View.IsEditing;
            }

            // Setting true opens the box when the model allows it. Setting false only clears
            // IsEditing here.
            set
            {
                this.model.TopicNode.View.IsEditing = value;

                if (this.editTextBox == null)
                {
                    if (value && (this.model.EnableAutoUpdate == true))
                    {
                        this.CreateTextEditBox();
                    }
                }
            }
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Disposes the text edit box and unregisters this instance from the model events.
        /// </summary>
        public void Dispose()
        {
            this.DisposeTextEditBox();
            this.Unregister();
        }

        #endregion

        #region INMTextSelectable impl

        public bool IsAvailableForTextEditing
        {
            // Editing needs a topic that has rich text.
            get { return this.TopicNode.Topic != null && this.TopicNode.Topic.NMText != null; }
        }

        #endregion

        internal Brush GetBackgroundBrush()
        {
            return this.model.GetBackgroundBrush();
        }

        #region ISearchResult

        public void ShowSearchResult(SearchResultDescriptor obj)
        {
            // The box is created before IsEditing is set, then the search hit is selected inside
            // it.
            this.CreateTextEditBox();
            this.TopicNode.View.IsEditing = true;

            this.editTextBox.SelectSearchResult(obj);
        }

        #endregion

        public void SetNMTextWithUndo(UndoManager undoManager, System.Xml.Linq.XElement nmText)
        {
            this.model.SetNMTextWithUndo(undoManager, nmText);
        }

        #region INMTextFormatEditTarget

        /// <summary>
        /// Returns null while no edit box exists.
        /// </summary>
        System.Windows.Controls.RichTextBox INMTextFormatEditTarget.EditTextBox
        {
            get
            {
                return this.EditBox;
            }
        }

        public FontFamily FontFamily
        {
            get
            {
                return this.model.FontFamily;
            }
        }

        public double FontSize
        {
            get
            {
                return this.model.FontSize;
            }
        }

        public FontWeight FontWeight
        {
            get
            {
                return this.model.FontWeight;
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return this.model.FontStyle;
            }
        }

        public void ForceUpdate()
        {
            // Hands the update to the model; the view redraws when the model raises its change
            // events.
            this.model.UpdateInner();
        }

        public void Save()
        {
            // Raising the box's TextInfoChanged runs OnEditTextChanged, which stores the box
            // content and caret offset in the topic unless a topic text change is in progress.
            this.editTextBox.RaiseTextInfoChanged();
        }

        public IAutomaticColorResolver AutomaticColorResolver
        {
            // The model is the same color resolver that is handed to the edit box and the XML
            // converter.
            get { return this.model; }
        }

        #endregion
    }
}
