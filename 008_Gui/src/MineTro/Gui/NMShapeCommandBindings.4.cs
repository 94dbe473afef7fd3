using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Wpf;
using MineTro.Gui.View;

namespace MineTro.Gui
{
    public partial class NMShapeCommandBindings
    {
        private void CanExecuteAttachedShapeType(object sender, CanExecuteRoutedEventArgs e)
        {
            object parameter = e.GetParameter();

            if (String.IsNullOrEmpty((string)parameter))
                return;

            AttachedShapeType shapeType = Converter.ToValue<AttachedShapeType>(parameter);

            if (shapeType == AttachedShapeType.Undefined)
                e.CanExecute = true;
            else
                e.CanExecute = HasCurrentTopics && CurrentTopics.Any(t => t.IsShape);
        }

        private void RegisterCommandBindings(UIElement entity)
        {
            CommandBinding[] commandBindings = new[] {
                new CommandBinding(GuiCommands.BringToFront, ExecuteBringToFront, CanExecuteSelectionNotEmpty),
                new CommandBinding(GuiCommands.SendToBack, ExecuteSendToBack, CanExecuteSelectionNotEmpty),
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
            using (UndoManager.BeginGroup(CurrentTopics.FirstOrDefault(), Lang.ChangeShapeZOrder))
                CurrentTopics.ForEach(BringShapeToFront);
        }

        private void ExecuteSendToBack(object sender, ExecutedRoutedEventArgs e)
        {
            using (UndoManager.BeginGroup(CurrentTopics.FirstOrDefault(), Lang.ChangeShapeZOrder))
                CurrentTopics.ForEach(SendShapeToBack);
        }

        private void CanExecuteSelectionNotEmpty(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !CurrentTopics.Where(t => t.IsShape).IsEmpty();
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

                plusZShapes.Sort((x, y) => x.View.ZIndex - y.View.ZIndex);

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

            using (UndoManager.BeginGroup(CurrentTopics.First()))
            {
                foreach (TopicNode topic in CurrentTopics)
                {
                    topic.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle = connectionStyle;
                }
            }
        }

        private void CanExecuteChildrenConnectionStyle(object sender, CanExecuteRoutedEventArgs e)
        {
            bool isEmpty = CurrentTopics.IsEmpty();

            if (isEmpty)
            {
                e.CanExecute = false;
                return;
            }

            object parameter = e.GetParameter();
            if (parameter is string)
            {
                var connectionStyle = Converter.ToValue<ChildrenConnectionStyle>(parameter);

                e.CanExecute = true;

                e.SetUndoSource(CurrentTopics.FirstOrDefault().UndoManager);
                e.SetIsChecked(CurrentTopics.Where(t => t.View.TopicNodeStyle.ConnectionStyle.ChildrenConnectionStyle !=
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

            using (UndoManager.BeginGroup(CurrentTopics.First(), Lang.ChangeColoringModeForShape))
            {
                foreach (TopicNode topic in CurrentTopics)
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

            e.SetUndoSource(CurrentTopics.First().UndoManager);

            if (e.GetParameter() is ValueAndDescription)
            {
                var newColoringMode = Converter.ToValue<ColoringMode>(((ValueAndDescription)e.GetParameter()).Value);
                e.SetIsChecked(CurrentTopics.Where(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode !=
                    newColoringMode)
                    .IsEmpty());
            }

            var coloringMode = CurrentTopics.First().View.TopicNodeStyle.ColoringModeStyle.ColoringMode.ToString();
            e.SetValue(new ValueAndDescription() { Value = coloringMode, Description = coloringMode.Localize() });
        }


        private void ExecuteSetRainbowAngle(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = e.GetParameter();

            if (!(parameter is IConvertible))
                return;

            var doubleNumber = Geometry.ToRadians(parameter.ConvertTo<double>());

            using (var u = UndoManager.BeginGroup(CurrentTopics.First(), Lang.SetRainbowAngle))
            {
                foreach (TopicNode t in CurrentTopics)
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
            e.CanExecute = CurrentTopics.Any(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath));

            if (e.CanExecute)
            {
                double angle = CurrentTopics.First().View.TopicNodeStyle.ColoringModeStyle.RainbowAngle;

                bool isSettingValid = true;
                foreach (TopicNode topic in CurrentTopics)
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
                e.SetValue(isSettingValid ? angle.ToDegres() : 0);
            }
            else
                return;

            e.SetUndoSource(CurrentTopics.FirstOrDefault().UndoManager);
        }

        private void ExecuteToggleRainbowAlternating(object sender, ExecutedRoutedEventArgs e)
        {
            using (var u = UndoManager.BeginGroup(CurrentTopics.First(), Lang.SetRainbowAlternating))
            {
                foreach (TopicNode t in CurrentTopics)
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
            e.CanExecute = CurrentTopics.Any(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath));

            if (e.CanExecute)
            {
                var isChecked = CurrentTopics.First(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath)).View.TopicNodeStyle.ColoringModeStyle.RainbowAlternating;
                e.SetValue(isChecked);
            }
            else
                return;

            e.SetUndoSource(CurrentTopics.FirstOrDefault().UndoManager);
        }

        private void ExecuteSetRainbowSaturation(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = e.GetParameter();

            if (!(parameter is IConvertible))
                return;

            var doubleNumber = parameter.ConvertTo<float>() / 100;

            using (var u = UndoManager.BeginGroup(CurrentTopics.First(), Lang.SetRainbowSaturation))
            {
                foreach (TopicNode t in CurrentTopics)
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
            e.CanExecute = CurrentTopics.Any(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath));

            if (e.CanExecute)
            {
                float doubleNumber =
                    (float)CurrentTopics.First().View.TopicNodeStyle.ColoringModeStyle.RainbowSaturation;

                bool isSettingValid = true;
                foreach (TopicNode t in CurrentTopics)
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
                e.SetValue(isSettingValid ? doubleNumber * 100 : 0);
            }
            else
                return;

            e.SetUndoSource(CurrentTopics.FirstOrDefault().UndoManager);
        }

        private void ExecuteSetRainbowBrightness(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = e.GetParameter();

            if (!(parameter is IConvertible))
                return;

            var doubleNumber = parameter.ConvertTo<float>() / 100;

            using (var u = UndoManager.BeginGroup(CurrentTopics.First(), Lang.SetRainbowBrightness))
            {
                foreach (TopicNode t in CurrentTopics)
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
            e.CanExecute = CurrentTopics.Any(t => t.View.TopicNodeStyle.ColoringModeStyle.ColoringMode.
                    IsEqualToAny(ColoringMode.ByRainbowPath));


            if (e.CanExecute)
            {
                float doubleNumber =
                    (float)CurrentTopics.First().View.TopicNodeStyle.ColoringModeStyle.RainbowBrightness;

                bool isSettingValid = true;
                foreach (TopicNode t in CurrentTopics)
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

                e.SetValue(isSettingValid ? doubleNumber * 100 : 0);
            }
            else
                return;

            e.SetUndoSource(CurrentTopics.FirstOrDefault().UndoManager);
        }
    }
}
