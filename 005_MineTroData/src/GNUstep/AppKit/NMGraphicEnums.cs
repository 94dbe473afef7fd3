/*
 * Declares enumerations shared by the data layer: two mirror AppKit text settings under
 * GNUstep.AppKit, and the rest cover map layout, graphics, export filters, knobs and hyperlinks.
 * Several are [Flags] sets whose All or aggregate members are ORs of their single bits. Several
 * start at 1, so their default value 0 has no name.
 */
using System;
using GNUstep.AppKit;
using MineTro.Common;
using MineTro.Data.Utils;

namespace GNUstep.AppKit
{
	public enum NSWritingDirection
	{
		NSWritingDirectionLeftToRight = 0,
		NSWritingDirectionRightToLeft = 1,
		NSWritingDirectionNatural = -1
	}

	public enum NSTextAlignment {
		NSLeftTextAlignment = 0, 
		NSRightTextAlignment = 1, 
		NSCenterTextAlignment = 2, 
		NSJustifiedTextAlignment = 3, 
		NSNaturalTextAlignment = 4, 
	}
}

namespace MineTro.Data
{
	public enum NavigateDirection
	{
		Up,
		Down,
		Left,
		Right
	}

	[Flags]
	public enum SW_INCL 
	{
		None				= 0,
		/// <summary>
		/// All is 0x3F, the OR of the six single-bit members below, so All &amp; x keeps every
		/// known bit of x.
		/// </summary>
		All						= 0x0000003F,
		ATTACHED_GR_TEXT	= 0x00000001,
		BR_WO_SCRIPT  		= 0x00000002,
		HIDDEN				= 0x00000004,
		LONG_TEXT			= 0x00000008,
		MM_TEXT				= 0x00000010,
		ALL_SCRIPT			= 0x00000020,
	}
	
	public enum TEXT_POSITION
	{
		ON_TOP	= 0,
		INSIDE		= 1
	}
	
	public enum MarginUnit
	{
		Inch,
		Centimetre,
		Points
	}
	
	[Flags]
	public enum TX_INCL 
	{
		None				= 0,
		/// <summary>
		/// All is 0x1F, the OR of the five members below.
		/// </summary>
		All					= 0x0000001F,
		LONG_TEXT			= 0x00000001,
		ATTACHED_GR_TEXT	= 0x00000002,
		SW_SCRIPT			= 0x00000004,
		HIDDEN				= 0x00000008,
		BR_TEXT			  = 0x00000010,
	}
	
	[Flags]
	public enum SCRIPT_EXPORT 
	{
		None							= 0,
		/// <summary>
		/// All is 0x7F, the OR of the seven INCLUDE_ bits below.
		/// </summary>
		All								= 0x0000007F,
		INCLUDE_TEXT					= 0x00000001,
		INCLUDE_LONG_TEXT				= 0x00000002,
		INCLUDE_ATTACHED_TEXT			= 0x00000004,
		INCLUDE_BRANCHES_WITHOUT_SCRIPT	= 0x00000008,
		INCLUDE_HIDDEN_BRANCHES			= 0x00000010,
		INCLUDE_DISABLED_BRANCHES		= 0x00000020,
		INCLUDE_RTF_COMMANDS			= 0x00000040,
	}
	
	public enum RectSide
	{
		Top			= 0x00,
		Bottom		= 0x01,
		Left		= 0x02,
		Right		= 0x03
	}
	
	public enum ImageTileMode 
	{
		InCenterTile,
		CenterTile,
		ImageBackground
	}

	public enum BranchExpands
	{
		Left		= 0x00,		// Child subbranches will appear only on the left side
		Right		= 0x01,		// Child subbranches will appear only on the Right side
		BothSides	= 0x02		// Child subbranches will appear on the both side with alternating policy
	}
	
	public enum NMKnob: uint 
	{
		None				= 0,
		UpperLeft			= 1,
		UpperMiddle			= 2,
		UpperRight			= 3,
		MiddleLeft			= 4,
		MiddleRight			= 5,
		LowerLeft			= 6,
		LowerMiddle			= 7,
		LowerRight			= 8,
		LeftPoint			= 9,
		RightPoint			= 10,
		InnerEndLeft		= 11,
		InnerEndRight		= 12,
		Intermediate1		= 13,
		Intermediate2		= 14,
	} 
	
