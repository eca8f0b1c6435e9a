/*
 * Multi-binding converter that shows the target only while none of the bound values is a true
 * bool.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

public sealed class AnyTrueToVisibilityConverter : IMultiValueConverter
{
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // Non-bool inputs are ignored, so all-non-bool input gives Visible. If any input
                // is true, a string parameter equal to the resource string selects Hidden, which
                // keeps layout space; otherwise the result is Collapsed. The parameter must be a
                // string or null because it is cast.
                return values.OfType<bool>().Any(b => b) ? parameter != null && (string)parameter == ResourceStrings.GetString(-1659882565) ? Visibility.Hidden: Visibility.Collapsed : Visibility.Visible;
            }

            public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
            {
                throw new System.NotSupportedException();
            }
}
