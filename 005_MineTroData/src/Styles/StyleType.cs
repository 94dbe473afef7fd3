/*
 * Kinds of style: for graphics, for a whole map, or for link lines.
 */
namespace MineTro.Data.Styles
{
	public enum StyleType
	{
		Graphic,
		Map,
		LinkLines
	}
}
