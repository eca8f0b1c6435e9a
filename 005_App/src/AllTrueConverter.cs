/*
 * Feeds a multi-binding one flag that is true when every bool among the bound values is true;
 * other values are skipped, and no bools at all gives true.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

public sealed class AllTrueConverter :
    IMultiValueConverter
{
    public object Convert(object?[] values,
        Type targetType,
        object? parameter,
        CultureInfo culture)
            => values.OfType<bool>().All(it => it);

    public object?[] ConvertBack(object? value,
        Type[] targetTypes,
        object? parameter,
        CultureInfo culture) => throw new NotSupportedException();
}
