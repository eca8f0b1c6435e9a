/*
 * Maps System.IO.Ports.StopBits to a zero-based index and back: One is 0, OnePointFive is 1, Two
 * is 2.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using System.Windows.Data;

namespace Shell {
    [ValueConversion(typeof(StopBits), typeof(string))]
    internal sealed class StopBitsConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            StopBits stopBits;
            stopBits = (StopBits)value;

            if (stopBits == StopBits.One)
                return 0;
            if (stopBits == StopBits.OnePointFive)
                return 1;
            if (stopBits == StopBits.Two)
                return 2;
            // StopBits.None and any other value throw ArgumentException instead of producing an
            // index.
            throw new ArgumentException("Value of enum not expected.");
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The cast expects a boxed int; any other type throws InvalidCastException.
            int index = (int)value;

            switch (index) {
                case 0:
                    return StopBits.One;
                case 1:
                    return StopBits.OnePointFive;
                case 2:
                    return StopBits.Two;
                default:
                    // An index outside 0 to 2 returns UnsetValue, so the source keeps its current
                    // StopBits.
                    return DependencyProperty.UnsetValue;
            }
        }
    }
}
