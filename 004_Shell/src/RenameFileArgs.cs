/// <summary>A rename on the device (ChannelEvent.RenameFile).</summary>
[MessageRecord]
internal sealed class RenameFileArgs
{
    [Length(0)] public string Directory;
    [Length(1)] public string OldName;
    [Length(2)] public string NewName;
    [Length(3)] public bool IsFolder;
}
