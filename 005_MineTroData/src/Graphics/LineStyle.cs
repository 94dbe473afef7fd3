namespace MineTro.Data.Graphics
{
	/// <summary>
	/// The dash pattern of a graphic's stroke, or no stroke, saved in documents as its number.
	/// </summary>
	public enum LineStyle
	{
		Solid,
		Dots,
		Dashes,
		Dash_Dot,
		Long_Dash,
		Long_Dash_Dot,
		Long_Dash_Dot_Dot,
		NoLine
	}
}
