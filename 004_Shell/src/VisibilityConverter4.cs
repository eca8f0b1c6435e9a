using System;
using System.Windows;
using System.Windows.Data;

/// <summary>
/// converts a boolean value to a visibility: false shows the element, true hides it
/// </summary>
[ValueConversion(typeof(object), typeof(Visibility))]
internal sealed class VisibilityConverter4 : IValueConverter
{
    /// <summary>
    /// Any value System.Convert.ToBoolean accepts works; false maps to Visible and true to Hidden,
    /// or to Collapsed when the parameter is the string "Collapsed".
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Visibility
        if (!System.Convert.ToBoolean(value))
            return Visibility.Visible;
        else
        {
            // A non-string parameter throws InvalidCastException on this cast.
            if (parameter != null && (string)parameter == nameof(Visibility.Collapsed))
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Hidden;
            }
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // One-way only; a two-way binding that writes back will throw.
        throw new NotSupportedException();
    }
}
