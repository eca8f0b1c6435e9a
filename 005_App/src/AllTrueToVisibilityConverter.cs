using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

public sealed class AllTrueToVisibilityConverter : IMultiValueConverter
{
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		// The inverse of InverseAllTrueToVisibilityConverter: the element is visible only when every bool is
		// true, and an empty set counts as all true.
		return values.OfType<bool>().All(isTrue => isTrue) ? Visibility.Visible : ((parameter != null && (string)parameter == ResourceStrings.GetString(-1659882565)) ? Visibility.Hidden : Visibility.Collapsed);
	}

	public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
