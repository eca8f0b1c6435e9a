/*
 * WPF converter that yields true for any non-null bound value and false for null; converting back
 * throws NotSupportedException.
 */
using System;
using System.Windows.Data;

[ValueConversion(typeof(object), typeof(bool))]
internal sealed class NotNullToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value != null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
