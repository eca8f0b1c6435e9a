/*
 * Maps any non-null value to Visible. Null maps to Collapsed, or to Hidden when the parameter
 * equals one fixed string, so a null binding can keep or give up its layout space.
 */
using System;
using System.Windows;

[System.Windows.Data.ValueConversionAttribute(typeof(object), typeof(System.Windows.Visibility))]
internal sealed class VisibilityConverter3 : System.Windows.Data.IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value != null)
            return System.Windows.Visibility.Visible;
        if (parameter == null || (string)parameter != StringDecoder.GetString(1375937040))
            return System.Windows.Visibility.Collapsed;
        return System.Windows.Visibility.Hidden;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }
}
