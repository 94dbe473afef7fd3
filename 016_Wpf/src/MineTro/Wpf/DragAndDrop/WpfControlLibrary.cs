/*
 * Declares contracts for drag-and-drop between WPF elements. A source advisor decides what can be
 * dragged and what data it carries. A target advisor vets the dropped data, supplies feedback
 * visuals and places the drop. Also declares a vertex-moved callback and direction enums for
 * transitions.
 */
namespace MineTro.Wpf.DragAndDrop
{
	public interface IDragSourceAdvisor
	{
		System.Windows.UIElement SourceUI { get; set; }

		System.Windows.DragDropEffects SupportedEffects { get; }

		System.Windows.DataObject GetDataObject(System.Windows.UIElement draggedElement);

		void FinishDrag(System.Windows.UIElement draggedElement, System.Windows.DragDropEffects finalEffects);

		bool IsDraggable(System.Windows.UIElement dragElement);

		System.Windows.UIElement GetTopContainer();

		System.Windows.UIElement GetDraggableElementAtMousePosition();
	}

	public interface IDropTargetAdvisor
	{
		System.Windows.UIElement TargetUI { get; set; }

		bool ApplyMouseOffset { get; }

		/// <summary>
		/// Returns whether the drag data is acceptable, and through preferTarget may name a
		/// different element to receive the drop.
		/// </summary>
		bool IsValidDataObject(System.Windows.DragEventArgs e, out System.Windows.UIElement preferTarget);

		void OnDropCompleted(System.Windows.UIElement target, System.Windows.DragEventArgs e, System.Windows.Point dropPoint);

		System.Windows.UIElement GetVisualFeedback(System.Windows.IDataObject obj);

		System.Windows.UIElement GetTopContainer();

		System.Windows.Documents.Adorner GetTargetAdorner(System.Windows.UIElement target, System.Windows.IDataObject obj);

		/// <summary>
		/// Maps the suggested point to the final drop position on target.
		/// </summary>
		System.Windows.Point GetDropLocation(System.Windows.UIElement target, System.Windows.Point suggestedPoint, System.Windows.DragEventArgs e);

		void OnDropCancelled();
	}

	public interface IPreviewArea
	{
		System.Windows.Rect PreviewArea { get; }
	}
}

namespace MineTro.Wpf.FlexibleLine
{
	/// <summary>
	/// Called with the controller whose vertex moved and the vertex's new position.
	/// </summary>
	public delegate void VertexChangedCallback(DragPointController sender, System.Windows.Point newPosition);
}

namespace MineTro.Wpf.Transition
{
	public enum RotateDirection
	{
		Up,
		Down,
		Left,
		Right
	}

	public enum TransitionDirection
	{
		Forward,
		Backward
	}
}
