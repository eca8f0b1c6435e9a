using UsbMountState = App.AudioDevices.MountState;

/// <summary>Maps the device's USB records to the list items and back.</summary>
internal static class UsbPortMapper
{
    public static UsbPortItem ToPortItem(ServiceRecord record)
    {
        return new UsbPortItem(new LabelPair(record.Endpoint.Remote1, record.Endpoint.Remote2), record.Manufacturer, UsbMountState.Unmounted, (USBType)record.DeviceType);
    }

    public static ServiceRecord ToPortDescriptor(UsbPortItem item)
    {
        return new ServiceRecord
        {
            Endpoint = new KeyValueEntry { Remote1 = item.USBPortInfo.GetPrefix(), Remote2 = item.USBPortInfo.GetSuffix() },
            Manufacturer = item.Name,
            DeviceType = (int)item.Type,
        };
    }
}
