/*
 * Turns several bound values into a Visibility: Visible when any of them is a true bool, otherwise
 * Hidden if the parameter is the string "Invert", else Collapsed; values that are not bools are
 * skipped.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

public sealed class AnyTrueToVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
    {
        var bools = value.OfType<bool>();

        return bools.Any(x => x)
            ? Visibility.Visible
            : ((parameter != null) && ((string)parameter == "Invert"))
                ? Visibility.Hidden
                : Visibility.Collapsed;
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
