/*
 * Turns a bound value into Visibility by handing the test to a GreaterThanConverter and casting
 * its result to Boolean: true gives Visible and false gives Collapsed. Only one-way conversion is
 * supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(int), typeof(Visibility))]
sealed class BoolToVisibilityConverter : IValueConverter
{
    readonly GreaterThanConverter converter = new GreaterThanConverter();

    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        return (Boolean)this.converter.Convert(value, targetType, parameter, culture)
            ? Visibility.Visible : Visibility.Collapsed;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
