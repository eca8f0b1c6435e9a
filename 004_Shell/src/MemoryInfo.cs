/// <summary>The device's answer to ChannelEvent.RequestMemoryInfo, in MB.</summary>
[MessageRecord]
internal sealed class MemoryInfo
{
    [Length(0)] public uint AvailableMemoryMB;
    [Length(1)] public uint TotalMemoryMB;
    [Length(2)] public uint AvailableDiskMB;
    [Length(3)] public uint TotalDiskMB;
}
