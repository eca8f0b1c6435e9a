extern alias DiscoveryApp;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Program.Tests;

using BinaryRecord = DiscoveryApp::BinaryRecord;
using BytePair = DiscoveryApp::BytePair;
using CacheKey = DiscoveryApp::CacheKey;
using ChunkAssembler = DiscoveryApp::ChunkAssembler;
using ConfigRecord = DiscoveryApp::ConfigRecord;
using DeviceDiscoveryService = DiscoveryApp::DeviceDiscoveryService;
using DeviceInfo = DiscoveryApp::DeviceInfo;
using DeviceViewModel = DiscoveryApp::DeviceViewModel;
using DiscoveryCommandParser = DiscoveryApp::DiscoveryCommandParser;
using EmptyStateChecker = DiscoveryApp::EmptyStateChecker;
using IpAddressPair = DiscoveryApp::IpAddressPair;
using LanguageService = DiscoveryApp::LanguageService;
using NetworkAdapter = DiscoveryApp::NetworkAdapter;
using NetworkConfigViewModel = DiscoveryApp::NetworkConfigViewModel;
using PacketSerializer = DiscoveryApp::PacketSerializer;
using ProbeOutcome = DiscoveryApp::ProbeOutcome;
using ProductModel = DiscoveryApp::ProductModel;
using RecordBase = DiscoveryApp::RecordBase;
using RelayClient = DiscoveryApp::RelayClient;
using RestartState = DiscoveryApp::RestartState;
using UdpBroadcaster = DiscoveryApp::UdpBroadcaster;
using Vendor = DiscoveryApp::Vendor;
using WatchedFileService = DiscoveryApp::WatchedFileService;
using XmlSettingsStore = DiscoveryApp::XmlSettingsStore;

