using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MineTro.Controller;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;

namespace MineTro.Gui
{
	/// <summary>
	/// Binds the topic commands to an outline view, acting on the topics selected in it.
	/// </summary>
	internal class OutlineViewCommandBindings : ISelectionService
	{
		readonly OutlineView _outlineView;

		OutlineViewCommandBindings( OutlineView outlineView )
		{
			_outlineView = outlineView;
		}

		public static void AddCommandBindings( UIElement target, OutlineView outlineView )
		{
			TopicNodeCommandBindings.AddCommandBindings( target, new OutlineViewCommandBindings( outlineView ), false );
		}

		public IEnumerable<IMap> SelectedMaps
		{
			get { return _outlineView.Root == null ? new IMap[ 0 ] : new IMap[] { _outlineView.Root.Map }; }
		}

		public IEnumerable<ITopicNode> SelectedTopicNodes
		{
			get { return _outlineView.Selection.Cast<ITopicNode>(); }
		}

		public event EventHandler SelectedMapsChanged { add { } remove { } }

		public event EventHandler SelectedTopicNodesChanged { add { } remove { } }

		public void Select( IEnumerable<ITopicNode> nodes )
		{
			_outlineView.Select( nodes.Cast<TopicNode>() );
		}

		public void Select( IMap map )
		{
			_outlineView.Root = ( ( Map )map ).RootTopic;
		}
	}
}
