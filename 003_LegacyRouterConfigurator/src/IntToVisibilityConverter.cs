/*
 * Shows an element only when the bound value is empty: an int of 0, a null, or a blank or
 * whitespace string gives Visible, and any other value gives Collapsed; ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

/// <summary>With a view Class to convert value to data binding</summary>
[ValueConversion(typeof(int), typeof(Visibility))]
internal sealed class IntToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is int)
        {
            // Any non-zero int, negative ones too, collapses the element.
            return ((int)value == 0 ? Visibility.Visible : Visibility.Collapsed);
        }
        if (value is string)
            return (string.IsNullOrWhiteSpace(value as string) ? Visibility.Visible : Visibility.Collapsed);
        else
            return (value == null ? Visibility.Visible : Visibility.Collapsed);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
