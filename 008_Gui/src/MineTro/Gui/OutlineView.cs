using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using PowerGui.Controls;
using PowerGui.Tree;
using System.ComponentModel;
using MineTro.Data;
using MineTro.Utils;
using TreeView = PowerGui.Tree.TreeView;
using TreeNode = PowerGui.Tree.TreeNode;
using TreeNodeCollection = PowerGui.Tree.TreeNodeCollection;

namespace MineTro.GUI
{
    /// <summary>
    /// A tree view displays a MapsDoc as a tree
    /// </summary>
    public class OutlineView : TreeView
    {

        #region Constructor

        /// <summary>
        /// Initializes a new OutlineView instance.
        /// </summary>
        public OutlineView()
        {
            this.TreeHandle = new MacTreeHandle();

            // This can be removed safely, but it will enable future
            // cell editors to use a properly prepared OutlineCell as default.
            this.Cells.DefaultValue = new OutlineCell(); 

            // Support dragging & auto scrolling
			this.AllowDrop = true;

            EditorManager.EditingStarted += EditorManager_EditingStarted;
        }

        #endregion


        #region Fields

        private bool _isReadOnly = false;

        private bool _enableGrouping = true;
        private bool _enableGrafting = true;

        private MultiMapSelection mapsDocUI;

        #endregion


        #region Properties

        /// <summary>
        /// Gets a value determining if the outline view is readonly.
        /// </summary>
        public bool IsReadOnly
        {
            get
            { 
                return _isReadOnly; 
            }
            set 
            {
                if (Object.Equals(_isReadOnly, value))
                    return;

                _isReadOnly = value;
            }
        }

        /// <summary>
        /// Allow to disable grouping to manage it externally.
        /// </summary>
        public bool EnableGrouping
        {
            get { return _enableGrouping; }
            set
            {
                if (Object.Equals(_enableGrouping, value))
                    return;

                _enableGrouping = value;
            }
        }

        /// <summary>
        /// Allow to disable moving of nodes to manage it externally.
        /// </summary>
        public bool EnableGrafting
        {
            get { return _enableGrafting; }
            set
            {
                if (Object.Equals(_enableGrafting, value))
                    return;

                _enableGrafting = value;
            }
        }


        // Gets and sets the drag behavior.
        // This is overridden to set the drag behaviour to DragBehaviour.Disabled if the outline is readonly
        public override DragBehavior DragBehavior
        {
            get
            {
                if (IsReadOnly) return DragBehavior.Disabled;

                if (!EnableGrafting) return DragBehavior.Disabled;

                return base.DragBehavior;
            }
            set
            {
                base.DragBehavior = value;
            }
        }

        #endregion


        #region Private

        void EditorManager_EditingStarted(object sender, EventArgs e)
        {
            if (IsReadOnly)
            {
                EditorManager.CancelEditing();
                return;
            }

            // Get the undo count prior to editing, so that if editing is 
            // cancelled the undos can be dropped.
            undoCountBeforeEdit = -1;
            if (EditingNode is OutlineNode)
            {
                UndoManager undoManager = (EditingNode as OutlineNode).Branch.UndoManager;
                if (undoManager != null)  
                    undoCountBeforeEdit = undoManager.Undos.Count;
            }
        }

        #endregion


        #region Editing

        private int undoCountBeforeEdit = -1; // -1 is default and means editing has not been canceled

        public void CancelEditing() // undoes changes that are made during editing
        {
            if (EditingNode != null && EditingNode is OutlineNode && undoCountBeforeEdit > -1)
            {
                UndoManager undoManager = (EditingNode as OutlineNode).Branch.UndoManager;
                if (undoManager != null)
                { 
                    while (undoManager.Undos.Count > undoCountBeforeEdit)
                        undoManager.Undo();
                }
            }
        }

        public void StopEditing()
        {
            if (EditorManager.IsEditing) EditorManager.StopEditing();
        }

        #endregion


        #region Events

