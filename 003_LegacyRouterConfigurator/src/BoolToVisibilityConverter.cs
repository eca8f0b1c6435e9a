/*
 * Converts a bool to Visibility for WPF bindings: true shows the element, while false or null hide
 * it with a Visibility given as converter parameter, else Collapsed; ConvertBack turns only
 * Visible into true.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

/// <summary>Convert subtype to main type(boolean to visibility)</summary>
[ValueConversion(typeof(bool), typeof(Visibility))]
internal sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object booleanValue, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (booleanValue is bool && targetType == typeof(Visibility))
        {
            return ((bool)booleanValue ? Visibility.Visible : (parameter != null && parameter is Visibility ? parameter : Visibility.Collapsed));
        }
        else
        {
            // Reached also when the target type is not Visibility, so then any non-null value,
            // even false, gives Visible.
            return booleanValue == null ? (parameter != null && parameter is Visibility ? parameter : Visibility.Collapsed) : Visibility.Visible;
        }
    }

    public object ConvertBack(object visibility, Type targetType, object parameter, CultureInfo culture)
    {
        if (visibility is Visibility && targetType == typeof(bool))
        { 
            return ((Visibility)visibility == Visibility.Visible ? true : false); 
        }
        throw new ArgumentException();
    }
}
