namespace MineTro.Gui
{
    using MineTro.Data;
    using MineTro.Utils;
    using MineTro.Wpf;
    using System;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// Provides the command bindings for the shape toolbar.
    /// </summary>
    public partial class NMShapeCommandBindings
    {
        #region Background Fill

        /// <summary>
        /// Triggers the preview of the FillMode.
        /// </summary>
        private void CanQueryFillMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.Document != null);
            if (!e.CanExecute)
            {
                return;
            }

            CommandTool.SetValue(e, this.ToFillModeDescription(this.Document.BackgroundStyle.FillMode));
        }

        /// <summary>
        /// Sets the back ground fill mode
        /// </summary>
        private void ApplyGradientFillToBackground(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = CommandTool.GetParameter(e) as AdvancedGradientFill;
            AdvancedGradientFill fill = parameter;
            if (fill == null || this.Document == null)
            {
                return;
            }

            this.ApplyGradientFill(
                this.Document.BackgroundStyle, fill.Clone());
        }

        /// <summary>
        /// Preview the shape background fill style value
        /// </summary>
        private void CanQueryBackgroundFill(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Document != null;
            if (!e.CanExecute)
            {
                return;
            }

            CommandTool.SetUndoSource(e, this.Document);
            CommandTool.SetValue(e, this.GetEffectiveGradientFill(this.Document.BackgroundStyle));
        }

        /// <summary>
        /// Executes when the set shape background style command is executed.
        /// </summary>
        private void ApplyFillColor(object sender, ExecutedRoutedEventArgs e)
        {
            var color = CommandTool.GetParameter(e);
            if (color is NMColor)
            {
                this.ApplyColorToNodes(color as NMColor, false);
            }
        }

        private void ApplyFillColorToBackground(object sender, ExecutedRoutedEventArgs e)
        {
            var color = CommandTool.GetParameter(e);
            if (color is NMColor)
            {
                this.ApplyColorToNodes(color as NMColor, true);
            }
        }

        /// <summary>
        /// Sets the solid fill color of the selected nodes, or of the background.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="withFillStyle">Whether the background is colored instead of the nodes.</param>
        private void ApplyColorToNodes(NMColor color, bool withFillStyle = false)
        {
            // start a new undo / redo group
            using (var group = UndoManager.BeginGroup(this.Document))
            {
                if (!withFillStyle && this.HasCurrentTopics)
                {
                    foreach (TopicNode node in this.SelectedTopicNodes)
                    {
                        // set the solid fill style
                        node.View.TopicNodeStyle.FillStyle.SolidFillColor = (SolidColor)color;
                        node.View.TopicNodeStyle.FillStyle.FillMode = FillMode.SolidFill;
                        node.View.TopicNodeStyle.FillStyle.DrawsFill = true;
                    }
                }
                else
                {
                    // set the solid fill style
                    this.Document.BackgroundStyle.SolidFillColor = (SolidColor)color;
                    this.Document.BackgroundStyle.FillMode = FillMode.SolidFill;
                    this.Document.BackgroundStyle.DrawsFill = true;
                }
            }
        }

        /// <summary>
        /// Executes when the query shape background color is called.
        /// </summary>
        /// <param name="o">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void CanExecuteFillColor(object e, CanExecuteRoutedEventArgs o)
        {
            o.CanExecute = this.Document != null && this.SelectedTopicNodes.Any(IsNotLinkLineAlt);
            if (!o.CanExecute)
            {
                return;
            }

            CommandTool.SetUndoSource(o, this.Document);
            this.QueryFillColor(o);
        }

        /// <summary>
        /// Executes when the query background color is called.
        /// </summary>
        /// <param name="o">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void CanExecuteBackgroundFillColor(object e, CanExecuteRoutedEventArgs o)
        {
            o.CanExecute = this.Document != null;
            if (!o.CanExecute)
            {
                return;
            }

            CommandTool.SetUndoSource(o, this.Document);
            this.QueryFillColor(o, true);
        }

        /// <summary>
        /// Shared code between the previewers. Sets the queried fill color.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        /// <param name="fromBackground">Whether the background color is queried.</param>
        private void QueryFillColor(CanExecuteRoutedEventArgs e, bool fromBackground = false)
        {
            if (!fromBackground && this.HasCurrentTopics)
            {
                CommandTool.SetValue(e, this.SelectedTopicNodes.First().View.TopicNodeStyle.FillStyle.SolidFillColor.Color);
            }
            else
            {
                CommandTool.SetValue(e, this.Document.BackgroundStyle.SolidFillColor.Color);
            }
        }

        /// <summary>
        /// Executes when the Background Fill Mode command is called.
        /// </summary>
        private void ApplyGradientFillToNodes(object e, ExecutedRoutedEventArgs o)
        {
            var nodes = this.SelectedTopicNodes.Where(HasGradientOrPatternFill);
            AdvancedGradientFill fill = CommandTool.GetParameter(o) as AdvancedGradientFill;
            if (fill == null || nodes.IsEmpty())
            {
                return;
            }

            using (var group = UndoManager.BeginGroup(nodes.First()))
            {
                foreach (var node in nodes)
                {
                    this.ApplyGradientFill(node.View.TopicNodeStyle.FillStyle, fill.Clone());
                }
            }
        }

        /// <summary>
        /// Sets the default value for fill style.
        /// </summary>
        /// <param name="fillStyle">The fill style.</param>
        private void ApplyGradientFill(FillStyle fillStyle, AdvancedGradientFill advancedgradientfill)
        {
            FillMode mode = fillStyle.FillMode;

            if (mode == FillMode.SimpleGradientFill)
            {
                if (SimpleGradientFill.IsSimpleGradientFill(advancedgradientfill))
                {
                    var simpleGradientFill = new SimpleGradientFill();
                    simpleGradientFill.FromAdvancedGradientFill(advancedgradientfill);
                    fillStyle.SimpleGradientFill = simpleGradientFill;
                    return;
                }

                fillStyle.AdvancedGradientFill = advancedgradientfill;
                fillStyle.FillMode = FillMode.AdvancedGradientFill;
                return;
            }

            fillStyle.AdvancedGradientFill = advancedgradientfill;
        }

        /// <summary>
        /// Executes when the query shape background style is occuring.
        /// </summary>
        private void CanQueryNodeGradientFill(object sender, CanExecuteRoutedEventArgs e)
        {
            var nodes = this.SelectedTopicNodes.Where(HasGradientOrPatternFillAlt);

            e.CanExecute = !nodes.IsEmpty();
            if (!e.CanExecute)
            {
                return;
            }

            CommandTool.SetUndoSource(e, this.Document);
            CommandTool.SetValue(e, this.GetEffectiveGradientFill(nodes.First().View.TopicNodeStyle.FillStyle));
        }

        /// <summary>
        /// Queries the shape background style.
        /// </summary>
        /// <param name="fillStyle">The fill style.</param>
        /// <returns>The coerced shape background style.</returns>
        private object GetEffectiveGradientFill(FillStyle fillStyle)
        {
            FillMode mode = fillStyle.FillMode;
            switch (mode)
            {
                case FillMode.AdvancedGradientFill:
                    return fillStyle.AdvancedGradientFill ?? AdvancedGradientFill.DefaultValue.Clone();
                default:
                    return (fillStyle.SimpleGradientFill ?? SimpleGradientFill.DefaultValue).ToAdvancedGradientFill();
            }
        }
        #endregion

        #region Draws Fill
        /// <summary>
        /// Called when when the Draws Fill command is executed.
        /// </summary>
        private void ToggleDrawsFill(object sender, ExecutedRoutedEventArgs e)
        {
            using (var group = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
            {
                foreach (TopicNode node in this.SelectedTopicNodes)
                {
                    FillStyle fs = node.View.TopicNodeStyle.FillStyle;
                    fs.DrawsFill = !fs.DrawsFill;
                }
            }
        }

        /// <summary>
        /// Sets the existing of the Draws Fill command.
        /// </summary>
        private void CanExecuteDrawsFill(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.SelectedTopicNodes.IsEmpty();
            if (!e.CanExecute)
            {
                return;
            }

            CommandTool.SetUndoSource(e, this.SelectedTopicNodes.First().UndoManager);
            CommandTool.SetValue(e, this.SelectedTopicNodes.First().View.TopicNodeStyle.FillStyle.DrawsFill);
        }
        #endregion

        #region Draws Glass
        /// <summary>
        /// Called when when the Draws Glass command is executed.
        /// </summary>
        private void ToggleGlassyEffect(object sender, ExecutedRoutedEventArgs e)
        {
            using (var group = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
            {
                foreach (TopicNode node in this.SelectedTopicNodes)
                {
                    FillStyle fs = node.View.TopicNodeStyle.FillStyle;
                    fs.DrawsGlassyEffect = !fs.DrawsGlassyEffect;
                }
            }
        }

        /// <summary>
        /// Sets the existing of the Draws Glass command.
        /// </summary>
        private void CanExecuteGlassyEffect(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedTopicNodes.Any(IsNotLinkLineCheck);
            if (!e.CanExecute)
            {
                return;
            }

            CommandTool.SetUndoSource(e, this.SelectedTopicNodes.First().UndoManager);
            CommandTool.SetValue(e, this.SelectedTopicNodes.First().View.TopicNodeStyle.FillStyle.DrawsGlassyEffect);
        }
        #endregion

        #region Set shape type
        /// <summary>
        /// Executes when the set shape type command is triggered
        /// </summary>
        /// <param name="e">The sender of the event.</param>
        /// <param name="o">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ExecuteChangeShapeType(object e, ExecutedRoutedEventArgs o)
        {
            var parameter = CommandTool.GetParameter(o);

            // determine the type of the shape from the parameter
            if (!(parameter is string))
            {
                return;
            }

            ShapeType shape = Converter.ToValue<ShapeType>(parameter);

            var nodes = this.SelectedTopicNodes.Where(IsNotBoundary);

            // start a new undo / redo group
            using (var group = UndoManager.BeginGroup(nodes.First()))
            {
                // set the topic node shape type for each of the nodes
                foreach (TopicNode node in nodes.ToArray())
                {
                    ChangeTopicNodeShapeType(node, shape);
                }
            }
        }

        /// <summary>
        /// Changes the type of the topic node shape.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="shape">The shape.</param>
        public static void ChangeTopicNodeShapeType(TopicNode node, ShapeType shape)
        {
            // is currently editing
            if (node.View.IsEditing)
            {
                TopicNodeView view = node.View;
                bool value = false;
                view.IsEditing = value;
            }

            node.View.TopicNodeStyle.ShapeStyle.ShapeType = shape;
            if (shape.IsEqualToAny(ShapeType.ChamferedRectangle, ShapeType.RoundedRectangle) &&
                node.View.TopicNodeStyle.ShapeStyle.CornerAmount == 0)
            {
                node.View.TopicNodeStyle.ShapeStyle.CornerAmount = 10;
            }
        }

        /// <summary>
        /// Executes when the query shape type command is triggered.
        /// </summary>
        /// <param name="e">The sender of the event.</param>
        /// <param name="o">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void CanExecuteShapeType(object e, CanExecuteRoutedEventArgs o)
        {
            var parameter = (string)CommandTool.GetParameter(o);

            var nodes = this.SelectedTopicNodes.Where(IsNotBoundaryCheck);
            o.CanExecute = (!nodes.IsEmpty())&&(parameter!=null);
            if (!o.CanExecute)
            {
                return;
            }

            ShapeType shape = Converter.ToValue<ShapeType>(parameter);

            bool result = true;

            // iterate over each of the nodes to see if the query shape block equals the node's
            // type
            foreach (TopicNode node in this.SelectedTopicNodes)
            {
                ShapeType storedNodeShapeType = node.View.TopicNodeStyle.ShapeStyle.ShapeType;

                // if the queried shape type is not equal to the node's, then set to false
                // and exit the loop
                if (shape != storedNodeShapeType)
                {
                    result = false;
                    break;
                }
            }


            CommandTool.SetUndoSource(o, this.SelectedTopicNodes.FirstOrDefault().UndoManager);
            CommandTool.SetIsChecked(o, result);
        }
        #endregion

        #region Set boundary

        /// <summary>
        /// Executes when the set boundary command is executed.
        /// </summary>
        private void ExecuteChangeBoundaryType(object e, ExecutedRoutedEventArgs o)
        {
            object parameter = CommandTool.GetParameter(o);

            // determine the type of the shape from the parameter
            if (!(parameter is string))
            {
                return;
            }

            BoundaryType boundary = Converter.ToValue<BoundaryType>(parameter);

            // start a new undo / redo group
            using (var group = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
            {
                var nodes = this.SelectedTopicNodes.Where(IsBoundaryNode);

                // set the topic node boundary type for each of the nodes
                foreach (TopicNode node in nodes.ToArray())
                {
                    node.View.TopicNodeStyle.ShapeStyle.BoundaryType = boundary;

                    // set a default value if the boundary is a boundary type that requires it
                    BoundaryType bounty = boundary;
                    if (bounty.IsEqualToAny(
                        BoundaryType.RoundedRectangularBoundary, 
                        BoundaryType.ThoughtBubbleBoundary, 
                        BoundaryType.RectangularOverLeftBoundary,
                        BoundaryType.ThoughtBubbleBoundary) && 
                        node.View.TopicNodeStyle.ShapeStyle.CornerAmount == 0)
                    {
                        node.View.TopicNodeStyle.ShapeStyle.CornerAmount = 10;
                    }
                }
            }

        }

        /// <summary>
        /// Executes when the preview query boundary is called.
        /// </summary>
        private void CanExecuteBoundaryType(object e, CanExecuteRoutedEventArgs o)
        {
            var parameter = (string)CommandTool.GetParameter(o);

            o.CanExecute = this.SelectedTopicNodes.Any(IsBoundaryNodeCheck) && (parameter != null);
            if (!o.CanExecute)
            {
                return;
            }

            BoundaryType boundary = Converter.ToValue<BoundaryType>(parameter);

            // track a flag that determines whether all of the shape types are queried
            bool result = true;

            // iterate over each of the nodes to see if the query shape block equals the node's
            // type
            foreach (var node in this.SelectedTopicNodes)
            {
                BoundaryType storedNodeBoundaryType = node.View.TopicNodeStyle.ShapeStyle.BoundaryType;

                // if the queried shape type is not equal to the node's, then set to false
                // and exit the loop
                if (boundary != storedNodeBoundaryType)
                {
                    result = false;
                    break;
                }
            }


            CommandTool.SetUndoSource(o, this.SelectedTopicNodes.FirstOrDefault());
            CommandTool.SetIsChecked(o, result);
        }
        #endregion

        #region Set Boudary Amount

        /// <summary>
        /// Called when when the set boundary corner amount command is called.
        /// </summary>
        private void ExecuteSetBoundaryCornerAmount(object sender, ExecutedRoutedEventArgs e)
        {
            var value = (double)CommandTool.GetParameter(e);

            using (var group = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
            {
                foreach (var node in this.SelectedTopicNodes)
                {
                    node.View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount = value;
                }
            }
        }

        /// <summary>
        /// Executes when the preview query boundary corner amount is called.
        /// </summary>
        private void CanExecuteBoundaryCornerAmount(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.SelectedTopicNodes.IsEmpty() &&
                           this.SelectedTopicNodes.Any(IsBoundaryTypeInSet);
            if (!e.CanExecute)
            {
                return;
            }

            CommandTool.SetValue(e, this.SelectedTopicNodes.First().View.TopicNodeStyle.ShapeStyle.BoundaryCornerAmount);
            CommandTool.SetUndoSource(e, this.SelectedTopicNodes.First().UndoManager);
        }
        #endregion

        #region Set Boundary Margin
        /// <summary>
        /// Executes when the set boundary margin command is executed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ExecuteSetBoundaryMargin(object sender, ExecutedRoutedEventArgs e)
        {
            var value = (double)CommandTool.GetParameter(e);

            using (var group = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
            {
                foreach (var node in this.SelectedTopicNodes)
                {
                    node.View.TopicNodeStyle.ShapeStyle.BoundaryMargin = value;
                }
            }
        }

        /// <summary>
        /// Executes when the preview query boundary margin command is triggered.
        /// </summary>
        private void CanExecuteBoundaryMargin(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.SelectedTopicNodes.IsEmpty() &&
                           this.SelectedTopicNodes.Any(IsBoundaryFlag);
            if (!e.CanExecute)
            {
                return;
            }

            CommandTool.SetValue(e, this.SelectedTopicNodes.First().View.TopicNodeStyle.ShapeStyle.BoundaryMargin);
            CommandTool.SetUndoSource(e, this.SelectedTopicNodes.First().UndoManager);
        }
        #endregion

        #region Shadows

        /// <summary>
        /// Called when when the apply shape styles command is executed.
        /// </summary>
        private void ExecuteNoOp(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called when when the apply shape styles command is queried.
        /// </summary>
        private void CanExecuteHasNodes(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.SelectedTopicNodes.IsEmpty();
        }

        /// <summary>
        /// Called when when the preview toggle shadows command is called.
        /// </summary>
        private void CanExecuteShadowDraw(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.SelectedTopicNodes.IsEmpty();
            if (!e.CanExecute)
            {
                return;
            }

            CommandTool.SetValue(e, this.SelectedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Shadow.DrawShadow);
            CommandTool.SetIsChecked(e, this.SelectedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Shadow.DrawShadow);
        }

        /// <summary>
        /// Called when when the set shadow command is executed.
        /// </summary>
        private void ExecuteSetShadowDraw(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = (bool)CommandTool.GetParameter(e);

            // start a new undo / redo group
            using (var group = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
            {
                foreach (var node in this.SelectedTopicNodes)
                {
                    node.View.TopicNodeStyle.EffectStyle.Shadow.DrawShadow = parameter;
                }
            }
        }

        /// <summary>
        /// Called when when the query drops shadow command is triggered.
        /// </summary>
        private void CanExecuteShadowEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedTopicNodes.Any(DrawsShadow);
        }

        /// <summary>
        /// Called when when the set drop shadow command is executed.
        /// </summary>
        private void ExecuteSetShadowRadius(object sender, ExecutedRoutedEventArgs e)
        {
            var value = (double)CommandTool.GetParameter(e);

            using (var group = UndoManager.BeginGroup(this.SelectedTopicNodes.First()))
            {
                foreach (var node in this.SelectedTopicNodes)
                {
                    node.View.TopicNodeStyle.EffectStyle.Shadow.Radius = value;
                }
            }
        }

        /// <summary>
        /// Called when when the preview query drop shadow is called.
        /// </summary>
        private void CanExecuteShadowRadius(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.SelectedTopicNodes.IsEmpty() &&
                           this.SelectedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Shadow.DrawShadow;
            if (!e.CanExecute)
            {
                return;
            }

            CommandTool.SetValue(e, this.SelectedTopicNodes.First().View.TopicNodeStyle.EffectStyle.Shadow.Radius);
            CommandTool.SetUndoSource(e, this.SelectedTopicNodes.First().UndoManager);
        }
        #endregion
    }
}
