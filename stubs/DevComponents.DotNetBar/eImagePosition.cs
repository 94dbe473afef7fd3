// Stand-in for DevComponents DotNetBar (not served by any registry): where a button item shows its image beside its text.
namespace DevComponents.DotNetBar
{
	public enum eImagePosition
	{
		Left
	}
}
