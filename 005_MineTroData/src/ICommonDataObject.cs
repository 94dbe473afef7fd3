/*
 * An undo-capable data object contract that adds a display name.
 */
using MineTro.Utils;

namespace MineTro.Data
{
	public interface ICommonDataObject: IUndoSource
	{
		string FriendlyName { get; }
	}
}
