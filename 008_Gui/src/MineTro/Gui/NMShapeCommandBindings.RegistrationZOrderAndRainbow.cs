using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MineTro.Controller;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Wpf;
using MineTro.Gui.View;
using Commands = MineTro.GUI.Commands;

namespace MineTro.Gui
{
    public partial class NMShapeCommandBindings
    {
        private void CanExecuteAttachedShapeType(object sender, CanExecuteRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);

            if (String.IsNullOrEmpty((string)parameter))
                return;

            AttachedShapeType shapeType = Converter.ToValue<AttachedShapeType>(parameter);

            if (shapeType == AttachedShapeType.Undefined)
                e.CanExecute = true;
            else
                e.CanExecute = HasCurrentTopics && SelectedTopicNodes.Any(t => t.IsShape);
        }

        private void RegisterCommandBindings(UIElement entity)
        {
            CommandBinding[] commandBindings = new[] {
                new CommandBinding(GuiCommands.BringToFront, ExecuteBringToFront, CanExecuteSelectionNotEmpty),
                new CommandBinding(GuiCommands.SendToBack, ExecuteSendToBack, CanExecuteSelectionNotEmpty),
                new CommandBinding(GuiCommands.ToggleAutomaticFlexibleLine, ResetFlexibleLine, FlexibleLineCanExecute),
                new CommandBinding(Commands.Scale, ScaleExecuted, ScaleCanExecute),
                new CommandBinding(Commands.ChangeLayoutMode, SetLayoutMode, LayoutModeCanExecute),
                new CommandBinding(Commands.SetCornerAmount, SetCornerAmount, CornerAmountCanExecute),
                new CommandBinding(Commands.SetCornerStyle, SetCornerStyles, CornerStylesCanExecute),
                new CommandBinding(Commands.SetFillColor, ApplyFillColor, CanExecuteFillColor),
                new CommandBinding(Commands.SetBackgroundColor, ApplyFillColorToBackground, CanExecuteBackgroundFillColor),
                new CommandBinding(Commands.SetOutlineColor, SetLineColor, QueryLineColor),
                new CommandBinding(Commands.SetOutlineWidth, SetLineWidth, QueryLineWidth),
                new CommandBinding(Commands.SetLineStyle, SetLineDashStyle, QueryLineDashStyle),
                new CommandBinding(Commands.SetReflection, SetReflectionVisibility, QueryReflectionChecked),
                new CommandBinding(Commands.BoundaryMargin, ExecuteSetBoundaryMargin, CanExecuteBoundaryMargin),
                new CommandBinding(Commands.SetConnectionStyle, ExecuteSetChildrenConnectionStyle, CanExecuteChildrenConnectionStyle),
                new CommandBinding(Commands.SetGraphicColoringMode, ExecuteSetColoringMode, CanExecuteColoringMode),
                new CommandBinding(Commands.SetRainbowColorAngle, ExecuteSetRainbowAngle, CanExecuteRainbowAngle),
                new CommandBinding(Commands.SetRainbowSaturation, ExecuteSetRainbowSaturation, CanExecuteRainbowSaturation),
                new CommandBinding(Commands.StartArrowStyle, SetStartTerminatorType, UpdateStartTerminatorCanExecute),
                new CommandBinding(Commands.EndArrowStyle, SetEndTerminatorType, UpdateEndTerminatorCanExecute),
                new CommandBinding(Commands.ToggleCheckBoxVisibility, SetCheckboxVisibility, UpdateCheckboxCanExecute),
                new CommandBinding(Commands.ToggleAutomaticCheckBoxes, SetAutomaticCheck, UpdateAutomaticCheckCanExecute),
                new CommandBinding(Commands.ToggleCheckBoxValue, ToggleCheckedState, UpdateToggleCheckedCanExecute),
                new CommandBinding(Commands.ApplyStyle, ApplyStyleToTopics, CanExecuteStyleApplication),
                new CommandBinding(DataCommands.ResetStyle, ResetTopicStyles, CanExecuteTextPrefixMatch),
                new CommandBinding(DataCommands.ResetFormatting, ResetVisualStylesOnTopics, CanExecuteTextPrefixFilter),
                new CommandBinding(DataCommands.CreateShape, ExecuteAddAttachedShape, CanExecuteAttachedShapeType),
                new CommandBinding(GuiCommands.ApplyGradientFillToBackground, ApplyGradientFillToBackground, CanQueryBackgroundFill),
                new CommandBinding(GuiCommands.ApplyGradientFillToNodes, ApplyGradientFillToNodes, CanQueryNodeGradientFill),
                new CommandBinding(GuiCommands.SetBackgroundFillMode, SetBackgroundFillMode, CanQueryFillMode),
                new CommandBinding(GuiCommands.SetFillMode, SetFillMode, FillModeCanExecute),
                new CommandBinding(GuiCommands.ToggleDrawsFill, ToggleDrawsFill, CanExecuteDrawsFill),
                new CommandBinding(GuiCommands.ToggleGlassyEffect, ToggleGlassyEffect, CanExecuteGlassyEffect),
                new CommandBinding(Commands.SetImageOpacity, TopicOpacityExecuted, TopicOpacityCanExecute),
                new CommandBinding(Commands.SetBackgroundImageOpacity, BackgroundOpacityExecuted, BackgroundOpacityCanExecute),
                new CommandBinding(GuiCommands.ChangeShapeType, ExecuteChangeShapeType, CanExecuteShapeType),
                new CommandBinding(GuiCommands.ChangeBoundaryType, ExecuteChangeBoundaryType, CanExecuteBoundaryType),
                new CommandBinding(GuiCommands.SetBoundaryCornerAmount, ExecuteSetBoundaryCornerAmount, CanExecuteBoundaryCornerAmount),
                new CommandBinding(GuiCommands.SetCloudSeedIndex, SetCloudSeedIndex, CloudSeedIndexCanExecute),
                new CommandBinding(GuiCommands.SetBoundaryCloudSeedIndex, SetBoundaryCloudSeedIndex, BoundaryCloudSeedIndexCanExecute),
                new CommandBinding(GuiCommands.RemoveCustomLayoutLocations, RemoveCustomLayoutLocations, CheckAnyTopic),
                new CommandBinding(GuiCommands.SetLayoutDistance, SetLayoutDistance, LayoutAngleCanExecute),
                new CommandBinding(GuiCommands.SetChildrenOffset, SetChildrenOffset, RepelDistanceCanExecute),
                new CommandBinding(GuiCommands.SetRepelDistance, SetRepelDistance, ChildrenOffsetCanExecute),
                new CommandBinding(Commands.EditShapeEffects, ExecuteNoOp, CanExecuteHasNodes),
                new CommandBinding(GuiCommands.SetShadowDraw, ExecuteSetShadowDraw, CanExecuteShadowDraw),
                new CommandBinding(GuiCommands.SetShadowRadius, ExecuteSetShadowRadius, CanExecuteShadowRadius),
                new CommandBinding(GuiCommands.SetShadowColor, SetShadowColor, QueryShadowColor),
                new CommandBinding(GuiCommands.SetShadowOffset, SetShadowOffset, QueryShadowOffset),
                new CommandBinding(GuiCommands.ToggleReflection, ToggleReflection, QueryReflectionEnabled),
                new CommandBinding(GuiCommands.SetReflectionHeight, SetReflectionHeight, QueryReflectionHeight),
                new CommandBinding(GuiCommands.SetReflectionOffset, SetReflectionOffset, QueryReflectionOffset),
                new CommandBinding(GuiCommands.SetReflectionOpacity, SetReflectionOpacity, QueryReflectionOpacity),
                new CommandBinding(GuiCommands.ToggleLineStroke, ToggleLineStroke, QueryLineStroke),
                new CommandBinding(GuiCommands.SetRainbowBrightness, ExecuteSetRainbowBrightness, CanExecuteRainbowBrightness),
                new CommandBinding(GuiCommands.ToggleRainbowAlternating, ExecuteToggleRainbowAlternating, CanExecuteRainbowAlternating),
                new CommandBinding(GuiCommands.SetColorArray, SetColorArray, UpdateColorArrayCanExecute),
                new CommandBinding(GuiCommands.SetCheckedStateFromParameter, SetCheckedStateFromParameter, UpdateCheckedStateCanExecute),
                new CommandBinding(Commands.ToggleOutlineNumbering, SetChildrenOutlineNumbering, UpdateChildrenOutlineNumberingCanExecute),
                new CommandBinding(GuiCommands.SetOutlineDepth, SetOutlineDepth, UpdateOutlineDepthCanExecute),
                new CommandBinding(GuiCommands.RemoveChildrenNumbering, RemoveChildrenNumbering, UpdateRemoveChildrenCanExecute),
                new CommandBinding(Commands.ResetChildrenOutlineNumbering, SetResetChildrenNumbering, UpdateResetChildrenCanExecute),
                new CommandBinding(GuiCommands.SetStartTerminatorScale, SetStartTerminatorScale, UpdateStartTerminatorScaleCanExecute),
                new CommandBinding(GuiCommands.SetEndTerminatorScale, SetEndTerminatorScale, UpdateEndTerminatorScaleCanExecute),
                new CommandBinding(GuiCommands.SwapTerminators, SwapTerminators, CanExecuteIfTopicSelected),
                new CommandBinding(GuiCommands.ApplyTerminatorPairToTopics, ApplyTerminatorPairToTopics, CanExecuteWithTopicUndoSource),
            };

            entity.CommandBindings.AddRange(commandBindings);

            // Processing input gesture for commands
            foreach (CommandBinding commandBinding in commandBindings)
            {
                if (commandBinding.Command is RoutedCommand)
                {
                    foreach (object gesture in (commandBinding.Command as RoutedCommand).InputGestures)
                    {
                        if (gesture is InputGesture)
                        {
                            entity.InputBindings.Add(new InputBinding(commandBinding.Command, gesture as InputGesture));
                        }
                    }
                }
            }

        }

