using System;
using System.Windows.Input;
using MineTro.Utils;
using MineTro.Wpf;
using MineTro.Data;
using MineTro.Data.Graphics;
using CheckState = System.Windows.Forms.CheckState;

namespace MineTro.GUI
{
    public partial class NMMapUI : IDisposable, IUndoSource, MineTro.Utils.IValueProvider<NMBackgroundSettings>
    {
        private void ToggleCheckBoxForDescendants(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManagerGroup undo = UndoManager.BeginGroup(Map))
            {
                if (Map != null && !Map.ShowCheckboxes) //enforce that checkboxes must be visible.
                    Map.ShowCheckboxes = true;
                object param = Wpf.CommandTool.GetParameter(e);
                if (param is string)
                {
                    bool toggle;
                    if (bool.TryParse(param as string, out toggle))
                    {
                        foreach (NMMapBranch br in SelectedBranches)
                        {
                            foreach (NMMapBranch descendant in br.AllBranches())
                            {
                                descendant.ShowCheckBox = toggle;
                            }
                        }
                    }
                }
                else
                {
                    foreach (NMMapBranch br in SelectedBranches)
                    {
                        foreach (NMMapBranch descendant in br.AllBranches())
                        {
                            descendant.ShowCheckBox = !descendant.ShowCheckBox;
                        }
                    }
                }
            }
        }


