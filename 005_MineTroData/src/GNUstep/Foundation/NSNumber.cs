using System;
using System.Globalization;

namespace GNUstep.Foundation
{
	/// <summary>
	/// A boxed number or boolean.
	/// </summary>
	public class NSNumber : NSObject
	{
		readonly double _value;

		NSNumber(double value)
		{
			_value = value;
		}

		public static NSNumber cls_NumberWithInt(int value)
		{
			return new NSNumber(value);
		}

		public static NSNumber cls_NumberWithFloat(float value)
		{
			return new NSNumber(value);
		}

		public static NSNumber cls_NumberWithBool(bool value)
		{
			return new NSNumber(value ? 1 : 0);
		}

		public int IntValue()
		{
			return (int)_value;
		}

		public float FloatValue()
		{
			return (float)_value;
		}

		public bool BoolValue()
		{
			return _value != 0;
		}

		public override string ToString()
		{
			return _value.ToString(CultureInfo.InvariantCulture);
		}

		public override bool Equals(object obj)
		{
			NSNumber other = obj as NSNumber;
			return other != null && other._value == _value;
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}
	}
}
