// Stand-in for NScribe (not served by any registry): the horizontal alignment of a paragraph.
namespace NScribe
{
	public enum TextAlignment
	{
		Near = 0,
		Center = 1,
		Far = 2
	}
}
