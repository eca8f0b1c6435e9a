/// <summary>
/// The answer to a file-transfer chunk (ChannelEvent.FileTransferAnswer): the file's name and
/// folder, the chunk's number, the result, and for an existing file its length.
/// </summary>
[MessageRecord]
internal sealed class SessionInfo2
{
    [Length(0)] public string Id;
    [Length(1)] public string Token;
    [Length(2)] public int Version;
    [Length(3)] public InsertPosition Flags;
    [Length(4)] public long Expires;
}
