/// <summary>
/// Turns an ICE connection status into a bool for binding. It gives true while the connection is
/// Checking or Disconnected, and false for any other status and for null. Converting back is not
/// supported.
/// </summary>
[System.Windows.Data.ValueConversion(typeof(string), typeof(string))]
internal sealed class IceBusyConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null)
        {
            return false;
        }
        bool busy;
        // A non-null value that is not an IceConnectionStatus makes this cast throw
        // InvalidCastException.
        Tools.DeviceConnection.WebRtc.Core.IceConnectionStatus status = (Tools.DeviceConnection.WebRtc.Core.IceConnectionStatus)value;
        if (status == Tools.DeviceConnection.WebRtc.Core.IceConnectionStatus.Checking || status == Tools.DeviceConnection.WebRtc.Core.IceConnectionStatus.Disconnected)
        {
            busy = true;
        }
        else
        {
            busy = false;
        }
        return busy;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }
}
