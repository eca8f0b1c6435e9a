/*
 * WPF converter from any value to Visibility: true shows the element, and false collapses it
 * unless the parameter equals a decoded string, which hides it instead. Converting back is
 * unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(Object), typeof(Visibility))]
internal sealed class BoolToVisibilityConverter3 : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A null value converts to false, so it is never Visible.
        return System.Convert.ToBoolean(value) ? Visibility.Visible : (parameter == null || (string)parameter != StringDecoder.GetString(1375937040) ? Visibility.Collapsed : Visibility.Hidden);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
