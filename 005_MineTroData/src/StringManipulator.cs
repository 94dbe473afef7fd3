using System.Text;

namespace MineTro.Data
{
	/// <summary>
	/// Helpers for showing text on one line.
	/// </summary>
	internal static class StringManipulator
	{
		/// <summary>Replaces line breaks and tabs with spaces; with collapseSpaces, runs of
		/// white space become a single space.</summary>
		public static string FlattenString(string text, bool collapseSpaces)
		{
			if (text == null)
				return null;
			StringBuilder result = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				char flat = char.IsWhiteSpace(c) ? ' ' : c;
				if (collapseSpaces && flat == ' ' && result.Length > 0 && result[result.Length - 1] == ' ')
					continue;
				result.Append(flat);
			}
			return result.ToString();
		}
	}
}
