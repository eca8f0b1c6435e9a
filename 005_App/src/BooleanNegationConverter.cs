/*
 * Inverts a bound value for one-way bindings. ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

[ValueConversion(typeof(object), typeof(bool))]
internal sealed class BooleanNegationConverter : IValueConverter
{
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {

                // Convert.ToBoolean maps null to false, so null becomes true. Values it cannot
                // convert throw.
                return !System.Convert.ToBoolean(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
}
