/// <summary>Where the device's logs are to be written (ChannelEvent.TransferDeviceLogs).</summary>
[MessageRecord]
internal sealed class Marker22
{
    [Length(0)] public string Text;
}
