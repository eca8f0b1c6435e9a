using System.Collections.Generic;

/// <summary>The device's answer to ChannelEvent.ListDirectory: the folder and its entries.</summary>
[MessageRecord]
internal sealed class FolderListing
{
    [Length(0)] public string Directory;
    [Length(1)] public List<StampRecord> Entries;
}
