// Stand-in for DevComponents DotNetBar (not served by any registry): what a button item shows.
namespace DevComponents.DotNetBar
{
	public enum eButtonStyle
	{
		Default,
		ImageAndText
	}
}