	[Flags]
	public enum NMKnobMasks: uint
	{
		NoneMask			= 0x0,
		/// <summary>
		/// Each mask is 1 shifted left by the matching NMKnob value: UpperLeft 1 gives 0x2 and
		/// LowerRight 8 gives 0x100, so bit 0 stays unused.
		/// </summary>
		UpperLeft			= 0x2,
		UpperMiddle			= 0x4,
		UpperRight			= 0x8,
		MiddleLeft			= 0x10,
		MiddleRight			= 0x20,
		LowerLeft			= 0x40,
		LowerMiddle			= 0x80,
		LowerRight			= 0x100,
		/// <summary>
		/// Sets every bit of the uint, including bits that no named knob uses.
		/// </summary>
		AllKnobs			= UInt32.MaxValue
	}
	
	[Flags]
	public enum GraphicEnumFlags
	{
		/// <summary>
		/// The bits from 0x01 to 0x10 are enumeration options, while the bits from 0x0400 to 0x4000
		/// pick graphic kinds.
		/// </summary>
		FrontToBack = 0x01,
		IncludeHidden = 0x02,
		IncludeSubbranch = 0x04,
		MainGraphics = 0x0400,
		LinkLines = 0x0800,
		Boundaries = 0x1000,
		Adornments = 0x2000,
		AttachedGraphics = 0x4000,
		/// <summary>
		/// 0x6400 = MainGraphics 0x0400 | Adornments 0x2000 | AttachedGraphics 0x4000, which leaves
		/// out LinkLines and Boundaries.
		/// </summary>
		AllBranchGraphics = 0x6400,
		/// <summary>
		/// 0x7C00 is the OR of all five graphic-kind bits from 0x0400 to 0x4000.
		/// </summary>
		AllGraphics = 0x7C00,
		IncludeEnclosedImage = 0x08,
		IncludeEnclosedTextBelow = 0x10
		
	}
	
	public enum GRAPHIC_CLASS
	{
		/// <summary>
		/// Numbering starts at 1, so default(GRAPHIC_CLASS) is the unnamed value 0.
		/// </summary>
		LINE			= 0x01,
		RECTANGLE		= 0x02,
		OVAL			= 0x03,
		IMAGE			= 0x04,
		FLEXIBRANCH	= 0x05,
		CLOUD			= 0x06,
		CUSTOM		= 0x07,
		TEXT			= 0x08,
		WINDOWS_IMAGE	= 0x09,
		BOUNDARY		= 0x0A,
	}
	public enum LayoutAssistanceMode 
	{
		FreeLayout = 1,
		AssistedLayout,
		ControlledLayout,
	}

	public enum BranchOrderingMode 
	{
		ClockwiseFromVertical = 1,
		ClockwiseFromHorizontal,
		DownBothSidesRightFirst,
		DownBothSidesLeftFirst,
		Inherited
	}

	public enum ConnectionSide {
		NoOverride,
		Natural,
		Left,
		Right,
		Top,
		Bottom,
		VerticalSpread,
		HorizontalSpread
	}
	
	public enum CornerStyle
	{
		Square, 
		Rounded, 
		Chamfered,
		Angled, 
		Wavy
	}
	
	public enum GraphicOverlayType
	{
		NoOverlay = 0,
		Glass = 0x01,
	}

	public enum GraphicColoringMode
	{
		Rainbow = 1,
		Fixed,
		Interpolated
	}

	public enum OutlineFormat
	{
		Numeric,
		UpperCaseAlpha,
		LowerCaseAlpha,
		UpperCaseRoman,
		LowerCaseRoman
	}
	
	public enum EnclosedImageLayoutMode
	{
		Fill,
		Fit,
		Stretch
	}

	public enum LinkLineArrowStyle
	{
		None,
		Arrow,
		Oval,
		Rectangle,
		Diamond
	}

	internal enum FlipTo 
	{
		None = 0x00,
		Right = 0x01,
		Left = 0x02
	}
	
	public enum LinkLineColorMode 
	{
		StartColor, 
		EndColor, 
		DefinedColor
	}

	public enum SuffixImageType 
	{
		Hyperlink = 0,
		AttachedText = 1,
		ScreenWriter = 2,
		Checkbox = 3,
		PercentComplete = 4,
		Priority = 5,
		AllocatedResources = 6,
		/// <summary>
		/// Last is 7, one past the final image type, so it equals the count of real members.
		/// </summary>
		Last
	}
	
	public enum NMHyperlinkLinkType
	{
		/// <summary>
		/// Starts at 1. NMHyperlink writes and reads this as its int value, so these numbers appear
		/// in stored XML.
		/// </summary>
		File = 1,
		Url,
		MineTroDocumentUrl,
		MineTroDocumentFile,
		EMail
	}
	
	public enum TextRelativePosition
	{
		Above = 1,
		Centered,
		Below
	}
}
