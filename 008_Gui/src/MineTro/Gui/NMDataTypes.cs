/*
 * Holds named string constants for the GUI's data kinds; ImageData maps to "BitmapData", so
 * compare against the field, not its name.
 */
namespace MineTro.GUI
{
	public static class NMDataTypes
	{
		public static readonly string Adornment = "Adornment";
		public static readonly string OutlineNumber = "OutlineNumber";
		public static readonly string ImageData = "BitmapData";
		public static readonly string NamedImageData = "NamedImageData";
		public static readonly string XmlMapBranch = "XmlMapBranch";
		public static readonly string XmlGraphic = "XmlGraphic";
		public static readonly string NMGraphic = "NMGraphic";
		public static readonly string NMMapBranch = "NMMapBranch";
	}
}
