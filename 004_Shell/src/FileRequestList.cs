using System.Collections;

/// <summary>Files asked of the device (ChannelEvent.RequestFiles): FileTransferEntry entries.</summary>
[MessageRecord]
internal sealed class FileRequestList
{
    [Length(0)] public ArrayList Files;
}
