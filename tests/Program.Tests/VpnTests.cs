extern alias RemoteShell;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using AttachTarget = RemoteShell::AttachTarget;
using ClientOptions2 = RemoteShell::ClientOptions2;
using ConfigStore = RemoteShell::ConfigStore;
using FileItem = RemoteShell::FileItem;
using IDocumentHost = RemoteShell::IDocumentHost;
using InMemoryAdapter = RemoteShell::VirtualAdapter.InMemoryAdapter;
using AppBootstrapper = RemoteShell::Shell.AppBootstrapper;
using InsertPosition = RemoteShell::InsertPosition;
using Pairing = RemoteShell::Pairing;
using RemoteDevice = RemoteDeviceStandIn.RemoteDevice;
using RemoteDeviceSession = RemoteShell::RemoteDeviceSession;
using RoutingRuleInfo = RemoteShell::RoutingRuleInfo;
using SessionHandle = RemoteShell::SessionHandle;
using StringRecord = RemoteShell::StringRecord;
using TextValue2 = RemoteShell::TextValue2;
using VpnClient = RemoteShell::VpnClient;
using VpnLogicFactory = RemoteShell::VpnLogicFactory;
using VpnStatus = RemoteShell::VpnStatus;
using DeviceService = RemoteShell::DeviceService;
using FrameSegment = RemoteShell::FrameSegment;
using PacketParser = RemoteShell::PacketParser;
using TransmissionWindow = RemoteShell::TransmissionWindow;
using UnixSocketGrpcClient = RemoteShell::UnixSocketGrpcClient;

namespace Program.Tests;

// 004_Shell: the VPN (VpnClient on VpnConnectionBase, its packet path and its network
// setup through DeviceService).
public class VpnTests : IClassFixture<CommonServiceFixture>
{
    private readonly CommonServiceFixture service;

    public VpnTests(CommonServiceFixture service)
    {
        this.service = service;
    }

    /// <summary>An Ethernet frame carrying an IPv4 packet (or fragment) from 10.8.0.2 to 10.8.0.1.</summary>
    internal static byte[] Ipv4Frame(ushort id, int fragmentOffset, bool moreFragments, byte[] payload, byte protocol = 17)
    {
        var frame = new byte[14 + 20 + payload.Length];
        new byte[] { 2, 0, 0, 0, 0, 1, 2, 0, 0, 0, 0, 2, 0x08, 0x00 }.CopyTo(frame, 0);
        frame[14] = 0x45;
        frame[16] = (byte)((20 + payload.Length) >> 8);
        frame[17] = (byte)(20 + payload.Length);
        frame[18] = (byte)(id >> 8);
        frame[19] = (byte)id;
        int flags = (moreFragments ? 0x2000 : 0) | (fragmentOffset / 8);
        frame[20] = (byte)(flags >> 8);
        frame[21] = (byte)flags;
        frame[22] = 64;
        frame[23] = protocol;
        new byte[] { 10, 8, 0, 2, 10, 8, 0, 1 }.CopyTo(frame, 26);
        payload.CopyTo(frame, 34);
        return frame;
    }

    private static FrameSegment Segment(byte[] frame) => new FrameSegment(frame, 0, frame.Length, PacketParser.PacketHeader.Parse(frame, 0, frame.Length));

    [Fact]
    public void FragmentsReassembleInOrderOnceTheLastArrives()
    {
        var sessions = new RemoteShell::SessionManager();
        byte[] first = Ipv4Frame(7, 0, true, new byte[16]);
        byte[] second = Ipv4Frame(7, 16, true, new byte[16]);
        byte[] last = Ipv4Frame(7, 32, false, new byte[5]);

        Assert.Null(sessions.Update(Segment(last)));
        Assert.Null(sessions.Update(Segment(first)));
        List<TransmissionWindow> done = sessions.Update(Segment(second));

        TransmissionWindow window = Assert.Single(done);
        Assert.Equal(7, window.GetSequenceNumber());
        Assert.Equal(new[] { first, second, last }, window.GetEntries().Select(e => e.GetPayload()));
    }

    [Fact]
    public void FragmentsWithAGapDoNotComplete()
    {
        var sessions = new RemoteShell::SessionManager();

        Assert.Null(sessions.Update(Segment(Ipv4Frame(9, 0, true, new byte[16]))));
        Assert.Null(sessions.Update(Segment(Ipv4Frame(9, 24, false, new byte[8]))));
    }

    [Fact]
    public void AdapterAddressIsSetThroughTheHelperService()
    {
        DeviceService.Instance().SetBackend(new UnixSocketGrpcClient(service.SocketPath, NullLogger<UnixSocketGrpcClient>.Instance));

        Assert.True(DeviceService.Instance().Initialize());
        Assert.True(DeviceService.Instance().SetPort("lo", false, "10.8.0.2", "255.255.255.0"));
        Assert.Equal("static 10.8.0.2 255.255.255.0", File.ReadAllText(Path.Combine(service.NetshState, "lo")).Trim());
        Assert.False(DeviceService.Instance().SetPort("h011-no-adapter", true, "", ""));
    }

