extern alias RemoteShell;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using DeviceService = RemoteShell::DeviceService;
using FrameSegment = RemoteShell::FrameSegment;
using PacketParser = RemoteShell::PacketParser;
using TransmissionWindow = RemoteShell::TransmissionWindow;
using UnixSocketGrpcClient = RemoteShell::UnixSocketGrpcClient;

namespace Program.Tests;

// 004_Shell [11 of 15]: the VPN (VpnClient on VpnConnectionBase, its packet path and its network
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
}
