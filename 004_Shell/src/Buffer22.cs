/// <summary>A device id (ChannelEvent.Disconnect from a service instance).</summary>
[MessageRecord]
internal sealed class Buffer22
{
    [Length(0)] public byte[] Bytes;
}
