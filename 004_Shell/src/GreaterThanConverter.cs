/*
 * A one-way binding converter that returns whether an int or uint value is greater than the
 * integer given as the ConverterParameter string. Any other value type, a non-string parameter, or
 * a parameter that fails to parse gives false.
 */
using System.Globalization;
using System.Windows.Data;

[ValueConversion(typeof(int), typeof(bool))]
internal sealed class GreaterThanConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            if (parameter is string queryParamStr)
            {
                if (value is int intValue
                    && int.TryParse(queryParamStr, out int queryIntValue))
                {
                    return intValue > queryIntValue;
                }

                // Example: a uint value with parameter "-1" fails uint.TryParse and falls through
                // to false.
                if (value is uint uintValue
                    && uint.TryParse(queryParamStr, out uint queryUIntValue))
                {
                    return uintValue > queryUIntValue;
                }
            }
        }
        catch
        {
        }
        return false;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        // Only source-to-target conversion is supported.
        throw new System.NotSupportedException();
    }
}
