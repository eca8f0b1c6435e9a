using System.Collections;

/// <summary>Entries (TitledFlag) of a folder on the device (ChannelEvent.CopyFiles).</summary>
[MessageRecord]
internal sealed class NameList2
{
    [Length(0)] public string Label;
    [Length(1)] public ArrayList Entries;
}
