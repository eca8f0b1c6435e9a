/*
 * Turns a ConnectionStatus value into display text for WPF binding. Waiting maps to the
 * user-authorization prompt and every other status maps to the reconnecting text; converting back
 * leaves the source untouched.
 */
using System;
using System.Windows.Data;
using Shell;

namespace Shell;
using System.Globalization;

public sealed class DeviceStateTextConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The cast throws if value is null or not a ConnectionStatus.
        if ((ConnectionStatus)value == ConnectionStatus.Waiting)
        {
            return LocalizationResources.LocalizationResources_DeviceConnection.WaitingForUserAuthorization;
        }

        return LocalizationResources.LocalizationResources_Global.Reconnecting;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Binding.DoNothing tells WPF to skip the source update, so the binding effectively runs
        // one way.
        return Binding.DoNothing;
    }
}
