/*
 * Flag set over the upper sixteen bits of a uint, with single bits and combined masks.
 */
using System;

[Flags]
internal enum BitFlags : uint
{
	None = 0u,

	Bit31 = 0x80000000u,

	Bit30 = 0x40000000u,

	Bit29 = 0x20000000u,

	Bit28 = 0x10000000u,

	Bit27 = 0x8000000u,

	Bit26 = 0x4000000u,

	Bit25 = 0x2000000u,

	Bit24 = 0x1000000u,

	Bit23 = 0x800000u,

	Bit22 = 0x400000u,

	Bit21 = 0x200000u,

	Bit20 = 0x100000u,

	Bit19 = 0x80000u,

	Bit18 = 0x40000u,

	Bit17 = 0x20000u,

	Bit16 = 0x10000u,

	/// <summary>
	/// Several members repeat the value of another member, so they are interchangeable as values.
	/// </summary>
	Bit17Alias = 0x20000u,

	Bit16Alias = 0x10000u,

	Bits22To23 = 0xC00000u,

	Zero = 0u,

	Bit29Alias = 0x20000000u,

	Bit18Alias = 0x40000u,

	Composite0CF0000 = 0xCF0000u,

	Composite0CF0000Alias = 0xCF0000u,

	Composite80880000 = 0x80880000u,

	Bit30Alias = 0x40000000u
}
