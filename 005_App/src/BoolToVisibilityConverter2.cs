/*
 * Maps true to Visible. False or null maps to a Visibility passed as the converter parameter, or
 * to Collapsed by default. ConvertBack turns Visible into true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

[ValueConversion(typeof(Boolean), typeof(System.Windows.Visibility))]
sealed internal class BoolToVisibilityConverter2 : IValueConverter
{
        public Object Convert(Object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The bool branch runs only when the binding asks for Visibility. A bool bound to any
        // other target type falls through below and yields Visible.
        if (value is Boolean && targetType == typeof(Visibility))
        {
            bool bValue = (bool)value;
            if (!bValue)
            {
                // Passing Visibility.Hidden as the parameter keeps layout space for a false value.
                if (parameter != null && parameter is Visibility)
                    return parameter;
                else
                    return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

       
        if (value == null)
        {
            if (parameter != null && parameter is Visibility)
                return parameter;
            else
                return Visibility.Collapsed;              
        }
      
        // Any other non-null value counts as visible, including a non-bool object.
        return Visibility.Visible;
    }

    public Object ConvertBack(Object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Visibility && targetType == typeof(Boolean))
        {
            Visibility vValue = (Visibility)value;
            return vValue == Visibility.Visible;
        }
        else
        {
            // Unsupported value and target pairs throw instead of returning a default.
            throw new ArgumentException(ResourceStrings.GetString(-1659882541));
        }
    }
}
