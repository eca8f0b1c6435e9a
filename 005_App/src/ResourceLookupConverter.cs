/*
 * Uses a bound string as a key into the application-wide resource dictionary, so a binding can
 * pick a resource by name.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(object), typeof(ResourceDictionary))]
internal sealed class ResourceLookupConverter : IValueConverter
{
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The cast requires a string. Any other value type throws InvalidCastException.
                var key = (string)value;
                return Application.Current.Resources[key];
            }

            public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
}
