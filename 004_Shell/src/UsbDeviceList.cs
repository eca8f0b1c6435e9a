using System.Collections.Generic;

/// <summary>The device's answer to UsbEnumerateRequest: the USB devices it can share.</summary>
[MessageRecord]
internal struct UsbDeviceList
{
    [Length(0)]
    public List<ServiceRecord> Devices;
}
