// Stand-in for PowerGui.Controls (not served by any registry): a view that edit commands act on.
namespace PowerGui.Controls
{
	public interface IEditTarget
	{
		void Delete();
	}
}
