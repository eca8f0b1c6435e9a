using System;
using System.IO;
using Serilog;
using Serilog.Extensions.Logging;

namespace Shell;

internal static partial class AppBootstrapper
{
    /// <summary>
    /// A cloud start (a target on the command line) opens the connecting window to it through the
    /// relay; a LAN start asks for the device in the connection dialog, one window per device
    /// address (a second start for the same address brings this window forward).
    /// </summary>
    static partial void StartConnection(MainWindow2 window, StartOptions options)
    {
        var settings = new DefaultConnectionSettings();
        // ServiceHost (a ClientOptions2 with another version's services) stays out: see README.
        var clientOptions = CreateClientOptions(Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Environment.GetEnvironmentVariable("VIRTUAL_ADAPTER") ?? BrandingResources.AppResources.ProductName);
        if (options.IsCloud)
        {
            var cloud = new DeviceConnectionViewModel(window, options.ConfigName, options.ApiAddress, options.AccountGuid, options.TargetId, options.LoginGuid,
                options.ProSessionGuid, options.IsInteractive, options.ClientId, settings, Logs, options.OptionsValue, clientOptions);
            _ = cloud.OpenConnectingWindowAsync();
            return;
        }

        var lan = new DeviceConnectionViewModel(window, options.ClientId, settings, Logs, options.OptionsValue, clientOptions);
        _ = lan.ConnectAsync(new SingleInstanceGuard(window));
    }

    /// <summary>
    /// The sessions' options with the VPN's host side. The TAP adapter is a driver that is not
    /// here: a session's VPN is a VpnClient over the adapter stand-in (stubs/VirtualAdapter) of the
    /// given name (the setting VIRTUAL_ADAPTER: one of the machine's adapters), and DeviceService's
    /// backend is its network setup, which sets the adapter's address through the helper service
    /// (001_Common, its socket under the machine's application data folder, as the service puts it).
    /// The devices' mode questions go to ModeSelector, as ServiceHost's were.
    /// </summary>
    internal static ClientOptions2 CreateClientOptions(string programData, string adapterName)
    {
        string socket = Path.Combine(programData, BrandingResources.AppResources.RelativeApplicationDataPath, "Service", "Services.Tools", "service.sock");
        DeviceService.Instance().SetBackend(new VirtualAdapter.HostNetwork(socket, Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<UnixSocketGrpcClient>(new SerilogLoggerFactory(Log.Logger))));
        return new ClientOptions2 { PlatformLogicFactory = new VpnLogicFactory(new VirtualAdapter.InMemoryAdapter(adapterName)), Preferences = new ModeSelector() };
    }
}
