/*
 * Decides whether a map graphic draws a selection shadow or an ordinary shadow, judged by its role
 * in its branch; nothing is changed.
 */
using System;

namespace MineTro.Data
{
    public sealed class NMMapUtilities
    {
        /// <summary>
        /// True only for a selected branch's main, attached or connection graphic, or for its
        /// enclosed text area when the main graphic allows text selection.
        /// </summary>
        public static bool ShouldGraphicDrawSelectionShadow(NMGraphic _g, bool isBranchSelected)
        {
            if (_g == null)return false;
            NMMapBranch branch = _g.Branch;
            if (branch == null) return false;
            NMMap map = branch.Map;
            if (isBranchSelected)     
            {
                if (_g == branch.MainGraphic ||
                     branch.AttachedGraphics.Contains(_g) ||
                    _g == branch.ConnectionGraphic)
                {
                    return true;
                }else
                    if(_g == branch.EnclosedTextArea && branch.MainGraphic.CanTextBeSelected())
                { 
                    return true;
                }
            }
            return false;
        }

        public static bool cls_ShouldGraphicDrawShadows(NMGraphic _g)
        {
            if (_g == null) return false;
            NMMapBranch branch = _g.Branch;
            // Without a branch or map, the graphic's own flag decides; otherwise the flag, the
            // map's ShowShadows and the graphic's role must all agree, and an inherited shadow
            // must exist.
            if (branch == null) return _g.DrawsShadow;
            NMMap map = branch.Map;
            if (map == null) return _g.DrawsShadow;
            if (!_g.DrawsShadow) return false;
            if (!map.ShowShadows) return false;
            return ((_g == branch.MainGraphic)    ||
                    (_g.IsLinkedGraphics)         ||
                    (_g == branch.ConnectionGraphic) ||
                    ((branch.MainGraphic.TextPosition == TEXT_POSITION.INSIDE) && (_g == branch.EnclosedImage))) &&
                    (_g.InheritedShadow() != null);
        }
    }
}
