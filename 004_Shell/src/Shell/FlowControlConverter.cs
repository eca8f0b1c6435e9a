/*
 * Maps the FlowControl enum to a zero-based index and back: None is 0, XonXoff is 1, Hardware is
 * 2.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using App.AudioDevices;

namespace Shell {
    [ValueConversion(typeof(FlowControl), typeof(int))]
    internal sealed class FlowControlConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            FlowControl flowControl =
                (FlowControl)value;

            if (flowControl == FlowControl.None)
                return 0;
            if (flowControl == FlowControl.XonXoff)
                return 1;
            if (flowControl == FlowControl.Hardware)
                return 2;
            // Any other FlowControl value throws ArgumentException rather than producing an index.
            throw new ArgumentException("Value of enum not expected.");
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The cast expects a boxed int; any other type throws InvalidCastException.
            int index = (int)value;

            switch (index) {
                case 0:
                    return FlowControl.None;
                case 1:
                    return FlowControl.XonXoff;
                case 2:
                    return FlowControl.Hardware;
                default:
                    // An index such as -1 or 3 returns UnsetValue, so the binding leaves the
                    // source's FlowControl unchanged.
                    return DependencyProperty.UnsetValue;
            }
        }
    }
}
