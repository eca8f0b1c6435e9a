/*
 * A WPF value converter that makes an element visible only when a bound TextBlock's text is cut
 * off. It measures the block with unlimited space and compares that desired width with the width
 * it was actually laid out at. A non-TextBlock value, wrapping text or no trimming gives
 * Collapsed, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

public sealed class OverflowVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        TextBlock? textBlock;

        if (value is not null)
        {
            textBlock = value as TextBlock;
        }
        else
        {
            return Visibility.Collapsed;
        }

        if (textBlock is null)
        {
            return Visibility.Collapsed;
        }

        // Infinite bounds make DesiredSize report the full, unclipped text width.
        textBlock.Measure(
            new Size(
                double.PositiveInfinity,
                double.PositiveInfinity));

        if ((textBlock.TextWrapping == TextWrapping.Wrap) ||
            (textBlock.TextTrimming == TextTrimming.None))
        {
            return Visibility.Collapsed;
        }

        var actualWidth = textBlock.ActualWidth;
        Size desiredSize = textBlock.DesiredSize;
        var desiredWidth = desiredSize.Width;

        return actualWidth < desiredWidth ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
