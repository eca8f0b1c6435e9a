using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// VPN traffic per protocol (IP protocol number, or the EtherType for non-IPv4 frames): bytes
/// counted between refreshes, published as the top entries in bytes per second.
/// </summary>
internal sealed class ProtocolTrafficStats
{
    private readonly int topN;
    private readonly int refreshInterval;
    private readonly Dictionary<string, int> bytesByProtocol = new();

    public ProtocolTrafficStats(int topn, int refreshInterval)
    {
        topN = topn;
        this.refreshInterval = refreshInterval;
    }

    public ObservableCollection<KeyValuePair<string, int>> ProtocolList { get; } = new();

    public void RecordPacket(byte[] bytes, int offset, int length, TrafficDirection direction)
    {
        string key;
        PacketParser.PacketHeader header = PacketParser.PacketHeader.Parse(bytes, offset, length);
        if (header != null)
            key = header.Protocol switch { 1 => "ICMP", 6 => "TCP", 17 => "UDP", _ => "IP " + header.Protocol };
        else if (PacketParser.IsShortFrame(bytes, offset, length))
            key = string.Empty;
        else
            key = "0x" + ((bytes[offset + 12] << 8) | bytes[offset + 13]).ToString("X4");
        bytesByProtocol.TryGetValue(key, out int total);
        bytesByProtocol[key] = total + length;
    }

    public void RebuildProtocolList(int sentBytes, int receivedBytes)
    {
        ProtocolList.Clear();
        foreach (var entry in bytesByProtocol.OrderByDescending(x => x.Value).Take(topN))
        {
            ProtocolList.Add(new KeyValuePair<string, int>(entry.Key, entry.Value / refreshInterval));
        }
    }

    public void Reset() => bytesByProtocol.Clear();
}
