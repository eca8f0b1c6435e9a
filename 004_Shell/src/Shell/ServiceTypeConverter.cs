/*
 * Turns an int into the name of the matching ServiceType member for display, and parses a name
 * back into its int.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Tools.APIClient.Models;

namespace Shell {
    [ValueConversion(typeof(int), typeof(string))]
    internal sealed class ServiceTypeConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A number with no defined member gives UnsetValue instead of a bare number string.
            if (!Enum.IsDefined(typeof(ServiceType), (int)value))
                return DependencyProperty.UnsetValue;
            ServiceType serviceType = (ServiceType)value;
            return serviceType.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            string text = (string)value;

            // Text that does not parse gives UnsetValue, leaving the source int untouched; this
            // TryParse overload is case-sensitive.
            if (!Enum.TryParse(text, out ServiceType serviceType))
                return DependencyProperty.UnsetValue;
            return (int)serviceType;
        }
    }
}
