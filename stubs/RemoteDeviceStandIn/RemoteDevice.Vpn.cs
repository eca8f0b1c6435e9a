using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace RemoteDeviceStandIn;

// The device's side of the client's VPN (VpnClient): it takes the VPN's second link (VpnPort) as a packet
// link (one uint16-framed Ethernet frame per message, FramedStream), hands the client its routing
// rules once the link is up, answers the firewall policy with its metrics, assigns the client's
// adapter address when asked for one, acknowledges the adapter flags, and ends the link on the
// client's disconnect. On the packet link it is a host with its own VPN address: it keeps every
// frame it gets and answers ICMP echo requests to that address.
internal sealed partial class RemoteDevice
{
    private readonly ConcurrentDictionary<int, FramedStream> _vpnLinks = new();

    /// <summary>The second-link port of the device's VPN service; other ports are handled as before.</summary>
    public int VpnPort { get; set; } = VpnLogicFactory.DefaultVpnPort;

    /// <summary>The device's own address on the VPN.</summary>
    public string VpnAddress { get; set; } = "10.8.0.1";

    /// <summary>The address and mask the device assigns the client's adapter.</summary>
    public string VpnClientAddress { get; set; } = "10.8.0.2";

    public string VpnClientMask { get; set; } = "255.255.255.0";

    /// <summary>The routes the device hands a VPN client.</summary>
    public List<RoutingRuleInfo> VpnRoutes { get; } = new();

    /// <summary>The adapter commands the client sent (address list, address, bandwidth, flags).</summary>
    public List<Frame4> VpnCommands { get; } = new();

    /// <summary>The frames that came over the packet links.</summary>
    public List<byte[]> VpnFrames { get; } = new();

    public FirewallRuleSet? VpnFirewall { get; private set; }

    /// <summary>The ports of the packet links open now.</summary>
    public ICollection<int> VpnLinkPorts => _vpnLinks.Keys;

    partial void AddVpnHandlers()
    {
        var otherLinks = SecondLinkHandler;
        SecondLinkHandler = (stream, port) => port == VpnPort ? ServeVpnLinkAsync(stream, port) : otherLinks(stream, port);
        On(ChannelEvent.FirewallRules, (link, message) =>
        {
            VpnFirewall = message.Read<FirewallRuleSet>();
            link.Send(ChannelEvent.FirewallMetrics, new ByteHolder { Data = BitConverter.GetBytes(VpnFirewall.Value.InboundRules.Count + VpnFirewall.Value.OutboundRules.Count) });
        });
        On(ChannelEvent.ConfigureAdapter, (link, message) =>
        {
            var command = message.Read<Frame4>();
            lock (VpnCommands)
            {
                VpnCommands.Add(command);
            }

            var reply = new Frame4 { Id = command.Id, Kind = ConnectionKind.VirtualAdapter, Owner = command.Owner };
            switch (command.Owner)
            {
                case CommandKind.SetAddressList:
                    reply.Owner = CommandKind.SetIpAddress;
                    reply.Name = VpnClientAddress;
                    reply.Path = VpnClientMask;
                    link.Send(ChannelEvent.ConfigureAdapter, reply);
                    break;
                case CommandKind.SetFlags:
                    reply.Width = command.Width;
                    link.Send(ChannelEvent.ConfigureAdapter, reply);
                    break;
            }
        });
        On(ChannelEvent.ConnectionCommand, (_, message) =>
        {
            var command = message.Read<Frame4>();
            if (command.Owner == CommandKind.Disconnect && _vpnLinks.TryRemove(command.Id, out var vpnLink))
            {
                vpnLink.Disconnect();
            }
        });
    }

    private Task ServeVpnLinkAsync(Stream stream, int port)
    {
        var vpnLink = new FramedStream(stream, new IPEndPoint(IPAddress.Loopback, port));
        vpnLink.AddReceiveHandler((_, packet) => OnVpnFrame(vpnLink, packet.Buffer.AsSpan(packet.Offset, packet.Length).ToArray()));
        vpnLink.AddDisconnectedHandler((_, _) => _vpnLinks.TryRemove(new KeyValuePair<int, FramedStream>(port, vpnLink)));
        _vpnLinks[port] = vpnLink;
        vpnLink.Start();
        DeviceLink[] links;
        lock (_links)
        {
            links = _links.ToArray();
        }

        foreach (var link in links)
        {
            link.Send(ChannelEvent.RoutingRules, VpnRoutes);
        }

        return Task.CompletedTask;
    }

    private void OnVpnFrame(FramedStream vpnLink, byte[] frame)
    {
        lock (VpnFrames)
        {
            VpnFrames.Add(frame);
        }

        // IPv4 (EtherType 0x0800), ICMP (protocol 1), echo request (type 8) to the device's address.
        if (frame.Length < 42 || frame[12] != 0x08 || frame[13] != 0x00 || frame[23] != 1
            || !new IPAddress(frame.AsSpan(30, 4)).Equals(IPAddress.Parse(VpnAddress)))
        {
            return;
        }

        int icmp = 14 + (frame[14] & 0x0F) * 4;
        if (frame[icmp] != 8)
        {
            return;
        }

        var reply = (byte[])frame.Clone();
        frame.AsSpan(6, 6).CopyTo(reply.AsSpan(0, 6));
        frame.AsSpan(0, 6).CopyTo(reply.AsSpan(6, 6));
        frame.AsSpan(30, 4).CopyTo(reply.AsSpan(26, 4));
        frame.AsSpan(26, 4).CopyTo(reply.AsSpan(30, 4));
        reply[icmp] = 0;
        reply[icmp + 2] = 0;
        reply[icmp + 3] = 0;
        ushort checksum = Checksum(reply, icmp, reply.Length - icmp);
        reply[icmp + 2] = (byte)(checksum >> 8);
        reply[icmp + 3] = (byte)checksum;
        vpnLink.Send(reply);
    }

    private static ushort Checksum(byte[] data, int offset, int length)
    {
        uint sum = 0;
        for (int i = 0; i < length; i += 2)
        {
            sum += (uint)(data[offset + i] << 8 | (i + 1 < length ? data[offset + i + 1] : 0));
        }

        while (sum >> 16 != 0)
        {
            sum = (sum & 0xFFFF) + (sum >> 16);
        }

        return (ushort)~sum;
    }
}
