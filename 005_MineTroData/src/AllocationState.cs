namespace MineTro.Data
{
	/// <summary>
	/// Whether a font is held by a font set (Reserved), which alone may name it.
	/// </summary>
	public enum AllocationState
	{
		Free,
		Reserved
	}
}