// 005_App: the device discovery tool, pointed at the UDP device stand-in on 127.0.0.1 through the
// DiscoveryAddress / DiscoveryPort settings.
public sealed class DiscoveryToolTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("discovery").FullName;
    private readonly DeviceSegment segment;

    public DiscoveryToolTests()
    {
        segment = new DeviceSegment(new[] { Device(1, 0), Device(2, 150) });
    }

    private static StandInDevice Device(int i, int extraRoutes) => new()
    {
        SerialNumber = "SN" + i,
        ProductModel = 1039,
        Model = "Device " + i,
        Adapters =
        {
            new StandInAdapter { Name = "WAN", Address = IPAddress.Parse("10.0.0." + i), Mask = IPAddress.Parse("255.0.0.0") },
            new StandInAdapter
            {
                Name = "LAN", Address = IPAddress.Parse("192.168.1." + i), Mask = IPAddress.Parse("255.255.255.0"),
                ExtraRoutes = Enumerable.Range(0, extraRoutes).Select(r => (IPAddress.Parse("172.16.0." + r), IPAddress.Parse("255.255.0.0"))).ToList(),
            },
        },
    };

    /// <summary>
    /// The discovery service as the program's start joins it: RelayClient over UdpBroadcaster(9033)
    /// and PacketSerializer, the target taken from the settings.
    /// </summary>
    private DeviceDiscoveryService Service()
    {
        var settings = new XmlSettingsStore(folder);
        settings.SetSetting("DiscoveryAddress", "127.0.0.1");
        settings.SetSetting("DiscoveryPort", segment.Port.ToString(CultureInfo.InvariantCulture));
        return new DeviceDiscoveryService(
            () => new RelayClient(new UdpBroadcaster(9033, settings), new PacketSerializer(), NullLogger<RelayClient>.Instance),
            NullLogger<DeviceDiscoveryService>.Instance, 500);
    }

    private async Task<List<DeviceInfo>> DiscoverAsync(DeviceDiscoveryService service)
    {
        var found = new List<DeviceInfo>();
        await foreach (DeviceInfo device in service.DiscoverDevices(CancellationToken.None))
        {
            found.Add(device);
        }
        return found.GroupBy(d => d.DeviceId).Select(g => g.Last()).ToList();
    }

    [Fact]
    public void LinkGivesTheLanguageTheServiceAppliesAndSaves()
    {
        var parser = new DiscoveryCommandParser(NullLogger<DiscoveryCommandParser>.Instance);
        var result = parser.Parse(new[] { BrandingResources.AppResources.DeviceDiscoveryAppletProtocol + "://de" });
        var command = Assert.IsType<DiscoveryCommandParser.ParseResult.CommandResult>(result);
        Assert.Equal("de", command.GetSessionId());
        Assert.IsType<DiscoveryCommandParser.ParseResult.ErrorResult>(parser.Parse(new[] { "other://de" }));

        CultureInfo before = CultureInfo.CurrentUICulture;
        try
        {
            new LanguageService(new WatchedFileService(NullLogger<WatchedFileService>.Instance, folder), NullLogger<LanguageService>.Instance)
                .SetLanguage(command.GetSessionId());
            Assert.Equal("de", CultureInfo.CurrentUICulture.Name);
            // Saved to the settings file (its element names are hidden strings, so only the text is checked).
            Assert.Contains("\"de\"", File.ReadAllText(Path.Combine(folder, "config.xml")));
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }

    [Fact]
    public void SerializerSplitsALargeRequestIntoAsManyFragmentsAsItSendsAndJoinsThem()
    {
        var serializer = new PacketSerializer();
        var routes = Enumerable.Range(0, 123).Select(i => new BytePair(new byte[] { 10, 0, 0, (byte)i }, new byte[] { 255, 255, 255, 0 })).ToList();
        var key = new CacheKey.TokenTaggedKey(new ConfigRecord("LAN", true, new byte[4], new byte[4], new byte[4], routes));

        IReadOnlyList<byte[]> frames = serializer.Encode(new BinaryRecord(1, 0, Guid.NewGuid(), Guid.NewGuid(), new byte[4], 2003, 7), key);

        Assert.Equal(2, frames.Count);
        Assert.All(frames, f => Assert.True(f.Length <= 1450));
        var assembler = new ChunkAssembler(Guid.Empty, 7);
        foreach (byte[] frame in frames)
        {
            BinaryRecord header = serializer.Decode(frame);
            Assert.Equal(2003, header.Flags);
            assembler.SetChunkCount(header.Multiplier);
            assembler.StoreChunk(frame, 56, header.Kind, header.Start);
        }
        Assert.True(assembler.IsComplete());
        byte[] body = assembler.Assemble();
        Assert.Equal(body.Length, serializer.DecodeEnvelope(out EmptyStateChecker envelope, body, 0));
        Assert.Equal(new object[] { "LAN", true }, envelope.Model.Arguments.Take(2));
        Assert.Equal(123, envelope.Model.Children.Count);
        Assert.Equal(new byte[] { 10, 0, 0, 122 }, envelope.Model.Children[122].Arguments[0]);
    }

    [Fact]
    public async Task DiscoveryListsBothStandInDevicesWithTheirAdapters()
    {
        List<DeviceInfo> devices = await DiscoverAsync(Service());

        Assert.Equal(new[] { "SN1", "SN2" }, devices.Select(d => d.SerialNumber).OrderBy(s => s));
        DeviceInfo second = devices.Single(d => d.SerialNumber == "SN2");
        Assert.Equal(ProductModel.HMI50, second.DeviceKind);
        // Its reply is larger than one packet: the routes arrive joined from the fragments.
        Assert.Equal(151, second.NetworkAdapters.Single(a => a.GetName() == "LAN").GetRoutes().Count);
        var row = new DeviceViewModel(second, null!);
        Assert.Equal("192.168.1.2/24", row.LanInterface.ReadableNetworkIPAddress);
        Assert.Equal("10.0.0.2/8", row.WanInterface.ReadableNetworkIPAddress);
    }

    [Fact]
    public void WebPageOpensOnlyForADeviceSharingASubnetWithAWiredInterface()
    {
        var local = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback && !n.Description.Contains("Wi-Fi"))
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .First(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && a.IPv4Mask != null);
        DeviceInfo Device(IPAddress address, IPAddress mask) => new(Guid.NewGuid(), "SN", ProductModel.HMI50, Vendor.ZENSATIA, "", "", true, RestartState.Ok,
            new[] { new NetworkAdapter("LAN", "", true, address, null, null, true, new[] { new IpAddressPair(address, mask) }) });

        var reachable = new DeviceViewModel(Device(local.Address, local.IPv4Mask), null!);
        Assert.Equal("s-1659881268" + local.Address + "s-1659881249", reachable.ReachableSMAddress);
        Assert.True(reachable.OpenSMInBrowser.CanExecute(null));
        var elsewhere = new DeviceViewModel(Device(IPAddress.Parse("203.0.113.9"), IPAddress.Parse("255.255.255.255")), null!);
        Assert.Null(elsewhere.ReachableSMAddress);
        Assert.False(elsewhere.OpenSMInBrowser.CanExecute(null));
    }

    [Fact]
    public async Task SetIpChangesTheDeviceAddressAndAnInvalidMaskIsRefusedBeforeSending()
    {
        DeviceDiscoveryService service = Service();
        DeviceInfo device = (await DiscoverAsync(service)).Single(d => d.SerialNumber == "SN1");
        var dialog = new NetworkConfigViewModel(device) { IPAddress = "192.168.5.20", Mask = "255.0.255.0" };
        Assert.False(dialog.ApplyConfiguration.CanExecute(null));
        dialog.Mask = "255.255.0";
        Assert.False(dialog.ApplyConfiguration.CanExecute(null));
        dialog.Mask = "255.255.255.0";
        Assert.True(dialog.ApplyConfiguration.CanExecute(null));

        RecordBase reply = await service.SetIpAddressAsync(device, IPAddress.Parse(dialog.IPAddress), IPAddress.Parse(dialog.Mask), CancellationToken.None);

        Assert.True(Assert.IsType<RecordBase.FlagRecord>(reply).GetFlag());
        StandInAdapter lan = segment.Devices[0].Adapters[1];
        Assert.Equal(IPAddress.Parse("192.168.5.20"), lan.Address);
        DeviceInfo again = (await DiscoverAsync(service)).Single(d => d.SerialNumber == "SN1");
        Assert.Equal(RestartState.NeedsToBeRestarted, again.State);
    }

    [Fact]
    public async Task RestartIsFoundForAKnownDeviceAndNotForAnUnknownOne()
    {
        DeviceDiscoveryService service = Service();
        DeviceInfo device = (await DiscoverAsync(service)).Single(d => d.SerialNumber == "SN2");

        Assert.Equal(ProbeOutcome.Found, await service.GetStatusAsync(device, CancellationToken.None));
        // The request leaves through every local interface, so the device may hear it more than once.
        Assert.True(segment.Devices[1].Restarts > 0);

        device.SetDeviceId(Guid.NewGuid());
        Assert.Equal(ProbeOutcome.NotFound, await service.GetStatusAsync(device, CancellationToken.None));
    }

    public void Dispose()
    {
        segment.Dispose();
        Directory.Delete(folder, true);
    }
}
