/*
 * Wraps a map with UI-side selection and text-editing state. The constructor subscribes to the
 * map's routed events so removed graphics and branches leave the selection, and a changed branch
 * type reselects the new graphic. Four derived selection arrays are cached, cleared by the
 * selection-changed handler, and rebuilt on the next read. Creation commands run inside one undo
 * group: they act on the selected branches, then select what was created. Dispose unhooks the map
 * handlers and the editing area's bounds handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.Utils;

using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using MineTro.Wpf;

namespace MineTro.GUI
{
	public partial class NMMapUI : IDisposable, IUndoSource, IValueProvider<NMBackgroundSettings>
	{
		private readonly NMMap _map;
		
		public NMMapUI(NMMap map)
		{
			// Most members read Map without a null check, so a null map is rejected here.
			if (map == null) {
				throw new ArgumentException("can not create NMMapUI from null value");
			}
			_map = map;
			
			_map.AddHandler(NMMapBranch.GraphicRemovedEvent,
			                new EventHandler<GenericRoutedEventArgs<NMGraphic>>(Branch_GraphicRemoved));
			_map.AddHandler(NMMapBranch.BranchRemovedEvent,
			                new EventHandler<GenericRoutedEventArgs<NMMapBranch>>(Branch_BranchRemoved));
			
			_map.AddHandler(NMMapBranch.BranchTypeChangedEvent,                
			                new EventHandler<GenericRoutedOldNewValueEventArgs<NMGraphic>>(Branch_TypeChanged));
			
			
			CommandCache = new CommandCache();
		}
		
		public void Dispose()
		{
		    _map.RemoveHandler(NMMapBranch.GraphicRemovedEvent,
			                   new EventHandler<GenericRoutedEventArgs<NMGraphic>>(Branch_GraphicRemoved));
			_map.RemoveHandler(NMMapBranch.BranchRemovedEvent,
			                   new EventHandler<GenericRoutedEventArgs<NMMapBranch>>(Branch_BranchRemoved));
			
			_map.RemoveHandler(NMMapBranch.BranchTypeChangedEvent,
			                   new EventHandler<GenericRoutedOldNewValueEventArgs<NMGraphic>>(Branch_TypeChanged));
			
			// The bounds handler is hooked only while an area is being edited, so it is unhooked
			// only if one is set.
			if (_editingTextArea != null) {
				_editingTextArea.BoundsChanged -= _editingTextArea_BoundsChanged;
			}
		}
		
		public UndoManager UndoManager
		{
			get {
				if (_map == null) {
					return null;
				}
				return _map.UndoManager;
			}
		}
		
		CommandCache CommandCache { get; set; }
		
		public NMMap Map
		{
			get { return _map; }
		}

		
		void Branch_GraphicRemoved(object sender, GenericRoutedEventArgs<NMGraphic> e)
		{
			GraphicsSelection.DeSelect(new[] { e.Value });
		}
		
		void Branch_BranchRemoved(object sender, GenericRoutedEventArgs<NMMapBranch> e)
		{
			GraphicsSelection.DeSelect(e.Value.AllGraphics(false, false));
		}
		
		void Branch_TypeChanged(object sender, GenericRoutedOldNewValueEventArgs<NMGraphic> e)
		{
			GraphicsSelection.Select(new[] { e.Value });
		}
		
		NMGraphicsSelection _graphicsSelection;
		NMTextArea _editingTextArea;
		bool _settingEditText;
		
		public NMTextArea EditingTextArea
		{
			get { return _editingTextArea; }
			set {
				if (_editingTextArea == value) {
					return;
				}
				
				// The undo action calls back through this setter, so undoing also swaps the bounds
				// handler, reselects and raises the change event, as a forward set does.
				using (UndoManager.BeginGroup(Map, "")) {
					var oldValue = _editingTextArea;
					UndoManager.Add(Map, new SimpleAction(() => EditingTextArea = oldValue));
					
					
					if (_editingTextArea != null) {
						_editingTextArea.BoundsChanged -= _editingTextArea_BoundsChanged;
					}
					
					_editingTextArea = value;
					
					if (_editingTextArea != null) {
						_editingTextArea.BoundsChanged += _editingTextArea_BoundsChanged;
					}
					
					// SelectExclusive raises SelectionChanged, and the selection may not yet
					// contain the new area; without this flag that handler would reset
					// EditingTextArea to null straight away.
					_settingEditText = true;
					try {
						if (_editingTextArea != null) {
							GraphicsSelection.SelectExclusive(_editingTextArea.SelectableGraphics);
						}
					}
					finally {
						_settingEditText = false;
					}
					OnEditingTextAreaChanged();
				}
			}
		}
		
		/// <summary>
		/// Only relays the move; the old and new bounds are not passed on.
		/// </summary>
		void _editingTextArea_BoundsChanged(object sender, GenericRoutedOldNewValueEventArgs<RectangleF> e)
		{
			if (EditingTextMoved != null) {
				EditingTextMoved(this, EventArgs.Empty);
			}
		}
		
		protected void OnEditingTextAreaChanged()
		{
			if (EditingTextAreaChanged != null) {
				EditingTextAreaChanged(this, EventArgs.Empty);
			}
		}
		
		public event EventHandler EditingTextAreaChanged;
		public event EventHandler EditingTextMoved;

		TempLinkLine _tempLinkLine;

		bool _isPreviewing;

		NMMapBranch[] _branchesWithSelection;
		NMMapBranch[] _selectedBranches;
		NMGraphic[] _selectedGraphics;
		NMGraphic[] _logicalSelectedGraphics;

		/// <summary>
		/// Holds every branch owning any selected graphic, so a selected graphic whose
		/// IsBranchGraphic is false still adds its branch here, though not to SelectedBranches.
		/// </summary>
		public NMMapBranch[] BranchesWithSelection
		{
			get {
				if(_branchesWithSelection == null) {
					// The set drops duplicates when several graphics of one branch are selected.
					var set = new Set<NMMapBranch>();
					foreach(var g in SelectedGraphics) {
						if (g.Branch != null) { set.Add(g.Branch); }
					}
					_branchesWithSelection = set.ToArray();
				}
				return _branchesWithSelection;
			}
		}
		
		public NMMapBranch[] SelectedBranches
		{
			get {
				if(_selectedBranches == null) {
					var set = new Set<NMMapBranch>();
					foreach(var g in SelectedGraphics) {
						if(g.IsBranchGraphic) { set.Add(g.Branch); }
					}
					_selectedBranches = set.ToArray();
				}
				return _selectedBranches;
			}
		}
		
		/// <summary>
		/// Graphics with a null Branch are left out, so the other derived arrays never see them.
		/// </summary>
		public NMGraphic[] SelectedGraphics
		{
			get {
				if(_selectedGraphics == null) {
					var set = new Set<NMGraphic>();
					foreach(var g in GraphicsSelection) {
						if(g.Branch != null) { set.Add(g); }
					}
					_selectedGraphics = set.ToArray();
				}
				return _selectedGraphics;
			}
		}
		
		/// <summary>
		/// Not cached; rebuilt on each read. A selected main graphic contributes its branch's
		/// enclosed text area instead of itself.
		/// </summary>
		public NMGraphic[] AllSelectedTextArea
		{
			get{
				var set = new Set<NMGraphic>();
				foreach(var g in SelectedGraphics) {
					if(g is NMTextArea) { set .Add((NMTextArea)g); }
					else if(g.Branch.MainGraphic == g) { set.Add(g.Branch.EnclosedTextArea); }
				}
				return set.ToArray();
			}
		}
		
		/// <summary>
		/// Expands the selection to what acts as one unit: a main graphic adds its enclosed image
		/// if any, a main graphic that is an NMFlexiBranch adds its enclosed text area, and any
		/// other branch graphic adds its branch's main graphic.
		/// </summary>
		public NMGraphic[] LogicalSelectedGraphics
		{
			get {
				if(_logicalSelectedGraphics == null) {
					var set = new Set<NMGraphic>();
					foreach(var g in SelectedGraphics) {
						set.Add(g);
						if (g.IsBranchMainGraphic)
							if (g.Branch != null)
								if (g.Branch.EnclosedImage != null)
									set.Add(g.Branch.EnclosedImage);
						if (g.IsBranchMainGraphic)
							if (g is NMFlexiBranch)
								set.Add(g.Branch.EnclosedTextArea);
						if(g.IsBranchGraphic && !g.IsBranchMainGraphic) { set.Add(g.Branch.MainGraphic); }
					}
					_logicalSelectedGraphics = set.ToArray();
				}
				return _logicalSelectedGraphics;
			}
		}
		
		/// <summary>
		/// Created on first read so the SelectionChanged handler is attached once.
		/// </summary>
		public NMGraphicsSelection GraphicsSelection
		{
			get {
				if (_graphicsSelection == null) {
					_graphicsSelection = new NMGraphicsSelection(Map);
					_graphicsSelection.SelectionChanged += _graphicsSelection_SelectionChanged;
				}
				return _graphicsSelection;
			}
		}
		
		void _graphicsSelection_SelectionChanged(object sender, GenericEventArgs<ICollection<NMGraphic>> e)
		{
			// All four caches are cleared before the early return, so they are rebuilt even for
			// changes made by the EditingTextArea setter.
			_selectedGraphics = null;
			_selectedBranches = null;
			_logicalSelectedGraphics = null;
			_branchesWithSelection = null;
			
			if (_settingEditText) {
				return;
			}
			
			// Editing ends once the edited area has left the selection.
			if (EditingTextArea != null && !GraphicsSelection.Contains(EditingTextArea)) {
				EditingTextArea = null;
			}
		}
		
		/// <summary>
		/// Linear scan; true if any selected graphic belongs to the branch.
		/// </summary>
		public bool IsBranchSelected(NMMapBranch branch)
		{
			if (branch == null)
				return false;
			foreach (var graphic in GraphicsSelection)
				if (graphic.Branch == branch)
					return true;
			return false;
		}
		
		public bool IsAnyParentSelected(NMMapBranch branch)
		{
			if (branch == null)
				return false;
			// Checks only ancestors, from the parent up to the root; the branch itself is not
			// tested.
			for (var parent = branch.Parent; parent != null; parent = parent.Parent)
				if (IsBranchSelected(parent))
					return true;
			return false;
		}

		void DeSelectAllAndSelectBranches(List<NMMapBranch> createdBranches)
		{
			// The clear and the selections are done with change events suspended; the finally
			// resumes them even if a selection throws.
			GraphicsSelection.BeginSuspendChangedEvents();
			try {
				GraphicsSelection.DeSelectAll();

				foreach (var createdBranch in createdBranches) {
					GraphicsSelection.Select(new[] {createdBranch.EnclosedTextArea});
				}
			} finally {
				GraphicsSelection.EndSuspendChangedEvents();
			}
		}
		
		public void DeleteSelectedGraphics()
		{
			GraphicsSelection.BeginSuspendChangedEvents();
			try {
				// Iterates over a copy, since Remove and Detach may change the selection while the
				// loop runs.
				var list = new List<NMGraphic>(GraphicsSelection);
				foreach (var g in list) {
					// A graphic without a branch or map is logged and only removed from the
					// selection instead of being detached.
					if (g.Branch == null || g.Branch.Map == null) {
						if (g.Branch == null) {
							Logger.Shared.Log(LogSeverity.Error, "Graphic without branch in the selection");
						} else if (g.Branch.Map == null) {
							Logger.Shared.Log(LogSeverity.Error, "Branch without Map in the selection");
						}
						GraphicsSelection.Remove(g);
					} else {
						g.Detach();
					}
				}
			} finally {
				GraphicsSelection.EndSuspendChangedEvents();
			}
		}
		
		public void ExecuteOnSelectedGraphics(Action<NMGraphic> action)
		{
			// Uses the logical set, so the action also reaches the enclosed images, text areas and
			// main graphics it adds.
			foreach (var g in LogicalSelectedGraphics) {
				action(g);
			}
		}
		
		public void ExecuteOnSelectedBranches(Action<NMMapBranch> action)
		{
			foreach (var branch in SelectedBranches) {
				action.Invoke(branch);
			}
		}

		#region  generic
		public void CreateDefaultChildrenAndSelectNewBranches()
		{
			// With no branch selected, the root is selected first so the new child goes under it.
			if (SelectedBranches.Length == 0) {
				GraphicsSelection.Select(new[] { Map.Root.MainGraphic });
			}
			CreateChildrenOfTypeCustomBranchNameAndSelectNewBranches(null);
		}
		
		public void CreateDefaultSiblingsAndSelectNewBranches()
		{
			CreateSiblingsOfTypeCustomBranchNameAndSelectNewBranches(null);             
		}
		
		#region child
		public void CreateSiblingsOfTypeCustomBranchNameAndSelectNewBranches(MineTro.Data.GRAPHIC_CLASS? type)
		{
			if (Map == null) { return; }
			// One undo group covers the fallback selection, every created sibling and the
			// reselection.
			using (UndoManager.BeginGroup(Map, MsgStr.CreateBranches)) {
				if (SelectedBranches.Length == 0) {
					GraphicsSelection.Select(new[] { Map.Root.MainGraphic });
				}
				var list = new List<NMMapBranch>();
				// One sibling is created per selected branch; with three selected, three new
				// branches end up selected.
				foreach (var branch in SelectedBranches) {
					list.Add(branch.CreateSibling(type));
				}
				// Replaces the selection with the new branches' enclosed text areas.
				DeSelectAllAndSelectBranches(list);
			}
		}
		
		
		public void CreateChildrenOfTypeCustomBranchNameAndSelectNewBranches(MineTro.Data.GRAPHIC_CLASS? type)
		{
			if (Map == null) { return; }
			// One undo group covers every created child and the final selection change.
			using (UndoManager.BeginGroup(Map, MsgStr.CreateBranches)) {
				if (SelectedBranches.Length == 0) {
					GraphicsSelection.Select(new[] { Map.Root.MainGraphic });
				}

				var list = new List<NMMapBranch>();
				foreach (var branch in SelectedBranches) {
					list.Add(branch.CreateChild(type));
				}
				DeSelectAllAndSelectBranches(list);
			}
		}
		#endregion
		#endregion
		#region linked
		
		public void CreateLinkedGraphic(MineTro.Data.GRAPHIC_CLASS graphicClass)
		{
			// Images are handed to CreateLinkedImage and skip the map check and undo group below.
			if (graphicClass == MineTro.Data.GRAPHIC_CLASS.IMAGE) {
				CreateLinkedImage();
				return;
			}
			
			if (Map == null) { return; }
			using (UndoManager.BeginGroup(Map, MsgStr.CreateLinkedGraphics)) {
				// The chosen class is stored on the document before any graphic is created.
				Map.Document.AttachedGraphicClassIdentifier = graphicClass;
				var _createdGraphics = new List<NMGraphic>();
				// If no branch is selected, any branch owning a selected graphic is used; a lone
				// selected linked text area thus gets a linked graphic on its own branch.
				foreach (var sel in (SelectedBranches.Length == 0) ? BranchesWithSelection : SelectedBranches) {
					var grph = sel.CreateLinkedGraphic(graphicClass, default(RectangleF), (byte[])null);
					
					// A new text area is resized to RequiredSize(99999) before it is added.
					if(grph is NMTextArea){
						((NMTextArea)grph).Size = ((NMTextArea)grph).RequiredSize(99999);
					}
					_createdGraphics.Add(grph);
				}
				GraphicsSelection.SelectExclusive(_createdGraphics);
				// Editing starts only when exactly one text area was created; the setter's own
				// undo group then nests inside this one.
				if (_createdGraphics.Count == 1 && _createdGraphics[0] is NMTextArea) {
						EditingTextArea = _createdGraphics[0] as NMTextArea;
				}
			}
		}
		#endregion linked
	}
}
