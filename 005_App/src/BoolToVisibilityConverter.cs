/*
 * WPF one-way converter that turns a bound value into Visibility through the boolean result of
 * ValueConverter; converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(int), typeof(Visibility))]
internal sealed class BoolToVisibilityConverter : IValueConverter
{
    private readonly ValueConverter innerConverter = new ValueConverter();
    /// <summary>
    /// True maps to Collapsed and false to Visible; a result that is not a bool makes the cast
    /// throw.
    /// </summary>
    public object Convert(object value_, Type targetType, object parameter, CultureInfo culture) => (bool)innerConverter.Convert(value_, targetType, parameter, culture) ? Visibility.Collapsed : Visibility.Visible;
    public object ConvertBack(object value_, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
