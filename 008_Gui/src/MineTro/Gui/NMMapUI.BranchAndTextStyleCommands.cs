using System;
using System.Collections.Generic;

using MineTro.Data.Graphics;
using MineTro.Data;
using System.Windows.Input;
using MineTro.Wpf;
using MineTro.Utils;
using System.Windows.Media;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Linq;

namespace MineTro.GUI
{
    public partial class NMMapUI
        : IDisposable, IValueProvider<NMBackgroundSettings>, IUndoSource
    {
        #region Corner
        void command_SetCornerAmount_exec(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map == null)
                return;

            object prm = CommandTool.GetParameter(e);

            if (prm != null)
            {
                float corner = NumericConverter.ConvertTo<float>(prm);

                using (var g = UndoManager.BeginGroup(Map))
                {
                    foreach (var t in this.LogicalSelectedGraphics)
                    {
                        if (t.CanHaveCorner)
                        {
                            t.CornerAmount = corner;
                        }
                    }
                }
            }
        }
        List<NMGraphic> GetCornerCommandTargets(CornerStyle cs)
        {
            var tms = new List<NMGraphic>();

            foreach (var t in this.LogicalSelectedGraphics)
            {
                if (t.CanHaveCorner)
                {
                    switch (cs)
                    {
                        case CornerStyle.Square:
                        case CornerStyle.Rounded:
                        case CornerStyle.Chamfered:
                            {
                                tms.Add(t);
                            }
                            break;
                        default:
                            break;

                    }
                }
            }

            return tms;
        }

        void cmd_SetCornerStyle(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map == null)
                return;

            object prm = CommandTool.GetParameter(e);

            CornerStyle cs = CornerStyle.Square;

