/*
 * Time units for resource durations. Numbering starts at 1, leaving 0 unnamed.
 */
namespace MineTro.Data
{
	public enum ResourcesDurationUnit
	{
		Minutes = 1,
		Hours,
		Days,
		Weeks,
		Months,
		Years
	}
}
