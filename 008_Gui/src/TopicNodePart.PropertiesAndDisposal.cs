using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Artefact.Animation;
using MineTro;
using MineTro.Extensibility;
using MineTro.Gui.Controls;
using MineTro.Gui.View;
using MineTro.Gui.ViewModel;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Gui.ViewModel.Shapes;
using MineTro.Search;
using MineTro.Utils;
using LocalizeStringExtension = MineTro.LocalizeStringExtension;

/// <summary>
/// This class is the user interface element for the view portion of the MVVM pattern.
/// </summary>
abstract partial class TopicNodePart : Canvas, INodeVisual, IDisposable
{
    /// <summary>
    /// Gets or sets the canvas where the shape is rendered to.
    /// </summary>
    internal OutsideRenderingCanvas OutsideRenderingCanvas { get; set; }

    /// <summary>
    /// Gets or sets the canvas that hold the content for the shape.
    /// </summary>
    internal Canvas PartsCanvas { get; private set; }

    /// <summary>
    /// Gets the content for the shape.
    /// </summary>
    public Dictionary<PartsEnum, FrameworkElement> Parts
    {
        get
        {
            return this.contents;
        }
    }

    /// <summary>
    /// Gets the shape attributes and converts it into a visual data.
    /// </summary>
    private TopicNodeViewModel topicNodeViewModel;

    /// <summary>
    /// The shape
    /// </summary>
    private ShapeBase shapeBase;

    /// <summary>
    /// The connector element.
    /// </summary>
    private ConnectorBase2 ConnectorUI;

    protected ConnectorBase2 ConnectorPart
    {
        get
        {
            return ConnectorUI;
        }
    }

    internal TopicNodeViewModel ViewModel
    {
        get
        {
            return topicNodeViewModel;
        }
    }

    internal ShapeBase ShapeModel
    {
        get
        {
            return shapeBase;
        }
    }

    protected TopicNodeVisual TopicVisual { get; private set; }

    protected bool IsEmbedded { get; private set; }

    /// <summary>
    /// Create the Text part.
    /// </summary>
    protected abstract FrameworkElement CreateTextPart(INodePart iNodePart);

    public abstract bool IsHighlighted { get; }

    public abstract void HighlightSearchResult(SearchResultDescriptor descriptor);

    public abstract IEnumerable<object> GetSearchTargets();

    /// <summary>
    /// Gets the geometry for this visual.
    /// </summary>
    internal System.Windows.Media.Geometry CachedGeometry { get; private set; }

    private TopicNodeRenderer nodeRenderer;

    private OffscreenNodeVisual hostedVisualMgr;

    /// <summary>
    /// Convert a topic or a topic's visual to the image.
    /// </summary>
    public virtual UIElement RenderTarget
    {
        get{
            if (topicNodeViewModel.TopicNode.IsCallout) {
                if (hostedVisualMgr == null) {
                    hostedVisualMgr = new OffscreenNodeVisual(TopicVisual, true);
                    hostedVisualMgr.Arrange(topicNodeViewModel.VisualRect);
                    hostedVisualMgr.UpdateLayout();
                    hostedVisualMgr.InvalidateVisual();
                }

                return hostedVisualMgr;
            }
            return OutsideRenderingCanvas;
        }
    }
    
    /// <summary>
    /// Gets the adornment elements.
    /// </summary>
    public virtual IEnumerable<AdornmentVisual> GetAdornmentVisuals()
    {
        var uiElement = (Panel)GetPartElement(PartsEnum.Adornments);
        if (uiElement == null) {
            yield break;
        }

        foreach (var adornmentVisual in uiElement.Children.Cast<AdornmentVisual>()) {
            yield return adornmentVisual;
        }
    }

    /// <summary>
    /// Gets the animations when an item is added or removed.
    /// </summary>
    /// <param name="present">The direction of the change.</param>
    /// <param name="secondsPresenceChanged">The time of the presence change.</param>
    /// <param name="secondsTransition">The transition time.</param>
    /// <param name="duration">The duration.</param>
    /// <returns>
    /// An ease object or null if there is no animations.
    /// </returns>
    public virtual EaseObject CreateEaseObject(AnimationDirection present, double secondsPresenceChanged, double secondsTransition, out double duration)
    {
        duration = 0;
        return null;
    }

    public ConnectorBase2 GetConnectorPart()
    {
        return ConnectorPart;
    }

    public void ReleaseConnector()
    {
        DetachConnectorVisual();
    }

    /// <summary>
    /// Creates context menu items for the spelling error at the caret.
    /// </summary>
    /// <param name="spellingCheckRichTextBox">The current spell check search.</param>
    protected IEnumerable<object> CreateSpellingMenuItems(RichTextBox spellingCheckRichTextBox)
    {
        var result = new List<object>();

        // build the spell check context menu
        var currentSpellingError = spellingCheckRichTextBox.GetSpellingError(spellingCheckRichTextBox.CaretPosition);
        if (currentSpellingError == null) {
            return null;
        }

        if (currentSpellingError.Suggestions.IsEmpty()) 
        {
            result.Add(new MenuItem { Header = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29883)), FontWeight = FontWeights.Bold, IsEnabled = false });
        }
        else
        {
            foreach (var suggestion in currentSpellingError.Suggestions)
            {
                var item = suggestion;
                result.Add(new MenuItem { Header = item, FontWeight = FontWeights.Bold, Command = EditingCommands.CorrectSpellingError, CommandParameter = item});
            }
        }

        result.Add(new Separator());
        result.Add(new MenuItem { Header = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString(29905)), Command = EditingCommands.IgnoreSpellingError });

        return result;
    }

    /// <summary>
    /// Dispose the visual and any underlying objects.
    /// </summary>
    public virtual void Dispose()
    {

        if (this.topicNodeViewModel == null) {
            return;
        }

        DetachConnectorVisual();

        foreach (var r in this.contents.Values.ToArray()) {
            if (r is IDisposable) {
                var fr = (IDisposable)r;
                fr.Dispose();
            }
        }
        
        this.contents.Clear();
        
        if (nodeRenderer != null) {
            nodeRenderer.Dispose();
        }
        nodeRenderer = null;

        this.shapeBase = null;
        this.topicNodeViewModel = null;

        if (hostedVisualMgr != null){
            hostedVisualMgr.Dispose();
            hostedVisualMgr = null;
        }
    }

    /// <summary>
    /// Removes any connector related stuff from its containing canvas.
    /// </summary>
    protected void DetachConnectorVisual()
    {
        UnSubscribeToViewModelEvents();

        if (ConnectorUI == null) {
            return;
        }

        TopicVisual.ContainerVisual.RemoveConectorVisual(ConnectorUI.Visual);

        ConnectorUI = null;
    }
}
