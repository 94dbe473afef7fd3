namespace MineTro.GUI
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using MineTro.Data;
    using MineTro.Data.Graphics;
    using MineTro.Data.Styles;
    using MineTro.Utils;
    using MineTro.Wpf;

    public partial class NMMapUI : IDisposable, IUndoSource, IValueProvider<NMBackgroundSettings>
    {
        private void command_SetOutlineFormat_can(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.HasBranchSelection;
            if (e.Parameter is CommandCanExecuteParameter)
            {
                CommandCanExecuteParameter parameter = e.Parameter as CommandCanExecuteParameter;
                foreach (MineTro.Data.NMMapBranch branch in this.SelectedBranches)
                {
                    if (branch.IsRoot)
                    {
                        parameter.ReturnValue = branch.Map.OutlineFormatSettings.ToArray();
                        continue;
                    }
                    parameter.ReturnValue = branch.ChildrenOutlineNumberFormatOverride.ToArray();
                }
            }
        }

        private void command_SetOutlineFormat_exec(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);
            if (parameter is MineTro.Data.OutlineFormat[])
            {
                using (MineTro.Utils.UndoManagerGroup undoGroup = MineTro.Utils.UndoManager.BeginGroup(this))
                {
                    MineTro.Data.OutlineFormat[] seed = parameter as MineTro.Data.OutlineFormat[];
                    foreach (MineTro.Data.NMMapBranch branch in this.SelectedBranches)
                    {
                        if (branch.IsRoot)
                        {
                            branch.Map.OutlineFormatSettings.Clear();
                            branch.Map.OutlineFormatSettings.AddRange(seed);
                        }
                        else
                        {
                            branch.ChildrenOutlineNumberFormatOverride.Clear();
                            branch.ChildrenOutlineNumberFormatOverride.AddRange(seed);
                        }
                    }
                }
            }
        }

        private void command_ChildrenOutlineNumbersTopDown_exec(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);
            if (parameter is bool)
            {
                this.Map.ChildOutlineNumberingTopDown = (bool)parameter;
            }
        }

        private void command_ChildrenOutlineNumbersTopDown_can(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Map != null;
            if (e.CanExecute)
            {
                CommandTool.SetIsChecked(e, this.Map.ChildOutlineNumberingTopDown);
            }
        }

        private void command_SetBranchTextRelativePosition(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);
            if (!(parameter is string))
            {
                return;
            }

            MineTro.Data.TextRelativePosition pos = (MineTro.Data.TextRelativePosition)Enum.Parse(typeof(MineTro.Data.TextRelativePosition), (string)parameter);           
            bool? modeSame = null;
            MineTro.Data.TextRelativePosition modeVal = MineTro.Data.TextRelativePosition.Centered;
            foreach (MineTro.Data.NMMapBranch branch in this.SelectedBranches)
            {
                if ((branch.MainGraphic.TextPosition != MineTro.Data.TEXT_POSITION.ON_TOP) || branch.EnclosedImage != null)
                {
                    if (modeSame == null)
                    {
                        modeSame = true;
                        modeVal = branch.TextRelativePosition;
                    }
                    else if (modeSame.Value)
                    {
                        modeSame = branch.TextRelativePosition == modeVal;
                    }
                }
            }
            e.CanExecute = modeSame != null;
            if (e.CanExecute)
            {
                CommandTool.SetValue(e, modeSame.Value ? modeVal.ToString() : "");
                CommandTool.SetIsChecked(e, modeSame.Value && modeVal == pos);
                CommandTool.SetUndoSource(e, this.Map);
            }
        }

        private void command_SetBranchTextRelativePosition(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);
            if (!(parameter is string))
            {
                return;
            }

            MineTro.Data.TextRelativePosition pos = (MineTro.Data.TextRelativePosition)Enum.Parse(typeof(MineTro.Data.TextRelativePosition), (string)parameter);
            using (MineTro.Utils.UndoManagerGroup undoGroup = this.UndoManager.BeginGroup())
            {
                foreach (MineTro.Data.NMMapBranch branch in this.SelectedBranches)
                {
                    branch.TextRelativePosition = pos;
                }
            }
        }

        private void command_SetTextWidthConstrained(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            MineTro.Data.NMMapBranch[] selectedBranches = this.SelectedBranches;
            e.CanExecute = selectedBranches.Length > 0;
            if (e.CanExecute)
            {
                bool value;
                bool allSame = CollectionHelper<MineTro.Data.NMMapBranch>.AreAllSameValue<bool>(selectedBranches, delegate (MineTro.Data.NMMapBranch br)
                {
                    return br.TextMaxWidthSet;
                }, out value);
                CommandTool.SetUndoSource(e, this.Map);
                CommandTool.SetValue(e, allSame ? new bool?(value) : null);
                if (allSame)
                {
                    CommandTool.SetIsChecked(e, value);
                }
            }
        }

        private void command_SetTextWidthConstrained(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            bool parameter = false;
            object commandParameter = CommandTool.GetParameter(e);
            if (commandParameter is bool)
            {
                parameter = (bool)commandParameter;
            }
            else
            {
                if (!(commandParameter is bool?))
                {
                    return;
                }
                bool? nullable = commandParameter as bool?;
                if (!nullable.HasValue)
                {
                    return;
                }
                parameter = ((bool?)commandParameter).Value;
            }
            using (MineTro.Utils.UndoManagerGroup undoGroup = MineTro.Utils.UndoManager.BeginGroup(this.Map))
            {
                foreach (MineTro.Data.NMMapBranch branch in this.SelectedBranches)
                {
                    branch.TextMaxWidthSet = parameter;
                }
            }
        }

        private void command_SetConstrainedTextMaxWidth(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            float maxWidth;
            bool value;
            bool allSame = CollectionHelper<MineTro.Data.NMMapBranch>.AreAllSameValue<float>(this.SelectedBranches, (MineTro.Data.NMMapBranch br) => br.TextMaxWidthSet, out value, (MineTro.Data.NMMapBranch br) => br.TextMaxWidthSet ? br.TextMaxWidth : -1f, (float c1, float c2) => Math.Abs(c1 - c2) < 0.2 ? 0 : 1, out maxWidth);
            e.CanExecute = value;
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, this.Map);
                CommandTool.SetMinMax(e, 20d, 300d);
                CommandTool.SetValue(e, allSame ? maxWidth : 300f);
            }
        }

        private void command_SetConstrainedTextMaxWidth(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            object parameter = CommandTool.GetParameter(e);
            float val;
            if (parameter is IConvertible)
            {
                val = NumericConverter.ConvertTo<float>(parameter);
            }
            else
            {
                return;
            }
            using (MineTro.Utils.UndoManagerGroup undoGroup = MineTro.Utils.UndoManager.BeginGroup(this.Map))
            {
                foreach (MineTro.Data.NMMapBranch branch in this.SelectedBranches)
                {
                    if (branch.TextMaxWidthSet)
                    {
                        branch.TextMaxWidth = val;
                    }
                }
            }
        }

        private void CanExecuteWhenBranchSelection(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.HasBranchSelection;
        }

        private void CanExecuteWhenBranchSelectionExcludingRoot(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.HasBranchSelection && ((this.SelectedBranches.Length > 1) || !this.SelectedBranches[0].IsRoot);
        }

        private void CanExecuteWhenNoSelectionOrRootOnly(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.HasBranchSelection || ((this.HasBranchSelection && (this.SelectedBranches.Length == 1)) && this.SelectedBranches[0].IsRoot);
        }

        private void CanExecuteWhenGraphicSelected(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.HasGraphicSelection;
        }

        private void CanExecuteTweakText(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanTweakText();
        }

        private bool CanTweakText()
        {
            bool canTweak = false;
            if (!this.IsEditing)
            {
                if (this.HasGraphicSelection)
                {
                    MineTro.Data.NMGraphic item = Array.Find<MineTro.Data.NMGraphic>(this.AllSelectedTextArea, (MineTro.Data.NMGraphic gr) => gr.IsBranchMainGraphic || gr.HasText);
                    canTweak = item != null;
                }
                else
                {
                    canTweak = false;
                }
            }
            return canTweak;
        }

        private void CanSetTextColor(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is CommandCanExecuteParameter)
            {
                CommandCanExecuteParameter parameter = e.Parameter as CommandCanExecuteParameter;
                System.Windows.Media.Color color;
                
                e.CanExecute = this.CanTweakTextColor((MineTro.Data.NMGraphic gr) => ((MineTro.Data.Graphics.NMTextArea)gr).Text.TextColor, out color);
                parameter.ReturnValue = color;
            }
            else
            {
                e.CanExecute = this.CanTweakText();
            }
        }

        private void CanSetUnderlineColor(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is CommandCanExecuteParameter)
            {
                CommandCanExecuteParameter parameter = e.Parameter as CommandCanExecuteParameter;
                System.Windows.Media.Color color;
                e.CanExecute = this.CanTweakTextColor((MineTro.Data.NMGraphic gr) => ((MineTro.Data.Graphics.NMTextArea)gr).Text.UnderlineColor, out color);
                parameter.ReturnValue = color;
            }
            else
            {
                e.CanExecute = this.CanTweakText();
            }
        }

        private void CanSetStrikethroughColor(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is CommandCanExecuteParameter)
            {
                CommandCanExecuteParameter parameter = e.Parameter as CommandCanExecuteParameter;
                System.Windows.Media.Color color;
                e.CanExecute = this.CanTweakTextColor((MineTro.Data.NMGraphic gr) => ((MineTro.Data.Graphics.NMTextArea)gr).Text.StrikethroughColor, out color);
                parameter.ReturnValue = color;
            }
            else
            {
                e.CanExecute = this.CanTweakText();
            }
        }

        private bool CanTweakTextColor(System.Converter<MineTro.Data.NMGraphic, System.Drawing.Color> getValue, out System.Windows.Media.Color color)
        {
            bool canTweak = this.CanTweakText();
            color = System.Windows.Media.Colors.Black;
            if (canTweak)
            {
                MineTro.Data.NMGraphic[] graphicArray = Array.FindAll<MineTro.Data.NMGraphic>(this.AllSelectedTextArea, gr => gr is MineTro.Data.Graphics.NMTextArea);
                System.Drawing.Color color2;
                if (CollectionHelper<MineTro.Data.NMGraphic>.AreAllSameValue<System.Drawing.Color>(graphicArray, getValue.Invoke, out color2) && !color2.IsEmpty)
                {
                    color = MineTro.Utils.Drawing.ColorHelper.ToColor(color2);
                }
            }
            return canTweak;
        }

        private void CanEditOutline(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            MineTro.Data.NMGraphic item = Array.Find<MineTro.Data.NMGraphic>(LogicalSelectedGraphics, gr => gr.CanDrawStroke());
            e.CanExecute = item != null;
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, this.Map);
            }
        }

        private void CanEditFill(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (!this.HasBranchSelection)
            {
                MineTro.Data.NMGraphic item = Array.Find<MineTro.Data.NMGraphic>(this.LogicalSelectedGraphics, gr => gr.CanDrawFill());
                e.CanExecute = item != null;
            }
            else
            {
                e.CanExecute = true;
            }
            CommandTool.SetUndoSource(e, this.Map);
        }

        private void CanSetPicture(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (!this.HasBranchSelection)
            {
                MineTro.Data.NMGraphic item = Array.Find<MineTro.Data.NMGraphic>(this.LogicalSelectedGraphics, gr => gr.CanHavePicture);
                e.CanExecute = item != null;
            }
            else
            {
                e.CanExecute = true;
            }
        }

        private void CanAdjustZOrder(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            MineTro.Data.NMGraphic item = Array.Find<MineTro.Data.NMGraphic>(this.LogicalSelectedGraphics, gr => gr.CanAdjustZOrder);
            e.CanExecute = item != null;
        }

        private void CanEditOutlineNumbering(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            MineTro.Data.NMMapBranch item = Array.Find<MineTro.Data.NMMapBranch>(this.SelectedBranches, br => br.Children.Count > 0 && !br.ChildrenHidden);
            e.CanExecute = item != null;
        }

        private void command_ResetChildrenOutlineNumbering_can(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            MineTro.Data.NMMapBranch[] branchArray = this.GetAllSelectedBranchesValidForOutlineNumberingOperations();
            e.CanExecute = ((branchArray != null) && (branchArray.Length == 1)) && !branchArray[0].IsRoot;
            if ((branchArray != null) && (branchArray.Length > 1))
            {
                e.CanExecute = true;
            }
            if (e.CanExecute)
            {
                bool value;
                if (CollectionHelper<MineTro.Data.NMMapBranch>.AreAllSameValue<bool>(branchArray, br => br.ResetChildrenOutlineNumbers, out value))
                {
                    CommandTool.SetIsChecked(e, value);
                }
            }
        }

        private void command_OutlineOrderingNumberOrder_can(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            e.CanExecute = this.Map.DisplayingOutlineNumbers && (this.Map.Root.Children.Count > 0);
            object parameter = CommandTool.GetParameter(e);
            if (parameter != null)
            {
                BranchOrderingMode mode = MineTro.Utils.Converter.ToValue<BranchOrderingMode>(parameter);
                CommandTool.SetIsChecked(e, this.Map.BranchOrderingMode == mode);
            }
        }

        private void CanExport(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private IEnumerable<object> AllLogicalSelectedObjectsIncludingMap
        {
            get
            {
                foreach (object graphic in this.LogicalSelectedGraphics)
                {
                    yield return graphic;
                }
                yield return this.Map;
            }
        }

        private void CanApplyStyle(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            IApplyable parameter = e.Parameter as IApplyable;
            if (e.Parameter is CommandCanExecuteParameter)
            {
                CommandCanExecuteParameter parameter2 = (CommandCanExecuteParameter)e.Parameter;
                parameter2.ReturnValue = this.Map;
                parameter = parameter2.Parameter as IApplyable;
            }
            if (parameter != null)
            {
                e.CanExecute = parameter.CanApply(this.AllLogicalSelectedObjectsIncludingMap);
            }
        }

        private void ApplyStyle(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            object parameter = CommandTool.GetParameter(e);
            using (MineTro.Utils.UndoManagerGroup undoGroup = MineTro.Utils.UndoManager.BeginGroup(this.Map))
            {
                if (parameter is MineTro.Data.Styles.IApplyable)
                {
                    MineTro.Data.Styles.IApplyable applyable = parameter as MineTro.Data.Styles.IApplyable;
                    applyable.ApplyStyle(this.AllLogicalSelectedObjectsIncludingMap);
                    bool isPreviewing = CommandTool.GetIsPreviewing(e);
                    if (!isPreviewing && (applyable is MineTro.Data.Styles.Style))
                    {
                        DataProvider.AddToLastUsedStyles((MineTro.Data.Styles.Style)applyable);
                    }
                    else if (!isPreviewing && (applyable is MineTro.Data.Styles.Theme))
                    {
                        MineTro.Data.Styles.Style[] array = new List<MineTro.Data.Styles.Style>((applyable as MineTro.Data.Styles.Theme).ContainedShapeStyles).ToArray();
                        Array.Reverse(array);
                        foreach (MineTro.Data.Styles.Style style in array)
                        {
                            DataProvider.AddToLastUsedStyles(style);
                        }
                    }
                }
            }
        }

        private void DoNothing(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
        }

        private void cmd_SetNoOutline(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            using (MineTro.Utils.UndoManagerGroup undoGroup = MineTro.Utils.UndoManager.BeginGroup(this.Map))
            {
                foreach (MineTro.Data.NMGraphic graphic in this.LogicalSelectedGraphics)
                {
                    if (graphic.CanDrawStroke())
                    {
                        graphic.DrawsStroke = false;
                    }
                }
            }
        }

        private void cmd_SetOutlineWidth(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            object parameter = CommandTool.GetParameter(e);
            float width = float.NaN;
            if (parameter is double)
            {
                width = (float)((double)parameter);
            }
            if (parameter is string)
            {
                width = NumericConverter.ConvertTo<float>(parameter);
            }
            if (!float.IsNaN(width))
            {
                using (MineTro.Utils.UndoManagerGroup undoGroup = MineTro.Utils.UndoManager.BeginGroup(this.Map))
                {
                    foreach (MineTro.Data.NMGraphic graphic in this.GetStrokeCommandTargets())
                    {
                        graphic.StrokeWidth = width;
                    }
                }
            }
        }

        private void cmd_SetOutlineWidth(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            List<MineTro.Data.NMGraphic> list = this.GetStrokeCommandTargets();
            e.CanExecute = list.Count > 0;
            if (e.CanExecute)
            {
                float value;
                bool allSame = CollectionHelper<MineTro.Data.NMGraphic>.AreAllSameValue<float>(list, gr => gr.StrokeWidth, out value);
                if (!allSame)
                {
                    value = 1f;
                }
                CommandTool.SetValue(e, value);
                CommandTool.SetUndoSource(e, this.Map);
            }
        }

        private List<MineTro.Data.NMGraphic> GetStrokeCommandTargets()
        {
            List<MineTro.Data.NMGraphic> list = new List<MineTro.Data.NMGraphic>();
            foreach (MineTro.Data.NMGraphic graphic in this.LogicalSelectedGraphics)
            {
                if (graphic.CanDrawStroke() && graphic.DrawsStroke)
                {
                    list.Add(graphic);
                }
            }
            return list;
        }

        private void cmd_SetLineStyle(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            object parameter = CommandTool.GetParameter(e);
            MineTro.Data.Graphics.LineStyle straight = MineTro.Data.Graphics.LineStyle.Solid;
            if (parameter is MineTro.Data.Graphics.LineStyle)
            {
                straight = (MineTro.Data.Graphics.LineStyle)parameter;
            }
            else if (parameter is string)
            {
                straight = (MineTro.Data.Graphics.LineStyle)Enum.Parse(typeof(MineTro.Data.Graphics.LineStyle), (string)parameter);
            }
            else
            {
                return;
            }
            using (MineTro.Utils.UndoManagerGroup undoGroup = MineTro.Utils.UndoManager.BeginGroup(this.Map))
            {
                foreach (MineTro.Data.NMGraphic graphic in this.GetStrokeCommandTargets())
                {
                    graphic.StrokeStyle = straight;
                }
            }
        }

        private void cmd_SetLineStyle(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            object parameter = CommandTool.GetParameter(e);
            MineTro.Data.Graphics.LineStyle straight = MineTro.Data.Graphics.LineStyle.Solid;
            if (parameter is MineTro.Data.Graphics.LineStyle)
            {
                straight = (MineTro.Data.Graphics.LineStyle)parameter;
            }
            else if (parameter is string)
            {
                straight = (MineTro.Data.Graphics.LineStyle)Enum.Parse(typeof(MineTro.Data.Graphics.LineStyle), (string)parameter);
            }
            List<MineTro.Data.NMGraphic> list = this.GetStrokeCommandTargets();
            e.CanExecute = list.Count > 0;
            if (e.CanExecute)
            {
                MineTro.Data.Graphics.LineStyle checkedVal;
                bool allSame = CollectionHelper<MineTro.Data.NMGraphic>.AreAllSameValue<MineTro.Data.Graphics.LineStyle>(list, gr => gr.StrokeStyle, out checkedVal);
                if (!allSame)
                {
                    checkedVal = MineTro.Data.Graphics.LineStyle.Solid;
                }
                CommandTool.SetIsChecked(e, ((allSame && (checkedVal == straight)) && (parameter != null)));
                CommandTool.SetValue(e, checkedVal);
                CommandTool.SetUndoSource(e, this.Map);
            }
        }

        private void cmd_BranchConnectionLineStyle(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (this.Map == null)
            {
                return;
            }
            object parameter = CommandTool.GetParameter(e);
            MineTro.Data.Graphics.LineStyle straight = MineTro.Data.Graphics.LineStyle.Solid;
            if (parameter is MineTro.Data.Graphics.LineStyle)
            {
                straight = (MineTro.Data.Graphics.LineStyle)parameter;
            }
            else if (parameter is string)
            {
                straight = (MineTro.Data.Graphics.LineStyle)Enum.Parse(typeof(MineTro.Data.Graphics.LineStyle), (string)parameter);
            }
            else
            {
                return;
            }
            using (MineTro.Utils.UndoManagerGroup undoGroup = MineTro.Utils.UndoManager.BeginGroup(this.Map))
            {
                foreach (MineTro.Data.NMMapBranch branch in this.SelectedBranches)
                {
                    if ((branch.Parent != null) && !branch.Parent.IsRoot)
                    {
                        branch.ConnectionGraphic.StrokeStyle = straight;
                    }
                }
            }
        }

        private void cmd_BranchConnectionLineStyle(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);
            MineTro.Data.Graphics.LineStyle straight = MineTro.Data.Graphics.LineStyle.Solid;
            if (parameter is MineTro.Data.Graphics.LineStyle)
            {
                straight = (MineTro.Data.Graphics.LineStyle)parameter;
            }
            else if (parameter is string)
            {
                straight = (MineTro.Data.Graphics.LineStyle)Enum.Parse(typeof(MineTro.Data.Graphics.LineStyle), (string)parameter);
            }
            List<MineTro.Data.NMMapBranch> list = new List<MineTro.Data.NMMapBranch>(this.SelectedBranches);
            int index = list.Count;
            while (index-- > 0)
            {
                if ((list[index].Parent == null) || list[index].Parent.IsRoot)
                {
                    list.RemoveAt(index);
                }
            }
            e.CanExecute = list.Count > 0;
            if (e.CanExecute)
            {
                MineTro.Data.Graphics.LineStyle checkedVal;
                bool allSame = CollectionHelper<MineTro.Data.NMMapBranch>.AreAllSameValue<MineTro.Data.Graphics.LineStyle>(list, br => br.ConnectionGraphic.StrokeStyle, out checkedVal);
                if (!allSame)
                {
                    checkedVal = MineTro.Data.Graphics.LineStyle.Solid;
                }
                CommandTool.SetIsChecked(e, ((allSame && (checkedVal == straight)) && (parameter != null)));
                CommandTool.SetValue(e, checkedVal);
                CommandTool.SetUndoSource(e, this.Map);
            }
        }

        private void command_SetCornerAmount_can(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            MineTro.Data.NMGraphic item = Array.Find<MineTro.Data.NMGraphic>(this.LogicalSelectedGraphics, gr => gr.CanHaveCorner && (gr.CornerMode != MineTro.Data.CornerStyle.Square));
            e.CanExecute = item != null;
            if (e.CanExecute)
            {
                CommandTool.SetValue(e, item.CornerAmount);
                CommandTool.SetUndoSource(e, this.Map);
            }
        }
    }
}
