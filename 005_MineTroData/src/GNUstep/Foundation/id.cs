namespace GNUstep.Foundation
{
	/// <summary>
	/// Any Foundation object: what dictionaries, arrays and notifications hold.
	/// </summary>
	public interface id
	{
	}
}
