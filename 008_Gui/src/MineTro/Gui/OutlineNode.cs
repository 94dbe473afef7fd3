using System.Collections.Generic;
using MineTro.Data;
using Document = PowerGui.Text.Document;
using PowerGui.Tree;

namespace MineTro.GUI
{
    /// <summary>
    /// A row of the outline: one branch of a map, with a node for each of its children. Moving the
    /// node (a new parent, a new sibling index) moves the branch in the map.
    /// </summary>
    public class OutlineNode : TreeNode
    {
        public OutlineNode(NMMapBranch branch)
        {
            Branch = branch;
            foreach (NMMapBranch child in branch.Children)
                ChildNodes.Add(new OutlineNode(child));
            IsLeaf = ChildNodes.Count == 0;
            Expanded = branch.Parent == null || branch.ExpandedInOutlineView;
        }

        public NMMapBranch Branch { get; private set; }

        /// <summary>The branch's text, which the cell shows and edits.</summary>
        public Document Text
        {
            get { return Branch.EnclosedTextArea.Text.Text; }
        }

        /// <summary>The branch's outline number, empty where the map shows none.</summary>
        public string Number
        {
            get { return Branch.ShowOutlineNumber ? Branch.OutlineNumber ?? "" : ""; }
        }

        /// <summary>The nodes this one stands among.</summary>
        public TreeNodeCollection ParentCollection
        {
            get { return ParentNode == null ? null : ParentNode.ChildNodes; }
        }

        /// <summary>Grafts the branch onto the new parent's branch, as its last child.</summary>
        public OutlineNode Parent
        {
            get { return ParentNode as OutlineNode; }
            set
            {
                if (value == null || value == ParentNode)
                    return;
                value.Branch.GraftBranches(Branch);
                if (ParentCollection != null)
                    ParentCollection.Remove(this);
                value.ChildNodes.Add(this);
                value.IsLeaf = false;
                FollowTheMap();
            }
        }

        /// <summary>
        /// The place among the siblings. Setting it puts the node before the sibling now at that
        /// place (after the last one past the end), so moving down by one takes the current index plus two.
        /// </summary>
        public int SiblingIndex
        {
            get { return ParentCollection == null ? 0 : ParentCollection.IndexOf(this); }
            set
            {
                TreeNodeCollection siblings = ParentCollection;
                if (siblings == null)
                    return;
                int oldIndex = siblings.IndexOf(this);
                int newIndex = value > oldIndex ? value - 1 : value;
                newIndex = System.Math.Max(0, System.Math.Min(newIndex, siblings.Count - 1));
                if (newIndex == oldIndex)
                    return;
                siblings.RemoveAt(oldIndex);
                siblings.Insert(newIndex, this);
                // the map orders branches by where they stand: place this one by its new neighbour
                bool last = newIndex == siblings.Count - 1;
                OutlineNode neighbour = (OutlineNode)siblings[last ? newIndex - 1 : newIndex + 1];
                Branch.Parent.GraftBranches(neighbour.Branch, last, Branch);
                FollowTheMap();
            }
        }

        /// <summary>Orders the node among its siblings as the map orders their branches.</summary>
        void FollowTheMap()
        {
            var branches = Branch.Parent.Children;
            ParentCollection.Sort(Comparer<TreeNode>.Create((a, b) =>
                branches.IndexOf(((OutlineNode)a).Branch) - branches.IndexOf(((OutlineNode)b).Branch)), false);
        }
    }
}
