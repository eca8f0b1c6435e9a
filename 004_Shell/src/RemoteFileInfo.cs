/// <summary>
/// One file-transfer chunk (ChannelEvent.FileChunk): a query for a target, a folder to create, or
/// zlib-compressed file data (Depth raw bytes); Attributes numbers the chunks to acknowledge (0: no
/// answer wanted); Length / LastModifiedTicks are the bytes sent so far / the file's size.
/// </summary>
internal sealed class RemoteFileInfo
{
    public TransferChunkFlags Kind;
    public bool IsDirectory;
    public int Depth;
    public string Name;
    public string FullPath;
    public int Attributes;
    public long Length;
    public long LastModifiedTicks;
    public byte[] Thumbnail;
}
