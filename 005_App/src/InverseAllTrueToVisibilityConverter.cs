/*
 * Hides the bound element only when every bool among the values is true, and shows it once any is
 * false; non-bool values are ignored.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

public sealed class InverseAllTrueToVisibilityConverter : IMultiValueConverter
{
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		// With no bools at all, All returns true, so the element is hidden.
		return values.OfType<bool>().All(isTrue => isTrue)
			? ((parameter != null && (string)parameter == ResourceStrings.GetString(-1659882565)) ? Visibility.Hidden : Visibility.Collapsed)
			: Visibility.Visible;
	}

	public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
