/*
 * Maps a bound value to Visibility through ValueConverter's bool result: true gives Visible, false
 * gives Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(int), typeof(Visibility))]
internal sealed class VisibilityConverter : IValueConverter
{
    private readonly ValueConverter _converter = new();

    /// <summary>
    /// If ValueConverter returns anything but a bool, this cast throws.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (bool)_converter.Convert(value, targetType, parameter, culture)
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Converting back always throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
