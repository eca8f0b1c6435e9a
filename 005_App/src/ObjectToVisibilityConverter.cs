/*
 * WPF converter that shows an element when its bound value converts to false and hides it
 * otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(object), typeof(Visibility))]
internal sealed class ObjectToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Convert.ToBoolean gives false for null, so null shows the element. Strings must read
        // true or false, and values that cannot convert throw.
        if (!System.Convert.ToBoolean(value))
            return Visibility.Visible;
        // When hiding, the result is Hidden only if the parameter equals a resource string,
        // otherwise Collapsed.
        return parameter != null && (string)parameter == ResourceStrings.GetString(-1659882565)
            ? Visibility.Hidden
            : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
