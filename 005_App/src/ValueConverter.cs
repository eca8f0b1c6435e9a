/*
 * Turns a bound int or uint into a bool that is true only when it is greater than the number given
 * as the string parameter; anything else gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

[ValueConversion(typeof(int), typeof(bool))]
internal sealed class ValueConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		try
		{
			if (parameter != null)
			{
				string text = parameter as string;
				if (text != null)
				{
					if (value is int)
					{
						int number = (int)value;
						// The comparison is strict: value 5 with parameter "3" gives true, but
						// with "5" it gives false, and an unparsable parameter gives false.
						return int.TryParse(text, out var limit) && number > limit;
					}
					if (value is uint)
					{
						uint unsignedNumber = (uint)value;
						return uint.TryParse(text, out var unsignedLimit) && unsignedNumber > unsignedLimit;
					}
				}
			}
		}
		catch
		{
		}
		// Reached for a null or non-string parameter, other value types, or a swallowed exception.
		return false;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
