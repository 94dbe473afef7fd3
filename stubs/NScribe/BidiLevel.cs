// Stand-in for NScribe (not served by any registry): the paragraph reading direction.
namespace NScribe
{
	public enum BidiLevel
	{
		LeftToRight = 0,
		RightToLeft = 1
	}
}
