/*
 * WPF converter that shows an element only when a bound enum value's name matches the converter
 * parameter's text.
 */
using System;
using System.Windows;
using System.Windows.Data;

[ValueConversion(targetType: typeof(Visibility), sourceType: typeof(int))]
public sealed class EnumVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Compares by ToString, so parameter "Open" matches enum value Open; null or non-enum values
    /// collapse.
    /// </summary>
    public object Convert(object value, Type typeName, object parameter, System.Globalization.CultureInfo culture)
        => value != null && parameter != null && value is Enum
            ? (value.ToString() == parameter.ToString() ? Visibility.Visible : Visibility.Collapsed)
            : Visibility.Collapsed;
    public object ConvertBack(object value, Type typeName, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
}
