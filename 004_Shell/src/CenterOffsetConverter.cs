/*
 * Computes the offset that centers an inner length within a total length for a WPF multi-binding,
 * and refuses conversion back.
 */
using System;
using System.Linq;
using System.Windows;

[System.Windows.Data.ValueConversionAttribute(typeof(object[]), typeof(double))]
public sealed class CenterOffsetConverter : System.Windows.Data.IMultiValueConverter
{
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Any unset binding value gives NaN before the casts to double run.
        if (values.FirstOrDefault(item => item == DependencyProperty.UnsetValue) != null)
            return double.NaN;
        double totalEdge = (double)values[0];
        double imageEdge = (double)values[1];
        // Takes half the difference: a total of 300 and an image of 100 give 150 - 50 = 100.
        return totalEdge / 2.0 - imageEdge / 2.0;
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }
}
