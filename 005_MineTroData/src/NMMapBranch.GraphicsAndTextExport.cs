/*
 * Keeps one branch's graphics in step with its map, and writes the branch subtree out as indented
 * text or as a stream of screenplay paragraph records. Property setters that swap the main graphic
 * or enclosed image run inside an undo group. Each one records an action that restores the old
 * value through the same setter, then detaches the old graphic from the map and attaches the new
 * one between BeginMovingGraphics and EndMovingGraphics. Tree-position members walk the Parent
 * chain and compare centre points of main graphics. Both exporters recurse depth first through
 * Children, skipping hidden branches unless told otherwise.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

using MineTro.Utils;
using MineTro.Search;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using MineTro.Data.Graphics;

using PowerGui.Text;

using SWStyle = MineTro.Data.Utils.ScreenWriterXml.SWStyle;
namespace MineTro.Data {
	/// <summary>Represents a branch of a mind map.
	/// </summary>
	/// <remarks>
	/// <para>Branches are nested through the <see cref="Parent"/>/<see cref="Children"/> structure. Only through this nesting structure
	/// can associations (which branches should be depicted as 'connected'/'subbranches of' other branches) be made.</para>
	/// <para>The root <see cref="NMMapBranch"/> is the only <see cref="NMMapBranch"/> which is allowed to have a null <see cref="Parent"/>.</para>
	/// </remarks>
	public partial class NMMapBranch: NMBase, ICommonDataObject, IUndoSource, IXmlSerializable, IFilter {
		#region Boundary
		/// <summary>The boundary drawn around this branch and its subbranches.</summary>
		public NMBoundary Boundary {
			get {
				// A missing boundary is only logged at debug level; callers still receive null and
				// must handle it.
				if (_boundary == null)
					Logger.Shared.Log(LogSeverity.Debug, "uninitialized boundary");
				return _boundary;
			}
			private set {
				// Setting the boundary a second time is only logged; the new value still replaces
				// the old one.
				if (_boundary != null)
					Logger.Shared.Log(LogSeverity.Debug, "unexpected operation - you can only set the boundary once");
				_boundary = value;
				// The back-reference ties the boundary to this branch, so the boundary can find
				// the branch it encloses.
				_boundary.Branch = this;
			}
		}
		#endregion
		
		#region Layout
		/// <summary>The layout engine of this branch; falls back to the parent's, the map's and finally the preferences' engine.</summary>
		public NMLayoutEngine LayoutEngine {
			get {
				// A branch without its own engine inherits one, so changing an ancestor's or the
				// map's engine affects every branch that has none set.
				if (_layoutEngine != null)
					return _layoutEngine;
				if (Parent != null)
					return Parent.LayoutEngine;
				if (Map != null)
					return Map.LayoutEngine;
				return NMPreferences.Instance.LayoutEngine;
			}
			set {
				if (_layoutEngine == value)
					return;
				using (UndoManager.BeginGroup(this, MsgStr.Layouting)) {
					// oldValue may be null; undoing then clears the local engine and the getter
					// falls back to the inherited one again.
					NMLayoutEngine oldValue = _layoutEngine;
					_layoutEngine = value;
					UndoManager.Add(this, new SimpleAction(() => LayoutEngine = oldValue));
					// Layout runs inside the same undo group as the engine change, so one undo
					// reverts both the engine and the resulting positions.
					this.Layout();
				}
			}
		}
		
		/// <summary>Lays out this branch with its <see cref="LayoutEngine"/>.</summary>
		public void Layout() {
			using (UndoManager.BeginGroup(this, MsgStr.Layouting)) {
				this.LayoutEngine.LooseLayout(this);
			}
		}
		#endregion
		
		#region Text initialization
		/// <summary>Replaces the branch text with the default title for the given level.</summary>
		public void InitializeText(int level) {
			NMRichText text = this.EnclosedTextArea.Text;
			// A branch whose text area has no rich text is left untouched.
			if (text == null)
				return;
			
			PowerGui.Text.Document doc = this.EnclosedTextArea.Text.Text;
			if (doc.Length > 0)
				doc.Remove(0, doc.Length);
			
			// Only the root level (0) gets the map title; every other level, including negative
			// values, gets the new-branch title.
			switch (level) {
				case 0:
					doc.Append(MsgStr.MindMap_Title);
					break;
				default:
					doc.Append(MsgStr.New_Branch);
					break;
			}
			// Resizes the branch to fit the replaced text.
			this.MakeNaturalSize(false, false);
		}
		#endregion
		
		#region Main graphic
		/// <summary>The main shape of this branch.</summary>
		public virtual NMGraphic MainGraphic {
			get { return _mainGraphic; }
			set {
				// Assigning the current graphic again is a no-op, so no undo entry or events are
				// produced.
				if (object.Equals(_mainGraphic, value))
					return;
				if (value == null)
					throw new ArgumentNullException("value");
				
				// While loading, the graphic is only stored and linked back to this branch: no
				// undo entry, map notification, relayout or events.
				if (IsLoading) {
					_mainGraphic = value;
					_mainGraphic.Branch = this;
					return;
				}
				
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "MainGraphic"))) {
					IsDirty = true;
					NMGraphic oldValue = _mainGraphic;
					// Undo assigns the old graphic through this same setter, so the undo itself
					// records a matching redo action.
					UndoManager.Add(this, new SimpleAction(() => MainGraphic = oldValue));
					
					// Moving-graphics and link-line updates are opened here and always closed in
					// the finally block, even if swapping the graphic throws.
					BeginMovingGraphics();
					if (Map != null)
						Map.BeginUpdatingLinkLines();
					try {
						// The text position is captured before the old graphic is detached so the
						// layout manager can place the text on the new shape where it was.
						PointF textLocation = MainGraphic != null ? MainGraphic.GetTextLocation() : PointF.Empty;
						DetachEnclosedGraphic(_mainGraphic);
						_mainGraphic = value;
						_mainGraphic.InternalOrdering = 0;
						AttachEncloseGraphic(_mainGraphic);
						
						if (!IsUndoingOrRedoing)
							MainGraphic.BranchInternalLayoutManager.MainGraphicTypeChanged(this, oldValue, textLocation);
						RepositionOtherEnclosedGraphics();
						
						// Link lines connected to the old graphic now connect to the new one
						if (!IsLoading && oldValue != null && Map != null) {
							// The new graphic takes over the old graphic number, and any link line
							// ending at the old graphic is re-pointed, so links survive a change
							// of shape.
							_mainGraphic.GraphicNumber = oldValue.GraphicNumber;
							foreach (NMLinkLine line in Map.LinkLines.GetLinesConnectedTo(oldValue)) {
								if (line.StartGraphic == oldValue)
									line.StartGraphic = _mainGraphic;
								if (line.EndGraphic == oldValue)
									line.EndGraphic = _mainGraphic;
							}
						}
						
						// With a connection graphic, this branch's connection and each child's
						// NMChildConnection are re-targeted to the new graphic. Otherwise each
						// child connection must be an NMTitleConnection; any other type throws
						// InvalidCastException.
						if (ConnectionGraphic != null) {
							ConnectionGraphic.ChildGraphic = MainGraphic;
							foreach (NMMapBranch child in Children)
								((NMChildConnection)child.ConnectionGraphic).ParentGraphic = MainGraphic;
						} else if (!IsUndoingOrRedoing) {
							foreach (NMMapBranch child in Children)
								((NMTitleConnection)child.ConnectionGraphic).UpdateBounds();
						}
					} finally {
						if (Map != null)
							Map.EndUpdatingLinkLines();
						EndMovingGraphics();
					}
					// Events fire only after the finally block, once the graphics are consistent
					// again; OnGraphicRemoved gets null when there was no previous graphic.
					OnMainGraphicChanged(new GenericEventArgs<NMGraphic>(value));
					OnGraphicAdded(value);
					OnGraphicRemoved(oldValue);
				}
			}
		}
		
		private EventHandler<GenericEventArgs<NMGraphic>> _mainGraphicChanged;
		protected virtual void OnMainGraphicChanged(GenericEventArgs<NMGraphic> e) {
			if (_mainGraphicChanged != null)
				_mainGraphicChanged(this, e);
		}
		
		public event EventHandler<GenericEventArgs<NMGraphic>> MainGraphicChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _mainGraphicChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _mainGraphicChanged -= value; }
		}
		#endregion
		
		#region Enclosed image
		/// <summary>The image shown inside the main graphic.</summary>
		public virtual Data.Graphics.NMImage EnclosedImage {
			get { return _enclosedImage; }
			set {
				if (object.Equals(_enclosedImage, value))
					return;
				
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "EnclosedImage"))) {
					IsDirty = true;
					// A null image is treated as an empty size when the main graphic is adjusted.
					SizeF newSize = value == null ? SizeF.Empty : value.Size;
					Data.Graphics.NMImage oldValue = _enclosedImage;
					// The main graphic's bounds are captured now so undo can restore them exactly,
					// whatever EncloseImageChanged later does to the main graphic.
					RectangleF mainGrBounds = MainGraphic.Bounds;
					UndoManager.Add(this, new SimpleAction(() => {
						EnclosedImage = oldValue;
						// Bounds are restored after the image is reset, because resetting the
						// image runs EncloseImageChanged again.
						MainGraphic.Bounds = mainGrBounds;
					}));
					
					BeginMovingGraphics();
					try {
						DetachEnclosedGraphic(_enclosedImage);
						_enclosedImage = value;
						AttachEncloseGraphic(_enclosedImage);
						EncloseImageChanged(oldValue, newSize);
					} finally {
						EndMovingGraphics();
					}
					OnEnclosedImageChanged(new GenericEventArgs<Data.Graphics.NMImage>(value));
					OnGraphicAdded(value);
					OnGraphicRemoved(oldValue);
				}
			}
		}
		
		private EventHandler<GenericEventArgs<Data.Graphics.NMImage>> _enclosedImageChanged;
		protected virtual void OnEnclosedImageChanged(GenericEventArgs<Data.Graphics.NMImage> e) {
			if (_enclosedImageChanged != null)
				_enclosedImageChanged(this, e);
		}
		
		public event EventHandler<GenericEventArgs<Data.Graphics.NMImage>> EnclosedImageChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _enclosedImageChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _enclosedImageChanged -= value; }
		}
		#endregion
		
		#region Enclosed text area
		/// <summary>The text area holding the branch title; created on first access.</summary>
		public NMTextArea EnclosedTextArea {
			get {
				// The text area is created lazily through the private setter, so even the first
				// access attaches it to this branch and the map.
				if (_enclosedTextArea == null)
					EnclosedTextArea = new NMTextArea();
				return _enclosedTextArea;
			}
			// Replacing the text area records no undo action and raises no events, unlike the main
			// graphic and image setters.
			private set {
				if (_enclosedTextArea == value)
					return;
				BeginMovingGraphics();
				try {
					DetachEnclosedGraphic(_enclosedTextArea);
					_enclosedTextArea = value;
					_enclosedTextArea.InternalOrdering = 0;
					AttachEncloseGraphic(_enclosedTextArea);
				} finally {
					EndMovingGraphics();
				}
			}
		}
		
		private void AttachEncloseGraphic(NMGraphic gr) {
			// A null graphic is ignored, which lets callers pass an absent image or graphic
			// unchanged.
			if (gr == null)
				return;
			// The area is invalidated before the branch link is set, so the old screen region gets
			// redrawn.
			OnInvalidateArea(gr.DrawingBounds());
			gr.Branch = this;
			if (Map != null)
				Map.Graphic_Added(gr);
		}
		
		private void DetachEnclosedGraphic(NMGraphic gr) {
			if (gr == null)
				return;
			// The region the graphic covered is invalidated before it leaves the branch, so
			// nothing is left drawn there.
			OnInvalidateArea(gr.DrawingBounds());
			gr.Branch = null;
			if (Map != null)
				Map.Graphic_Removed(gr);
		}
		#endregion
		
		#region Branch type
		/// <summary>The kind of main graphic; setting it replaces the main graphic by a new one of that kind with the same appearance.</summary>
		public GRAPHIC_CLASS BranchType {
			// Requires a main graphic; the getter dereferences it without a check.
			get { return MainGraphic.GraphicClass; }
			set {
				if (value == BranchType)
					return;
				
				NMGraphic oldGraphic = MainGraphic;
				// The replacement is built from scratch and then copies the old shape's bounds and
				// appearance, so only the kind of shape changes.
				NMGraphic newGraphic = NMGraphic.CreateGraphic(value);
				OnInvalidateArea(MainGraphic.DrawingBounds());
				using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "MainGraphic"))) {
					BeginMovingGraphics();
					try {
						newGraphic.Bounds = oldGraphic.Bounds;
						
						newGraphic.StrokeWidth = oldGraphic.StrokeWidth;
						newGraphic.StrokeStyle = oldGraphic.StrokeStyle;
						newGraphic.StrokeColor = oldGraphic.StrokeColor;
						newGraphic.DrawsStroke = oldGraphic.DrawsStroke;
						newGraphic.InheritsStroke = oldGraphic.InheritsStroke;
						// Stroke and fill are switched on when the old shape could not draw them
						// but the new one can; otherwise the new shape would inherit an invisible
						// stroke or fill.
						if (!oldGraphic.CanDrawStroke() && newGraphic.CanDrawStroke())
							newGraphic.DrawsStroke = true;
						
						newGraphic.FillColor = oldGraphic.FillColor;
						newGraphic.DrawsFill = oldGraphic.DrawsFill;
						newGraphic.InheritsFill = oldGraphic.InheritsFill;
						if (!oldGraphic.CanDrawFill() && newGraphic.CanDrawFill())
							newGraphic.DrawsFill = true;
						
						newGraphic.InheritsShadow = oldGraphic.InheritsShadow;
						newGraphic.DrawsShadow = oldGraphic.DrawsShadow;
						newGraphic.Shadow = oldGraphic.Shadow;
						
						newGraphic.InternalOrdering = oldGraphic.InternalOrdering;
						newGraphic.ImageFilename = oldGraphic.ImageFilename;
						newGraphic.FlippedHorizontally = oldGraphic.FlippedHorizontally;
						newGraphic.FlippedVertically = oldGraphic.FlippedVertically;
						newGraphic.CornerMode = oldGraphic.CornerMode;
						newGraphic.CornerAmount = oldGraphic.CornerAmount;
						newGraphic.ShapeName = oldGraphic.ShapeName;
						newGraphic.StyleId = oldGraphic.StyleId;
						newGraphic.TextureImageFilename = oldGraphic.TextureImageFilename;
						newGraphic.OverlayTpe = oldGraphic.OverlayTpe;
						
						// Assigning through MainGraphic opens its own undo group nested in this
						// one, so one undo reverts the whole type change.
						MainGraphic = newGraphic;
						
						// An oval without an enclosed image always gets centred text; any other
						// text position is reset.
						if (MainGraphic.GraphicClass == GRAPHIC_CLASS.OVAL && this.TextRelativePosition != TextRelativePosition.Centered && EnclosedImage == null)
							this.TextRelativePosition = TextRelativePosition.Centered;
					} finally {
						EndMovingGraphics();
					}
					OnBranchTypeChanged(new GenericRoutedOldNewValueEventArgs<NMGraphic>(oldGraphic, newGraphic));
				}
				// Both the old area (invalidated before the swap) and the new area are redrawn,
				// since the shapes may differ in extent.
				OnInvalidateArea(MainGraphic.DrawingBounds());
			}
		}
		
		protected virtual void OnBranchTypeChanged(GenericRoutedOldNewValueEventArgs<NMGraphic> e) {
			base.RaiseEvent(BranchTypeChangedEvent, e);
		}
		
		public event EventHandler<GenericRoutedOldNewValueEventArgs<NMGraphic>> BranchTypeChanged {
			add { base.AddHandler(BranchTypeChangedEvent, value); }
			remove { base.RemoveHandler(BranchTypeChangedEvent, value); }
		}
		#endregion
		
		#region Bounds
		/// <summary>Returns the area covered by the main graphics and adornments of this branch, including the show/hide image.</summary>
		public RectangleF DrawingBounds() {
			using (IEnumerator<NMGraphic> graphics = AllGraphics(GraphicEnumFlags.MainGraphics | GraphicEnumFlags.Adornments).GetEnumerator()) {
				// A branch with no main graphics or adornments reports an empty rectangle, even if
				// a show/hide image exists.
				if (!graphics.MoveNext())
					return RectangleF.Empty;
				
				RectangleF bounds = graphics.Current.DrawingBounds();
				while (graphics.MoveNext())
					bounds = RectangleF.Union(bounds, graphics.Current.DrawingBounds());
				
				RectangleF showHideBounds = BoundsOfShowAndHideImage();
				if (!showHideBounds.IsEmpty) {
					// The show/hide image grows by one unit on every side before the union; for
					// example (10, 10, 8, 8) becomes (9, 9, 10, 10).
					showHideBounds.Inflate(1f, 1f);
					bounds = RectangleF.Union(bounds, showHideBounds);
				}
				return bounds;
			}
		}
		
		public RectangleF BranchBounds {
			get { return MainGraphic.GetBranchBounds(); }
		}
		
		public SizeF BranchSize {
			get { return BranchBounds.Size; }
		}
		
		public PointF BranchLocation {
			get { return BranchBounds.Location; }
			set {
				PointF current = BranchLocation;
				// Only the main graphic is moved, by the difference between the new and current
				// branch location. Example: branch bounds at (100, 50) set to (120, 40) give an
				// offset of (20, -10).
				SizeF offset = new SizeF(value.X - current.X, value.Y - current.Y);
				MainGraphic.Location += offset;
			}
		}
		#endregion
		
		#region Enumeration
		/// <summary>Enumerates this branch and all its subbranches, hidden ones included.</summary>
		public IEnumerable<NMMapBranch> AllBranches() {
			// The parameterless overload includes hidden branches, unlike AllBranches(true).
			return AllBranches(GraphicEnumFlags.IncludeHidden | GraphicEnumFlags.IncludeSubbranch);
		}
		
		public IEnumerable<NMMapBranch> AllBranches(bool onlyVisible) {
			GraphicEnumFlags flags = GraphicEnumFlags.IncludeSubbranch;
			if (!onlyVisible)
				flags |= GraphicEnumFlags.IncludeHidden;
			return AllBranches(flags);
		}
		
		public IEnumerable<NMGraphic> AllGraphics(bool onlyVisible, bool includeLinklines) {
			GraphicEnumFlags flags = GraphicEnumFlags.AllBranchGraphics;
			if (!onlyVisible)
				flags |= GraphicEnumFlags.IncludeHidden;
			if (includeLinklines)
				flags |= GraphicEnumFlags.LinkLines;
			return AllGraphics(flags);
		}
		
		public IEnumerable<NMGraphic> AllGraphics(bool includeSubBranches, bool onlyVisible, bool includeLinklines) {
			GraphicEnumFlags flags = GraphicEnumFlags.AllBranchGraphics;
			// Boundaries are only included together with subbranches.
			if (includeSubBranches)
				flags |= GraphicEnumFlags.IncludeSubbranch | GraphicEnumFlags.Boundaries;
			if (!onlyVisible)
				flags |= GraphicEnumFlags.IncludeHidden;
			if (includeLinklines)
				flags |= GraphicEnumFlags.LinkLines;
			return AllGraphics(flags);
		}
		
		private IEnumerable<NMGraphic> AllBoundaryGraphics(GraphicEnumFlags flags) {
			// The XOR flips the FrontToBack bit, so boundaries come out in the opposite order from
			// the other graphics requested with the same flags.
			flags ^= GraphicEnumFlags.FrontToBack;
			foreach (NMMapBranch br in AllBranches(flags)) {
				if (br.HasBoundary)
					yield return br.Boundary;
			}
		}
		
		private IEnumerable<NMGraphic> AllLinkLineGraphics(GraphicEnumFlags flags) {
			// Returns an empty array rather than null when there is no map or no link lines, so
			// callers can always enumerate the result.
			if (Map == null || Map.LinkLines.Count == 0)
				return new NMGraphic[0];
			
			Set<NMMapBranch> branches = new Set<NMMapBranch>(AllBranches(flags));
			if (branches.Count == 0)
				return new NMGraphic[0];
			
			List<NMGraphic> lines = new List<NMGraphic>(Map.LinkLines.Count);
			foreach (NMLinkLine line in Map.LinkLines) {
				NMGraphic start = line.StartGraphic;
				NMMapBranch startBranch = start != null ? start.Branch : null;
				// A line is added once if its start or its end belongs to one of the enumerated
				// branches; the else arm keeps a line touching two such branches from being added
				// twice.
				if (startBranch != null && branches.Contains(startBranch)) {
					lines.Add(line);
				} else {
					NMGraphic end = line.EndGraphic;
					NMMapBranch endBranch = end != null ? end.Branch : null;
					if (endBranch != null && branches.Contains(endBranch))
						lines.Add(line);
				}
			}
			
			// Lines keep the map's order unless front-to-back order is requested, in which case
			// they are reversed.
			if ((flags & GraphicEnumFlags.FrontToBack) != 0)
				lines.Reverse();
			return lines;
		}
		#endregion
		
		#region Tree position
		/// <summary>Returns true if this branch is an ancestor of <paramref name="aChild"/>.</summary>
		public bool IsAncestor(NMMapBranch aChild) {
			// A branch is not its own ancestor, and a null branch has no ancestors.
			if (this == aChild)
				return false;
			if (aChild == null)
				return false;
			while (aChild != null && aChild != this)
				aChild = aChild.Parent;
			return aChild == this;
		}
		
		public bool IsRoot {
			get {
				// A branch outside a map is never the root.
				if (Map == null || Map.Root == null)
					return false;
				return Map.Root == this;
			}
		}
		
		public bool IsLeftOfRoot {
			get {
				// Without a map or root the branch counts as not left, which makes IsRightOfRoot
				// true in that case.
				if (Map == null || Map.Root == null)
					return false;
				PointF middle = Geometry.Middle(MainGraphic.Bounds);
				// Sides are judged by centre points only: a branch whose centre shares the root's
				// X is not left of it.
				return middle.X < Geometry.Middle(Map.Root.MainGraphic.Bounds).X;
			}
		}
		
		public bool IsRightOfRoot {
			get { return !IsLeftOfRoot && !IsRoot; }
		}
		
		public bool IsLeftOfParent {
			get {
				// A branch without a parent is neither left of nor above its parent.
				if (Parent == null)
					return false;
				PointF middle = Geometry.Middle(MainGraphic.Bounds);
				return middle.X < Geometry.Middle(Parent.MainGraphic.Bounds).X;
			}
		}
		
		public bool IsAboveParent {
			get {
				if (Parent == null)
					return false;
				PointF middle = Geometry.Middle(MainGraphic.Bounds);
				return middle.Y < Geometry.Middle(Parent.MainGraphic.Bounds).Y;
			}
		}
		
		/// <summary>Returns the deepest level found in this branch and its subbranches.</summary>
		public int GetMaximumBranchLevel() {
			// Level is recomputed by walking the parent chain for every branch visited, so the
			// cost grows with subtree size times depth.
			int maxLevel = Level;
			foreach (NMMapBranch child in Children) {
				int childLevel = child.GetMaximumBranchLevel();
				if (childLevel > maxLevel)
					maxLevel = childLevel;
			}
			return maxLevel;
		}
		
		/// <summary>The number of ancestors of this branch.</summary>
		public int Level {
			get {
				int level = 0;
				NMMapBranch branch = this;
				// The root is level 0 and its children level 1; the count walks the Parent chain
				// on every access.
				while ((branch = branch.Parent) != null)
					level++;
				return level;
			}
		}
		
		/// <summary>True if an ancestor hides its children or the map hides this branch's level.</summary>
		public bool IsHidden {
			get {
				// Any collapsed ancestor hides the branch, however far up it is.
				for (NMMapBranch branch = Parent; branch != null; branch = branch.Parent) {
					if (branch.ChildrenHidden)
						return true;
				}
				if (Map == null)
					return false;
				// A negative hide level disables level hiding. With a hide level of 1, a level-2
				// branch is hidden and a level-1 branch is not.
				if (Map.BranchHideLevel < Level && Map.BranchHideLevel >= 0)
					return true;
				return false;
			}
		}
		
		/// <summary>The ancestor directly below the root, or this branch if it is one; null for the root.</summary>
		public NMMapBranch FirstLevelAncestor {
			get {
				if (Parent == null)
					return null;
				// For a direct child of the root this returns the branch itself; deeper branches
				// recurse upward until they reach that child.
				if (Parent.IsRoot)
					return this;
				return Parent.FirstLevelAncestor;
			}
		}
		#endregion
		
		public override string ToString() {
			// The doubled braces are format escapes that produce literal braces around the output.
			return string.Format("{{NMMapBranch({0}, {1})}}", MainGraphic, EnclosedTextArea);
		}
		
		#region Conversion to plain text
		/// <summary>Returns a plain text representation of the contents of this branch, the parameters are defined by <see cref="TextExportOption"/>.</summary>
		/// <param name="o">The options to be used for defining what goes into the string.</param>
		public PowerGui.Text.Document ToTextDocument(TextExportOption o) {
			PowerGui.Text.Document copy = new PowerGui.Text.Document();
			this.AppendTextDocument(o, copy, 0);
			return copy;
		}
		
		/// <summary>Appends the branch contents to the supplied document with an indent of <c>0</c>.</summary>
		public void AppendTextDocument(TextExportOption o, PowerGui.Text.Document doc) {
			this.AppendTextDocument(o, doc, 0);
		}
		
		/// <summary>Appends the branch contents to the supplied document.</summary>
		public void AppendTextDocument(TextExportOption o, PowerGui.Text.Document doc, int level) {
			// Skipping a hidden branch also skips its whole subtree, because the recursion into
			// children happens at the end of this method.
			if (!o.IncludeHiddenBranches && this.IsHidden)
				return;
			
			// In rich mode a newline separates each nested branch from the previous content; plain
			// mode instead indents with o.Indent once per level.
			if (level > 0 && !o.PlainText)
				doc.Append("\n");
			
			// start marks where this branch's text begins so that only its own paragraphs get the
			// indent style.
			int start = doc.Length;
			
			if (o.PlainText) {
				for (int i = 0; i < level; ++i)
					o.Indent(doc);
			}
			
			#region Outliner Number
			// Expects the branch to belong to a map. Only the first enclosed text area is used,
			// followed by a space and a tab; an empty one adds nothing and still ends the search.
			if (this.Map.DisplayingOutlineNumbers) {
				foreach (NMEnclosedGraphic enclosed in EnclosedGraphics) {
					NMTextArea gra = enclosed.Graphic as NMTextArea;
					if (gra != null) {
						if (gra.Text.Length > 0) {
							doc.Append(gra.Text.Text);
							doc.Append(" \t");
						}
						break;
					}
				}
			}
			#endregion
			
			#region Main branch text
			if (o.IncludeBranchText && this.EnclosedTextArea.Text.Length > 0)
				doc.Append(this.EnclosedTextArea.Text.Text);
			#endregion
			
			#region Outliner Text
			if (o.IncludeAttachedText) {
				foreach (NMAttachedText attExtra in this.BranchNotes) {
					if (attExtra.Text.Length != 0) {
						doc.Append("\n");
						doc.Append(attExtra.Text.Text);
					}
				}
			}
			#endregion
			
			#region Apply text style to most recently added paragraphs
			if (start < doc.Length) {
				PowerGui.Text.LineStyle style = new PowerGui.Text.LineStyle();
				style.FirstLineIndent = 20 * level;
				style.LineIndent = 20 + 20 * level;
				doc.ApplyLineStyles(start, doc.Length - start, style.ToHastable(LineStyleFlag.LineIndent | LineStyleFlag.FirstLineIndent));
				// The next block starts one past the current end, after the newline separator
				// appended before script or attached text.
				start = doc.Length+1;
			}
			#endregion
			
			#region Screenwriter Script
			if (o.IncludeSWScript && this.ScreenwriterText.Length > 0) {
				doc.Append("\n");
				doc.Append(this.ScreenwriterText.Text);
			}
			#endregion

			#region Attached Screenwriter Text
			if (o.IncludeAttachedText) {
				foreach (NMGraphic nmGraphic in this.AttachedGraphics) {
					NMTextArea gra = nmGraphic as NMTextArea;
					if (gra != null) {
						doc.Append("\n");
						doc.Append(gra.Text.Text);
					}
				}
			}
			#endregion
			
			#region Apply text style to most recently added paragraphs
			// Script and attached text use 30 per level for the first line and 30 + 20 per level
			// for later lines; at level 2 that is 60 and 70.
			if (start < doc.Length) {
				PowerGui.Text.LineStyle  style = new PowerGui.Text.LineStyle();
				style.FirstLineIndent = 30 * level;
				style.LineIndent = 30 + 20 * level;
				doc.ApplyLineStyles(start, doc.Length - start, style.ToHastable(LineStyleFlag.LineIndent | LineStyleFlag.FirstLineIndent));
			}
			#endregion
			
			#region Children
			// Children are appended one level deeper, so indents and separators nest with the
			// tree.
			foreach (NMMapBranch child in this.Children)
				child.AppendTextDocument(o, doc, level + 1);
			#endregion
		}
		#endregion
		
		#region Screenwriter Text Output
		/// <summary>
		/// Writes one record: the tag, a 4-byte length, a 4-byte style code, then the text and a
		/// carriage return. Integers use BitConverter's machine byte order. Text is encoded as
		/// ASCII, so characters outside ASCII become '?'.
		/// </summary>
		private void AppendParagraph(Stream data, SWStyle style, string str) {
			// Write Header
			byte[] chunk = Encoding.ASCII.GetBytes(str);
			
			// The four-character tag is written in code page 1252.
			byte[] encoded = Encoding.GetEncoding(1252).GetBytes("FTXT");
			
			data.Write(encoded, 0, encoded.Length);
			const int beginningOfStringLength = 4; // 4 bytes for the style identifier
			// The length counts the style code, the text and the carriage return, but not the tag
			// or the length field itself. For "Hi" it is 4 + 2 + 1 = 7, and the record is 15 bytes
			// in all.
			int length = beginningOfStringLength + chunk.Length + 1; // 1 for the trailing '\r'
			encoded = BitConverter.GetBytes(length);
			data.Write(encoded, 0, encoded.Length);
			
			// Append style code
			int sc;
			// Title shares Action's code, and any style not listed is written with General's code.
			switch (style) {
				case SWStyle.Scene:			sc = 1; break;
				case SWStyle.Action:			sc = 2; break;
				case SWStyle.CharacterName:	sc = 3; break;
				case SWStyle.Parenthetical:	sc = 4; break;
				case SWStyle.Dialogue:		sc = 5; break;
				case SWStyle.Transition:		sc = 6; break;
				case SWStyle.Shot:			sc = 0; break;
				case SWStyle.Title:			sc = 2; break;
				case SWStyle.General:		sc = 7; break;
				default:					sc = 7; break;
			}
			encoded = BitConverter.GetBytes(sc);
			data.Write(encoded, 0, encoded.Length);
			
			// Append String Data
			data.Write(chunk, 0, chunk.Length);
			data.WriteByte((byte)'\r');
		}
		
		/// <summary>Exports this branch and its children in the Screenwriter format.</summary>
		public void AddScreenWriterFcf(SCRIPT_EXPORT args, Stream data) {
			// A hidden branch is skipped with its whole subtree unless hidden branches are
			// requested.
			if (IsHidden && (args & SCRIPT_EXPORT.INCLUDE_HIDDEN_BRANCHES) == 0)
				return;
			
			// A branch without script text is only written when requested, but its children are
			// still visited below either way.
			if ((args & SCRIPT_EXPORT.INCLUDE_BRANCHES_WITHOUT_SCRIPT)!=0 || ScreenwriterText.Length > 0) {

				#region Append Text Title/Name
				if ((args & SCRIPT_EXPORT.INCLUDE_TEXT)!=0) {
					var t = new StringBuilder();
					// The outline number is prefixed only when the map displays outline numbers
					// and the number is non-empty.
					if (Map.DisplayingOutlineNumbers && !string.IsNullOrEmpty(this.OutlineNumber)) {
						t.Append(this.OutlineNumber);
						t.Append(' ');
					}
					t.Append(EnclosedTextArea.Text.String);
					this.AppendParagraph(data, SWStyle.General, t.ToString());
				}
				#endregion
				
				#region Screenwriter Text
				// Script lines are written if the branch is marked for printing, or
				// unconditionally when disabled branches are requested.
				if ((args & SCRIPT_EXPORT.INCLUDE_DISABLED_BRANCHES) != 0 || PrintScreenWriterText) {
					for (int i = 0; i < this.ScreenwriterText.Text.LineCount; ++i) {
						PowerGui.Text.Fragment fr = ScreenwriterText.Text.Text.GetLine(i);
						
						// The trailing newline of each line is dropped, because AppendParagraph
						// ends every record with its own carriage return.
						if (fr.Length > 0 && fr[fr.Length - 1] == '\n') {
							--fr.Length; // we don't want to append this NL char;
						}
						string str = fr.ToString();
						
						#region Determine the style we must use for the line
						SWStyle style = MineTro.Data.Utils.ScreenWriterXml.GetStyle(this.ScreenwriterText.Text, i);
						// Only parenthetical lines keep their style and are wrapped in
						// parentheses; every other style is written as General.
						switch (style) {
							case SWStyle.Parenthetical:
								str = "(" + str + ")";
								break;
							default:
								style = SWStyle.General;
								break;
						}
						#endregion
						
						this.AppendParagraph(data, style, str);
					}
				}
				#endregion
				
				#region Outliner Text
				// Attached text areas are written only when both branch text and attached text are
				// requested, each preceded by a separator line of plus signs.
				if ((args & SCRIPT_EXPORT.INCLUDE_TEXT)!=0 && (args & SCRIPT_EXPORT.INCLUDE_ATTACHED_TEXT)!=0) {
					foreach (NMGraphic nmGraphic in this.AttachedGraphics) {
						NMTextArea gra = nmGraphic as NMTextArea;
						if (gra != null && gra.Text.Length != 0) {
							this.AppendParagraph(data, SWStyle.General, "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
							this.AppendParagraph(data, SWStyle.General, gra.Text.String);
						}
					}
				}
				
				// Branch notes need both the text and long-text flags; null or empty notes are
				// skipped.
				if ((args & SCRIPT_EXPORT.INCLUDE_TEXT)!=0 && (args & SCRIPT_EXPORT.INCLUDE_LONG_TEXT)!=0) {
					foreach (NMAttachedText extra in this.BranchNotes) {
						if (extra.Text!=null && extra.Text.Length != 0) {
							this.AppendParagraph(data, SWStyle.General, "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
							this.AppendParagraph(data, SWStyle.General, extra.Text.String);
						}
					}
				}
				
				// Whenever text is included, each branch written ends with a dashed separator,
				// even if it had no script or attachments.
				if ((args & SCRIPT_EXPORT.INCLUDE_TEXT)!=0) {
					this.AppendParagraph(data, SWStyle.General, "-------------------------------------------------------------");
				}
				#endregion
			}
			
			#region Child Branches
			foreach (NMMapBranch child in Children) {
				child.AddScreenWriterFcf(args, data);
			}
			#endregion
		}
		#endregion
	}
}