        protected override void OnMouseClick(MouseEventArgs e)
        {
            EditorManager.StopEditing();
            base.OnMouseClick(e);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (IsReadOnly) return false;

            if (KeyController.HandleKey(this, keyData)) return true;

            return base.ProcessDialogKey(keyData);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (IsReadOnly) return false;

            if (KeyController.HandleKey(this, keyData)) return true;

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion


        #region Dragging

        public override object DragValue()
        {
            DataObject data = new DataObject();
            List<OutlineNode> list = new List<OutlineNode>();
            
            // The root is not draggable, because eventual parent is null
            foreach (OutlineNode node in Selection.SelectedNodes)
            {
                if (node.Parent != null) list.Add(node);
            }
            if (list.Count == 0) return null;

            data.SetData("OutlineNodes", list);

            return data;
        }

        public override DragDropEffects StartDraging(DragDropEffects effect, 
            object value)
        {
            DragingForm.MouseOffset = new Size(8, 8);

            return base.StartDraging(effect, value);
        }

        protected override DropState FindDropState(DragEventArgs e)
        {
            TreeNode target = FindDropTarget(e);
            if (target == null)
                return null;

            // check root node
            if (target.ParentNode == null)
                return new DropState(DragLocation.Child, target);

            return base.FindDropState(e);
        }

        protected override TreeNode FindDropTarget(DragEventArgs e)
        {
            if (!IsDraging) 
                return null;

            // checking data type
			IDataObject data = e.Data;
			if (!data.GetDataPresent("OutlineNodes")) 
                return null;

            Point pos = this.ToClient(PointToClient(new Point(e.X, e.Y)));

            TreeNode node = Nodes.GetNodeAt(pos.Y);

            if (node == null) 
                return null;

            // It is not possible to drop a node with its descendant 
            for (TreeNode p = node; p != null; p = p.ParentNode)
            {
                if (Selection.IsSelected(p))
                    return null;
            }

            return (OutlineNode)node;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            DropState dropTarget = DropTarget;

            base.OnDragDrop(e);

            if (dropTarget == null) 
                return;

            // Get the nodes list
            IDataObject data = e.Data;
            List<OutlineNode> list = data.GetData("OutlineNodes") as List<OutlineNode>;

            if (list == null) 
                return;

            // Move the nodes
            switch (dropTarget.Location)
            {
                // Node on node; move the node as child of the target node
                case DragLocation.Child:
                {
                    for (int i = 0; i < list.Count; i++) 
                    {
                        list[i].Parent = (OutlineNode)dropTarget.Target;
                        list[i].SiblingIndex = i;
                    }
                    break;
                }

                // Node top/bottom with sibling insertion effect; move the 
                // node as sibling before/after of the target node
                case DragLocation.Before:
                case DragLocation.After:
                {
                    OutlineNode parent = (OutlineNode)dropTarget.Target.ParentNode;
                    int sibOffset = (dropTarget.Location == DragLocation.Before) ? 0 : 1;

                    // Track the move
                    for (int i = 0; i < list.Count; i++) 
                    {
                        // Each move corrects an index variation
                        int sibPosition = 
                            parent.ChildNodes.IndexOf(dropTarget.Target);
                        list[i].Parent = parent;
                        list[i].SiblingIndex = (sibPosition + sibOffset * (i + 1));
                    }

                    break;
                }
            }
        }

        #endregion


        #region Data

        /// <summary>
        /// Gets or sets the UI list over all maps in a document.
        /// </summary>
        /// <value>The UI list over all maps in a document.</value>
        /// <remarks>
        /// This property and its UI element is used to turn on or off a map 
        /// in the outline view UI.
        /// So it is possible to only view one map at a time.
        /// This is different from just hiding the other Outline views because
        /// they only hide the visually rendering. 
        /// </remarks>
        public MultiMapSelection DocumentUI
        {
            get { return mapsDocUI; }
            private set
            {
                if (mapsDocUI == value) return;
                mapsDocUI = value;
                RefreshNodes();
            }
        }

        /// <summary>
        /// Gets or sets the MapsDoc to view.
        /// </summary>
        /// <value>The document seen in the UI.</value>
        public NMMapsDoc Document
        {
            get 
            {
                if (DocumentUI != null)
                {
                    return DocumentUI.Document;                    
                }
                else
                {
                    return null;
                }
            }

            set
            {
                if (Document == value) return;
		            
                if (Document != null) 
                {
                    Document.OutlineNeedsReload -= 
                        _OutlineNeedsReload;
                    Document.Maps.ItemRemoved -= Maps_ItemRemoved;
                    Document.Maps.ItemAdded -= Maps_ItemAdded;

                    foreach (NMMap map in Document.Maps)
                    {
                        map.DisplayingOutlineNumbersChanged -= map_DisplayingOutlineNumbersChanged;
                    }
                }

                if (value == null) 
				{
                    DocumentUI = null;
                }
                else
                {
                    DocumentUI = new MultiMapSelection(value);
                }

                if (Document != null) 
                {
                    Document.OutlineNeedsReload += 
                        _OutlineNeedsReload;
                    Document.Maps.ItemRemoved += Maps_ItemRemoved;
                    Document.Maps.ItemAdded += Maps_ItemAdded;

                    foreach (NMMap map in Document.Maps)
                    {
                        map.DisplayingOutlineNumbersChanged += map_DisplayingOutlineNumbersChanged;
                    }

                }
            }
        }

        void Maps_ItemAdded(object sender, GenericEventArgs<NMMap> e)
        {
            e.Value.DisplayingOutlineNumbersChanged += map_DisplayingOutlineNumbersChanged;            
        }

        void Maps_ItemRemoved(object sender, GenericEventArgs<NMMap> e)
        {
            e.Value.DisplayingOutlineNumbersChanged -= map_DisplayingOutlineNumbersChanged;
        }

        void Maps_ListChanged(object sender, EventArgs e)
        {
            
            foreach (NMMap map in Document.Maps)
            {
                map.DisplayingOutlineNumbersChanged -= map_DisplayingOutlineNumbersChanged;
            }

            foreach (NMMap map in Document.Maps)
            {
                map.DisplayingOutlineNumbersChanged += map_DisplayingOutlineNumbersChanged;
            }
        }


        void map_DisplayingOutlineNumbersChanged(object sender, GenericEventArgs<bool> e)
        {
            RefreshNodes();
        }

        private NMMap _filterMap;
        public NMMap FilterMap
        {
            get { return _filterMap; }
            set
            {
                if (_filterMap == value) return;
                _filterMap = value;
                RefreshNodes();
            }
        }

        private void _OutlineNeedsReload(object sender, EventArgs e)
        {
            //reload only when nothing else non-UI code can do it.
            if(ContainsFocus || IsEditing) return;
            
            RefreshNodes();
        }

        /// <summary>
        /// Updates the view with the document.
        /// </summary>
        /// <value>Nothing.</value>
        public void RefreshNodes()
        {
            TreeNodeCollection nodes = new TreeNodeCollection();
            if (Document != null)
            {
                foreach (NMMap map in Document.Maps)
                {
                    if (FilterMap == null || FilterMap == map)
                    {
                        OutlineNode outlineNode = new OutlineNode(map.Root);
                        nodes.Add(outlineNode);
                        Measure(outlineNode, true);
                    }
                }
            }

            Nodes = nodes;
        }

        #endregion


        #region Get node data


        private class WraperNodeComparer : IComparer<TreeNode>
        {
            private int mul;

            public WraperNodeComparer(bool down)
            {
                mul = down ? 1 : -1;
            }

            public int Compare(TreeNode wrap1, TreeNode wrap2)
            {
                TreePath path1 = ((OutlineNode)wrap1.Value).TreePath;
                TreePath path2 = ((OutlineNode)wrap2.Value).TreePath;

                return mul * path1.CompareTo(path2);
            }
        }

        #endregion




        #region Node metods

        /// <summary>
        /// Deletes selected branches.
        /// </summary>        
        public void Delete()
        {
            if (IsReadOnly) return;
            
            if(FilterMap == null)
                return;

            TreeNode[] selection = Selection.SelectedNodes;
            if (selection == null || selection.Length == 0) return;

            using (UndoManagerGroup group = Document.UndoManager.BeginGroup(MsgStr.Delete))
            {
                foreach (OutlineNode node in selection)
                {
                    NMMapBranch child = node.Branch;
                    if (child != null) child.Detach();
                }
            }

            RefreshNodes();
        }

        /// <summary>
        /// Creates child(s) for selected node(s).
        /// </summary>
        public void AddChildren()
        {
            AddBranch(false);
        }

        /// <summary>
        /// Creates sibling(s) for selected node(s).
        /// </summary>
        public void AddSibling()
        {
            AddBranch(true);
        }

        /// <summary>
        /// Creates a new branch.
        /// </summary>
        /// <param name="sibling">Specifies whether a sibling or child branch
        /// should be created.</param>
        private void AddBranch(bool sibling)
        {
            if (IsReadOnly) return;

            if(FilterMap == null)
                return;

            NMMapBranch newBranch =
                (FocusedNode is OutlineNode) ?
                    ((OutlineNode)FocusedNode).Branch : null;

            List<TreeNode> nodes;

            using (UndoManagerGroup undoGroup =
                UndoManager.BeginGroup(FilterMap))
            {
                nodes = new List<TreeNode>(Selection.SelectedNodes);

                if (sibling)
                {
                    foreach (OutlineNode node in nodes)
                    {
                        newBranch = node.Branch.CreateSibling();
                    }
                }
                else
                {
                    foreach (OutlineNode node in nodes)
                    {
                        node.Expanded = true;
                        newBranch = node.Branch.CreateChild();
                    }
                }
            }

            RefreshNodes();
            if (newBranch != null)
            {
                foreach (TreeNode node in Nodes.AllNodes)
                {
                    if (node is OutlineNode && ((OutlineNode) node).Branch == newBranch)
                    {
                        FocusedNode = node;
                        Selection.AddNodes(node);
                    }
                }
            }
        }

        /// <summary>
        /// Groups the selected branch items into a parent branch item
        /// </summary>        
        public void Group()
        {
            if (IsReadOnly || !EnableGrouping) 
                return;
            if(FilterMap == null)
                return;
            OutlineNode sibling = (OutlineNode)FocusedNode;
            if (sibling == null) return;

            List<TreeNode> list = 
                new List<TreeNode>(Selection.SelectedNodes);

            // Remove the root node is is in the selection if it's direct above this map's root
            list.Remove(Nodes[0]); 
            if (list.Count == 0)
            {
                return;
            }

            NMMapBranch branch = sibling.Branch;
            NMMapBranch newBranch;
            OutlineNode node;

            bool isSiblingRoot = branch.Parent == null;
            if (isSiblingRoot)
            {
                newBranch = branch.CreateChild();
                node = new OutlineNode(newBranch) {Expanded = true, IsLeaf = false};
                sibling.ChildNodes.Insert(sibling.ChildNodes.IndexOf(sibling) + 1, node);
            }
            else
            {
                newBranch = branch.CreateSibling();
                node = new OutlineNode(newBranch) { Expanded = true, IsLeaf = false };
                sibling.Parent.ChildNodes.Insert(sibling.Parent.ChildNodes.IndexOf(sibling) + 1, node);
            }

               
         
            foreach (OutlineNode wanIn in list)
            {
                wanIn.Parent = node;
            }
        }

        /// <summary>
        /// Ungroups the selected branch items into branch items.
        /// </summary>        
        public void Ungroup()
        {
            if (IsReadOnly || !EnableGrouping) return;

            List<TreeNode> list =
                new List<TreeNode>(Selection.SelectedNodes);

            // Remove the root nodes that are in the selection
            list.RemoveAll(n => n.ParentNode == null);

            if (list.Count == 0) return;


            foreach (OutlineNode node in list)
            {
                if (node.IsLeaf) continue;

                OutlineNode parent = node.Parent;
                int i = parent.ChildNodes.IndexOf(node);
                List<TreeNode> nodeChildren =
                    new List<TreeNode>(node.ChildNodes);

                foreach (OutlineNode child in nodeChildren)
                {
                    child.Parent = parent;
                    child.SiblingIndex = ++i;
                }
            }
        }

        private Dictionary<OutlineNode, List<OutlineNode>>
            GetOrderedBranchSelection()
        {
            Dictionary<OutlineNode, List<OutlineNode>> selectedBranches = 
                new Dictionary<OutlineNode, List<OutlineNode>>();

            TreeNode[] selection = Selection.SelectedNodes;
            if (selection == null || selection.Length == 0) return selectedBranches;

            OutlineNode node, parent;
            List<OutlineNode> siblings;

            foreach (OutlineNode node1 in selection)
            {
                node = node1;
                parent = node.Parent;
                if (parent != null)
                {
                    if (!selectedBranches.TryGetValue(parent, out siblings))
                    {
                        siblings = new List<OutlineNode>();
                        selectedBranches[parent] = siblings;
                    }
                    siblings.Add(node);
                }
            }

            // sorting items ascended
            foreach (List<OutlineNode> nodes in
                selectedBranches.Values)
            {
                nodes.Sort(delegate(OutlineNode on1, OutlineNode on2)
                    {
                        int index1 =
                            on1.Parent.ChildNodes.IndexOf(on1);
                        int index2 =
                            on2.Parent.ChildNodes.IndexOf(on2);
                        return index1 - index2;
                    });
            }

            return selectedBranches;
        }

        /// <summary>
        /// Expands the selection.
        /// </summary>
        public void Expand()
        {
            foreach (TreeNode node in Selection.SelectedNodes)
                node.Expanded = true;
        }

        /// <summary>
        /// Completly expands the selection.
        /// </summary>
        public void ExpandCompletely()
        {
            if (IsReadOnly)
            {
                return;
            }

            foreach (TreeNode node in Selection.SelectedNodes)
                RecurseExpanded(node, true);
        }

        /// <summary>
        /// Expands all nodes.
        /// </summary>
        public void ExpandAll()
        {
            foreach (TreeNode node in Nodes)
                RecurseExpanded(node, true);
        }

        /// <summary>
        /// Collapses the selection.
        /// </summary>
        public void Collapse()
        {
            foreach (TreeNode node in Selection.SelectedNodes)
                node.Expanded = false;
        }

        /// <summary>
        /// Completly collapses the selection.
        /// </summary>
        public void CollapseCompletely()
        {
            foreach (TreeNode node in Selection.SelectedNodes)
                RecurseExpanded(node, false);
        }

        /// <summary>
        /// Completly collapses all.
        /// </summary>
        public void CollapseAll()
        {
            foreach (TreeNode node in Nodes)
                RecurseExpanded(node, false);
        }


        /// <summary>
        /// Moves selected child item(s) up.
        /// </summary>
        public void MoveUp()
        {
            SiblingMove(true);
        }

        /// <summary>
        /// Moves selected child item(s) down.
        /// </summary>
        public void MoveDown()
        {
            SiblingMove(false);
        }

        private void SiblingMove(bool up)
        {
            if (IsReadOnly || !EnableGrafting)
                return;

            Dictionary<OutlineNode, List<OutlineNode>> selectedBranches =
                GetOrderedBranchSelection();

            foreach (List<OutlineNode> siblings in
                selectedBranches.Values)
            {
                if (up)
                {
                    int index = 0;
                    for(int i = 0; i < siblings.Count; ++i)
                    {
                        if (siblings[i].SiblingIndex > index)
                            siblings[i].SiblingIndex -= 1;
                        index = siblings[i].SiblingIndex + 1;
                    }
                }
                else
                {
                    int maxind = siblings[0].ParentCollection.Count - 1;
                    int i = siblings.Count;
                    while(i-- > 0)
                    {
                        if (siblings[i].SiblingIndex < maxind) 
                            siblings[i].SiblingIndex += 2;
                        maxind = siblings[i].SiblingIndex - 1;
                    }
                }
            }
        }


        /// <summary>
        /// Convert the selection as tree
        /// All TreeNode's Value properties are OutlineNode instances
        /// </summary>
        /// <returns> Returns a <see cref="TreeNodeCollection"/></returns>
        private TreeNodeCollection GetSelectionAsTree()
        {
            TreeNodeCollection selectedBranches = new TreeNodeCollection();

            // The array is already sorted
            TreeNode[] selection = Selection.SelectedNodes;
            if (selection == null || selection.Length == 0) return selectedBranches;

            // Use the dictionary for a fast parent finding
            Dictionary<OutlineNode, TreeNode> nodes = new Dictionary<OutlineNode, TreeNode>();

            // Create and fill the dictionary (without the parent tree)
            foreach (OutlineNode item in selection)
            {
                nodes[item] = new TreeNode(item);
            }

            // Find the childs and move the parents 
            foreach (OutlineNode onItem in selection)
            {
                OutlineNode parent = onItem.Parent;

                if (parent != null)
                {
                    while (true)
                    {
                        if (nodes.ContainsKey(parent))
                        {
                            // Position in collection isn't important (the list is sorted)
                            nodes[parent].ChildNodes.Add(nodes[onItem]);
                            break;
                        }
                        else
                        {
                            // Maybe a wrong selection? (paranoic)
                            if (parent.Parent == null) 
                            {
                                selectedBranches.Add(nodes[onItem]);
                                break;
                            }
                            
                            parent = parent.Parent;
                        }
                    }
                }
            }
            return selectedBranches;
        }

        /// <summary>
        /// Moves selected children right make them children of a sibling 
        /// of their parent.
        /// </summary>
        public void MoveRight()
        {
            if (IsReadOnly || !EnableGrafting)
                return;

            TreeNodeCollection nodes = GetSelectionAsTree();

            // Operate from bottom to top!
            nodes.Sort(new WraperNodeComparer(true), true);
            MoveRight(nodes);
        }

        private void MoveRight(TreeNodeCollection wrapperNodes)
        {
            // Bottom up
            foreach (TreeNode wrap in wrapperNodes)
            {
                OutlineNode node = (OutlineNode)wrap.Value;

                int parentSiblingIndex = node.Parent.ChildNodes.IndexOf(node);
                if (parentSiblingIndex > 0)
                {
                    OutlineNode oldParent = 
                        (OutlineNode)node.Parent.ChildNodes[parentSiblingIndex - 1];
                    node.Parent = oldParent;
                }
                else
                {
                    // If there aren't a sibling above (for the new parent)
                    // the children are processed first
                    // (Recursive function)
                    MoveRight(wrap.ChildNodes);
                }
            }
        }

        /// <summary>
        /// Moves selected children left so these children become
        /// siblings of their parent.
        /// New siblings (if any), thus becoming the children of
        /// the selected items, are placed as the last children
        /// of the selected items.
        /// </summary>        
        public void MoveLeft()
        {
            if (IsReadOnly || !EnableGrafting)
                return;

            TreeNodeCollection nodes = 
                GetSelectionAsTree();

            // Operate from top to bottom!
            nodes.Sort(new WraperNodeComparer(false), true);
            MoveLeft(nodes, false);
        }

        /// <summary>
        /// Outdents selected children so that their parent becomes
        /// the parent of the selected children and selected children
        /// become children of their "grandparents".
        /// Siblings below the selected items become children of 
        /// the selected children.
        /// </summary>        
        public void Outdent()
        {
            if (IsReadOnly || !EnableGrouping) return;
            
            TreeNodeCollection nodes = GetSelectionAsTree();

            // Operate from top to bottom!
            nodes.Sort(new WraperNodeComparer(false), true);
            MoveLeft(nodes, true);
        }

        private void MoveLeft(TreeNodeCollection wrapperNodes, bool reparentNextSiblings)
        {
            // Top down
            foreach (TreeNode wrap in wrapperNodes)
            {
                OutlineNode node = (OutlineNode)wrap.Value;

                if (node.Parent == null || node.Parent.Parent == null)
                {
                    // The parent (or the grandparent) is the root 
                    // then this node is processed first.
                    // Try this node childs
                    MoveLeft(wrap.ChildNodes, reparentNextSiblings);
                    continue;
                }                

                OutlineNode parent = node.Parent;
                OutlineNode grandparent = parent.Parent;

                int parentSibIndex = 
                    grandparent.ChildNodes.IndexOf(parent);
                int nodeSibIndex = parent.ChildNodes.IndexOf(node);

                // Collect the eventual next siblings
                List<OutlineNode> nextChildren = 
                    new List<OutlineNode>(parent.ChildNodes.Count);
                if (reparentNextSiblings)
                {
                    for (int i = nodeSibIndex + 1;
                         i < parent.ChildNodes.Count; i++)
                    {
                        nextChildren.Add(
                            (OutlineNode)parent.ChildNodes[i]);
                    }
                }

                node.Parent = grandparent;
                node.SiblingIndex = parentSibIndex + 1;
                // Update each, so that 2 update step drops in C#.
                foreach (OutlineNode child in nextChildren)
                {
                    child.Parent = node;
                }

                // The if stetements ensures that Outline doesnt make a node
                // into a leaf when it has children. To do that it sometime
                // have to set the opposite. 
                // (in C# badly expressed property observer for read only properties)
                parent.IsLeaf = parent.ChildNodes.Count == 0;
                node.IsLeaf = node.ChildNodes.Count == 0;
                node.Expanded = !node.IsLeaf;
            }
        }

        private void RecurseExpanded(TreeNode node, bool expanded)
        {
            if (node.IsLeaf) return;

            foreach (TreeNode child in node.ChildNodes)
                RecurseExpanded(child, expanded);
            node.Expanded = expanded;
        }

        #endregion

    }
}
