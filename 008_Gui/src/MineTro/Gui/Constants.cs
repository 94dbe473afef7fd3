/*
 * Declares the enumerations and delegate types shared by the GUI code: drawing styles, layout and
 * ordering choices, resize knob selection, include flags for script and text export, and callback
 * signatures for sizing text and setting a text selection in a map. Several enums start at 1, so
 * their default value of zero matches no named member.
 */
using System;
using System.Drawing;
using GNUstep.Foundation;

namespace MineTro.GUI
{
	#region Enumerations
	public enum BOUNDARY_CORNER
	{
		ROUNDED				= 0,
		SQUARE,
		CHAMFERED
	}
	public enum BRANCH_EXPANDS
	{
		LEFT				= 0,
		RIGHT,
		BOTH_SIDES
	}
	public enum DGCM
	{
		RAINBOW				= 1,
		FIXED_COLOR			= 2,
		INTERPOLATED		= 3,
		INHERITED			= 4
	}
	public enum CORNER
	{
		SQUARE				= 0,
		ROUNDED,
		CHAMFERED,
		ANGLED,
		WAVY_BORDER
	}
	public enum GRAPHIC_CLASS
	{
		LINE				= 1,
		RECTANGLE,
		OVAL,
		IMAGE,
		FLEXIBRANCH,
		CLOUD,
		CUSTOM,
		TEXT,
		WINDOWS_IMAGE
	}
	public enum LAYOUT
	{
		FREEDOM				= 1,
		LOOSE,
		TIGHT,
		INHERITED
	}
	public enum LINE_TERMINAL
	{
		NONE				= 0,
		ARROW,
		OVAL,
		RECTANGLE,
		DIAMOND
	}
	/// <summary>
	/// Each knob is one bit, and the bits can be combined; the lowest bit, 1, is not used by any
	/// knob. AllKnobs sets all 32 bits, so it also matches bits that no knob uses.
	/// </summary>
	[Flags]
	public enum NMKnobMasks : uint
	{
		NoneMask			= 0,
		UpperLeft			= 2,
		UpperMiddle			= 4,
		UpperRight			= 8,
		MiddleLeft			= 16,
		MiddleRight			= 32,
		LowerLeft			= 64,
		LowerMiddle			= 128,
		LowerRight			= 256,
		AllKnobs			= 0xFFFFFFFF
	}
	public enum NM_LINE
	{
		SOLID				= 1,
		DOTS,
		SHORT_DASH,
		SHORT_DASH_DOT,
		LONG_DASH,
		LONG_DASH_DOT,
		LONG_DASH_DOT_DOT,
		NONE
	}
	public enum NMHYPERLINK
	{
		FILE				= 1,
		URL,
		NMDOC_URL,
		NMDOC_FILE,
		MAIL
	}
	/// <summary>
	/// Names a single knob numbered 1 to 8, not a combination of bits. For example, UpperMiddle is
	/// 2 here but 4 in NMKnobMasks.
	/// </summary>
	public enum NMKnobs : uint
	{
		None				= 0,
		UpperLeft			= 1,
		UpperMiddle,
		UpperRight,
		MiddleLeft,
		MiddleRight,
		LowerLeft,
		LowerMiddle,
		LowerRight
	}
	public enum ORDER_GRAPHICS
	{
		CW_VERTICAL			= 1,
		CW_HORIZONTAL,
		BOTH_SIDES_RIGHT,
		BOTH_SIDES_LEFT,
		INHERITED
	}
	public enum REORDER_GRAPHICS
	{
		MOVE_FORWARD		= 0,
		MOVE_BACKWARD,
		MOVE_TO_FRONT,
		MOVE_TO_BACK
	}
	[Flags]
	public enum SCRIPT_EXPORT
	{
		None							= 0,
		INCLUDE_TEXT					= 1,
		INCLUDE_LONG_TEXT				= 2,
		INCLUDE_ATTACHED_TEXT			= 4,
		INCLUDE_BRANCHES_WITHOUT_SCRIPT	= 8,
		INCLUDE_HIDDEN_BRANCHES			= 16,
		INCLUDE_DISABLED_BRANCHES		= 32,
		INCLUDE_RTF_COMMANDS			= 64,
		/// <summary>
		/// 127 is the seven flags 1, 2, 4, 8, 16, 32 and 64 combined.
		/// </summary>
		All								= 127
	}
	[Flags]
	public enum SW_INCL
	{
		None				= 0,
		LONG_TEXT			= 8,
		MM_TEXT				= 16,
		ALL_SCRIPT			= 32,
		ATTACHED_GR_TEXT	= 1,
		BR_WO_SCRIPT		= 2,
		HIDDEN				= 4,
		All					= 63
	}
	public enum TEXT_REL_POS
	{
		ABOVE				= 1,
		CENTER,
		BELOW
	}
	public enum TEXT
	{
		ON_TOP,
		INSIDE
	}
	[Flags]
	public enum TX_INCL
	{
		None				= 0,
		LONG_TEXT			= 1,
		ATTACHED_GR_TEXT	= 2,
		SW_SCRIPT			= 4,
		HIDDEN				= 8,
		BR_TEXT				= 16,
		/// <summary>
		/// 31 is 1 + 2 + 4 + 8 + 16, every flag above.
		/// </summary>
		All					= 31
	}
	#endregion
	#region Delegates
	public delegate void EmptyMethod();
	public delegate SizeF RequiredSizeForWidth(float maxWidth, NSAttributedString str, SizeF minSize, SizeF maxSize);
	public delegate void SetTextSelection(MineTro.Data.NMMap map, int anchor, int leading);
	#endregion
}
