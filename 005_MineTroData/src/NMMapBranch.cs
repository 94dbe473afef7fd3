/*
 * Maintains one node of a map tree: a main graphic with an enclosed text area, child branches,
 * attached and enclosed graphics, hyperlinks and a cached boundary outline. The constructors check
 * the supplied graphic and create the collections, then InitializeBranch sizes the graphic around
 * its text and images before placing it. CreateChild, CreateSibling and GraftBranches pick a
 * branch type from the map theme, falling back to the document or parent type. They then build and
 * style the branch, insert it inside an undo group and ask the layout engine to place it. The
 * boundary path is built lazily and cached until InvalidateBoundary disposes it; BoundaryPath
 * hands out clones, so callers own and dispose their copy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections;

using MineTro.Data.Collections;
using MineTro.Data.Graphics;
using MineTro.Data.Styles;
using MineTro.Data.Utils;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using PowerGui.Text;

namespace MineTro.Data
{
    [Serializable]
    public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable, IFilter
		{

        /// <summary>
        /// The main constructor accepts only these graphic types; the static constructor fills the
        /// list with four types. The list is public and mutable, and Contains compares exact
        /// runtime types, so a subclass of a listed type is rejected.
        /// </summary>
        public static List<Type> supportedGraphicTypes = new List<Type>();

        /// <summary>
        /// Routed event keys, assigned once in the static constructor and read-only afterwards.
        /// </summary>
        public static readonly NMEventKey BranchTypeChangedEvent;
        public static readonly NMEventKey OnBranchAddedEvent;
        public static readonly NMEventKey BranchRemovedEvent;
        public static readonly NMEventKey GraphicAddedEvent;
        public static readonly NMEventKey GraphicRemovedEvent;

        #region Fields

        private NMBoundary _boundary;
        [NonSerialized()]
        private NMLayoutEngine _layoutEngine;
        private NMGraphic _mainGraphic;
        private Data.Graphics.NMImage _enclosedImage;
        private NMTextArea _enclosedTextArea;
        private NMRichText _screenwriterText;
        private bool _hadScreenwriterText;
        private bool _printScreenWriterText = true;
        /// <summary>
        /// Map and parent back references are excluded from serialization and marked NonCloned, so
        /// a deserialized or cloned branch starts with both unset.
        /// </summary>
        [NonSerialized()]
        [NonCloned()]
        private NMMap _map;
        private CommonDataObjectCollection<NMMapBranch> _children;
        private CommonDataObjectCollection<NMGraphic> _attachedGraphics;
        [NonSerialized()]
        [NonCloned()]
        private NMMapBranch _parent;
        private bool _checkBoxStateRefreshing;
        private string _outlineNumber;
        private ConnectionSide _chidrenConnectSide;
        private UndoAbleList<NMEnclosedGraphic> _enclosedGraphics;
        private int _branchNumber;
        private ConnectionGraphic _connectionGraphic;
        private CommonDataObjectCollection<NMAttachedText> _branchNotes;
        private bool _textMaxWidthSet;
        private float _textMaxWidth;
        private CommonDataObjectCollection<NMHyperlink> _hyperlinks;
        private bool _childrenHidden;
        private int _currentDisplay;
        private TextRelativePosition _textRelativePosition = MineTro.Data.TextRelativePosition.Below;
        private bool _expandedInOutlineView;
        private bool _hasBoundary;
        private BoundarySettings _boundarySettings;
        private bool _showChildrenOutlineNumbers;
        private bool _resetChildrenOutlineNumbers;
        private UndoAbleList<OutlineFormat> _childrenOutlineNumberFormatOverride;
        private bool _showCheckBox;
        private CheckState _automaticCheckboxState;
        private CheckState _checkBoxState;
        private int _priority;
        private DateTime _startDate;
        private DateTime _endDate;
        private float _percentageComplete = -1f;
        private UndoAbleList<string> _resourcesAllocated;
        private EnclosedImageLayoutMode _enclosedImageLayoutMode;
        private float _duration;
        private ResourcesDurationUnit _durationUnits = ResourcesDurationUnit.Days;
        private ChildrenConnectionStyle _connectionStyleForChildren;
        private bool _isLoading;
        private int isMovingGraphics;
        private float previousEnclosedGraphicsWidth;
        private float previousSuffixImagesWidth;

        #endregion // Fields

        /// <summary>
        /// Registers each event key with its name, owner type and handler signature, then lists the
        /// graphic types a branch may use as its main graphic. The added-branch key is registered
        /// under the name "BranchAddedEvent", not under its field name.
        /// </summary>
        static NMMapBranch()
        {
            BranchTypeChangedEvent = ElementBase.RegisterEvent(
                "BranchTypeChangedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedOldNewValueEventArgs<NMGraphic>>));

            OnBranchAddedEvent = ElementBase.RegisterEvent(
                "BranchAddedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedEventArgs<NMMapBranch>>));
            BranchRemovedEvent = ElementBase.RegisterEvent(
                "BranchRemovedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedEventArgs<NMMapBranch>>));

            GraphicAddedEvent = ElementBase.RegisterEvent(
                "GraphicAddedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedEventArgs<NMGraphic>>));

            GraphicRemovedEvent = ElementBase.RegisterEvent(
                "GraphicRemovedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedEventArgs<NMGraphic>>));

            supportedGraphicTypes.Add(typeof(NMLine));
            supportedGraphicTypes.Add(typeof(NMRectangle));
            supportedGraphicTypes.Add(typeof(NMCircle));
            supportedGraphicTypes.Add(typeof(NMFlexiBranch));
        }

        #region Constructors
        /// <summary>
        /// Every overload chains to the three-argument constructor: a null graphic means "use the
        /// preference type", null text means "no text" and PointF.Empty means "keep the default
        /// position".
        /// </summary>
        public NMMapBranch(GRAPHIC_CLASS type)
            : this(NMGraphic.CreateGraphic(type), null, PointF.Empty)
        {
        }

        public NMMapBranch(GRAPHIC_CLASS type, PointF location)
            :this(NMGraphic.CreateGraphic(type), null, location)
        {
        }

        public NMMapBranch(NMGraphic graphic)
            : this(graphic, null, PointF.Empty)
        {
        }

        public NMMapBranch(NMGraphic graphic, string text)
            : this(graphic, text, PointF.Empty)
        {
        }

        public NMMapBranch(NMGraphic graphic, PointF location)
            : this(graphic, null, location)
        {
        }

        public NMMapBranch(string text)
            : this(null, text, PointF.Empty)
        {
        }

        public NMMapBranch(NMGraphic graphic, string text, PointF location)
        {
            // A null graphic skips both checks; InitializeBranch then creates one from the
            // preferences.
            if (graphic != null)
            {
                // A graphic can belong to only one branch, so passing one that is already attached
                // elsewhere throws.
                if (graphic.Branch != null)
                {
                    throw new ArgumentException("graphic - belongs already to a branch");
                }
                if (!supportedGraphicTypes.Contains(graphic.GetType()))
                {
                    throw new ArgumentException(string.Format("graphic of type {0} not supported",graphic.GetType().ToString()));
                }
            }
            
            // The collections are created before InitializeBranch so that they exist while the
            // graphic, text area and sizes are set up.
            InitializeCollections();

            InitializeBranch(graphic, text, location);

            // The boundary is assigned last, after the branch has reached its final size and
            // position.
            Boundary = new NMBoundary();
        }

        #endregion // Constructors

        #region Initialization

        private void InitializeBranch(NMGraphic graphic, string text, PointF location)
        {
            // The settings object points back to this branch, and its change event triggers a
            // boundary redraw and relayout through the handler below.
            _boundarySettings = new BoundarySettings();
            _boundarySettings.BaseObject = this;
            _boundarySettings.BoundarySettingsChanged += _boundarySettings_BoundarySettingsChanged;
            ChildrenHidden = false;

            // Load the main graphic.
            if (graphic == null)
            {
                graphic = NMGraphic.CreateGraphic(NMPreferences.Instance.BranchType);
            }
            MainGraphic = graphic;
            // Fixed starting bounds of 100,100 with size 100x50; MakeNaturalSize later replaces
            // the size, so they act only as a seed for the text area.
            MainGraphic.Bounds = new RectangleF(100, 100, 100, 50);
			TextRelativePosition = NMPreferences.Instance.GetTextRelativePositionForGraphic(MainGraphic);
            TextMaxWidth = NMPreferences.Instance.TextMaxWidth;

            // Load the text area.
            RectangleF rect = MainGraphic.Bounds;
            // From bounds (100,100,100,50) the text area becomes (105,125,90,20): inset 5 on each
            // side, its top at the vertical middle, height fixed at 20.
            rect.X = rect.X + 5;
            rect.Y = rect.Y + rect.Height / 2;
            rect.Width = rect.Width - 10;
            rect.Height = 20;
            EnclosedTextArea = new NMTextArea(rect);
            // Empty or null text leaves the text area with whatever text it was created with.
            if (!string.IsNullOrEmpty(text))
            {
                EnclosedTextArea.Text = new NMRichText(this, new PowerGui.Text.Document(text));
            }

            // We need to resize the branch to accommodate for enclosed/suffix images
            ResizeForEnclosedGraphics();
            ResizeForSuffixImages();

            // Make the size of graphic equal to its natural size (to fit the enclosed text area)
            MakeNaturalSize(false, false);

            // Finally adjust the position of the branch if a location is set
            if (location != PointF.Empty)
            {
                // The location is applied last so that the resizing above does not shift it.
                // PointF.Empty is (0,0), so this path cannot place a branch exactly at the origin.
                BranchLocation = location;
            }
        }

        /// <summary>
        /// Only this branch's own boundary is invalidated, not its parent's. The loose layout is
        /// skipped during undo/redo and loading, when stored positions are being restored.
        /// </summary>
        void _boundarySettings_BoundarySettingsChanged(object sender, EventArgs e)
        {
            InvalidateBoundary(false);
            if (!this.IsUndoingOrRedoing && !this.IsLoading)
            {
                LayoutEngine.LooseLayout(this);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the branch type that the map theme defines for the specified level.
        /// </summary>
        /// <param name="level">Level of the branch.</param>
        /// <returns>Branch type of the theme style, or null if the theme defines none.</returns>
        private GRAPHIC_CLASS? GetDefaultBranchTypeForLevel(int level)
        {
            GRAPHIC_CLASS? returnValue = null;
            // Null comes back when the map, theme, level style or BranchStylePart is missing, or
            // when the part does not apply a type; callers then use their own fallback.
            if(this.Map != null && this.Map.Theme != null)
            {
                Styles.Style branchStyle = this.Map.Theme.GetBranchStyle(level);
                if(branchStyle != null)
                {
                    BranchStylePart branchStylePart = BranchStylePart.GetPart(branchStyle);
                    if(branchStylePart != null)
                    {
                        if(branchStylePart.ApplyBranchType)
                        {
                            returnValue = branchStylePart.BranchType;
                        }
                    }
                }
            }

            return returnValue;
        }
        #endregion // Private methods

        #region Public Methods

        /// <summary>
        /// Resolution order: the root has no siblings, so it returns the children type. Next comes
        /// the theme type for this same level, then the document's type when the parent is the
        /// root, and otherwise the parent's current type. For example, a branch directly under the
        /// root with no themed type gets the document type.
        /// </summary>
        public GRAPHIC_CLASS GetDefaultSiblingType()
        {
            if (Parent == null)
            {
                return GetDefaultChildrenType();
            }

            GRAPHIC_CLASS? returnValue = GetDefaultBranchTypeForLevel(Level);

            if (returnValue != null)
            {
                return (GRAPHIC_CLASS)returnValue;
            }

            if (Parent.Parent == null)
            {
                return Map.Document.GraphicClassIdentifier;
            }

            return Parent.BranchType;
        }

        /// <summary>
        /// Children are one level deeper, so the theme is asked for Level + 1. Without a themed
        /// type, the root uses the document type when the map and document exist; any other branch
        /// passes on its own type.
        /// </summary>
        public GRAPHIC_CLASS GetDefaultChildrenType()
        {
            GRAPHIC_CLASS? returnValue = GetDefaultBranchTypeForLevel(Level + 1);
            if (returnValue != null)
            {
                return (GRAPHIC_CLASS)returnValue;
            }
            if (this.Parent == null && this.Map != null && this.Map.Document != null)
            {
                return this.Map.Document.GraphicClassIdentifier;
            }
            return this.BranchType;
        }

        /// <summary>
        /// These convenience overloads reduce to CreateSibling(type, location) or CreateChild(type,
        /// text, location). A missing type resolves through GetDefaultSiblingType or
        /// GetDefaultChildrenType, and a missing location becomes PointF.Empty, which leaves
        /// placement to the layout engine.
        /// </summary>
        public NMMapBranch CreateSibling()
        {
            return CreateSibling(GetDefaultSiblingType(), PointF.Empty);
        }

        public NMMapBranch CreateSibling(PointF location)
        {
            return CreateSibling(GetDefaultSiblingType(), location);
        }

        public NMMapBranch CreateSibling(GRAPHIC_CLASS _branchType)
        {
            return CreateSibling(_branchType, PointF.Empty);
        }

        /// <summary>
        /// Creates sibling of current branch.
        /// If no branch type is given, the default sibling type is used.
        /// </summary>
        /// <returns>Sibling of current branch.</returns>
        public NMMapBranch CreateSibling(GRAPHIC_CLASS? _branchType)
        {
            return CreateSibling(_branchType.HasValue ? _branchType.Value : GetDefaultSiblingType(), PointF.Empty);
        }

        public NMMapBranch CreateChild()
        {
            return CreateChild(GetDefaultChildrenType(), PointF.Empty);
        }

        public NMMapBranch CreateChild(PointF location)
        {
            return CreateChild(GetDefaultChildrenType(), location);
        }

        public NMMapBranch CreateChild(GRAPHIC_CLASS _branchType)
        {
            return CreateChild(_branchType, PointF.Empty);
        }

        /// <summary>
        /// Creates child of current branch.
        /// If no branch type is given, the default children type is used.
        /// </summary>
        /// <returns>Child of current branch.</returns>
        public NMMapBranch CreateChild(GRAPHIC_CLASS? _branchType)
        {
            return CreateChild(_branchType.HasValue ? _branchType.Value : GetDefaultChildrenType(), PointF.Empty);
        }

        public NMMapBranch CreateChild(GRAPHIC_CLASS branchType, PointF location)
        {
            return CreateChild(branchType, null, location);
        }

        public NMMapBranch CreateSibling(GRAPHIC_CLASS _branchType, PointF location)
        {
            // The root has no parent to insert into, so a sibling of the root is created as its
            // child.
            if (Parent == null)
            {
                return CreateChild(_branchType, location);
            }

            NMGraphic graphic = NMGraphic.CreateGraphic(_branchType);
            // The graphic is freshly created, so it passes the ownership check, but the
            // constructor still throws if its type is not in supportedGraphicTypes.
            NMMapBranch branch = new NMMapBranch(graphic);
            // A sibling sits on the same level as this branch, so its text is initialized for
            // Level rather than Level + 1.
            branch.InitializeText(Level);
            branch.MainGraphic.DrawsShadow = Parent.MainGraphic.DrawsShadow;

            // Adjust the position of the new branch.
            if (location != PointF.Empty)
            {
                branch.BranchLocation = location;
            }
            else
            {
                PointF point1 = Parent.BranchLocation;
                // The new branch goes 50 units beyond the parent on the parent's side. If the
                // parent is on the right at X 200 with width 120, it lands at X 370. On the left
                // it lands at 200 − 50 − the new branch's own width.
                point1.X += (Parent.IsLeftOfParent ? -50 - branch.BranchBounds.Width : 50 + Parent.BranchBounds.Width);
                branch.BranchLocation = point1;
            }

            // Change the map styles
            if (Map != null)
            {
                Map.ResetToThemeStyle(branch, Level);
            }

            // The type is set after the theme reset, so the requested type is the final one even
            // if the theme style changes it.
            branch.BranchType = _branchType;

            // The insertion, any hide-level change and the layout placement are recorded as one
            // undo step; returning inside the using block closes the group.
            using (UndoManagerGroup undoGroup = UndoManager.BeginGroup(this, MsgStr.CreateBranch))
            {
				// Add to the tree.
				Parent.Children.Insert(Parent.Children.IndexOf(this) + 1, branch);

                // BranchHideLevel is raised to the new branch's level whenever it is lower, so the
                // new branch never lies deeper than the map's hide level.
                if (Map != null && Map.BranchHideLevel < branch.Level)
                {
                    Map.BranchHideLevel = branch.Level;
                }
                // Update the layout
                if (Map != null && location == PointF.Empty)
                {
                    // Automatic placement happens only when no explicit location was given, and
                    // uses this branch as the reference neighbour.
                    Map.LayoutEngine.PlaceNewBranch(branch, this);
                }

                return branch;
            }
        }

        /// <summary>
		/// Creates child of current branch with text.
		/// </summary>
		/// <returns>Child of current branch.</returns>
		public NMMapBranch CreateChild(GRAPHIC_CLASS branchType, string text, PointF location)
		{
			NMGraphic graphic = NMGraphic.CreateGraphic(branchType);
			NMMapBranch branch = new NMMapBranch(graphic);
			// Children are one level below this branch, so text setup and theme styling both use
			// Level + 1.
			branch.InitializeText(this.Level + 1);
            if (!string.IsNullOrEmpty(text))
            {
                // The text is written after InitializeText, so it replaces any initial text while
                // keeping the formatting that step set.
                branch.EnclosedTextArea.Text.String = text;
            }
			branch.MainGraphic.DrawsShadow = this.MainGraphic.DrawsShadow;

			// Adjust the position of the new branch.
            if (location != PointF.Empty)
            {
                branch.BranchLocation = location; 
            }
            else
            {
                PointF point1 = this.BranchLocation;
                // Same offset rule as for siblings, measured from this branch: 50 units to its
                // right beyond its own width, or 50 units plus the child's width to its left.
                point1.X += (this.IsLeftOfParent ? -50 - branch.BranchBounds.Width : 50 + this.BranchBounds.Width);
                branch.BranchLocation = point1;
            }

			// Change the map styles
			if (this.Map != null)
			{
				this.Map.ResetToThemeStyle(branch, this.Level + 1);
			}

			branch.BranchType = branchType;

            // Adding the child and placing it form a single undo step; the child is appended after
            // any existing children.
            using (UndoManagerGroup undoGroup = UndoManager.BeginGroup(this, MsgStr.CreateBranch))
            {
            // Add to the tree.
			this.Children.Add(branch);

            // Update the layout
            if (Map != null && location == PointF.Empty)
            {
                // With no reference neighbour given, the layout engine places the child without a
                // sibling reference.
                this.Map.LayoutEngine.PlaceNewBranch(branch);
            }

            return branch;
             }
		}

        public void Detach()
        {
            // A branch without a parent, such as the root, cannot be detached; the call only logs
            // a warning and returns.
            if (Parent == null)
            {
                Logger.Shared.Log(LogSeverity.Warning, "attempt to detach branch that has no parent... operation is ignored");
                return;
            }
            Parent.Children.Remove(this);
        }

        /// <summary>
        /// Builds a standalone map from a clone of this subtree, so this branch and its map stay
        /// unchanged.
        /// </summary>
        public NMMap MapFromBranch()
        {
            NMMap result = new NMMap();
            SizeF canvasSize = result.CanvasSize;

            NMMapBranch mainBranch = Clone();
            // The canvas size is read from the fresh map before the clone becomes its root, and is
            // used to centre the clone below.
            result.Root = mainBranch;
            mainBranch.BranchType = GRAPHIC_CLASS.RECTANGLE;
            // Setting the hide level to the deepest branch level keeps every copied branch
            // visible.
            result.BranchHideLevel = mainBranch.GetMaximumBranchLevel();

            // Each child of the clone is placed again by the layout engine, iterating over a
            // snapshot of the child list rather than the live collection.
            foreach (NMMapBranch child in new List<NMMapBranch>(mainBranch.Children))
            {
                mainBranch.LayoutEngine.PlaceNewBranch(child);
            }

            SizeF mainBranchSize = mainBranch.BranchSize;
            // Centres the clone: on a 1000x800 canvas a 200x100 branch lands at (400,350).
            mainBranch.BranchLocation = new PointF((canvasSize.Width - mainBranchSize.Width) / 2,
                            (canvasSize.Height - mainBranchSize.Height) / 2);

            return result;
        }

        public void GraftBranches(params NMMapBranch[] branches)
        {
            GraftBranches(null, false, (IEnumerable<NMMapBranch>)branches);
        }

        public void GraftBranches(IEnumerable<NMMapBranch> branches)
        {
            GraftBranches(null, false, branches);
        }

        /// <summary>
        /// Grafts branchses to this branch.
        /// </summary>
        /// <param name="aSibling">If non null, grafted branches are added as siblings of <paramref name="aSibling"/>.</param>
        /// <param name="below">If <paramref name="aSibling"/> is non null, grafted branches are added below the sibling.</param>
        /// <param name="branches">Branches to be grafted.</param>
        public void GraftBranches(NMMapBranch aSibling, bool below, params NMMapBranch[] branches)
        {
            // The cast selects the IEnumerable overload; without it this call would bind to itself
            // through the params array and recurse forever.
            GraftBranches(aSibling, below, (IEnumerable<NMMapBranch>)branches);
        }

        /// <summary>
        /// Grafts branchses to this branch.
        /// </summary>
        /// <param name="aSibling">If non null, grafted branches are added as siblings of <paramref name="aSibling"/>.</param>
        /// <param name="below">If <paramref name="aSibling"/> is non null, grafted branches are added below the sibling.</param>
        /// <param name="branches">Branches to be grafted.</param>
        public void GraftBranches(NMMapBranch aSibling, bool below, IEnumerable<NMMapBranch> branches)
        {
            // The sequence is enumerated twice, once to detach and once to insert, so it must
            // yield the same branches both times.
            if (branches == null) return;

            using (UndoManager.BeginGroup(this, MsgStr.Grafting))
            {
                if (Map != null)
                {
                    // Link-line updates are batched for the whole graft, and the finally block
                    // ends the batch even if an insertion throws.
                    Map.BeginUpdatingLinkLines();
                }

                try
                {
                    // detach all branches
                    foreach (NMMapBranch branch in branches)
                    {
                        // Every branch is detached before the insertion index is computed, so
                        // branches that were already children of this one no longer count towards
                        // that index.
                        branch.Detach();
                    }

                    // By default the branches are appended. A sibling is used as the anchor only
                    // when it is a direct child of this branch; otherwise the branches still go to
                    // the end.
                    int index = Children.Count;
                    if (aSibling != null && aSibling.Parent == this)
                    {
                        // With the anchor at index 2, grafted branches start at index 2 (above) or
                        // index 3 (below).
                        index = aSibling.Parent.Children.IndexOf(aSibling);
                        if (below)
                        {
                            ++index;
                        }
                    }

                    // graft branch by branch
                    foreach (NMMapBranch branch in branches)
                    {
                        // The post-increment keeps the grafted branches in their input order, one
                        // after another.
                        Children.Insert(index++, branch);

                        // Branch level has changed so the style on the new parent
                        // may apply, also for children so we need to recurse over tree
                        branch.UpdateThemeStyleAndMatchAgainstPreviousStyle();

                        // Update the layout
                        LayoutEngine.PlaceNewBranch(branch, aSibling, below);
                    }
                }
                finally
                {
                    if (Map != null)
                    {
                        Map.EndUpdatingLinkLines();
                    }
                }
            }
        }

        /// <summary>
        /// For each branch returned by AllBranches, the branch style for its level is applied first
        /// to the branch and then to its main graphic, and afterwards the graphic style for that
        /// level is applied to every graphic it owns. Each ApplyStyle call is given the style
        /// previously recorded in the target's StyleId, so the new style can be matched against the
        /// old one.
        /// </summary>
        public void UpdateThemeStyleAndMatchAgainstPreviousStyle()
        {

            if (this.Theme != null)
            {

                foreach (NMMapBranch childBranch in AllBranches())
                {
                    // If the style changed adjusted the final attributes as per graphic theme.
                    Styles.Style graphicStyle = this.Theme.GetBranchStyle(childBranch.Level);

                    Styles.Style previousGraphicStyle = null;
                    if (!string.IsNullOrEmpty(childBranch.MainGraphic.StyleId))
                    {
                        // StyleId must be a valid Guid string; the Guid constructor throws
                        // FormatException on any other non-empty value.
                        previousGraphicStyle = ThemeStyleProvider.LoadStyle(new Guid(childBranch.MainGraphic.StyleId));
                    }

                    if (graphicStyle != null)
                    {
                        if (graphicStyle.CanApply(new object[] { childBranch }))
                        {
                            graphicStyle.ApplyStyle(new object[] { childBranch }, previousGraphicStyle);
                        }
                    }

                    if (graphicStyle != null)
                    {
                        if (graphicStyle.CanApply(new object[] { childBranch.MainGraphic }))
                        {
                            graphicStyle.ApplyStyle(new object[] { childBranch.MainGraphic }, previousGraphicStyle);
                        }
                    }

                    // Hidden and attached graphics are included, so they restyle together with the
                    // visible ones.
                    foreach (NMGraphic graphicChild in childBranch.AllGraphics(GraphicEnumFlags.IncludeHidden | GraphicEnumFlags.AttachedGraphics))
                    {
                        // The graphic style for the level is looked up again for every graphic,
                        // and this reassigns the variable that held the branch style.
                        graphicStyle = this.Theme.GetGraphicStyle(childBranch.Level);
                        if (graphicStyle != null)
                        {
                            if (graphicStyle.CanApply(new object[] { graphicChild }))
                            {
                                graphicStyle.ApplyStyle(new object[] { graphicChild }, string.IsNullOrEmpty(graphicChild.StyleId) ? null : ThemeStyleProvider.LoadStyle(new Guid(graphicChild.StyleId)));
                            }
                        }
                    }

                }
            }
        }


        public NMGraphic CreateLinkedGraphic(GRAPHIC_CLASS type, RectangleF rect, byte[] data)
        {
            // Creating and attaching the graphic is a single undo step.
            using (UndoManager.BeginGroup(this, MsgStr.CreateLinkedGraphic))
            {
                NMGraphic graphic = this.CreateGraphicImpl(type, rect, data);
                this.AttachedGraphics.Add(graphic);

                return graphic;
            }
        }

		public NMEnclosedGraphic CreateAdornment(string name, byte[] data)
		{
			using (UndoManager.BeginGroup(this, MsgStr.CreateAdornment))
			{
				// The data is decoded here only to learn the pixel size, and the stream and image
				// are disposed afterwards. Image.FromStream throws ArgumentException if the bytes
				// are not an image.
				using (MemoryStream memory = new MemoryStream(data))
				{
					using (Image img = Image.FromStream(memory))
					{
						// The graphic is placed at the image's natural size from the origin.
						// CreateGraphicImpl reads an origin location as "unset" and moves it next
						// to the branch.
						NMGraphic graphic = this.CreateGraphicImpl(GRAPHIC_CLASS.IMAGE,
							new RectangleF(0, 0, img.Width, img.Height), data);
						NMEnclosedGraphic enclosedGraphic = new NMEnclosedGraphic(graphic);
						enclosedGraphic.Graphic = graphic;
						// The same name is used as both the display name and the path.
						enclosedGraphic.Name = name;
						enclosedGraphic.Path = name;

						this.EnclosedGraphics.Add(enclosedGraphic);

						return enclosedGraphic;
					}
				}
			}
		}

        /// <summary>
        /// Creates NMGraphic as graphic specialized or data enclosed images.
        /// </summary>
        /// <param name="type">Type of graphic to be created.</param>
        /// <param name="rect">Proposed drawing bounds of graphic.</param>
        /// <param name="data">Data representation.</param>
        /// <returns>Newly created NMGraphic.</returns>
        private NMGraphic CreateGraphicImpl(GRAPHIC_CLASS type, RectangleF rect, byte[] data)
        {
            NMGraphic graphic = NMGraphic.CreateGraphic(type);
            // Data is used only for image graphics; other types ignore it.
            if (graphic is Data.Graphics.NMImage && data != null)
            {
                graphic.Image = ImageUtil.GetImage(data);
            }
            // A text attachment starts with a placeholder string in the font set in the
            // preferences for attached graphics.
            if (graphic is NMTextArea)
            {
                NMTextArea textArea = graphic as NMTextArea;
                textArea.Text.String = MsgStr.New_Text_Attachment;
                textArea.Text.SetFont(NMPreferences.Instance.AttachedGraphicFont);
            }

            // A zero or negative width or height becomes a default 50x50 size.
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                rect.Width = 50;
                rect.Height = 50;
            }

            // An origin location is treated as "no position": the graphic goes 20 right and 20
            // above the branch's top-left, so a branch at (300,200) gives (320,180).
            if (rect.X == 0 && rect.Y == 0)
            {
                rect.Location = BranchBounds.Location;
                rect.X += 20;
                rect.Y -= 20;
            }

            // Assign position
            graphic.Bounds = rect;

            if (Map != null)
            {
                // The graphic takes the theme style of this branch's level.
                Map.ResetToThemeStyle(graphic, Level);
            }

            return graphic;
        }

        /// <summary>
        /// These overloads pass Color.Empty, which still converts to a non-null Color?, so
        /// CreateHyperlink sets LinkColor to Color.Empty. Only an explicit null leaves LinkColor
        /// untouched.
        /// </summary>
        public NMHyperlink CreateHyperlinkUrl(string url)
        {
            return CreateHyperlink(NMHyperlinkLinkType.Url, url, null, null, Color.Empty);
        }

		public NMHyperlink CreateHyperlinkUrl(string url, Color color)
        {
            return CreateHyperlink(NMHyperlinkLinkType.Url, url, null, null, color);
        }

        public NMHyperlink CreateHyperlinkFile(string filepath)
        {
            return CreateHyperlink(NMHyperlinkLinkType.File, filepath, null, null, Color.Empty);
        }

		public NMHyperlink CreateHyperlinkFile(string filepath, Color color)
        {
            return CreateHyperlink(NMHyperlinkLinkType.File, filepath, null, null, color);
        }

        public NMHyperlink CreateHyperlinkMineTroDocument(string url, string title)
        {
            return CreateHyperlink(NMHyperlinkLinkType.MineTroDocumentFile, url, title, null, Color.Empty);
        }

        public NMHyperlink CreateHyperlinkMineTroDocument(string url, string title, Color color)
        {
            return CreateHyperlink(NMHyperlinkLinkType.MineTroDocumentFile, url, title, null, color);
        }

        public NMHyperlink CreateHyperlinkEMail(string mailTo, string subject, string body)
        {
            return CreateHyperlink(NMHyperlinkLinkType.EMail, mailTo, subject, body, Color.Empty);
        }

        public NMHyperlink CreateHyperlinkEMail(string mailTo, string subject, string body, Color color)
        {
            return CreateHyperlink(NMHyperlinkLinkType.EMail, mailTo, subject, body, color);
        }

        public NMHyperlink CreateHyperlink(NMHyperlinkLinkType type, string url, string arg1, string arg2, Color? color)
        {
            NMHyperlink link = new NMHyperlink();
            link.LinkType = type;
            link.LinkUrl = url;
            link.LinkArg = arg1;
            link.LinkArg2 = arg2;
            if (color != null)
            {
                link.LinkColor = (Color)color;
            }

            // The new link is stored on this branch and returned so that the caller can adjust it
            // further.
            Hyperlinks.Add(link);

            return link;
        }
        #endregion

        #region Boundary

        /// <summary>
        /// The cached outline is not serialized, so after loading it is rebuilt on first use.
        /// </summary>
        [NonSerialized()]
        private GraphicsPath _cachedBoundaryPath;

        /// <summary>
        /// A null path and a path with no points both count as missing, so an empty outline is
        /// rebuilt on every request.
        /// </summary>
        private static bool IsValid(GraphicsPath path)
        {
            if (path == null)
            {
                return false;
            }
            if (path.PointCount == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the outline from GetBoundaryPoints according to the corner style and caches it; a
        /// null outline returns null without caching. Chamfered reuses the points of the rounded
        /// outline as polygon vertices, joining them with straight segments instead of curves.
        /// </summary>
        public virtual GraphicsPath BoundaryPath()
        {
            if (!IsValid(_cachedBoundaryPath))
            {
                GraphicsPath path = null;
                IEnumerable<PointF> outline = GetBoundaryPoints();
                if (outline == null)
                {
                    return null;
                }
                switch (this.BoundarySettings.CornerStyle)
                {
                    case CornerStyle.Rounded:
                        path = Geometry.GetRoundedOutline(outline, this.BoundarySettings.CurveRadius);
                        break;
                    case CornerStyle.Square:
                    default:
                        path = new GraphicsPath();
                        path.AddPolygon(new List<PointF>(outline).ToArray());
                        break;
                    case CornerStyle.Chamfered:
                        path = new GraphicsPath();
                        using (GraphicsPath vertex = Geometry.GetRoundedOutline(outline, this.BoundarySettings.CurveRadius))
                        {
                            path.AddPolygon(vertex.PathPoints);
                        }
                        break;
                }
                _cachedBoundaryPath = path;
            }
            // A clone is returned, so the caller owns it and must dispose it, while the cache
            // stays intact.
            return (GraphicsPath)_cachedBoundaryPath.Clone();
        }

        /// <summary>
        /// Returns the shared cached instance, not a copy. Callers must not dispose it, because
        /// InvalidateBoundary and TranslateBoundary dispose it themselves.
        /// </summary>
        internal GraphicsPath GetCachedBoundaryPath()
        {
            if (!IsValid(_cachedBoundaryPath))
            {
                BoundaryPath();
            }
            return _cachedBoundaryPath;
        }

        internal void TranslateBoundary(SizeF dp)
        {
            // The inverse move is registered first, so undo shifts the boundary back; an offset of
            // (10,−5) is undone by (−10,5). Without a cached path, only the undo entry is
            // recorded.
            UndoManager.Add(this, "", () => TranslateBoundary(new SizeF(-dp.Width, -dp.Height)));
            if (IsValid(_cachedBoundaryPath))
            {
                PointF[] points = _cachedBoundaryPath.PathPoints;
                RectangleF r = _cachedBoundaryPath.GetBounds();
                // The old area is inflated by the line width so the stroke edges are repainted
                // along with the path.
                r.Inflate(this.BoundarySettings.LineWidth, this.BoundarySettings.LineWidth);
                OnInvalidateArea(r);

                for (int i = 0; i < points.Length; ++i)
                {
                    points[i] += dp;
                }
                byte[] types = _cachedBoundaryPath.PathTypes;
                _cachedBoundaryPath.Dispose();

                // The path is rebuilt from the shifted points with the original point types, so
                // curves keep their shape; the old path is disposed first.
                _cachedBoundaryPath = new GraphicsPath(points, types);
                r = _cachedBoundaryPath.GetBounds();
                r.Inflate(this.BoundarySettings.LineWidth, this.BoundarySettings.LineWidth);
                OnInvalidateArea(r);
            }
        }

        internal void InvalidateTree()
        {
            InvalidateTree(true);
        }

        /// <summary>
        /// Repaints each graphic's drawing bounds and this branch's boundary, then recurses into
        /// the children, skipping hidden ones when onlyVisible is true.
        /// </summary>
        internal void InvalidateTree(bool onlyVisible)
        {
            // see if graphics has something to remove from the previous area
            foreach (NMGraphic enclosed in AllGraphics(false, onlyVisible, true))
            {
                OnInvalidateArea(enclosed.DrawingBounds());
            }

            // and its boundary
            InvalidateBoundary(Parent == null || !Parent._invalidatingTree);

            // The flag is set only after this branch's own boundary has been handled, and the
            // finally block clears it even if a child throws.
            _invalidatingTree = true;
            try
            {
                // invalidate children
                foreach (NMMapBranch child in Children)
                {
                    if (!onlyVisible || !child.IsHidden)
                    {
                        child.InvalidateTree(onlyVisible);
                    }
                }
            }
            finally
            {
                _invalidatingTree = false;
            }
        }

        private bool _invalidatingTree;

        internal void InvalidateBoundary(bool invalidateParent)
        {
            // A branch that is not yet in a map has nothing to repaint, and its cache stays
            // untouched.
            if (Map == null) return; // new branch
            if (IsValid(_cachedBoundaryPath))
            {
                RectangleF area = _cachedBoundaryPath.GetBounds();
                area.Inflate(this.BoundarySettings.LineWidth, this.BoundarySettings.LineWidth);
                // The old outline's area, including the stroke, is repainted and the cache is
                // dropped, so the next request rebuilds it.
                _cachedBoundaryPath.Dispose();
                _cachedBoundaryPath = null;
                OnInvalidateArea(area);
            }
            if (this.HasBoundary)
            {
                // BoundaryPath rebuilds and caches the new outline; only the returned clone is
                // disposed here, after its area has been repainted.
                using (GraphicsPath newPath = BoundaryPath())
                {
                    if (newPath != null)
                    {
                        RectangleF area = newPath.GetBounds();
                        area.Inflate(this.BoundarySettings.LineWidth, this.BoundarySettings.LineWidth);
                        OnInvalidateArea(area);
                    }
                }
            }
            // With invalidateParent set, the call walks up through every ancestor to the root,
            // invalidating each boundary.
            if (invalidateParent && Parent != null)
            {
                Parent.InvalidateBoundary(true);
            }
        }

        /// <summary>
        /// Walks down the whole subtree, invalidating each boundary without walking back up to the
        /// parents.
        /// </summary>
        public void InvalidateBoundaries()
        {
            InvalidateBoundary(false);
            foreach (NMMapBranch branch in Children)
            {
                branch.InvalidateBoundaries();
            }
        }

        #endregion
    }
}
