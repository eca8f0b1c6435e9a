/*
 * Presents one discovered device to a WPF view: its identity, WAN and LAN adapter info, a status
 * text and three commands, plus a converter that subtracts bound doubles. At construction it
 * checks whether any device route shares an IPv4 subnet with an active, non-loopback, non-Wi-Fi
 * local interface and, if so, builds a browser address from the first match. The restart state is
 * the shared state. The two async commands update it from the device service's result, and every
 * change re-raises the status text and re-evaluates the enable checks of all three commands.
 * DifferenceConverter is independent of the view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResources;

public sealed class DeviceViewModel : ObservableObject
{
    private readonly DeviceInfo _device;
    private readonly IDeviceOperations _deviceService;
    private readonly NetworkInfo _wanInterface;
    private readonly NetworkInfo _lanInterface;
    private readonly string? _reachableSMAddress;
    private readonly bool _deviceCanBeRestarted;
    private RestartState _restartStatus;
    private readonly IRelayCommand _openInBrowser;
    private readonly IRelayCommand _configureIPAddress;
    private readonly IRelayCommand _restartDevice;

    public DeviceViewModel(DeviceInfo device, IDeviceOperations deviceService)
    {
        _device = device;
        _deviceService = deviceService;
        IReadOnlyList<NetworkAdapter> interfaces = device.GetNetworkAdapters();
        _wanInterface = new NetworkInfo(interfaces.Where(ni => ni.GetName() == "WAN").FirstOrDefault());
        _lanInterface = new NetworkInfo(device.GetNetworkAdapters().Where(ni => ni.GetName() == "LAN").FirstOrDefault());
        // Only the first reachable route is used. With none, ReachableSMAddress stays null and the
        // open-in-browser command stays disabled.
        if (GetPhysicalNetworks().FirstOrDefault()?.GetAddress() is IPAddress reachableAddress)
        {
            // The address text is the route's IP placed between two localized resource strings.
            _reachableSMAddress = $"{ResourceStrings.GetString(-1659881268)}{reachableAddress}{ResourceStrings.GetString(-1659881249)}";
        }
        // This flag is fixed for the view model's lifetime. It gates the configure and restart
        // commands and picks which status wording is shown.
        _deviceCanBeRestarted = device.GetIsOnline();
        _restartStatus = device.GetState();
        // The commands are created after the fields that their enable checks read. All three are
        // disabled while the device is Restarting.
        _openInBrowser = new RelayCommand(OpenDeviceSettingsPageInBrowser, () => ReachableSMAddress is not null && RestartStatus != RestartState.Restarting);
        _configureIPAddress = new AsyncRelayCommand(ConfigureIPAddressOnPhysicalDevice, () => _deviceCanBeRestarted && RestartStatus != RestartState.Restarting);
        _restartDevice = new AsyncRelayCommand(RestartPhysicalDevice, () => _deviceCanBeRestarted && RestartStatus != RestartState.Restarting);
    }

    public Guid DeviceID { get => _device.GetDeviceId(); }
    public string CompactDeviceModel { get => _device.GetModel(); }
    public string SerialNumber { get => _device.SerialNumber; }
    public NetworkInfo WanInterface { get => _wanInterface; }
    public NetworkInfo LanInterface { get => _lanInterface; }
    public string? ReachableSMAddress { get => _reachableSMAddress; }

    public RestartState RestartStatus
    {
        get => _restartStatus;
        private set
        {
            // SetProperty returns false for an unchanged value, so repeated assignments raise
            // nothing. On a real change, the status text and all three command enable checks
            // depend on this value and must be refreshed.
            if (SetProperty(ref _restartStatus, value))
            {
                OnPropertyChanged(nameof(ReadableDeviceStatus));
                OpenSMInBrowser.NotifyCanExecuteChanged();
                ConfigureIPAddress.NotifyCanExecuteChanged();
                RestartDevice.NotifyCanExecuteChanged();
            }
        }
    }

    public string ReadableDeviceStatus
    {
        // Example: an online device in NeedsToBeRestarted shows the configurable text, then " - ",
        // then the restart-required text. An offline device in the same state gets the configured
        // wording instead.
        get => _deviceCanBeRestarted
            ? RestartStatus switch
            {
                RestartState.Ok => LocalizationResources_DeviceDiscovery.DeviceStatus_Configurable,
                RestartState.NeedsToBeRestarted => $"{LocalizationResources_DeviceDiscovery.DeviceStatus_Configurable} - {LocalizationResources_DeviceDiscovery.DeviceStatus_RestartRequired}",
                RestartState.Restarting => LocalizationResources_DeviceDiscovery.DeviceStatus_Restarting,
                _ => LocalizationResources_DeviceDiscovery.DeviceStatus_UnknownStatus
            }
            : RestartStatus switch
            {
                RestartState.Ok => LocalizationResources_DeviceDiscovery.DeviceStatus_Configured,
                RestartState.NeedsToBeRestarted => $"{LocalizationResources_DeviceDiscovery.DeviceStatus_Configured} - {LocalizationResources_DeviceDiscovery.DeviceStatus_RestartRequired}",
                RestartState.Restarting => LocalizationResources_DeviceDiscovery.DeviceStatus_Restarting,
                _ => LocalizationResources_DeviceDiscovery.DeviceStatus_UnknownStatus
            };
    }

    public IRelayCommand OpenSMInBrowser { get => _openInBrowser; }
    public IRelayCommand ConfigureIPAddress { get => _configureIPAddress; }
    public IRelayCommand RestartDevice { get => _restartDevice; }

    /// <summary>
    /// Check if two addresses lay in the same network, each based on its own subnet mask
    /// </summary>
    /// <param name="net">Network information</param>
    /// <param name="ip">IP address</param>
    internal static bool AreInSameSubnet(IpAddressPair net, IpAddressPair ip)
    {
        byte[] ipBytes = net.GetAddress().GetAddressBytes();
        byte[] netMaskBytes = net.Mask.GetAddressBytes();
        byte[] otherIPBytes = ip.GetAddress().GetAddressBytes();
        byte[] otherMaskBytes = ip.Mask.GetAddressBytes();

        for (int i = 0; i < ipBytes.Length; i++)
        {
            int addressBit = ipBytes[i] & netMaskBytes[i];
            int networkBit = otherIPBytes[i] & otherMaskBytes[i];

            if (addressBit != networkBit)
            {
                return false;
            }
        }

        return true;
    }

    private void OpenDeviceSettingsPageInBrowser()
    {
        // UseShellExecute lets the shell open the address with its default handler. The
        // null-forgiving operator relies on the command's enable check requiring a non-null
        // address.
        Process.Start(new ProcessStartInfo(ReachableSMAddress!) { UseShellExecute = true });
    }

    private async Task RestartPhysicalDevice()
    {
        // Only Ok counts as an optional restart. Any other state, including NeedsToBeRestarted,
        // uses the mandatory wording.
        string description = RestartStatus switch
        {
            RestartState.Ok => LocalizationResources_DeviceDiscovery.OptionalRestart,
            _ => LocalizationResources_DeviceDiscovery.MandatoryRestart
        };

        var result = await _deviceService.GetDeviceTagAsync(_device, description);

        // Only a status result that reports Restarting changes the state. Any other result keeps
        // the current state, so this method never moves the device out of Restarting.
        RestartStatus = result is OperationResult.StatusResult s
            ? s.RestartStatus == RestartState.Restarting
                ? RestartState.Restarting
                : RestartStatus
            : RestartStatus;
    }

    private async Task ConfigureIPAddressOnPhysicalDevice()
    {
        var result = await _deviceService.GetDeviceInfoAsync(_device);

        if (result is OperationResult.StatusResult s)
        {
            // Unlike the restart path, any state the service reports is adopted here, including a
            // change away from Restarting.
            RestartStatus = s.RestartStatus;
        }
    }

    /// <summary>
    /// Get the device addresses that share a subnet with a local interface that is up and not WiFi
    /// </summary>
    /// <returns>Returns collection of device addresses reachable from the system</returns>
    private IEnumerable<IpAddressPair> GetPhysicalNetworks()
    {
        // ToList takes one snapshot of the local IPv4 addresses that have masks. Without it, the
        // cross join below would query the system's interfaces again for every route.
        var preferredInterfaces = NetworkInterface.GetAllNetworkInterfaces()
            .Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && !ni.Description.Contains("Wi-Fi"))
            .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
        .Where(ip => ip.Address.AddressFamily == AddressFamily.InterNetwork && ip.IPv4Mask != null)
        .Select(ip => new IpAddressPair(ip.Address, ip.IPv4Mask))
        .ToList();

        // Each route of each connected device adapter is paired with every local address. A route
        // that matches several local addresses appears once per match. The query is deferred and
        // runs only when enumerated, as the constructor's FirstOrDefault does.
        var result = _device.GetNetworkAdapters()
            .SelectMany(d => d.GetRoutes(), (d, m) => new { DiscoveredDevice = d, InterfaceInfo = m })
            .SelectMany(t => preferredInterfaces, (t, ni) => new { t, PhysicalNetwork = ni })
            .Where(p => p.t.DiscoveredDevice.IsConnected() && AreInSameSubnet(p.t.InterfaceInfo, p.PhysicalNetwork))
            .Select(p => p.t.InterfaceInfo);
        return result;
    }
}

/// <summary>
/// Convert given double arrays to math operation
/// </summary>
[ValueConversion(typeof(double[]), typeof(double))]
internal sealed class DifferenceConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A value that is not a boxed double yields an unset result; at least two values are needed.
        // Example: values 10.0 and 3.5 give 6.5. Extra values are ignored.
        if (values.Any(v => v is not double))
        {
            return DependencyProperty.UnsetValue;
        }
        var inputsValues = values.Select(v => (double)v).ToArray();
        return inputsValues[0] - inputsValues[1];
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        // The converter is one-way only, so a binding that writes back through it throws.
        throw new System.NotSupportedException();
    }
}
