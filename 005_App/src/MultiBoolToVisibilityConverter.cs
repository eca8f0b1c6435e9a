/*
 * WPF multi-value converter that shows an element when any bound value is a boolean true; values
 * of other types are ignored.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

public sealed class MultiBoolToVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // With no true value, Hidden is returned only when the parameter equals a resource string,
        // otherwise Collapsed. A non-string parameter throws on the cast.
        return values.OfType<bool>().Any(x => x) 
            ? Visibility.Visible 
            : parameter != null && (string)parameter == ResourceStrings.GetString(-1659882565)
                ? Visibility.Hidden
                : Visibility.Collapsed;
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
