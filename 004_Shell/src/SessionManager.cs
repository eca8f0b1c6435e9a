using System;
using System.Collections.Generic;

/// <summary>
/// The IPv4 datagrams being reassembled in one direction of the VPN: one TransmissionWindow per
/// (source, destination, protocol, identification), dropped when it expires.
/// </summary>
internal sealed class SessionManager : ConnectionOwner
{
    private readonly Dictionary<(uint, uint, byte, ushort), TransmissionWindow> windows = new();
    private readonly object syncRoot = new object();

    /// <summary>
    /// Adds the fragment to its datagram's table. Gives the tables made complete by it (taken out),
    /// or null while the datagram is still incomplete.
    /// </summary>
    public List<TransmissionWindow> Update(FrameSegment segment)
    {
        lock (syncRoot)
        {
            Reset(false);
            PacketParser.PacketHeader header = segment.Header;
            var key = (header.Source, header.Destination, header.Protocol, header.Identification);
            if (!windows.TryGetValue(key, out TransmissionWindow window))
            {
                window = new TransmissionWindow(this, header.Identification);
                windows.Add(key, window);
            }
            window.AddEntry(segment);
            if (!window.IsComplete())
            {
                return null;
            }
            windows.Remove(key);
            return new List<TransmissionWindow> { window };
        }
    }

    public bool IsActive() => windows.Count > 0;

    /// <summary>Drops the expired tables, or every table when all is set.</summary>
    public void Reset(bool all)
    {
        List<(uint, uint, byte, ushort)> expired = new();
        foreach (var pair in windows)
        {
            if (all || pair.Value.IsExpired())
            {
                expired.Add(pair.Key);
            }
        }
        expired.ForEach(key => windows.Remove(key));
    }
}
