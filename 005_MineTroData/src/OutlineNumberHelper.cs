/*
 * Turns outline positions into letter labels and Roman numerals.
 */
using System;
using System.Text;

namespace MineTro.Data
{
	internal static class OutlineNumberHelper
	{
		/// <summary>
		/// Descending values for a greedy walk, each paired with the symbol at the same index in
		/// RomanSymbols. Values of 4000 and above use the lowercase and M-prefixed symbols.
		/// </summary>
		private static readonly long[] RomanValues = {
			1000000, 900000, 500000, 400000, 100000, 90000, 50000, 40000, 10000,
			9000, 5000, 4000, 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1
		};
		
		private static readonly string[] RomanSymbols = {
			"m", "cm", "d", "cd", "c", "xc", "l", "xl", "x",
			"Mx", "v", "Mv", "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I"
		};
		
		public static string ConvertNumberToLetters(int number)
		{
			// Zero-based: 0 gives "a", 25 "z", 26 "aa", 52 "ba", 675 "yz".
			if (number < 0 || number > 676) return null;
			
			StringBuilder letters = new StringBuilder();
			// From 26 up, a leading letter comes from number/26 - 1, e.g. 27 gives 'a' and then
			// 27%26=1 gives 'b', so "ab".
			if (number >= 26)
				letters.Append((char)('a' + number / 26 - 1));
			letters.Append((char)('a' + number % 26));
			return letters.ToString();
		}
		
		public static string ConvertToRomanNumerals(long value)
		{
			if (value < 1 || value > 3999999)
				throw new ArgumentOutOfRangeException("value", value, "should be between 1 and 3999999");
			
			StringBuilder numerals = new StringBuilder(27);
			for (int i = 0; i < RomanValues.Length; i++) {
				// Greedy subtraction: 1994 takes M, CM, XC and IV in turn to give MCMXCIV.
				while (value >= RomanValues[i]) {
					numerals.Append(RomanSymbols[i]);
					value -= RomanValues[i];
				}
			}
			return numerals.ToString();
		}
	}
}
