using System;
using System.Collections.Generic;

/// <summary>
/// Talks to routers on the LAN: wraps each request in a RouterPacket (protocol version, session,
/// code in Flags, header tree) and hands each packet received to the registered handlers.
/// The network transport (Transmit, and calling Receive for each reply) is in RouterClient.Lan.cs.
/// </summary>
internal sealed partial class RouterClient
{
    private static readonly Guid Broadcast = new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");
    private readonly List<PacketReceivedHandler> handlers = new List<PacketReceivedHandler>();
    private readonly Guid clientId;
    private bool noEncryptionSupport;
    private ushort version;

    public RouterClient(bool noEncryptionSupport, Guid clientId)
    {
        this.noEncryptionSupport = noEncryptionSupport;
        this.clientId = clientId == Guid.Empty ? Guid.NewGuid() : clientId;
    }

    /// <summary>The destination that reaches every router on the LAN.</summary>
    public static Guid BroadcastGuid() => Broadcast;

    public void AddPacketHandler(PacketReceivedHandler handler) => handlers.Add(handler);

    public void SetNoEncryptionSupport(bool value) => noEncryptionSupport = value;

    public void SetVersion(ushort value) => version = value;

    public ushort GetVersion() => version;

    /// <summary>Forgets the protocol version agreed with the last router.</summary>
    public void Reset() => version = 0;

    public void Send(Guid routerGuid, RequestCode code, ConfigMessage message)
    {
        Transmit(new RouterPacket { Version = version, SessionId = routerGuid, DeviceId = clientId, Flags = (ushort)code, Header = message ?? new ConfigMessage(), Payload = Array.Empty<byte>() });
    }

    /// <summary>Hands a packet that arrived from a router to every handler.</summary>
    private void Receive(RouterPacket packet)
    {
        foreach (PacketReceivedHandler handler in handlers.ToArray()) handler(this, packet);
    }

    partial void Transmit(RouterPacket packet);
}
