/*
 * Defines an attached property that lets any WPF element carry a TopicNode as its drag-and-drop
 * target, with static get and set accessors.
 */
using System.Windows;
using MineTro.Data;

namespace MineTro.Gui
{
	public class TopicDragAndDropAttachedPropertyHelper : DependencyObject
	{
		/// <summary>
		/// The default is null, so elements that never had the property set report no target node.
		/// </summary>
		public static readonly DependencyProperty DragAndDropTargetNodeProperty =
			DependencyProperty.RegisterAttached("DragAndDropTargetNode", typeof (TopicNode), typeof (TopicDragAndDropAttachedPropertyHelper),
												new UIPropertyMetadata(null));

		public static TopicNode GetDragAndDropTargetNode(DependencyObject obj)
		{
			return (TopicNode) obj.GetValue(DragAndDropTargetNodeProperty);
		}

		public static void SetDragAndDropTargetNode(DependencyObject obj,TopicNode value)
		{
			obj.SetValue(DragAndDropTargetNodeProperty,value);
		}
	}
}
