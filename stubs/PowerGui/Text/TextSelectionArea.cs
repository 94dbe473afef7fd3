// Stand-in for PowerGui.Text (not served by any registry): the area that a selection covers, as a
// document UI reports it; it holds nothing that a caller reads.
namespace PowerGui.Text
{
	public class TextSelectionArea
	{
	}
}
