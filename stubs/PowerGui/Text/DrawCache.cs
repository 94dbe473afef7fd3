// Stand-in for PowerGui.Text (not served by any registry): what a view keeps between paints; this
// stand-in paints directly and keeps nothing in it.
namespace PowerGui.Text
{
	public class DrawCache
	{
	}
}
