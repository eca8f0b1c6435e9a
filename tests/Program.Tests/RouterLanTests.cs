using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configurator;
using LegacyRouterConfigurator.APIClient;
using RouterStandIn;
using Xunit;

/// <summary>
/// The router configurator's LAN work (003) against the stand-in router on 127.0.0.1, reached
/// through the settings DiscoveryAddress / DiscoveryPort: discovery, reading the configuration
/// into the settings sections, applying changes, reboot. The view model runs without a page
/// (no dispatcher): router packets are handled on the thread that receives them. Registration
/// signs in to the management API stand-in.
/// </summary>
[Collection("003 settings")]
public class RouterLanTests : IDisposable
{
    // The router's interface names and the admin user are the code's hidden strings (stand-ins "s" + key).
    private const string Lan = "s452214476", Wan = "s452214490", Admin = "s452218922";
    private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "rl-tests-" + Guid.NewGuid().ToString("N"));
    private readonly StandInRouter router = new StandInRouter();

    public RouterLanTests()
    {
        AppPaths.DataDirectory = dataDirectory;
        Notifier.GetInstance().SetSetting("DiscoveryAddress", "127.0.0.1");
        Notifier.GetInstance().SetSetting("DiscoveryPort", router.Port.ToString());
        Configurator.AppContext.Session = new SettingsViewModel();
        router.SetPassword(Admin, "Router-1");
        router.AddInterface(Lan, new byte[] { 2, 0, 0, 0, 0, 1 }, false, "192.168.1.1", "255.255.255.0");
        router.AddInterface(Wan, new byte[] { 2, 0, 0, 0, 0, 2 }, false, "10.0.0.5", "255.0.0.0").Gateway = "10.0.0.1";
    }

    public void Dispose()
    {
        router.Dispose();
        AppPaths.DataDirectory = null;
        if (Directory.Exists(dataDirectory)) Directory.Delete(dataDirectory, true);
    }

    private static void Eventually(Func<bool> condition, int milliseconds = 5000)
    {
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < milliseconds)
        {
            try { if (condition()) return; }
            catch (InvalidOperationException) { }
            Thread.Sleep(20);
        }
        Assert.True(condition());
    }

    private RouterConfigurationViewModel Discover(string password = "Router-1")
    {
        var configuration = new RouterConfigurationViewModel { Password = password };
        configuration.LanLoginCommand.Execute(null);
        return configuration;
    }

    private RouterConfigurationViewModel ReadConfiguration()
    {
        RouterConfigurationViewModel configuration = Discover();
        Eventually(() => configuration.SelectedRouter != null);
        configuration.RequestConfigurationCommand.Execute(null);
        Eventually(() => configuration.LANConfiguration.Addresses.Count > 0 && configuration.RoutingModeConfiguration.RoutingTableEntries.Count > 0 && configuration.WANConfiguration.Gateway == "10.0.0.1");
        return configuration;
    }

    [Fact]
    public void Discovery_TheStandInRouterIsListedAndSelected()
    {
        RouterConfigurationViewModel configuration = Discover();

        Eventually(() => configuration.SelectedRouter != null);
        Router found = Assert.Single(configuration.AllRoutersShortDescriptions);
        Assert.Same(found, configuration.SelectedRouter);
        Assert.Equal(router.Id, found.GetRouterGuid());
        Assert.Equal("Router-1", found.RouterName);
        Assert.Equal(1011, found.RouterFirmwareVersion);
        Assert.Equal(StandInRouter.Pack(1, 6, 0), found.GetSystemVersion());
        Assert.True(found.HasInternetSharingConfiguration());
        Assert.Equal(router.Macs, found.SecurityCertList);
    }

    [Fact]
    public void Discovery_WithAWrongRouterPassword_IsRefused()
    {
        RouterConfigurationViewModel configuration = Discover("wrong");

        Eventually(() => router.RefusedLogins > 0);
        Thread.Sleep(200);
        Assert.Empty(configuration.AllRoutersShortDescriptions);
        Assert.Null(configuration.SelectedRouter);
    }

    [Fact]
    public void RequestConfiguration_FillsTheSectionsFromTheRouter()
    {
        RouterConfigurationViewModel configuration = ReadConfiguration();

        LanAddressEntry address = Assert.Single(configuration.LANConfiguration.Addresses);
        Assert.Equal(("192.168.1.1", "255.255.255.0"), (address.IpAddress, address.SubnetMask));
        Assert.Equal("02-00-00-00-00-01", configuration.LANConfiguration.MacAddress);
        Assert.Equal(("10.0.0.5", "255.0.0.0"), (configuration.WANConfiguration.IpAddress, configuration.WANConfiguration.SubnetMask));
        RoutingTableEntry route = Assert.Single(configuration.RoutingModeConfiguration.RoutingTableEntries);
        Assert.Equal((RoutingTableEntry.RoutingInterface.LAN, "10.10.0.0", "255.255.0.0"), (route.NetworkInterface, route.IpAddress, route.SubnetMask));
        Eventually(() => configuration.SystemSettings.Hostname == "router-1" && configuration.InternetSharingConfiguration.LanEnabled);
        Assert.False(configuration.HasApplyPending);
    }

    [Fact]
    public void RequestConfiguration_FromARouterBelow1004_SendsTheCredentialsWithEveryRequest()
    {
        router.ProtocolVersion = 1003;

        RouterConfigurationViewModel configuration = ReadConfiguration();

        Assert.Equal("192.168.1.1", configuration.LANConfiguration.Addresses.Single().IpAddress);
        Assert.Contains((ushort)2015, router.Received);
    }

    [Fact]
    public void RequestConfiguration_FirmwareAbove1012_IsRefused()
    {
        router.ProtocolVersion = 1013;
        RouterConfigurationViewModel configuration = Discover();
        Eventually(() => configuration.SelectedRouter != null);

        configuration.RequestConfigurationCommand.Execute(null);

        Thread.Sleep(300);
        Assert.Equal(new ushort[] { 2001 }, router.Received);
    }

    [Fact]
    public void ApplyLanConfiguration_ChangedLanAddressAndRoute_AreAcknowledgedAndReadBack()
    {
        RouterConfigurationViewModel configuration = ReadConfiguration();
        // An edit in the page's grid: the row's own address changes.
        configuration.LANConfiguration.Addresses[0].IpAddress = "192.168.7.1";
        RoutingViewModel routing = configuration.RoutingModeConfiguration;
        (routing.CurrentRoutingTableEntry.NetworkInterface, routing.CurrentRoutingTableEntry.IpAddress, routing.CurrentRoutingTableEntry.SubnetMask) = (RoutingTableEntry.RoutingInterface.WAN, "10.2.0.0", "255.255.0.0");
        routing.AddRoutingTableEntryCommand.Execute(null);
        Assert.True(configuration.ApplyLan && configuration.ApplyRoutingMode);

        configuration.ApplyLANConfigurationCommand.Execute(null);

        Eventually(() => !configuration.HasApplyPending);
        Assert.Equal(new[] { "192.168.7.1", "255.255.255.0" }, router.Interfaces[Lan].Addresses);
        Assert.Equal(new[] { (Lan, "10.10.0.0", "255.255.0.0"), (Wan, "10.2.0.0", "255.255.0.0") }, router.Routes);
        Assert.Equal("10.0.0.1", router.Interfaces[Wan].Gateway);

        RouterConfigurationViewModel next = ReadConfiguration();
        Assert.Equal("192.168.7.1", next.LANConfiguration.Addresses.Single().IpAddress);
        Assert.Equal(new[] { "10.10.0.0", "10.2.0.0" }, next.RoutingModeConfiguration.RoutingTableEntries.Select(r => r.IpAddress));
    }

    [Fact]
    public void ApplyLanConfiguration_ALongMacWhiteList_IsAcknowledgedAndReadBack()
    {
        RouterConfigurationViewModel configuration = ReadConfiguration();
        SharingViewModel sharing = configuration.InternetSharingConfiguration;
        // Forty addresses fill more than one datagram: the request goes out in fragments.
        for (int i = 0; i < 40; i++)
        {
            (sharing.MacOctet1, sharing.MacOctet2, sharing.MacOctet3, sharing.MacOctet4, sharing.MacOctet5, sharing.MacOctet6) = ("0a", "1b", "2c", "3d", "4e", i.ToString("x2"));
            sharing.AddMacAddressCommand.Execute(null);
        }

        configuration.ApplyLANConfigurationCommand.Execute(null);

        Eventually(() => !configuration.HasApplyPending);
        RouterConfigurationViewModel next = ReadConfiguration();
        Eventually(() => next.InternetSharingConfiguration.WhiteList.Count == 40);
    }

    [Fact]
    public void LoadingAnotherRouterState_StopsTheWaitForUnacknowledgedChanges()
    {
        RouterConfigurationViewModel configuration = ReadConfiguration();
        router.Dispose();
        configuration.LANConfiguration.EnableDHCP = true;
        configuration.ApplyLANConfigurationCommand.Execute(null);
        var wait = (Thread)typeof(RouterConfigurationViewModel).GetField("applyThread", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(configuration);
        Assert.True(wait.IsAlive);

        configuration.LoadRouterState();

        Assert.False(wait.IsAlive);
    }

    [Fact]
    public void Reboot_IsAcknowledged()
    {
        RouterConfigurationViewModel configuration = Discover();
        Eventually(() => configuration.SelectedRouter != null);

        configuration.RebootCommand.Execute(null);

        Eventually(() => configuration.Rebooted);
        Assert.Equal(1, router.Reboots);
    }

    [Fact]
    public async Task Registration_WithAPrivateServer_SendsItsCertificate_ThenTheAccessServers()
    {
        await using var server = await ManagementApiStandIn.ManagementApiStandIn.StartAsync();
        SettingsViewModel settings = Configurator.AppContext.Session;
        settings.SelectedServerOption = SettingsViewModel.ServerOption.PrivateServerOptionType;
        settings.WebApiUrl = server.Url;
        (settings.Domain, settings.UserName, settings.UserPassword) = (server.Domain, server.Username, server.Password);
        new LoginViewModel(settings).ConnectCommand.Execute(null);
        Eventually(() => settings.SignedIn, 10000);
        // The CA imported on the Settings page (ImportCACommand, past its file dialog).
        byte[] certificate = { 0x30, 0x82, 1, 2, 3 };
        string chosen = Path.Combine(dataDirectory, "ca.cert");
        File.WriteAllBytes(chosen, certificate);
        ExternalToolRunner.GetInstance().RunTool(chosen, Path.Combine(settings.CertificateDir, Configurator.AppContext.CaBundleFilename));
        DirectoryFolderResponse site = new DirectoryClient(settings.GetApiClient()).GetDirectory().Folders.Single(f => f.Name == "Site A");
        RouterConfigurationViewModel configuration = ReadConfiguration();
        configuration.RegistrationInitialName = "Router 1";
        configuration.RegistrationInitialFolder = new DirectoryFolder(site);
        configuration.LANGenerateIdentity = true;

        configuration.ApplyLANConfigurationCommand.Execute(null);

        Eventually(() => !configuration.ApplyDomain);
        ManagementApiStandIn.ManagementApiStandIn.Device device = Assert.Single(server.Devices);
        Assert.Equal((site.Id, "Router 1"), (device.FolderID, device.DeviceName));
        Assert.Equal(certificate, router.ServerCertificate);
        Assert.Equal(device.IdentificationBlob, Convert.ToBase64String(router.AccessBlob));
        Assert.Equal(server.AccessServerAddresses, router.AccessServers);
        Assert.True(router.Received.IndexOf(2057) < router.Received.IndexOf(2055));
    }
}
