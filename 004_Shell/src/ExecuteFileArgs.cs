/// <summary>A program on the device to run, with its arguments (ChannelEvent.ExecuteFile).</summary>
[MessageRecord]
internal sealed class ExecuteFileArgs
{
    [Length(0)] public string FilePath;
    [Length(1)] public string Arguments;
}
