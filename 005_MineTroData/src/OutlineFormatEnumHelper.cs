/*
 * Maps between OutlineFormat values and fixed English display labels through one shared instance
 * taken from Singleton. FromString indexes the dictionary and throws on an unknown label, and
 * IsDefined lets a caller test a label first. ToString scans the entries in turn and returns null
 * for an unmapped value.
 */
using System.Collections.Generic;
using MineTro.Utils;

namespace MineTro.Data
{
	public class OutlineFormatEnumHelper {
		private OutlineFormatEnumHelper()
		{
			dict.Add("Numeric", OutlineFormat.Numeric);
			dict.Add("Upper case alpha", OutlineFormat.UpperCaseAlpha);
			dict.Add("Lower case alpha", OutlineFormat.LowerCaseAlpha);
			dict.Add("Upper case roman", OutlineFormat.UpperCaseRoman);
			dict.Add("Lower case roman", OutlineFormat.LowerCaseRoman);
		}
		
		Dictionary<string, OutlineFormat> dict = new Dictionary<string, OutlineFormat>();
		
		
		public static OutlineFormatEnumHelper Instance {
			get { return Singleton<OutlineFormatEnumHelper>.Instance; }
		}
		
		public bool IsDefined(string value)
		{
			return dict.ContainsKey(value);
		}
		
		public OutlineFormat FromString(string value)
		{
			return dict[value];
		}
		
		public string ToString(OutlineFormat value)
		{
			foreach(KeyValuePair<string, OutlineFormat> kvp in dict) {
				if (kvp.Value == value) return kvp.Key;
			}
			return null;
		}
	}
}
