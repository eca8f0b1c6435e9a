/*
 * Device contracts. Discovery streams found devices, changes a device's addresses and probes its
 * status. Operations fetch info or tags, connect and disconnect by a string, ask for confirmation,
 * and reset or refresh.
 */
using System.Net;

public interface IDeviceDiscovery {
    /// <summary>
    /// The async sequence lets callers show devices as they are found until the token cancels.
    /// </summary>
    System.Collections.Generic.IAsyncEnumerable<DeviceInfo> DiscoverDevices(System.Threading.CancellationToken
        p0);

    System.Threading.Tasks.Task<RecordBase>
        SetIpAddressAsync(DeviceInfo p0, IPAddress p1, IPAddress p2,
            System.Threading.CancellationToken p3);

    System.Threading.Tasks.Task<ProbeOutcome>
        GetStatusAsync(DeviceInfo p0, System.Threading.CancellationToken
            p1);
}

public interface IDeviceOperations {
    System.Threading.Tasks.Task<OperationResult> GetDeviceInfoAsync(DeviceInfo p0);
    System.Threading.Tasks.Task<OperationResult> GetDeviceTagAsync(DeviceInfo p0, string p1);
    System.Threading.Tasks.Task ConnectAsync(string p0);
    System.Threading.Tasks.Task DisconnectAsync(string p0);

    /// <summary>
    /// Returning the WPF MessageBoxResult ties implementations to WPF dialogs.
    /// </summary>
    System.Threading.Tasks.Task<System.Windows.MessageBoxResult>
        ConfirmActionAsync(string p0, string p1);

    void ResetDevice();
    void RefreshDevices();
}
