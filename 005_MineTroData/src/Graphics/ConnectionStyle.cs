namespace MineTro.Data.Graphics
{
	/// <summary>
	/// The line drawn from a branch to its parent. NoOverride follows the children connection
	/// style of the nearest parent that sets one.
	/// </summary>
	public enum ConnectionStyle
	{
		NoOverride,
		NoLine,
		Straight,
		Arc,
		Elbow,
		RoundedElbow,
		ShearedElbow,
		Angle
	}
}
