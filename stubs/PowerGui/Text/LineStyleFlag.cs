// Stand-in for PowerGui.Text (not served by any registry): the keys of a paragraph style.
using System;

namespace PowerGui.Text
{
	[Flags]
	public enum LineStyleFlag
	{
		Alignment = 0x1,
		BidiLevel = 0x2,
		LineIndent = 0x4,
		FirstLineIndent = 0x8
	}
}