        private void ExecuteBringToFront(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(SelectedTopicNodes.FirstOrDefault(), Lang.ChangeShapeZOrder))
                SelectedTopicNodes.ForEach(BringShapeToFront);
        }

        private void ExecuteSendToBack(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(SelectedTopicNodes.FirstOrDefault(), Lang.ChangeShapeZOrder))
                SelectedTopicNodes.ForEach(SendShapeToBack);
        }

        private void CanExecuteSelectionNotEmpty(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !SelectedTopicNodes.Where(t => t.IsShape).IsEmpty();
        }
        internal void BringShapeToFront(TopicNode topic)
        {
            if (!topic.IsShape)
                return;

            int nextZIndex = MapVisual.ZIndexShapeFrontMid - 1;

            foreach (TopicNode shape in topic.TopLevelParent.AllShapes)
            {
                if (shape != topic && shape.View.ZIndex > nextZIndex)
                    nextZIndex = shape.View.ZIndex;
            }

            if (topic.View.ZIndex > nextZIndex)
                return;

            topic.View.ZIndex = nextZIndex + 1;

            if (nextZIndex > MapVisual.ZIndexShapeFrontEnd)
            {
                var minusZShapes = topic.TopLevelParent.AllShapes.Where(t => t.View.ZIndex > MapVisual.ZIndexShapeFrontEnd).ToList();

                minusZShapes.Sort((x, y) => x.View.ZIndex - y.View.ZIndex);

                int zIndex = MapVisual.ZIndexShapeFrontMid;

                minusZShapes.ForEach(x => x.View.ZIndex = zIndex++);
            }
        }
        internal void SendShapeToBack(TopicNode topic)
        {
            if (!topic.IsShape)
                return;

            int nextZIndex = MapVisual.ZIndexShapeBackMid + 1;

            foreach (TopicNode shape in topic.TopLevelParent.AllShapes)
            {
                if (shape != topic && shape.View.ZIndex < nextZIndex)
                    nextZIndex = shape.View.ZIndex;
            }

            if (topic.View.ZIndex < nextZIndex)
                return;

            topic.View.ZIndex = nextZIndex - 1;

            if (nextZIndex < MapVisual.ZIndexShapeBackStart)
            {
                var plusZShapes = topic.TopLevelParent.AllShapes.Where(t => t.View.ZIndex < MapVisual.ZIndexShapeBackStart).ToList();

                plusZShapes.Sort((x, y) => y.View.ZIndex - x.View.ZIndex);

                int zIndex = MapVisual.ZIndexShapeBackMid;

                plusZShapes.ForEach(x => x.View.ZIndex = zIndex--);
            }
        }

        private int CompareZIndex(TopicNode x, TopicNode y)
        {
            return x.View.ZIndex - y.View.ZIndex;
        }

        private void ExecuteSetChildrenConnectionStyle(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = e.GetParameter();

            if (!(parameter is string))
                return;

            ChildrenConnectionStyle connectionStyle = Converter.ToValue<ChildrenConnectionStyle>(parameter);

            using (UndoManager.BeginGroup(SelectedTopicNodes.First()))
            {
                foreach (TopicNode topic in SelectedTopicNodes)
                {
                    topic.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = connectionStyle;
                }
            }
        }

        private void CanExecuteChildrenConnectionStyle(object sender, CanExecuteRoutedEventArgs e)
        {
            bool isEmpty = SelectedTopicNodes.IsEmpty();

            if (isEmpty)
            {
                e.CanExecute = false;
                return;
            }

            object parameter = CommandTool.GetParameter(e);
            if (parameter is string)
            {
                var connectionStyle = Converter.ToValue<ChildrenConnectionStyle>(parameter);

                e.CanExecute = true;

                CommandTool.SetUndoSource(e, SelectedTopicNodes.FirstOrDefault().UndoManager);
                CommandTool.SetIsChecked(e, SelectedTopicNodes.Where(t => t.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle !=
                    connectionStyle)
                    .IsEmpty());
            }
            else
                e.CanExecute = false;
        }

        private void ExecuteSetColoringMode(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = e.GetParameter();

            if (!(parameter is ValueAndDescription))
                return;

            ColoringMode newColoringMode = Converter.ToValue<ColoringMode>(((ValueAndDescription)parameter).Value);

            using (UndoManager.BeginGroup(SelectedTopicNodes.First(), Lang.ChangeColoringModeForShape))
            {
                foreach (TopicNode topic in SelectedTopicNodes)
                {
                    if (newColoringMode == ColoringMode.ByRandomColor)
                    {
                        if (topic.View.TopicNodeStyle.ColoringModeStyle.ColorArray == null ||
                            topic.View.TopicNodeStyle.ColoringModeStyle.ColorArray.IsEmpty())
                            topic.View.TopicNodeStyle.ColoringModeStyle.ColorArray = Settings.Shared.DefaultColorArray;
                    }

                    topic.View.TopicNodeStyle.ColoringModeStyle.ColoringMode = newColoringMode;
                }
            }
        }

        private void CanExecuteColoringMode(object sender, CanExecuteRoutedEventArgs e)
        {
            bool isEmpty = !HasCurrentTopics;

            if (isEmpty)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;

            CommandTool.SetUndoSource(e, SelectedTopicNodes.First().UndoManager);

            if (CommandTool.GetParameter(e) is ValueAndDescription)
            {
                var newColoringMode = Converter.ToValue<ColoringMode>(((ValueAndDescription)CommandTool.GetParameter(e)).Value);
                CommandTool.SetIsChecked(e, SelectedTopicNodes.Where(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode !=
                    newColoringMode)
                    .IsEmpty());
            }

            var coloringMode = SelectedTopicNodes.First().View.TopicNodeStyle.ColoringModeStyle.ColoringMode.ToString();
            CommandTool.SetValue(e, new ValueAndDescription() { Value = coloringMode, Description = coloringMode.Localize() });
        }


        private void ExecuteSetRainbowAngle(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = e.GetParameter();

            if (!(parameter is IConvertible))
                return;

            var doubleNumber = Geometry.ToRadians(parameter.ConvertTo<double>());

            using (var u = UndoManager.BeginGroup(SelectedTopicNodes.First(), Lang.SetRainbowAngle))
            {
                foreach (TopicNode t in SelectedTopicNodes)
                {
                    if (!t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                        IsEqualToAny(ColoringMode.ByRainbowPath))
                        continue;

                    t.View.TopicNodeStyle.ColoringModeStyle.RainbowAngle = doubleNumber;
                }
            }
        }

        private void CanExecuteRainbowAngle(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedTopicNodes.Any(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath));

            if (e.CanExecute)
            {
                double angle = SelectedTopicNodes.First().View.TopicNodeStyle.ColoringModeStyle.RainbowAngle;

                bool isSettingValid = true;
                foreach (TopicNode topic in SelectedTopicNodes)
                {
                    if (
                        !(topic.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                        IsEqualToAny(ColoringMode.ByRainbowPath) &&
                        Geometry.IsAlmostEquals((float)angle,
                        (float)topic.View.TopicNodeStyle.ColoringModeStyle.RainbowAngle
                        , 0.01f)))
                    {
                        isSettingValid = false;
                        break;
                    }
                }
                CommandTool.SetValue(e, isSettingValid ? angle.ToDegres() : 0);
            }
            else
                return;

            CommandTool.SetUndoSource(e, SelectedTopicNodes.FirstOrDefault().UndoManager);
        }

        private void ExecuteToggleRainbowAlternating(object sender, ExecutedRoutedEventArgs e)
        {
            using (var u = UndoManager.BeginGroup(SelectedTopicNodes.First(), Lang.SetRainbowAlternating))
            {
                foreach (TopicNode t in SelectedTopicNodes)
                {
                    if (!t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                        IsEqualToAny(ColoringMode.ByRainbowPath))
                        continue;

                    var cms = t.View.TopicNodeStyle.ColoringModeStyle;
                    cms.RainbowAlternating = !cms.RainbowAlternating;
                }
            }
        }

        private void CanExecuteRainbowAlternating(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedTopicNodes.Any(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath));

            if (e.CanExecute)
            {
                var isChecked = SelectedTopicNodes.First(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath)).View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating;
                CommandTool.SetValue(e, isChecked);
            }
            else
                return;

            CommandTool.SetUndoSource(e, SelectedTopicNodes.FirstOrDefault().UndoManager);
        }

        private void ExecuteSetRainbowSaturation(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = e.GetParameter();

            if (!(parameter is IConvertible))
                return;

            var doubleNumber = parameter.ConvertTo<float>() / 100;

            using (var u = UndoManager.BeginGroup(SelectedTopicNodes.First(), Lang.SetRainbowSaturation))
            {
                foreach (TopicNode t in SelectedTopicNodes)
                {
                    if (!t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                        IsEqualToAny(ColoringMode.ByRainbowPath))
                        continue;

                    t.View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation = doubleNumber;
                }
            }
        }

        private void CanExecuteRainbowSaturation(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedTopicNodes.Any(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath));

            if (e.CanExecute)
            {
                float doubleNumber =
                    (float)SelectedTopicNodes.First().View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation;

                bool isSettingValid = true;
                foreach (TopicNode t in SelectedTopicNodes)
                {
                    if (!t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                        IsEqualToAny(ColoringMode.ByRainbowPath) ||
                        !Geometry.IsAlmostEquals(doubleNumber,
                        (float)t.View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation, 0.01f))
                    {
                        isSettingValid = false;
                        break;
                    }
                }
                CommandTool.SetValue(e, isSettingValid ? doubleNumber * 100 : 0);
            }
            else
                return;

            CommandTool.SetUndoSource(e, SelectedTopicNodes.FirstOrDefault().UndoManager);
        }

        private void ExecuteSetRainbowBrightness(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = e.GetParameter();

            if (!(parameter is IConvertible))
                return;

            var doubleNumber = parameter.ConvertTo<float>() / 100;

            using (var u = UndoManager.BeginGroup(SelectedTopicNodes.First(), Lang.SetRainbowBrightness))
            {
                foreach (TopicNode t in SelectedTopicNodes)
                {
                    if (!t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                        IsEqualToAny(ColoringMode.ByRainbowPath))
                        continue;

                    t.View.TopicNodeStyle.ColoringModeStyle.RainbowBrightness = doubleNumber;
                }
            }
        }

        private void CanExecuteRainbowBrightness(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedTopicNodes.Any(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath));


            if (e.CanExecute)
            {
                float doubleNumber =
                    (float)SelectedTopicNodes.First().View.TopicNodeStyle.ColoringModeStyle.RainbowBrightness;

                bool isSettingValid = true;
                foreach (TopicNode t in SelectedTopicNodes)
                {
                    if (!t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                        IsEqualToAny(ColoringMode.ByRainbowPath) ||
                        !Geometry.IsAlmostEquals(doubleNumber,
                        (float)t.View.TopicNodeStyle.ColoringModeStyle.RainbowBrightness, 0.01f))
                    {
                        isSettingValid = false;
                        break;
                    }
                }

                CommandTool.SetValue(e, isSettingValid ? doubleNumber * 100 : 0);
            }
            else
                return;

            CommandTool.SetUndoSource(e, SelectedTopicNodes.FirstOrDefault().UndoManager);
        }
    }
}
