/// <summary>
/// Joins two multi-bound strings into one display text, with the second on a new line below the
/// first; unset or empty parts are dropped, and converting back throws.
/// </summary>
[System.Windows.Data.ValueConversionAttribute(typeof(object[]), typeof(string))]
internal sealed class TextJoinConverter : System.Windows.Data.IMultiValueConverter
{
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        string first = (values[0] != System.Windows.DependencyProperty.UnsetValue) ? (string)values[0] : null;
        string second = (values[1] != System.Windows.DependencyProperty.UnsetValue) ? (string)values[1] : null;
        // Example: "A" and "B" give "A", a newline, then "B"; "A" with an unset or empty second
        // value gives "A"; two unset values give an empty string.
        if (string.IsNullOrEmpty(second))
        {
            return first ?? string.Empty;
        }
        if (!string.IsNullOrEmpty(first))
        {
            return first + System.Environment.NewLine + second;
        }
        return second;
    }
    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new System.NotSupportedException();
}
