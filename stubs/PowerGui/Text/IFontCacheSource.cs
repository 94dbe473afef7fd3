// Stand-in for PowerGui.Text (not served by any registry): hands out the font cache to use.
namespace PowerGui.Text
{
	public interface IFontCacheSource
	{
		FontCache FontCache { get; }
	}
}
