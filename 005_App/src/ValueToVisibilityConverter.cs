/*
 * Shows the target whenever the bound value is non-null. A null value hides the target.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(object), typeof(System.Windows.Visibility))]
internal sealed class ValueToVisibilityConverter : IValueConverter
{
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                {
                    // Hidden keeps the element's layout space and Collapsed removes it. The
                    // parameter must be a string or null because it is cast.
                    if (parameter != null && (string)parameter == ResourceStrings.GetString(-1659882565))
                     return Visibility.Hidden;
                    else
                    return Visibility.Collapsed;
                }
                else 
                {
                    // Values such as false or an empty string are non-null, so they still give
                    // Visible.
                    return Visibility.Visible;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new System.NotSupportedException();
            }
}
