using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using System;
using System.Windows.Forms;
using MineTro.Data.Graphics;
using System.Drawing;
using NScribe;
using MineTro.Search;
using MineTro.Common;
using System.Xml.Serialization;

namespace MineTro.Data
{
    /// <summary>
    /// Represents a branch in a map and all its <see cref="NMMapBranch.Graphics">Graphics</see> are the children.
    /// </summary>
    public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable, IFilter
    {
        #region Private Methods

        void _attachedGraphics_ItemAdded(object sender, GenericEventArgs<NMGraphic> e)
        {
            e.Value.IsLinkedGraphics = true;
            e.Value.Branch = this;

            // in order to maintain a standard and get a clear ordering, we always make the smallest value less 
            // then the new added item
            int smallestOrderValue = 0;
            bool changed = false;
            foreach (NMGraphic gr in this.AttachedGraphics)
            {
                if (gr != e.Value)
                {
                    if (gr.InternalOrdering < smallestOrderValue)
                        smallestOrderValue = gr.InternalOrdering;

                    if (gr.InternalOrdering == e.Value.InternalOrdering)
                        changed = true;
                }
            }

            // if the value we are about to change is the same as another value that exists,
            // or if the order value is 0, we need to force a change because of always putting new items at
            // the front
            if (changed || e.Value.InternalOrdering == 0)
            {
                if (smallestOrderValue > 0)
                    smallestOrderValue = 0;
                e.Value.InternalOrdering = --smallestOrderValue;
            }

            // std. ordering
            _attachedGraphics.Sort(delegate(NMGraphic one, NMGraphic two)
            {
                if (one.InternalOrdering != two.InternalOrdering)
                    return one.InternalOrdering < two.InternalOrdering ? -1 : 1;
                return 0;
            });

            this.OnInvalidateArea(e.Value.Bounds);
            if (Map != null)
                Map.Graphic_Added(e.Value);

            this.OnGraphicAdded(e.Value);
        }

        #endregion


        #region Events

        #region BranchAdded
        /// <summary>
        /// Raises the <see cref="BranchAdded"/> event.
        /// </summary>
        protected virtual void OnBranchAdded(NMMapBranch br)
        {
            if (br == null)
                return;
            this.OnBranchAdded(new GenericRoutedEventArgs<NMMapBranch>(br));
        }

        protected virtual void OnBranchAdded(GenericRoutedEventArgs<NMMapBranch> e)
        {
            this.RaiseEvent(OnBranchAddedEvent, e);
        }

        public event EventHandler<GenericRoutedEventArgs<NMMapBranch>> BranchAdded
        {
            add { AddHandler(OnBranchAddedEvent, value); }
            remove { RemoveHandler(OnBranchAddedEvent, value); }
        }
        #endregion

        #region BranchRemoved
        /// <summary>
        /// Raises the <see cref="BranchRemoved"/> event.
        /// </summary>
        protected virtual void OnBranchRemoved(NMMapBranch br)
        {
            if (br == null)
                return;
            this.OnBranchRemoved(new GenericRoutedEventArgs<NMMapBranch>(br));
        }

        protected virtual void OnBranchRemoved(GenericRoutedEventArgs<NMMapBranch> e)
        {
            this.RaiseEvent(BranchRemovedEvent, e);
        }

        public event EventHandler<GenericRoutedEventArgs<NMMapBranch>> BranchRemoved
        {
            add { AddHandler(BranchRemovedEvent, value); }
            remove { RemoveHandler(BranchRemovedEvent, value); }
        }
        #endregion


        #region GraphicAdded
        /// <summary>
        /// Raises the <see cref="GraphicAdded"/> event.
        /// </summary>
        protected virtual void OnGraphicAdded(NMGraphic gr)
        {
            if (gr == null)
                return;
            this.OnGraphicAdded(new GenericRoutedEventArgs<NMGraphic>(gr));
        }

        protected virtual void OnGraphicAdded(GenericRoutedEventArgs<NMGraphic> e)
        {
            this.RaiseEvent(GraphicAddedEvent, e);
        }

        public event System.EventHandler<GenericRoutedEventArgs<NMGraphic>> GraphicAdded
        {
            add { AddHandler(GraphicAddedEvent, value); }
            remove { RemoveHandler(GraphicAddedEvent, value); }
        }
        #endregion

        #region GraphicRemoved
        /// <summary>
        /// Raises the <see cref="GraphicRemoved"/> event.
        /// </summary>
        protected virtual void OnGraphicRemoved(NMGraphic gr)
        {
            if (gr == null)
                return;
            this.OnGraphicRemoved(new GenericRoutedEventArgs<NMGraphic>(gr));
        }

        protected virtual void OnGraphicRemoved(GenericRoutedEventArgs<NMGraphic> e)
        {
            this.RaiseEvent(GraphicRemovedEvent, e);
        }

        public event EventHandler<GenericRoutedEventArgs<NMGraphic>> GraphicRemoved
        {
            add { AddHandler(GraphicRemovedEvent, value); }
            remove { RemoveHandler(GraphicRemovedEvent, value); }
        }
        #endregion

        #endregion

        #region Properties

        #region ChildrenConnectionSide
        /// <summary>
        /// Gets or sets which side the connections to the children should be on.
        /// </summary>
        public virtual ConnectionSide ChildrenConnectionSide
        {
            get { return _chidrenConnectSide; }
            set
            {
                if (Equals(_chidrenConnectSide, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ChildrenConnectionSize")))
                {
                    IsDirty = true;
                    ConnectionSide oldValue = _chidrenConnectSide;
                    UndoManager.Add(this, delegate { ChildrenConnectionSide = oldValue; });
                    _chidrenConnectSide = value;
                    OnChildrenConnectionSideChanged(new GenericOldNewValueEventArgs<ConnectionSide>(oldValue, value));
                }
            }
        }

        protected virtual void OnChildrenConnectionSideChanged(GenericOldNewValueEventArgs<ConnectionSide> e)
        {
            if (ChildrenConnectionSideChanged != null)
                ChildrenConnectionSideChanged(this, e);
        }

        public event EventHandler<GenericOldNewValueEventArgs<ConnectionSide>> ChildrenConnectionSideChanged;
        #endregion

        #region EnclosedGraphics
        public NMList<NMEnclosedGraphic> EnclosedGraphics
        {
            get { return _enclosedGraphics; }
        }
        #endregion

        #region BranchNumber
        /// <summary>
        /// Gets the number of the branch.
        /// </summary>
        public int BranchNumber
        {
            get { return _branchNumber; }
            internal set
            {
                _branchNumber = value;
                if (BranchNumberChanged != null)
                    BranchNumberChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler BranchNumberChanged;
        #endregion
        #region BranchNumber
        internal int SetBranchesNumber(int seed)
        {
            foreach (NMMapBranch child in AllBranches(false))
            {
                child.BranchNumber = seed++;
                foreach (NMGraphic gr in child.AllGraphics(false, false))
                {
                    // the number is they are enumerated like this
                    // and this.AllGraphics is not enumerated in this fashion
                    // this is why I do it like this
                    gr.GraphicNumber = seed++;
                }
            }
            return seed;
        }

        #endregion

        #region IsEnclosedGraphic
        public bool IsEnclosedGraphic(NMGraphic gr)
        {
            if (gr == null)
                return false;
            if (this._enclosedGraphics == null)
                return false;
            foreach (NMEnclosedGraphic en in this.EnclosedGraphics)
                if (en.Graphic == gr)
                    return true;
            return false;
        }
        #endregion

        #region ConnectionGraphic
        /// <summary>
        /// Gets or sets the <see cref="ConnectionGraphic"/> that determines the way the children connect to this node.
        /// </summary>
        /// <value>The <see cref="ConnectionGraphic"/>.</value>
        public virtual ConnectionGraphic ConnectionGraphic
        {
            get
            {
                if (_connectionGraphic == null && Parent != null)
                {
                    if (Parent.Parent == null)
                        ConnectionGraphic = new NMTitleConnection();
                    else
                        ConnectionGraphic = new NMChildConnection();
                }
                return _connectionGraphic;
            }
            set
            {
                if (Equals(_connectionGraphic, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ConnectionGraphic")))
                {
                    IsDirty = true;
                    ConnectionGraphic oldValue = _connectionGraphic;
                    UndoManager.Add(this, delegate { ConnectionGraphic = oldValue; });
                    // if we already have a conn graphic, remove it
                    if (_connectionGraphic != null)
                    {
                        this.OnInvalidateArea(_connectionGraphic.Bounds);
                        _connectionGraphic.Branch = null;
                    }
                    _connectionGraphic = value;
                    // set the branch
                    if (_connectionGraphic != null)
                    {
                        _connectionGraphic.Branch = this;
                        _connectionGraphic.UpdateBounds();
                    }

                    OnConnectionGraphicChanged(new GenericEventArgs<ConnectionGraphic>(value));
                }
            }
        }

        protected virtual void OnConnectionGraphicChanged(GenericEventArgs<ConnectionGraphic> e)
        {
            if (this.ConnectionGraphicChanged != null)
                this.ConnectionGraphicChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<ConnectionGraphic>> ConnectionGraphicChanged;
        #endregion


        #region BranchNotes & EnclosedText properties

        /// <summary>
        /// Gets all the <see cref="NMAttachedText"/> attached to this.
        /// </summary>
        public NMList<NMAttachedText> BranchNotes
        {
            get { return this._branchNotes; }
        }
        #endregion

        #region TextMaxWidthSet
        /// <summary>
        /// Gets or sets a value indicating whether [text max width set].
        /// </summary>
        /// <value><c>true</c> if [text max width set]; otherwise, <c>false</c>.</value>
        public virtual bool TextMaxWidthSet
        {
            get { return _textMaxWidthSet; }
            set
            {
                if (Equals(_textMaxWidthSet, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "TextMaxWidthSet")))
                {
                    IsDirty = true;
                    bool oldValue = _textMaxWidthSet;
                    UndoManager.Add(this, delegate { TextMaxWidthSet = oldValue; });
                    _textMaxWidthSet = value;
                    OnTextMaxWidthSetChanged(new GenericEventArgs<bool>(value));
                    if (_textMaxWidthSet && TextMaxWidth > 300f)
                        TextMaxWidth = 300f;
                    EnclosedText_Changed();
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="TextMaxWidthSetChanged"/> event.
        /// </summary>
        protected virtual void OnTextMaxWidthSetChanged(GenericEventArgs<bool> e)
        {
            if (TextMaxWidthSetChanged != null)
                TextMaxWidthSetChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> TextMaxWidthSetChanged;
        #endregion

        #region TextMaxWidth
        /// <summary>
        /// Gets or sets the width of the enclosed text.
        /// </summary>
        /// <value>The width of the enclosed text.</value>
        public virtual float TextMaxWidth
        {
            get 
            {
                if (TextMaxWidthSet)
                    return _textMaxWidth;
                else if (Map != null && Map.DerivedTextMaxWidthSet())
                    return Map.DerivedTextMaxWidth();
                return 999999;
            }
            set
            {
                if (Equals(_textMaxWidth, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "TextMaxWidth")))
                {
                    IsDirty = true;
                    float oldValue = _textMaxWidth;
                    UndoManager.Add(this, delegate{ TextMaxWidth = oldValue; });
                    _textMaxWidth = value;
                    OnTextMaxWidthChanged(new GenericEventArgs<float>(value));
                    EnclosedText_Changed();
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="TextMaxWidthChanged"/> event.
        /// </summary>
        protected virtual void OnTextMaxWidthChanged(GenericEventArgs<float> e)
        {
            if (TextMaxWidthChanged != null)
                TextMaxWidthChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<float>> TextMaxWidthChanged;
        #endregion

        #region Hyperlinks
        /// <summary>
        /// Gets the hyperlinks attached to this.
        /// </summary>
        /// <value>The hyperlinks.</value>
        public NMList<NMHyperlink> Hyperlinks
        {
            get { return _hyperlinks; }
        }
        #endregion

        #region ChildrenHidden
        /// <summary>
        /// Gets or sets a value indicating whether [children hidden].
        /// </summary>
        /// <value><c>true</c> if [children hidden]; otherwise, <c>false</c>.</value>
        public virtual bool ChildrenHidden
        {
            get { return _childrenHidden; }
            set
            {
                if (Equals(_childrenHidden, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ChildrenHidden")))
                {
                    IsDirty = true;
                    bool oldValue = _childrenHidden;
                    UndoManager.Add(this, delegate { ChildrenHidden = oldValue; });
                    InvalidateTree(false);
                    // we just made them visible, (they need to be)
                    _childrenHidden = value;
                    ResizeForSuffixImages();
                    InvalidateTree(false);
                    OnInvalidateArea(BoundsOfShowAndHideImage());
                    OnChildrenHiddenChanged(this);
                }
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ChildrenHiddenChanged;
        #endregion

        #region CurrentDisplay
        /// <summary>
        /// Gets or sets the index of the current display for the case that this branch has multiple views saved.
        /// </summary>
        /// <value>The index of the current display.</value>
        public virtual int CurrentDisplay
        {
            get { return _currentDisplay; }
            set
            {
                if (Equals(_currentDisplay, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CurrentDisplay")))
                {
                    IsDirty = true;
                    int oldValue = _currentDisplay;
                    UndoManager.Add(this, delegate { CurrentDisplay = oldValue; });
                    _currentDisplay = value;
                    OnCurrentDisplayChanged(new GenericEventArgs<int>(value));
                }
            }
        }

        protected virtual void OnCurrentDisplayChanged(GenericEventArgs<int> e)
        {
            if (CurrentDisplayChanged != null)
                CurrentDisplayChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<int>> CurrentDisplayChanged;
        #endregion

        #region TextRelativePosition
        /// <summary>
        /// Gets or sets the branches' basic text content's relative position.
        /// </summary>
        /// <remarks>
        /// The relative position can be Left or Right.
        /// </remarks>
        public virtual TextRelativePosition TextRelativePosition
        {
            get { return _textRelativePosition; }
            set
            {
                if (Equals(_textRelativePosition, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "TextRelativePosition")))
                {
                    IsDirty = true;

                    BeginMovingGraphics();
                    try
                    {

                        TextRelativePosition oldValue = _textRelativePosition;
                        UndoManager.Add(this, delegate { TextRelativePosition = oldValue; });
                        _textRelativePosition = value;
                        if (!IsUndoingOrRedoing)
                        {
                            MainGraphic.BranchInternalLayoutManager.BranchTextPositionChanged(this);
                            RepositionOtherEnclosedGraphics();
                        }
                    }
                    finally
                    {
                        EndMovingGraphics();
                    }


                    OnTextRelativePositionChanged(new GenericEventArgs<TextRelativePosition>(value));
                    OnInvalidateArea(BranchBounds);
                    
                }
            }
        }

        protected virtual void OnTextRelativePositionChanged(GenericEventArgs<TextRelativePosition> e)
        {
            if (TextRelativePositionChanged != null)
                TextRelativePositionChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<TextRelativePosition>> TextRelativePositionChanged;
        #endregion

        #region ExpandedInOutlineView
        /// <summary>
        /// Gets or sets a value indicating whether [expand in outline view].
        /// </summary>
        /// <value><c>true</c> if [expand in outline view]; otherwise, <c>false</c>.</value>
        public virtual bool ExpandedInOutlineView
        {
            get { return _expandedInOutlineView; }
            set
            {
                if (Equals(_expandedInOutlineView, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ExpandedInOutlineView")))
                {
                    IsDirty = true;
                    bool oldValue = _expandedInOutlineView;
                    UndoManager.Add(this, delegate { ExpandedInOutlineView = oldValue; });
                    _expandedInOutlineView = value;
                    OnExpandedInOutlineViewChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="ExpandedInOutlineViewChanged"/> event.
        /// </summary>
        protected virtual void OnExpandedInOutlineViewChanged(GenericEventArgs<bool> e)
        {
            if (ExpandedInOutlineViewChanged != null)
                ExpandedInOutlineViewChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ExpandedInOutlineViewChanged;
        #endregion


        #region HasBoundary
        /// <summary>
        /// Gets or sets a value indicating whether this branch has a boundary.
        /// </summary>
        /// <value><c>true</c> if this <see cref="NMMapBranch"/> has boundary; otherwise, <c>false</c>.</value>
        public virtual bool HasBoundary
        {
            get { return _hasBoundary; }
            set
            {
                if (Equals(_hasBoundary, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "HasBoundary")))
                {
                    IsDirty = true;
                    bool oldValue = _hasBoundary;
                    UndoManager.Add(this, delegate { HasBoundary = oldValue; });
                    _hasBoundary = value;
                    if (_hasBoundary && Map != null && Map.Document != null &&
                        Map.Document.DefaultBoundarySettings != null)
                    {
                        BoundarySettings bs = Map.Document.DefaultBoundarySettings;
                        this.BoundarySettings.CornerStyle = bs.CornerStyle;
                        this.BoundarySettings.CurveRadius = bs.CurveRadius;
                        this.BoundarySettings.DrawsFill = bs.DrawsFill;
                        this.BoundarySettings.DrawsLine = bs.DrawsLine;
                        this.BoundarySettings.FillColor = bs.FillColor;
                        this.BoundarySettings.InheritsLineColor = bs.InheritsLineColor;
                        this.BoundarySettings.LineColor = bs.LineColor;
                        this.BoundarySettings.LineStyle = bs.LineStyle;
                        this.BoundarySettings.LineWidth = bs.LineWidth;
                        this.BoundarySettings.Margin = bs.Margin;
                    }
                    OnHasBoundaryChanged(new GenericEventArgs<bool>(value));
                    InvalidateBoundary(false);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="HasBoundaryChanged"/> event.
        /// </summary>
        protected virtual void OnHasBoundaryChanged(GenericEventArgs<bool> e)
        {
            if (HasBoundaryChanged != null)
                HasBoundaryChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> HasBoundaryChanged;
        #endregion

        #region BoundarySettings
        /// <summary>
        /// Gets the boundary settings for this.
        /// </summary>
        /// <value>The <see cref="BoundarySettings"/>.</value>
        public BoundarySettings BoundarySettings
        {
            get { return _boundarySettings; }
        }
        #endregion

        #region ShowChildrenOutlineNumbers
        /// <summary>
        /// Gets or sets a value indicating whether we will [show children outline numbers].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show children outline numbers]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool ShowChildrenOutlineNumbers
        {
            get { return _showChildrenOutlineNumbers; }
            set
            {
                if (Equals(_showChildrenOutlineNumbers, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowChildrenOutlineNumbers")))
                {
                    IsDirty = true;
                    bool oldValue = _showChildrenOutlineNumbers;
                    UndoManager.Add(this, delegate { ShowChildrenOutlineNumbers = oldValue; });

                    _showChildrenOutlineNumbers = value;
                    this.RefreshOutlineNumbers();
                    foreach (NMMapBranch br in this.AllBranches())
                        br.ResizeForEnclosedGraphics();
                    OnShowChildrenOutlineNumbersChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="ShowChildrenOutlineNumbersChanged"/> event.
        /// </summary>
        protected virtual void OnShowChildrenOutlineNumbersChanged(GenericEventArgs<bool> e)
        {
            if (ShowChildrenOutlineNumbersChanged != null)
                ShowChildrenOutlineNumbersChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowChildrenOutlineNumbersChanged;
        #endregion

        #region ResetChildrenOutlineNumbers
        /// <summary>
        /// Gets or sets a value indicating whether [reset children outline numbers].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [reset children outline numbers]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool ResetChildrenOutlineNumbers
        {
            get { return _resetChildrenOutlineNumbers; }
            set
            {
                if (Equals(_resetChildrenOutlineNumbers, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ResetChildrenOutlineNumbers")))
                {
                    IsDirty = true;
                    bool oldValue = _resetChildrenOutlineNumbers;
                    UndoManager.Add(this, delegate { ResetChildrenOutlineNumbers = oldValue; });
                    
                    _resetChildrenOutlineNumbers = value;
                    this.RefreshOutlineNumbers();
                    OnResetChildrenOutlineNumbersChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="ResetChildrenOutlineNumbersChanged"/> event.
        /// </summary>
        protected virtual void OnResetChildrenOutlineNumbersChanged(GenericEventArgs<bool> e)
        {
            if (ResetChildrenOutlineNumbersChanged != null)
                ResetChildrenOutlineNumbersChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ResetChildrenOutlineNumbersChanged;
        #endregion

        #region ChildrenOutlineNumberFormatOverride
        /// <summary>
        /// Gets the list containing the outline formats that need to be overriden.
        /// </summary>
        /// <value>The list containing the outline formats that need to be overriden.</value>
        public UndoAbleList<OutlineFormat> ChildrenOutlineNumberFormatOverride
        {
            get { return _childrenOutlineNumberFormatOverride; }
        }
        #endregion

        #region ShowCheckBox
        /// <summary>
        /// Gets or sets a value indicating whether [show check box].
        /// </summary>
        /// <value><c>true</c> if [show check box]; otherwise, <c>false</c>.</value>
        public virtual bool ShowCheckBox
        {
            get { return _showCheckBox; }
            set
            {
                if (Equals(_showCheckBox, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowCheckBox")))
                {
                    IsDirty = true;
                    bool oldValue = _showCheckBox;
                    UndoManager.Add(this, delegate { ShowCheckBox = oldValue; });
                    _showCheckBox = value;
                    OnShowCheckBoxChanged(new GenericEventArgs<bool>(value));
                    ResizeForSuffixImages();
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="ShowCheckBoxChanged"/> event.
        /// </summary>
        protected virtual void OnShowCheckBoxChanged(GenericEventArgs<bool> e)
        {
            if (ShowCheckBoxChanged != null)
                ShowCheckBoxChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowCheckBoxChanged;
        #endregion

        #region CheckBoxState
        /// <summary>
        /// Gets or sets the state of the check box.
        /// </summary>
        /// <value>The state of the check box.</value>
        public virtual CheckState CheckBoxState
        {
            get
            {
                // if the map is set to auto, then do the auto check
                if (Map != null && Map.AutomaticCheckboxes)
                    return _automaticCheckboxState;
                return _checkBoxState;
            }
            set
            {
                if (Equals(_checkBoxState, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CheckBoxState")))
                {
                    IsDirty = true;
                    CheckState oldValue = _checkBoxState;
                    UndoManager.Add(this, delegate { CheckBoxState = oldValue; });
                    _checkBoxState = value;
                    OnCheckBoxStateChanged(new GenericEventArgs<CheckState>(value));
                    OnInvalidateArea(BoundsOfCheckbox());

                    if (!_checkBoxStateRefreshing && Map != null && Map.AutomaticCheckboxes && Map.Root != null)
                        Map.Root.RefreshAutomaticCheckboxState();
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="CheckBoxStateChanged"/> event.
        /// </summary>
        protected virtual void OnCheckBoxStateChanged(GenericEventArgs<CheckState> e)
        {
            if (CheckBoxStateChanged != null)
                CheckBoxStateChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<CheckState>> CheckBoxStateChanged;
        #endregion

        #region Priority
        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public virtual int Priority
        {
            get { return _priority; }
            set
            {
                if (Equals(_priority, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Priority")))
                {
                    IsDirty = true;
                    int oldValue = _priority;
                    UndoManager.Add(this, delegate { Priority = oldValue; });
                    _priority = value;
                    OnPriorityChanged(new GenericEventArgs<int>(value));

                    if (oldValue == 0 || value == 0)
                        ResizeForSuffixImages();
                    else
                        this.OnInvalidateArea(BoundsOfPriorityIcon());
                }
            }
        }

        protected virtual void OnPriorityChanged(GenericEventArgs<int> e)
        {
            this.OnPropertyChanged("Priority");
            if (PriorityChanged != null)
                PriorityChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<int>> PriorityChanged;
        #endregion

        #region StartDae
        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public virtual DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (Equals(_startDate, value))
                    return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "StartDate")))
                {
                    IsDirty = true;
                    DateTime oldValue = _startDate;
                    UndoManager.Add(this, delegate { StartDate = oldValue; });
                    _startDate = value;
                    OnStartDateChanged(new GenericEventArgs<DateTime>(value));
                }
            }
        }
        #endregion

        #endregion
    }
}
