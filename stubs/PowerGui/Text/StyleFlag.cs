// Stand-in for PowerGui.Text (not served by any registry): the keys of a character style.
using System;

namespace PowerGui.Text
{
	[Flags]
	public enum StyleFlag
	{
		Bold = 0x1,
		Italic = 0x2,
		FontFamily = 0x4,
		EmSize = 0x8,
		FontSize = EmSize,
		ForegroundColor = 0x10,
		TextColor = ForegroundColor,
		Underline = 0x20,
		UnderlineColor = 0x40,
		Strikethrough = 0x80,
		StrikethroughColor = 0x100,
		Kerning = 0x200,
		Baseline = 0x400,
		/// <summary>The address that the characters link to.</summary>
		Link = 0x800
	}
}
