/*
 * Picks a relative-path icon for a WPF multi-binding from two inputs: a flag and an ICE connection
 * status. A new BitmapImage is built on each call.
 */
using System;
using System.Windows.Media.Imaging;
using Tools.DeviceConnection.WebRtc.Core;

internal sealed class IceStatusIconConverter : System.Windows.Data.IMultiValueConverter {
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        System.Func<string, System.Windows.Media.Imaging.BitmapImage> loadImage = static path => {
            return new BitmapImage(new Uri(path, UriKind.Relative));
        };

        // values[0] must be a boxed bool and values[1] an IceConnectionStatus, or the casts throw.
        // When the flag is false, one image is returned whatever the status.
        if(!(bool)values[0])
            return loadImage(StringDecoder.GetString(1375966064));
        switch((IceConnectionStatus)values[1])
        {
            case IceConnectionStatus.Checking:
            case IceConnectionStatus.Disconnected:
                return loadImage(StringDecoder.GetString(1375965976));
            case IceConnectionStatus.Connected:
                return loadImage(StringDecoder.GetString(1375966152));
            // Completed, Failed and any unlisted value share one image.
            case IceConnectionStatus.Completed:
            case IceConnectionStatus.Failed:
            default:
                return loadImage(StringDecoder.GetString(1375966197));
        }
    }

    /// <summary>
    /// Reverse conversion is unsupported, so the binding must be one-way.
    /// </summary>
    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) =>
        throw new System.NotSupportedException();
}
