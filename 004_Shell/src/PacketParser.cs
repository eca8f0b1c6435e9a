using System;

/// <summary>
/// Reads the fields the VPN needs from an Ethernet frame of the virtual adapter: MAC addresses,
/// and for IPv4 the addresses and the fragment fields of the IP header.
/// </summary>
internal static class PacketParser
{
    private const int EthernetHeaderLength = 14;

    /// <summary>Six bytes per address as "00:11:22:33:44:55", one address per line; none gives "".</summary>
    public static string FormatMacAddress(byte[] addresses)
    {
        if (addresses == null) return string.Empty;
        var lines = new string[addresses.Length / 6];
        for (int i = 0; i < lines.Length; i++)
            lines[i] = BitConverter.ToString(addresses, i * 6, 6).Replace('-', ':');
        return string.Join("\n", lines);
    }

    internal enum IpVersion
    {
        Unknown,
        IPv4,
        IPv6,
    }

    /// <summary>The IPv4 header of a frame; Parse gives null for anything else.</summary>
    internal sealed class PacketHeader
    {
        public ushort Identification { get; private set; }
        public bool MoreFragments { get; private set; }
        /// <summary>Offset of this fragment's data in the whole datagram, in bytes.</summary>
        public int FragmentOffset { get; private set; }
        /// <summary>Bytes of IP payload this fragment carries.</summary>
        public int PayloadLength { get; private set; }
        public byte Protocol { get; private set; }
        public uint Source { get; private set; }
        public uint Destination { get; private set; }

        public static PacketHeader Parse(byte[] buffer, int offset, int length)
        {
            if (GetIpVersion(buffer, offset, length) != IpVersion.IPv4 || length < EthernetHeaderLength + 20)
            {
                return null;
            }
            int ip = offset + EthernetHeaderLength;
            int headerLength = (buffer[ip] & 0x0F) * 4;
            int totalLength = (buffer[ip + 2] << 8) | buffer[ip + 3];
            if (headerLength < 20 || totalLength < headerLength || totalLength > length - EthernetHeaderLength)
            {
                return null;
            }
            int flags = (buffer[ip + 6] << 8) | buffer[ip + 7];
            return new PacketHeader
            {
                Identification = (ushort)((buffer[ip + 4] << 8) | buffer[ip + 5]),
                MoreFragments = (flags & 0x2000) != 0,
                FragmentOffset = (flags & 0x1FFF) * 8,
                PayloadLength = totalLength - headerLength,
                Protocol = buffer[ip + 9],
                Source = ReadUInt32(buffer, ip + 12),
                Destination = ReadUInt32(buffer, ip + 16),
            };
        }

        public bool IsFragment() => MoreFragments || FragmentOffset != 0;
    }

    /// <summary>True for a frame too short to carry an Ethernet header (no addresses to read).</summary>
    public static bool IsShortFrame(byte[] bytes, int offset, int length) => bytes == null || length < EthernetHeaderLength;

    /// <summary>The IP version of the frame's payload, from its EtherType.</summary>
    public static IpVersion GetIpVersion(byte[] bytes, int offset, int length)
    {
        if (IsShortFrame(bytes, offset, length))
        {
            return IpVersion.Unknown;
        }
        int etherType = (bytes[offset + 12] << 8) | bytes[offset + 13];
        return etherType switch
        {
            0x0800 => IpVersion.IPv4,
            0x86DD => IpVersion.IPv6,
            _ => IpVersion.Unknown,
        };
    }

    /// <summary>Destination MAC address.</summary>
    public static void GetDestinationMac(byte[] bytes, int offset, int length, out byte[] mac) => mac = bytes.AsSpan(offset, 6).ToArray();

    /// <summary>Source MAC address.</summary>
    public static void GetSourceMac(byte[] bytes, int offset, int length, out byte[] mac) => mac = bytes.AsSpan(offset + 6, 6).ToArray();

    /// <summary>IPv4 destination address, dotted.</summary>
    public static void GetDestinationIp(byte[] bytes, int offset, int length, out string ip) => ip = ReadAddress(bytes, offset, length, 16);

    /// <summary>IPv4 source address, dotted.</summary>
    public static void GetSourceIp(byte[] bytes, int offset, int length, out string ip) => ip = ReadAddress(bytes, offset, length, 12);

    /// <summary>A MAC address as six hex pairs joined by ':'.</summary>
    public static string FormatMac(byte[] mac) => mac == null ? string.Empty : BitConverter.ToString(mac).Replace('-', ':');

    private static string ReadAddress(byte[] bytes, int offset, int length, int field)
    {
        int at = offset + EthernetHeaderLength + field;
        return at + 4 > offset + length ? string.Empty : new System.Net.IPAddress(bytes.AsSpan(at, 4)).ToString();
    }

    private static uint ReadUInt32(byte[] buffer, int at) => (uint)((buffer[at] << 24) | (buffer[at + 1] << 16) | (buffer[at + 2] << 8) | buffer[at + 3]);
}
