/*
 * One-way WPF converter that negates a bound value; ConvertBack always throws
 * NotSupportedException, so it cannot serve two-way bindings.
 */
using System.Windows.Data;

[ValueConversion(typeof(object), typeof(bool))]
internal sealed class InvertBoolConverter : global::System.Windows.Data.IValueConverter
{
    public object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
    {
        // Convert.ToBoolean gives false for null, so a null source shows as true; a string it
        // cannot parse throws FormatException.
        return !global::System.Convert.ToBoolean(value);
    }

    public object ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
    {
        throw new global::System.NotSupportedException();
    }
}
