/*
 * Defines a map: its root branch, link lines, view and layout settings, zoom and print scale,
 * theme and style ids, and its XML form. Almost every setter follows one pattern: ignore an equal
 * value, open an undo group, usually mark the map dirty, register a lambda that sets the old value
 * back, store, then notify and trigger follow-up work such as canvas updates, outline renumbering,
 * relayout, branch resizing or repainting. ReadXml sets IsLoading so follow-up work is skipped
 * while fields are filled, and Clone goes through XmlCopy and FromXmlCopy, which carry resources
 * and cached branch widths along with the map XML. IsDefault and IsDirty exclude each other:
 * setting either to true clears the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Drawing;
using System.Xml.XPath;

using PowerGui.Text;

using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Search;

using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Data.Styles;
using System.Collections;
using MineTro.Utils.Logging;

namespace MineTro.Data
{
    /// <summary>
    /// the map container
    /// </summary>
    public partial class NMMap : NMMapBase, IXmlSerializable, ICommonDataObject, IUndoSource, IFilter
    {
        /// <summary>
        /// A fresh Guid per instance; ReadXml replaces it with a stored one, so a clone made
        /// through XML carries the same identifier as its source.
        /// </summary>
        private Guid _identifier = Guid.NewGuid();
        public Guid Identifier
        {
            get
            {
                return _identifier;
            }
            private set
            {
                _identifier = value;
            }
        }

        /// <summary>
        /// Creates the inherited flags with their own defaults (false for text max width, true for
        /// spell check) and a getter that reads the document's value, and hooks the handlers that
        /// resize text areas, repaint for background changes and renumber outlines.
        /// </summary>
        private void InitializeDataFields()
        {
            _textMaxWidthSet = new InheritedObject<bool>(false, this, delegate { return Document.TextMaxWidthSet; }, "TextMaxWidthSet");
            _textMaxWidthSet.ObjectChanged += _textMaxWidthSet_ObjectChanged;

            _continuousSpellCheck = new InheritedObject<bool>(true, this, delegate { return Document.ContinuousSpellCheck; }, "ContinuousSpellCheck");

            _backgroundSettings = new NMBackgroundSettings(this);
            _backgroundSettings.BackgroundSettingsChanged += _backgroundSettings_BackgroundSettingsChanged;

            _outlineFormatSettings = new UndoAbleList<OutlineFormat>(this);
            _outlineFormatSettings.ListChanged += _outlineFormatSettings_ListChanged;

            InitializeScreenwritingFields();
        }

        private void _backgroundSettings_BackgroundSettingsChanged(object sender, EventArgs e)
        {
            OnBackgroundSettingsChanged();
        }

        /// <summary>
        /// Top-down numbering changes the child order, so the whole tree is re-sorted by position
        /// before the numbers are refreshed.
        /// </summary>
        protected override void OnChildOutlineNumberingTopDownChanged()
        {
            base.OnChildOutlineNumberingTopDownChanged();
            if (Root != null)
            {
                Root.ReSortChildrenByPositionRecursively(true);
                RefreshAllOutlineNumbers();
            }
        }

        protected override void OnBranchOrderingModeChanged()
        {
            base.OnBranchOrderingModeChanged();
            if (Root != null)
            {
                Root.ReSortChildrenByPositionRecursively(true);
                RefreshAllOutlineNumbers();
            }
        }

        private void outlineSettingsChanged(object sender, EventArgs e)
        {
            RefreshAllOutlineNumbers();
        }

        /// <summary>
        /// Refreshes numbering from each first-level child down; the root itself is not refreshed
        /// here.
        /// </summary>
        internal void RefreshAllOutlineNumbers()
        {
            if (Root == null)
                return;

            foreach (NMMapBranch branch in Root.Children)
            {
                branch.RefreshOutlineNumbers();
            }
        }

        private void _outlineFormatSettings_ListChanged(object sender, EventArgs e)
        {
            // Skipped while loading; ReadXml refreshes every outline number once at its end.
            if (IsLoading || Root == null)
                return;

            foreach (NMMapBranch branch in Root.Children)
            {
                branch.RefreshOutlineNumbers();
            }
        }

        private void _textMaxWidthSet_ObjectChanged(object sender, EventArgs e)
        {
            // Switching the max-width setting on or off resizes every text area.
            ResizeAllEnclosedTextAreas();
        }

        protected override void OnOutlineNumbersToLevelChanged()
        {
            base.OnOutlineNumbersToLevelChanged();
            // Outside loading, every branch is resized for its enclosed graphics whenever the
            // numbered depth changes.
            if (Root == null || IsLoading)
                return;

            ResizeAllBranchesForEnclosedGraphics();
        }

        protected override void OnFirstLevelSpacingChanged()
        {
            base.OnFirstLevelSpacingChanged();
            if (Root == null || IsLoading)
                return;

            // Spacing changes relayout only in controlled layout mode; in other modes positions
            // stay where they are.
            if (this.LayoutAssistanceMode == LayoutAssistanceMode.ControlledLayout)
                Layout();
        }

        protected override void OnInterChildSpacingChanged()
        {
            base.OnInterChildSpacingChanged();
            if (Root == null || IsLoading)
                return;

            if (this.LayoutAssistanceMode == LayoutAssistanceMode.ControlledLayout)
                Layout();
        }

        protected override void OnRepelDistanceChanged()
        {
            base.OnRepelDistanceChanged();
            if (Root == null || IsLoading)
                return;

            // Boundaries are invalidated in every mode; the relayout still happens only in
            // controlled layout.
            Root.InvalidateBoundaries();
            if (this.LayoutAssistanceMode == LayoutAssistanceMode.ControlledLayout)
                Layout();
        }

        protected override void OnRainbowSaturationChanged()
        {
            base.OnRainbowSaturationChanged();
            // Rainbow colours depend on saturation and angle, so all visible graphics are
            // repainted, but only while rainbow colouring is on.
            if (this.GraphicColoringMode == GraphicColoringMode.Rainbow)
                InvalidateAllVisibleGraphics();
        }

        protected override void OnRainbowAngleChanged()
        {
            base.OnRainbowAngleChanged();
            if (this.GraphicColoringMode == GraphicColoringMode.Rainbow)
                InvalidateAllVisibleGraphics();
        }

        protected override void OnGraphicColoringModeChanged()
        {
            base.OnGraphicColoringModeChanged();
            InvalidateAllVisibleGraphics();
        }

        protected override void OnDefaultFillColorChanged()
        {
            base.OnDefaultFillColorChanged();
            // Outside rainbow mode every graphic may use the default colour, so all visible
            // graphics are repainted; in rainbow mode DefaultColor uses the map colour only for
            // the root, so only the root's drawing bounds are repainted.
            if (this.GraphicColoringMode != GraphicColoringMode.Rainbow)
            {
                InvalidateAllVisibleGraphics();
                return;
            }
            if (Root != null)
                OnInvalidateArea(Root.DrawingBounds());
        }

        protected override void OnDefaultStrokeColorChanged()
        {
            base.OnDefaultStrokeColorChanged();
            if (this.GraphicColoringMode != GraphicColoringMode.Rainbow)
            {
                InvalidateAllVisibleGraphics();
                return;
            }
            if (Root != null)
                OnInvalidateArea(Root.DrawingBounds());
        }

        private PrintDictionary _printDictionary;

        /// <summary>
        /// Returns a new dictionary if needed
        /// </summary>
        public PrintDictionary PrintSetupDictionary
        {
            // Created on first use from the preferences' print setup; its Updated event recomputes
            // the canvas, which in page view depends on the page size.
            get
            {
                if (_printDictionary == null)
                {
                    _printDictionary = new PrintDictionary(NMPreferences.Instance.PrintSetupDictionary, this);
                    _printDictionary.Updated += delegate { OnPrintSetupDictionaryUpdated(); };
                }
                return _printDictionary;
            }
        }

        void OnPrintSetupDictionaryUpdated()
        {
            // The canvas update and the handlers share one undo group.
            using (UndoManager.BeginGroup(this))
            {
                UpdateCanvas();
                if (PrintSetupDictionaryUpdated != null)
                    PrintSetupDictionaryUpdated(this, EventArgs.Empty);
            }
        }

        public event EventHandler PrintSetupDictionaryUpdated;

        /// <summary>
        /// Returns the document's html setup dictionary, or null if the map has no document
        /// </summary>
        public MineTro.Data.Collections.DictionaryBase<string, string> HtmlSetupDictionary
        {
            // Read straight from the document each time; without a document there is none.
            get
            {
                if (Document != null)
                    return Document.HtmlSetupDictionary;
                else
                    return null;
            }
        }

        bool _showBoundaries = true;

        /// <summary>
        /// Gets or sets if boundaries are to be shown or not
        /// </summary>
        public virtual bool ShowBoundaries
        {
            get
            {
                return _showBoundaries;
            }
            set
            {
                if (Object.Equals(_showBoundaries, value))
                    return;

                // Standard setter: an equal value returns early, IsDirty is set, and the undo
                // lambda calls the setter again with the old value so undo runs the same
                // notifications.
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowBoundaries")))
                {
                    IsDirty = true;
                    bool oldValue = _showBoundaries;
                    UndoManager.Add(this, () => { this.ShowBoundaries = oldValue; });

                    _showBoundaries = value;

                    //notify
                    OnShowBoundariesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnShowBoundariesChanged(GenericEventArgs<bool> e)
        {
            // The view-settings notification repaints the whole canvas before
            // ShowBoundariesChanged handlers run.
            OnViewSettingsChanged();

            if (ShowBoundariesChanged != null)
                ShowBoundariesChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowBoundariesChanged;

        /// <summary>
        /// Holds the outline format settings of this map
        /// </summary>
        UndoAbleList<OutlineFormat> _outlineFormatSettings;
        /// <summary>
        /// The list is undoable and owned by the map; its ListChanged handler renumbers outlines
        /// when not loading. An empty list means the document's formats apply, see
        /// DerivedOutlineFormatSettings.
        /// </summary>
        public UndoAbleList<OutlineFormat> OutlineFormatSettings
        {
            get
            {
                return _outlineFormatSettings;
            }
        }

        /// <summary>
        /// A utility wrapper for TextMaxWidth
        /// </summary>
        InheritedObject<bool> _textMaxWidthSet;

        /// <summary>
        /// A utility wrapper for ContinuousSpellCheck
        /// </summary>
        InheritedObject<bool> _continuousSpellCheck;

        /// <summary>
        /// A utility wrapper for TextMaxWidth
        /// </summary>
        public InheritedObject<bool> TextMaxWidthSet
        {
            get
            {
                return _textMaxWidthSet;
            }
        }

        /// <summary>
        /// A utility wrapper for ContinuousSpellCheck
        /// </summary>
        public InheritedObject<bool> ContinuousSpellCheck
        {
            get
            {
                return _continuousSpellCheck;
            }
        }

        /// <summary>
        /// Stored width; DerivedTextMaxWidth returns the document's value instead while
        /// TextMaxWidthSet inherits.
        /// </summary>
        float _textMaxWidth;
        ///<summary>
        /// gets or sets the max width the text in text areas should be.
		/// 
		/// If TextMaxWidthSet.Value==true then 
		/// the textAreas gets resized w.r.t. this value.
        ///</summary>
        public virtual float TextMaxWidth
        {
            get
            {
                return _textMaxWidth;
            }
            set
            {
                if (Object.Equals(_textMaxWidth, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "TextMaxWidth")))
                {
                    // Besides the event, text areas are resized only while TextMaxWidthSet.Value
                    // is true; otherwise the new width is stored but does not reach them.
                    IsDirty = true;
                    float oldValue = _textMaxWidth;
                    UndoManager.Add(this, () => { this.TextMaxWidth = oldValue; });

                    //set
                    _textMaxWidth = value;

                    //notify map
                    OnTextMaxWidthChanged(new GenericEventArgs<float>(value));

					//remap all textgraphics, so that this is transferred to
					//NMTextAreaAdornment.MaxWidth
                    //but only if TextMaxWidthSet.Value==true
                    if (TextMaxWidthSet.Value)
                        this.ResizeAllEnclosedTextAreas();

                }
            }
        }


        /// <summary>
        /// Calls EnclosedText_Changed on every branch including hidden ones, inside one canvas
        /// batch so the canvas is recomputed once; skipped without a root or while loading.
        /// </summary>
        internal void ResizeAllEnclosedTextAreas()
        {
            if (Root == null || IsLoading)
                return;

            BeginUpdatingMapCanvas();
            try
            {
                foreach (NMMapBranch branch in Root.AllBranches(false))
                {
                    branch.EnclosedText_Changed();
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        protected virtual void OnTextMaxWidthChanged(GenericEventArgs<float> e)
        {
            if (TextMaxWidthChanged != null)
                TextMaxWidthChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<float>> TextMaxWidthChanged;

        /// <summary>
        /// Screen zoom percentage; its setter records undo but does not mark the map dirty.
        /// </summary>
        private float _zoomAmount = 100.0f;

        /// <summary>
        /// the current zoom amount
        /// </summary>
        public virtual float ZoomAmount
        {
            get
            {
                return _zoomAmount;
            }
            set
            {
                if (object.Equals(_zoomAmount, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ZoomAmount")))
                {
                    float oldValue = _zoomAmount;
                    UndoManager.Add(this, () => { this.ZoomAmount = oldValue; });
                    
                    _zoomAmount = value;
                    OnZoomAmountChanged(new GenericRoutedOldNewValueEventArgs<float>(oldValue, value));

                }
            }
        }

        protected virtual void OnZoomAmountChanged(GenericRoutedOldNewValueEventArgs<float> e)
        {
            RaiseEvent(ZoomAmountChangedEvent, e);
        }

        public static readonly NMEventKey ZoomAmountChangedEvent = RegisterEvent(
            "ZoomAmountChangedEvent"
            , typeof(NMMap)
            , typeof(EventHandler<GenericRoutedOldNewValueEventArgs<float>>)
            );


        public event EventHandler<GenericRoutedOldNewValueEventArgs<float>> ZoomAmountChanged
        {
            add
            {
                AddHandler(ZoomAmountChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ZoomAmountChangedEvent, value);
            }
        }

        private float _scaleAmount = 100.0f;

        /// <summary>
        /// the current scale amount (only for pageview)
        /// </summary>
        public virtual float ScaleAmount
        {
            get
            {
                // Outside page view the getter always reports 100 while the setter still stores
                // the value, so the stored value only shows once page view is on, and
                // WriteDataToXml saves 100 when page view is off.
                if (!PageViewMode)
                {
                    return 100.0f;
                }
                else
                {
                    return _scaleAmount;
                }
            }
            set
            {
                // The comparison is with the stored field, not the getter, so a value equal to the
                // stored one is ignored even when the getter reports 100.
                if (Object.Equals(_scaleAmount, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ScaleAmount")))
                {
                    float oldValue = _scaleAmount;
                    UndoManager.Add(this, () => { this.ScaleAmount = oldValue; });

                    _scaleAmount = value;

                    // The canvas is recomputed with the new scale before handlers are told.
                    UpdateCanvas();

                    //notify
                    OnScaleAmountChanged(new GenericRoutedOldNewValueEventArgs<float>(oldValue, value));
                }
            }
        }


        protected virtual void OnScaleAmountChanged(GenericRoutedOldNewValueEventArgs<float> e)
        {
            RaiseEvent(ScaleAmountChangedEvent, e);
        }

        public static readonly NMEventKey ScaleAmountChangedEvent = RegisterEvent(
            "ScaleAmountChangedEvent"
            , typeof(NMMap)
            , typeof(EventHandler<GenericRoutedOldNewValueEventArgs<float>>)
            );


        public event EventHandler<GenericRoutedOldNewValueEventArgs<float>> ScaleAmountChanged
        {
            add
            {
                AddHandler(ScaleAmountChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ScaleAmountChangedEvent, value);
            }
        }

        private int _branchHideLevel = 0;
        public virtual int BranchHideLevel
        {
            get
            {
                return _branchHideLevel;
            }
            set
            {
                // Does not mark the map dirty; after the event the whole tree is invalidated
                // through Root.InvalidateTree when a root exists.
                if (Object.Equals(_branchHideLevel, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "BranchHideLevel")))
                {
                    int oldValue = _branchHideLevel;
                    UndoManager.Add(this, () => { this.BranchHideLevel = oldValue; });
                    
                    //set
                    _branchHideLevel = value;

                    OnBranchHideLevelChanged(new GenericEventArgs<int>(value));

                    if (Root != null) Root.InvalidateTree(false);

                }
            }
        }
        protected virtual void OnBranchHideLevelChanged(GenericEventArgs<int> e)
        {
            if (BranchHideLevelChanged != null)
                BranchHideLevelChanged(this, e);
        }
        public event EventHandler<GenericEventArgs<int>> BranchHideLevelChanged;

        private bool _showLinkLines = true;
        public virtual bool ShowLinkLines
        {
            get
            {
                return _showLinkLines;
            }
            set
            {
                if (Object.Equals(_showLinkLines, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowLinkLines")))
                {
                    IsDirty = true;
                    bool oldValue = _showLinkLines;
                    UndoManager.Add(this, () => { this.ShowLinkLines = oldValue; });

                    _showLinkLines = value;

                    // Link-line visibility is a view setting, so the whole canvas is repainted
                    // before the event.
                    OnViewSettingsChanged();

                    //notify
                    OnShowLinkLinesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnShowLinkLinesChanged(GenericEventArgs<bool> e)
        {
            if (ShowLinkLinesChanged != null)
                ShowLinkLinesChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowLinkLinesChanged;

        private bool _showAttachedGraphics = true;
        public virtual bool ShowAttachedGraphics
        {
            get
            {
                return _showAttachedGraphics;
            }
            set
            {
                if (Object.Equals(_showAttachedGraphics, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowAttachedGraphics")))
                {
                    IsDirty = true;
                    bool oldValue = _showAttachedGraphics;
                    UndoManager.Add(this, () => { this.ShowAttachedGraphics = oldValue; });

                    _showAttachedGraphics = value;

                    OnViewSettingsChanged();

                    //notify
                    OnShowAttachedGraphicsChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnShowAttachedGraphicsChanged(GenericEventArgs<bool> e)
        {
            if (ShowAttachedGraphicsChanged != null)
                ShowAttachedGraphicsChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowAttachedGraphicsChanged;

        private bool _showShadows = true;
        public virtual bool ShowShadows
        {
            get
            {
                return _showShadows;
            }
            set
            {
                if (Object.Equals(_showShadows, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowShadows")))
                {
                    IsDirty = true;
                    bool oldValue = _showShadows;
                    UndoManager.Add(this, () => { this.ShowShadows = oldValue; });

                    // Unlike the other visibility flags, no repaint or resize is done here; only
                    // ShowShadowsChanged is raised.
                    _showShadows = value;

                    //notify
                    OnShowShadowsChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnShowShadowsChanged(GenericEventArgs<bool> e)
        {
            if (ShowShadowsChanged != null)
                ShowShadowsChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowShadowsChanged;

        private NMBackgroundSettings _backgroundSettings;
        public NMBackgroundSettings BackgroundSettings
        {
            get
            {
                return _backgroundSettings;
            }
        }

		/// <summary>
		/// the root branch of this map.
		/// </summary>
		private NMMapBranch _root;
        /// <summary>
        /// the map all the branches refer to.
		///
		/// whenever the root branch is changed, we call
		/// NMMapBranch.ConnectionGraphic=null;
		///this ensures that the following branches get NMRootConnectionGraphic
        /// </summary>
        public virtual NMMapBranch Root
        {
            get
            {
                return _root;
            }
            set
            {
                if (Object.Equals(_root, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Root")))
                {
                    IsDirty = true;
                    NMMapBranch oldValue = _root;
                    // The old root is detached from this map before the new one is stored.
                    UndoManager.Add(this, () => { this.Root = oldValue; });

                    //unset old
                    if (_root != null) _root.Map = null;
                
                    //set new
                    _root = value;
					// The new root's ConnectionGraphic is cleared before it is attached to this
					// map, as the summary above requires.
					if (_root != null) _root.ConnectionGraphic = null;

                    //update root branch
                    if (_root != null) _root.Map = this;

                    // Raised through RaiseEvent with the old and new roots after the new root's
                    // Map points here.
                    OnRootChanged(new GenericRoutedOldNewValueEventArgs<NMMapBranch>(oldValue, value));
                }
            }
        }

        protected virtual void OnRootChanged(GenericRoutedOldNewValueEventArgs<NMMapBranch> e)
        {
            RaiseEvent(RootChangedEvent, e);
        }

        public static readonly NMEventKey RootChangedEvent = RegisterEvent(
            "RootChangedEvent"
            , typeof(NMMap)
            , typeof(EventHandler<GenericRoutedOldNewValueEventArgs<NMMapBranch>>)
            );

        public event EventHandler<GenericRoutedOldNewValueEventArgs<NMMapBranch>> RootChanged
        {
            add
            {
                AddHandler(RootChangedEvent, value);
            }
            remove
            {
                RemoveHandler(RootChangedEvent, value);
            }
        }

        private bool _showCheckBoxes = true;
        public virtual bool ShowCheckboxes
        {
            get
            {
                return _showCheckBoxes;
            }
            set
            {
                if (Object.Equals(_showCheckBoxes, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowCheckboxes")))
                {
                    IsDirty = true;
                    bool oldValue = _showCheckBoxes;
                    UndoManager.Add(this, () => { this.ShowCheckboxes = oldValue; });

                    //set
                    _showCheckBoxes = value;

                    OnViewSettingsChanged();

                    // Checkbox visibility changes the width taken by suffix images, so every
                    // branch is resized after the repaint; the priority, percentage, notes,
                    // resource and screenwriting indicators below do the same.
                    ResizeAllBranchesForSuffixImages();

                    //notify
                    OnShowCheckboxesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnShowCheckboxesChanged(GenericEventArgs<bool> e)
        {
            if (ShowCheckboxesChanged != null)
                ShowCheckboxesChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowCheckboxesChanged;

        private bool _showPriorities = true;
        public virtual bool ShowPriorities
        {
            get
            {
                return _showPriorities;
            }
            set
            {
                if (Object.Equals(_showPriorities, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowPriorities")))
                {
                    IsDirty = true;
                    bool oldValue = _showPriorities;
                    UndoManager.Add(this, () => { this.ShowPriorities = oldValue; });

                    _showPriorities = value;

                    ResizeAllBranchesForSuffixImages();

                    //notify
                    OnShowPrioritiesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnShowPrioritiesChanged(GenericEventArgs<bool> e)
        {
            if (ShowPrioritiesChanged != null)
                ShowPrioritiesChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowPrioritiesChanged;

        private bool _showPercentageComplete = true;
        public virtual bool ShowPercentageComplete
        {
            get
            {
                return _showPercentageComplete;
            }
            set
            {
                if (Object.Equals(_showPercentageComplete, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowPercentageComplete")))
                {
                    IsDirty = true;
                    bool oldValue = _showPercentageComplete;
                    UndoManager.Add(this, () => { this.ShowPercentageComplete = oldValue; });

                    _showPercentageComplete = value;

                    ResizeAllBranchesForSuffixImages();

                    //notify
                    OnShowPercentageCompleteChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnShowPercentageCompleteChanged(GenericEventArgs<bool> e)
        {
            if (ShowPercentageCompleteChanged != null)
                ShowPercentageCompleteChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowPercentageCompleteChanged;

        private bool _showBranchNotesIndicators = true;
        public virtual bool ShowBranchNotesIndicators
        {
            get
            {
                return _showBranchNotesIndicators;
            }
            set
            {
                if (Object.Equals(_showBranchNotesIndicators, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowBranchNotesIndicators")))
                {
                    IsDirty = true;
                    bool oldValue = _showBranchNotesIndicators;
                    UndoManager.Add(this, () => { this.ShowBranchNotesIndicators = oldValue; });

                    _showBranchNotesIndicators = value;

                    OnViewSettingsChanged();

                    ResizeAllBranchesForSuffixImages();

                    //notify
                    OnShowBranchNotesIndicatorsChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnShowBranchNotesIndicatorsChanged(GenericEventArgs<bool> e)
        {
            if (ShowBranchNotesIndicatorsChanged != null)
                ShowBranchNotesIndicatorsChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowBranchNotesIndicatorsChanged;

        private bool _showResourcesAllocated = true;
        public virtual bool ShowResourcesAllocated
        {
            get
            {
                return _showResourcesAllocated;
            }
            set
            {
                if (Object.Equals(_showResourcesAllocated, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowResourcesAllocated")))
                {
                    IsDirty = true;
                    bool oldValue = _showResourcesAllocated;
                    UndoManager.Add(this, () => { this.ShowResourcesAllocated = oldValue; });

                    _showResourcesAllocated = value;

                    OnViewSettingsChanged();

                    ResizeAllBranchesForSuffixImages();

                    //notify
                    OnShowResourcesAllocatedChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnShowResourcesAllocatedChanged(GenericEventArgs<bool> e)
        {
            if (ShowResourcesAllocatedChanged != null)
            {
                ShowResourcesAllocatedChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ShowResourcesAllocatedChanged;

        private bool _showScreenwritingTextIndicators = true;
        public virtual bool ShowScreenwritingTextIndicators
        {
            get
            {
                return _showScreenwritingTextIndicators;
            }
            set
            {
                if (Object.Equals(_showScreenwritingTextIndicators, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowScreenwritingTextIndicators")))
                {
                    IsDirty = true;
                    bool oldValue = _showScreenwritingTextIndicators;
                    UndoManager.Add(this, () => { this.ShowScreenwritingTextIndicators = oldValue; });

                    _showScreenwritingTextIndicators = value;

                    ResizeAllBranchesForSuffixImages();

                    //notify
                    OnShowScreenwritingTextIndicatorsChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnShowScreenwritingTextIndicatorsChanged(GenericEventArgs<bool> e)
        {
            if (ShowScreenwritingTextIndicatorsChanged != null)
                ShowScreenwritingTextIndicatorsChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> ShowScreenwritingTextIndicatorsChanged;

        private bool _automaticCheckboxes;
        public virtual bool AutomaticCheckboxes
        {
            get
            {
                return _automaticCheckboxes;
            }
            set
            {
                if (Object.Equals(_automaticCheckboxes, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "AutomaticCheckboxes")))
                {
                    IsDirty = true;
                    bool oldValue = _automaticCheckboxes;
                    UndoManager.Add(this, () => { this.AutomaticCheckboxes = oldValue; });

                    _automaticCheckboxes = value;

                    // Requires a root: the automatic checkbox states are refreshed from Root down
                    // before the repaint.
                    Root.RefreshAutomaticCheckboxState();

                    OnViewSettingsChanged();

                    OnAutomaticCheckboxesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnAutomaticCheckboxesChanged(GenericEventArgs<bool> e)
        {
            if (AutomaticCheckboxesChanged != null)
                AutomaticCheckboxesChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> AutomaticCheckboxesChanged;

        private string _mapStyleId;
        /// <summary>
        /// Stored and saved only; no styling is applied here.
        /// </summary>
        public virtual string MapStyleID
        {
            get
            {
                return _mapStyleId;
            }
            set
            {
                if (Object.Equals(_mapStyleId, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "MapStyleId")))
                {
                    IsDirty = true;
                    string oldValue = _mapStyleId;
                    UndoManager.Add(this, () => { this.MapStyleID = oldValue; });

                    //set
                    _mapStyleId = value;

                    //notify
                    OnMapStyleIdChanged(new GenericEventArgs<string>(value));
                }
            }
        }
        protected virtual void OnMapStyleIdChanged(GenericEventArgs<string> e)
        {
            if (MapStyleIdChanged != null)
                MapStyleIdChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<string>> MapStyleIdChanged;

        private string _defaultGraphicStyleID;
        /// <summary>
        /// The style to be used when adding new graphics
        /// </summary>
        public virtual string DefaultGraphicStyleID
        {
            get
            {
                return _defaultGraphicStyleID;
            }
            set
            {
                if (Object.Equals(_defaultGraphicStyleID, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "DefaultGraphicStyleID")))
                {
                    IsDirty = true;
                    string oldValue = _defaultGraphicStyleID;
                    UndoManager.Add(this, () => { this.DefaultGraphicStyleID = oldValue; });

                    //set
                    _defaultGraphicStyleID = value;

                    //notify
                    OnDefaultGraphicStyleIDChanged(new GenericEventArgs<string>(value));
                }
            }
        }
        protected virtual void OnDefaultGraphicStyleIDChanged(GenericEventArgs<string> e)
        {
            if (DefaultGraphicStyleIDChanged != null)
                DefaultGraphicStyleIDChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<string>> DefaultGraphicStyleIDChanged;

        private string _themeID;
        /// <summary>
        /// Getter protected and setter private: the theme is changed through the Theme property,
        /// and this setter also clears the cached theme so the next Theme get reloads it.
        /// </summary>
        protected virtual string ThemeID
        {
            get
            {
                return _themeID;
            }
            private set
            {
                if (Object.Equals(_themeID, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ThemeID")))
                {
                    IsDirty = true;
                    string oldValue = _themeID;
                    UndoManager.Add(this, () => { this.ThemeID = oldValue; });

                    //set
                    _themeID = value;
                    _theme = null;

                    //notify
                    OnThemeIDChanged(new GenericEventArgs<string>(value));
                }
            }
        }
        protected virtual void OnThemeIDChanged(GenericEventArgs<string> e)
        {
            if (ThemeIDChanged != null)
                ThemeIDChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<string>> ThemeIDChanged;


        /// <summary>
        /// Fills settings from child elements of NMMap. Order matters: the root is read after the
        /// map settings and before the link lines, which resolve their ends against the loaded
        /// branches by number.
        /// </summary>
        private void ReadDataFromXml(XPathNavigator navigator)
        {
            XPathNavigator node = navigator.SelectSingleNode("NMMap/orderingMode");
            // Inherited settings go through helpers that set both the inherits flag and the value
            // from one element.
            NMXmlHelper.InheritedEnumHelper<BranchOrderingMode>.InitFromNode(
                node,
                delegate(bool b) { InheritsBranchOrderingMode = b; },
                delegate(BranchOrderingMode bom) { this.BranchOrderingMode = bom; }
                );

            node = navigator.SelectSingleNode("NMMap/graphicColoringMode");
            NMXmlHelper.InheritedEnumHelper<GraphicColoringMode>.InitFromNode(
                node,
                delegate(bool b) { this.InheritsGraphicColoringMode = b; },
                delegate(GraphicColoringMode gcm) { this.GraphicColoringMode = gcm;  }
                );

            node = navigator.SelectSingleNode("NMMap/displayingOutlineNumbers");
            if (node != null)
            {
                DisplayingOutlineNumbers = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }

            node = navigator.SelectSingleNode("NMMap/outlineNumbersToLevel");
            NMXmlHelper.InitDefaultInheritedInt(
                node,
                delegate(bool b) { this.InheritsOutlineNumbersToLevel = b; },
                delegate(int i) { this.OutlineNumbersToLevel = i; }
                );

            // Unknown format names are logged as warnings and skipped; recognised ones are
            // appended, so reading into a map whose list is not empty adds to it.
            foreach (XPathNavigator node2 in navigator.Select("/NMMap/outlineFormatSettings/string"))
            {
                var value = node2.Value;
                if (OutlineFormatEnumHelper.Instance.IsDefined(value))
                    this.OutlineFormatSettings.Add(OutlineFormatEnumHelper.Instance.FromString(value));
                else
                    Logger.Shared.Log(LogSeverity.Warning, string.Format("OutlineFormat value was not recognized: {0}", value));
            }
            
            node = navigator.SelectSingleNode("NMMap/childOutlineNumberingTopDown");
            NMXmlHelper.InitDefaultInheritedBool(
                node,
                delegate(bool b) { this.InheritsChildOutlineNumberingTopDown = b; },
                delegate(bool b) { this.ChildOutlineNumberingTopDown = b; }
                );

            
            node = navigator.SelectSingleNode("NMMap/textMaxWidthSet");
            NMXmlHelper.InitDefaultInheritedBool(node, TextMaxWidthSet);
            
            node = navigator.SelectSingleNode("NMMap/textMaxWidth");
            // ValueAsDouble throws when the element text is not a number.
            if (node != null)
                this.TextMaxWidth = (float)node.ValueAsDouble;

            node = navigator.SelectSingleNode("NMMap/defaultGraphicColor");
            NMXmlHelper.InitDefaultInheritedColor(
                node,
                delegate(bool b) { this.InheritsDefaultFillColor = b; },
                delegate(Color c) { this.DefaultFillColor = c; }
                );
            node = navigator.SelectSingleNode("NMMap/defaultStrokeColor");
            NMXmlHelper.InitDefaultInheritedColor(
                node,
                delegate(bool b) { this.InheritsDefaultStrokeColor = b; },
                delegate(Color c) { this.DefaultStrokeColor = c; }
                );

            node = navigator.SelectSingleNode("NMMap/firstLevelSpacing");
            NMXmlHelper.InitDefaultInheritedInt(
                node,
                delegate(bool b) { this.InheritsFirstLevelSpacing = b; },
                delegate(int i) { this.FirstLevelSpacing = i; }
                );
            node = navigator.SelectSingleNode("NMMap/interChildSpacing");
            NMXmlHelper.InitDefaultInheritedInt(
                node,
                delegate(bool b) { this.InheritsInterChildSpacing = b; },
                delegate(int i) { this.InterChildSpacing = i; }
                );
            node = navigator.SelectSingleNode("NMMap/repelDistance");
            NMXmlHelper.InitDefaultInheritedInt(
                node,
                delegate(bool b) { this.InheritsRepelDistance = b; },
                delegate(int i) { this.RepelDistance = i; }
                );

            node = navigator.SelectSingleNode("NMMap/continuousSpellCheck");
            NMXmlHelper.InitDefaultInheritedBool(node, ContinuousSpellCheck);

            node = navigator.SelectSingleNode("NMMap/zoomAmount");
            if (node != null)
                this.ZoomAmount = (float)node.ValueAsDouble;

            node = navigator.SelectSingleNode("NMMap/scaleAmount");
            if (node != null)
                this.ScaleAmount = (float)node.ValueAsDouble;

            node = navigator.SelectSingleNode("NMMap/mapStyleID");
            if (node != null)
                this.MapStyleID = node.Value;

            node = navigator.SelectSingleNode("NMMap/themeID");
            // A missing themeID clears any theme id already present, unlike most elements, which
            // leave the current value.
            if (node != null)
                this.ThemeID = node.Value;
            else
                this.ThemeID = null;

            node = navigator.SelectSingleNode("NMMap/defaultGraphicStyleID");
            if (node != null)
                this.DefaultGraphicStyleID = node.Value;

            node = navigator.SelectSingleNode("NMMap/branchHideLevel");
            if (node != null)
                this.BranchHideLevel = node.ValueAsInt;

            node = navigator.SelectSingleNode("NMMap/showingLinks");
            if (node != null)
                this.ShowLinkLines = NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = navigator.SelectSingleNode("NMMap/showingAttachedGraphics");
            if (node != null)
                this.ShowAttachedGraphics = NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = navigator.SelectSingleNode("NMMap/displayingBoundaries");
            if (node != null)
                this.ShowBoundaries = NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = navigator.SelectSingleNode("NMMap/showingShadows");
            if (node != null)
                this.ShowShadows = NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = navigator.SelectSingleNode("NMMap/rainbowSaturation");
            NMXmlHelper.InitDefaultInheritedFloat(
                node,
                delegate(bool b) { this.InheritsRainbowSaturation = b; },
                delegate(float f) { this.RainbowSaturation = f; }
                );
            node = navigator.SelectSingleNode("NMMap/canvasSize");
            if (node != null)
                this.CanvasSize = NMXmlHelper.ReadSizeF(node.ReadSubtree());
            node = navigator.SelectSingleNode("NMMap/rainbowAngle");
            NMXmlHelper.InitDefaultInheritedFloat(
                node,
                delegate(bool b) { this.InheritsRainbowAngle = b; },
                delegate(float f) { this.RainbowAngle = f; }
                );

            this.BackgroundSettings.ReadXml(navigator, "NMMap");

            node = navigator.SelectSingleNode("NMMap/layoutAssistanceMode");
            NMXmlHelper.InheritedEnumHelper<LayoutAssistanceMode>.InitFromNode(
                node,
                delegate(bool b) { InheritsLayoutAssistanceMode = b; },
                delegate(LayoutAssistanceMode lam) { this.LayoutAssistanceMode = lam; }
                );

            node = navigator.SelectSingleNode("NMMap/root/NMMapBranch");
            if (node != null)
            {
                NMMapBranch root = new NMMapBranch();
                // The root is attached before its XML is read, so the branch reads with its map
                // already set.
                this.Root = root;
                root.ReadXml(node.ReadSubtree());
            }

            node = navigator.SelectSingleNode("NMMap/hideAllCheckboxes");
            // The file stores hide flags, so they are inverted on the way in; WriteDataToXml
            // inverts them again on the way out.
            if (node != null)
                this.ShowCheckboxes = !NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = navigator.SelectSingleNode("NMMap/hidePriorities");
            if (node != null)
                this.ShowPriorities = !NMXmlHelper.ReadBoolean(node.ReadSubtree());
            
            node = navigator.SelectSingleNode("NMMap/hidePercentComplete");
            if (node != null)
                this.ShowPercentageComplete = !NMXmlHelper.ReadBoolean(node.ReadSubtree());
            
            node = navigator.SelectSingleNode("NMMap/hideTextIndicators");
            if (node != null)
                this.ShowBranchNotesIndicators = !NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = navigator.SelectSingleNode("NMMap/showResourcesAllocated");
            if (node != null)
                this.ShowResourcesAllocated = NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = navigator.SelectSingleNode("NMMap/hideSWTextIndicators");
            if (node != null)
                this.ShowScreenwritingTextIndicators = !NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = navigator.SelectSingleNode("NMMap/automaticCheckboxes");
            if (node != null)
                AutomaticCheckboxes = NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = navigator.SelectSingleNode("NMMap/printSetupDictionary");
            if (node != null)
            {
                try
                {
                    // Any exception while filling the dictionary is discarded and loading carries
                    // on.
                    NMXmlHelper.FillDictionaryFromNSDictionaryNode(PrintSetupDictionary, node.ReadSubtree());
                }
                catch { }
            }

            foreach (XPathNavigator linkNavigator in navigator.Select("NMMap/linkLines/linkLine/NMGraphic"))
            {
                // Anything that is not an NMLinkLine is dropped; kept lines get their ends from
                // the stored graphic numbers and then pass ItemAdding, which throws if an end has
                // neither a number nor a graphic.
                NMGraphic graphic = NMGraphic.InitFromXml(linkNavigator.ReadSubtree());
                if (graphic != null && graphic is NMLinkLine)
                {
                    NMLinkLine linkLine = (NMLinkLine)graphic;
                    linkLine.UpdateGraphicsFromNumbers(this);
                    LinkLines.Add(linkLine);
                }
            }
        }

        /// <summary>
        /// Writes the elements ReadDataFromXml expects, under the same names.
        /// </summary>
        private void WriteDataToXml(XmlWriter writer)
        {
            NMXmlHelper.InheritedEnumHelper<BranchOrderingMode>.Write(
                writer,
                "orderingMode",
                InheritsBranchOrderingMode,
                this.BranchOrderingMode);

            NMXmlHelper.InheritedEnumHelper<GraphicColoringMode>.Write(
                writer,
                "graphicColoringMode",
                InheritsGraphicColoringMode,
                this.GraphicColoringMode
                );

            NMXmlHelper.WriteBoolean(writer, "displayingOutlineNumbers", DisplayingOutlineNumbers);

            NMXmlHelper.WriteDefaultInheritedInt(
                writer,
                "outlineNumbersToLevel",
                InheritsOutlineNumbersToLevel,
                OutlineNumbersToLevel);
            
            // Omitted when the map has no formats of its own, which reads back as an empty list.
            if (this.OutlineFormatSettings.Count > 0)
            {
                writer.WriteStartElement("outlineFormatSettings");
                foreach (var item in this.OutlineFormatSettings)
                {
                    NMXmlHelper.WriteString(writer, "string", OutlineFormatEnumHelper.Instance.ToString(item));
                }
                writer.WriteEndElement();

            }
            NMXmlHelper.WriteDefaultInheritedBool(
                writer,
                "childOutlineNumberingTopDown",
                InheritsChildOutlineNumberingTopDown,
                ChildOutlineNumberingTopDown);
            
            NMXmlHelper.WriteDefaultInheritedBool(
                writer,
                "textMaxWidthSet",
                TextMaxWidthSet);

            NMXmlHelper.WriteFloat(writer, "textMaxWidth", TextMaxWidth);

            NMXmlHelper.WriteDefaultInheritedColor(
                writer,
                "defaultGraphicColor",
                InheritsDefaultFillColor,
                DefaultFillColor
                );
            NMXmlHelper.WriteDefaultInheritedColor(
                writer,
                "defaultStrokeColor",
                InheritsDefaultStrokeColor,
                DefaultStrokeColor
                );

            NMXmlHelper.WriteDefaultInheritedInt(
                writer,
                "firstLevelSpacing",
                InheritsFirstLevelSpacing,
                FirstLevelSpacing
                );
            NMXmlHelper.WriteDefaultInheritedInt(
                writer,
                "interChildSpacing",
                InheritsInterChildSpacing,
                InterChildSpacing
                );
            NMXmlHelper.WriteDefaultInheritedInt(
                writer,
                "repelDistance",
                InheritsRepelDistance,
                RepelDistance
                );

            NMXmlHelper.WriteDefaultInheritedBool(
                writer,                
                "continuousSpellCheck",
                ContinuousSpellCheck);

            NMXmlHelper.WriteFloat(writer, "zoomAmount", ZoomAmount);

            // Written through the getter, so 100 when page view is off.
            NMXmlHelper.WriteFloat(writer, "scaleAmount", ScaleAmount);

            NMXmlHelper.WriteString(writer, "mapStyleID", MapStyleID);

            NMXmlHelper.WriteString(writer, "themeID", ThemeID);

            NMXmlHelper.WriteString(writer, "defaultGraphicStyleID", DefaultGraphicStyleID);

            NMXmlHelper.WriteString(writer, "branchHideLevel", BranchHideLevel.ToString());

            NMXmlHelper.WriteBoolean(writer, "showingLinks", ShowLinkLines);

            NMXmlHelper.WriteBoolean(writer, "showingAttachedGraphics", ShowAttachedGraphics);

            NMXmlHelper.WriteBoolean(writer, "displayingBoundaries", ShowBoundaries);

            NMXmlHelper.WriteBoolean(writer, "showingShadows", ShowShadows);

            NMXmlHelper.WriteDefaultInheritedFloat(
                writer,
                "rainbowSaturation",
                InheritsRainbowSaturation,
                RainbowSaturation);
            
            NMXmlHelper.WriteSizeF(
                writer,
                "canvasSize",
                CanvasSize);
            NMXmlHelper.WriteDefaultInheritedFloat(
                writer,
                "rainbowAngle",
                InheritsRainbowAngle,
                RainbowAngle);

            this.BackgroundSettings.WriteXml(writer);
            // Always written as true; ReadDataFromXml does not read it.
            MineTro.Data.Utils.NMXmlHelper.WriteBoolean(writer, "useMyOwnBackgroundSettings", true);

            NMXmlHelper.InheritedEnumHelper<LayoutAssistanceMode>.Write(
                writer,
                "layoutAssistanceMode",
                InheritsLayoutAssistanceMode,
                this.LayoutAssistanceMode);


            writer.WriteStartElement("root");
            // Requires a root; the branch tree is nested in a root element, matching the
            // NMMap/root/NMMapBranch path read back.
            Root.WriteXml(writer);
            writer.WriteEndElement();

            NMXmlHelper.WriteBoolean(writer, "hideAllCheckboxes", !ShowCheckboxes);
            NMXmlHelper.WriteBoolean(writer, "hidePriorities", !ShowPriorities);
            NMXmlHelper.WriteBoolean(writer, "hidePercentComplete", !ShowPercentageComplete);
            NMXmlHelper.WriteBoolean(writer, "hideTextIndicators", !ShowBranchNotesIndicators);
            NMXmlHelper.WriteBoolean(writer, "showResourcesAllocated", ShowResourcesAllocated);
            NMXmlHelper.WriteBoolean(writer, "hideSWTextIndicators", !ShowScreenwritingTextIndicators);
            NMXmlHelper.WriteBoolean(writer, "automaticCheckboxes", AutomaticCheckboxes);

            NMXmlHelper.WriteNSDictionary(writer, "printSetupDictionary", PrintSetupDictionary);

            // The element is left out when there are no link lines.
            if (LinkLines.Count > 0)
            {
                writer.WriteStartElement("linkLines");
                foreach (NMLinkLine linkLine in LinkLines)
                {
                    linkLine.WriteXml(writer, "linkLine");
                }
                writer.WriteEndElement();//linkLines
            }
        }

        public NMGraphic GraphicUnderPoint(PointF point)
        {
            return GraphicUnderPoint(point, null);
        }
        public NMGraphic GraphicUnderPoint(PointF point, ICollection<NMGraphic> localSelectedGraphics)
        {
            return GraphicUnderPoint(point, localSelectedGraphics, false);
        }
        public NMGraphic GraphicUnderPoint(PointF point, ICollection<NMGraphic> localSelectedGraphics, bool onlySelectable)
        {
            return GraphicUnderPoint(point, localSelectedGraphics, GraphicEnumFlags.AllGraphics, onlySelectable);
        }

        /// <summary>
        /// Hit-testing in priority order: knobs of selected graphics, then each branch's right-end
        /// and suffix areas (which return the branch's main graphic), then graphics from front to
        /// back.
        /// </summary>
        public NMGraphic GraphicUnderPoint(PointF point, ICollection<NMGraphic> localSelectedGraphics, GraphicEnumFlags grFlags, bool onlySelectable)
        {
            //if user has an object selected, we give a priority on the handles of the objects.
            //else, we give a priority on the interior of the objects.

            if (localSelectedGraphics == null)
                localSelectedGraphics = new List<NMGraphic>();

            //knobs first
            foreach (NMGraphic loopGraphic in localSelectedGraphics)
            {
                // Any knob of a selected graphic wins over everything else, even over graphics
                // drawn in front of it.
                if (loopGraphic.KnobAt(point) != NMKnob.None)
                {
                    return loopGraphic;
                }
            }

            // FrontToBack makes the topmost graphic under the point win; IncludeSubbranch covers
            // the whole tree.
            grFlags |= GraphicEnumFlags.FrontToBack | GraphicEnumFlags.IncludeSubbranch;
            NMMapBranch prevLoopBranch = null;
            foreach (NMGraphic loopGraphic in Root.AllGraphics(grFlags))
            {
                // The right-end and suffix checks run each time the enumeration reaches a branch
                // different from the previous one.
                if (prevLoopBranch != loopGraphic.Branch
                    && loopGraphic.Branch != null)
                {
                    prevLoopBranch = loopGraphic.Branch;

                    //right ends
                    RectangleF rre = prevLoopBranch.RectOfRightEndGraphics();
                    if (rre.Contains(point))
                        return prevLoopBranch.MainGraphic;

                    //suffixes
                    RectangleF suffixes = prevLoopBranch.BoundsOfShowAndHideImage();
                    if (suffixes.Contains(point))
                        return prevLoopBranch.MainGraphic;
                }

                // With onlySelectable, graphics that cannot be selected and graphics with an
                // enclosed graphic are skipped, though a branch's right-end and suffix areas still
                // count as hits.
                if (onlySelectable)
                {
                    if (!loopGraphic.CanBeSelected())
                        continue;

                    //text areas cannot be grabbed like this...
                    if (loopGraphic.EnclosedGraphic != null)
                        continue;
                }


                // HitTest is told whether the graphic is selected.
                if (loopGraphic.HitTest(point, localSelectedGraphics.Contains(loopGraphic)))
                {
                    return loopGraphic;
                }
            }
            return null;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get
            {
                // A loading document counts as loading for every one of its maps.
                if (Document != null && Document.IsLoading)
                    return true;
                return _isLoading;
            }
            internal set
            {
                _isLoading = value;
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // Set for the whole read and cleared in finally, so change handlers that check
            // IsLoading skip their follow-up work, and the flag is reset even when reading throws.
            IsLoading = true;
            try
            {
                // The reader is buffered into an XPathDocument so the helpers can query elements
                // in any order.
                XPathDocument xpathDocument = new XPathDocument(reader);
                XPathNavigator navigator = xpathDocument.CreateNavigator();

                XPathNavigator node = navigator.SelectSingleNode("/NMMap/identifier");
                if (node != null)
                {
                    string identifier = node.Value;
                    if (!string.IsNullOrEmpty(identifier))
                    {
                        try
                        {
                            // A malformed identifier is logged and the existing Guid is kept; an
                            // empty one is ignored.
                            Identifier = new Guid(identifier);
                        }
                        catch (FormatException ex)
                        {
                            Logger.Shared.Log(LogSeverity.Error, "couldn't create Guid from string", identifier, ex);
                        }
                    }
                }

                node = navigator.SelectSingleNode("/NMMap/mapName");
                if (node != null)
                    MapName = node.Value;

                ReadDataFromXml(navigator);
                // Screenwriting data is read after the other map data, matching the write order.
                ReadScreenwritingDataFromXml(navigator);

                node = navigator.SelectSingleNode("/NMMap/additionalData");
                if (node != null)
                    NMXmlHelper.FillDictionaryFromNSDictionaryNode(AdditionalData.Data, node.ReadSubtree(), this);

                // Numbers are refreshed once at the end, because the list-change handler skipped
                // that while loading.
                RefreshAllOutlineNumbers();
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("NMMap");
            // The identifier is always written; the map name only when it is not empty.
            NMXmlHelper.WriteString(writer, "identifier", Identifier);
            if (!string.IsNullOrEmpty(MapName))
                NMXmlHelper.WriteString(writer, "mapName", MapName);

            WriteDataToXml(writer);
            WriteScreenwritingDataToXml(writer);

            NMXmlHelper.WriteNSDictionary(writer, "additionalData", AdditionalData.Data);
            writer.WriteEndElement();
        }

        private List<InheritedObject<bool>> _viewSettingsProperties = new List<InheritedObject<bool>>();
        private List<InheritedObject<bool>> _viewSettingsPropertiesCauseResizeSuffixImages = new List<InheritedObject<bool>>();

        public NMMap()
            : base(true)
        {
            // Construction order: data fields and link lines first, then print setup, then the
            // canvas is set to one page, the default theme is applied, and finally IsDefault is
            // set, which clears the dirty flag set by the earlier setters.
            Initialize();
            PrintSetupDictionary.PrintMap = true;
            CanvasSize = GetPageSize();
            Styles.Theme.DefaultTheme.ApplyStyle(this);
            IsDefault = true;
        }

        private void Initialize()
        {
            InitializeDataFields();
            _linkLines = new LinkLineCollection(this);
            _linkLines.ItemAdded += _linkLines_ItemAdded;
            _linkLines.ItemAdding += _linkLines_ItemAdding;
            _linkLines.ItemRemoved += _linkLines_ItemRemoved;
        }

        /// <summary>
        /// Each end needs either a graphic or a non-zero graphic number; a line read from XML
        /// carries numbers only until UpdateGraphicsFromNumbers resolves them.
        /// </summary>
        private void _linkLines_ItemAdding(object sender, NMList<NMLinkLine>.ItemAddEventArgs e)
        {
            if (e.Value.StartGraphicNumber == 0 && e.Value.StartGraphic == null)
                throw new ArgumentException("linkLine with no StartGraphic can not be added to linkLine list");
            if (e.Value.EndGraphicNumber == 0 && e.Value.EndGraphic == null)
                throw new ArgumentException("linkLine with no EndGraphic can not be added to linkLine list");
        }

        private void _linkLines_ItemAdded(object sender, GenericEventArgs<NMLinkLine> e)
        {
            // Adding and removing link lines repaint the line's drawing bounds; removal also runs
            // Graphic_Removed, which, outside a link-line batch, drops other lines with a missing
            // end.
            Graphic_Added(e.Value);
            OnInvalidateArea(e.Value.DrawingBounds());
        }

        private void _linkLines_ItemRemoved(object sender, GenericEventArgs<NMLinkLine> e)
        {
            Graphic_Removed(e.Value);
            OnInvalidateArea(e.Value.DrawingBounds());
        }

        private bool _isDefault = true;
        /// <summary>
        /// True for a map that has not been changed since it was created or loaded as default; any
        /// change that sets IsDirty clears it.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            internal set
            {
                if (_isDefault == value)
                    return;

                bool oldValue = _isDefault;
                using (UndoManager.BeginGroup(this))
                {
                    UndoManager.Add(this, String.Format(MsgStr.ChangeX, "IsDefault"), () => { this.IsDefault = oldValue; });

                    // Becoming default clears the dirty flag; the undo lambda restores the old
                    // value.
                    if (value)
                        IsDirty = false;

                    _isDefault = value;
                }
            }
        }

        private bool _isDirty;
        public override bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                // Compared through the getter; setting IsDirty to true also sets IsDefault to
                // false, so a new map edited once is dirty and no longer default.
                if (Object.Equals(IsDirty, value))
                    return;

                bool oldValue = _isDirty;
                using (UndoManager.BeginGroup(this))
                {
                    UndoManager.Add(this, String.Format(MsgStr.ChangeX, "IsDirty"), () => { this.IsDirty = oldValue; });

                    if (value)
                        IsDefault = false;

                    _isDirty = value;
                }
            }
        }

        public string UserName
        {
            get
            {
                return GetUserName();
            }
        }

        /// <summary>
        /// The explicit MapName wins; otherwise the root's text is flattened, trimmed and cut at 80
        /// characters with "..." added, so a 100-character text shows its first 80 characters plus
        /// the dots. Without a name, a root is required.
        /// </summary>
        public string GetUserName()
        {
            if (!string.IsNullOrEmpty(MapName))
                return MapName;

            string text = Root.EnclosedTextArea.Text.String;
            // Empty root text gives an empty name.
            if (string.IsNullOrEmpty(text))
                return "";

            text = StringManipulator.FlattenString(text, true).Trim();
            if (text.Length > 80)
                text = string.Format("{0}...", text.Substring(0, 80));
            return text;
        }

        private string _mapName;
        public string MapName
        {
            get
            {
                return _mapName;
            }
            set
            {
                if (Object.Equals(_mapName, value))
                    return;

                using (UndoManager.BeginGroup(this, "Change MapName"))
                {
                    IsDirty = true;
                    string oldValue = _mapName;
                    UndoManager.Add(this, () => { this.MapName = oldValue; });

                    _mapName = value;

                    // The handler also reports property changes for both MapName and UserName,
                    // since UserName is derived from MapName.
                    OnMapNameChanged(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnMapNameChanged(EventArgs e)
        {
            if (MapNameChanged != null)
                MapNameChanged(this, e);

            OnPropertyChanged("MapName");
            OnPropertyChanged("UserName");
        }

        public event EventHandler MapNameChanged;

        private NMMapsDoc _document;
        public NMMapsDoc Document
        {
            get
            {
                return _document;
            }
            internal set
            {
                // The document is also set as the parent element.
                ParentElement = value;
                _document = value;
            }
        }

        public event EventHandler BackgroundSettingsChanged;

        protected virtual void OnBackgroundSettingsChanged()
        {
            OnInvalidateArea(new RectangleF(new PointF(0, 0), CanvasSize));

            if (BackgroundSettingsChanged != null)
                BackgroundSettingsChanged(this, EventArgs.Empty);
        }

        public override UndoManager UndoManager
        {
            get
            {
                // Without a document there is no undo manager.
                if (Document == null)
                    return null;
                return Document.UndoManager;
            }
        }

        private LinkLineCollection _linkLines;
        public LinkLineCollection LinkLines
        {
            get
            {
                return _linkLines;
            }
        }

        public PowerGui.Text.Document ToTextDocument(TextExportOption o)
        {
            // Builds a new text document from the root, starting at depth 0.
            PowerGui.Text.Document doc = new PowerGui.Text.Document();
            AppendTextDocument(o, doc);
            return doc;
        }

        public void AppendTextDocument(TextExportOption o, PowerGui.Text.Document doc)
        {
            Root.AppendTextDocument(o, doc, 0);
        }

        public string FriendlyName
        {
            get
            {
                return MsgStr.Map;
            }
        }

        public virtual IEnumerable<NMMapBranch> AllBranches()
        {
            if (Root == null)
                return new NMMapBranch[0];
            return Root.AllBranches();
        }

        public virtual IEnumerable<NMMapBranch> AllBranches(bool visible)
        {
            if (Root == null)
                return new NMMapBranch[0];
            return Root.AllBranches(visible);
        }

        /// <summary>
        /// The map's own formats when it has any, else the document's, else the map's own empty
        /// list.
        /// </summary>
        public virtual IList<OutlineFormat> DerivedOutlineFormatSettings()
        {
            if (OutlineFormatSettings.Count > 0)
                return OutlineFormatSettings;
            if (Document != null && Document.OutlineFormatSettings != null)
                return Document.OutlineFormatSettings;
            return OutlineFormatSettings;
        }

        public virtual bool DerivedTextMaxWidthSet()
        {
            return TextMaxWidthSet.Value;
        }

        public virtual float DerivedTextMaxWidth()
        {
            // While TextMaxWidthSet inherits and a document exists, the document's width is used
            // instead of the map's.
            if (TextMaxWidthSet.Inherits && Document != null)
                return Document.TextMaxWidth;
            return TextMaxWidth;
        }

        public virtual float GetTextMaxWidth()
        {
            return TextMaxWidth;
        }

        public virtual void PublicCopyMapToDocument(NMMapsDoc doc)
        {
            doc.Maps.Add(Clone());
        }

        public NMMap Clone()
        {
            // The copy is read back from XML and renumbered from 0; XmlCopy renumbers the source
            // first as well.
            NMMap copy = FromXmlCopy(XmlCopy());
            copy.SetBranchesNumber(0);
            return copy;
        }

        public string XmlCopy()
        {
            // Renumbering first makes the numbers in the map XML, the link-line ends and the
            // BranchesExtraInfo entries agree; it changes the numbering of this map, not just of
            // the copy.
            SetBranchesNumber(0);
            StringBuilder builder = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(builder);
            writer.WriteStartElement("MapXmlCopy");

            writer.WriteStartElement("ResourceData");
            // The resources the map uses are written alongside the map so they can be restored
            // into another provider.
            ResourcesHelper.WriteXml(writer, ResourcesInUse, ResourceProvider);
            writer.WriteEndElement();

            writer.WriteStartElement("Map-xml");
            WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("BranchesExtraInfo");
            // Cached widths are stored per branch number because the map XML does not carry them.
            foreach (NMMapBranch branch in Root.AllBranches(false))
            {
                writer.WriteStartElement("Branch");
                writer.WriteElementString("Number", XmlConvert.ToString(branch.BranchNumber));
                writer.WriteElementString("EnclosedGraphicsWidth", XmlConvert.ToString(branch.CachedEnclosedGraphicWidth));
                writer.WriteElementString("SuffixImagesWidth", XmlConvert.ToString(branch.CachedSuffixImageWidth));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.Close();
            return builder.ToString();
        }

        /// <summary>
        /// The root numbers the tree from the seed and returns the next free number; link lines
        /// take the numbers after it. If the root returns 12 and there are two lines, they get 12
        /// and 13 and 14 is returned.
        /// </summary>
        internal int SetBranchesNumber(int seed)
        {
            seed = Root.SetBranchesNumber(seed);
            foreach (NMLinkLine linkLine in LinkLines)
            {
                linkLine.GraphicNumber = seed++;
            }
            return seed;
        }

        public static NMMap FromXmlCopy(string xml)
        {
            NMMap map = null;
            using (StringReader stringReader = new StringReader(xml))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is set for parsing the copy.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XPathDocument xpathDocument = new XPathDocument(XmlReader.Create(stringReader, settings));
                XPathNavigator navigator = xpathDocument.CreateNavigator();

                XPathNavigator node = navigator.SelectSingleNode("MapXmlCopy/Map-xml/NMMap");
                if (node != null)
                {
                    map = new NMMap();
                    map.ReadXml(node.ReadSubtree());
                }
                else
                {
                    // Without a map element there is nothing to build and null is returned.
                    return null;
                }

                node = navigator.SelectSingleNode("MapXmlCopy/ResourceData");
                if (node != null)
                {
                    // Resources are added to the new map's provider; any stored under a different
                    // name are renamed in the map's references.
                    Dictionary<string, string> renamedResources = ResourcesHelper.FillFromXml(node.InnerXml, map.ResourceProvider);
                    foreach (KeyValuePair<string, string> pair in renamedResources)
                    {
                        map.RenameResource(pair.Key, pair.Value);
                    }
                }

                Dictionary<int, BranchExtraInfo> extraInfos = new Dictionary<int, BranchExtraInfo>();
                foreach (XPathNavigator branchNavigator in navigator.Select("MapXmlCopy/BranchesExtraInfo/Branch"))
                {
                    node = branchNavigator.SelectSingleNode("Number");
                    if (node != null)
                    {
                        BranchExtraInfo info = new BranchExtraInfo();
                        // A repeated number overwrites the earlier entry; missing width elements
                        // leave the nullable fields empty.
                        extraInfos[XmlConvert.ToInt32(node.Value)] = info;

                        node = branchNavigator.SelectSingleNode("EnclosedGraphicsWidth");
                        if (node != null)
                            info.EnclosedGraphicsWidth = XmlConvert.ToSingle(node.Value);

                        node = branchNavigator.SelectSingleNode("SuffixImagesWidth");
                        if (node != null)
                            info.SuffixImagesWidth = XmlConvert.ToSingle(node.Value);
                    }
                }

                foreach (NMMapBranch branch in map.Root.AllBranches(false))
                {
                    // IsLoading is on while the cached widths are assigned and off afterwards;
                    // only widths present in the XML are applied.
                    branch.IsLoading = true;
                    BranchExtraInfo info;
                    if (extraInfos.TryGetValue(branch.BranchNumber, out info))
                    {
                        if (info.EnclosedGraphicsWidth.HasValue)
                            branch.CachedEnclosedGraphicWidth = info.EnclosedGraphicsWidth.Value;
                        if (info.SuffixImagesWidth.HasValue)
                            branch.CachedSuffixImageWidth = info.SuffixImagesWidth.Value;
                    }
                    branch.IsLoading = false;
                }
            }
            return map;
        }

        /// <summary>
        /// Yields the theme resource, the background image and every branch's non-empty resources,
        /// in that order; duplicates are not removed.
        /// </summary>
        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                if (!string.IsNullOrEmpty(ThemeResourceName))
                    yield return ThemeResourceName;

                if (BackgroundSettings != null && !string.IsNullOrEmpty(BackgroundSettings.ImageFilename))
                    yield return BackgroundSettings.ImageFilename;

                foreach (NMMapBranch branch in AllBranches())
                {
                    foreach (string resource in branch.ResourcesInUse)
                    {
                        if (!string.IsNullOrEmpty(resource))
                            yield return resource;
                    }
                }
            }
        }

        public override void RenameResource(string oldName, string newName)
        {
            // The theme resource cannot be renamed: an empty new name removes the theme, any other
            // name is logged and ignored.
            if (ThemeResourceName == oldName)
            {
                if (string.IsNullOrEmpty(newName))
                    Theme = null;
                else
                    Logger.Shared.Log(LogSeverity.Warning, "cannot rename themeresource (from, to)", oldName, newName, "ignoring request");
            }

            // Background image and branch references are renamed in every case.
            if (BackgroundSettings != null && BackgroundSettings.ImageFilename == oldName)
                BackgroundSettings.ImageFilename = newName;

            foreach (NMMapBranch branch in AllBranches())
            {
                branch.RenameResource(oldName, newName);
            }
        }

        /// <summary>
        /// The map itself has no text chunks; its branches supply them through GetChildFilters.
        /// </summary>
        public IEnumerable<TextChunk> GetTextChunks(FilterOptions options)
        {
            yield break;
        }

        public IEnumerable<IFilter> GetChildFilters(FilterOptions options)
        {
            // IncludeHidden in the options means hidden branches are included as well.
            bool onlyVisible = (options & FilterOptions.IncludeHidden) == 0;
            // Snapshot taken before yielding, so changes to the tree during iteration do not
            // affect the sequence.
            List<NMMapBranch> localBranches = new List<NMMapBranch>(AllBranches(onlyVisible));
            foreach (IFilter branch in localBranches)
            {
                yield return branch;
            }
        }

        public event EventHandler FilterTextChanged;

        /// <summary>
        /// Nullable so that a missing width element leaves the branch's cached value untouched.
        /// </summary>
        private class BranchExtraInfo
        {
            public float? EnclosedGraphicsWidth;
            public float? SuffixImagesWidth;
        }
    }
}
