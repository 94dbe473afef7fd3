/*
 * Builds and draws the on-screen element for one topic node: it mirrors the shape model's part
 * dictionary into WPF elements, draws the node's geometry, and places its connector. The
 * constructor creates the main content canvas, adds the parts canvas above it, hooks the canvas's
 * OnRendering so RenderMainContent draws the shape, builds the parts, subscribes to view-model
 * events and renders the connector. Layout invalidations are merged into one dispatcher callback.
 * That callback recalculates geometry, resyncs the parts and then runs any actions deferred
 * through ExecuteWhenIdle. The contents dictionary, keyed by PartsEnum, is the shared record of
 * which part elements exist and where they were added.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MineTro;
using MineTro.Extensibility;
using MineTro.Gui.Controls;
using MineTro.Gui.ProjectManager;
using MineTro.Gui.View;
using MineTro.Gui.ViewModel;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Gui.ViewModel.Shapes;
using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.Wpf.Controls;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

#endregion

abstract partial class TopicNodePart
{
    #region Public Events

    /// <summary>
    /// Raised through RaiseStateChanged, which derived classes call with this part as sender and
    /// empty arguments.
    /// </summary>
    public event EventHandler StateChanged;

    #endregion

    protected void RaiseStateChanged()
    {
        StateChanged.RaiseEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Shape nodes draw a dashed link to their parent in OnRender from layout positions, so a move
    /// needs a re-render for them; every node then re-centres its connector.
    /// </summary>
    public void InvalidateMovement()
    {
        if (topicNodeViewModel.TopicNode.IsShape) {
            InvalidateRender();
        }

        UpdateConnectorAndParts();
    }

    /// <summary>
    /// Does nothing until RenderConnector has created a connector visual; nodes with no connector
    /// or a callout connector never get one.
    /// </summary>
    private void UpdateConnectorAndParts()
    {
        if (ConnectorPart == null) {
            return;
        }

        UIElement visual = ConnectorPart.Visual;
        // The connector's centre is set to the topic visual's centre, e.g. a topic centred at
        // (200, 150) puts the connector's centre at (200, 150) too.
        double x = XCanvas.GetXFromCenter(TopicVisual);
        XCanvas.SetXFromCenter(visual, x);
        XCanvas.SetYFromCenter(ConnectorPart.Visual, XCanvas.GetYFromCenter(TopicVisual));
        // The connector's z-order follows the shape model's ZIndex, so it stays layered with its
        // node.
        TopicVisual.ContainerVisual.SetZIndexForConnectorVisual(ConnectorPart.Visual, shapeBase.ZIndex);
    }

    /// <summary>
    /// The contents.
    /// </summary>
    private Dictionary<PartsEnum, FrameworkElement> contents = new Dictionary<PartsEnum, FrameworkElement>();

    /// <summary>
    /// Order matters: shapeBase must be resolved before parts and subscriptions use it, and the
    /// main content canvas must exist before InvalidateParts, because main-rect parts are added to
    /// OutsideRenderingCanvas.
    /// </summary>
    public TopicNodePart(
        TopicNodeVisual topicVisual,
        bool isEmbedded = false)
    {
        IsEmbedded = isEmbedded;
        topicNodeViewModel = topicVisual.ViewModel;
        TopicVisual = topicVisual;
        // The shape model must be a ShapeBase; any other type, or null, aborts construction with
        // an ApplicationException.
        shapeBase = topicNodeViewModel.TopicShapeModel as ShapeBase;
        if (shapeBase == null) {
            throw new ApplicationException(ResourceStrings.GetDecodedString(29718));
        }

        CreateMainContentCanvas();
        // PartsCanvas is added after the main content, so as a later child of this panel it is
        // drawn above the shape.
        PartsCanvas = new Canvas();
        this.Children.Add(PartsCanvas);

        // The canvas passes its DrawingContext to OnRendering, so the node's shape is drawn inside
        // that canvas, beneath the parts.
        OutsideRenderingCanvas.OnRendering +=
            OnRendering;

        InvalidateParts();

        SubscribeToViewModelEvents();

        RenderConnector();

        if (!IsEmbedded) {
            // The base CreateMainContentCanvas only creates nodeRenderer for non-embedded parts,
            // so binding is limited to that case.
            nodeRenderer.Bind(ViewModel, this);
        }

        // Keeps keyboard tab navigation from stopping on the node part itself.
        SetValue(Control.IsTabStopProperty, false);
    }

    /// <summary>
    /// Attaches four handlers that keep this part in sync with the view model and shape model;
    /// UnSubscribeToViewModelEvents must detach exactly the same set.
    /// </summary>
    private void SubscribeToViewModelEvents()
    {
        topicNodeViewModel.ConnectorChanged += OnConnectorChanged;
        shapeBase.RenderInvalid +=
            OnShapeRenderInvalid;
        shapeBase.PartRenderInvalid +=
            OnPartRenderInvalid;
        topicNodeViewModel.LayoutInvalid += OnTopicNodeViewModelLayoutInvalid;
    }

    /// <summary>
    /// Removes the handlers added by SubscribeToViewModelEvents, so the view model and shape model
    /// no longer hold references to this part through them.
    /// </summary>
    private void UnSubscribeToViewModelEvents()
    {
        topicNodeViewModel.ConnectorChanged -= OnConnectorChanged;
        shapeBase.RenderInvalid -=
            OnShapeRenderInvalid;
        shapeBase.PartRenderInvalid -=
            OnPartRenderInvalid;
        topicNodeViewModel.LayoutInvalid -= OnTopicNodeViewModelLayoutInvalid;
    }

    /// <summary>
    /// Reconciles contents with ShapeModel.Parts by walking every PartsEnum value. Kinds no longer
    /// in the model are removed, kinds new to the model are created, and existing elements are kept
    /// as they are.
    /// </summary>
    private void InvalidateParts()
    {
        // updates the visible controls according to the
        // parts defined by the view-model.
        foreach (PartsEnum part in
            Enum.GetValues(
                typeof(
                    PartsEnum))) {
            try {
                // A part dropped from the model is torn down only if an element was created for it
                // earlier.
                if (!ShapeModel.Parts.ContainsKey(part)) {
                    if (contents.ContainsKey(part)) {
                        RemovePart(part);
                    }

                    continue;
                }

                // Parts listed in TopicNodeShape.AllParts go into OutsideRenderingCanvas with the
                // shape; all others go into PartsCanvas.
                if (!contents.ContainsKey(part)) {
                    contents.Add(part, CreatePart(part, ShapeModel.Parts[part]));
                    if (TopicNodeShape.AllParts.IndexOf(part) >= 0) {
                        AddMainRectPartsToCanvas(part);
                    } else {
                        PartsCanvas.Children.Add(contents[part]);
                    }
                }
            }
            catch (Exception e) {
                // Wraps any failure with the offending part kind formatted into the message, so
                // the failing part can be identified from the exception.
                throw new ApplicationException(
                    String.Format(
                        ResourceStrings.GetDecodedString(29710),
                        part),
                    e);
            }
        }

        // Positions are applied once, after all adds and removals, so each element uses its model
        // Location.
        SetPositionForParts();
    }

    /// <summary>
    /// A WPF element can have only one parent, so an element still attached elsewhere is detached
    /// first; an existing parent is assumed to be a Canvas.
    /// </summary>
    protected virtual void AddMainRectPartsToCanvas(PartsEnum part)
    {
        if (contents[part].Parent != null) {
            ((Canvas)contents[part].Parent).Children.Remove(contents[part]);
        }

        ((Panel)OutsideRenderingCanvas).Children.Add(contents[part]);
    }

    /// <summary>
    /// Counterpart of AddMainRectPartsToCanvas, used by RemovePart for main-rect parts.
    /// </summary>
    protected virtual void RemoveMainRectPartsFromCanvas(PartsEnum part)
    {
        ((Panel)OutsideRenderingCanvas).Children.Remove(contents[part]);
    }

    /// <summary>
    /// Places each created element at its model part's Location; for example, Location (12, 30)
    /// gives Canvas.Left 12 and Canvas.Top 30.
    /// </summary>
    protected virtual void SetPositionForParts()
    {
        foreach (PartsEnum pset in
            Enum.GetValues(
                typeof(
                    PartsEnum))) {
            // Every key in contents must also be in ShapeModel.Parts; InvalidateParts ensures this
            // just before calling here.
            if (!contents.ContainsKey(pset)) {
                continue;
            }

            Canvas.SetLeft(contents[pset], ShapeModel.Parts[pset].Location.X);
            Canvas.SetTop(contents[pset], ShapeModel.Parts[pset].Location.Y);
        }
    }

    /// <summary>
    /// Removes a part.
    /// </summary>
    /// <param name="part">
    /// The part.
    /// </param>
    protected virtual void RemovePart(PartsEnum part)
    {
        // Uses the same AllParts test as InvalidateParts, so the element is removed from the
        // canvas it was added to. The key must exist in contents.
        int mainContentIndex = TopicNodeShape.AllParts.IndexOf(part);
        if (mainContentIndex >= 0) {
            RemoveMainRectPartsFromCanvas(part);
        } else {
            PartsCanvas.Children.Remove(contents[part]);
        }

        // Elements that own resources are disposed before the entry is dropped from the
        // dictionary.
        if (contents[part] is IDisposable) {
            (contents[part] as IDisposable).Dispose();
        }

        contents.Remove(part);
    }

    /// <summary>
    /// Creates the part.
    /// </summary>
    /// <param name="part">
    /// The part.
    /// </param>
    /// <param name="iNodePart">
    /// The i node part.
    /// </param>
    /// <returns>
    /// </returns>
    protected virtual FrameworkElement CreatePart(
        PartsEnum part,
        INodePart iNodePart)
    {
        // Maps each part kind to its element. Some kinds return objects owned by the model part
        // itself, such as the outline label and the plugin indicator border. Unmatched kinds get a
        // light-green rectangle with a blue outline, sized to the model part.
        FrameworkElement frameworkElement = null;
        switch (part) {
            case PartsEnum.Text:
                frameworkElement = CreateTextPart(iNodePart);
                break;
            case PartsEnum.TopPlugInPanels:
            case PartsEnum.BottomPlugPanels:
                frameworkElement = CreatePluginPanels(iNodePart);
                break;
            case PartsEnum.Adornments:
                frameworkElement = CreateAdornmentPart(iNodePart);
                break;
            case PartsEnum.OutlineNumber:
                frameworkElement = CreateOutlineNumber(iNodePart);
                break;
            case PartsEnum.ActionItems:
                // Action items wrap onto further rows once they pass 80 units of width.
                WrapPanel wrapPanel = new WrapPanel();
                wrapPanel.MaxWidth = 80;
                FillActionItemsPanel(wrapPanel);
                frameworkElement = wrapPanel;
                break;
            case PartsEnum.LeftImage:
            case PartsEnum.TopImage:
            case PartsEnum.RightImage:
            case PartsEnum.BottomImage:
                // Image parts must implement IImageNodePart; the cast throws otherwise.
                frameworkElement = new ImageCanvas(
                    (IImageNodePart)iNodePart);
                break;
            case PartsEnum.CheckBox:
                frameworkElement = CreateCheckBoxPart();
                break;
            case PartsEnum.PriorityIcon:
                frameworkElement = CreatePriorityIconPart();
                break;
            case PartsEnum.PercentageCompleteIcon:
                frameworkElement = CreatePercentCompleteIconPart();
                break;
            case PartsEnum.SeparateLine:
                frameworkElement = CreateSeparateLine(iNodePart);
                break;
            case PartsEnum.PluginIndicators:
                frameworkElement =
                    CreatePluginIndicators(
                        (PluginIndicatorSource)iNodePart);
                break;
            case PartsEnum.PluginIndicatorPanel:
                frameworkElement =
                    CreatePluginIndicatorPanel(
                        (ContentBorder)iNodePart);
                break;
            case PartsEnum.Expander:
                // The expander takes its size from the model part.
                frameworkElement = new ExpanderButton(TopicVisual);
                frameworkElement.Width = iNodePart.Size.Width;
                frameworkElement.Height = iNodePart.Size.Height;
                break;
            default:
                frameworkElement =
                    new Rectangle {
                        Fill = Brushes.LightGreen,
                        StrokeThickness = 1,
                        Stroke = Brushes.Blue,
                        Width = iNodePart.Size.Width,
                        Height = iNodePart.Size.Height
                    };
                break;
        }

        return frameworkElement;
    }

    /// <summary>
    /// Creates the outline number.
    /// </summary>
    /// <param name="iNodePart">
    /// The i node part.
    /// </param>
    /// <returns>
    /// </returns>
    protected virtual FrameworkElement CreateOutlineNumber(INodePart iNodePart)
    {
        // Returns the label instance held by the model part rather than building a new element.
        return ((OutlineNumberPart)iNodePart).OutlineNumberLabel;
    }

    /// <summary>
    /// The create plugin indicator panel.
    /// </summary>
    /// <param name="pluginIndicatorPanel">
    /// The plugin indicator panel.
    /// </param>
    /// <returns>
    /// The <see cref="FrameworkElement"/>.
    /// </returns>
    private FrameworkElement CreatePluginIndicatorPanel(ContentBorder pluginIndicatorPanel)
    {
        // The model's ContentBorder is itself the element that gets placed on the canvas.
        return pluginIndicatorPanel;
    }

    /// <summary>
    /// Creates the plugin indicators.
    /// </summary>
    /// <param name="iNodePart">
    /// The i node part.
    /// </param>
    /// <returns>
    /// </returns>
    private FrameworkElement CreatePluginIndicators(PluginIndicatorSource iNodePart)
    {
        // The lambda captures both the source and wp, so the indicators are rebuilt into this same
        // panel whenever the source raises SizeChanged.
        var wp = new StackPanel {
            Orientation =
                Orientation.Horizontal
        };
        UpdatePluginIndicators(iNodePart, wp);
        iNodePart.SizeChanged +=
            (s, e) => UpdatePluginIndicators(iNodePart, wp);
        return wp;
    }

    /// <summary>
    /// Rebuilds wp from scratch: every indicator is wrapped in a new Border that takes its style
    /// from application resources.
    /// </summary>
    private static void UpdatePluginIndicators(PluginIndicatorSource iNodePart, StackPanel wp)
    {
        // Clearing wp removes the old borders, but they still hold their indicators, so each
        // indicator is unhooked from its old Border below before it is re-parented.
        wp.Children.Clear();
        // FindResource throws when the key is missing; a resource that is not a Style leaves style
        // null.
        var style = Application.Current.FindResource(ResourceStrings.GetDecodedString(29732)) as Style;
        foreach (var indicator in iNodePart.PluginIndicators.Select(e => e.Indicator)) {
            var uiElement = indicator as FrameworkElement;
            if (uiElement != null && uiElement.Parent != wp) {
                var border = uiElement.Parent as Border;
                if (border != null) {
                    border.Child = null;
                }
            }

            var borderContainer = new Border {
                Style = style
            };
            // Re-parenting only succeeds because any previous Border's Child was cleared above.
            borderContainer.Child = indicator;
            wp.Children.Add(borderContainer);
        }
    }

    /// <summary>
    /// The fill action items panel.
    /// </summary>
    /// <param name="wp">
    /// The wp.
    /// </param>
    private void FillActionItemsPanel(WrapPanel wp)
    {
        // Clears the panel and refills it from the model's action item list; if the model has no
        // action items, the panel is left empty.
        wp.Children.Clear();
        if (!ShapeModel.Parts.ContainsKey(PartsEnum.ActionItems)) {
            return;
        }

        var actionItemPanel = (ActionItemPanelModel)ShapeModel.Parts[PartsEnum.ActionItems];
        foreach (UIElement actionItem in actionItemPanel.Items) {
            var element = actionItem as FrameworkElement;
            // An item may still sit in a WrapPanel built earlier for this part; it is removed from
            // there first, because an element can have only one parent.
            if (element != null &&
                element.Parent != wp &&
                (element.Parent as WrapPanel) != null) {
                (element.Parent as WrapPanel).Children.Remove(actionItem);
            }
            wp.Children.Add(actionItem);
        }
    }

    /// <summary>
    /// Creates the adornment part.
    /// </summary>
    /// <param name="ipm">
    /// The ipm.
    /// </param>
    /// <returns>
    /// </returns>
    private FrameworkElement CreateAdornmentPart(INodePart ipm)
    {
        // The panel is created by an overridable factory, then synced to the topic's adornments.
        var stackPanel = CreateAdornmentPanel();
        FillAdornmentPanel(stackPanel);
        return stackPanel;
    }

    /// <summary>
    /// Overridable so derived visuals can lay adornments out in another kind of panel;
    /// FillAdornmentPanel only relies on Panel.
    /// </summary>
    protected virtual Panel CreateAdornmentPanel()
    {
        return new StackPanel {
            Orientation = Orientation.Horizontal
        };
    }

    /// <summary>
    /// The fill adornment panel.
    /// </summary>
    /// <param name="stackPanel">
    /// The stack panel.
    /// </param>
    private void FillAdornmentPanel(Panel stackPanel)
    {
        // remove any removed adornments from the topic that are not already removed from the view model.
        var adornmentsInPanel = stackPanel.Children.Cast<AdornmentVisual>();

        // Every child is assumed to be an AdornmentVisual. Visuals whose adornment is no longer in
        // the topic's list are removed first, using a snapshot array so the collection is not
        // changed while it is enumerated.
        var removeAdornments = adornmentsInPanel.Where(e => ViewModel.TopicNode.Topic.Adornments.IndexOf(e.Adornment) < 0).ToArray();
        foreach (var removeAdornment in removeAdornments) {
            stackPanel.Children.Remove(removeAdornment);
        }

        // Makes the panel order match the topic's list. Example: topic [A, B, C], panel [B, A]: at
        // i=0, A moves to index 0; at i=1, B is already in place; at i=2, the panel has only 2
        // children, so a new visual for C is inserted.
        for (var i = 0; i < ViewModel.TopicNode.Topic.Adornments.Count; i++) {
            var adornment = ViewModel.TopicNode.Topic.Adornments[i];

            if (stackPanel.Children.Count > i) {
                // adornmentsInPanel is a lazy query, so this search sees the panel's current
                // children, including earlier moves.
                var currentAdornmentUi = adornmentsInPanel.FirstOrDefault(e => e.Adornment == adornment);
                if (currentAdornmentUi == null) {
                    currentAdornmentUi = new AdornmentVisual {TopicNodeUI = TopicVisual, Adornment = topicNodeViewModel.TopicNode.Topic.Adornments[i]};
                    stackPanel.Children.Insert(i, currentAdornmentUi);
                } else if (stackPanel.Children.IndexOf(currentAdornmentUi) != i) {
                    stackPanel.Children.Remove(currentAdornmentUi);
                    stackPanel.Children.Insert(i, currentAdornmentUi);
                }
                continue;
            }
            // Past the end of the existing children, each remaining adornment gets a new visual.
            var adornUi = new AdornmentVisual {TopicNodeUI = TopicVisual, Adornment = topicNodeViewModel.TopicNode.Topic.Adornments[i]};

            // ensure that the list of adornments is sorted by the order they were set to the view model.
            stackPanel.Children.Insert(i, adornUi);
        }
    }

    /// <summary>
    /// Creates the separate line.
    /// </summary>
    /// <param name="iNodePart">
    /// The i node part.
    /// </param>
    /// <returns>
    /// </returns>
    private FrameworkElement CreateSeparateLine(INodePart iNodePart)
    {
        // Draws a 1-unit-wide, 22-unit-tall gray bar; its 1-unit side margins make it take 3 units
        // of width.
        return new Border {
            Child = new Rectangle {
                Fill = Brushes.Gray,
                Width = 1,
                Height = 22,
                Margin =
                    new Thickness(
                        1, 0, 1, 0)
            }
        };
    }

    /// <summary>
    /// Creates the percent complete icon part.
    /// </summary>
    /// <returns>
    /// </returns>
    private FrameworkElement CreatePercentCompleteIconPart()
    {
        // The icon's value is bound to a topic property; the path comes from the resource table
        // and the topic is the DataContext.
        var iv = new PercentageCompleteIcon {
            DataContext = ViewModel.TopicNode.Topic,
            Margin =
                new Thickness(
                    1, 1, 4, 1)
        };
        iv.SetBinding(
            PercentageCompleteIcon.ValueProperty,
            new Binding(ResourceStrings.GetDecodedString(29780)));
        return iv;
    }

    /// <summary>
    /// The create priority icon part.
    /// </summary>
    /// <returns>
    /// The <see cref="FrameworkElement"/>.
    /// </returns>
    private FrameworkElement CreatePriorityIconPart()
    {
        // Same pattern as the percent-complete icon: the value is bound to a topic property named
        // by a resource string.
        var iv = new PriorityIcon {
            DataContext = ViewModel.TopicNode.Topic,
            Margin =
                new Thickness(
                    1, 1, 4, 1)
        };
        iv.SetBinding(
            PriorityIcon.ValueProperty,
            new Binding(ResourceStrings.GetDecodedString(29773)));
        return iv;
    }

    /// <summary>
    /// Creates the check box part.
    /// </summary>
    /// <returns>
    /// </returns>
    private FrameworkElement CreateCheckBoxPart()
    {
        // Two bindings against the topic: one for the checked value and one for the round style.
        var co = new TopicCheckbox {
            DataContext = ViewModel.TopicNode.Topic,
            Margin =
                new Thickness(
                    1, 1, 4, 1)
        };
        co.SetBinding(
            TopicCheckbox.ValueProperty,
            new Binding(ResourceStrings.GetDecodedString(29795)));
        // BoolToOppositeValueConverter inverts the bound flag, so IsRoundCheckBox is true when the
        // topic property is false.
        co.SetBinding(
            TopicCheckbox.IsRoundCheckBoxProperty,
            new Binding(ResourceStrings.GetDecodedString(29804)) {
                Converter =
                    new
                    BoolToOppositeValueConverter()
            });
        return co;
    }

    /// <summary>
    /// When the part is both created and modelled, the StackPanel's children are synced to the
    /// model's ContentBorders. Missing borders are appended at the end, so existing children keep
    /// their order, and borders the model dropped are removed.
    /// </summary>
    private void InvalidatePluginPanels(PartsEnum p)
    {
        if (contents.ContainsKey(p) && ShapeModel.Parts.ContainsKey(p)) {
            var parentPanel = contents[p] as StackPanel;

            var pluginPanelModel = (StackNodePart)ShapeModel.Parts[p];
            foreach (ContentBorder panel in pluginPanelModel.Parts) {
                if (!parentPanel.Children.Contains(panel)) {
                    parentPanel.Children.Add(panel);
                }
            }

            // A snapshot array is iterated so children can be removed without changing the
            // collection being enumerated.
            var children = parentPanel.Children.ToEnumerable().ToArray();
            for (var i = 0; i < children.Length; i++) {
                var child = (ContentBorder)children[i];
                if (!pluginPanelModel.Parts.Contains(child)) {
                    parentPanel.Children.Remove(child);
                }
            }
            return;
        }

        // A part that is created but no longer modelled is only taken off PartsCanvas here; its
        // entry stays in contents.
        if (contents.ContainsKey(p)) {
            PartsCanvas.Children.Remove(contents[p] as StackPanel);
        }
    }

    /// <summary>
    /// The create plugin panels.
    /// </summary>
    /// <param name="iNodePart">
    /// The i node part.
    /// </param>
    /// <returns>
    /// The <see cref="FrameworkElement"/>.
    /// </returns>
    private FrameworkElement CreatePluginPanels(INodePart iNodePart)
    {
        // The panel's orientation comes from the model; each ContentBorder is detached from any
        // current Panel parent before it is added, since an element can have only one parent.
        var panelModel = (StackNodePart)iNodePart;
        var panel = new StackPanel {
            Orientation =
                panelModel.Orientation
        };

        foreach (ContentBorder child in panelModel.Parts) {
            if (child.Parent != null) {
                ((Panel)child.Parent).Children.Remove(child);
            }

            panel.Children.Add(child);
        }

        return panel;
    }

    #region Event Handling

    private void OnPartRenderInvalid(object sender, GenericEventArgs<PartsEnum> e)
    {
        // The shape model reports a single part kind, which is passed to RefreshParts.
        RefreshParts(e);
    }

    /// <summary>
    /// Occurs when the visual should update.
    /// </summary>
    /// <param name="p">
    /// The part.
    /// </param>
    protected virtual void RefreshParts(
        GenericEventArgs<PartsEnum> p)
    {
        // adornments have a special case requirement that need to happen
        // do this here since it can change for all types of visuals.
        if (p.Value == PartsEnum.Adornments) {
            // Only adornments, action items and the two plugin panel kinds are refreshed in place
            // here; other part kinds are ignored by this handler.
            if (contents.ContainsKey(PartsEnum.Adornments)) {
                var pie = (Panel)contents[PartsEnum.Adornments];
                FillAdornmentPanel(pie);
            }
        }
        else if (p.Value == PartsEnum.ActionItems &&
                 contents.ContainsKey(PartsEnum.ActionItems)) {
            // If action items were dropped from the model, the element is removed; otherwise the
            // existing wrap panel is refilled.
            if (!ShapeModel.Parts.ContainsKey(PartsEnum.ActionItems)) {
                RemovePart(PartsEnum.ActionItems);
            }
            else {
                FillActionItemsPanel((WrapPanel)contents[PartsEnum.ActionItems]);
            }
        }
        else if (p.Value == PartsEnum.TopPlugInPanels || 
                p.Value == PartsEnum.BottomPlugPanels) {
            InvalidatePluginPanels(p.Value);
        }
    }

    /// <summary>
    /// The on shape render invalid.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void OnShapeRenderInvalid(object sender, EventArgs e)
    {
        // A render invalidation from the shape model re-renders the whole node, including the
        // canvas, renderer and connector.
        InvalidateRender();
    }

    private void OnTopicNodeViewModelLayoutInvalid(object sender, EventArgs e)
    {
        if (topicNodeViewModel == null) {
            return;
        }

        OnLayoutInvalid();
    }

    protected virtual void OnLayoutInvalid()
    {
        if( shapeBase == null ) {
            return;
        }
        // Layout work is deferred through the dispatcher rather than done synchronously inside the
        // event.
        QueueLayoutUpdate();
    }

    /// <summary>
    /// True from the moment a layout update is queued until ApplyLayoutUpdate finishes. While it is
    /// set, further invalidations are merged and ExecuteWhenIdle defers its actions.
    /// </summary>
    private bool isLayoutPending;

    /// <summary>
    /// Example: three LayoutInvalid events in one dispatcher pass. The first sets the flag and
    /// posts ApplyLayoutUpdate; the other two return, so only one update runs.
    /// </summary>
    private void QueueLayoutUpdate()
    {
        if (isLayoutPending) {
            return;
        }

        isLayoutPending = true;
        this.Dispatcher.BeginInvoke(new Action(ApplyLayoutUpdate));
    }

    private void ApplyLayoutUpdate()
    {
        if (shapeBase == null) {
            return;
        }

        // Geometry is recalculated only when the shape marks it invalid, and before the parts are
        // resynced and positioned.
        if (!shapeBase.IsGeometryValid) {
            shapeBase.CalculateGeometry();
        }

        InvalidateParts();
        this.InvalidateMeasure();
        // The flag is cleared before pending actions run, so an action that calls ExecuteWhenIdle
        // runs at once instead of being added to the list being iterated.
        isLayoutPending = false;
        RunPendingActions();
    }

    private void RunPendingActions()
    {
        // Actions run in the order they were queued; a failing action is logged and does not stop
        // the rest.
        foreach (Action action in underLyingContentSync) {
            try {
                action();
            }
            catch (Exception ex) {
                Logger.Shared.Log(LogSeverity.Error, ex);
            }
        }

        // The list is emptied only after every action has had its turn.
        underLyingContentSync.Clear();
    }

    /// <summary>
    /// Actions deferred by ExecuteWhenIdle while a layout update is pending; RunPendingActions
    /// drains the list.
    /// </summary>
    private readonly List<Action> underLyingContentSync = new List<Action>();

    /// <summary>
    /// Runs the action synchronously unless a layout update is queued; in that case it runs after
    /// the parts have been resynced.
    /// </summary>
    public void ExecuteWhenIdle(Action action)
    {
        if (isLayoutPending) {
            underLyingContentSync.Add(action);
            return;
        }

        action();
    }

    /// <summary>
    /// The on connector property changed.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void OnConnectorChanged(object sender, EventArgs e)
    {
        // A callout connector is part of the node's own geometry (CreateGeometry unions in its
        // ellipse), so it needs a shape re-render; other connectors use a separate
        // ConnectorVisual.
        if (ViewModel.Connector is CalloutConnector) {
            InvalidateRender();
        }
        else {
            RenderConnector();
        }
    }

    /// <summary>
    /// Creates the main content canvas.
    /// </summary>
    protected virtual void CreateMainContentCanvas()
    {
        // Embedded parts hold the canvas directly; other parts wrap it in a TopicNodeRenderer,
        // which the constructor binds afterwards.
        if (IsEmbedded) {
            OutsideRenderingCanvas = new OutsideRenderingCanvas();
            this.Children.Add(OutsideRenderingCanvas);
        }
        else {
            OutsideRenderingCanvas = new OutsideRenderingCanvas();
            nodeRenderer = new TopicNodeRenderer();

            nodeRenderer.Child = OutsideRenderingCanvas;
            this.Children.Add(nodeRenderer);
        }
    }

    /// <summary>
    /// The on rendering.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void OnRendering(object sender, GenericEventArgs<DrawingContext> e)
    {
        DrawingContext drawingContext = e.Value;
        // The canvas's drawing context is used to draw the node's shape.
        RenderMainContent(drawingContext);
    }

    #region Override Methods

    /// <summary>
    /// The on render.
    /// </summary>
    /// <param name="dc">
    /// The dc.
    /// </param>
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        if (shapeBase == null) {
            return;
        }

        // Drawn on this element, above the canvas content, after the base rendering.
        RenderAttachedContent(dc);
    }

    #endregion

    /// <summary>
    /// Renders the main content.
    /// </summary>
    protected virtual void RenderMainContent(DrawingContext dc)
    {
        System.Windows.Media.Geometry geometry = CreateGeometry();
        // The geometry actually drawn is stored in CachedGeometry, so it reflects the last render.
        CachedGeometry = geometry;
        DrawShape(dc, geometry);
    }

    /// <summary>
    /// Creates the geometry.
    /// </summary>
    /// <returns>The create geometry.</returns>
    protected virtual System.Windows.Media.Geometry CreateGeometry()
    {
        // For a non-embedded callout, the callout's ellipse is unioned with the shape geometry;
        // all other cases use the shape model geometry unchanged.
        System.Windows.Media.Geometry g = topicNodeViewModel.TopicShapeModel.Geometry;
        if (ViewModel.TopicNode.IsCallout
            && !IsEmbedded) {
            var callout = ViewModel.Connector as CalloutConnector;
            if (callout != null) {
                g = System.Windows.Media.Geometry.Combine(
                    g,
                    callout.GetEllipseForCombine(),
                    GeometryCombineMode.Union,
                    null);
            }
        }

        return g;
    }

    /// <summary>
    /// The render connector.
    /// </summary>
    protected virtual void RenderConnector()
    {
        // Nodes with no connector, or with a callout connector drawn as part of the geometry, get
        // no connector visual.
        if (topicNodeViewModel.Connector == null) {
            return;
        }

        if (topicNodeViewModel.Connector is CalloutConnector) {
            return;
        }

        if (ConnectorPart == null) {
            // The connector visual is created and registered with the container only once; later
            // calls reuse it.
            ConnectorUI = new ConnectorVisual();
            TopicVisual.ContainerVisual.AddConnectorVisual(ConnectorPart.Visual);
        }

        // The connector is positioned on the node before it renders.
        UpdateConnectorAndParts();

        ConnectorPart.Render(topicNodeViewModel);
    }

    /// <summary>
    /// Renders the attached content.
    /// </summary>
    /// <param name="dc">
    /// The dc.
    /// </param>
    protected virtual void RenderAttachedContent(DrawingContext dc)
    {
        // Overridable hook for drawing on top of the node; by default it draws only the dashed
        // link to the parent.
        RenderAttachedShapeConnectionToParent(dc);
    }

    /// <summary>
    /// The render attached shape connection to parent.
    /// </summary>
    /// <param name="dc">
    /// The dc.
    /// </param>
    protected virtual void RenderAttachedShapeConnectionToParent(DrawingContext dc)
    {
        // The link is drawn only for shape nodes that have a parent and are selected or have a
        // selected parent.
        if (!ViewModel.TopicNode.IsShape) {
            return;
        }

        if (!ViewModel.TopicNode.IsSelected && !ViewModel.TopicNode.IsParentSelected) {
            return;
        }

        if (ViewModel.ParentViewModel == null) {
            return;
        }

        // Moves the parent's coordinates into this node's space. Example: relative location (100,
        // 40) and parent centre (30, 20) give parentCenter (-70, -20).
        Vector offset = -ViewModel.LayoutNode.RelativeLocation.ToVector();
        Point parentCenter = ViewModel.ParentViewModel.LayoutNode.Center + offset;
        Point center = ViewModel.LayoutNode.Center;
        var parentPolygon = ViewModel.ParentViewModel.LayoutNode.ShapeOutline.GetTranslatedPolygon(
            offset,
            false);
        // The route is found from this node's outline, the translated parent outline and both
        // centres; only its line is drawn.
        var shapesInfo = CalloutConnector.CalculateRoute(
            ViewModel.LayoutNode.ShapeOutline,
            parentPolygon,
            parentCenter,
            center);

        // Need to create a new Pen from the style, because we need to adjust
        // the DashStyle, which is readonly
        Pen linkedNodePen = TopicNodeViewModel.SelectedPen.Clone();
        // The dash style is set on the clone, which is then frozen so it cannot change while it is
        // drawn.
        linkedNodePen.DashStyle = MineTro.Data.DashStylesHelper.ToMediaDashStyle(MineTro.Data.DashStyle.Dash);
        linkedNodePen.Freeze();

        dc.DrawLine(
            linkedNodePen,
            shapesInfo.Line.StartPoint,
            shapesInfo.Line.EndPoint);
    }

    #region Fields

    protected virtual void InvalidateRender()
    {
        // WPF elements may only be touched on their dispatcher thread, so a call from another
        // thread is posted to that thread.
        if (!this.Dispatcher.CheckAccess()) {
            this.Dispatcher.BeginInvoke(new Action(RenderNow));
            return;
        }
        RenderNow();
    }

    /// <summary>
    /// Forces a render - not to be used without alot of thought
    /// </summary>
    private void RenderNow()
    {
        // Invalidates every surface this part draws on: the content canvas, this element, the
        // hosted visual manager (also re-laid out), the renderer and the connector.
        if (ViewModel == null) {
            return;
        }
        var renderer = OutsideRenderingCanvas;
        RenderingHelper.InvalidateRender(renderer);
        RenderingHelper.InvalidateRender(this);
        if (hostedVisualMgr != null) {
            RenderingHelper.InvalidateRender(hostedVisualMgr);
            hostedVisualMgr.UpdateLayout();
        }

        if (nodeRenderer != null) {
            RenderingHelper.InvalidateRender(nodeRenderer);
        }

        if (ConnectorUI != null) {
            RenderingHelper.InvalidateRender(ConnectorUI.Visual);
        }
    }

    #endregion

    #endregion

    #region Backgroound Gradient
    // ++++ background gradient ++++
    private static Brush _glassOverlayBrush;

    /// <summary>
    /// Built on first use, then frozen and cached in a static field, so every node shares one
    /// unmodifiable brush.
    /// </summary>
    internal static Brush GlassBrush {
        get {
            if (_glassOverlayBrush != null) {
                return _glassOverlayBrush;
            }
            var LinearGradientBrush = new LinearGradientBrush {
                StartPoint = new Point(0.5, 0),
                EndPoint = new Point(0.5, 1)
            };
            // Top to bottom: white at alpha 195 fading to alpha 51 at the middle, a hard step to
            // transparent at the middle, then black at alpha 51 at the bottom.
            var gradientStops = new[] {
                new GradientStop(Color.FromArgb(195, 255, 255, 255), 0),
                new GradientStop(Color.FromArgb(51, 255, 255, 255), 0.5),
                new GradientStop(Colors.Transparent, 0.5),
                new GradientStop(Color.FromArgb(51, 0, 0, 0), 1)
            };
            gradientStops.ForEach(LinearGradientBrush.GradientStops.Add);
            LinearGradientBrush.Freeze();
            _glassOverlayBrush = LinearGradientBrush;
            return _glassOverlayBrush;
        }
    }
    #endregion

    #region Paint and Draw

    /// <summary>
    /// The draw shape.
    /// </summary>
    /// <param name="dc">
    /// The dc.
    /// </param>
    /// <param name="geometry">
    /// The geometry.
    /// </param>
    protected virtual void DrawShape(DrawingContext dc, System.Windows.Media.Geometry geometry)
    {
        // Draw order: fill, fill image, optional glass overlay, stroke, then the selection
        // outline, so each layer sits on the one before it.
        dc.DrawGeometry(ViewModel.Fill, null, geometry);
        dc.DrawGeometry(ViewModel.FillImage, null, geometry);

        if (ViewModel.TopicNode.CanHaveFill &&
            ViewModel.TopicNode.View.TopicNodeStyle.FillStyle.DrawsGlassyEffect) {
            if (ViewModel.Fill is SolidColorBrush) {
                // The overlay's opacity follows the fill's alpha; for example, alpha 128 gives ScA
                // of about 0.5, so the gloss is half as strong.
                dc.PushOpacity(((SolidColorBrush)ViewModel.Fill).Color.ScA);
            }
            else {
                // For gradient fills, the first stop's alpha sets the overlay opacity.
                var gradientBrush = ViewModel.Fill as GradientBrush;
                if (gradientBrush == null) {
                    return;
                }

                var gradientStop = gradientBrush.GradientStops.FirstOrDefault();
                if (gradientStop != null) {
                    dc.PushOpacity(gradientStop.Color.ScA);
                }
            }
            // Callouts get the gloss on the plain shape geometry only, not on the combined callout
            // ellipse.
            DrawGlassyOverlay(dc, ViewModel.TopicNode.IsCallout
                ? ViewModel.TopicShapeModel.Geometry
                : geometry);
            // Pop undoes the opacity pushed above.
            dc.Pop();
        }
        if (ViewModel.TopicNode.View.TopicNodeStyle.LineStyle.DrawsStroke) {
            // The view model's pen is cloned and the clone frozen for drawing.
            var renderPen = ViewModel.Stroke.Clone();
            renderPen.Freeze();
            dc.DrawGeometry(null, renderPen, geometry);
        }

        if (ViewModel.TopicNode.IsSelected) {
            // Selected nodes get an outline, using a separate pen while the node is being edited.
            dc.DrawGeometry(
                null,
                ViewModel.TopicNode.View.IsEditing
                    ? TopicNodeViewModel.SelectedPenEditing
                    : TopicNodeViewModel.SelectedPen,
                geometry);
        }
    }

    /// <summary>
    /// The draw glassy overlay.
    /// </summary>
    /// <param name="dc">
    /// The dc.
    /// </param>
    /// <param name="geometry">
    /// The geometry.
    /// </param>
    protected virtual void DrawGlassyOverlay(DrawingContext dc, System.Windows.Media.Geometry geometry)
    {
        // Fills the geometry with the shared glass gradient and draws no outline.
        dc.DrawGeometry(GlassBrush, null, geometry);
    }
    #endregion

    /// <summary>
    /// Gets the visual.
    /// </summary>
    public UIElement AsUIElement
    {
        get {
            // The part is itself the UI element.
            return this;
        }
    }

    /// <summary>
    /// Only parts that currently exist in contents can be fetched; any other kind throws, with the
    /// enum name appended to the message.
    /// </summary>
    public virtual UIElement GetPartElement(PartsEnum partEnum)
    {
        if (!contents.ContainsKey(partEnum)) {
            throw new ApplicationException(ResourceStrings.GetDecodedString(29853) + partEnum.ToString());
        }

        return contents[partEnum];
    }
}
