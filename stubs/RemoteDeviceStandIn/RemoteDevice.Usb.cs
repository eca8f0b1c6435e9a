using System.Collections.Generic;
using System.Linq;

namespace RemoteDeviceStandIn;

// Remote USB: the device's own USB devices, which it lists (UsbEnumerateRequest), shares
// (UsbMountRequest: plugged into the client's virtual hub over the USB link) and stops sharing
// (UsbUnmountRequest). A device already shared is refused.
internal sealed partial class RemoteDevice
{
    /// <summary>The device's USB devices and whether each is shared.</summary>
    public Dictionary<ServiceRecord, bool> UsbDevices { get; } = new();

    partial void AddUsbHandlers()
    {
        AddUsbDevice("USB\\VID_046D&PID_C31C", "Keyboard", 0x03, 0x046D, 0xC31C);
        AddUsbDevice("USB\\VID_0781&PID_5567", "Flash disk", 0x08, 0x0781, 0x5567);
        for (var i = 1; i <= 5; i++)
        {
            AddUsbDevice("USB\\VID_0403&PID_600" + i, "Serial adapter " + i, 0xFF, 0x0403, 0x6000 + i);
        }

        On(ChannelEvent.UsbEnumerateRequest, (link, _) =>
        {
            lock (UsbDevices)
            {
                link.Send(ChannelEvent.UsbEnumerateResponse, new UsbDeviceList { Devices = UsbDevices.Keys.ToList() });
            }
        });
        On(ChannelEvent.UsbMountRequest, (link, message) =>
        {
            var device = FindUsbDevice(message.Read<ServiceHolder2>().Target);
            lock (UsbDevices)
            {
                var ok = device != null && !UsbDevices[device];
                if (ok)
                {
                    UsbDevices[device!] = true;
                    UecInstaller.AttachRemoteDevice(device!.Endpoint.Remote1, device.Endpoint.Remote2);
                }

                link.Send(ChannelEvent.UsbMountResponse, UsbAnswer(ok, device ?? message.Read<ServiceHolder2>().Target));
            }
        });
        On(ChannelEvent.UsbUnmountRequest, (link, message) =>
        {
            var device = FindUsbDevice(message.Read<Wrapper>().Target);
            lock (UsbDevices)
            {
                var ok = device != null && UsbDevices[device];
                if (ok)
                {
                    UsbDevices[device!] = false;
                    UecInstaller.DetachRemoteDevice(device!.Endpoint.Remote1, device.Endpoint.Remote2);
                }

                link.Send(ChannelEvent.UsbUnmountResponse, UsbAnswer(ok, device ?? message.Read<Wrapper>().Target));
            }
        });
    }

    /// <summary>
    /// The answer: OperationResult.Success (0) or, refused, GenericError (1); the enum is named
    /// through the record, as 005_App has a public type of the same name.
    /// </summary>
    private static LoginHolder UsbAnswer(bool ok, ServiceRecord device)
    {
        var answer = new LoginHolder { Service = device };
        if (!ok)
        {
            answer.Result += 1;
        }

        return answer;
    }

    private void AddUsbDevice(string hardwareId, string manufacturer, int type, int vid, int pid)
    {
        var record = new ServiceRecord
        {
            Endpoint = new KeyValueEntry { Remote1 = hardwareId, Remote2 = "\\Device\\USBPDO-" + UsbDevices.Count },
            Manufacturer = manufacturer,
            PortNumber = UsbDevices.Count + 1,
            DeviceType = type,
            UsbId = new UsbId { Vid = vid, Pid = pid },
        };
        UsbDevices[record] = false;
    }

    private ServiceRecord? FindUsbDevice(ServiceRecord? key)
    {
        lock (UsbDevices)
        {
            return key == null ? null : UsbDevices.Keys.FirstOrDefault(d => d.Endpoint.Remote1 == key.Endpoint.Remote1 && d.Endpoint.Remote2 == key.Endpoint.Remote2 && d.DeviceType == key.DeviceType);
        }
    }
}
