/*
 * A topic node part that contributes nothing: never highlighted, no part elements, no search
 * targets, no adornments, and search matches are ignored.
 */
using System.Collections.Generic;
using System.Windows;
using MineTro.Gui.Controls;
using MineTro.Gui.View;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Search;

internal class EmptyTopicNode : TopicNodePart
{
	#region Ctor

	public EmptyTopicNode(TopicNodeVisual visual) : base(visual, false)
	{
	}

	#endregion
	protected override FrameworkElement CreateTextPart(INodePart iNodePart)
	{
		return null;
	}

	public override bool IsHighlighted
	{
		get { return false; }
	}

	public override UIElement GetPartElement(PartsEnum part)
	{
		return null;
	}

	public override void HighlightSearchResult(SearchResultDescriptor result)
	{
		
	}

	/// <summary>
	/// Returns null rather than an empty sequence, so callers must check before enumerating.
	/// </summary>
	public override IEnumerable<object> GetSearchTargets()
	{
		return null;
	}

	/// <summary>
	/// Unlike GetSearchTargets, this yields an empty sequence.
	/// </summary>
	public IEnumerable<AdornmentVisual> GetAdornments()
	{
		yield break;
	}
}
