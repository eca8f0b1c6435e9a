/// <summary>
/// One IPv4 fragment received on the VPN: a copy of its whole frame, placed in its datagram by the
/// fragment offset. The last fragment (no more-fragments flag) is the flagged one.
/// </summary>
internal sealed class FrameSegment
{
    private readonly byte[] payload;
    private readonly PacketParser.PacketHeader header;

    public FrameSegment(byte[] buffer, int offset, int length, PacketParser.PacketHeader header)
    {
        payload = new byte[length];
        System.Buffer.BlockCopy(buffer, offset, payload, 0, length);
        this.header = header;
    }

    public PacketParser.PacketHeader Header => header;

    public byte[] GetPayload() => payload;

    public ushort GetWindow() => (ushort)header.FragmentOffset;

    public int GetLength() => header.PayloadLength;

    public bool IsFlagged() => !header.MoreFragments;
}
