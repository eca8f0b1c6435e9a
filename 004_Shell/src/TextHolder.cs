/// <summary>A folder to list (ChannelEvent.ListDirectory).</summary>
[MessageRecord]
internal sealed class TextHolder
{
    [Length(0)] public string Text2;
}