        private void command_ToggleCheckBox_exec(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManagerGroup undo = UndoManager.BeginGroup(Map))
            {
                if (Map != null && !Map.ShowCheckboxes) //enforce that checkboxes must be visible.
                    Map.ShowCheckboxes = true;
                object param = Wpf.CommandTool.GetParameter(e);
                if (param is string)
                {
                    bool toggle;
                    if (bool.TryParse(param as string, out toggle))
                    {
                        foreach (NMMapBranch br in SelectedBranches)
                        {
                            br.ShowCheckBox = toggle;
                        }
                    }
                }
                else
                {
                    foreach (NMMapBranch br in SelectedBranches)
                    {
                        br.ShowCheckBox = !br.ShowCheckBox;
                    }
                }
            }
        }

        private void command_ToggleCheckBox_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedBranches.Length > 0;
            bool b;
            if (CollectionHelper<NMMapBranch>.AreAllSameValue(SelectedBranches, br => br.ShowCheckBox, out b))
            {
                CommandTool.SetIsChecked(e, b);
            }
        }

        private void ToggleCheckBoxValue(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManagerGroup undo = UndoManager.BeginGroup(Map))
            {
                if (Map != null && !Map.ShowCheckboxes)
                    Map.ShowCheckboxes = true;
                object param = Wpf.CommandTool.GetParameter(e);
                if (param is string)
                {
                    CheckState st = (CheckState)Enum.Parse(typeof(CheckState), param as string);
                    foreach (NMMapBranch br in SelectedBranches)
                    {
                        if (!br.ShowCheckBox)
                            br.ShowCheckBox = true;
                        br.CheckBoxState = st;
                    }
                }
                else
                {
                    foreach (NMMapBranch br in SelectedBranches)
                    {
                        if (!br.ShowCheckBox)
                            br.ShowCheckBox = true;
                        br.CheckBoxState = EnumHelper<CheckState>.NextValue(br.CheckBoxState);
                    }
                }
            }
        }

        private void command_ToggleAutomaticCheckBoxes_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !ReferenceEquals(Map, null);
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, Map.AutomaticCheckboxes);
        }

        private void command_ToggleAutomaticCheckBoxes_exec(object sender, ExecutedRoutedEventArgs e)
        {
            Map.AutomaticCheckboxes = !Map.AutomaticCheckboxes;
        }

        private void ToggleLinkLinesVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            if(Map != null)
            {
                Map.ShowLinkLines = !Map.ShowLinkLines;
            }
        }

        private void ToggleLinkLinesVisibility(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Map != null;
            if(e.CanExecute)
            {
                CommandTool.SetValue(e, Map.ShowLinkLines);
                CommandTool.SetIsChecked(e, Map.ShowLinkLines);
                CommandTool.SetUndoSource(e, Map);
            }
        }

        private void ToggleAttachedGraphicsVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map != null)
            {
                Map.ShowAttachedGraphics = ! Map.ShowAttachedGraphics;
            }
        }

        private void ToggleAttachedGraphicsVisibility(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Map != null;
            if (e.CanExecute)
            {
                CommandTool.SetValue(e, Map.ShowAttachedGraphics);
                CommandTool.SetIsChecked(e, Map.ShowAttachedGraphics);
                CommandTool.SetUndoSource(e, Map);
            }
        }

        private void ChangeBranchType(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManagerGroup undo = UndoManager.BeginGroup(Map))
            {
                GraphicsSelection.BeginSuspendChangedEvents();
                try
                {
                    object param = Wpf.CommandTool.GetParameter(e);
                    if (param is string)
                    {
                        MineTro.Data.GRAPHIC_CLASS cl = (MineTro.Data.GRAPHIC_CLASS) Enum.Parse(typeof (MineTro.Data.GRAPHIC_CLASS), param as string);
                        foreach (NMMapBranch br in SelectedBranches)
                        {
                            br.BranchType = cl;
                        }
                    }
                    else
                    {
                        foreach (NMMapBranch br in SelectedBranches)
                        {
                            br.BranchType = EnumHelper<MineTro.Data.GRAPHIC_CLASS>.NextValueInSet(br.BranchType,
                                                                                     MineTro.Data.GRAPHIC_CLASS.LINE,
                                                                                     MineTro.Data.GRAPHIC_CLASS.RECTANGLE,
                                                                                     MineTro.Data.GRAPHIC_CLASS.OVAL,
                                                                                     MineTro.Data.GRAPHIC_CLASS.FLEXIBRANCH);
                        }
                    }
                }
                finally
                {
                    GraphicsSelection.EndSuspendChangedEvents();
                }
            }
        }

        private void ChangeBranchType(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasBranchSelection;
            if (e.CanExecute)
            {
                // If this property has a parameter, act as a radio button:
                object param = Wpf.CommandTool.GetParameter(e);
                if (param is string)
                {
                    CommandTool.SetUndoSource(e, Map);
                    MineTro.Data.GRAPHIC_CLASS cl = (MineTro.Data.GRAPHIC_CLASS)Enum.Parse(typeof(MineTro.Data.GRAPHIC_CLASS), (string)param);
                    MineTro.Data.GRAPHIC_CLASS b;
                    bool newVal = CollectionHelper<NMMapBranch>.AreAllSameValue(SelectedBranches, br => br.BranchType, out b);
                    CommandTool.SetIsChecked(e, newVal && cl == b);
                }
            }
        }

        private void ChangeLayoutMode(object sender, ExecutedRoutedEventArgs e)
        {
            object param = Wpf.CommandTool.GetParameter(e);
            if (param is string)
            {
                LayoutAssistanceMode value = (LayoutAssistanceMode) Enum.Parse(typeof(LayoutAssistanceMode), param as string);
                (Map as NMMapBase).LayoutAssistanceMode = value;
            }
            else
            {
                (Map as NMMapBase).LayoutAssistanceMode = EnumHelper<LayoutAssistanceMode>.NextValue((Map as NMMapBase).LayoutAssistanceMode);
            }
        }

        private void ChangeLayoutMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Map != null;
            if (e.CanExecute)
            {
                CommandTool.SetValue(e, (Map as NMMapBase).LayoutAssistanceMode + "");
                CommandTool.SetUndoSource(e, Map);
                // If this property has a parameter, act as a radio button:
                object param = Wpf.CommandTool.GetParameter(e);
                if (param is string)
                {
                    LayoutAssistanceMode value = (LayoutAssistanceMode)Enum.Parse(typeof(LayoutAssistanceMode), (string)param);
                    CommandTool.SetIsChecked(e, value == (Map as NMMapBase).LayoutAssistanceMode);
                }
            }
        }

        /// <summary>
        /// Select all branches with children and no hidden children
        /// </summary>
        private NMMapBranch[] GetAllSelectedBranchesValidForOutlineNumberingOperations()
        {
            return Array.FindAll(SelectedBranches,
                                                        br => br.Children.Count > 0 && !br.ChildrenHidden);
        }

        private void command_ToggleOutlineNumbering_can(object sender, CanExecuteRoutedEventArgs e)
        {
            NMMapBranch[] validBranches = GetAllSelectedBranchesValidForOutlineNumberingOperations();
            e.CanExecute = validBranches != null && validBranches.Length > 0;
            if (e.CanExecute)
            {
                bool b;
                if (CollectionHelper<NMMapBranch>.AreAllSameValue(validBranches, br => br.ShowChildrenOutlineNumbers, out b))
                {
                    CommandTool.SetIsChecked(e, b);
                }
            }
        }

        private void command_ToggleOutlineNumbering_exec(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManagerGroup undo = UndoManager.BeginGroup(Map))
            {
                if (HasBranchSelection)
                {
                    bool wasModified = false;
                    foreach (NMMapBranch br in SelectedBranches)
                    {
                        if (br.Children.Count > 0 && !br.ChildrenHidden)
                        {
                            br.ShowChildrenOutlineNumbers = !br.ShowChildrenOutlineNumbers;
                            foreach (NMMapBranch childBranch in br.AllBranches())
                            {
                                childBranch.ShowChildrenOutlineNumbers = br.ShowChildrenOutlineNumbers;
                            }
                            wasModified = true;
                        }
                    }
                    if (wasModified)
                    {
                        if (!((NMMapBase) (Map)).DisplayingOutlineNumbers)
                        {
                            ((NMMapBase) (Map)).DisplayingOutlineNumbers = true;
                        }
                    }
                }
            }
        }

        private void command_ToggleOutlineNumbersVisibility_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Map != null;
            if (e.CanExecute)
            {
                CommandTool.SetIsChecked(e, ((NMMapBase) (Map)).DisplayingOutlineNumbers);
            }
        }

        private void command_ToggleOutlineNumbersVisibility_exec(object sender, ExecutedRoutedEventArgs e)
        {
            ((NMMapBase) (Map)).DisplayingOutlineNumbers = !((NMMapBase) (Map)).DisplayingOutlineNumbers;
        }

        private void command_OutlineOrderingNumberOrder_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object param = Wpf.CommandTool.GetParameter(e);
            if (param is string)
            {
                BranchOrderingMode value = (BranchOrderingMode)Enum.Parse(typeof(BranchOrderingMode), param as string);
                (Map as NMMapBase).BranchOrderingMode = value;
            }
            else
            {
                (Map as NMMapBase).BranchOrderingMode = EnumHelper<BranchOrderingMode>.NextValue((Map as NMMapBase).BranchOrderingMode);
            }
        }

        private void command_ResetChildrenOutlineNumbering_execute(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManagerGroup undo = UndoManager.BeginGroup(Map))
            {
                foreach (NMMapBranch br in SelectedBranches)
                {
                    if (br.ShowChildrenOutlineNumbers && br.Children.Count > 0)
                    {
                        br.ResetChildrenOutlineNumbers = !br.ResetChildrenOutlineNumbers;
                    }
                }
            }
        }

        private void LayoutSelection(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManagerGroup undo = UndoManager.BeginGroup(Map))
            {
                foreach (NMMapBranch br in SelectedBranches)
                {
                    br.LayoutEngine.TightLayout(br);
                }
            }
        }

        private void ToggleBoundary(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManagerGroup undo = UndoManager.BeginGroup(Map))
            {
                foreach (NMMapBranch br in SelectedBranches)
                {
                    br.HasBoundary = !br.HasBoundary;
                }
            }
        }

        private void ToggleBoundaryVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map != null)
            {
                Map.ShowBoundaries = !Map.ShowBoundaries;
            }
        }

        private void ToggleBoundaryVisibility(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Map != null;
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetValue(e, Map.ShowBoundaries);
                CommandTool.SetIsChecked(e, Map.ShowBoundaries);
            }
        }

        private void cmd_BoundaryMargin(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Map == null)
            {
                return;
            }
            float f;
            bool b;
            bool enabled = CollectionHelper<NMGraphic>.AreAllSameValue(SelectedGraphics, gr => gr is NMBoundary, out b,
                gr => ((NMBoundary) gr).Margin, (f1, f2) => Math.Abs(f1 - f2) < 0.5 ? 0 : 1, out f);
            e.CanExecute = b;
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, Map);
                CommandTool.SetMinMax(e, 0,50);
                CommandTool.SetValue(e, enabled ? f : 0f);
            }
        }

        private void cmd_BoundaryMargin(object sender, ExecutedRoutedEventArgs e)
        {
            if (Map == null)
            {
                return;
            }
            object param = Wpf.CommandTool.GetParameter(e);
            if (!(param is IConvertible))
            {
                return;
            }
            float f = NumericConverter.ConvertTo<float>(param);
            using (UndoManagerGroup undo = UndoManager.BeginGroup(Map))
            {
                foreach (NMGraphic gr in SelectedGraphics)
                {
                    if (gr is NMBoundary)
                    {
                        ((NMBoundary)gr).Margin = f;
                    }
                }
            }
        }

        NMBackgroundSettings MineTro.Utils.IValueProvider<NMBackgroundSettings>.Value
        {
            get { return Map != null ? Map.BackgroundSettings : null; }
        }

        private delegate void Action2<T1, T2>(T1 t1, T2 t2);
    }
}
