/*
 * WPF binding converter that gives true for any non-null value and false for null. Converting back
 * always throws, so it fits only one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

[ValueConversion(typeof(object), typeof(bool))]
internal sealed class NotNullToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The empty property pattern matches any non-null value, including a boxed zero or an
        // empty string.
        return value is { };
    }
    
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
