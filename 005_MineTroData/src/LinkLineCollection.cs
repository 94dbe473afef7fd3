/*
 * Keeps an undoable list of link lines and answers which lines touch a given graphic or branch,
 * using two lookup tables that are built from the whole list on the first query after they become
 * stale. Adding or removing a line, or changing a line's start or end graphic, discards both
 * tables. A change of a graphic's branch discards only the branch table, so the next query
 * rebuilds from the current state. To see those changes, it subscribes to each added line's
 * endpoint-change events and to the BranchChanged event of each endpoint graphic, moves the
 * graphic subscription when an endpoint is replaced, and detaches everything on removal.
 */
namespace MineTro.Data
{
    using System.Collections.Generic;
    using MineTro.Data.Graphics;
    using MineTro.Utils;
    using MineTro.Utils.Collections.Generic;

    /// <summary>
    /// Represents a collection of link lines (<see cref="NMLinkLine"/>).
    /// </summary>
    public class LinkLineCollection : UndoAbleList<NMLinkLine>
    {
        /// <summary>
        /// Maps each graphic to the lines that start or end at it; null marks the table as stale,
        /// to be rebuilt on the next query.
        /// </summary>
        private Dictionary<NMGraphic, List<NMLinkLine>> _graphicConnectionTable;
        /// <summary>
        /// Maps each branch to the lines whose start or end graphic belongs to it; null marks it as
        /// stale, like the graphic table.
        /// </summary>
        private Dictionary<NMMapBranch, List<NMLinkLine>> _branchConnectionTable;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkLineCollection"/> class.
        /// </summary>
        /// <param name="undo">The <see cref="IUndoSource"/> that hosts used <see cref="UndoHistory"/>.</param>
        public LinkLineCollection(IUndoSource undo) : base(undo)
        {
        }

        /// <summary>
        /// Gets the link lines connected to given graphic.
        /// </summary>
        /// <param name="gr">The given graphic.</param>
        /// <returns>A list with all link lines that are connected to the given graphic or an empty list if none.</returns>
        public IList<NMLinkLine> GetLinesConnectedTo(NMGraphic gr)
        {
            if (gr == null)
            {
                // A null graphic yields an empty array rather than an exception.
                return new NMLinkLine[0];
            }

            if (_graphicConnectionTable == null)
            {
                // The full scan of all lines runs once per invalidation rather than on every
                // mutation.
                UpdateGraphicConnectionTable();
            }

            List<NMLinkLine> result;
            // TryGetValue leaves result null for a graphic that no line touches.
            _graphicConnectionTable.TryGetValue(gr, out result);

            if (result == null)
            {
                return new NMLinkLine[0];
            }

            // Callers get a read-only view, so they cannot edit the cached list. A later rebuild
            // creates new lists and leaves this one as it was.
            return result.AsReadOnly();
        }

        /// <summary>
        /// Gets the link lines connected to given branch.
        /// </summary>
        /// <param name="branch">The given branch.</param>
        /// <returns>A list with all link lines that are connected to the given branch or an empty list if none.</returns>
        public IList<NMLinkLine> GetLinesConnectedTo(NMMapBranch branch)
        {
            if (branch == null)
            {
                return new NMLinkLine[0];
            }

            if (_branchConnectionTable == null)
            {
                UpdateBranchConnectionTable();
            }

            List<NMLinkLine> result;
            _branchConnectionTable.TryGetValue(branch, out result);

            if (result == null)
            {
                return new NMLinkLine[0];
            }

            return result.AsReadOnly();
        }

        private void UpdateBranchConnectionTable()
        {
            _branchConnectionTable = new Dictionary<NMMapBranch, List<NMLinkLine>>();

            // One pass over every line, which lists each line under every distinct branch of its
            // endpoints.
            foreach (var line in this)
            {
                // Search in _branchConnectionTable and add branch links
                // Do not duplicate links for intra-branch links
                var linkLineStartBranch = line.StartGraphic != null ? line.StartGraphic.Branch : null;
                if (linkLineStartBranch != null)
                {
                    List<NMLinkLine> linkBranches;
                    _branchConnectionTable.TryGetValue(linkLineStartBranch, out linkBranches);
                    if (linkBranches == null)
                    {
                        _branchConnectionTable[linkLineStartBranch] = linkBranches = new List<NMLinkLine>();
                    }
                    linkBranches.Add(line);
                }

                var linkLineEndBranch = line.EndGraphic != null ? line.EndGraphic.Branch : null;
                // For example, a line whose two graphics both lie in branch B goes into B's list
                // once. If the start graphic has no branch, only the end branch receives the line.
                if (linkLineEndBranch != null && linkLineEndBranch != linkLineStartBranch)
                {
                    List<NMLinkLine> linkBranches;
                    _branchConnectionTable.TryGetValue(linkLineEndBranch, out linkBranches);
                    if (linkBranches == null)
                    {
                        _branchConnectionTable[linkLineEndBranch] = linkBranches = new List<NMLinkLine>();
                    }
                    linkBranches.Add(line);
                }
            }
        }