    private const string Password = "vpn-secret";

    private static ConfigStore Store() => StandInSessionKit.Store();

    private static void WaitFor(Func<bool> condition, Func<string> what)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out waiting for " + what());
            Thread.Sleep(50);
        }
    }

    /// <summary>An ICMP echo request (or reply) frame between 10.8.0.2 and 10.8.0.1.</summary>
    private static byte[] Echo(byte type, byte[] data)
    {
        var icmp = new byte[8 + data.Length];
        icmp[0] = type;
        icmp[5] = 1;
        icmp[7] = 1;
        data.CopyTo(icmp, 8);
        uint sum = 0;
        for (int i = 0; i < icmp.Length; i += 2)
            sum += (uint)(icmp[i] << 8 | (i + 1 < icmp.Length ? icmp[i + 1] : 0));
        while (sum >> 16 != 0)
            sum = (sum & 0xFFFF) + (sum >> 16);
        icmp[2] = (byte)(~sum >> 8);
        icmp[3] = (byte)~sum;
        return Ipv4Frame(1, 0, false, icmp, 1);
    }

    // A LAN session with the stand-in device, with the options the start makes: its VPN initiator
    // is a VpnClient over the adapter stand-in, here "lo" (a name this machine lists, so the helper
    // service's netsh stand-in takes its address), whose network setup is DeviceService's backend.
    private async Task<(RemoteDeviceSession Session, VpnClient Vpn, InMemoryAdapter Adapter)> ConnectAsync(RemoteDevice device)
    {
        var session = await StandInSessionKit.OpenSessionAsync(device.Port, Password, new Host(), () =>
        {
            ClientOptions2 options = AppBootstrapper.CreateClientOptions(service.Root, "lo");
            options.Initialize(string.Empty);
            return options;
        });
        return (session, Assert.IsType<VpnClient>(session.VpnInitiator), InMemoryAdapter.Named("lo"));
    }

    [Fact]
    public async Task VpnConnectsWithThePeersRulesBridgesAPacketAndDisconnects()
    {
        using var device = new RemoteDevice(Password, Directory.CreateTempSubdirectory("vpn-device").FullName, 0).Start();
        device.VpnRoutes.Add(new RoutingRuleInfo { destination = "192.168.50.0", netmask = "255.255.255.0", gateway = "10.8.0.1" });
        var (session, vpn, adapter) = await ConnectAsync(device);
        vpn.IPAssignmentMode = RemoteShell::IpAssignmentMode.Runtime;

        vpn.ToggleVPN();
        WaitFor(() => vpn.vpnStatus == VpnStatus.Connected && vpn.IsVPNReady, () => "the VPN to connect " + vpn.Step + " " + vpn.ErrorCode + " " + vpn.vpnStatus);

        // The peer's address for the adapter went to the helper service, its route to the host.
        Assert.Equal("10.8.0.2", vpn.CurrentTapIP);
        Assert.Equal("static 10.8.0.2 255.255.255.0", File.ReadAllText(Path.Combine(service.NetshState, "lo")).Trim());
        Assert.True(vpn.RoutingRulesApplied);
        Assert.Equal(RemoteShell::ServicePolicy.AllowAll, device.VpnFirewall?.Policy);
        Assert.Contains(device.VpnCommands, c => c.Owner == RemoteShell::CommandKind.SetBandwidth);

        // A ping through the adapter reaches the device, and its answer comes back to the adapter.
        byte[] request = Echo(8, new byte[] { 1, 2, 3, 4 });
        Assert.True(adapter.Send(request));
        byte[] reply = adapter.Take(TimeSpan.FromSeconds(10));
        Assert.NotNull(reply);
        Assert.Contains(device.VpnFrames, frame => frame.SequenceEqual(request));
        Assert.Equal(0, reply[34]);
        Assert.Equal(new byte[] { 10, 8, 0, 1, 10, 8, 0, 2 }, reply.Skip(26).Take(8));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, reply.Skip(42));

        vpn.ToggleVPN();
        Assert.Equal(VpnStatus.Stopped, vpn.vpnStatus);
        Assert.False(vpn.RoutingRulesApplied);
        WaitFor(() => device.VpnLinkPorts.Count == 0, () => "the device to close the packet link");
        session.Dispose();
    }

    [Fact]
    public async Task UserTapAddressIsGivenToThePeerAndSavedForTheDevice()
    {
        using var device = new RemoteDevice(Password, Directory.CreateTempSubdirectory("vpn-device").FullName, 0).Start();
        var (session, vpn, _) = await ConnectAsync(device);

        vpn.IPAssignmentMode = RemoteShell::IpAssignmentMode.User;
        vpn.UserTapIP = "10.8.0.9";
        vpn.UserTapMask = "255.255.255.0";
        vpn.ToggleVPN();
        WaitFor(() => vpn.vpnStatus == VpnStatus.Connected, () => "the VPN to connect");

        Assert.Equal("10.8.0.9", vpn.CurrentTapIP);
        Assert.Contains(device.VpnCommands, c => c.Owner == RemoteShell::CommandKind.SetIpAddress && c.Name == "10.8.0.9");
        Assert.Equal(((int)RemoteShell::IpAssignmentMode.User, "10.8.0.9", "255.255.255.0"), new RemoteShell::TapAddressStore().Decrypt(session.DeviceID));
        vpn.ToggleVPN();
        session.Dispose();
    }

    [Fact]
    public async Task UserTapAddressWithoutAFirstEntryIsRefusedForThePeersAddress()
    {
        using var device = new RemoteDevice(Password, Directory.CreateTempSubdirectory("vpn-device").FullName, 0).Start();
        var (session, vpn, _) = await ConnectAsync(device);

        vpn.IPAssignmentMode = RemoteShell::IpAssignmentMode.User;
        vpn.UserTapIP = ";10.8.0.9";
        vpn.UserTapMask = "255.255.255.0";
        vpn.ToggleVPN();
        WaitFor(() => vpn.vpnStatus == VpnStatus.Connected, () => "the VPN to connect");

        Assert.Equal(RemoteShell::IpAssignmentMode.Runtime, vpn.IPAssignmentMode);
        Assert.Equal("10.8.0.2", vpn.CurrentTapIP);
        Assert.DoesNotContain(device.VpnCommands, c => c.Owner == RemoteShell::CommandKind.SetIpAddress);
        vpn.ToggleVPN();
        session.Dispose();
    }

    [Fact]
    public async Task AFailedVpnConnectReachesTheViewModelAsItsProblemText()
    {
        // No address from the peer: the adapter must take one by DHCP, which only Windows waits for.
        using var device = new RemoteDevice(Password, Directory.CreateTempSubdirectory("vpn-device").FullName, 0) { VpnClientAddress = "" }.Start();
        var (session, vpn, _) = await ConnectAsync(device);
        var view = new RemoteShell::VpnViewModel(session, new RemoteShell::ConnectionQualityModel(session));
        Assert.Equal(string.Empty, view.VPNProblemDisplay);

        vpn.IPAssignmentMode = RemoteShell::IpAssignmentMode.Runtime;
        view.ConnectCommand.Execute(null);
        WaitFor(() => vpn.ErrorCode != RemoteShell::ErrorCodeKind.None, () => "the VPN to fail " + vpn.Step);

        Assert.Equal(RemoteShell::ErrorCodeKind.VirtualAdapterInstallError, vpn.ErrorCode);
        Assert.Equal(VpnStatus.Stopped, vpn.vpnStatus);
        Assert.Equal(LocalizationResources.LocalizationResources_DeviceConnection.GenericError, view.VPNProblemDisplay);
        session.Dispose();
    }

    [Fact]
    public async Task TheViewModelsUserAddressListFollowsTheInitiatorsAddressStrings()
    {
        using var device = new RemoteDevice(Password, Directory.CreateTempSubdirectory("vpn-device").FullName, 0).Start();
        var (session, vpn, _) = await ConnectAsync(device);
        vpn.UserTapIP = "";
        vpn.UserTapMask = "";
        var view = new RemoteShell::VpnViewModel(session, new RemoteShell::ConnectionQualityModel(session));

        // (Adding through the view asks a message box when the list is full, so it is WPF-only.)
        vpn.UserTapIP = "10.8.0.9;10.9.0.9";
        vpn.UserTapMask = "255.255.255.0;255.255.0.0";
        Assert.Equal(new[] { ("10.8.0.9", "255.255.255.0"), ("10.9.0.9", "255.255.0.0") }, view.UserTapIPs.Select(e => (e.GetIPAddress(), e.GetSubnetMask())));

        view.SelectedUserTapIP = view.UserTapIPs[0];
        view.RemoveUserTapIPCommand.Execute(null);
        Assert.Equal(("10.9.0.9", "255.255.0.0"), (vpn.UserTapIP, vpn.UserTapMask));
        Assert.Equal("10.9.0.9", Assert.Single(view.UserTapIPs).GetIPAddress());
        session.Dispose();
    }

    // The connection window as the session's document host: it keeps the VPN's error reports.
    private sealed class Host : IDocumentHost
    {
        public List<AttachTarget> Errors { get; } = new();

        public void Attach(AttachTarget target) => Errors.Add(target);

        public void Open(RemoteDeviceSession session) { }
        public bool IsDirty() => false;
        public void Navigate(string path, bool value) { }
        public void Detach() { }
        public void Insert(RemoteDeviceSession.DocumentRefVariant document, InsertPosition position, string name, string value) { }
        public void Bind(SessionHandle session) { }
        public void Track(Pairing pairing) { }
        public void Register(StringRecord record) { }
        public void Dispatch(TextValue2 value) { }
        public void Flush() { }
        public void Reload() { }
        public void Select(string name) { }
        public void AddFiles(IReadOnlyCollection<FileItem> files) { }
        public void Remove(string name) { }
    }
}
