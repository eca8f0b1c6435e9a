/*
 * Converts a TextBlock to Visible only when its trimmed text does not fit its laid-out width; any
 * other value collapses.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

public sealed class VisibilityConverter2 : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not TextBlock textBlock)
        {
            return Visibility.Collapsed;
        }

        // With unbounded space, DesiredSize becomes the width the full text needs, e.g. 120
        // against an ActualWidth of 80 gives Visible.
        textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // Wrapping or disabled trimming never cuts text, so these stay collapsed.
        if (textBlock.TextWrapping != TextWrapping.Wrap && textBlock.TextTrimming != TextTrimming.None)
        {
            Size desiredSize = textBlock.DesiredSize;
            if (textBlock.ActualWidth < desiredSize.Width)
            {
                return Visibility.Visible;
            }
        }

        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
