using UsbMountState = App.AudioDevices.MountState;

/// <summary>Maps the device's USB records to the list items and back.</summary>
internal static class UsbPortMapper
{
    public static UsbPortItem ToPortItem(ServiceRecord record)
    {
        return new UsbPortItem(new LabelPair(record.PortKey.DeviceId, record.PortKey.BusNumber), record.Manufacturer, UsbMountState.Unmounted, (USBType)record.DeviceType);
    }

    public static ServiceRecord ToPortDescriptor(UsbPortItem item)
    {
        return new ServiceRecord
        {
            PortKey = new KeyValueEntry { DeviceId = item.USBPortInfo.GetPrefix(), BusNumber = item.USBPortInfo.GetSuffix() },
            Manufacturer = item.Name,
            DeviceType = (int)item.Type,
        };
    }
}
