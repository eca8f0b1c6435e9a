/*
 * Computes the offset that centers one element inside another from two bound sizes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(object[]), typeof(double))]
public sealed class CenteringConverter : IMultiValueConverter
{
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
               

                // Bindings not yet resolved give NaN here, because casting UnsetValue to double
                // would throw.
                if(values.FirstOrDefault(itm => itm == DependencyProperty.UnsetValue) != null)
                {
                    return double.NaN;

                }

                var first = (double)values[0];
                var second = (double)values[1];
             
                // For example, a container of 200 and a child of 50 give 100 - 25 = 75. A child
                // larger than the container gives a negative offset.
                return (first / 2) - (second / 2);
            }

            public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
            {
                throw new System.NotSupportedException();
            }
}
