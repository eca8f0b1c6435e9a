/*
 * Tracks the USB devices a remote session offers, lets the user mount or unmount one at a time,
 * and installs or removes the local USB sharing component. A mount starts when the command handler
 * marks the item Mounting and sends a mount request. Replies arrive through UsbMessageWatcher,
 * which drops messages from other machines and routes each reply type to its handler.
 * OnReadyToMount then opens the device locally and marks it Mounted, or asks the remote side to
 * unmount it. Every status change goes through ChangeUSBMountStatus so derived properties refresh,
 * and VPN state changes, file-transfer changes and disposal each detach every shared device on a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LocalizationResources;
using Shell;
using UsbDeviceType = USBType;
using UsbMountState = App.AudioDevices.MountState;

internal sealed partial class RemoteUsbViewModel : INotifyPropertyChanged, IDisposable, IUsbHost
{
    // ====== Fields ======
    private ObservableCollection<UsbPortItem> _remoteUSBDevices = [];
    private UsbPortItem? _selectedDevice;
    private RemoteDeviceSession? _device;
    private readonly DeviceViewModel _deviceInfoViewModel;
    /// <summary>
    /// Owns the local side of a mount: OnReadyToMount opens a device through it and UnmountDevice
    /// releases it.
    /// </summary>
    private UsbPortManager _usbPortManager = new();

    // Commands
    private RelayCommand2 _mountUnmountCommand;
    /// <summary>
    /// Command fields stay null until their property is first read, then the same instance is
    /// returned each time.
    /// </summary>
    private RelayCommand2 _installFeatureCommand;
    private RelayCommand2 _uninstallFeatureCommand;

    // ====== Constructor ======
    public RemoteUsbViewModel(RemoteDeviceSession device, DeviceViewModel deviceInfoViewModelCache)
    {
        Device = device;
        // Three handlers are registered here (status messages, file-transfer change, VPN
        // connection state), and Detach removes the same three.
        Device.AddStatusChangedHandler(new Callback(UsbMessageWatcher));
        Device.AddFileTransferChangedHandler(new RefreshHandler(OnConnectionInfoChanged));
        Device.VpnInitiator.AddConnectionStateHandler(new ObjectHandler(OnIsConnectedChanged));
        _deviceInfoViewModel = deviceInfoViewModelCache;
    }

    // ====== Public props ======
    public ObservableCollection<UsbPortItem> RemoteUSBDevices
    {
        get => _remoteUSBDevices;
        // Replacing the collection raises no PropertyChanged, so only in-place changes to the
        // current instance are announced.
        set => _remoteUSBDevices = value;
    }

    public UsbPortItem? SelectedDevice
    {
        get => _selectedDevice;
        set
        {
            // Assigning the same item again raises no notification.
            if (_selectedDevice != value)
            {
                _selectedDevice = value;
                RaisePropertyChanged(nameof(SelectedDevice));
            }
        }
    }

    public RemoteDeviceSession Device
    {
        get => _device;
        set => _device = value;
    }

    public DeviceViewModel DeviceInfoViewModel => _deviceInfoViewModel;

    public bool IsUECInstalled => UecInstaller.IsInstalled();

    /// <summary>
    /// All three must hold; for example, installed version 1 on OS major version 10 gives true,
    /// while version 2 or major version 8 gives false.
    /// </summary>
    public bool CanUECBeUpdated => UecInstaller.IsInstalled() && UecInstaller.GetInstalledVersion() < 2 && NativeOsInfo.GetMajorVersion() >= 10;

    public bool CanUECBeUsed 
    {
        get
        {
            // A missing session or DeviceInfo makes this null, and null compares unequal to true,
            // so the result is false.
            var userPrefs = Device?.DeviceInfo?.IsAvailableForRemoteUSB;
            return (userPrefs == true) && UecInstaller.IsReady();
        }
    }

    public bool IsUECSupportedForOS => PlatformHelper.IsWindows8OrNewer();

    public bool ShowConnectionFlow => RemoteUSBDevices.Any(e => e.Status == App.AudioDevices.MountState.Mounted);

    public string OverallStatusDisplay => RemoteUSBDevices.Any(e => e.Status == App.AudioDevices.MountState.Mounted) ?
                                        LocalizationResources_DeviceConnection.USBStatus_Mounted :
                                        LocalizationResources_DeviceConnection.USBStatus_Unmounted;

    /// <summary>
    /// False while any device is Mounting or Unmounting; RequestEnumerate checks it, so no
    /// enumeration is sent during a transition.
    /// </summary>
    public bool MountUnmountEnumerateAvailable =>
        !(RemoteUSBDevices.Any(e => e.Status == App.AudioDevices.MountState.Mounting) ||
          RemoteUSBDevices.Any(e => e.Status == App.AudioDevices.MountState.Unmounting));

    // ===============================
    // Basic session logic
    // ===============================
    public void RequestEnumerate()
    {
        // The request carries no body; its reply comes back through UsbMessageWatcher as
        // UsbEnumerateResponse.
        if (IsUECInstalled && Device.SupportsRemoteUSB && MountUnmountEnumerateAvailable)
        {
           Device.Send(ChannelEvent.UsbEnumerateRequest, null, SendOptions.None);
        }
    }

    /// <summary>
    /// Called when the VPN initiator reports a change. Detaches all shared devices.
    /// </summary>
    private void OnIsConnectedChanged(object info)
    {
        // Any reported state change, not only a disconnect, detaches every shared device.
        UnmountAllConnectionsCommand();
    }

    bool GetUnmountingMaxDeviceRestrictions()
    {
        // Only Mounted items count: with 4 mounted this returns true and a fifth mount is refused,
        // but 3 mounted plus 1 Mounting returns false.
        var availableDevices = RemoteUSBDevices.Where(e => e.Status == App.AudioDevices.MountState.Mounted).Count();
        return availableDevices >= 4;
    }

    /// <summary>
    /// Opens the remote device locally and marks it as Mounted on success.
    /// </summary>
    private void OnReadyToMount(ServiceRecord e)
    {
        // A list item matches only when prefix equals Remote1, suffix equals Remote2 and its type
        // as an int equals DeviceType; the first match is used.
        var device = RemoteUSBDevices.FirstOrDefault(d => d.USBPortInfo.GetPrefix() == e.Endpoint.Remote1 && d.USBPortInfo.GetSuffix() == e.Endpoint.Remote2
                                            && (int)d.Type == e.DeviceType);
        if (device == null)
        {
            ShowMountInitiationErrorMessage(e);
            Serilog.Log.Logger.Error($"Error mounting device: {UsbDeviceExtensions.DescribeDevice(e)}. Device not found on mount.");
            return;
        }

        if (_usbPortManager.OpenDevice(device))
        {
            ChangeUSBMountStatus(device, App.AudioDevices.MountState.Mounted);
            Serilog.Log.Logger.Information($"Mounted device: {UsbDeviceExtensions.DescribeDevice(e)}");
        }
        else
        {
            // On a failed local open the remote side is told to unmount first, so both ends return
            // to Unmounted before the error is shown.
            RequestUnmount(device);
            ChangeUSBMountStatus(device, App.AudioDevices.MountState.Unmounted);
            ShowMountInitiationErrorMessage(e);
            Serilog.Log.Logger.Error($"Error mounting device: {UsbDeviceExtensions.DescribeDevice(e)}");
        }
    }

    // ===============================
    // Basic device list & mount logic
    // ===============================

    private void RetrieveAndBindRemoteUsbDevices(IEnumerable<UsbPortItem> usbDevices)
    {
        // The snapshot is taken before Clear so transitional states can be carried over to the
        // equal items in the new list.
        var oldDevices = RemoteUSBDevices.ToList(); // Snapshot of old devices
        RemoteUSBDevices.Clear();               // Clear and re-add new list

        // MassStorage devices are filtered out and never appear in the list.
        foreach (var device in usbDevices.Where(e => e.Type != UsbDeviceType.MassStorage))
        {
            RemoteUSBDevices.Add(device);
            // The three checks run in order, so if the snapshot held equal items in different
            // states the last matching check wins; items with no equal predecessor keep the status
            // they arrived with.
            if (oldDevices.Any(e => e.Status == App.AudioDevices.MountState.Unmounting && e.Equals(device)))
            {
                ChangeUSBMountStatus(device, App.AudioDevices.MountState.Unmounting);
            }

            if (oldDevices.Any(e => e.Status == App.AudioDevices.MountState.Mounting && e.Equals(device)))
            {
                ChangeUSBMountStatus(device, App.AudioDevices.MountState.Mounting);
            }

            if (oldDevices.Any(e => e.Status == App.AudioDevices.MountState.Mounted && e.Equals(device)))
            {
                ChangeUSBMountStatus(device, App.AudioDevices.MountState.Mounted);
            }
        }
    }

    private void ChangeUSBMountStatus(UsbPortItem device, App.AudioDevices.MountState status)
    {
        // Every status change goes through here so the three derived properties below are re-read
        // by the UI.
        device.Status = status;

        // Notify the UI that we may need to check the "All USB Mounted?" condition
        RaisePropertyChanged(nameof(ShowConnectionFlow));
        RaisePropertyChanged(nameof(OverallStatusDisplay));
        RaisePropertyChanged(nameof(MountUnmountEnumerateAvailable));
    }

    private void ChangeUSBMountStatus(ServiceRecord usbKey, App.AudioDevices.MountState status)
    {
        // Uses the same three-part match as OnReadyToMount; an unmatched record is logged and
        // ignored.
        var device = RemoteUSBDevices.FirstOrDefault(d => d.USBPortInfo.GetPrefix() == usbKey.Endpoint.Remote1 && d.USBPortInfo.GetSuffix() == usbKey.Endpoint.Remote2
                                            && (int)d.Type == usbKey.DeviceType);
        if (device == null)
        {
            Serilog.Log.Logger.Error($"Device {usbKey} not found while changing its status.");
            return;
        }

        ChangeUSBMountStatus(device, status);
    }

    private static void ShowMountInitiationErrorMessage(ServiceRecord usbKey)
    {
        // BeginInvoke queues the message box on the UI thread without waiting, so this can be
        // called from message or background threads.
        AppBootstrapper.MainWindow.Dispatcher.BeginInvoke(
            () => MessageBoxHelper.ShowMessageWithButtons(string.Format(LocalizationResources_DeviceConnection.USBConnectError, UsbDeviceExtensions.DescribeDevice(usbKey)),
                AppBootstrapper.ErrorCaption, MessageKind.Information, false, string.Empty));
    }

    private static void ShowPortLimitReachedMessage(UsbPortItem connection)
    {
        // Marshal to the UI thread to show a message.
        AppBootstrapper.MainWindow.Dispatcher.BeginInvoke(
            () => MessageBoxHelper.ShowMessageWithButtons(string.Format(LocalizationResources_DeviceConnection.USBConnectMaxLimitError, connection.Name, 4),
                AppBootstrapper.ErrorCaption, MessageKind.Warning, false, string.Empty)
        );
    }

    private static void ShowDuplicateName(UsbPortItem connection)
    {
        AppBootstrapper.MainWindow.Dispatcher.BeginInvoke(
            () => MessageBoxHelper.ShowMessageWithButtons(string.Format(LocalizationResources_DeviceConnection.USBConnectDeviceWithSameNameError, connection.Name),
                AppBootstrapper.ErrorCaption, MessageKind.Warning, false, string.Empty)
        );
    }

    // ===============================
    // UI Commands
    // ===============================
    public ICommand MountUnmountCommand =>
        _mountUnmountCommand ??= new RelayCommand2(MountSelectedUsbCommandHandler, _ => true);

    /// <summary>
    /// Can-execute is always true; the install handler itself checks whether the component is
    /// already present.
    /// </summary>
    public ICommand InstallFeatureCommand =>
        _installFeatureCommand ??= new RelayCommand2(InstallUSBSharingFeature, _ => true);

    public ICommand UninstallFeatureCommand =>
        _uninstallFeatureCommand ??= new RelayCommand2(UninstallUSBSharingFeature, _ => true);

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void RaisePropertyChanged(string? propertyName)
    {
        // With no subscribers the null-conditional call does nothing.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void MountSelectedUsbCommandHandler(object obj)
    {
        // With no selection the command does nothing.
        if (SelectedDevice == null)
            return;
        // Mounting and Unmounting match no case, so clicks during a transition are ignored.
        var status = SelectedDevice.Status;
        switch (status)
        {
            case App.AudioDevices.MountState.NotAvailable:
                Serilog.Log.Logger.Information($"Device is not currently available: {SelectedDevice}");
                break;

            case App.AudioDevices.MountState.Unmounted:
                // The device limit is checked before the duplicate-name rule, so at the limit only
                // the limit message is shown.
                if (GetUnmountingMaxDeviceRestrictions())
                {
                    Serilog.Log.Logger.Information($"Unmounting all dues to MaxSupportedConnectionsTier: {SelectedDevice}, 4");
                    ShowPortLimitReachedMessage(SelectedDevice);
                    return;
                }

                // When the server is Linux, a device is refused if an already Mounted device has
                // the same name.
                if (Device.DeviceInfo.IsLinux && RemoteUSBDevices.Any(e => e.Status == App.AudioDevices.MountState.Mounted && e.Name == SelectedDevice.Name))
                {
                    Serilog.Log.Logger.Information($"Device is unmounted & this is Linux VPN server: {SelectedDevice}");
                    ShowDuplicateName(SelectedDevice);
                    return;
                }

                // Update the device status immediately
                ChangeUSBMountStatus(SelectedDevice, App.AudioDevices.MountState.Mounting);
                // Only the request is sent here; the item becomes Mounted later, when the mount
                // reply leads to OnReadyToMount.
                MountDevice(SelectedDevice);
                break;

            case App.AudioDevices.MountState.Mounted:
                // Update the device status immediately
                ChangeUSBMountStatus(SelectedDevice, App.AudioDevices.MountState.Unmounting);
                // The selected item is passed as task state when StartNew is called, so changing
                // the selection afterwards does not change which device is detached.
                Task.Factory.StartNew(device => DisconnectAndUnmount(device as UsbPortItem), SelectedDevice);
                break;
        }
    }

    private void UnmountAllConnectionsCommand()
    {
        // Returns at once; devices are released on the task after this method has finished.
        Task.Factory.StartNew(DisconnectAllConnectedDevices);
    }

    #region Dispose & Unsubscribe
    private bool _disposed;

    protected void Detach(bool disposing)
    {
        // Repeated Dispose calls return here and do nothing.
        if (_disposed)
            return;

        if (disposing)
        {
            Device.VpnInitiator.RemoveConnectionStateHandler(new ObjectHandler(OnIsConnectedChanged));
            Device.RemoveFileTransferChangedHandler(new RefreshHandler(OnConnectionInfoChanged));
            Device.RemoveStatusChangedHandler(new Callback(UsbMessageWatcher));
            // Runs after the three handlers are removed, so its own work is not started again by
            // those callbacks.
            UnmountAllConnectionsCommand();
        }

        _disposed = true;
    }

    public void Dispose()
    {
        Detach(true);
    }
    #endregion

    #region Helpers: mount, unmount, etc.
    // ===============================
    // Helpers (Mount & Unmount)
    // ===============================
    private void UnmountDevice(UsbPortItem connection)
    {
        // The release result is only logged; the item's status is not changed here.
        if (_usbPortManager.ReleaseDevice(connection))
        {
            Serilog.Log.Logger.Information($"Released local device {connection}");
            return;
        }

        Serilog.Log.Logger.Error($"Failed to release local device {connection}");
    }

    private void DisconnectAndUnmount(UsbPortItem connection)
    {
        // Local release comes first, then the remote unmount request; the request is sent even if
        // the release failed.
        UnmountDevice(connection);
        RequestUnmount(connection);
        Serilog.Log.Logger.Information($"Detached {connection}");
    }

    private void RequestUnmount(ServiceRecord usbKey)
    {
        // The reply to this request arrives as UsbUnmountResponse and goes to HandleUnmountReply.
        var request = new Wrapper { Target = usbKey };
        Device.Send(ChannelEvent.UsbUnmountRequest, request, SendOptions.None);
    }

    private void RequestUnmount(UsbPortItem connection)
    {
        RequestUnmount(UsbPortMapper.ToPortDescriptor(connection));
    }

    #endregion

    private void DisconnectAllConnectedDevices()
    {
        // Selects by IsShared rather than by Status, and copies to a list so the loops below walk
        // a fixed set.
        var mountedDevices = RemoteUSBDevices.Where(c => c.IsShared).ToList();

        // All items are marked Unmounting before any is detached, so the UI and
        // MountUnmountEnumerateAvailable reflect the whole batch at once; each is then detached in
        // turn on this task.
        mountedDevices.ForEach(c => ChangeUSBMountStatus(c, App.AudioDevices.MountState.Unmounting));
        mountedDevices.ForEach(DisconnectAndUnmount);
    }

    private void MountDevice(UsbPortItem connection)
    {
        // The reply to this request arrives as UsbMountResponse and goes to HandleMountReply.
        var request = new ServiceHolder2 { Target = UsbPortMapper.ToPortDescriptor(connection) };
        Device.Send(ChannelEvent.UsbMountRequest, request, SendOptions.None);
    }

    private void UsbMessageWatcher(object sender, DataEventArgs e)
    {
        var mh = e.Message;

        var machineID = Device.DeviceID;
        // On a non-local connection a message is dropped when the session has no DeviceID or the
        // header machine ID bytes differ from it; local connections skip this check.
        if (!Device.PlatformContext.GetCommandHandler().IsLocalConnection && (machineID is null || !PlatformHelper.BytesEqual(mh.Header.MachineId, machineID)))
        {
            return;
        }

        // Events other than the three USB responses are ignored.
        switch (mh.Header.Event)
        {
            case ChannelEvent.UsbEnumerateResponse:
                HandleEnumerateReply(mh.Body);
                break;
            case ChannelEvent.UsbMountResponse:
                HandleMountReply(mh.Body);
                break;
            case ChannelEvent.UsbUnmountResponse:
                HandleUnmountReply(mh.Body);
                break;
            default:
                break;
        }
    }

    private void OnConnectionInfoChanged()
    {
        // Any file-transfer change detaches every shared device, the same as a VPN state change.
        UnmountAllConnectionsCommand();
    }

    // ====== UI Commands ======

    private void InstallUSBSharingFeature(object? parameter)
    {
        var result = MessageBoxHelper.ShowYesNo(
            LocalizationResources_DeviceConnection.InstallUSBMessage,
            LocalizationResources_DeviceConnection.InstallUSBPassthrough,
            MessageKind.Question,
            true,
            string.Empty,
            string.Empty);

        // Any answer other than Yes returns before the installer state is touched or any
        // notification is raised.
        if (result != MessageBoxResult.Yes) return;

        if (!UecInstaller.IsInstalled())
        {
            try
            {
                var uecManager = new InstallerRepairer();
                var noReqs = uecManager.GetMissingComponents();
                // Missing components are listed one per line, and the install runs only when the
                // list is empty.
                if (noReqs.Any())
                {
                    MessageBoxHelper.ShowMessageWithButtons(string.Format(LocalizationResources_DeviceConnection.UpdatesRequiredToInstallUSB, string.Join(Environment.NewLine, noReqs.ToArray())), LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
                }
                else if (!uecManager.RunPrimaryRepair())
                {
                    MessageBoxHelper.ShowMessageWithButtons(LocalizationResources_DeviceConnection.USBInstallationError, LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the installer are not rethrown; only their message is shown.
                MessageBoxHelper.ShowMessageWithButtons(ex.Message, LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
            }
        }
        else
        {
            MessageBoxHelper.ShowMessageWithButtons(LocalizationResources_DeviceConnection.USBAlreadyInstalled, LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
        }

        // Raised on every path past the confirmation, including failures, so bindings re-read the
        // installer state.
        RaisePropertyChanged(nameof(IsUECInstalled));
        RaisePropertyChanged(nameof(MountUnmountEnumerateAvailable));
        RaisePropertyChanged(nameof(CanUECBeUpdated));
    }

    private void UninstallUSBSharingFeature(object? parameter)
    {
        var result = MessageBoxHelper.ShowYesNo(
            LocalizationResources_DeviceConnection.UninstallUSBMessage,
            LocalizationResources_DeviceConnection.UninstallUSBPassthrough,
            MessageKind.Question,
            true,
            string.Empty,
            string.Empty);
        if (result != MessageBoxResult.Yes) return;

        if (UecInstaller.IsInstalled())
        {
            try
            {
                var uecManager = new InstallerRepairer();
                // A false result shows an error message; exceptions are caught below and their
                // message is shown instead.
                var uninstallSucceeded = uecManager.RunSecondaryRepair();
                if (!uninstallSucceeded)
                {
                    MessageBoxResult res = MessageBoxHelper.ShowMessageWithButtons(LocalizationResources_DeviceConnection.UninstallUSBError, LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
                }
            }
            catch (Exception ex)
            {
                MessageBoxResult res = MessageBoxHelper.ShowMessageWithButtons(ex.Message, LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
            }
        }
        else
        {
            MessageBoxHelper.ShowMessageWithButtons(LocalizationResources_DeviceConnection.USBNotInstalled, LocalizationResources_Global.Error, MessageKind.Error, false, string.Empty);
        }

        // As in install, these are raised whether or not uninstall succeeded.
        RaisePropertyChanged(nameof(IsUECInstalled));
        RaisePropertyChanged(nameof(MountUnmountEnumerateAvailable));
        RaisePropertyChanged(nameof(CanUECBeUpdated));
    }

}
