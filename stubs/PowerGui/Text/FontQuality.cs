// Stand-in for PowerGui.Text (not served by any registry): how glyphs are smoothed when painted.
namespace PowerGui.Text
{
	public enum FontQuality
	{
		Default,
		AntiAliased,
		Best
	}
}
