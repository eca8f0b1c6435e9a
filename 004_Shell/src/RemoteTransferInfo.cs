/// <summary>A file-transfer chunk in the form peers before 9.0.0.19 read (ChannelEvent.FileChunkLegacy).</summary>
internal sealed class RemoteTransferInfo
{
    public string Source;
    public string Destination;
    public int Priority;
    public TransferChunkFlags Kind;
    public bool IsRetry;
    public int Attempts;
    public int Progress;
    public int Total;
    public byte[] Payload;
}
