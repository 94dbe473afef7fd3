/*
 * Lists the units in which print margins can be given.
 */
namespace MineTro.GUI.Printing
{
	public enum MarginUnit
	{
		Inch,
		Centimetre,
		Points
	}
}
