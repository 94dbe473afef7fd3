/*
 * Connects WPF routed commands to style edits on the selected mind-map topics and on the active
 * map's background. Each command has two handlers. The CanExecute handler enables the command from
 * the current selection, publishes the current value to the command UI through CommandTool, and
 * names an undo source. The Executed handler reads the command parameter and writes it into each
 * matching topic's style, usually inside an undo group. Selection and document are always read
 * live from the shared ISelectionService, so nothing is cached between the two handlers.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MineTro.Common;
using MineTro.Controller;
using MineTro.Data;
using MineTro.Data.Styles;
using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Wpf;
using CornerStyle = MineTro.Data.Styles.CornerStyle;
using LMS = MineTro.Data.Styles.LayoutModeStyle;

#endregion

namespace MineTro.Gui {
    /// <summary>
    ///     Class definitions for the commands offered by the application
    /// </summary>
    public partial class NMShapeCommandBindings {
        /// <summary> The selection provider </summary>
        private readonly ISelectionService selectionProvider;

        /// <summary>
        /// Private so that instances are created only through AddCommandBindings, which registers
        /// them on a target element right away.
        /// </summary>
        private NMShapeCommandBindings(ISelectionService selectionProvider) {
            this.selectionProvider = selectionProvider;
        }

        /// <summary>
        /// Each call builds its own instance around the given selection service and attaches its
        /// bindings to the target, so each target answers commands from its own selection.
        /// </summary>
        public static void AddCommandBindings(UIElement target, ISelectionService selectionProvider, bool isThemeEditor) {
            new NMShapeCommandBindings(selectionProvider).RegisterCommandBindings(target);
        }

        /// <summary>
        /// Re-queried on every access. The cast runs lazily and throws InvalidCastException on
        /// enumeration if the service holds an item that is not a TopicNode.
        /// </summary>
        private IEnumerable<TopicNode> SelectedTopicNodes {
            get { return selectionProvider.SelectedTopicNodes.Cast<TopicNode>(); }
        }

        /// <summary>
        /// Narrows the current selection to nodes whose IsLinkLine flag is set.
        /// </summary>
        private IEnumerable<TopicNode> SelectedLinkLines {
            get { return SelectedTopicNodes.Where(n => n.IsLinkLine); }
        }

        private bool HasCurrentTopics {
            get { return SelectedTopicNodes.Any(); }
        }

        /// <summary>
        /// The first selected map if it is a Map, otherwise null; both "no map selected" and
        /// "selected item is another type" give null.
        /// </summary>
        private Map Document {
            get { return selectionProvider.SelectedMaps.FirstOrDefault() as Map; }
        }

        #region Event Handling

        private void ScaleCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            // Passes true, so enablement and the displayed value come from the map background
            // texture rather than from selected topics.
            UpdateScaleState(e, true);
        }

        private void ScaleExecuted(
            object sender, ExecutedRoutedEventArgs e) {
            // The UI works in percent and the texture in a factor, so a parameter of 150 becomes a
            // scale of 1.5.
            double v = CommandTool.GetParameter(e).ToValue<double>()/100;
            ApplyScale(v, true);
        }

        private void ApplyScale(double value, bool shift = false) {
            // Every assignment below happens inside one group begun on the document and ended when
            // the using block disposes it.
            using (UndoManagerGroup mgrGroup = UndoManager.BeginGroup(Document)) {
                if (!shift && HasCurrentTopics) {
                    // Only selected topics passing FillHasTexture are touched; other selected
                    // topics keep their fill unchanged.
                    foreach (TopicNode topicNode in SelectedTopicNodes.Where(FillHasTexture)) {
                        // The scale is set on the object returned by Clone() and then assigned
                        // back through the TextureImage setter, not written into the instance the
                        // style currently holds.
                        TextureImage textureImage =
                            topicNode.View.TopicNodeStyle.FillStyle.TextureImage.Clone();
                        textureImage.Scale = value;
                        topicNode.View.TopicNodeStyle.FillStyle.TextureImage = textureImage;
                    }
                }
                else {
                    TextureImage textureImage =
                        Document.BackgroundStyle.TextureImage.Clone();
                    textureImage.Scale = value;
                    Document.BackgroundStyle.TextureImage = textureImage;
                }
            }
        }

        /// <summary>
        /// The topic branch runs only when shift is false and something is selected; otherwise the
        /// background texture decides. It reports values multiplied by 100, the inverse of the
        /// division in ScaleExecuted.
        /// </summary>
        private void UpdateScaleState(CanExecuteRoutedEventArgs e, bool shift = false) {
            if (!shift && HasCurrentTopics) {
                // Takes the first selected node that passes FillHasTextureImage, so with a mixed
                // selection the value shown comes from that node alone.
                TopicNode tn = SelectedTopicNodes.FirstOrDefault(FillHasTextureImage);
                e.CanExecute = tn != null;
                if (tn != null)
                    CommandTool.SetValue(e, tn.View.TopicNodeStyle.FillStyle.TextureImage.Scale*100);
            }
            else {
                // The background branch sets CanExecute only to true and never to false. Without a
                // document or a background texture, the flag keeps its incoming value, which is
                // false by default in WPF.
                if (Document != null && Document.BackgroundStyle.HasTextureImage) {
                    e.CanExecute = true;
                    CommandTool.SetValue(e, Document.BackgroundStyle.TextureImage.Scale*100);
                }
            }
            if (e.CanExecute) {
                // The undo source is attached only when the command ends up enabled.
                CommandTool.SetUndoSource(e, Document);
            }
        }

        private void TopicOpacityCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            // No shift argument, so topic opacity is read from the selection when one exists and
            // from the background otherwise.
            UpdateOpacityState(e);
        }

        private void TopicOpacityExecuted(
            object sender, ExecutedRoutedEventArgs e) {
            // A parameter of 40 becomes an opacity of 0.4 before it reaches ApplyOpacity.
            double v = CommandTool.GetParameter(e).ToValue<double>()/100;
            ApplyOpacity(v);
        }

        private void BackgroundOpacityCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            // Passes true to force the background texture path even when topics are selected.
            UpdateOpacityState(e, true);
        }

        private void BackgroundOpacityExecuted(
            object sender, ExecutedRoutedEventArgs e) {
            double v = CommandTool.GetParameter(e).ToValue<double>()/100;
            ApplyOpacity(v, true);
        }

        private void UpdateOpacityState(CanExecuteRoutedEventArgs e, bool shift = false) {
            if (!shift && HasCurrentTopics) {
                // The current value comes from the first selected node passing
                // FillTextureOnlyFilter, times 100 for display.
                TopicNode tn = SelectedTopicNodes.FirstOrDefault(FillTextureOnlyFilter);
                e.CanExecute = tn != null;
                if (tn != null) {
                    CommandTool.SetValue(
                        e,
                        tn.View.TopicNodeStyle.FillStyle.TextureImage.Opacity*100);
                }
            }
            else {
                if (Document != null && Document.BackgroundStyle.HasTextureImage) {
                    e.CanExecute = true;
                    CommandTool.SetValue(
                        e,
                        Document.BackgroundStyle.TextureImage.Opacity*100);
                }
            }
            if (e.CanExecute) {
                CommandTool.SetUndoSource(e, Document);
            }
        }

        /// <summary>
        /// Same copy-then-assign pattern as ApplyScale, but applied to Opacity, with nodes filtered
        /// by FillTextureCheck.
        /// </summary>
        private void ApplyOpacity(double value, bool shift = false) {
            using (UndoManagerGroup mgrGroup = UndoManager.BeginGroup(Document)) {
                if (!shift && HasCurrentTopics) {
                    foreach (TopicNode topicNode in SelectedTopicNodes.Where(FillTextureCheck)) {
                        TextureImage textureImage =
                            topicNode.View.TopicNodeStyle.FillStyle.TextureImage.Clone();
                        textureImage.Opacity = value;
                        topicNode.View.TopicNodeStyle.FillStyle.TextureImage = textureImage;
                    }
                }
                else {
                    TextureImage textureImage =
                        Document.BackgroundStyle.TextureImage.Clone();
                    textureImage.Opacity = value;
                    Document.BackgroundStyle.TextureImage = textureImage;
                }
            }
        }

        private void RemoveCustomLayoutLocations(
            object sender, ExecutedRoutedEventArgs e) {
            // Only nodes passing IsMovedOrOffset are reset; there is no undo group here, unlike
            // most other Executed handlers.
            foreach (TopicNode topicNode in SelectedTopicNodes
                .Where(IsMovedOrOffset))
                topicNode.RemoveCustomLayoutLocation();
        }

        private void CheckAnyTopic(
            object sender, CanExecuteRoutedEventArgs e) {
            // Enabled as soon as any selected node passes IsMovedOrOffsetCheck.
            e.CanExecute = SelectedTopicNodes.Any(IsMovedOrOffsetCheck);
        }

        private void SetLayoutMode(
            object sender, ExecutedRoutedEventArgs e) {
            // The raw e.Parameter is converted here, whereas LayoutModeCanExecute inspects
            // CommandTool.GetParameter(e).
            var mode = e.Parameter.ToValue<LayoutMode>();
            SelectedTopicNodes.ForEach(t => LMS.Instance.SetLayoutMode(t, mode));
        }

        private void LayoutModeCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            Object parameter = CommandTool.GetParameter(e);
            // Needs both a parameter and a non-empty selection. When that fails it returns early,
            // so no value and no undo source are published.
            e.CanExecute = parameter != null 
                && !SelectedTopicNodes.IsEmpty();
            if (!e.CanExecute)
                return;
            CommandTool.SetUndoSource(e, SelectedTopicNodes.First().UndoManager);
            // With several nodes selected, the first node's layout mode is shown as the current
            // value.
            CommandTool.SetValue(e,
                SelectedTopicNodes.First().View.TopicNodeStyle.LayoutStyle.LayoutMode);
        }

        private void SetLayoutDistance(
            object sender, ExecutedRoutedEventArgs e) {
            // An unboxing cast, so the parameter must be a boxed double; an int or null throws
            // here.
            var value = (double) CommandTool.GetParameter(e);
            using (UndoManagerGroup mgrGroup = UndoManager.BeginGroup(Document)) {
                // Writes the value to LayoutAngle on each selected node passing HasChildNodes, all
                // in one group on the document.
                SelectedTopicNodes.Where(HasChildNodes)
                    .ForEach(t => t.View.TopicNodeStyle.LayoutStyle.LayoutAngle = value);
            }
        }

        private void LayoutAngleCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            var value = CommandTool.GetParameter(e) as double?;
            // Enabled if any selected node passes HasChildNodesCheck. The value shown is the first
            // selected node's CalculatedLayoutAngle, not the stored LayoutStyle angle.
            e.CanExecute = SelectedTopicNodes.Any(HasChildNodesCheck);
            if (!e.CanExecute)
                return;
            CommandTool.SetUndoSource(e, SelectedTopicNodes.First().UndoManager);
            CommandTool.SetValue(e,
                SelectedTopicNodes.First().View.CalculatedLayoutAngle);
        }

        private void SetChildrenOffset(
            object sender, ExecutedRoutedEventArgs e) {
            var value = (double) CommandTool.GetParameter(e);
            // Assigns the value to RepelDistance on every selected node, without an undo group.
            SelectedTopicNodes.ForEach(t => t.View.TopicNodeStyle.LayoutStyle.RepelDistance = value);
        }

        private void RepelDistanceCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            var value = CommandTool.GetParameter(e) as double?;
            // Enabled for any non-empty selection. The first node's RepelDistance is published
            // together with its undo manager.
            e.CanExecute = !SelectedTopicNodes.IsEmpty();
            if (!e.CanExecute)
                return;
            CommandTool.SetUndoSource(e, SelectedTopicNodes.First().UndoManager);
            CommandTool.SetValue(e,
                SelectedTopicNodes.First().View.TopicNodeStyle.LayoutStyle.RepelDistance);
        }

        private void SetRepelDistance(
            object sender, ExecutedRoutedEventArgs e) {
            var value = (double) CommandTool.GetParameter(e);
            // Assigns the value to ChildrenOffset on every selected node, without an undo group.
            SelectedTopicNodes.ForEach(t => t.View.TopicNodeStyle.LayoutStyle.ChildrenOffset = value);
        }

        private void ChildrenOffsetCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            var value = CommandTool.GetParameter(e) as double?;
            // Enabled for any non-empty selection and reports the first node's ChildrenOffset.
            e.CanExecute = !SelectedTopicNodes.IsEmpty();
            if (!e.CanExecute)
                return;
            CommandTool.SetUndoSource(e, SelectedTopicNodes.First().UndoManager);
            CommandTool.SetValue(e,
                SelectedTopicNodes.First().View.TopicNodeStyle.LayoutStyle.ChildrenOffset);
        }

        private void SetCornerAmount(
            object sender, ExecutedRoutedEventArgs e) {
            // Every selected node gets the same CornerAmount, and the group is begun on the first
            // selected node rather than on the document.
            var value = (double) CommandTool.GetParameter(e);
            using (UndoManagerGroup mgrGroup =
                UndoManager.BeginGroup(SelectedTopicNodes.First())) {
                foreach (TopicNode topicNode in SelectedTopicNodes)
                    topicNode.View.TopicNodeStyle.ShapeStyle.CornerAmount = value;
            }
        }

        private void CornerAmountCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            // Enabled when at least one selected node passes IsInShapeTypeGroupA, but the value
            // shown is read from the first selected node.
            e.CanExecute = !SelectedTopicNodes.IsEmpty() && SelectedTopicNodes.Any(IsInShapeTypeGroupA);
            if (!e.CanExecute)
                return;
            CommandTool.SetValue(e, SelectedTopicNodes.First().View.TopicNodeStyle.ShapeStyle.CornerAmount);
            CommandTool.SetUndoSource(e, SelectedTopicNodes.First().UndoManager);
        }

        private void SetCloudSeedIndex(
            object sender, ExecutedRoutedEventArgs e) {
            // The boxed double must be unboxed as double before it can be narrowed; a direct int
            // cast of the object would throw. The conversion truncates, so 3.7 gives seed index 3.
            var value = (int) (double) CommandTool.GetParameter(e);
            using (UndoManagerGroup mgrGroup =
                UndoManager.BeginGroup(SelectedTopicNodes.First())) {
                // Only nodes passing IsRectangleOrSpecialBoundary receive the seed index on their
                // topic shape style.
                foreach (TopicNode topicNode in SelectedTopicNodes.Where(
                    IsRectangleOrSpecialBoundary))
                    topicNode.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.CloudSeedIndex = value;
            }
        }

        private void CloudSeedIndexCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            // Enablement uses IsNonBoundaryShapeFour, while the value is taken from the first
            // selected node whatever its shape.
            e.CanExecute = !SelectedTopicNodes.IsEmpty() && SelectedTopicNodes.Any(IsNonBoundaryShapeFour);
            if (!e.CanExecute)
                return;
            CommandTool.SetValue(e,
                SelectedTopicNodes.First().View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.CloudSeedIndex);
            CommandTool.SetUndoSource(e, SelectedTopicNodes.First().UndoManager);
        }

        private void SetBoundaryCloudSeedIndex(
            object sender, ExecutedRoutedEventArgs e) {
            // A deferred query, evaluated again by First() and by the foreach, so both see the
            // selection as it is at that moment.
            IEnumerable<TopicNode> boundaryTopics = SelectedTopicNodes.Where(IsPathBoundary);
            var value = (int) (double) CommandTool.GetParameter(e);
            using (UndoManagerGroup mgrGroup =
                UndoManager.BeginGroup(boundaryTopics.First())) {
                foreach (TopicNode topicNode in boundaryTopics)
                    topicNode.View.TopicNodeStyle.ShapeStyle.BoundaryShapeStyle.CloudSeedIndex = value;
            }
        }

        private void BoundaryCloudSeedIndexCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            // Filters with IsPathBoundaryAlt, and both the value and the undo source come from the
            // first match.
            IEnumerable<TopicNode> boundaryTopics = SelectedTopicNodes.Where(IsPathBoundaryAlt);
            e.CanExecute = !boundaryTopics.IsEmpty();
            if (!e.CanExecute)
                return;
            CommandTool.SetValue(e, boundaryTopics.First().View.TopicNodeStyle.ShapeStyle.BoundaryShapeStyle.CloudSeedIndex);
            CommandTool.SetUndoSource(e, boundaryTopics.First().UndoManager);
        }

        private void SetCornerStyles(
            object sender, ExecutedRoutedEventArgs e) {
            IEnumerable<TopicNode> topics = SelectedTopicNodes.Where(IsShapeTypeTwelve);
            // The cast needs the parameter to be a CornerStyle array; this same array reference is
            // passed to every matching topic's setter.
            var corners = (CornerStyle[]) CommandTool.GetParameter(e);
            using (UndoManagerGroup mgrGroup =
                UndoManager.BeginGroup(topics.First())) {
                foreach (TopicNode topicNode in topics)
                    topicNode.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.CornerStyles = corners;
            }
        }

        private void CornerStylesCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            // Enabled only if some selected node passes IsShapeTypeTwelveAlt; the value shown is
            // that first match's CornerStyles.
            IEnumerable<TopicNode> topics = SelectedTopicNodes.Where(IsShapeTypeTwelveAlt);
            e.CanExecute = !topics.IsEmpty();
            if (!e.CanExecute)
                return;
            CommandTool.SetValue(e,
                topics.First().View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.CornerStyles);
            CommandTool.SetUndoSource(e, topics.First().UndoManager);
        }

        private void ResetFlexibleLine(object sender, ExecutedRoutedEventArgs e) {
            IEnumerable<TopicNode> topics = SelectedTopicNodes.Where(IsRectangleShape);
            using (UndoManagerGroup mgrGroup =
                UndoManager.BeginGroup(topics.First())) {
                foreach (TopicNode topic in topics) {
                    // Sets the flexible line back to automatic and then zeroes its points.
                    topic.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.FlexibleLine.IsAutomatic = true;
                    // The chained assignment sets EndPoint to (0,0) first and then StartPoint to
                    // that same value.
                    topic.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.FlexibleLine.StartPoint
                        = topic.View.TopicNodeStyle.ShapeStyle.TopicShapeStyle.FlexibleLine.EndPoint
                             = new System.Windows.Point(0, 0);
                }
            }
        }

        /// <summary>
        /// Publishes no current value, only enablement and the undo source, since resetting needs
        /// no parameter.
        /// </summary>
        private void FlexibleLineCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            IEnumerable<TopicNode> topics = SelectedTopicNodes.Where(IsRectangleShapeAlt);
            e.CanExecute = !topics.IsEmpty();
            if (!e.CanExecute)
                return;
            CommandTool.SetUndoSource(e, topics.First().UndoManager);
        }

        private void SetFillMode(
            object sender, ExecutedRoutedEventArgs e) {
            object o = CommandTool.GetParameter(e);
            // Both guards return quietly, so a wrong parameter type or an empty selection makes
            // the command do nothing instead of throwing.
            if (!(o is ValueAndDescription))
                return;
            if (SelectedTopicNodes.IsEmpty())
                return;
            // Only the exact string "Add" selects FillMode.Add; "Replace", or any other value,
            // gives FillMode.Replace.
            bool add = ((ValueAndDescription) o).Value == "Add";
            FillMode fillMode = add ? FillMode.Add : FillMode.Replace;
            using (UndoManagerGroup mgrGroup =
                UndoManager.BeginGroup(SelectedTopicNodes.First())) {
                foreach (TopicNode selectedTopicNode in SelectedTopicNodes)
                    selectedTopicNode.View.TopicNodeStyle.FillStyle.FillMode = fillMode;
            }
        }

        private void FillModeCanExecute(
            object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = !SelectedTopicNodes.IsEmpty();
            if (!e.CanExecute)
                return;
            // The first selected node's mode is turned back into the same "Add"/"Replace"
            // descriptor that SetFillMode parses, so the value round-trips.
            CommandTool.SetValue(e,
                ToFillModeDescription(
                    SelectedTopicNodes.First().View.TopicNodeStyle.FillStyle.FillMode));
        }

        /// <summary>
        /// Every FillMode other than Add maps to "Replace".
        /// </summary>
        private ValueAndDescription ToFillModeDescription(FillMode value) {
            return value == FillMode.Add
                ? new ValueAndDescription {Value = "Add"}
                : new ValueAndDescription {Value = "Replace"};
        }

        /// <summary>
        /// Applies the same "Add"/"Replace" parsing to the map background. It returns without
        /// change when the parameter is not a ValueAndDescription or no Map is selected.
        /// </summary>
        private void SetBackgroundFillMode(
            object sender, ExecutedRoutedEventArgs e) {
            object o = CommandTool.GetParameter(e);
            if (!(o is ValueAndDescription))
                return;
            if (Document == null)
                return;
            bool add = ((ValueAndDescription) o).Value == "Add";
            FillMode fillMode = add ? FillMode.Add : FillMode.Replace;
            using (UndoManagerGroup mgrGroup =
                UndoManager.BeginGroup(Document)) {
                Document.BackgroundStyle.FillMode = fillMode;
            }
        }

        #endregion Event Handling
    }
}
