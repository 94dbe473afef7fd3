using System;
using System.Globalization;

namespace GNUstep.Foundation
{
	/// <summary>
	/// An immutable string; two NSStrings with the same text are equal, so they serve as
	/// dictionary keys. Converts to and from string implicitly.
	/// </summary>
	public class NSString : NSObject
	{
		readonly string _value;

		public NSString(string value)
		{
			_value = value ?? "";
		}

		public string CString()
		{
			return _value;
		}

		public int IntValue()
		{
			int value;
			int.TryParse(_value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return value;
		}

		public float FloatValue()
		{
			float value;
			float.TryParse(_value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
			return value;
		}

		/// <summary>
		/// True for text starting with Y, y, T, t or a non-zero digit.
		/// </summary>
		public bool BoolValue()
		{
			string s = _value.Trim();
			return s.Length > 0 && ("YyTt".IndexOf(s[0]) >= 0 || (char.IsDigit(s[0]) && IntValue() != 0));
		}

		public override string ToString()
		{
			return _value;
		}

		public override bool Equals(object obj)
		{
			NSString other = obj as NSString;
			return other != null && other._value == _value;
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public static implicit operator string(NSString value)
		{
			return value == null ? null : value._value;
		}

		public static implicit operator NSString(string value)
		{
			return value == null ? null : new NSString(value);
		}
	}
}
