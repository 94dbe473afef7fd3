using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;
using MineTro.Data;
using MineTro.Gui.View.NodeParts;
using MineTro.Search;
using MineTro.Utils;

namespace MineTro.Gui.Controls.FlexibleLine
{
    /// <summary>
    /// The text of a line topic, written along its line. While the text is edited, a flat edit box
    /// stands at the start of the line; the topic's visual hosts it.
    /// </summary>
    internal class FlexibleLabelControl : Canvas, INMTextFormatEditTarget, IDisposable
    {
        private readonly FlexibleLabelModel _model;

        private FlexibleLabelRenderer _renderer;

        private FlexibleLineShape _shape;

        private RichTextViewEditBox _editBox;

        private long _curveVersion;

        public FlexibleLabelControl(TopicNode topicNode)
        {
            TopicNode = topicNode;
            _model = new FlexibleLabelModel(FlowDirection.LeftToRight);
            Focusable = true;
        }

        public event EventHandler EnterEdit;

        public event EventHandler BeforeExitEdit;

        public event EventHandler<GenericEventArgs<Point>> TextEditorLocationChanged;

        public TopicNode TopicNode { get; private set; }

        public bool EnableEditing { get; set; }

        public UIElement TextEditor
        {
            get { return _editBox; }
        }

        public RichTextBox EditTextBox
        {
            get { return _editBox; }
        }

        /// <summary>
        /// Binds the label to the shape of the topic part it is placed in, and follows its line.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (_shape != null) {
                return;
            }

            var part = this.FindParent<TopicNodePart>();
            _shape = part == null ? null : part.ShapeModel as FlexibleLineShape;
            if (_shape == null) {
                return;
            }

            _model.Bind(_shape, TopicNode);
            _shape.OnModelChanged += OnShapeChanged;
            OnShapeChanged(_shape, EventArgs.Empty);
            _renderer = new FlexibleLabelRenderer(_model);
            Children.Add(_renderer);
        }

        private void OnShapeChanged(object sender, EventArgs e)
        {
            _model.SetCurveFigure(_shape.Figure, ++_curveVersion);
        }

        public void SwitchToEditMode(object parameter)
        {
            if (_editBox != null || !EnableEditing) {
                return;
            }

            _editBox = new RichTextViewEditBox(this)
            {
                MinWidth = 40,
                TopicNode = TopicNode,
                AutomaticColorResolver = _model
            };
            var converter = new NMRichTextConverter { ColorSetProvider = TopicNode.Map, AutomaticColorResolver = _model };
            var document = new FlowDocument();
            if (TopicNode.Topic.NMText != null) {
                document.Blocks.AddRange(converter.FromXml(TopicNode.Topic.NMText));
            }

            _editBox.Document = document;
            _editBox.TextInfoChanged += OnEditTextChanged;
            EnterEdit.RaiseEvent(this, EventArgs.Empty);
            if (_model.CurveFigure != null) {
                TextEditorLocationChanged.RaiseEvent(this, new GenericEventArgs<Point>(_model.CurveFigure.StartPoint));
            }

            _editBox.Focus();
            _editBox.SelectAll();
        }

        public void SwitchToCommonMode()
        {
            if (_editBox == null) {
                return;
            }

            BeforeExitEdit.RaiseEvent(this, EventArgs.Empty);
            _editBox.TextInfoChanged -= OnEditTextChanged;
            _editBox.Dispose();
            _editBox = null;
        }

        public void OnSelectionChanged(SearchResultDescriptor descriptor)
        {
            SwitchToEditMode(null);
            if (_editBox != null) {
                _editBox.SelectSearchResult(descriptor);
            }
        }

        private void OnEditTextChanged(object sender, EventArgs e)
        {
            if (TopicNode.Topic.IsTextChanging) {
                return;
            }

            using (UndoManager.BeginGroup(TopicNode)) {
                var converter = new NMRichTextConverter { ColorSetProvider = TopicNode.Map };
                TopicNode.Topic.NMText = converter.ToXml(_editBox.Document, ResourceStrings.GetDecodedString(32254));
            }
        }

        #region INMTextFormatEditTarget

        public IAutomaticColorResolver AutomaticColorResolver
        {
            get { return _model; }
        }

        public bool IsAvailableForTextEditing
        {
            get { return TopicNode.Topic != null && TopicNode.Topic.NMText != null; }
        }

        public FontFamily FontFamily
        {
            get { return _model.FontFamily; }
        }

        public double FontSize
        {
            get { return _model.FontSize; }
        }

        public FontWeight FontWeight
        {
            get { return _model.FontWeight; }
        }

        public FontStyle FontStyle
        {
            get { return _model.FontStyle; }
        }

        public void SetNMTextWithUndo(UndoManager undoManager, XElement nmText)
        {
            using (undoManager.BeginGroup()) {
                TopicNode.Topic.NMText = nmText;
            }
        }

        public void ForceUpdate()
        {
            if (_shape != null) {
                OnShapeChanged(_shape, EventArgs.Empty);
            }
        }

        public void Save()
        {
            if (_editBox != null) {
                _editBox.RaiseTextInfoChanged();
            }
        }

        #endregion

        public void Dispose()
        {
            SwitchToCommonMode();
            if (_shape != null) {
                _shape.OnModelChanged -= OnShapeChanged;
            }

            if (_renderer != null) {
                _renderer.Dispose();
            }

            _model.Dispose();
        }
    }
}
