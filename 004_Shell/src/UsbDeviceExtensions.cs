/*
 * Extensions that format a device's manufacturer and USB ids for display and compare two records
 * through EndpointComparer.
 */
using LocalizationResources;

internal static class UsbDeviceExtensions
{
    public static string DescribeDevice(this ServiceRecord e) => string.Format(LocalizationResources_Global.USBDeviceToString, e.Manufacturer, e.UsbId.Vid, e.UsbId.Pid);

    public static bool SameDevice(this ServiceRecord e, ServiceRecord t) => new EndpointComparer().Equals(e, t);
}
