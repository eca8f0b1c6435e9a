/*
 * Public, mutable data holders for a router packet, a callback that receives one, and a device
 * key.
 */
using System;

internal sealed class RouterPacket
{
    public ushort Version;
    public Guid SessionId;
    public Guid DeviceId;
    public byte[] Payload;
    public ushort Flags;
    public ConfigMessage Header;
}

internal delegate void PacketReceivedHandler(object sender, RouterPacket packet);

internal struct DeviceKey
{
    public Guid Id;
    /// <summary>
    /// Copying this struct copies only the array reference, so all copies share the same bytes.
    /// </summary>
    public byte[] Data;
}
