using MineTro.Utils;

namespace MineTro.Data
{
	/// <summary>
	/// The list of the objects a document element holds (maps, branches, graphics, notes,
	/// hyperlinks, resources), undone through the owner's undo manager.
	/// </summary>
	public class CommonDataObjectCollection<T> : UndoAbleList<T>
	{
		public CommonDataObjectCollection(IUndoSource owner)
			: base(owner)
		{
		}
	}
}
