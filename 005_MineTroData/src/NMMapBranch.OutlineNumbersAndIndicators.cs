using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineTro.Data.Collections;
using MineTro.Data.Graphics;
using MineTro.Data.Resources;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;

namespace MineTro.Data
{
    /// <summary>
    /// Represents a branch of the map. All branches can have children and attached graphics.
    /// </summary>
	/// <remarks> 
	/// Branches are differentiated using the <see cref="Level"/> property. Level is calculated by the number of parent <see cref="NMMapBranch"/> instances the branch has.
	/// <p>Layout of the branches is done by setting the <see cref="PositionIsManual"/> flag and setting the <see cref="Position"/> property </p>
	/// </remarks>
    /// <seealso cref="NMMap"/>
	/// <seealso cref="NMGraphic"/>
    public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable, MineTro.Search.IFilter
    {
        internal IList<OutlineFormat> DerivedOutlineFormat()
        {
            IList<OutlineFormat> format = null;
            if (Parent == null && Map != null)
                format = Map.DerivedOutlineFormatSettings();
            else if (Parent != null)
                format = Parent.DerivedOutlineFormat();

            if (format == null || format.Count == 0)
            {
                format = new List<OutlineFormat>();
                format.Add(OutlineFormat.Numeric);
            }

            if (ChildrenOutlineNumberFormatOverride != null && ChildrenOutlineNumberFormatOverride.Count > 0)
            {
                format = new List<OutlineFormat>(format);
                while (format.Count < Level)
                    format.Add(OutlineFormat.Numeric);
                for (Int32 i = 0; i < ChildrenOutlineNumberFormatOverride.Count; i++)
                {
                    OutlineFormat item = ChildrenOutlineNumberFormatOverride[i];
                    Int32 offsetIndex = Level + i;
                    if (format.Count > offsetIndex)
                        format[offsetIndex] = item;
                    else
                        format.Add(item);
                }
            }

            return format;
        }

        NMTextArea GetOutlineNumberTextArea()
        {
            foreach (NMEnclosedGraphic eg in EnclosedGraphics)
            {
                if (eg.IsOutlineNumber && eg.Graphic != null && eg.Graphic is NMTextArea)
                {
                    return eg.Graphic as NMTextArea;
                }
            }
            NMEnclosedGraphic outlineNumber = new NMEnclosedGraphic(new NMTextArea());
            outlineNumber.IsOutlineNumber = true;
            EnclosedGraphics.Insert(0, outlineNumber);
            return outlineNumber.Graphic as NMTextArea;
        }
        internal void RefreshOutlineNumbers()
        {
            if (IsUndoingOrRedoing || IsLoading)
                return;

            OutlineNumber = GetOutlineNumber(this);

            NMMapBranch[] branches = Children.ToArray();
            foreach (NMMapBranch mmb in branches)
            {
                mmb.RefreshOutlineNumbers();
            }
        }

        /// <summary>
        /// Gets the outline number.
        /// </summary>
        /// <param name="branch">The branch.</param>
        /// <returns></returns>
        private static string GetOutlineNumber(NMMapBranch branch)
        {
            if (branch == null || branch.Parent == null)
                return null;

            int logicalNumber = branch.Parent.Children.IndexOf(branch) + 1;

            int level = branch.Level;

            IList<OutlineFormat> derivedOutlineFormat = branch.DerivedOutlineFormat();

            if (derivedOutlineFormat.Count == 0)
            {
                Logger.Shared.Log(LogSeverity.Error, "could not calculate outline number for branch because the DerivedOutlineFormat was empty",
                    "using null as outline number");
                return null;
            }

            OutlineFormat format = derivedOutlineFormat[derivedOutlineFormat.Count - 1];
            if (derivedOutlineFormat.Count > level - 1)
            {
                format = derivedOutlineFormat[level - 1];
            }
            else if (branch.Map != null && branch.Map.DerivedOutlineFormatSettings().Count > 0)
            {
                format = branch.Map.DerivedOutlineFormatSettings()[branch.Map.DerivedOutlineFormatSettings().Count - 1];
            }


            String outlineNumber = GetOutlineNumber(logicalNumber, format);

            if (branch.Parent != null &&
                !branch.Parent.ResetChildrenOutlineNumbers &&
                !String.IsNullOrEmpty(branch.Parent.OutlineNumber))
            {
                outlineNumber = branch.Parent.OutlineNumber + "." + outlineNumber;
            }

            return outlineNumber;
        }

        private static string GetOutlineNumber(int logicalNumber, OutlineFormat format)
        {
            String result = null;
            switch (format)
            {
                case OutlineFormat.UpperCaseAlpha:
                    {
                        String letters = OutlineNumberHelper.ConvertNumberToLetters(logicalNumber - 1);
                        if (!String.IsNullOrEmpty(letters))
                            result = letters.ToUpper();
                        break;
                    }
                case OutlineFormat.LowerCaseAlpha:
                    {
                        String letters = OutlineNumberHelper.ConvertNumberToLetters(logicalNumber - 1);
                        if (!String.IsNullOrEmpty(letters))
                            result = letters.ToLower();
                        break;
                    }
                case OutlineFormat.UpperCaseRoman:
                    {
                        String numerals = OutlineNumberHelper.ConvertToRomanNumerals(logicalNumber);
                        if (!String.IsNullOrEmpty(numerals))
                            result = numerals.ToUpper();
                        break;
                    }
                case OutlineFormat.LowerCaseRoman:
                    {
                        String numerals = OutlineNumberHelper.ConvertToRomanNumerals(logicalNumber);
                        if (!String.IsNullOrEmpty(numerals))
                            result = numerals.ToLower();
                        break;
                    }
                case OutlineFormat.Numeric:
                default:
                    result = logicalNumber.ToString();
                    break;
            }
            return result;
        }


        public override IEnumerable<String> ResourcesInUse
        {
            get
            {
                foreach (NMGraphic graphic in AllGraphics(GraphicEnumFlags.IncludeHidden | GraphicEnumFlags.IncludeSubbranch | GraphicEnumFlags.MainGraphics
                    | GraphicEnumFlags.LinkLines | GraphicEnumFlags.Boundaries | GraphicEnumFlags.Adornments | GraphicEnumFlags.AttachedGraphics))
                {
                    foreach (String resource in graphic.ResourcesInUse)
                    {
                        if (!String.IsNullOrEmpty(resource))
                            yield return resource;
                    }

                }
                yield break;
            }
        }

        public override void RenameResource(string oldName, string newName)
        {
            foreach (NMGraphic graphic in AllGraphics(true, false, false))
            {
                graphic.RenameResource(oldName, newName);
            }
        }

        #region IFilter Members

        public IEnumerable<MineTro.Search.TextChunk> GetTextChunks(MineTro.Search.FilterOptions options)
        {
            yield break;
        }

        public IEnumerable<MineTro.Search.IFilter> GetChildFilters(MineTro.Search.FilterOptions options)
        {
            foreach (NMMapBranch mb in Children)
            {
                yield return mb;
            }
            yield break;
        }

        public event EventHandler FilterTextChanged;

        #endregion

        public float TotalWidthToAllowForOtherEnclosedGraphics()
        {
            return CachedEnclosedGraphicWidth;
        }

        public float TotalWidthForSuffixImages()
        {
            return CachedSuffixImageWidth;
        }

        internal float CalculateTotalWidthForSuffixImages()
        {
            return GetSuffixImageOffset(SuffixImageType.Last, -1);
        }

        internal float GetSuffixImageOffset(SuffixImageType type, Int32 index)
        {
            float result = 3;
            const float imageSize = 19;
            if (type == SuffixImageType.Hyperlink)
            {
                result += index * imageSize;
                return result;
            }
            result += Hyperlinks.Count * imageSize;

            float commentWidth = Map != null && Map.ShowBranchNotesIndicators ? imageSize : 0;
            if (type == SuffixImageType.AttachedText)
            {
                result += index * commentWidth;
                return result;
            }
            result += BranchNotes.Count * commentWidth;
            if (type == SuffixImageType.ScreenWriter)
                return result;
            result +=
                HasScreenwriterText && Map != null && Map.ShowScreenwritingTextIndicators
                    ? imageSize
                    : 0;
            if (type == SuffixImageType.Checkbox)
                return result;
            result +=
                Map != null && Map.ShowCheckboxes && ShowCheckBox ? imageSize : 0;
            if (type == SuffixImageType.Priority)
                return result;
            result +=
                Map != null && Map.ShowPriorities && Priority > 0 ? imageSize : 0;
            if (type == SuffixImageType.PercentComplete)
                return result;
            result +=
                Map != null && Map.ShowPercentageComplete && PercentageComplete > -1 ? imageSize : 0;
            if (type == SuffixImageType.AllocatedResources)
                return result;
            result +=
                (Map != null && Map.ShowResourcesAllocated && AllocatedResourcesIdentifiers.Count > 0)
                    ? imageSize
                    : 0;
            return result;
        }

        internal float CalculateTotalWidthToAllowForOtherEnclosedGraphics()
        {
            int enclosedGraphicsCount = EnclosedGraphics.Count;
            NMTextArea outlineNumberTextArea = null;
            foreach (NMEnclosedGraphic eg in EnclosedGraphics)
            {
                if (eg.IsOutlineNumber)
                {
                    if ((outlineNumberTextArea = eg.Graphic as NMTextArea) != null)
                    {
                        enclosedGraphicsCount--;
                        break;
                    }
                }
            }

            float width = 3 + enclosedGraphicsCount * 19;
            if (ShowOutlineNumber && outlineNumberTextArea != null)
            {
                width += outlineNumberTextArea.Bounds.Width + 3;
            }
            return width;
        }

        public RectangleF BoundsOfShowAndHideImage()
        {
            RectSide side = RectSide.Right;
            if (Map != null && this == Map.Root)    // map root is special
            {
                side = RectSide.Right;
            }
            else
            {
                switch (ChildrenConnectionSide)
                {
                    case ConnectionSide.Left:
                        side = RectSide.Left;
                        break;
                    case ConnectionSide.Right:
                        side = RectSide.Right;
                        break;
                    case ConnectionSide.Top:
                        side = RectSide.Top;
                        break;
                    case ConnectionSide.Bottom:
                    case ConnectionSide.VerticalSpread:
                        side = RectSide.Bottom;
                        break;
                    case ConnectionSide.NoOverride:
                    case ConnectionSide.Natural:
                    case ConnectionSide.HorizontalSpread:
                    default:
                        side = IsLeftOfRoot ? RectSide.Left : RectSide.Right;
                        break;
                }
            }

            const float imageSize = 13;
            const float xOffset = -imageSize;
            const float yOffset = -7;
            SizeF offset = new SizeF(IsLeftOfRoot ? xOffset : 0, yOffset);
            RectangleF result = new RectangleF(MainGraphic.GetConnectionPoint(side) + offset,
                new SizeF(imageSize, imageSize));
            return result;
        }

        public RectangleF RectOfRightEndGraphics()
        {
            RectangleF graphicRect = MainGraphic.Bounds;
            float graphicsWidth = TotalWidthForSuffixImages();
            RectangleF rect = new RectangleF();
            rect.X = graphicRect.Right - graphicsWidth;
            rect.Width = graphicsWidth - 3;
            rect.Height = 16;
            if (MainGraphic is NMLine && EnclosedImage == null)
            {
                rect.Y = graphicRect.Top - 3 - rect.Height;
            }
            else if (MainGraphic is NMFlexiBranch)
            {
                rect.Y = ((NMFlexiBranch)MainGraphic).YPositionForRightEndGraphics - rect.Height;
            }
            else
            {
                switch (TextRelativePosition)
                {
                    case TextRelativePosition.Above:
                        {
                            rect.Y = graphicRect.Top + 3;
                            break;
                        }
                    case TextRelativePosition.Below:
                        {
                            rect.Y = graphicRect.Bottom - 3 - rect.Height;
                            break;
                        }
                    case TextRelativePosition.Centered:
                    default:
                        rect.Y = Geometry.Middle(graphicRect).Y - rect.Height/2;
                        break;
                }
            }
            return rect;
        }

        public RectangleF BoundsOfAttachedTextIndicatorAtIndex(Int32 _index)
        {
           if (Map == null || !Map.ShowBranchNotesIndicators)
                return new RectangleF();
            RectangleF rect = RectOfRightEndGraphics();
            rect.X += GetSuffixImageOffset(SuffixImageType.AttachedText, _index);
            rect.Width = 16;
            return rect;
        }

        public RectangleF BoundsOfPercentageCompleteIndicator()
        {
            if (Map == null || !Map.ShowPercentageComplete || PercentageComplete == -1)
                return RectangleF.Empty;

            RectangleF rect = RectOfRightEndGraphics();
            rect.X += GetSuffixImageOffset(SuffixImageType.PercentComplete, 0);
            rect.Width = 16;
            return rect;
        }

        public RectangleF BoundsOfHyperlinkAtIndex(Int32 index)
        {
            RectangleF rect = RectOfRightEndGraphics();
            rect.X += GetSuffixImageOffset(SuffixImageType.Hyperlink, index);
            rect.Width = 16;
            return rect;
        }

        public RectangleF BoundsOfCheckbox()
        {
            if (!ShowCheckBox || (Map != null && !Map.ShowCheckboxes))
                return RectangleF.Empty;

            RectangleF rect = RectOfRightEndGraphics();
            rect.X += GetSuffixImageOffset(SuffixImageType.Checkbox, 0);
            rect.Width = 16;
            return rect;
        }

        public RectangleF BoundsOfAllocatedResourcesIndicator()
        {
            if (Map == null || !Map.ShowResourcesAllocated || AllocatedResourcesIdentifiers.Count == 0)
                return RectangleF.Empty;

            RectangleF rect = RectOfRightEndGraphics();
            rect.X += GetSuffixImageOffset(SuffixImageType.AllocatedResources, 0);
            rect.Width = 16;
            return rect;
        }

        public RectangleF BoundsOfScreenwriterTextIndicator()
        {
            if (Map == null || !Map.ShowScreenwritingTextIndicators || !HasScreenwriterText)
                return RectangleF.Empty;

            RectangleF rect = RectOfRightEndGraphics();
            rect.X += GetSuffixImageOffset(SuffixImageType.ScreenWriter, 0);
            rect.Width = 16;
            return rect;
        }
        public RectangleF BoundsOfPriorityIcon()
        {
            if (Map == null || !Map.ShowPriorities || Priority == -1)
                return RectangleF.Empty;

            RectangleF rect = RectOfRightEndGraphics();
            rect.X += GetSuffixImageOffset(SuffixImageType.Priority, 0);
            rect.Width = 16;
            return rect;
        }

        public BranchExpands ExpansionSide()
        {
            // map root is special
            if (Map == null || this == Map.Root || ConnectionGraphic == null)
            {
                return BranchExpands.BothSides;
            }
            switch (ConnectionGraphic.SideToParent)
            {
                case ConnectionSide.Left:
                    return BranchExpands.Right;
                case ConnectionSide.Right:
                    return BranchExpands.Left;
                case ConnectionSide.Top:
                case ConnectionSide.Bottom:
                case ConnectionSide.VerticalSpread:
                    return BranchExpands.BothSides;
                case ConnectionSide.NoOverride:
                case ConnectionSide.Natural:
                case ConnectionSide.HorizontalSpread:
                default:
                    return IsLeftOfParent ? BranchExpands.Left : BranchExpands.Right;
            }
        }

        public void HandleRightEndGraphicsClick(PointF point, Keys keys, ClickCallbacks callbacks)
        {
            if (callbacks == null)
                throw new ArgumentNullException("callbacks");

            RectangleF rect = BoundsOfShowAndHideImage();
            if (!rect.IsEmpty && rect.Contains(point))
            {
                if (Children.Count > 0 && Level == Map.BranchHideLevel)
                {
                    Map.BranchHideLevel++;
                }
                else if (Children.Count > 0 && ChildrenHidden)
                {
                    ChildrenHidden = false;
                }
                else if (Children.Count > 0)
                {
                    ChildrenHidden = true;
                }
            }
            else
            {

                if (Map.ShowBranchNotesIndicators)
                {
                    for (Int32 i = 0; i < BranchNotes.Count; i++)
                    {
                        RectangleF notesRect = BoundsOfAttachedTextIndicatorAtIndex(i);
                        if (!notesRect.IsEmpty && notesRect.Contains(point))
                        {
                            callbacks.TextIndicatorClicked(this);
                            return;
                        }
                    }
                }
                for (Int32 i = 0; i < Hyperlinks.Count; i++)
                {
                    RectangleF rectW = BoundsOfHyperlinkAtIndex(i);
                    if (!rectW.IsEmpty && rectW.Contains(point))
                    {
                        if ((keys & Keys.Control) != 0)
                        {
                            callbacks.EditHyperlink(this, Hyperlinks[i]);
                        }
                        else
                        {
                            callbacks.FollowHyperlink(Hyperlinks[i]);
                        }
                        return;
                    }
                }
                if (Map.ShowScreenwritingTextIndicators)
                {
                    RectangleF swRect = BoundsOfScreenwriterTextIndicator();
                    if (!swRect.IsEmpty && swRect.Contains(point))
                    {
                        if ((keys & Keys.Control) != 0)
                        {
                            PrintScreenWriterText = !PrintScreenWriterText;
                            return;
                        }
                        else
                        {
                            callbacks.ScreenwriterIndicatorClicked(this);
                        }
                    }
                }
                RectangleF cbRect = BoundsOfCheckbox();
                if (!cbRect.IsEmpty && cbRect.Contains(point))
                {
                    if(Map.AutomaticCheckboxes)
                    {
                        CheckState state = CheckState.Indeterminate;
                        CheckState realState = CalculatedAutomaticCheckboxState();
                        switch(realState)
                        {
                            case CheckState.Indeterminate:
                                state = CheckState.Unchecked;
                                break;
                            case CheckState.Unchecked:
                                state = CheckState.Checked;
                                break;
                            case CheckState.Checked:
                                state = CheckState.Indeterminate;
                                break;
                        }
                        foreach(NMMapBranch mb in AllBranches())
                        {
                            mb.CheckBoxState = state;
                        }
                    }
                    else
                    {
                        switch (CheckBoxState)
                        {
                            case CheckState.Indeterminate:
                                CheckBoxState = CheckState.Unchecked;
                                return;
                            case CheckState.Unchecked:
                                CheckBoxState = CheckState.Checked;
                                return;
                            case CheckState.Checked:
                                CheckBoxState = CheckState.Indeterminate;
                                return;
                        }
                    }
                    return;
                }

            }
        }

        private void InitializeCollections()
        {
            _children = new CommonDataObjectCollection<NMMapBranch>(this);
            _children.ItemAdding += _children_ItemAdding;
            _children.ItemAdded += _children_ItemAdded;
            _children.ItemRemoved += _children_ItemRemoved;
            _children.ListChanged += _children_ListChanged;
            _attachedGraphics = new CommonDataObjectCollection<NMGraphic>(this);
            _attachedGraphics.ItemAdding += _attachedGraphics_ItemAdding;
            _attachedGraphics.ItemAdded += _attachedGraphics_ItemAdded;
            _attachedGraphics.ItemRemoved += _attachedGraphics_ItemRemoved;
            _enclosedGraphics = new UndoAbleList<NMEnclosedGraphic>(this);
            _enclosedGraphics.ItemAdding += _enclosedGraphics_ItemAdding;
            _enclosedGraphics.ItemAdded += _enclosedGraphics_ItemAdded;
            _enclosedGraphics.ItemRemoved += _enclosedGraphics_ItemRemoved;
            _enclosedGraphics.ItemMoved += _enclosedGraphics_ItemMoved;
            
            _childrenOutlineNumberFormatOverride = new UndoAbleList<OutlineFormat>(this);
            _childrenOutlineNumberFormatOverride.ListChanged += _childrenOutlineNumberFormatOverride_ListChanged;
            _hyperlinks = new CommonDataObjectCollection<NMHyperlink>(this);
            _hyperlinks.ItemAdded += _hyperlinks_ItemAdded;
            _hyperlinks.ItemRemoved += _hyperlinks_ItemRemoved;
            _branchNotes = new CommonDataObjectCollection<NMAttachedText>(this);
            _branchNotes.ItemAdding += _branchNotes_ItemAdding;
            _branchNotes.ItemAdded += _branchNotes_ItemAdded;
            _branchNotes.ItemRemoved += _branchNotes_ItemRemoved;  
         
            _resourcesAllocated = new UndoAbleList<String>(this);
            _resourcesAllocated.ListChanged += _resourcesAllocated_ListChanged;
        }

        void _resourcesAllocated_ListChanged(object sender, EventArgs e)
        {
            ResizeForSuffixImages();
            OnInvalidateArea(BoundsOfAllocatedResourcesIndicator());
            OnPropertyChanged("AllocatedResources");
        }

        void _childrenOutlineNumberFormatOverride_ListChanged(object sender, EventArgs e)
        {
            if (!IsLoading && !IsUndoingOrRedoing)
                RefreshOutlineNumbers();
        }

        void _hyperlinks_ItemRemoved(object sender, GenericEventArgs<NMHyperlink> e)
        {
            ResizeForSuffixImages();
        }

        void _hyperlinks_ItemAdded(object sender, GenericEventArgs<NMHyperlink> e)
        {
            ResizeForSuffixImages();            
        }

        void _enclosedGraphics_ItemMoved(object sender, UndoAbleList<NMEnclosedGraphic>.ItemMovedEventArgs e)
        {
            RepositionOtherEnclosedGraphics();
        }

        void _enclosedGraphics_ItemAdding(object sender, UndoAbleList<NMEnclosedGraphic>.ItemAddEventArgs e)
        {
            if(e.Value.Branch != null)
                throw new ArgumentException();
        }

        void _enclosedGraphics_ItemRemoved(object sender, GenericEventArgs<NMEnclosedGraphic> e)
        {
            e.Value.Branch = null;
            OnGraphicRemoved(e.Value.Graphic);
            ResizeForEnclosedGraphics();
        }

        void _enclosedGraphics_ItemAdded(object sender, GenericEventArgs<NMEnclosedGraphic> e)
        {
            e.Value.Branch = this;
            OnGraphicAdded(e.Value.Graphic);
            ResizeForEnclosedGraphics();
        }

        void _children_ItemRemoved(object sender, GenericEventArgs<NMMapBranch> e)
        {
            e.Value.Parent = null;
            e.Value.Map = null;
            if (Map != null)
                Map.BeginUpdatingMapCanvas();
            try
            {
                if (Map != null)
                    Map.Branch_Removed(e.Value);
                OnBranchRemoved(e.Value);
                foreach(var g in e.Value.AllGraphics(true,true,true))
                {
                    OnInvalidateArea(g.DrawingBounds());
                }
                InvalidateBoundary(true);
                if (!IsUndoingOrRedoing)
                    LayoutEngine.BranchRemoved(this, e.Value);
                _childrenListChanged();
            }
            finally
            {
                if (Map != null)
                    Map.EndUpdatingMapCanvas();
            }
        }

        void _children_ItemAdding(object sender, UndoAbleList<NMMapBranch>.ItemAddEventArgs e)
        {
            if (e.Value.Map != null)
                throw new ArgumentException();
        }

        void _children_ItemAdded(object sender, GenericEventArgs<NMMapBranch> e)
        {
            e.Value.Parent = this;
            e.Value.Map = Map;
            OnBranchAdded(e.Value);
            if (IsLoading)
                return;
            if (Map != null)
                Map.BeginUpdatingMapCanvas();
            try
            {
                e.Value.ShowChildrenOutlineNumbers = ShowChildrenOutlineNumbers;

                if (Map != null)
                    Map.Branch_Added(e.Value);
                if (Map != null)
                {
                    Int32 childLevel = e.Value.GetMaximumBranchLevel();
                    if (Map.BranchHideLevel < childLevel)
                    {
                        Map.BranchHideLevel = childLevel;
                    }
                }

                for(NMMapBranch branch = this; branch != null; branch = branch.Parent)
                {
                    if(branch.ChildrenHidden)
                        branch.ChildrenHidden = false;
                }

                foreach (NMMapBranch child in e.Value.AllBranches(false)) // reposition enclosed graphics
                {
                    child.ResizeForSuffixImages();
                    child.ResizeForEnclosedGraphics();
                    child.RepositionOtherEnclosedGraphics();
                }
                ReSortChildrenByPositionRecursively(true); 

                _childrenListChanged();
                foreach (var g in e.Value.AllGraphics(true, true, true))
                {
                    OnInvalidateArea(g.DrawingBounds());
                }
                InvalidateBoundary(true);
            }
            finally
            {
                if (Map != null)
                    Map.EndUpdatingMapCanvas();
            }
        }

        void _children_ListChanged(object sender, EventArgs e)
        {
            if (Map != null)
                Map.BeginUpdatingMapCanvas();
            try
            {
                _childrenListChanged();
            }
            finally
            {
                if (Map != null)
                    Map.EndUpdatingMapCanvas();
            }
        }

        void _childrenListChanged()
        {
            RefreshOutlineNumbers();
            OnOutlineNeedsReload();
            if(Map != null && Map.AutomaticCheckboxes && Map.Root != null)
            {
                Map.Root.RefreshAutomaticCheckboxState();
            }

            ChildrenHidden = false;
        }

        void _branchNotes_ItemAdding(object sender, UndoAbleList<NMAttachedText>.ItemAddEventArgs e)
        {
            if(e.Value.Branch != null)
                throw new ArgumentException();
        }

        void _branchNotes_ItemRemoved(object sender, GenericEventArgs<NMAttachedText> e)
        {
            e.Value.Branch = null;
            if (!IsLoading && !IsUndoingOrRedoing)
                ResizeForSuffixImages();
        }

        void _branchNotes_ItemAdded(object sender, GenericEventArgs<NMAttachedText> e)
        {
            e.Value.Branch = this;
            if (!IsLoading && !IsUndoingOrRedoing)
                ResizeForSuffixImages();
        }

        void _attachedGraphics_ItemAdding(object sender, UndoAbleList<NMGraphic>.ItemAddEventArgs e)
        {
            if(e.Value.Branch != null)
                throw new ArgumentException();
        }

        void _attachedGraphics_ItemRemoved(object sender, GenericEventArgs<NMGraphic> e)
        {
            e.Value.Branch = null;
            e.Value.IsLinkedGraphics = false;
            OnInvalidateArea(e.Value.Bounds);
            if (Map != null)
                Map.Graphic_Removed(e.Value);
            OnGraphicRemoved(e.Value);
        }
    }
    
    
}
