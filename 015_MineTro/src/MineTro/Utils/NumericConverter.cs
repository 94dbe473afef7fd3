using System;

namespace MineTro.Utils
{
	public static class NumericConverter
	{
		public static object ConvertTo(object value, Type targetType)
		{
			bool isNullable = (targetType.IsGenericType &&
						  targetType.GetGenericTypeDefinition() == typeof(Nullable<>));


			if (isNullable)
			{
				// For nullable types return null if value is null
				if (value == null)
					return Activator.CreateInstance(targetType, null);
			}
			else
			{
				// For non-nullable types return 0 if value is null
				if (value == null)
					value = 0;
			}

			if (value is string)
			{
				// Convert value to Decimal
				string v = value as string;
				
				// Make sure decimals with , are proper decimals (converts France numbers)
				if (!string.IsNullOrEmpty(v) && 
						v.IndexOf(',') != -1 &&                  // must contain ,
						v.IndexOf(',') == v.LastIndexOf(',') &&  // can only contain one ,
						v.IndexOf('.') == -1)                    // can't contain .
					v = v.Replace(',', '.');

				value = Converter.ToValue<decimal>(v);
			}

			var sourcetype = value.GetType();

			if (sourcetype == targetType)
				return value; // already the correct type

			var issourceNullable = sourcetype.IsGenericType && sourcetype.GetGenericTypeDefinition() == typeof(Nullable<>);
			if (issourceNullable)
			    value = Convert.ChangeType(value, Nullable.GetUnderlyingType(sourcetype));


			if (isNullable)
			    value = Convert.ChangeType(value, Nullable.GetUnderlyingType(targetType));
			    
			
			if (isNullable)
			{ 
				// convert it again for the nullable type
				return Activator.CreateInstance(targetType, value);
			}

			// use base type conversion
			return Convert.ChangeType(value, targetType);
		}

		public static T ConvertTo<T>(this object value)
		{
			return (T) ConvertTo(value, typeof (T));
		}
	}
}