            if (prm is string)
            {
                cs = (CornerStyle)Enum.Parse(typeof(CornerStyle), (string)prm);
            }
            else if (prm is CornerStyle)
            {
                cs = (CornerStyle)prm;
            }
            else
            {
                return;
            }

            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in this.GetCornerCommandTargets(cs))
                {
                    t.CornerMode = cs;
                }
            }

        }

        void cmd_SetCornerStyle(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Map == null)
                return;

            object prm = CommandTool.GetParameter(e);

            CornerStyle cs = CornerStyle.Square;

            if (prm is string)
            {
                cs = (CornerStyle)Enum.Parse(typeof(CornerStyle), (string)prm);
            }
            else if (prm is CornerStyle)
            {
                cs = (CornerStyle)prm;
            }
            else
            {
                cs = CornerStyle.Square;
            }

            var l = this.GetCornerCommandTargets(cs);

            e.CanExecute = l.Count > 0;

            if (e.CanExecute)
            {
                CornerStyle value;
                bool same = CollectionHelper<NMGraphic>.AreAllSameValue(l, gr => gr.CornerMode, out value);

                if (!same)
                {
                    value = CornerStyle.Square;
                }

                CommandTool.SetIsChecked(e, same && value == cs && prm != null);
                CommandTool.SetValue(e, value);
                CommandTool.SetUndoSource(e, Map);
            }

        } 
        #endregion

        void SetNoFill(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map == null)
                return;

            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in this.LogicalSelectedGraphics)
                {
                    if (t.CanDrawFill())
                    {
                        t.DrawsFill = false;
                    }
                }
            }
        }

        void cmd_SetDefaultOutline(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map == null)
                return;

            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in this.LogicalSelectedGraphics)
                {
                    if (t.CanDrawStroke())
                    {
                        t.InheritsStroke = true;
                    }
                }
            }
        }

        void SetDefaultFill(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map == null)
                return;

            using (var __group = UndoManager.BeginGroup(Map))
            {

                foreach (var t in this.LogicalSelectedGraphics)
                {
                    if (t.CanDrawFill())
                    {
                        t.InheritsFill = true;
                    }
                }
            }

        }

        private void Delete(object sender, ExecutedRoutedEventArgs e)
        {
            this.DeleteSelectedGraphics();
        }

        private void Copy(object sender, ExecutedRoutedEventArgs e)
        {
            this.Copy();
        }

        private void Cut(object sender, ExecutedRoutedEventArgs e)
        {
            this.Cut();
        }

        private void SelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            GraphicsSelection.Select(Map.AllGraphics(true));
        }
        #region Select SubBranch/SyblingBranch
        private void SelectSubBranches(object sender, ExecutedRoutedEventArgs e)
        {
            SelectSubBranches();
        }

        private void SelectAllSubBranches(object sender, ExecutedRoutedEventArgs e)
        {
            SelectSubBranches(true);
        }

        private void SelectSiblings(object sender, ExecutedRoutedEventArgs e)
        {
            SelectSiblings();
        }
        private void SelectSubBranches()
        {
            SelectSubBranches(false);
        }
        private void SelectSubBranches(bool recursive)
        {
            GraphicsSelection.BeginSuspendChangedEvents();
            try
            {
                foreach (var b in this.SelectedBranches)
                {
                    var allb = recursive ? b.AllBranches() : b.Children;

                    foreach (var bb in allb)
                    {
                        GraphicsSelection.Select(bb.EnclosedTextArea);
                    }
                }
            }
            finally
            {
                GraphicsSelection.EndSuspendChangedEvents();
            }
        }
        #endregion

        NMTextArea GetEditingTextCandidate()
        {
            var sbr = this.SelectedBranches;
            return sbr.Length == 1 ? sbr[0].EnclosedTextArea : null;
        }

        #region Branch
        private void NewBranch(object sender, ExecutedRoutedEventArgs e)
        {
            using (var __group = UndoManager.BeginGroup(Map))
            {
                object prm = CommandTool.GetParameter(e);

                if (prm != null && prm is string)
                {
                    var gc = (MineTro.Data.GRAPHIC_CLASS)Enum.Parse(typeof(MineTro.Data.GRAPHIC_CLASS),
                        prm as string);

                    CreateChildrenOfTypeCustomBranchNameAndSelectNewBranches(gc);
                }
                else
                {
                    CreateDefaultChildrenAndSelectNewBranches();
                }

                EditingTextArea = GetEditingTextCandidate();
            }
        }
        private void NewBranch(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Map != null;

            if (e.CanExecute)
            {
                bool any;
                MineTro.Data.GRAPHIC_CLASS t;
                bool same = CollectionHelper<NMMapBranch>.AreAllSameValue(SelectedBranches,
                    br =>
                        true, out any,
                    br => br.GetDefaultChildrenType(), out t);

                if (!any)
                {
                    same = true;
                    t = Map.Root.GetDefaultChildrenType();
                }

                CommandTool.SetValue(e, same ? t : default(object));
                CommandTool.SetUndoSource(e, Map);
            }
        }

        private void NewSibling(object sender, ExecutedRoutedEventArgs e)
        {
            using (var __group = UndoManager.BeginGroup(Map))
            {
                object prm = CommandTool.GetParameter(e);

                if (prm != null && prm is string)
                {
                    var gc = (MineTro.Data.GRAPHIC_CLASS)Enum.Parse(typeof(MineTro.Data.GRAPHIC_CLASS),
                        prm as string);

                    CreateSiblingsOfTypeCustomBranchNameAndSelectNewBranches(gc);

                }
                else
                {
                    CreateDefaultSiblingsAndSelectNewBranches();
                }

                EditingTextArea = GetEditingTextCandidate();

            }
        }

        private void NewSibling(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Map != null;

            if (e.CanExecute)
            {
                bool any;
                MineTro.Data.GRAPHIC_CLASS t;
                bool same = CollectionHelper<NMMapBranch>.AreAllSameValue(SelectedBranches, br =>
                        true, out any, br => br.GetDefaultSiblingType(), out t);

                if (!any)
                {
                    same = true;
                    t = Map.Root.GetDefaultChildrenType();
                }

                CommandTool.SetValue(e, same ? t : default(object));
                CommandTool.SetUndoSource(e, Map);
            }
        }
        #endregion

        private void AttachGraphic(object sender, ExecutedRoutedEventArgs e)
        {
            using (var __group = UndoManager.BeginGroup(Map))
            {
                if (Map != null && !Map.ShowAttachedGraphics)
                {
                    Map.ShowAttachedGraphics = true;
                }

                object prm = CommandTool.GetParameter(e);

                if (prm != null && prm is string)
                {
                    var gc = (MineTro.Data.GRAPHIC_CLASS)Enum.Parse(typeof(MineTro.Data.GRAPHIC_CLASS),
                        prm as string);

                    CreateLinkedGraphic(gc);
                }
                else
                {
                    CreateLinkedGraphic(Map.Document.AttachedGraphicClassIdentifier);
                }
            }
        }

        private void AttachGraphic(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteWhenGraphicSelected(sender, e);

            if (e.CanExecute)
            {
                CommandTool.SetValue(e, Map.Document.AttachedGraphicClassIdentifier);
                CommandTool.SetUndoSource(e, Map);
            }
        }

        private void NewBoundary(object sender, ExecutedRoutedEventArgs e)
        {
            using (var __group = UndoManager.BeginGroup(Map))
            {

                if (Map != null && !Map.ShowBoundaries)
                {
                    Map.ShowBoundaries = true;
                }

                foreach (var b in this.SelectedBranches)
                {
                    b.HasBoundary = true;
                }
            }
        }

        private void ToggleBold(object sender, ExecutedRoutedEventArgs e)
        {
            using (var __group = UndoManager.BeginGroup(Map))
            {

                foreach (var t in AllSelectedTextArea)
                {
                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;
                        ta.Text.ToggleBold();
                    }
                }
            }
        }

        private void ToggleBold(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanTweakText();

            if (e.CanExecute)
            {
                bool b;
                AllTextSame(ta => ta.Text.Bold, out b);
                CommandTool.SetIsChecked(e, b);
            }
        }

        bool AllTextSame<T>(Converter<NMTextArea, T> get, out T attr)
        {
            return AllTextSame<T>(get,
                (t0, t1) => object.Equals(t0, t1) ? 0 : 1, out attr);

        }

        bool AllTextSame<T>(Converter<NMTextArea, T> get, Comparison<T> cmp, out T attr)
        {
            attr = default(T);

            bool? s = null;

            foreach (var t in AllSelectedTextArea)
            {
                if (t is NMTextArea)
                {
                    var ta = t as NMTextArea;
                    if (s == null)
                    {
                        attr = get(ta);
                        s = true;
                    }
                    else
                    {
                        s = s.Value && cmp(attr, get(ta)) == 0;
                    }
                }
            }

            return s == null || s.Value;

        }

        private void ToggleItalic(object sender, ExecutedRoutedEventArgs e)
        {
            using (var ___group = UndoManager.BeginGroup(Map))
            {
                foreach (var t in AllSelectedTextArea)
                {
                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;
                        ta.Text.ToggleItalic();
                    }
                }
            }
        }

        private void ToggleItalic(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanTweakText();

            if (e.CanExecute)
            {
                bool b;
                AllTextSame(ta => ta.Text.Italic, out b);
                CommandTool.SetIsChecked(e, b);
            }
        }

        private void ToggleUnderline(object sender, ExecutedRoutedEventArgs e)
        {
            using (var __group = UndoManager.BeginGroup(Map))
            {

                foreach (var t in AllSelectedTextArea)
                {
                    byte type;

                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;
                        var _p = CommandTool.GetParameter(e);

                        if (_p is string && byte.TryParse(_p as string, out type))
                        {
                            ta.Text.Underline = type;
                        }
                        else
                        {
                            ta.Text.ToggleUnderline();
                        }
                    }
                }
            }
        }

        private void ToggleUnderline(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteTweakText(sender, e);

            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);

                var _p = CommandTool.GetParameter(e);

                byte typeParam;

                if (_p is string && byte.TryParse(_p as string, out typeParam))
                {
                    byte type;

                    bool same = AllTextSame((ta) => ta.Text.Underline, out type);

                    CommandTool.SetIsChecked(e, same && typeParam == type);
                }
            }
        }

        private void SetUnderlineColor(object sender, ExecutedRoutedEventArgs e)
        {
            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in AllSelectedTextArea)
                {
                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;

                        var _p = CommandTool.GetParameter(e);

                        if (_p is Color)
                        {
                            var c = (Color)_p;

                            ta.Text.UnderlineColor = System.Drawing.Color.FromArgb(
                                c.A, c.R, c.G, c.B);
                        }

                    }
                }
            }
        }

        private void SetTextColor(object sender, ExecutedRoutedEventArgs e)
        {
            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in AllSelectedTextArea)
                {
                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;

                        var _p = CommandTool.GetParameter(e);

                        if (_p is Color)
                        {
                            var c = (Color)_p;

                            ta.Text.TextColor = System.Drawing.Color.FromArgb(
                                c.A, c.R, c.G, c.B);
                        }

                    }
                }
            }
        }
        //SetStrikethroughColor
        private void SetStrikethroughColor(object sender, ExecutedRoutedEventArgs e)
        {
            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in AllSelectedTextArea)
                {
                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;

                        var _p = CommandTool.GetParameter(e);

                        if (_p is Color)
                        {
                            var c = (Color)_p;

                            ta.Text.StrikethroughColor = System.Drawing.Color.FromArgb(
                                c.A, c.R, c.G, c.B);
                        }

                    }
                }
            }

        }

        private void ToggleStrikeout(object sender, ExecutedRoutedEventArgs e)
        {
            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in AllSelectedTextArea)
                {
                    byte type;

                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;
                        var _p = CommandTool.GetParameter(e);

                        if (_p is string && byte.TryParse((string)_p, out type))
                        {
                            ta.Text.Strikeout = type;
                        }
                        else
                        {
                            ta.Text.ToggleStrikeout();
                        }
                    }
                }
            }
        }

        private void ToggleStrikeout(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteTweakText(sender, e);

            if (e.CanExecute)
            {
                byte typeParam;

                var _p = CommandTool.GetParameter(e);

                if (_p is string && byte.TryParse((string)_p, out typeParam))
                {
                    byte type;

                    bool same = AllTextSame((ta) => ta.Text.Strikeout, out type);
                    CommandTool.SetValue(e, same ? type : default(int));

                    CommandTool.SetIsChecked(e, same && type == typeParam);

                    CommandTool.SetUndoSource(e, Map);
                }
            }
        }

        private void AlignLeft(object sender, ExecutedRoutedEventArgs e)
        {
            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in AllSelectedTextArea)
                {
                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;
                        ta.Text.SetTextAlignmentLeft();
                    }
                }
            }
        }

        private void AlignLeft(object sender, CanExecuteRoutedEventArgs e)
        {
            bool any;
            bool val;

            bool same = CollectionHelper<NMGraphic>.AreAllSameValue(AllSelectedTextArea, (gr) => gr is NMTextArea,
                out any,
                gr => ((NMTextArea)gr).Text.IsLeftTextAligment,
                out val);

            e.CanExecute = any;

            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetIsChecked(e, same && val);
            }

        }

        private void AlignCenter(object sender, ExecutedRoutedEventArgs e)
        {
            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in AllSelectedTextArea)
                {
                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;
                        ta.Text.SetTextAlignmentCenter();
                    }
                }
            }
        }

        private void AlignCenter(object sender, CanExecuteRoutedEventArgs e)
        {
            bool any;
            bool val;

            bool same = CollectionHelper<NMGraphic>.AreAllSameValue(AllSelectedTextArea, (gr) => gr is NMTextArea,
                out any,
                gr => ((NMTextArea)gr).Text.IsCenterTextAligment,
                out val);

            e.CanExecute = any;

            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetIsChecked(e, same && val);
            }

        }

        private void AlignRight(object sender, ExecutedRoutedEventArgs e)
        {
            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in AllSelectedTextArea)
                {
                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;
                        ta.Text.SetTextAlignmentRight();
                    }
                }
            }
        }

        private void AlignRight(object sender, CanExecuteRoutedEventArgs e)
        {
            bool any;
            bool val;

            bool same = CollectionHelper<NMGraphic>.AreAllSameValue(AllSelectedTextArea, (gr) => gr is NMTextArea,
                out any,
                gr => ((NMTextArea)gr).Text.IsRightTextAligment,
                out val);

            e.CanExecute = any;

            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetIsChecked(e, same && val);
            }

        }
        private void SetWritingDirectionLTR(object sender, ExecutedRoutedEventArgs e)
        {
            using (var g = UndoManager.BeginGroup(Map))
            {
                foreach (var t in AllSelectedTextArea)
                {
                    if (t is NMTextArea)
                    {
                        var ta = t as NMTextArea;
                        ta.Text.BidiLevel = NScribe.BidiLevel.LeftToRight;
                    }
                }
            }
        }
    }
}
