// Stand-in for PowerGui.Text (not served by any registry): typed access to a paragraph style table.
using System.Collections;

namespace PowerGui.Text
{
	public class LineStyle
	{
		public int FirstLineIndent { get; set; }

		public int LineIndent { get; set; }

		/// <summary>A style table with only the keys named in the mask.</summary>
		public Hashtable ToHastable(LineStyleFlag mask)
		{
			Hashtable result = new Hashtable();
			if ((mask & LineStyleFlag.FirstLineIndent) != 0)
				result[LineStyleFlag.FirstLineIndent] = FirstLineIndent;
			if ((mask & LineStyleFlag.LineIndent) != 0)
				result[LineStyleFlag.LineIndent] = LineIndent;
			return result;
		}
	}
}