        private void UpdateGraphicConnectionTable()
        {
            _graphicConnectionTable = new Dictionary<NMGraphic, List<NMLinkLine>>();

            foreach (var line in this)
            {
                // Search in _graphicConnectionTable and add graphic links
                // Do not duplicate links for intra-graphic links
                var linkLineStartGraphic = line.StartGraphic;
                if (linkLineStartGraphic != null)
                {
                    List<NMLinkLine> linkGraphics;
                    _graphicConnectionTable.TryGetValue(linkLineStartGraphic, out linkGraphics);
                    if (linkGraphics == null)
                    {
                        _graphicConnectionTable[linkLineStartGraphic] = linkGraphics = new List<NMLinkLine>();
                    }
                    linkGraphics.Add(line);
                }

                var linkLineEndGraphic = line.EndGraphic;
                // A line whose start and end are the same graphic is listed once under that
                // graphic, not twice.
                if (linkLineEndGraphic != null && linkLineEndGraphic != linkLineStartGraphic)
                {
                    List<NMLinkLine> linkGraphics;
                    _graphicConnectionTable.TryGetValue(linkLineEndGraphic, out linkGraphics);
                    if (linkGraphics == null)
                    {
                        _graphicConnectionTable[linkLineEndGraphic] = linkGraphics = new List<NMLinkLine>();
                    }
                    linkGraphics.Add(line);
                }
            }
        }

        protected override void OnItemAdded(NMLinkLine item)
        {
            if (item != null)
            {
                // Membership changed, so both tables are stale.
                _graphicConnectionTable = null;
                _branchConnectionTable = null;

                // Both endpoint events share one handler, which moves the BranchChanged
                // subscription to the new graphic and invalidates the tables.
                item.StartGraphicChanged += item_GraphicChanged;
                item.EndGraphicChanged += item_GraphicChanged;

                if (item.StartGraphic != null)
                {
                    // Watching the endpoint graphics lets a branch reassignment invalidate the
                    // branch table. A line with the same graphic at both ends subscribes twice and
                    // is unsubscribed twice on removal.
                    item.StartGraphic.BranchChanged += graphic_BranchChanged;
                }

                if (item.EndGraphic != null)
                {
                    item.EndGraphic.BranchChanged += graphic_BranchChanged;
                }
            }

            base.OnItemAdded(item);
        }

        protected override void OnItemRemoved(NMLinkLine item, int index)
        {
            if (item != null)
            {
                _graphicConnectionTable = null;
                _branchConnectionTable = null;

                // Mirrors OnItemAdded, so a removed line and its graphics no longer trigger
                // invalidation of this collection.
                item.StartGraphicChanged -= item_GraphicChanged;
                item.EndGraphicChanged -= item_GraphicChanged;

                if (item.StartGraphic != null)
                {
                    item.StartGraphic.BranchChanged -= graphic_BranchChanged;
                }

                if (item.EndGraphic != null)
                {
                    item.EndGraphic.BranchChanged -= graphic_BranchChanged;
                }
            }

            base.OnItemRemoved(item, index);
        }

        private void item_GraphicChanged(object sender, GenericOldNewValueEventArgs<NMGraphic> e)
        {
            // The old endpoint graphic stops being watched and the new one starts, so only current
            // endpoints can invalidate the branch table.
            if (e.OldValue != null)
            {
                e.OldValue.BranchChanged -= graphic_BranchChanged;
            }

            if (e.Value != null)
            {
                e.Value.BranchChanged += graphic_BranchChanged;
            }

            // An endpoint change alters both graphic and branch membership.
            _graphicConnectionTable = null;
            _branchConnectionTable = null;
        }

        private void graphic_BranchChanged(object sender, GenericOldNewValueEventArgs<NMMapBranch> e)
        {
            // Which lines touch a graphic does not depend on its branch, so the graphic table
            // stays valid.
            _branchConnectionTable = null;
        }
    }
}
