using System.Linq;
using UsbMountState = App.AudioDevices.MountState;

/// <summary>The device's answers to the enumerate, mount and unmount requests.</summary>
internal sealed partial class RemoteUsbViewModel
{
    private void HandleEnumerateReply(byte[] body)
    {
        var reply = new DeviceMessage { Body = body }.Read<UsbDeviceList>();
        RetrieveAndBindRemoteUsbDevices((reply.Devices ?? new()).Select(UsbPortMapper.ToPortItem).ToList());
    }

    /// <summary>
    /// A device the remote side now shares is opened here (OnReadyToMount); a refusal puts the item
    /// back to Unmounted and tells the user.
    /// </summary>
    private void HandleMountReply(byte[] body)
    {
        var reply = new DeviceMessage { Body = body }.Read<LoginHolder>();
        if (reply.Result != OperationResult.Success)
        {
            ChangeUSBMountStatus(reply.Service, UsbMountState.Unmounted);
            ShowMountInitiationErrorMessage(reply.Service);
            return;
        }

        _usbPortManager.OpenPort(UecInstaller.HubDevicePath);
        OnReadyToMount(reply.Service);
    }

    private void HandleUnmountReply(byte[] body)
    {
        var reply = new DeviceMessage { Body = body }.Read<LoginHolder>();
        ChangeUSBMountStatus(reply.Service, UsbMountState.Unmounted);
    }
}
