/*
 * Tracks the graphics selected in one maps document and derives from them the distinct branches
 * they belong to. The graphic selection is created on first use, and it clears the cached branch
 * list whenever it raises SelectionChanged, so SelectedBranches is rebuilt only after a change.
 * Replacing the document drops both caches. The public methods act on every selected branch or
 * graphic at once, by adding a child or sibling or by detaching graphics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineTro.Data;

namespace MineTro.GUI
{
    public class MultiMapSelection
    {
        private MineTro.Data.NMMapsDoc _document;
        private NMSelection<NMGraphic> _graphicSelection;
        private NMMapBranch[] _selectedBranches;


        public MultiMapSelection(NMMapsDoc doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

            _document = doc;                    
        }


        #region Properties        
        public NMMapsDoc Document
        {
            // Both caches are dropped so the next access builds a fresh selection against the new
            // document; the previous selection object is no longer used by this instance.
            set
            {
                _document = value;
                _graphicSelection = null;
                _selectedBranches = null;
            }
            get { return _document; }
        }

        public NMSelection<NMGraphic> GraphicSelection
        {
            get
            {
                if (_graphicSelection == null)
                {
                    _graphicSelection = new NMSelection<NMGraphic>(Document);
                    // Clearing the branch cache on every selection change keeps SelectedBranches
                    // consistent with SelectedGraphics without rescanning on each read.
                    _graphicSelection.SelectionChanged += delegate(object sender, MineTro.Utils.GenericEventArgs<ICollection<NMGraphic>> e)
                    {                                       
                        _selectedBranches = null;
                    };
                }

                return _graphicSelection;
            }
        }

        public NMGraphic[] SelectedGraphics
        {
            get { return GraphicSelection.SelectedItems(); }
        }

        /// <summary>
        /// A list of all unique branches that any selected graphics correspond too
        /// </summary>
        public NMMapBranch[] SelectedBranches
        {
            get
            {
                // Keeps the first occurrence of each branch in selection order. For example,
                // graphics whose branches are X, X and Y yield [X, Y]. An empty selection yields
                // an empty array, not null.
                if (_selectedBranches == null)
                {
                    List<NMMapBranch> list = new List<NMMapBranch>();

                    foreach (NMGraphic gra in SelectedGraphics)
                    {
                        if (list.Contains(gra.Branch) == false)
                            list.Add(gra.Branch);
                    }

                    _selectedBranches = list.ToArray();
                }

                return _selectedBranches;
            }
        }
        #endregion

        #region Public methods
        enum BranchType{Child, Sibling};

        private NMMapBranch[] PublicCreateDefaultBranches(BranchType type)
        {
            List<NMMapBranch> list = new List<NMMapBranch>();

            // The loop runs over the cached array, so selection changes raised while branches are
            // being created clear the cache but do not alter this pass. The result holds one new
            // branch per distinct selected branch.
            foreach (NMMapBranch b in SelectedBranches)
            {
                switch (type)
                {
                    case BranchType.Child:
                        list.Add(b.CreateChild());
                        break;

                    case BranchType.Sibling:
                        list.Add(b.CreateSibling());
                        break;
                }
            }

            return list.ToArray();
        }

        public NMMapBranch[] PublicCreateDefaultChildren()
        {            
            return PublicCreateDefaultBranches(BranchType.Child);
        }

        public NMMapBranch[] PublicCreateDefaultSiblings()
        {            
            return PublicCreateDefaultBranches(BranchType.Sibling);
        }

        
        public void PublicDeleteSelectedGraphics()
        {

            foreach (NMGraphic g in SelectedGraphics)
                g.Detach();
        }

        #endregion
    }
}
