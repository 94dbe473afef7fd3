// Stand-in for PowerGui.Utils (not served by any registry): a message the user interface acts on.
namespace PowerGui.Utils
{
	public delegate void UIMessage();
}
